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
    public class FC0570PostTests
    {
        private readonly FC0570Site _site = StandIn.Site<FC0570Site>();

        [Fact]
        public void PostsTheSaleAndTheRentListing()
        {
            List<HouseData> listings = StandIn.Listings();
            RunResult run = StandIn.Run<FC0570Site>(new FC0570Post(), HousePostAction.Post, listings);

            Assert.True(run.LoggedIn);
            // Exactly one captcha dialog, answered correctly on the first try.
            Assert.Equal(new[] { "OK" }, run.CaptchaAnswers);
            Assert.Equal(2, run.Statuses.Count);
            Assert.True(run.Statuses.All(s => s.Success));
            // Success messages are the save pages' URLs, so the listings are looked up by RemoteId
            // instead.
            Assert.Equal("http://www.0570fc.com/myoffice/housescssave.asp", run.Statuses[0].Message);
            Assert.Equal("http://www.0570fc.com/myoffice/housesczsave.asp", run.Statuses[1].Message);
            Listing sale = _site.Store.Find(run.Statuses[0].RemoteId);
            Listing rent = _site.Store.Find(run.Statuses[1].RemoteId);
            byte[] image = File.ReadAllBytes("examples/house.jpg");

            Assert.True(sale.Sell);
            Assert.Equal("出售", sale.Fields["housestype"]);
            Assert.Equal(listings[0].Title, sale.Fields["housestitle"]);
            Assert.Equal("S1001", sale.Fields["housesbh"]);
            Assert.Equal("小高层", sale.Fields["houseslx"]);
            Assert.Equal("普通住宅", sale.Fields["housesyt"]);
            // The room layout goes in one combined field, housesfx, not in separate counts.
            Assert.Equal("3室2厅", sale.Fields["housesfx"]);
            Assert.Equal("高档装修", sale.Fields["houseszx"]);
            Assert.Equal("2008", sale.Fields["housesnd"]);
            Assert.Equal("5", sale.Fields["houseslc"]);
            Assert.Equal("11", sale.Fields["houseszlc"]);
            Assert.Equal("南", sale.Fields["housescx"]);
            Assert.Equal("120", sale.Fields["housesjg"]);
            // housesmj holds 85, the value the Cixi test expects as symj, not the 98.5 other sites
            // get as their area.
            Assert.Equal("85", sale.Fields["housesmj"]);
            // An area the listing does not give is posted as "0".
            Assert.Equal("0", sale.Fields["housesccj"]);
            Assert.Equal("婺城区", sale.Fields["housesqu"]);
            Assert.Equal("婺城区宾虹路88号", sale.Fields["housesdz"]);
            Assert.Equal("金色家园", sale.Fields["housesxq"]);
            Assert.Equal("个人产权", sale.Fields["housescq"]);
            Assert.Equal("空调,热水器,宽带", sale.Fields["housesptss"]);
            Assert.Equal(listings[0].ContentText, sale.Fields["housesjs"]);
            Assert.Equal("王先生", sale.Fields["houseslxr"]);
            Assert.Equal("13800000000", sale.Fields["housestel"]);
            Assert.Equal("wang@example.com", sale.Fields["housesemail"]);
            Assert.Equal(image, sale.Images.Single().Data);

            Assert.False(rent.Sell);
            Assert.Equal("出租", rent.Fields["housestype"]);
            Assert.Equal("R2001", rent.Fields["housesbh"]);
            Assert.Equal("多层", rent.Fields["houseslx"]);
            Assert.Equal("2室1厅", rent.Fields["housesfx"]);
            Assert.Equal("中档装修", rent.Fields["houseszx"]);
            Assert.Equal("3", rent.Fields["houseslc"]);
            Assert.Equal("6", rent.Fields["houseszlc"]);
            Assert.Equal("1800", rent.Fields["houseszj"]);
            Assert.Equal("整租", rent.Fields["houseszlfs"]);
            // The rent area here is 60, while the other sites' tests expect 72 for the same
            // listing.
            Assert.Equal("60", rent.Fields["housesmj"]);
            Assert.Equal("金东区", rent.Fields["housesqu"]);
            Assert.Equal("阳光花园", rent.Fields["housesxq"]);
            Assert.Equal("床,空调,热水器,洗衣机,宽带", rent.Fields["housesptss"]);
            Assert.Equal(image, rent.Images.Single().Data);
        }

        [Fact]
        public void ASubmitThatGetsNoAnswerFailsAndTheRunGoesOn()
        {
            // The sale submit is armed to fail, and the server closes the connection without an
            // answer. The run must still finish with that message as its single status.
            _site.FailNext("/myoffice/housescssave.asp");

            RunResult run = StandIn.Run<FC0570Site>(new FC0570Post(), HousePostAction.Post, StandIn.Listings().Take(1).ToList());

            Assert.True(run.Finished);
            Assert.Equal("请确认网络连接是否正确，并且检查服务是否打开", run.Statuses.Single().Message);
        }

        [Fact]
        public void RefreshesASeededListing()
        {
            Listing listing = _site.Store.Add(true, new NameValueCollection { { "housesbh", "S1001" } });
            // The chained assignment makes before equal to the backdated Refreshed exactly, so any
            // refresh moves it past.
            DateTime before = listing.Refreshed = DateTime.Now.AddDays(-1);

            RunResult run = StandIn.Run<FC0570Site>(new FC0570Post(), HousePostAction.Refresh, StandIn.Listings().Take(1).ToList(), new List<string> { listing.Id.ToString() });

            // A successful refresh shows the site's reply as the status message.
            Assert.Equal("刷新成功", run.Statuses.Single().Message);
            Assert.True(listing.Refreshed > before);
        }

        [Fact]
        public void RefreshOfAnUnknownIdShowsTheSiteAlert()
        {
            // 999999 is never handed out by the Store (its ids start at 1001), so the site's alert
            // becomes the failed status.
            RunResult run = StandIn.Run<FC0570Site>(new FC0570Post(), HousePostAction.Refresh, StandIn.Listings().Take(1).ToList(), new List<string> { "999999" });

            Assert.False(run.Statuses.Single().Success);
            Assert.Equal("该房源不存在或已被删除！", run.Statuses.Single().Message);
        }

        [Fact]
        public void DeletesASeededListing()
        {
            Listing listing = _site.Store.Add(false, new NameValueCollection { { "housesbh", "R2001" } });

            // Skip(1) passes the rent listing, matching the seeded listing whose Sell is false.
            RunResult run = StandIn.Run<FC0570Site>(new FC0570Post(), HousePostAction.Delete, StandIn.Listings().Skip(1).ToList(), new List<string> { listing.Id.ToString() });

            Assert.True(run.Statuses.Single().Success);
            Assert.Null(_site.Store.Find(listing.Id.ToString()));
        }

        [Fact]
        public void ChecksTheLogin()
        {
            FC0570Post poster = new FC0570Post();
            Assert.False(poster.CheckLogin());

            Assert.True(StandIn.Run<FC0570Site>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteAlert()
        {
            RunResult run = StandIn.Run<FC0570Site>(new FC0570Post(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            // The site's wrong-password alert text is taken as LoginMessage, and no listing is
            // attempted.
            Assert.Equal("用户名或密码不正确！", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }

        [Fact]
        public void AWrongCaptchaGoesBackToTheCaptchaDialog()
        {
            // Every captcha is answered "0000". The site's error appears once in CaptchaAnswers,
            // and the run ends unfinished with no statuses.
            RunResult run = StandIn.Run<FC0570Site>(new FC0570Post(), HousePostAction.Post, StandIn.Listings(), code: () => "0000");

            Assert.Equal(new[] { "验证码不正确，请重新输入！" }, run.CaptchaAnswers);
            Assert.False(run.Finished);
            Assert.Empty(run.Statuses);
        }
    }
}
