/*
 * Checks Home0577Post against Home0577Site: a new captcha for each listing, the numeric codes the
 * form expects, refresh and delete of listings seeded straight into _site.Store, and recovery from
 * failures. Post tests read stored fields by their House[...] and HouseDetail[...] names through
 * the RemoteId in each status. FailNext and TimeOutNextForm set up a single failure on the next
 * request, and the run must either report it on the listing or log in again and still post.
 * Refresh and delete get the remote id as Run's fourth argument, with one HouseData beside it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using HouseClient;
using SiteStandIn;
using Xunit;

namespace Nortaza.Tests
{
    public class Home0577PostTests
    {
        /// <summary>
        /// Both seeding and reading back go through this object, so it must be the site the run
        /// talks to.
        /// </summary>
        private readonly Home0577Site _site = StandIn.Site<Home0577Site>();

        [Fact]
        public void PostsTheSaleAndTheRentListing()
        {
            List<HouseData> listings = StandIn.Listings();
            RunResult run = StandIn.Run<Home0577Site>(new Home0577Post(), HousePostAction.Post, listings);

            Assert.True(run.LoggedIn);
            // The code typed for the sale is spent: the rent asks a new one.
            Assert.Equal(new[] { "OK", "OK", "OK" }, run.CaptchaAnswers);
            // Exactly two statuses, and Assert.All passes each message so a failure shows the
            // site's text.
            Assert.Equal(2, run.Statuses.Count);
            Assert.All(run.Statuses, s => Assert.True(s.Success, s.Message));
            Listing sale = _site.Store.Find(run.Statuses[0].RemoteId);
            Listing rent = _site.Store.Find(run.Statuses[1].RemoteId);
            Assert.Equal("http://admin.0577home.net/house/view_" + sale.Id + ".html", run.Statuses[0].Message);
            Assert.Equal("http://admin.0577home.net/house/view_" + rent.Id + ".html", run.Statuses[1].Message);

            Assert.True(sale.Sell);
            NameValueCollection f = sale.Fields;
            Assert.Equal("1", f["House[property_type]"]);
            Assert.Equal("1", f["House[trade_type]"]);
            Assert.Equal("金色家园", f["House[houseName]"]);
            Assert.Equal("501", f["House[estate_id]"]);
            Assert.Equal("1", f["House[regional_id]"]);
            Assert.Equal("12", f["House[street_id]"]);
            Assert.Equal("婺城区宾虹路88号", f["House[address]"]);
            Assert.Equal("1", f["House[land_type]"]);
            Assert.Equal("S1001", f["House[user_code]"]);
            Assert.Equal("98.5", f["House[area]"]);
            // The unit price follows from price and area: 120 × 10000 / 98.5 = 12182.74, and the
            // expected 12182 drops the fraction rather than rounding it.
            Assert.Equal("12182", f["House[unit_price]"]);
            Assert.Equal("120", f["House[price]"]);
            Assert.Equal("南", f["House[orientation]"]);
            Assert.Equal("3", f["House[room]"]);
            Assert.Equal("2", f["House[hall]"]);
            Assert.Equal("1", f["House[toilet]"]);
            Assert.Equal("4", f["House[decoration]"]);
            Assert.Equal("2", f["House[floor_zone]"]);
            Assert.Equal("5", f["House[floor]"]);
            Assert.Equal("11", f["House[total_floor]"]);
            Assert.Equal(listings[0].Title, f["HouseDetail[title]"]);
            Assert.Equal(listings[0].Content, f["HouseDetail[content]"]);
            // Single also asserts there is exactly one image; its bytes must match
            // examples/house.jpg read from the test's working directory.
            PostedFile image = sale.Images.Single();
            Assert.Equal("1", image.Name);
            Assert.Equal(File.ReadAllBytes("examples/house.jpg"), image.Data);

            Assert.False(rent.Sell);
            f = rent.Fields;
            Assert.Equal("2", f["House[trade_type]"]);
            Assert.Equal("阳光花园", f["House[houseName]"]);
            // The rent is posted without an estate id: NameValueCollection gives null for a key
            // never sent.
            Assert.Null(f["House[estate_id]"]);
            Assert.Equal("2", f["House[regional_id]"]);
            Assert.Equal("21", f["House[street_id]"]);
            Assert.Equal("72", f["House[area]"]);
            Assert.Equal("1800", f["House[rent_price]"]);
            Assert.Equal("1", f["House[rent_type]"]);
            Assert.Equal("1", f["House[rent_limit]"]);
            Assert.Equal("3", f["House[decoration]"]);
            Assert.Equal("床,空调,热水器,洗衣机,宽带", f["House[furniture]"]);
            Assert.Equal("2", f["House[room]"]);
            Assert.Equal("3", f["House[floor]"]);
            Assert.Equal("6", f["House[total_floor]"]);
            Assert.Equal(listings[1].Title, f["HouseDetail[title]"]);
            Assert.Single(rent.Images);
        }

        [Fact]
        public void RefreshesASeededListing()
        {
            // Add(true, ...) stores a sale listing directly, without a post, so only the refresh
            // touches it.
            Listing listing = _site.Store.Add(true, new NameValueCollection { { "HouseDetail[title]", "江南三室两厅" } });
            // Moved a day back so that the check below can pass only if the refresh set a new
            // time.
            listing.Refreshed = DateTime.Now.AddDays(-1);

            // The id list names the remote listing to refresh, and a single HouseData goes with
            // it, giving one status.
            RunResult run = StandIn.Run<Home0577Site>(new Home0577Post(), HousePostAction.Refresh, StandIn.Listings().Take(1).ToList(), new List<string> { listing.Id.ToString() });

            Assert.True(run.Statuses.Single().Success);
            Assert.True(listing.Refreshed > DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public void DeletesASeededListing()
        {
            Listing listing = _site.Store.Add(true, new NameValueCollection { { "HouseDetail[title]", "江南三室两厅" } });

            RunResult run = StandIn.Run<Home0577Site>(new Home0577Post(), HousePostAction.Delete, StandIn.Listings().Take(1).ToList(), new List<string> { listing.Id.ToString() });

            Assert.True(run.Statuses.Single().Success);
            // Find returns null once the store no longer holds the id.
            Assert.Null(_site.Store.Find(listing.Id.ToString()));
        }

        [Fact]
        public void ChecksTheLogin()
        {
            Home0577Post poster = new Home0577Post();
            Assert.False(poster.CheckLogin());

            Assert.True(StandIn.Run<Home0577Site>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteMessage()
        {
            RunResult run = StandIn.Run<Home0577Site>(new Home0577Post(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            Assert.Equal("用户名或密码错误。", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }

        [Fact]
        public void AWrongCaptchaShowsTheSiteMessage()
        {
            RunResult run = StandIn.Run<Home0577Site>(new Home0577Post(), HousePostAction.Post, StandIn.Listings(), code: () => "0000");

            Assert.Equal(new[] { "验证码不正确。" }, run.CaptchaAnswers);
            Assert.False(run.Finished);
            Assert.Empty(run.Statuses);
        }

        [Fact]
        public void AFormPageThatGetsNoAnswerFailsTheListing()
        {
            // Only the next request to that form path goes unanswered; the run still finishes and
            // the listing's status carries the network message.
            _site.FailNext("/house/create.html?hasEstate=1");

            RunResult run = StandIn.Run<Home0577Site>(new Home0577Post(), HousePostAction.Post, StandIn.Listings().Take(1).ToList());

            Assert.True(run.Finished);
            Assert.Equal("请确认网络连接是否正确，并且检查服务是否打开", run.Statuses.Single().Message);
        }

        [Fact]
        public void ATimedOutSessionLogsInAgainAndPosts()
        {
            // The next form page reports a timed-out session, so the poster must log in again
            // before posting.
            _site.TimeOutNextForm();

            RunResult run = StandIn.Run<Home0577Site>(new Home0577Post(), HousePostAction.Post, StandIn.Listings().Take(1).ToList());

            Assert.True(run.Statuses.Single().Success, run.Statuses.Single().Message);
            Assert.Equal("金色家园", _site.Store.Find(run.Statuses[0].RemoteId).Fields["House[houseName]"]);
            // Three codes are answered even for this one listing, and the stored name proves the
            // post went through after the new login.
            Assert.Equal(new[] { "OK", "OK", "OK" }, run.CaptchaAnswers);
        }
    }
}
