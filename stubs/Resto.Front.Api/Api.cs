// Stand-in for the iikoFront API, Resto.Front.Api (the host's own assembly, not served): the types that the
// plugin uses, with only the members it calls.
using System;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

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
    public interface IOperationService
    {
        event Action<string> BarcodeScanned;
        void AddWarningMessage(string message);
        void AddErrorMessage(string message);
        string GetCountryPhoneCode();
        void SetOrderExternalData(IOrder order, string key, string value);
    }
}
