/*
 * An optional profile step after guest registration that collects name, gender and birth date.
 * Save sends these to SailPlay under the phone stored on the order; NotSave skips them, and a
 * successful Save and NotSave both navigate to the loyalty view. BirthDate is normalized on every
 * change: a parsable value is rewritten as yyyy-MM-dd, anything else becomes null.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;
using Splat;
using System.Reactive.Linq;

namespace Plugin.App.Wpf.ViewModels
{
    public class SecondaryUserEditorViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger
    {
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;

        private readonly IViewService _viewService;
        private readonly IOperationService _operationService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IOrderUserService _orderUserService;

        private readonly IOrder _order;
        [Reactive] public string FirstName { get; set; }
        [Reactive] public string LastName { get; set; }
        [Reactive] public string MiddleName { get; set; }
        [Reactive] public bool IsMale { get; set; }
        [Reactive] public string BirthDate { get; set; }
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;
        public string UrlPathSegment => "GuestCheckinView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }

        public ReactiveCommand<Unit, Unit> SaveCommand { get; }
        public ReactiveCommand<Unit, Unit> NotSaveCommand { get; }

        public SecondaryUserEditorViewModel(ILogger logger, IViewService viewService, ISailPlayUserService sailPlayUserService, IOrderUserService orderUserService, IOperationService operationService, IViewManager viewManager, IOrder order, IScreen screen)
        {
            HostScreen = screen;

            ViewManager = viewManager;

            _logger = logger;

            _viewService = viewService;
            _operationService = operationService;
            _sailPlayUserService = sailPlayUserService;
            _orderUserService = orderUserService;

            _order = order;

            // Defaults to male, so Save sends Gender.Male unless the user changes it.
            IsMale = true;

            SaveCommand = ReactiveCommand.CreateFromObservable(Save);
            NotSaveCommand = ReactiveCommand.CreateFromObservable(NotSave);

            // WhenAnyValue emits the initial null BirthDate. OnBirthDateChange then fails to parse
            // it, gets null back, finds no difference and writes nothing.
            _disposables = new CompositeDisposable
            {
                SaveCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                NotSaveCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                this.WhenAnyValue(vm => vm.BirthDate).Subscribe(OnBirthDateChange)
            };
        }

        public IObservable<Unit> Save()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                // The phone comes from the order, where PrimaryUserEditorViewModel attached the
                // user through AddUser.
                string phone = _orderUserService.GetUserPhone(_order);
                UserData user = _sailPlayUserService.UpdateUserDataByPhone(phone, BirthDate, LastName, FirstName, MiddleName, IsMale ? Gender.Male : Gender.Female);
                // A null or non-success result leaves the screen as it is with no message.
                // Exceptions are not caught here and surface through SaveCommand.ThrownExceptions.
                if (user == null) { return; }
                if (user.Status == ResponceStatus.Success)
                {
                    Dispatcher.Invoke(() =>
                    {
                        _viewService.NavigateToLoyalty(HostScreen, ViewManager, _operationService, _order);
                    });
                }
            }), RxApp.MainThreadScheduler);
        }
        public IObservable<Unit> NotSave()
        {
            // The task only hops back to the UI thread to navigate; no data is sent.
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    _viewService.NavigateToLoyalty(HostScreen, ViewManager, _operationService, _order);
                });
            }), RxApp.MainThreadScheduler);
        }

        private void OnBirthDateChange(string value)
        {
            string newValue = value;
            // TryParse uses the current culture. For example, under a day-first culture
            // "05.03.1990" becomes "1990-03-05", while "abc" becomes null and clears the field.
            if (DateTime.TryParse(value, out var dateTime))
            {
                newValue = dateTime.ToString("yyyy-MM-dd");
            }
            else
            {
                newValue = null;
            }

            // The write raises this handler again. "1990-03-05" parses back to the same string, so
            // the second pass writes nothing and the loop stops.
            if (newValue != value)
            {
                Dispatcher.Invoke(() => BirthDate = newValue);
            }
        }
    }
}
