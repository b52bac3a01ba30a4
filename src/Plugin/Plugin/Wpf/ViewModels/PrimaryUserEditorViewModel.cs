/*
 * A guest check-in screen: the user enters a phone number, requests an SMS code, types that code
 * back, and then either registers a guest (card optional) or registers a new card (card required)
 * on the current order. The validation methods feed WhenAnyValue observables, and these enable or
 * disable each ReactiveCommand, so a create command unlocks only once the typed pin equals the
 * code taken from the SMS response. The create methods call SailPlay on a background task and
 * report progress through ViewManager. They then attach the returned user to the order and move
 * navigation onto the view's Dispatcher. Changing the phone clears both codes, so a code received
 * for one number cannot confirm another.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Clients.SailPlay;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Clients.SailPlay.ResponceContent;
using Plugin.App.Interfaces;
using Plugin.Enums;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Validators;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using RestSharp;
using Serilog;
using Splat;

namespace Plugin.App.Wpf.ViewModels
{
    public class PrimaryUserEditorViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger
    {
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;

        private readonly IViewService _viewService;
        private readonly IOperationService _operationService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IOrderUserService _orderUserService;
        private readonly ISenderClient _senderClient;

        private readonly IOrder _order;

        public PrimaryUserEditorViewModel(ILogger logger, IViewService viewService, ISailPlayUserService sailPlayUserService, IOrderUserService orderUserService, ISenderClient senderClient, IOperationService operationService, IViewManager viewManager, IOrder order, IScreen screen, PrimaryUserEditorMode editorMode)
        {
            HostScreen = screen;

            ViewManager = viewManager;

            _logger = logger;

            _viewService = viewService;
            _operationService = operationService;
            _sailPlayUserService = sailPlayUserService;
            _orderUserService = orderUserService;
            _senderClient = senderClient;

            _order = order;

            EditorMode = editorMode;

            // Back is enabled only while the router's navigation stack holds at least one entry,
            // and a count of 0 disables it.
            CanBackObservable = this
                .WhenAnyValue(x => x.HostScreen.Router.NavigationStack.Count)
                .Select(count => count > 0);
            CanSendSmsCodeObservable = this.WhenAnyValue(x => x.Phone, CanSendSmsCode);
            // Any change to one of the four fields runs CanCreateGuest again. For example, typing
            // the last digit of a pin that now equals ReceivedPinCode enables the command,
            // provided the phone and card also pass.
            CanCreateGuestObservable = this.WhenAnyValue(x => x.Phone, x => x.Card, x => x.PinCode, x => x.ReceivedPinCode, CanCreateGuest);
            CanCreateNewCardObservable = this.WhenAnyValue(x => x.Phone, x => x.Card, x => x.PinCode, x => x.ReceivedPinCode, CanCreateNewCard);

            SendSmsCodeCommand = ReactiveCommand.CreateFromObservable(SendSmsCode, CanSendSmsCodeObservable);
            CreateGuestCommand = ReactiveCommand.CreateFromObservable(CreateGuest, CanCreateGuestObservable);
            CreateNewCardCommand = ReactiveCommand.CreateFromObservable(CreateNewCard, CanCreateNewCardObservable);
            BackCommand = ReactiveCommand.CreateFromObservable(() => HostScreen.Router.NavigateBack.Execute(), CanBackObservable);

            // The subscriptions live in _disposables. WhenAnyValue emits the current value as soon
            // as it is subscribed, so constructing the view model runs OnPhoneChange with a null
            // Phone. That call goes through Dispatcher, so HostScreen must already have its view.
            _disposables = new CompositeDisposable
            {
                SendSmsCodeCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                CreateGuestCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                CreateNewCardCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                BackCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                this.WhenAnyValue(vm => vm.Phone).Subscribe(OnPhoneChange)
            };
        }

        [Reactive] public string Phone { get; set; }
        [Reactive] public string ReceivedPinCode { get; set; }
        [Reactive] public string PinCode { get; set; }
        [Reactive] public string Card { get; set; }
        [Reactive] public PrimaryUserEditorMode EditorMode { get; set; }
        /// <summary>
        /// Requires HostScreen to be an AppRouterScreen with a View, because the as-cast gives null
        /// for any other screen and reading View then throws.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;
        public string UrlPathSegment => "GuestCheckinView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }

        public ReactiveCommand<Unit, Unit> SendSmsCodeCommand { get; }
        public ReactiveCommand<Unit, Unit> CreateGuestCommand { get; }
        public ReactiveCommand<Unit, Unit> CreateNewCardCommand { get; }
        public ReactiveCommand<Unit, IRoutableViewModel> BackCommand { get; }

        public IObservable<bool> CanSendSmsCodeObservable { get; }
        public IObservable<bool> CanCreateGuestObservable { get; }
        public IObservable<bool> CanCreateNewCardObservable { get; }
        public IObservable<bool> CanBackObservable { get; }

        public IObservable<Unit> SendSmsCode()
        {
            // StartNew runs the HTTP call on a pool thread, so ReceivedPinCode is written through
            // Dispatcher.Invoke. An unsuccessful response, null data or a non-success status leave
            // the old value in place and show nothing.
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                try
                {
                    RestResponse<SmsCodeResponceContent> response = _senderClient.SendSmsCode(Phone);
                    if (!response.IsSuccessful)
                    {
                        return;
                    }
                    var responceContent = response.Data;
                    if (responceContent is null)
                    {
                        return;
                    }
                    if (responceContent.Status == ResponceStatus.Success)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            // CanContinue compares the typed PinCode against this stored code, so
                            // confirmation happens locally in the view model.
                            ReceivedPinCode = responceContent.SmsCode;
                        });
                    }
                }
                catch (Exception exception)
                {
                    // The exception is logged and swallowed here, so the command completes
                    // normally and its ThrownExceptions subscription never sees it.
                    _logger.Error(exception, exception.Message);
                }
            }), RxApp.MainThreadScheduler);
        }
        public IObservable<Unit> CreateGuest()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                try
                {
                    ViewManager.ChangeProgressBarMessage("Создание гостя в системе SailPlay.");
                    // Card can be null or empty here, because CanCreateGuest lets an empty card
                    // through.
                    UserData guest = _sailPlayUserService.CreateGuest(Phone, Card);
                    if (guest is null)
                    {
                        ViewManager.ChangeProgressBarMessage("Пользователь не был создан.");
                        return;
                    }
                    ViewManager.ChangeProgressBarMessage("Пользователь был создан.");
                    // The user is attached before navigating. SecondaryUserEditorViewModel.Save
                    // later reads the phone back from the order with GetUserPhone.
                    _orderUserService.AddUser(_order, guest, _operationService);
                    Dispatcher.Invoke(() =>
                    {
                        _viewService.NavigateToSecondaryUserEditor(HostScreen, ViewManager, _operationService, _order);
                    });
                }
                catch (Exception exception)
                {
                    _logger.Error(exception, exception.Message);
                }
                finally
                {
                    // The finally block runs on every path, including the early return. The "not
                    // created" message is therefore overwritten with the generic waiting text
                    // right away.
                    ViewManager.ChangeProgressBarMessage("Подождите пожалуйста.");
                }
            }), RxApp.MainThreadScheduler);
        }
        public IObservable<Unit> CreateNewCard()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                try
                {
                    ViewManager.ChangeProgressBarMessage("Регистрация новой карты гостя.");
                    // Same flow as CreateGuest, but CanCreateNewCard has already required a card
                    // that passes the validator.
                    UserData guest = _sailPlayUserService.CreateNewCard(Phone, Card);
                    if (guest is null)
                    {
                        ViewManager.ChangeProgressBarMessage("Новая карта не была зарегестрирована.");
                        return;
                    }
                    ViewManager.ChangeProgressBarMessage("Новая карта была зарегестрирована.");
                    _orderUserService.AddUser(_order, guest, _operationService);
                    Dispatcher.Invoke(() =>
                    {
                        _viewService.NavigateToSecondaryUserEditor(HostScreen, ViewManager, _operationService, _order);
                    });
                }
                catch (Exception exception)
                {
                    _logger.Error(exception, exception.Message);
                }
                finally
                {
                    ViewManager.ChangeProgressBarMessage("Подождите пожалуйста.");
                }
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Example: valid phone, empty card, pin "1234" and received "1234" gives true. A non-empty
        /// card that fails CardNumberValidator gives false whatever the pins are.
        /// </summary>
        internal bool CanCreateGuest(string phone, string card, string pinCode, string receivedPinCode)
        {
            if (!new PhoneValidator().Validate(phone).IsValid)
            {
                return false;
            }
            bool isValidCardNumber = string.IsNullOrEmpty(card) || new CardNumberValidator().Validate(card).IsValid;
            if (!isValidCardNumber)
            {
                return false;
            }
            return CanContinue(pinCode, receivedPinCode);
        }
        /// <summary>
        /// Unlike CanCreateGuest, the card always goes through CardNumberValidator and is never
        /// exempted for being empty.
        /// </summary>
        internal bool CanCreateNewCard(string phone, string card, string pinCode, string receivedPinCode)
        {
            if (!new PhoneValidator().Validate(phone).IsValid)
            {
                return false;
            }

            if (!new CardNumberValidator().Validate(card).IsValid)
            {
                return false;
            }
            return CanContinue(pinCode, receivedPinCode);
        }
        internal bool CanSendSmsCode(string phone)
        {
            return new PhoneValidator().Validate(phone).IsValid;
        }
        /// <summary>
        /// A blank pin is rejected before the comparison. Otherwise, after OnPhoneChange sets both
        /// fields to empty, "" == "" would enable the commands without any SMS code. The comparison
        /// is ordinal and case-sensitive.
        /// </summary>
        internal bool CanContinue(string pinCode, string receivedPinCode)
        {
            if (string.IsNullOrWhiteSpace(pinCode))
            {
                return false;
            }
            return pinCode == receivedPinCode;
        }

        private void OnPhoneChange(string value)
        {
            // A null or blank phone, including the initial null at construction, is refilled with
            // the phone code prefix from PhoneHelper.
            if (string.IsNullOrWhiteSpace(value))
            {
                Dispatcher.Invoke(() =>
                {
                    PinCode = string.Empty;
                    ReceivedPinCode = string.Empty;
                    // Assigning Phone fires the WhenAnyValue subscription again, so OnPhoneChange
                    // runs once more with the new value.
                    Phone = PhoneHelper.GetPhoneCode(_operationService);
                });
                return;
            }
            Dispatcher.Invoke(() =>
            {
                // Any edit to a non-blank phone discards both the received and the typed code, so
                // a new SMS must be requested.
                PinCode = string.Empty;
                ReceivedPinCode = string.Empty;
            });
        }
    }
}
