/*
 * Runs XsrmPost against an XsrmSite that asks for a captcha for each submitted listing. It checks
 * the stored fields, per-listing failures that leave the run going, and login and captcha errors.
 * New listings are found by their position after the store count taken before the run, not through
 * status ids. Status links are matched only by their ending.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using HouseClient;
using SiteStandIn;
using Xunit;

namespace Nortaza.Tests
{
    public class XsrmPostTests
    {
        private readonly XsrmSite _site = StandIn.Site<XsrmSite>();

        [Fact]
        public void PostsTheSaleAndTheRentListingWithTheirCaptchas()
        {
            List<HouseData> listings = StandIn.Listings();
            // This count is taken before the run; the listings added by this run are the ones
            // after this index.
            int before = _site.Store.All.Count;
            RunResult run = StandIn.Run<XsrmSite>(new XsrmPost(), HousePostAction.Post, listings);

            Assert.True(run.LoggedIn);
            // One captcha answer per listing.
            Assert.Equal(new[] { "OK", "OK" }, run.CaptchaAnswers);
            Assert.True(run.Statuses.All(s => s.Success));
            List<Listing> stored = _site.Store.All.Skip(before).ToList();
            Assert.Equal(2, stored.Count);
            Listing sale = stored[0], rent = stored[1];
            // Only the path and id are checked, so the host part of the link is not compared.
            Assert.EndsWith("/house/show.asp?id=" + sale.Id, run.Statuses[0].Message);
            Assert.EndsWith("/house/show.asp?id=" + rent.Id, run.Statuses[1].Message);

            Assert.True(sale.Sell);
            NameValueCollection s = sale.Fields;
            // classid and infotype both mark the kind: 1 with the sale text here, 2 with the rent
            // text below.
            Assert.Equal("1", s["classid"]);
            Assert.Equal("出售信息", s["infotype"]);
            Assert.Equal("金色家园", s["xqname"]);
            // The community name fills both the typed name and the list choice.
            Assert.Equal("金色家园", s["xqlist"]);
            // The layout goes as one text value, not as separate room and hall counts.
            Assert.Equal("三室两厅", s["huxing"]);
            Assert.Equal("11", s["zlc"]);
            Assert.Equal("5", s["lc"]);
            // mianji gets 85, the same figure Ynhouse sends as use area, not the build area of
            // 98.5.
            Assert.Equal("85", s["mianji"]);
            Assert.Equal("婺城区", s["quyu"]);
            Assert.Equal("精装修", s["zhuangxiu"]);
            Assert.Equal("南", s["chaoxiang"]);
            Assert.Equal("婺城区宾虹路88号", s["address"]);
            Assert.Equal("120", s["price"]);
            Assert.Equal(listings[0].ContentText, s["content"]);
            Assert.Equal("王先生", s["linkman"]);
            Assert.Equal("13800000000", s["tel"]);
            // One phone number fills both tel and mobile.
            Assert.Equal("13800000000", s["mobile"]);
            Assert.Equal("wang@example.com", s["email"]);
            Assert.Equal("10000", s["qq"]);
            // The account password from StandIn.Password is sent as the listing's own password
            // field.
            Assert.Equal(StandIn.Password, s["infopass"]);

            Assert.False(rent.Sell);
            NameValueCollection r = rent.Fields;
            Assert.Equal("2", r["classid"]);
            Assert.Equal("出租信息", r["infotype"]);
            Assert.Equal("阳光花园", r["xqname"]);
            Assert.Equal("两室一厅", r["huxing"]);
            Assert.Equal("6", r["zlc"]);
            Assert.Equal("3", r["lc"]);
            Assert.Equal("60", r["mianji"]);
            Assert.Equal("金东区", r["quyu"]);
            Assert.Equal("中等装修", r["zhuangxiu"]);
            Assert.Equal("1800", r["price"]);
            Assert.Equal(listings[1].ContentText, r["content"]);
        }

        [Fact]
        public void ARefusedListingShowsTheSiteReasonAndTheNextIsPosted()
        {
            List<HouseData> listings = StandIn.Listings();
            // Without AreaName the site refuses the first listing.
            listings[0].AreaName = null;

            RunResult run = StandIn.Run<XsrmSite>(new XsrmPost(), HousePostAction.Post, listings);

            // Both captchas are still answered: the refusal comes after the captcha, and the run
            // goes on to the rent listing.
            Assert.Equal(new[] { "OK", "OK" }, run.CaptchaAnswers);
            Assert.False(run.Statuses[0].Success);
            // The site's message is kept exactly, including its leading space and full-width
            // comma.
            Assert.Equal(" ，请填写小区名称！", run.Statuses[0].Message);
            Assert.True(run.Statuses[1].Success);
        }

        [Fact]
        public void ASubmitThatGetsNoAnswerFailsAndTheNextIsPosted()
        {
            // The next request to the add path gets no answer.
            _site.FailNext("/house/housesend.asp?action=add");

            RunResult run = StandIn.Run<XsrmSite>(new XsrmPost(), HousePostAction.Post, StandIn.Listings());

            // The run still finishes: the first status holds the network-error text and the second
            // listing posts normally.
            Assert.True(run.Finished);
            Assert.Equal("请确认网络连接是否正确，并且检查服务是否打开", run.Statuses[0].Message);
            Assert.True(run.Statuses[1].Success);
        }

        [Fact]
        public void ChecksTheLogin()
        {
            XsrmPost poster = new XsrmPost();
            // A new poster is not logged in until a run logs it in.
            Assert.False(poster.CheckLogin());

            Assert.True(StandIn.Run<XsrmSite>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteAlert()
        {
            RunResult run = StandIn.Run<XsrmSite>(new XsrmPost(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            // A wrong password leaves the run logged out, with the site's text as LoginMessage and
            // no statuses.
            Assert.Equal("用户名或密码错误！", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }

        [Fact]
        public void AWrongCaptchaShowsTheSiteMessageAndStoresNothing()
        {
            // A wrong captcha on the first listing ends the run: there is one answer holding the
            // site's text, no statuses and no stored listing.
            int before = _site.Store.All.Count;
            RunResult run = StandIn.Run<XsrmSite>(new XsrmPost(), HousePostAction.Post, StandIn.Listings(), code: () => "0000");

            Assert.Equal(new[] { " ，验证码错误！" }, run.CaptchaAnswers);
            Assert.Empty(run.Statuses);
            Assert.Equal(before, _site.Store.All.Count);
        }
    }
}
