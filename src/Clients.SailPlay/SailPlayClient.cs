/*
 * A thin HTTP client for the loyalty API, built on RestSharp. Every public call goes through Call,
 * which reads the current settings and logs in to get a token. It then sends the real request with
 * that token and the non-empty parameters as query-string values. SendSmsCode returns the whole
 * RestResponse, while the other calls return only the deserialized body.
 */
using System;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Clients.SailPlay.ResponceContent;
using RestSharp;

namespace Clients.SailPlay.Interfaces
{
    public interface ISenderClient
    {
        RestResponse<SmsCodeResponceContent> SendSmsCode(string phone);
    }
}

namespace Clients.SailPlay
{
    /// <summary>Calls SailPlay at the configured server, logging in with the store department and PIN code first.</summary>
    public class SailPlayClient : ISenderClient
    {
        /// <summary>
        /// This is invoked on every call rather than once, so settings changed on disk are used by
        /// the next request.
        /// </summary>
        private readonly Func<SailPlayConfig> _config;

        public SailPlayClient(Func<SailPlayConfig> config)
        {
            _config = config;
        }

        public RestResponse<SmsCodeResponceContent> SendSmsCode(string phone) =>
            Call<SmsCodeResponceContent>("users/sms-code", ("phone", phone));

        public UserData GetUserByPhone(string phone) => Call<UserData>("users/info", ("phone", phone)).Data;

        public UserData GetUserByCard(string card) => Call<UserData>("users/info", ("card", card)).Data;

        public UserData AddUser(string phone, string card) => Call<UserData>("users/add", ("phone", phone), ("card", card)).Data;

        public UserData AddCard(string phone, string card) => Call<UserData>("users/add-card", ("phone", phone), ("card", card)).Data;

        public UserData UpdateUser(string phone, string birthDate, string lastName, string firstName, string middleName, Gender gender) =>
            Call<UserData>("users/update", ("phone", phone), ("birthDate", birthDate), ("lastName", lastName),
                ("firstName", firstName), ("middleName", middleName), ("gender", gender.ToString())).Data;

        public PromocodeResponceContent CheckPromocode(string promocode) =>
            Call<PromocodeResponceContent>("promocodes/check", ("promocode", promocode)).Data;

        private RestResponse<T> Call<T>(string method, params (string Name, string Value)[] parameters)
        {
            var config = _config();
            // A new RestClient is created and disposed for each call, so each call costs two
            // requests: the login and then the method itself.
            using (var client = new RestClient(config.Server))
            {
                var login = client.Execute<LoginResponceContent>(new RestRequest("api/v2/login")
                    .AddQueryParameter("storeDepartmentId", config.StoreDepartmentId)
                    .AddQueryParameter("storeDepartmentKey", config.StoreDepartmentKey)
                    .AddQueryParameter("pinCode", config.PinCode));
                // If the login fails or returns no body, the token is sent empty and the second
                // request still goes out.
                var request = new RestRequest("api/v2/" + method).AddQueryParameter("token", login.Data?.Token ?? "");
                foreach (var (name, value) in parameters)
                {
                    // Null or empty values are dropped, so UpdateUser with middleName "" sends no
                    // middleName parameter at all.
                    if (!string.IsNullOrEmpty(value)) request.AddQueryParameter(name, value);
                }
                return client.Execute<T>(request);
            }
        }
    }
}
