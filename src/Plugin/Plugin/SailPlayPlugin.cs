/*
 * The entry point the host constructs. It builds the configuration service, one shared HTTP client
 * and the services on top of that client. It then registers four order-screen buttons and one
 * plugins-menu entry, all of which open views through ViewService. The registrations and the
 * logger go into one CompositeDisposable, so Dispose releases them together.
 */
using System.IO;
using System.Reactive.Disposables;
using Clients.SailPlay;
using Plugin.App.Models.Configs;
using Plugin.App.Services;
using Plugin.App.Services.SailPlay;
using Plugin.Enums;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Services;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App
{
    /// <summary>The class iikoFront loads: creates the services once and registers the plugin's entries.</summary>
    public class SailPlayPlugin : IFrontPlugin
    {
        internal readonly BaseConfigurationService<SailPlayPluginConfig> ConfigurationService;
        internal readonly OrderService Orders = new OrderService();
        internal readonly SailPlayUserService Users;
        internal readonly LoyaltySailPlayService Loyalty;
        private readonly CompositeDisposable _disposables;

        public SailPlayPlugin()
        {
            var operations = PluginContext.Operations;
            var logger = new LoggerConfiguration().WriteTo.File(Path.Combine(PluginContext.LogFolder, "SailPlay.log")).CreateLogger();
            ConfigurationService = new BaseConfigurationService<SailPlayPluginConfig>(PluginContext.ConfigFolder);
            // The lambda calls Load on every request, so settings saved through
            // ConfigurationService apply without a restart. ConfigurationService must be assigned
            // before the client is first used.
            var client = new SailPlayClient(() => ConfigurationService.Load().FirstSailPlayAccount);
            Users = new SailPlayUserService(client);
            Loyalty = new LoyaltySailPlayService(client);
            // Users and Loyalty share this client, so both log in with the same account settings.
            var views = new ViewService(logger, new DialogService(), new DialogNotifyService(operations), ConfigurationService, client, Orders, Users, Loyalty);

            _disposables = new CompositeDisposable
            {
                operations.AddButtonToOrderScreen("SailPlay: гость", (order, os, vm) => views.ShowGuestCheckin(os, vm, order)),
                operations.AddButtonToOrderScreen("SailPlay: новый гость", (order, os, vm) => views.ShowPrimaryUserEditor(os, vm, order, PrimaryUserEditorMode.CreateGuest)),
                operations.AddButtonToOrderScreen("SailPlay: новая карта", (order, os, vm) => views.ShowPrimaryUserEditor(os, vm, order, PrimaryUserEditorMode.CreateNewCard)),
                operations.AddButtonToOrderScreen("SailPlay: промокод", (order, os, vm) => views.ShowLoyalty(os, vm, order)),
                operations.AddButtonToPluginsMenu("SailPlay: настройки", views.ShowConfigurator),
                logger
            };
        }

        public void Dispose() => _disposables.Dispose();
    }
}
