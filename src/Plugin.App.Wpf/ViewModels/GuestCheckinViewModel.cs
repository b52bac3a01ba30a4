/*
 * A WPF check-in screen that identifies a guest by phone number or card number and attaches the
 * guest to the order. Load prefills one of the two fields from the user already on the order, and
 * subscribes to Phone changes and to scanned barcodes. Continue looks the guest up by phone first,
 * falling back to card; on success it adds the user to the order, navigates to the loyalty view
 * and disposes the subscriptions. A scanned barcode is sorted into Phone or Card and triggers
 * Continue once either field is valid. Work runs on thread-pool tasks, and property writes go
 * through the view's Dispatcher.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

using Clients.SailPlay;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Validators;

using Resto.Front.Api;
using Resto.Front.Api.UI;

using Serilog;

using LazyCache;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using RestSharp;

using Plugin.App.Interfaces;

using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api.Data.Orders;
using Plugin.Sdk.Wpf.Views;
using Plugin.Sdk.Wpf.ViewModels;

namespace Plugin.App.Wpf.ViewModels
{
    public class GuestCheckinViewModel : ReactiveObject, IRoutableViewModel
    {
        private readonly ILogger _logger;
        private readonly IDialogNotifyService _notifyService;
        private readonly IDialogService _dialogService;
        private readonly IViewService _viewService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IOrderUserService _orderUserService;
        private readonly IOperationService _operationService;
        private readonly IOrder _order;
        private readonly Action<Exception> _onError;
        /// <summary>
        /// Filled by Load and disposed after a successful Continue. Until Load runs, scans and
        /// Phone edits are not observed.
        /// </summary>
        private CompositeDisposable _disposables;

        public GuestCheckinViewModel(
            ILogger logger,
            IDialogNotifyService notifyService,
            IDialogService dialogService,
            IViewService viewService,
            ISailPlayUserService sailPlayUserService,
            IOrderUserService orderUserService,
            IOperationService operationService,
            IViewManager viewManager,
            IOrder order,
            IScreen screen)
        {
            _logger = logger;
            _notifyService = notifyService;
            _dialogService = dialogService;
            _viewService = viewService;
            _sailPlayUserService = sailPlayUserService;
            _orderUserService = orderUserService;
            _operationService = operationService;
            _order = order;
            ViewManager = viewManager;
            HostScreen = screen;

            // Back is enabled only while the host router has at least one entry on its navigation
            // stack.
            CanBackObservable = this
                .WhenAnyValue(x => x.HostScreen.Router.NavigationStack.Count)
                .Select(count => count > 0);

            // Continue is enabled when either field passes its validator; see CanContinue.
            CanContinueObservable = this.WhenAnyValue(
                x => x.Phone,
                x => x.Card,
                CanContinue);

            LoadCommand = ReactiveCommand.CreateFromObservable(Load);
            ContinueCommand = ReactiveCommand.CreateFromObservable(Continue, CanContinueObservable);
            // Back executes the host router's NavigateBack directly, so no local cleanup happens
            // before leaving this screen.
            BackCommand = ReactiveCommand.CreateFromObservable(() => HostScreen.Router.NavigateBack.Execute(), CanBackObservable);
        }

        [Reactive]
        public string Phone { get; set; }

        [Reactive]
        public string Card { get; set; }

        /// <summary>
        /// Pool-thread work writes bound properties through this Dispatcher, which is taken from
        /// the host screen cast to AppRouterScreen.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;
        public string UrlPathSegment => "GuestCheckinView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }

        public ReactiveCommand<Unit, Unit> LoadCommand { get; }
        public ReactiveCommand<Unit, Unit> ContinueCommand { get; }
        public ReactiveCommand<Unit, IRoutableViewModel> BackCommand { get; }

        public IObservable<bool> CanContinueObservable { get; }
        public IObservable<bool> CanBackObservable { get; }

        public IObservable<Unit> Load()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                try
                {
                    // Subscribing to Phone emits its current value at once. A null or blank Phone
                    // is therefore replaced with the phone code as soon as Load runs, and again
                    // each time Phone is cleared.
                    _disposables = new CompositeDisposable(
                        ContinueCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                        BackCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                        this.WhenAnyValue(vm => vm.Phone).Subscribe(OnPhoneChange),
                        _notifyService.BarcodeScanned.Subscribe(OnBarcodeScanned));

                    ViewManager.ChangeProgressBarMessage("Получение информации о добавленном в заказ пользователе.");

                    // Both values are read off the UI thread. Phone is preferred: the card is used
                    // only if the phone fails validation.
                    var phone = _orderUserService.GetUserPhone(_order);
                    var card = _orderUserService.GetUserCard(_order);

                    Dispatcher.Invoke(() =>
                    {
                        var result = new PhoneValidator().Validate(phone);

                        if (result.IsValid)
                        {
                            Phone = phone;
                            // Clearing the other field keeps just one identifier filled, which
                            // matches the phone-first order that Continue uses.
                            Card = string.Empty;
                        }
                        else if (new CardNumberValidator().Validate(card).IsValid)
                        {
                            Card = card;
                            Phone = string.Empty;
                        }
                        else
                        {
                            // Setting Phone to empty here fires OnPhoneChange, which puts the
                            // phone code back into Phone.
                            Phone = string.Empty;
                            Card = string.Empty;
                        }
                    });
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                }
                finally
                {
                    ViewManager.ChangeProgressBarMessage("Подождите пожалуйста.");
                }
            }), RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> Continue()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                try
                {
                    UserData user = null;

                    var phoneValidator = new PhoneValidator();
                    var cardValidator = new CardNumberValidator();

                    // The Phone and Card properties are read from the pool thread. The phone wins
                    // when both fields are valid.
                    if (phoneValidator.Validate(Phone).IsValid)
                    {
                        ViewManager.ChangeProgressBarMessage("Получение информации о пользователе через номер телефона.");
                        user = _sailPlayUserService.GetUserDataByPhone(Phone);
                    }
                    else if (cardValidator.Validate(Card).IsValid)
                    {
                        ViewManager.ChangeProgressBarMessage("Получение информации о пользователе через номер карты.");
                        user = _sailPlayUserService.GetUserData(Card);
                    }
                    else
                    {
                        // With neither field valid, user stays null, so the failure message below
                        // is added as well.
                        _operationService.AddErrorMessage("Для продолжени необходимо ввести номер телефона или карты.");
                    }

                    // A returned user counts only when its Status is Success. A null result and
                    // any other status lead to the same error.
                    if (user == null || user.Status != ResponceStatus.Success)
                    {
                        _operationService.AddErrorMessage("Неудалось получить информацию о госте.");
                    }
                    else
                    {
                        _orderUserService.AddUser(_order, user, _operationService);

                        // Navigation has to happen on the UI thread. The finally releases the scan
                        // and Phone subscriptions even if navigation throws, so a later scan
                        // cannot trigger Continue on a screen that has been left.
                        Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                _viewService.NavigateToLoyalty(HostScreen, ViewManager, _operationService, _order);
                            }
                            finally
                            {
                                _disposables?.Dispose();
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                }
                finally
                {
                    ViewManager.ChangeProgressBarMessage("Подождите пожалуйста.");
                }
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Internal so it can be called outside the command binding; OnBarcodeScanned reuses it. It
        /// builds fresh validators on each call and needs only one of the two values to pass.
        /// </summary>
        internal bool CanContinue(string phone, string card)
        {
            var phoneValid = new PhoneValidator().Validate(phone).IsValid;
            var cardValid = new CardNumberValidator().Validate(card).IsValid;

            return phoneValid || cardValid;
        }

        private void OnPhoneChange(string value)
        {
            // Only a null, empty or whitespace value triggers the prefill. Any other text,
            // including a partial number, is left unchanged.
            if (string.IsNullOrWhiteSpace(value))
            {
                Dispatcher.Invoke(() => Phone = PhoneHelper.GetPhoneCode(_operationService));
            }
        }

        private void OnBarcodeScanned(string value)
        {
            try
            {
                // Scans handled at the same time are serialized, so each one completes its Phone
                // and Card writes before the next starts.
                lock (this)
                {
                    var phoneValid = new PhoneValidator().Validate(value).IsValid;

                    // A value is tried as a phone first, then as a card. The field that is not
                    // matched is cleared so Continue uses the scanned value.
                    if (phoneValid)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            Card = string.Empty;
                            Phone = value;
                        });
                    }
                    else if (new CardNumberValidator().Validate(value).IsValid)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            Phone = string.Empty;
                            Card = value;
                        });
                    }
                    else
                    {
                        // An unrecognized value leaves both fields as they were and does not start
                        // Continue.
                        _operationService.AddErrorMessage($"Значение '{value}' не было определено как телефон или карта.");
                        return;
                    }

                    // Reads the properties that were just written; Dispatcher.Invoke is
                    // synchronous, so the new values are already set.
                    if (CanContinue(Phone, Card))
                    {
                        // Starts the lookup without awaiting it, so the scan handler returns while
                        // Continue runs.
                        ContinueCommand.Execute().RunAsync(CancellationToken.None);
                    }
                }
            }
            catch (System.Runtime.Remoting.RemotingException)
            {

            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }
    }
}
