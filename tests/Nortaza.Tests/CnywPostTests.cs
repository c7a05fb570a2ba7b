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
    public class CnywPostTests
    {
        private readonly CnywSite _site = StandIn.Site<CnywSite>();

        [Fact]
        public void PostsTheSaleAndTheRentListing()
        {
            List<HouseData> listings = StandIn.Listings();
            // The run gets its own StandIn.Listings call while listings keeps another for the
            // expected values, so the test relies on both calls giving equal data.
            RunResult run = StandIn.Run<CnywSite>(new CnywPost(), HousePostAction.Post, StandIn.Listings());

            Assert.True(run.LoggedIn);
            // A single "OK" means one captcha dialog, answered right the first time.
            Assert.Equal(new[] { "OK" }, run.CaptchaAnswers);
            Assert.Equal(2, run.Statuses.Count);
            Assert.True(run.Statuses.All(s => s.Success));
            // The message is the save page's URL, the same for every post of one kind, so the
            // listings are found by RemoteId and not by the message.
            Assert.Equal("http://house.cnyw.net/user.php?ac=sell_save", run.Statuses[0].Message);
            Assert.Equal("http://house.cnyw.net/user.php?ac=rent_save", run.Statuses[1].Message);
            Listing sale = _site.Store.Find(run.Statuses[0].RemoteId);
            Listing rent = _site.Store.Find(run.Statuses[1].RemoteId);
            byte[] image = File.ReadAllBytes("examples/house.jpg");

            Assert.True(sale.Sell);
            Assert.Equal("出售", sale.Fields["infotype"]);
            Assert.Equal("普通住宅", sale.Fields["fangxing"]);
            // Select keeps the order of the names, so the expected values pair with shi, ting,
            // chu, wei and yangtai in turn.
            Assert.Equal(new[] { "3", "2", "1", "1", "1" }, new[] { "shi", "ting", "chu", "wei", "yangtai" }.Select(f => sale.Fields[f]));
            Assert.Equal(listings[0].Title, sale.Fields["title"]);
            Assert.Equal("商品房", sale.Fields["chanquan"]);
            Assert.Equal("婺城区", sale.Fields["quyu"]);
            Assert.Equal("金色家园", sale.Fields["xiaoqu"]);
            Assert.Equal("婺城区宾虹路88号", sale.Fields["dizhi"]);
            Assert.Equal("5", sale.Fields["louceng"]);
            Assert.Equal("11", sale.Fields["zonglouceng"]);
            Assert.Equal("120", sale.Fields["jiage"]);
            Assert.Equal("98.5", sale.Fields["mianji"]);
            Assert.Equal("南", sale.Fields["chaoxiang"]);
            Assert.Equal("精装", sale.Fields["zhuangxiu"]);
            Assert.Equal(listings[0].Content, sale.Fields["content"]);
            Assert.Equal("王先生", sale.Fields["lianxiren"]);
            Assert.Equal("13800000000", sale.Fields["shouji"]);
            // The image must be uploaded under the field name photo.
            Assert.Equal("photo", sale.Images.Single().Name);
            Assert.Equal(image, sale.Images.Single().Data);

            Assert.False(rent.Sell);
            Assert.Equal("出租", rent.Fields["zulin"]);
            Assert.Equal(new[] { "2", "1" }, new[] { "shi", "ting" }.Select(f => rent.Fields[f]));
            Assert.Equal("金东区", rent.Fields["quyu"]);
            Assert.Equal("阳光花园", rent.Fields["xiaoqu"]);
            Assert.Equal("3", rent.Fields["louceng"]);
            Assert.Equal("6", rent.Fields["zonglouceng"]);
            Assert.Equal("不限", rent.Fields["xingbie"]);
            Assert.Equal("1800", rent.Fields["zujin"]);
            Assert.Equal("押一付三", rent.Fields["fuzu"]);
            Assert.Equal("72", rent.Fields["mianji"]);
            Assert.Equal("中装", rent.Fields["zhuangxiu"]);
            // The facilities are posted under sheshi[]; NameValueCollection joins repeated keys
            // with commas, so one checkbox per item still reads as this string.
            Assert.Equal("床,空调,热水器,洗衣机,宽带", rent.Fields["sheshi[]"]);
            Assert.Equal(listings[1].Content, rent.Fields["content"]);
            Assert.Equal(image, rent.Images.Single().Data);
        }

        [Fact]
        public void ASubmitThatGetsNoAnswerFailsAndTheRunGoesOn()
        {
            // The sale submit is armed to fail, and the server drops the connection without an
            // answer. The run must still finish, showing that message as the only status.
            _site.FailNext("/user.php?ac=sell_save");

            RunResult run = StandIn.Run<CnywSite>(new CnywPost(), HousePostAction.Post, StandIn.Listings().Take(1).ToList());

            Assert.True(run.Finished);
            Assert.Equal("请确认网络连接是否正确，并且检查服务是否打开", run.Statuses.Single().Message);
        }

        [Fact]
        public void RefreshesTheSeededSaleAndRentByTheirKind()
        {
            Listing sale = _site.Store.Add(true, new NameValueCollection { { "title", "sale" } });
            Listing rent = _site.Store.Add(false, new NameValueCollection { { "title", "rent" } });
            // Both listings are backdated a day, so any refresh that resets Refreshed to
            // DateTime.Now moves it past before.
            DateTime before = DateTime.Now.AddDays(-1);
            sale.Refreshed = rent.Refreshed = before;

            // A sale id and a rent id go in one run, so the client must refresh each by its kind,
            // as the Sell flag on the seeded listings marks.
            RunResult run = StandIn.Run<CnywSite>(new CnywPost(), HousePostAction.Refresh, StandIn.Listings(), new List<string> { sale.Id.ToString(), rent.Id.ToString() });

            Assert.True(run.Statuses.All(s => s.Success));
            Assert.True(sale.Refreshed > before);
            Assert.True(rent.Refreshed > before);
        }

        [Fact]
        public void DeletesASeededListing()
        {
            Listing listing = _site.Store.Add(true, new NameValueCollection { { "title", "sale" } });

            RunResult run = StandIn.Run<CnywSite>(new CnywPost(), HousePostAction.Delete, StandIn.Listings().Take(1).ToList(), new List<string> { listing.Id.ToString() });

            Assert.True(run.Statuses.Single().Success);
            Assert.Null(_site.Store.Find(listing.Id.ToString()));
        }

        [Fact]
        public void DeleteOfAnUnknownIdFails()
        {
            // 999999 is never an id the Store gives out (the first is 1001), so the delete fails
            // and the status shows the site's text.
            RunResult run = StandIn.Run<CnywSite>(new CnywPost(), HousePostAction.Delete, StandIn.Listings().Take(1).ToList(), new List<string> { "999999" });

            Assert.False(run.Statuses.Single().Success);
            Assert.Equal("删除失败", run.Statuses.Single().Message);
        }

        [Fact]
        public void ChecksTheLogin()
        {
            CnywPost poster = new CnywPost();
            Assert.False(poster.CheckLogin());

            Assert.True(StandIn.Run<CnywSite>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteAlert()
        {
            RunResult run = StandIn.Run<CnywSite>(new CnywPost(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            // This site's wrong-password alert text differs from the Anjufw and Cixi sites, so
            // each test pins its own string.
            Assert.Equal("用户名或密码错误！", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }

        [Fact]
        public void AWrongCaptchaGoesBackToTheCaptchaDialog()
        {
            // The code argument answers every captcha with "0000". The site's error then appears
            // once in CaptchaAnswers, the run does not finish and nothing is posted.
            RunResult run = StandIn.Run<CnywSite>(new CnywPost(), HousePostAction.Post, StandIn.Listings(), code: () => "0000");

            Assert.Equal(new[] { "验证码错误，请重新输入！" }, run.CaptchaAnswers);
            Assert.False(run.Finished);
            Assert.Empty(run.Statuses);
        }
    }
}
