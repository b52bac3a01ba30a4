/*
 * Contracts between the plugin's views and its services: order-level storage of the guest and
 * promocode, guest lookups and changes in the loyalty account, promocode checks, and navigation.
 * OrderService implements all three order interfaces, so one instance can be injected as any of
 * them.
 */
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Services.SailPlay;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces
{
    public interface IOrderCouponService
    {
        string GetCoupon(IOrder order);
        /// <summary>
        /// Returns the coupon that was stored; OrderService does this by echoing its argument.
        /// </summary>
        string AddCoupon(IOrder order, string coupon, IOperationService operationService);
    }

    public interface IOrderUserService
    {
        string GetUserPhone(IOrder order);
        string GetUserCard(IOrder order);
        void AddUser(IOrder order, UserData user, IOperationService operationService);
    }

    /// <summary>
    /// Has no members, so it adds nothing that callers can invoke.
    /// </summary>
    public interface IOrderPaymentService
    {
    }

    public interface ISailPlayUserService
    {
        UserData GetUserDataByPhone(string phone);
        UserData GetUserData(string card);
        UserData CreateGuest(string phone, string card);
        UserData CreateNewCard(string phone, string card);
        UserData UpdateUserDataByPhone(string phone, string birthDate, string lastName, string firstName, string middleName, Gender gender);
    }

    public interface ILoyaltySailPlayService
    {
        LoyaltySailPlayService.PromocodeStatus CheckPromocode(string promocode, UserData user);
    }

    public interface IViewService
    {
        void NavigateToLoyalty(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order);
        void NavigateToSecondaryUserEditor(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order);
    }
}
