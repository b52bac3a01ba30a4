/*
 * A settings screen for the plugin. LoadConfig copies the stored configuration's first SailPlay
 * account and its flags into bindable properties. SaveConfig builds a new configuration from those
 * properties and persists it, but only after an admin permission check, and then closes the view.
 * A failed check shows a notification instead. Exceptions raised out of either command reach
 * ThrownExceptions and are logged.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Reactive.Disposables;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Clients.SailPlay.Models;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api.UI;
using Serilog;
using Splat;

namespace Plugin.App.Wpf.ViewModels
{
    public class SailPlayConfiguratorViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger
    {
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly IDialogService _dialogService;
        private readonly BaseConfigurationService<SailPlayPluginConfig> _configurationService;
        /// <summary>
        /// Assigned only by LoadConfig; SaveConfig does not read it and builds a fresh object
        /// instead.
        /// </summary>
        private SailPlayPluginConfig _config;

        [Reactive] public string Server { get; set; }
        [Reactive] public string PinCode { get; set; }
        [Reactive] public string StoreDepartmentId { get; set; }
        [Reactive] public string StoreDepartmentKey { get; set; }
        [Reactive] public bool IsBonusesUse { get; set; }
        [Reactive] public bool PrintAdditionalInformation { get; set; }
        [Reactive] public bool AutoShowLoyalty { get; set; }
        [Reactive] public bool DarkMode { get; set; }
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;
        public string UrlPathSegment => "SailPlayConfiguratorView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }

        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }
        /// <summary>
        /// Each read of this property creates a new command that closes the host view directly.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand
        {
            get 
            {
                return ReactiveCommand.Create((HostScreen as AppRouterScreen).View.Close);
            }
        }

        public SailPlayConfiguratorViewModel(ILogger logger, IDialogService dialogService, BaseConfigurationService<SailPlayPluginConfig> configurationService, IViewManager viewManager, IScreen screen)
        {
            HostScreen = screen;
            _configurationService = configurationService;

            ViewManager = viewManager;
            
            _logger = logger;
            
            _dialogService = dialogService;

            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfig);

            _disposables = new CompositeDisposable()
            {
                LoadConfigCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                SaveConfigCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
            };
        }

        public IObservable<Unit> LoadConfig()
        {
            // This runs on the main thread scheduler, so the properties are set without a
            // Dispatcher hop. Having no try/catch, a failed Load or a null FirstSailPlayAccount
            // reaches LoadConfigCommand.ThrownExceptions.
            return Observable.Start(() =>
            {
                _config = _configurationService.Load();
                Server = _config.FirstSailPlayAccount.Server;
                PinCode = _config.FirstSailPlayAccount.PinCode;
                StoreDepartmentId = _config.FirstSailPlayAccount.StoreDepartmentId;
                StoreDepartmentKey = _config.FirstSailPlayAccount.StoreDepartmentKey;
                IsBonusesUse = _config.IsBonusesUse;
                PrintAdditionalInformation = _config.PrintAdditionalInformation;
                AutoShowLoyalty = _config.AutoShowLoyalty;
                DarkMode = _config.DarkMode;
            }, RxApp.MainThreadScheduler);
        }
        public IObservable<Unit> SaveConfig()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                // The permission check runs outside the try, so an exception it throws propagates
                // to SaveConfigCommand.ThrownExceptions rather than the local catch.
                if (ViewManager.CheckAdminPermission())
                {
                    try
                    {
                        // The saved object is built entirely from the form. SecondSailPlayAccount
                        // is always written as an empty SailPlayConfig, so any values stored for
                        // it are replaced.
                        SailPlayPluginConfig configuration = new SailPlayPluginConfig()
                        {
                            FirstSailPlayAccount = new SailPlayConfig()
                            {
                                Server = Server,
                                PinCode = PinCode,
                                StoreDepartmentId = StoreDepartmentId,
                                StoreDepartmentKey = StoreDepartmentKey
                            },
                            SecondSailPlayAccount = new SailPlayConfig(),
                            IsBonusesUse = IsBonusesUse,
                            PrintAdditionalInformation = PrintAdditionalInformation,
                            AutoShowLoyalty = AutoShowLoyalty,
                            DarkMode = DarkMode
                        };
                        _configurationService.Save(configuration);
                        
                        // The view closes only after Save returns. If Save throws, the catch logs
                        // the error and the window stays open.
                        Dispatcher.Invoke(() => (HostScreen as AppRouterScreen).View.Close());
                    }
                    catch (Exception exception)
                    {
                        _logger.Error(exception, exception.Message);
                    }
                }
                else
                {
                    // The notification is marshalled to the UI thread because this code runs on a
                    // pool thread.
                    Dispatcher.Invoke(() =>
                    {
                        _dialogService.ShowNotification("Ошибка", "Для сохранения данных необходимо использовать пин код пользователя с правами администратора.", "Назад");
                    });
                }
            }), RxApp.MainThreadScheduler);
        }
    }
}
