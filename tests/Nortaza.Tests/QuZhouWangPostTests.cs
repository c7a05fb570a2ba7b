/*
 * Checks QuZhouWangPost against QuZhouWangSite: posting both listings with a district lookup that
 * can come up empty, an image upload that fails without stopping the post, and refresh and delete
 * of seeded listings, including unknown ids. Posted fields are read back through each status's
 * RemoteId, and seeded listings are added straight into _site.Store. FailNext makes a single
 * request to the given path return the supplied body. Refresh and delete take the remote id as
 * Run's fourth argument, with one HouseData beside it.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using HouseClient;
using SiteStandIn;
using Xunit;

namespace Nortaza.Tests
{
    public class QuZhouWangPostTests
    {
        /// <summary>
        /// Seeding, failure setup and reading back all go through this object, so it must be the
        /// site the run talks to.
        /// </summary>
        private readonly QuZhouWangSite _site = StandIn.Site<QuZhouWangSite>();

        [Fact]
        public void PostsTheSaleAndTheRentListing()
        {
            List<HouseData> listings = StandIn.Listings();
            // The site lists the districts of Quzhou; the rent listing keeps its Jinhua district, which it lacks.
            listings[0].Wymc = "柯城区";
            RunResult run = StandIn.Run<QuZhouWangSite>(new QuZhouWangPost(), HousePostAction.Post, listings);

            Assert.True(run.LoggedIn);
            Assert.Equal(new[] { "OK" }, run.CaptchaAnswers);
            Assert.True(run.Statuses.All(s => s.Success));
            Listing sale = _site.Store.Find(run.Statuses[0].RemoteId);
            Listing rent = _site.Store.Find(run.Statuses[1].RemoteId);
            Assert.Equal("http://www.quzhouwang.com/house/sale-" + sale.Id + ".html", run.Statuses[0].Message);
            Assert.Equal("http://www.quzhouwang.com/house/rent-" + rent.Id + ".html", run.Statuses[1].Message);
            byte[] jpeg = File.ReadAllBytes("examples/house.jpg");

            Assert.True(sale.Sell);
            Assert.Equal("1", sale.Fields["InfoType"]);
            Assert.Equal("S1001", sale.Fields["HouseCode"]);
            Assert.Equal(listings[0].Title, sale.Fields["Title"]);
            Assert.Equal("金色家园", sale.Fields["CommunityName"]);
            // With Wymc set above, the sale's district is found and AreaID is "1".
            Assert.Equal("1", sale.Fields["AreaID"]);
            Assert.Equal("婺城区宾虹路88号", sale.Fields["Address"]);
            Assert.Equal(new[] { "3", "2", "1", "5", "11" }, new[] { "Room", "Hall", "Toilet", "Floor", "FloorAll" }.Select(f => sale.Fields[f]));
            Assert.Equal("98.5", sale.Fields["BuildArea"]);
            Assert.Equal("2008", sale.Fields["BuildYear"]);
            Assert.Equal("精装修", sale.Fields["Fitment"]);
            Assert.Equal("南", sale.Fields["Toward"]);
            Assert.Equal("普通住宅", sale.Fields["HouseType"]);
            Assert.Equal("13800000000", sale.Fields["Tel"]);
            Assert.Equal("120", sale.Fields["Price"]);
            // Unlike the other sites here, this form takes the HTML Content, not ContentText.
            Assert.Equal(listings[0].Content, sale.Fields["Content"]);
            Assert.Equal(jpeg, sale.Images.Single().Data);

            Assert.False(rent.Sell);
            Assert.Equal("R2001", rent.Fields["HouseCode"]);
            Assert.Equal(listings[1].Title, rent.Fields["Title"]);
            Assert.Equal("阳光花园", rent.Fields["CommunityName"]);
            // The rent's district is not found, so AreaID is sent as an empty string rather than
            // left out.
            Assert.Equal("", rent.Fields["AreaID"]);
            Assert.Equal(new[] { "2", "1", "1", "3", "6" }, new[] { "Room", "Hall", "Toilet", "Floor", "FloorAll" }.Select(f => rent.Fields[f]));
            Assert.Equal("72", rent.Fields["BuildArea"]);
            Assert.Equal("押一付三", rent.Fields["PayType"]);
            Assert.Equal("整租", rent.Fields["RentType"]);
            Assert.Equal("中等装修", rent.Fields["Fitment"]);
            Assert.Equal("床,空调,热水器,洗衣机,宽带", rent.Fields["Config"]);
            Assert.Equal("1800", rent.Fields["Price"]);
            Assert.Equal(listings[1].Content, rent.Fields["Content"]);
            Assert.Equal(jpeg, rent.Images.Single().Data);
        }

        [Fact]
        public void AnImageUploadAnsweredByAnErrorPageIsSkipped()
        {
            // Only the next upload gets the error page as its body; the post must go on and store
            // the listing with no images.
            _site.FailNext("/SWFupload/upload.ashx", "<html><body><h1>Server Error in '/' Application.</h1></body></html>");

            RunResult run = StandIn.Run<QuZhouWangSite>(new QuZhouWangPost(), HousePostAction.Post, StandIn.Listings().Take(1).ToList());

            Assert.True(run.Statuses.Single().Success, run.Statuses.Single().Message);
            Assert.Empty(_site.Store.Find(run.Statuses[0].RemoteId).Images);
        }

        [Fact]
        public void ChecksTheLogin()
        {
            QuZhouWangPost poster = new QuZhouWangPost();
            Assert.False(poster.CheckLogin());

            Assert.True(StandIn.Run<QuZhouWangSite>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteMessage()
        {
            RunResult run = StandIn.Run<QuZhouWangSite>(new QuZhouWangPost(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            Assert.Equal("用户名或密码错误！", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }

        [Fact]
        public void AWrongCaptchaShowsTheSiteMessage()
        {
            RunResult run = StandIn.Run<QuZhouWangSite>(new QuZhouWangPost(), HousePostAction.Post, StandIn.Listings(), code: () => "0000");

            Assert.Equal(new[] { "验证码错误！" }, run.CaptchaAnswers);
            Assert.False(run.Finished);
            Assert.Empty(run.Statuses);
        }

        [Fact]
        public void RefreshesASeededListing()
        {
            Listing listing = _site.Store.Add(true, new NameValueCollection { { "Title", "江南三室两厅" } });
            // Moved a day back so that the check below can pass only if the refresh set a new
            // time.
            listing.Refreshed = listing.Refreshed.AddDays(-1);

            RunResult run = StandIn.Run<QuZhouWangSite>(new QuZhouWangPost(), HousePostAction.Refresh, StandIn.Listings().Take(1).ToList(), new List<string> { listing.Id.ToString() });

            Assert.True(run.Statuses.Single().Success);
            Assert.True(listing.Refreshed > System.DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public void RefreshOfAnUnknownIdShowsTheSiteMessage()
        {
            // An id the store lacks returns the site's message as the status text.
            RunResult run = StandIn.Run<QuZhouWangSite>(new QuZhouWangPost(), HousePostAction.Refresh, StandIn.Listings().Take(1).ToList(), new List<string> { "999999" });

            Assert.Equal("该房源不存在或已删除！", run.Statuses.Single().Message);
        }

        [Fact]
        public void DeletesASeededListing()
        {
            Listing listing = _site.Store.Add(false, new NameValueCollection { { "Title", "江北两室一厅出租" } });

            // Skip(1) pairs the rent HouseData with the seeded listing, which Add(false) stored as
            // a rent.
            RunResult run = StandIn.Run<QuZhouWangSite>(new QuZhouWangPost(), HousePostAction.Delete, StandIn.Listings().Skip(1).ToList(), new List<string> { listing.Id.ToString() });

            Assert.True(run.Statuses.Single().Success);
            // Find returns null once the store no longer holds the id.
            Assert.Null(_site.Store.Find(listing.Id.ToString()));
        }

        [Fact]
        public void DeleteOfAnUnknownIdFails()
        {
            // Deleting an id the store lacks gives a failed status carrying the message checked
            // below.
            RunResult run = StandIn.Run<QuZhouWangSite>(new QuZhouWangPost(), HousePostAction.Delete, StandIn.Listings().Take(1).ToList(), new List<string> { "999999" });

            Assert.False(run.Statuses.Single().Success);
            Assert.Equal("删除失败", run.Statuses.Single().Message);
        }
    }
}
