/*
 * Data shapes exchanged with the loyalty service's HTTP API, plus the settings used to reach it.
 * Each response type derives from BaseSailPlayResponceContent, so callers check one Status field
 * before trusting the rest of the body.
 */
using System.Text.Json.Serialization;
using Clients.SailPlay.Base;
using Clients.SailPlay.Enums;

namespace Clients.SailPlay.Enums
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ResponceStatus { Error, Success }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum Gender { Male, Female }
}

namespace Clients.SailPlay.Base
{
    /// <summary>
    /// Status is a non-nullable enum whose default is Error, so a body that omits it deserializes
    /// as a failure. The user and promocode services then turn that into null or Failed.
    /// </summary>
    public class BaseSailPlayResponceContent
    {
        public ResponceStatus Status { get; set; }
    }
}

namespace Clients.SailPlay.Models
{
    public class SailPlayConfig
    {
        public string Server { get; set; }
        public string PinCode { get; set; }
        public string StoreDepartmentId { get; set; }
        public string StoreDepartmentKey { get; set; }
    }

    public class UserData : BaseSailPlayResponceContent
    {
        public string Phone { get; set; }
        public string Card { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string BirthDate { get; set; }
        public Gender? Gender { get; set; }
    }
}

namespace Clients.SailPlay.ResponceContent
{
    public class SmsCodeResponceContent : BaseSailPlayResponceContent
    {
        public string SmsCode { get; set; }
    }

    public class LoginResponceContent : BaseSailPlayResponceContent
    {
        public string Token { get; set; }
    }

    public class PromocodeResponceContent : BaseSailPlayResponceContent
    {
        public bool Found { get; set; }
        public bool Available { get; set; }
    }
}
