/*
 * A WPF screen that shows the order's current coupon and lets the operator apply a different promo
 * code to the order. Load reads the coupon into both Promocode and OrderCoupon. ApplyPromocode
 * checks the code with the loyalty service, adds it to the order when it is enabled, and reports
 * the outcome through the status text, the panel state and a warning message. Close and Back
 * release the subscriptions that Load created, then close the view or step back in the host
 * router, so Load has to run before either of them. Each command builds its work on a thread-pool
 * task and writes bound properties through the view's Dispatcher.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Validators;

using Resto.Front.Api;
using Resto.Front.Api.UI;

using Serilog;

using LazyCache;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api.Data.Security;
using Plugin.App.Interfaces;
using Resto.Front.Api.Data.Orders;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Wpf.ViewModels;

namespace Plugin.App.Wpf.ViewModels
{
    public class AnonymousPromocodeViewModel : ReactiveObject, IRoutableViewModel, IScreen
    {
        private readonly ILogger _logger;
        private readonly IOrderCouponService _couponService;
        private readonly ICredentials _credentials;
        private readonly IOrderUserService _userService;
        private readonly IOrderPaymentService _paymentService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly ILoyaltySailPlayService _loyaltyService;
        private readonly IOperationService _operationService;
        private readonly IOrder _order;
        /// <summary>
        /// Created by Load and disposed by Close or Back, so it holds nothing until Load has run.
        /// </summary>
        private CompositeDisposable _disposables;

        public AnonymousPromocodeViewModel(
            ILogger logger,
            IOrderCouponService couponService,
            ICredentials credentials,
            IOrderUserService userService,
            IOrderPaymentService paymentService,
            ISailPlayUserService sailPlayUserService,
            ILoyaltySailPlayService loyaltyService,
            IOperationService operationService,
            IViewManager viewManager,
            IOrder order,
            IScreen screen)
        {
            Router = new RoutingState();
            _logger = logger;
            _couponService = couponService;
            _credentials = credentials;
            _userService = userService;
            _paymentService = paymentService;
            _sailPlayUserService = sailPlayUserService;
            _loyaltyService = loyaltyService;
            _operationService = operationService;
            _order = order;
            ViewManager = viewManager;
            HostScreen = screen;

            // Back is enabled only while the host router has at least one entry on its navigation
            // stack.
            CanBackObservable = this
                .WhenAnyValue(x => x.HostScreen.Router.NavigationStack.Count)
                .Select(count => count > 0);

            // Apply is enabled only when the typed code differs from the coupon already on the
            // order. After Load both are set to the same coupon, so it starts disabled. Typing a
            // different code enables it.
            CanApplyPromocodeObservable = this.WhenAnyValue(
                x => x.OrderCoupon,
                x => x.Promocode,
                CanApplyPromocode);

            LoadCommand = ReactiveCommand.CreateFromObservable(Load);
            ContinueCommand = ReactiveCommand.CreateFromObservable(Close);
            BackCommand = ReactiveCommand.CreateFromObservable(Back, CanBackObservable);
            ApplyPromocodeCommand = ReactiveCommand.CreateFromObservable(ApplyPromocode, CanApplyPromocodeObservable);
        }


        [Reactive]
        public string Promocode { get; set; }

        [Reactive]
        public string OrderCoupon { get; set; }

        [Reactive]
        public string PromocodeStatusText { get; set; }

        [Reactive]
        public StatusPanelState PromocodeState { get; set; }

        /// <summary>
        /// Work runs on thread-pool tasks, so every write to a bound property is marshalled through
        /// this Dispatcher, which is taken from the view of the host screen cast to
        /// AppRouterScreen.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;
        public string UrlPathSegment => "ActionChoiceView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }

        public ReactiveCommand<Unit, Unit> LoadCommand { get; }
        public ReactiveCommand<Unit, Unit> ContinueCommand { get; }
        public ReactiveCommand<Unit, Unit> BackCommand { get; }        
        public ReactiveCommand<Unit, Unit> ApplyPromocodeCommand { get; }

        public IObservable<bool> CanBackObservable { get; }
        public IObservable<bool> CanApplyPromocodeObservable { get; }

        public RoutingState Router { get; }

        public IObservable<Unit> Load()
        {
            // The body runs on a thread-pool task, and the resulting Unit is observed on the
            // main-thread scheduler.
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                try
                {
                    // Routes failures of all four commands to the logger. The subscriptions are
                    // kept together so Close or Back can dispose them as one group.
                    _disposables = new CompositeDisposable(
                       LoadCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                       ContinueCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                       BackCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                       ApplyPromocodeCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)));

                    ViewManager.ChangeProgressBarMessage("Подождите пожалуйста.");

                    // The service call runs off the UI thread; only the property writes below go
                    // through the Dispatcher.
                    string coupon = _couponService.GetCoupon(_order);

                    Dispatcher.Invoke(() =>
                    {
                        // Both properties get the same value, so CanApplyPromocode is false until
                        // the user edits Promocode.
                        Promocode = coupon;
                        OrderCoupon = coupon;
                    });
                }
                finally
                {
                    ViewManager.ChangeProgressBarMessage("Подождите пожалуйста.");
                }
            }) , RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> Close()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                // Releases the exception-logging subscriptions before the view closes.
                _disposables.Dispose();
                Dispatcher.Invoke(() => (HostScreen as AppRouterScreen).View.Close());
            }), RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> Back()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                _disposables.Dispose();
                // Router navigation is started on the UI thread. The task it returns is not
                // awaited here.
                Dispatcher.Invoke(() => HostScreen.Router.NavigateBack.Execute().RunAsync(default(CancellationToken)));
            }), RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> ApplyPromocode()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                try
                {      
                    // The outcome depends only on the returned status, and the second argument is
                    // passed as null. Any exception other than a RemotingException is logged
                    // instead of reaching the command.
                    var status = _loyaltyService.CheckPromocode(Promocode, null);

                    if (status == LoyaltySailPlayService.PromocodeStatus.Enable)
                    {
                        // The coupon string returned by the service becomes OrderCoupon. When it
                        // equals Promocode, the Apply command turns disabled again.
                        var coupon = _couponService.AddCoupon(_order, Promocode, _operationService);

                        Dispatcher.Invoke(() =>
                        {
                            OrderCoupon = coupon;
                            PromocodeStatusText = "Промокод был добавлен.";
                            PromocodeState = StatusPanelState.Enable;
                        });

                        // Dispatcher.Invoke is synchronous, so PromocodeStatusText already holds
                        // the new message when it is read here.
                        _operationService.AddWarningMessage(PromocodeStatusText);
                    }
                    else if (status == LoyaltySailPlayService.PromocodeStatus.NotFound)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            PromocodeStatusText = "Промокод не был найден.";
                            PromocodeState = StatusPanelState.Error;
                        });

                        _operationService.AddWarningMessage(PromocodeStatusText);
                    }
                    else if (status == LoyaltySailPlayService.PromocodeStatus.NotAvailable)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            PromocodeStatusText = "Промокод не доступен.";
                            PromocodeState = StatusPanelState.Error;
                        });

                        _operationService.AddWarningMessage(PromocodeStatusText);
                    }
                    else
                    {
                        Dispatcher.Invoke(() =>
                        {            
                            PromocodeStatusText = "Промокод не был добавлен.";
                            PromocodeState = StatusPanelState.Error;
                        });

                        _operationService.AddWarningMessage(PromocodeStatusText);
                    }
                }
                catch (System.Runtime.Remoting.RemotingException)
                {

                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                }
            }), RxApp.MainThreadScheduler);
        }

        private bool CanApplyPromocode(string orderCoupon, string promocode)
        {
            // This is an ordinal string comparison. For example, a null Promocode against a null
            // OrderCoupon gives false, while "ABC" against null gives true.
            return promocode != orderCoupon;
        }
    }
}
