/*
 * Runs TmsfPost against a TmsfSite through StandIn.Run and checks what the site ends up holding.
 * It covers posting a sale and a rent listing, applying for an unknown community, refreshing and
 * deleting seeded listings, and login and captcha failures. Each test reads stored listings back
 * from _site.Store, so it relies on StandIn.Site returning the same site instance that StandIn.Run
 * posts to. A run gives one status per input listing, in input order. Its RemoteId finds the
 * stored listing, and its Message holds either the listing's link or the site's own text.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using HouseClient;
using SiteStandIn;
using Xunit;

namespace Nortaza.Tests
{
    public class TmsfPostTests
    {
        /// <summary>
        /// Tests that check the store size take a count first and compare against it, rather than
        /// assuming an empty store.
        /// </summary>
        private readonly TmsfSite _site = StandIn.Site<TmsfSite>();

        [Fact]
        public void PostsTheSaleAndTheRentListing()
        {
            // StandIn.Listings yields the sale listing first and the rent listing second, and the
            // statuses below are checked in that order.
            List<HouseData> listings = StandIn.Listings();
            RunResult run = StandIn.Run<TmsfSite>(new TmsfPost(), HousePostAction.Post, listings);

            Assert.True(run.LoggedIn);
            // Two listings produce only one captcha answer; the wrong-captcha test shows this
            // single code belongs to the login step.
            Assert.Equal(new[] { "OK" }, run.CaptchaAnswers);
            Assert.Equal(2, run.Statuses.Count);
            Listing sale = _site.Store.Find(run.Statuses[0].RemoteId);
            Listing rent = _site.Store.Find(run.Statuses[1].RemoteId);
            // The link differs by kind: cslook for the sale and czlook for the rent, each ending
            // in the stored id.
            Assert.Equal("http://www.tmsf.com/esf/xq_cslook_" + sale.Id + ".htm", run.Statuses[0].Message);
            Assert.Equal("http://www.tmsf.com/esf/xq_czlook_" + rent.Id + ".htm", run.Statuses[1].Message);

            Assert.True(sale.Sell);
            NameValueCollection s = sale.Fields;
            Assert.Equal("金色家园", s["sellhouse.communityname"]);
            Assert.Equal("2101", s["sellhouse.communityid"]);
            Assert.Equal("120", s["sellhouse.price"]);
            Assert.Equal("98.5", s["sellhouse.buildarea"]);
            // Room, hall, kitchen, toilet and balcony counts are compared together as one array,
            // in that order.
            Assert.Equal(new[] { "3", "2", "1", "1", "1" }, new[] { s["sellhouse.room"], s["sellhouse.hall"], s["sellhouse.kitchen"], s["sellhouse.toilet"], s["sellhouse.balcony"] });
            Assert.Equal("5", s["sellhouse.floor"]);
            Assert.Equal("11", s["sellhouse.totalfloor"]);
            Assert.Equal("普通住宅", s["sellhouse.usage"]);
            Assert.Equal("精装修", s["sellhouse.decoration"]);
            Assert.Equal("朝南", s["sellhouse.orientation"]);
            Assert.Equal("2008", s["sellhouse.buildyear"]);
            Assert.Equal("1.2", s["sellhouse.propertyfee"]);
            Assert.Equal("预约", s["sellhouse.looktime"]);
            // Title and description are copied unchanged from the input listing, while most other
            // fields carry the site's own wording.
            Assert.Equal(listings[0].Title, s["sellhouse.title"]);
            Assert.Equal(listings[0].Content, s["sellhouse.descr"]);
            Assert.Equal("王先生", s["sellhouse.linkman"]);
            Assert.Equal("13800000000", s["sellhouse.mobile"]);
            // The picture is uploaded first and then referenced by its upload path; the stored
            // image must have exactly the byte length of the example file.
            Assert.StartsWith("http://www.tmsf.com/upload/house/", s["sellhouse.pic"]);
            Assert.Equal("1", s["sellhouse.piccounta"]);
            Assert.Equal(new System.IO.FileInfo("examples/house.jpg").Length, sale.Images.Single().Data.Length);

            Assert.False(rent.Sell);
            NameValueCollection r = rent.Fields;
            // Rent fields use the rentalhouse prefix; renttype, deposit and payment are compared
            // as the codes the site receives.
            Assert.Equal("阳光花园", r["rentalhouse.communityname"]);
            Assert.Equal("2102", r["rentalhouse.communityid"]);
            Assert.Equal("1", r["rentalhouse.renttype"]);
            Assert.Equal("1800", r["rentalhouse.price"]);
            Assert.Equal("1", r["rentalhouse.deposit"]);
            Assert.Equal("3", r["rentalhouse.payment"]);
            Assert.Equal("72", r["rentalhouse.buildarea"]);
            Assert.Equal(new[] { "2", "1" }, new[] { r["rentalhouse.room"], r["rentalhouse.hall"] });
            Assert.Equal("3", r["rentalhouse.floor"]);
            Assert.Equal("6", r["rentalhouse.totalfloor"]);
            Assert.Equal("中等装修", r["rentalhouse.decoration"]);
            // Facilities arrive as one comma-joined list.
            Assert.Equal("床,空调,热水器,洗衣机,宽带", r["rentalhouse.facility"]);
            Assert.Equal(listings[1].Title, r["rentalhouse.title"]);
            Assert.Equal(listings[1].Content, r["rentalhouse.descr"]);
            Assert.Equal("王先生", r["rentalhouse.linkman"]);
            Assert.Single(rent.Images);
        }

        [Fact]
        public void AnUnknownCommunityIsAppliedForAndTheListingWaits()
        {
            // Only the sale listing is used, with AreaName set to a community the site does not
            // know; the application below is expected to carry areaid 3 for the CommName value.
            List<HouseData> listings = StandIn.Listings().Take(1).ToList();
            listings[0].AreaName = "翠苑四区";
            listings[0].CommName = "西湖区";
            // This count is taken before the run, so the last assert proves the listing was not
            // stored while the application waits.
            int stored = _site.Store.All.Count;

            RunResult run = StandIn.Run<TmsfSite>(new TmsfPost(), HousePostAction.Post, listings);

            // The status carries the site's application notice instead of a link.
            Assert.Equal("您的小区申请已提交成功，请等待验证后才可发布该小区的房源", run.Statuses.Single().Message);
            NameValueCollection application = _site.Applications.Last();
            Assert.Equal("翠苑四区", application["webSqCommunity.communityname"]);
            Assert.Equal("3", application["webSqCommunity.areaid"]);
            Assert.Equal(stored, _site.Store.All.Count);
        }

        [Fact]
        public void RefreshesASeededListing()
        {
            // A sale listing is seeded directly and its refresh time is moved back a day, so the
            // check below can only pass if the refresh reset it to now.
            Listing listing = _site.Store.Add(true, new NameValueCollection { { "sellhouse.communityname", "金色家园" } });
            listing.Refreshed = listing.Refreshed.AddDays(-1);

            // The remote id to refresh is passed as a string in the extra id list.
            RunResult run = StandIn.Run<TmsfSite>(new TmsfPost(), HousePostAction.Refresh, StandIn.Listings().Take(1).ToList(), new List<string> { listing.Id.ToString() });

            Assert.True(run.Statuses.Single().Success);
            Assert.True(listing.Refreshed > System.DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public void RefreshOfAnUnknownIdShowsTheSiteMessage()
        {
            // 999999 is an id the site never stored, so the site's not-found text comes back as
            // the status.
            RunResult run = StandIn.Run<TmsfSite>(new TmsfPost(), HousePostAction.Refresh, StandIn.Listings().Take(1).ToList(), new List<string> { "999999" });

            Assert.Equal("该房源不存在或已删除！", run.Statuses.Single().Message);
        }

        [Fact]
        public void DeletesASeededListing()
        {
            // A rent listing is seeded, and the run is given the second input listing, the rent
            // one, to match it.
            Listing listing = _site.Store.Add(false, new NameValueCollection { { "rentalhouse.communityname", "阳光花园" } });

            RunResult run = StandIn.Run<TmsfSite>(new TmsfPost(), HousePostAction.Delete, StandIn.Listings().Skip(1).ToList(), new List<string> { listing.Id.ToString() });

            Assert.True(run.Statuses.Single().Success);
            // Find returns null once the listing has been removed.
            Assert.Null(_site.Store.Find(listing.Id.ToString()));
        }

        [Fact]
        public void ChecksTheLogin()
        {
            TmsfPost poster = new TmsfPost();
            // A new poster has no session yet.
            Assert.False(poster.CheckLogin());

            // An empty listing list makes the run only log in; the poster keeps that session, so
            // CheckLogin is true afterwards.
            Assert.True(StandIn.Run<TmsfSite>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteMessage()
        {
            // A wrong password stops the run before any listing: there are no statuses, and
            // LoginMessage holds the site's text.
            RunResult run = StandIn.Run<TmsfSite>(new TmsfPost(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            Assert.Equal("用户名或密码错误！", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }

        [Fact]
        public void AWrongCaptchaShowsTheSiteMessage()
        {
            // The code callback supplies a wrong captcha; the site's rejection text is recorded as
            // the answer, and the run neither logs in nor posts.
            RunResult run = StandIn.Run<TmsfSite>(new TmsfPost(), HousePostAction.Post, StandIn.Listings(), code: () => "0000");

            Assert.Equal(new[] { "验证码错误！" }, run.CaptchaAnswers);
            Assert.False(run.LoggedIn);
            Assert.Empty(run.Statuses);
        }
    }
}
