/*
 * Runs WzfcPost against a WzfcSite that counts remaining posts. It checks the stored fields, the
 * published state, the listing kind the site records, and login results. The constructor grants
 * ten normal posts and no point posts, so each test starts with quota; one test empties it to see
 * the site refuse. Facilities are stored as one checkbox field per entry of WzfcSite.Facilities,
 * and the Facilities helper turns them back into a comma-joined list for comparison.
 */
using System.Collections.Generic;
using System.Linq;
using HouseClient;
using SiteStandIn;
using Xunit;

namespace Nortaza.Tests
{
    public class WzfcPostTests
    {
        private readonly WzfcSite _site = StandIn.Site<WzfcSite>();

        public WzfcPostTests()
        {
            // Reset before every test: ten normal posts and no point posts.
            _site.NormalPosts = 10;
            _site.PointPosts = 0;
        }

        /// <summary>
        /// Rebuilds the facility list from the checkbox fields: the entry at index i of
        /// WzfcSite.Facilities is included when field ctl00$Main$Facility$i equals on. The result
        /// therefore follows the site's list order, not the input order; with only the fields for
        /// 空调, 热水器 and 宽带 on, it returns those three names joined by commas.
        /// </summary>
        private static string Facilities(Listing listing)
        {
            return string.Join(",", WzfcSite.Facilities.Where((f, i) => listing.Fields["ctl00$Main$Facility$" + i] == "on"));
        }

        [Fact]
        public void PostsAndPublishesTheSaleAndTheRentListing()
        {
            List<HouseData> listings = StandIn.Listings();
            RunResult run = StandIn.Run<WzfcSite>(new WzfcPost(), HousePostAction.Post, listings);

            Assert.True(run.LoggedIn);
            Assert.Equal(2, run.Statuses.Count);
            Assert.True(run.Statuses.All(s => s.Success));
            Listing sale = _site.Store.Find(run.Statuses[0].RemoteId);
            Listing rent = _site.Store.Find(run.Statuses[1].RemoteId);
            Assert.Equal("http://www.wzfc.net/house/view.aspx?id=" + sale.Id, run.Statuses[0].Message);
            Assert.Equal("http://www.wzfc.net/house/view.aspx?id=" + rent.Id, run.Statuses[1].Message);
            // Posting alone is not enough here: both listings must also be marked published by the
            // site.
            Assert.True(_site.IsPublished(sale) && _site.IsPublished(rent));

            // KindOf gives the site's record of which form the listing came through.
            Assert.Equal("sell", _site.KindOf(sale));
            Assert.Equal(listings[0].Title, sale.Fields["ctl00$Main$Title"]);
            Assert.Equal("婺城区宾虹路88号", sale.Fields["ctl00$Main$Address"]);
            Assert.Equal("婺城区", sale.Fields["ctl00$Main$Area"]);
            Assert.Equal("3", sale.Fields["ctl00$Main$Room"]);
            Assert.Equal("2", sale.Fields["ctl00$Main$Hall"]);
            Assert.Equal("1", sale.Fields["ctl00$Main$Toilet"]);
            Assert.Equal("普通住宅", sale.Fields["ctl00$Main$HouseType"]);
            Assert.Equal("5", sale.Fields["ctl00$Main$Floor"]);
            Assert.Equal("11", sale.Fields["ctl00$Main$MaxFloor"]);
            Assert.Equal("2008", sale.Fields["ctl00$Main$BuildYear"]);
            Assert.Equal("南", sale.Fields["ctl00$Main$Toward"]);
            Assert.Equal("高档装修", sale.Fields["ctl00$Main$Decorate"]);
            Assert.Equal("空调,热水器,宽带", Facilities(sale));
            Assert.Equal("98.5", sale.Fields["ctl00$Main$BuildArea"]);
            Assert.Equal("120", sale.Fields["ctl00$Main$Price"]);
            // The unit price is derived as 120 × 10000 / 98.5 = 12182.74 and kept to two decimals.
            Assert.Equal("12182.74", sale.Fields["ctl00$Main$UnitPrice"]);
            // ContentText, not the raw Content, is stored as the body.
            Assert.Equal(listings[0].ContentText, sale.Fields["ctl00$Main$Content"]);
            Assert.Equal("119.6478,29.0790", sale.Fields["ctl00$Main$HiddenField1"]);
            Assert.Single(sale.Images);

            Assert.Equal("rent", _site.KindOf(rent));
            Assert.Equal(listings[1].Title, rent.Fields["ctl00$Main$Title"]);
            Assert.Equal("金东区", rent.Fields["ctl00$Main$Area"]);
            Assert.Equal("2", rent.Fields["ctl00$Main$Room"]);
            Assert.Equal("1", rent.Fields["ctl00$Main$Hall"]);
            Assert.Equal("3", rent.Fields["ctl00$Main$Floor"]);
            Assert.Equal("6", rent.Fields["ctl00$Main$MaxFloor"]);
            // The rent's build year of 2012 differs from the sale's 2008, so a value copied across
            // listings would fail here.
            Assert.Equal("2012", rent.Fields["ctl00$Main$BuildYear"]);
            Assert.Equal("中等装修", rent.Fields["ctl00$Main$Decorate"]);
            Assert.Equal("床,空调,热水器,洗衣机,宽带", Facilities(rent));
            Assert.Equal("72", rent.Fields["ctl00$Main$BuildArea"]);
            // The rent mode is sent as text.
            Assert.Equal("整租", rent.Fields["ctl00$Main$RentMode"]);
            Assert.Equal("1800", rent.Fields["ctl00$Main$Price"]);
            Assert.Equal(listings[1].ContentText, rent.Fields["ctl00$Main$Content"]);
            Assert.Single(rent.Images);
        }

