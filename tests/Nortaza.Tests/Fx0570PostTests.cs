/*
 * Runs every test inherited from CsCzMemberPostTests for Fx0570Post, and adds one where a wrong
 * captcha fails the login itself, with the site's alert as LoginMessage.
 */
using HouseClient;
using SiteStandIn;
using Xunit;

namespace Nortaza.Tests
{
    public class Fx0570PostTests : CsCzMemberPostTests<Fx0570Post, Fx0570Site>
    {
        [Fact]
        public void AWrongCaptchaShowsTheSiteAlert()
        {
            RunResult run = StandIn.Run<Fx0570Site>(new Fx0570Post(), HousePostAction.Post, StandIn.Listings(), code: () => "0000");

            Assert.False(run.LoggedIn);
            Assert.Equal("验证码错误，请重新输入！", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }
    }
}
