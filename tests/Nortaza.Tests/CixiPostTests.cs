using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using HouseClient;
using SiteStandIn;
using Xunit;

namespace Nortaza.Tests
{
    public class CixiPostTests
    {
        private readonly CixiSite _site = StandIn.Site<CixiSite>();

        [Fact]
        public void PostsTheSaleAndTheRentListing()
        {
            List<HouseData> listings = StandIn.Listings();
            // Both listings go in one run, and statuses follow the input order: the sale first,
            // then the rent.
            RunResult run = StandIn.Run<CixiSite>(new CixiPost(), HousePostAction.Post, listings);

            Assert.True(run.LoggedIn);
            Assert.Equal(2, run.Statuses.Count);
            Listing sale = _site.Store.Find(run.Statuses[0].RemoteId);
            Listing rent = _site.Store.Find(run.Statuses[1].RemoteId);
            Assert.True(run.Statuses[0].Success);
            // Sale and rent share one page pattern, and only the Store id differs (the first Add
            // gives 1001).
            Assert.Equal("http://fdc.cixi.cn/home.asp?id=" + sale.Id, run.Statuses[0].Message);
            Assert.Equal("http://fdc.cixi.cn/home.asp?id=" + rent.Id, run.Statuses[1].Message);

            Assert.True(sale.Sell);
            Assert.Equal("出售", sale.Fields["lx"]);
            Assert.Equal("江南", sale.Fields["qy"]);
            Assert.Equal(listings[0].Title, sale.Fields["title"]);
            Assert.Equal("婺城区宾虹路88号", sale.Fields["address"]);
            Assert.Equal("2008", sale.Fields["jcrq"]);
            Assert.Equal("普通住宅", sale.Fields["wylx"]);
            // The five room fields are joined into one string so that a single assertion covers
            // them in a fixed order.
            Assert.Equal("三,二,一,一,一", string.Join(",", sale.Fields["shi"], sale.Fields["ting"], sale.Fields["wei"], sale.Fields["chu"], sale.Fields["yt"]));
            Assert.Equal("空调,热水器,宽带", sale.Fields["jcss"]);
            Assert.Equal("85", sale.Fields["symj"]);
            Assert.Equal("98.5", sale.Fields["jzmj"]);
            Assert.Equal("南", sale.Fields["cx"]);
            Assert.Equal("豪华装修", sale.Fields["zx"]);
            Assert.Equal("5", sale.Fields["lc"]);
            Assert.Equal("120", sale.Fields["jg"]);
            Assert.Equal("11", sale.Fields["zlc"]);
            Assert.Equal("30", sale.Fields["jzjg"]);
            // A literal with a CR LF inside, so the client must post the description's line break
            // exactly as \r\n.
            Assert.Equal("江南三室两厅，精装修，南北通透。\r\n满五年，唯一住房，随时看房。", sale.Fields["nr"]);

            Assert.False(rent.Sell);
            Assert.Equal("出租", rent.Fields["lx"]);
            Assert.Equal("江北", rent.Fields["qy"]);
            Assert.Equal(listings[1].Title, rent.Fields["title"]);
            Assert.Equal("二,一,一,一,一", string.Join(",", rent.Fields["shi"], rent.Fields["ting"], rent.Fields["wei"], rent.Fields["chu"], rent.Fields["yt"]));
            Assert.Equal("床,空调,热水器,洗衣机,宽带", rent.Fields["jcss"]);
            Assert.Equal("72", rent.Fields["jzmj"]);
            Assert.Equal("普通装修", rent.Fields["zx"]);
            Assert.Equal("3", rent.Fields["lc"]);
            Assert.Equal("1800", rent.Fields["jg"]);
            Assert.Equal("6", rent.Fields["zlc"]);
        }

        [Fact]
        public void DeletesASeededListing()
        {
            // Seeds a listing so the delete has a real target; its Id as a string is what
            // Store.Find and Remove compare.
            Listing listing = _site.Store.Add(true, new NameValueCollection { { "lx", "出售" }, { "title", "金色家园三室" } });

            RunResult run = StandIn.Run<CixiSite>(new CixiPost(), HousePostAction.Delete, StandIn.Listings().Take(1).ToList(), new List<string> { listing.Id.ToString() });

            Assert.True(run.Statuses.Single().Success);
            Assert.Null(_site.Store.Find(listing.Id.ToString()));
        }

        [Fact]
        public void ADeleteTheSiteRefusesFails()
        {
            // 999999 is never handed out, since Store ids start at 1001 and rise by one. Only the
            // failed Success flag is checked, not the message.
            RunResult run = StandIn.Run<CixiSite>(new CixiPost(), HousePostAction.Delete, StandIn.Listings().Take(1).ToList(), new List<string> { "999999" });

            Assert.False(run.Statuses.Single().Success);
        }

        [Fact]
        public void ChecksTheLogin()
        {
            CixiPost poster = new CixiPost();
            Assert.False(poster.CheckLogin());

            Assert.True(StandIn.Run<CixiSite>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            // The same poster that logged in during the run now passes CheckLogin, so the session
            // outlives the run.
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteAlert()
        {
            // The login fails with the site's alert as LoginMessage, and no listing is attempted.
            RunResult run = StandIn.Run<CixiSite>(new CixiPost(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            Assert.Equal("用户名或密码错误，请重新输入！", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }
    }
}
