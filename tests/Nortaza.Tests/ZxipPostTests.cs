/*
 * Tests ZxipPost by running it against the site held in _site and checking the login outcome, the
 * statuses it reports and the listings the site's Store ends up with. Each test calls StandIn.Run
 * with a poster, an action and listings, and, for a delete, the remote ids to act on. xUnit builds
 * a new instance for each test, so the constructor's AccountType applies to every test unless one
 * sets it again before its run. The poster keeps its login state, as ChecksTheLogin shows by
 * reusing one instance.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using HouseClient;
using SiteStandIn;
using Xunit;

namespace Nortaza.Tests
{
    public class ZxipPostTests
    {
        private readonly ZxipSite _site = StandIn.Site<ZxipSite>();

        public ZxipPostTests()
        {
            // This account type is the default for every test; APassAccountLogsInOnTheSecondTry
            // overrides it before it creates its poster.
            _site.AccountType = "中介公司";
        }

        [Fact]
        public void PostsTheSaleAndTheRentListing()
        {
            List<HouseData> listings = StandIn.Listings();
            // The Store may already hold listings, so the count before the run lets Skip(before)
            // pick only the ones this run added.
            int before = _site.Store.All.Count;
            RunResult run = StandIn.Run<ZxipSite>(new ZxipPost(), HousePostAction.Post, listings);

            Assert.True(run.LoggedIn);
            Assert.Equal(2, run.Statuses.Count);
            Assert.True(run.Statuses.All(s => s.Success));
            // The site's answer names no id: the user reads it on the site's list.
            Assert.Null(run.Statuses[0].RemoteId);
            List<Listing> stored = _site.Store.All.Skip(before).ToList();
            // Stored listings follow the order of the input, so stored[0] is the sale and
            // stored[1] the rent, matching listings[0] and listings[1].
            Listing sale = stored[0];
            Listing rent = stored[1];

            Assert.True(sale.Sell);
            Assert.Equal("出售", sale.Fields["HouseType"]);
            Assert.Equal("江南", sale.Fields["Area"]);
            Assert.Equal("普通住宅", sale.Fields["PropertyType"]);
            Assert.Equal(listings[0].Title, sale.Fields["Title"]);
            Assert.Equal("婺城区宾虹路88号", sale.Fields["Address"]);
            Assert.Equal("85", sale.Fields["UseArea"]);
            Assert.Equal("98.5", sale.Fields["BuildArea"]);
            // Room, hall and toilet counts are stored as words, while areas, price, year and
            // floors stay digit strings.
            Assert.Equal("三", sale.Fields["Room"]);
            Assert.Equal("二", sale.Fields["Hall"]);
            Assert.Equal("一", sale.Fields["Toilet"]);
            Assert.Equal("南", sale.Fields["Orientation"]);
            Assert.Equal("120", sale.Fields["Price"]);
            Assert.Equal("2008", sale.Fields["BuildYear"]);
            Assert.Equal("5", sale.Fields["Floor"]);
            Assert.Equal("11", sale.Fields["TotalFloor"]);
            Assert.Equal("空调,热水器,宽带", sale.Fields["Facilities"]);
            Assert.Equal("精装修", sale.Fields["Decoration"]);
            // The remark keeps the CRLF break between the two lines of the listing text.
            Assert.Equal("江南三室两厅，精装修，南北通透。\r\n满五年，唯一住房，随时看房。", sale.Fields["Remark"]);
            Assert.Equal("王先生", sale.Fields["Contact"]);
            Assert.Equal("13800000000", sale.Fields["Phone"]);

            // Only the rent fields that differ from the sale are checked here.
            Assert.False(rent.Sell);
            Assert.Equal("出租", rent.Fields["HouseType"]);
            Assert.Equal("江北", rent.Fields["Area"]);
            Assert.Equal(listings[1].Title, rent.Fields["Title"]);
            Assert.Equal("72", rent.Fields["BuildArea"]);
            Assert.Equal("二", rent.Fields["Room"]);
            Assert.Equal("一", rent.Fields["Hall"]);
            Assert.Equal("1800", rent.Fields["Price"]);
            Assert.Equal("3", rent.Fields["Floor"]);
            Assert.Equal("6", rent.Fields["TotalFloor"]);
            Assert.Equal("床,空调,热水器,洗衣机,宽带", rent.Fields["Facilities"]);
            Assert.Equal("简单装修", rent.Fields["Decoration"]);
        }

        [Fact]
        public void DeletesASeededListing()
        {
            // The listing is put into the Store directly, and its Id is then passed as the remote
            // id, so the delete needs no earlier post.
            Listing listing = _site.Store.Add(true, new NameValueCollection { { "Title", "金色家园三室" } });

            RunResult run = StandIn.Run<ZxipSite>(new ZxipPost(), HousePostAction.Delete, StandIn.Listings().Take(1).ToList(), new List<string> { listing.Id.ToString() });

            Assert.True(run.Statuses.Single().Success);
            Assert.Null(_site.Store.Find(listing.Id.ToString()));
        }

        [Fact]
        public void ADeleteTheSiteRefusesFails()
        {
            // No stored listing has this id, so the delete is expected to come back as a failed
            // status rather than to throw.
            RunResult run = StandIn.Run<ZxipSite>(new ZxipPost(), HousePostAction.Delete, StandIn.Listings().Take(1).ToList(), new List<string> { "999999" });

            Assert.False(run.Statuses.Single().Success);
        }

        [Fact]
        public void ChecksTheLogin()
        {
            ZxipPost poster = new ZxipPost();
            // CheckLogin is false before any run; after the run the same instance reports true.
            Assert.False(poster.CheckLogin());

            Assert.True(StandIn.Run<ZxipSite>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteMessage()
        {
            // With the wrong password the login fails, the site's own text comes back as
            // LoginMessage, and no listing gets a status.
            RunResult run = StandIn.Run<ZxipSite>(new ZxipPost(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            Assert.Equal("用户名或密码不正确。", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }

        [Fact]
        public void APassAccountLogsInOnTheSecondTry()
        {
            // Set before the poster is built, so its run uses this account type; the test checks
            // only that the login ends up succeeding.
            _site.AccountType = "通行证";
            ZxipPost poster = new ZxipPost();

            Assert.True(StandIn.Run<ZxipSite>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            Assert.True(poster.CheckLogin());
        }
    }
}
