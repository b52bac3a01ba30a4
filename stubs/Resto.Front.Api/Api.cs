// Stand-in for the iikoFront API, Resto.Front.Api (the host's own assembly, not served): the types that the
// plugin uses, with only the members it calls.
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        void ChangeProgressBarMessage(string message);
    }
}

namespace Resto.Front.Api
{
    public interface IOperationService
    {
        void AddWarningMessage(string message);
        void AddErrorMessage(string message);
    }
}
