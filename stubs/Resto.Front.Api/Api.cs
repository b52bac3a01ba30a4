// Stand-in for the iikoFront API, Resto.Front.Api (the host's own assembly, not served): the types that the
// plugin uses, with only the members it calls.
using System;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        string GetExternalData(string key);
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
        bool IsAdministrator { get; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        void ChangeProgressBarMessage(string message);
        ICredentials ShowPinDialog(string message);
    }
}

namespace Resto.Front.Api
{
    /// <summary>The class of a plugin that the host creates, found in the plugin's assembly; disposed when unloaded.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>What the host hands to the plugin it loads.</summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; internal set; }
        public static string ConfigFolder { get; internal set; }
        public static string LogFolder { get; internal set; }
    }

    public interface IOperationService
    {
        event Action<string> BarcodeScanned;
        void AddWarningMessage(string message);
        void AddErrorMessage(string message);
        string GetCountryPhoneCode();
        void SetOrderExternalData(IOrder order, string key, string value);
        ICredentials GetCredentials();
        IDisposable AddButtonToOrderScreen(string caption, Action<IOrder, IOperationService, IViewManager> onClick);
        IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> onClick);
    }
}