        [Fact]
        public void PostsAWantedAd()
        {
            // The sale listing becomes a wanted ad once its SubType is set to CommunityBuy.
            List<HouseData> wanted = StandIn.Listings().Take(1).ToList();
            wanted[0].SubType = HouseDataSubType.CommunityBuy;
            RunResult run = StandIn.Run<WzfcSite>(new WzfcPost(), HousePostAction.Post, wanted);

            Assert.True(run.Statuses.Single().Success);
            Listing listing = _site.Store.Find(run.Statuses[0].RemoteId);
            // The site files it as seeksell and publishes it, and it keeps the sale's price of
            // 120.
            Assert.Equal("seeksell", _site.KindOf(listing));
            Assert.True(_site.IsPublished(listing));
            Assert.Equal("120", listing.Fields["ctl00$Main$Price"]);
        }

        [Fact]
        public void WithNoPostsLeftTheListingIsNotSent()
        {
            // With the normal quota at zero the site refuses; the store count taken first proves
            // nothing was saved.
            _site.NormalPosts = 0;
            int stored = _site.Store.All.Count;
            RunResult run = StandIn.Run<WzfcSite>(new WzfcPost(), HousePostAction.Post, StandIn.Listings().Take(1).ToList());

            // The status carries the site's refusal text.
            Assert.Equal("你发布次数为0次，不能发布！", run.Statuses.Single().Message);
            Assert.Equal(stored, _site.Store.All.Count);
        }

        [Fact]
        public void ChecksTheLogin()
        {
            WzfcPost poster = new WzfcPost();
            // A new poster has no session until a run logs it in.
            Assert.False(poster.CheckLogin());

            Assert.True(StandIn.Run<WzfcSite>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            // The session from the empty run stays with the poster.
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteMessage()
        {
            RunResult run = StandIn.Run<WzfcSite>(new WzfcPost(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            // A wrong password yields the site's text as LoginMessage and no listing statuses.
            Assert.Equal("用户名或密码错误！", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }
    }
}
