/*
 * Opens every plugin window on one background STA thread running a WPF dispatcher, which starts
 * when the first window is shown. Each Show method posts a callback to that thread, and the
 * callback creates a router screen and window, routes onto it a view model built from the shared
 * services, then shows the window. The Navigate methods route onto a screen that already exists
 * instead of opening a window.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Clients.SailPlay;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.App.Wpf.ViewModels;
using Plugin.Enums;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Views;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Services
{
    /// <summary>Opens the plugin's windows and moves between their screens.</summary>
    public class ViewService : IViewService
    {
        private readonly ILogger _logger;
        private readonly IDialogService _dialogService;
        private readonly IDialogNotifyService _notifyService;
        private readonly BaseConfigurationService<SailPlayPluginConfig> _configurationService;
        private readonly SailPlayClient _client;
        private readonly OrderService _orders;
        private readonly ISailPlayUserService _users;
        private readonly ILoyaltySailPlayService _loyalty;
        /// <summary>
        /// Its factory runs on the first Value read, so the window thread starts with the first
        /// window. If the thread could not set up its dispatcher, the value is null, and Lazy keeps
        /// that null, so no later Show opens anything.
        /// </summary>
        private readonly Lazy<SynchronizationContext> _windowThread;

        public ViewService(ILogger logger, IDialogService dialogService, IDialogNotifyService notifyService, BaseConfigurationService<SailPlayPluginConfig> configurationService,
            SailPlayClient client, OrderService orders, ISailPlayUserService users, ILoyaltySailPlayService loyalty)
        {
            _logger = logger;
            _dialogService = dialogService;
            _notifyService = notifyService;
            _configurationService = configurationService;
            _client = client;
            _orders = orders;
            _users = users;
            _loyalty = loyalty;
            _windowThread = new Lazy<SynchronizationContext>(StartWindowThread);
        }

        public void ShowGuestCheckin(IOperationService operationService, IViewManager viewManager, IOrder order) =>
            Show(screen => Navigate(screen, new GuestCheckinViewModel(_logger, _notifyService, _dialogService, this, _users, _orders, operationService, viewManager, order, screen), vm => vm.LoadCommand));

        /// <summary>
        /// This editor has no load command, so the selector returns null and Navigate only routes.
        /// </summary>
        public void ShowPrimaryUserEditor(IOperationService operationService, IViewManager viewManager, IOrder order, PrimaryUserEditorMode mode) =>
            Show(screen => Navigate(screen, new PrimaryUserEditorViewModel(_logger, this, _users, _orders, _client, operationService, viewManager, order, screen, mode), vm => null));

        /// <summary>
        /// Goes through NavigateToLoyalty, which then runs on the window thread, so GetCredentials
        /// is called from there.
        /// </summary>
        public void ShowLoyalty(IOperationService operationService, IViewManager viewManager, IOrder order) =>
            Show(screen => NavigateToLoyalty(screen, viewManager, operationService, order));

        public void ShowConfigurator(IViewManager viewManager) =>
            Show(screen => Navigate(screen, new SailPlayConfiguratorViewModel(_logger, _dialogService, _configurationService, viewManager, screen), vm => vm.LoadConfigCommand));

        public void NavigateToLoyalty(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order) =>
            Navigate(screen, new AnonymousPromocodeViewModel(_logger, _orders, operationService.GetCredentials(), _orders, _orders, _users, _loyalty, operationService, viewManager, order, screen), vm => vm.LoadCommand);

        public void NavigateToSecondaryUserEditor(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order) =>
            Navigate(screen, new SecondaryUserEditorViewModel(_logger, this, _users, _orders, operationService, viewManager, order, screen), vm => null);

        /// <summary>
        /// Routes first and loads second, so the load runs on a view model that is already the
        /// router's current one; a null from the selector skips the load.
        /// </summary>
        private static void Navigate<T>(IScreen screen, T viewModel, Func<T, ReactiveCommand<Unit, Unit>> load) where T : IRoutableViewModel
        {
            // Execute returns an observable that does nothing until it is subscribed, so each
            // Subscribe is what actually runs the command.
            screen.Router.Navigate.Execute(viewModel).Subscribe();
            load(viewModel)?.Execute().Subscribe();
        }

        /// <summary>Opens a router window on the plugin's one STA thread, whose dispatcher is the main thread scheduler of every window.</summary>
        private void Show(Action<AppRouterScreen> navigate) => _windowThread.Value?.Post(state => Open(navigate), null);

        /// <summary>
        /// Called inside Lazy.Value on the thread that shows the first window, and blocks that
        /// thread on Task.Result until the new thread has published its context or null.
        /// </summary>
        private SynchronizationContext StartWindowThread()
        {
            var context = new TaskCompletionSource<SynchronizationContext>();
            var thread = new Thread(() =>
            {
                try
                {
                    RunDispatcher(context);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                    // TrySetResult, because the task may already hold the context if the exception
                    // came from Dispatcher.Run; SetResult would throw again here.
                    context.TrySetResult(null);
                }
            });
            // WPF windows need an STA thread, and the apartment can only be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return context.Task.Result;
        }

        private void RunDispatcher(TaskCompletionSource<SynchronizationContext> context)
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            // Marking the exception handled keeps the dispatcher loop, and every window on it,
            // running after a failure in one window.
            dispatcher.UnhandledException += (sender, args) =>
            {
                _logger.Error(args.Exception, args.Exception.Message);
                args.Handled = true;
            };
            // Set before the context is published, so by the time any Show can post, ReactiveUI
            // already schedules main-thread work onto this dispatcher.
            RxApp.MainThreadScheduler = new DispatcherScheduler(dispatcher);
            context.SetResult(new DispatcherSynchronizationContext(dispatcher));
            Dispatcher.Run();
        }

        private static void Open(Action<AppRouterScreen> navigate)
        {
            var screen = new AppRouterScreen();
            var window = new AppRouterView(screen);
            window.Resources.MergedDictionaries.Add(new Wpf.Views.Views());
            // The first view model is routed before Show, so the window appears with it already in
            // place.
            navigate(screen);
            window.Show();
        }
    }
}
