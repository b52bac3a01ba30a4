/*
 * The service layer between the views and the HTTP client. OrderService keeps the guest's phone,
 * card and coupon on the host order as external data under fixed keys. The loyalty services wrap
 * SailPlayClient and turn its responses into null or a status value that the views can branch on.
 */
using Clients.SailPlay;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Services
{
    /// <summary>Keeps the guest and the promocode on the host's order.</summary>
    public class OrderService : IOrderUserService, IOrderCouponService, IOrderPaymentService
    {
        /// <summary>
        /// The getters and setters share these keys, so renaming one orphans values already stored
        /// on orders.
        /// </summary>
        private const string PhoneKey = "SailPlay.Phone";
        private const string CardKey = "SailPlay.Card";
        private const string CouponKey = "SailPlay.Coupon";

        public string GetUserPhone(IOrder order) => order.GetExternalData(PhoneKey);

        public string GetUserCard(IOrder order) => order.GetExternalData(CardKey);

        public void AddUser(IOrder order, UserData user, IOperationService operationService)
        {
            operationService.SetOrderExternalData(order, PhoneKey, user.Phone);
            operationService.SetOrderExternalData(order, CardKey, user.Card);
        }

        public string GetCoupon(IOrder order) => order.GetExternalData(CouponKey);

        public string AddCoupon(IOrder order, string coupon, IOperationService operationService)
        {
            operationService.SetOrderExternalData(order, CouponKey, coupon);
            return coupon;
        }
    }
}

namespace Plugin.App.Services.SailPlay
{
    public class SailPlayUserService : ISailPlayUserService
    {
        private readonly SailPlayClient _client;

        public SailPlayUserService(SailPlayClient client)
        {
            _client = client;
        }

        public UserData GetUserDataByPhone(string phone) => _client.GetUserByPhone(phone);

        public UserData GetUserData(string card) => _client.GetUserByCard(card);

        public UserData CreateGuest(string phone, string card) => Created(_client.AddUser(phone, card));

        public UserData CreateNewCard(string phone, string card) => Created(_client.AddCard(phone, card));

        public UserData UpdateUserDataByPhone(string phone, string birthDate, string lastName, string firstName, string middleName, Gender gender) =>
            _client.UpdateUser(phone, birthDate, lastName, firstName, middleName, gender);

        /// <summary>
        /// Only the creation calls filter by Status; lookups and updates return the body as is, so
        /// their callers must check Status themselves.
        /// </summary>
        private static UserData Created(UserData user) => user?.Status == ResponceStatus.Success ? user : null;
    }

    public class LoyaltySailPlayService : ILoyaltySailPlayService
    {
        /// <summary>
        /// Failed means the check itself did not succeed. NotFound and NotAvailable, by contrast,
        /// come from a successful response.
        /// </summary>
        public enum PromocodeStatus { Enable, NotFound, NotAvailable, Failed }

        private readonly SailPlayClient _client;

        public LoyaltySailPlayService(SailPlayClient client)
        {
            _client = client;
        }

        public PromocodeStatus CheckPromocode(string promocode, UserData user)
        {
            var result = _client.CheckPromocode(promocode);
            // This covers both a null body and a non-success status.
            if (result?.Status != ResponceStatus.Success)
            {
                return PromocodeStatus.Failed;
            }
            // Found false gives NotFound regardless of Available. Found true with Available false
            // gives NotAvailable, and both true give Enable.
            return !result.Found ? PromocodeStatus.NotFound : result.Available ? PromocodeStatus.Enable : PromocodeStatus.NotAvailable;
        }
    }
}
