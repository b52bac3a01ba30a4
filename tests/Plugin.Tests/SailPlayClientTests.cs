using Clients.SailPlay;
using Clients.SailPlay.Enums;
using Xunit;

namespace Plugin.Tests
{
    public class SailPlayClientTests
    {
        [Fact]
        public void SendSmsCodeBringsACodeOnlyWithTheStoreKey()
        {
            var response = new SailPlayClient(() => Stands.Config()).SendSmsCode("+79990000001");
            Assert.Equal(ResponceStatus.Success, response.Data.Status);
            Assert.Matches(@"^\d{4}$", response.Data.SmsCode);

            // A wrong key is refused at login, so there is no code.
            response = new SailPlayClient(() => Stands.Config("wrong")).SendSmsCode("+79990000001");
            Assert.Equal(ResponceStatus.Error, response.Data.Status);
            Assert.Null(response.Data.SmsCode);
        }
    }
}
