using System;
using System.IO;
using Clients.SailPlay;
using Plugin.App;
using Clients.SailPlay.Enums;
using Plugin.App.Models.Configs;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Validators;
using Resto.Front.Api;
using Xunit;
using static Plugin.App.Services.SailPlay.LoyaltySailPlayService;
using static Plugin.Tests.Stands;

namespace Plugin.Tests
{
    public class StartTests
    {
        [Fact]
        public void ThePluginRegistersItsEntriesAndReleasesThemOnDispose()
        {
            // A separate host, so its button list holds only the entries of the plugin instance
            // loaded here.
            var host = new FrontHost(NewFolder(), "7");
            using (Load(host))
            {
                Assert.Equal(new[] { "SailPlay: гость", "SailPlay: новый гость", "SailPlay: новая карта", "SailPlay: промокод", "SailPlay: настройки" }, host.Buttons);
            }
            // The list is empty after Dispose, so every entry the plugin registered was removed
            // again.
            Assert.Empty(host.Buttons);
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void SettingsAreDefaultsUntilSavedThenLoadBack()
        {
            // A new temp folder holds no saved settings, so Load gives defaults whose account has
            // no server.
            var service = new BaseConfigurationService<SailPlayPluginConfig>(NewFolder());
            Assert.Null(service.Load().FirstSailPlayAccount.Server);

            service.Save(new SailPlayPluginConfig { FirstSailPlayAccount = Config(), AutoShowLoyalty = true });

            var loaded = service.Load();
            Assert.Equal(Server, loaded.FirstSailPlayAccount.Server);
            Assert.Equal("7f3c2a9e", loaded.FirstSailPlayAccount.StoreDepartmentKey);
            Assert.True(loaded.AutoShowLoyalty);
        }

        [Fact]
        public void OnlyAnAdministratorsPinPassesTheAdminCheck()
        {
            // The two lines are the PINs typed for the two checks, in order: 2222 is the
            // non-administrator in Host and 1111 its administrator.
            Console.SetIn(new StringReader("2222\n1111\n"));
            Assert.False(Host.CheckAdminPermission());
            Assert.True(Host.CheckAdminPermission());
        }
    }

    public class GuestCheckinTests
    {
        [Fact]
        public void AGuestFoundByPhoneOrCardIsPutOnTheOrder()
        {
            var (phone, card) = NewGuest();
            Users.CreateGuest(phone, card);

            // The same guest is looked up by phone and then by card, and each result goes on a new
            // order.
            foreach (var user in new[] { Users.GetUserDataByPhone(phone), Users.GetUserData(card) })
            {
                var order = new Order();
                Assert.Equal(ResponceStatus.Success, user.Status);
                Orders.AddUser(order, user, Host);
                Assert.Equal(phone, Orders.GetUserPhone(order));
                Assert.Equal(card, Orders.GetUserCard(order));
            }
            // A phone that no guest was created with gives Error, since the server answers that
            // the user was not found.
            Assert.Equal(ResponceStatus.Error, Users.GetUserDataByPhone(NewGuest().Phone).Status);
        }

        [Fact]
        public void ValidatorsTellAPhoneACardAndNeitherApart()
        {
            Assert.True(new PhoneValidator().Validate("+79991234567").IsValid);
            Assert.False(new CardNumberValidator().Validate("+79991234567").IsValid);
            Assert.True(new CardNumberValidator().Validate("5000123456").IsValid);
            Assert.False(new PhoneValidator().Validate("5000123456").IsValid);
            foreach (var neither in new[] { null, "", "+7", "12ab" })
            {
                Assert.False(new PhoneValidator().Validate(neither).IsValid);
                Assert.False(new CardNumberValidator().Validate(neither).IsValid);
            }
        }
    }

    public class GuestEditorTests
    {
        [Fact]
        public void GuestsAreCreatedOncePerPhoneAndGetNewCards()
        {
            var (phone, card) = NewGuest();
            Assert.Equal(card, Users.CreateGuest(phone, card).Card);
            // The server refuses a phone it already has, and CreateGuest then gives null.
            Assert.Null(Users.CreateGuest(phone, null));

            var (other, newCard) = NewGuest();
            Assert.Null(Users.CreateGuest(other, null).Card);
            Assert.Equal(newCard, Users.CreateNewCard(other, newCard).Card);
            Assert.Equal(other, Users.GetUserData(newCard).Phone);
            // Adding a card needs an existing guest, so a phone nobody has gives null.
            Assert.Null(Users.CreateNewCard(NewGuest().Phone, NewGuest().Card));
        }

        [Fact]
        public void TheOrdersGuestProfileIsUpdatedByPhone()
        {
            var order = new Order();
            Orders.AddUser(order, Users.CreateGuest(NewGuest().Phone, null), Host);

            // The server finds the guest by the phone stored on the order and overwrites all five
            // profile fields with the values sent.
            Users.UpdateUserDataByPhone(Orders.GetUserPhone(order), "1990-05-01", "Иванова", "Анна", "Петровна", Gender.Female);

            var user = Users.GetUserDataByPhone(Orders.GetUserPhone(order));
            Assert.Equal(("1990-05-01", "Иванова", "Анна", "Петровна", Gender.Female), (user.BirthDate, user.LastName, user.FirstName, user.MiddleName, user.Gender));
        }
    }

    public class PromocodeTests
    {
        [Fact]
        public void APromocodeIsCheckedAndOnlyAUsableOneLandsOnTheOrder()
        {
            var order = new Order();
            // The three statuses follow the server's found and available flags: SUMMER10 is found
            // and usable, SPRING5 is found but not usable, and WINTER1 is not found.
            Assert.Equal(PromocodeStatus.Enable, Loyalty.CheckPromocode("SUMMER10", null));
            Orders.AddCoupon(order, "SUMMER10", Host);
            Assert.Equal("SUMMER10", Orders.GetCoupon(order));

            Assert.Equal(PromocodeStatus.NotAvailable, Loyalty.CheckPromocode("SPRING5", null));
            Assert.Equal(PromocodeStatus.NotFound, Loyalty.CheckPromocode("WINTER1", null));
            // With a wrong store key the server refuses the login, so the check ends as Failed
            // rather than NotFound.
            Assert.Equal(PromocodeStatus.Failed, new LoyaltySailPlayService(new SailPlayClient(() => Config("wrong"))).CheckPromocode("SUMMER10", null));
        }
    }
}
