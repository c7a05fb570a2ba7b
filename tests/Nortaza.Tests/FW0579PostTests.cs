/*
 * Checks that FW0579Post logs in, answers one captcha and posts the sale and the rent listing from
 * StandIn.Listings to the FW0579Site object, filling each form field from the HouseData. Each test
 * builds its run through StandIn.Run and then reads what was stored through _site.Store, using the
 * RemoteId that each status carries. Other tests cover a login check on a kept poster, a wrong
 * password, a wrong captcha and a personal account, each through the site's own message. The
 * constructor resets Personal before every test, so only the test that sets it sees a refused
 * account.
 */
using System.Collections.Generic;
using System.Linq;
using HouseClient;
using SiteStandIn;
using Xunit;

namespace Nortaza.Tests
{
    public class FW0579PostTests
    {
        /// <summary>
        /// The assertions read stored listings and set Personal through this object, so the run
        /// must talk to the same site instance; xUnit builds a new test class per test, so each
        /// test gets its own call to StandIn.Site.
        /// </summary>
        private readonly FW0579Site _site = StandIn.Site<FW0579Site>();

        public FW0579PostTests()
        {
            // Runs before every test, so only APersonalAccountIsRefused, which sets Personal
            // afterwards, logs in as a personal account.
            _site.Personal = false;
        }

        [Fact]
        public void PostsTheSaleAndTheRentListing()
        {
            List<HouseData> listings = StandIn.Listings();
            // Statuses follow the listing order: index 0 is the sale and index 1 is the rent, as
            // the Sell checks below show.
            RunResult run = StandIn.Run<FW0579Site>(new FW0579Post(), HousePostAction.Post, listings);

            Assert.True(run.LoggedIn);
            Assert.Equal(new[] { "OK" }, run.CaptchaAnswers);
            Assert.True(run.Statuses.All(s => s.Success));
            // RemoteId is the id the site gave the stored listing, and the status Message holds
            // the public page address built from that id.
            Listing sale = _site.Store.Find(run.Statuses[0].RemoteId);
            Listing rent = _site.Store.Find(run.Statuses[1].RemoteId);
            Assert.Equal("http://www.0579fw.com/esf/" + sale.Id + ".html", run.Statuses[0].Message);
            Assert.Equal("http://www.0579fw.com/rent/" + rent.Id + ".html", run.Statuses[1].Message);

            Assert.True(sale.Sell);
            Assert.Equal("S1001", sale.Fields["txtNumber"]);
            Assert.Equal(listings[0].Title, sale.Fields["txtTitle"]);
            Assert.Equal("金色家园", sale.Fields["txtCommunity"]);
            Assert.Equal("市区", sale.Fields["ddlArea"]);
            Assert.Equal("普通住宅", sale.Fields["ddlHouseType"]);
            Assert.Equal("钢混", sale.Fields["ddlStructure"]);
            Assert.Equal("98.5", sale.Fields["txtArea"]);
            Assert.Equal("120", sale.Fields["txtPrice"]);
            Assert.Equal(new[] { "3", "2", "1", "1" }, new[] { "ddlRoom", "ddlHall", "ddlToilet", "ddlKitchen" }.Select(n => sale.Fields[n]));
            Assert.Equal("5", sale.Fields["txtFloor"]);
            Assert.Equal("11", sale.Fields["txtTotalFloor"]);
            Assert.Equal("南", sale.Fields["ddlToward"]);
            Assert.Equal("精装修", sale.Fields["ddlFitment"]);
            Assert.Equal("出让土地", sale.Fields["ddlLand"]);
            Assert.Equal("个人产权", sale.Fields["ddlRight"]);
            // The remark puts a phone line and a break before the HTML Content, while txtContent
            // below gets the plain ContentText.
            Assert.Equal("联系电话：13800000000<br />" + listings[0].Content, sale.Fields["txtRemark"]);
            Assert.Equal(listings[0].ContentText, sale.Fields["txtContent"]);
            Assert.Single(sale.Images);
            // Multiplication binds first and + runs left to right, so the number is built before
            // it becomes text: an Id of 7 gives 7 * 100 + 1 = 701, then "701".
            Assert.Equal(sale.Id * 100 + 1 + "", sale.Fields["defaultpic"]);

            Assert.False(rent.Sell);
            Assert.Equal("R2001", rent.Fields["txtNumber"]);
            Assert.Equal(listings[1].Title, rent.Fields["txtTitle"]);
            Assert.Equal("阳光花园", rent.Fields["txtCommunity"]);
            Assert.Equal("金东区", rent.Fields["ddlArea"]);
            Assert.Equal("砖混", rent.Fields["ddlStructure"]);
            Assert.Equal("72", rent.Fields["txtArea"]);
            Assert.Equal("1800", rent.Fields["txtPrice"]);
            Assert.Equal(new[] { "2", "1", "1", "1" }, new[] { "ddlRoom", "ddlHall", "ddlToilet", "ddlKitchen" }.Select(n => rent.Fields[n]));
            Assert.Equal("3", rent.Fields["txtFloor"]);
            Assert.Equal("6", rent.Fields["txtTotalFloor"]);
            Assert.Equal("中等装修", rent.Fields["ddlFitment"]);
            Assert.Equal("床,空调,热水器,洗衣机,宽带", rent.Fields["chkEquipment"]);
            Assert.Equal("联系电话：13800000000<br />" + listings[1].Content, rent.Fields["txtRemark"]);
            Assert.Single(rent.Images);
            Assert.Equal(rent.Id * 100 + 1 + "", rent.Fields["defaultpic"]);
        }

        [Fact]
        public void ChecksTheLogin()
        {
            FW0579Post poster = new FW0579Post();
            // A new poster has never logged in, so the check fails.
            Assert.False(poster.CheckLogin());

            // With no listings the run only logs in, and reusing the same poster lets CheckLogin
            // afterwards see that session.
            Assert.True(StandIn.Run<FW0579Site>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteMessage()
        {
            RunResult run = StandIn.Run<FW0579Site>(new FW0579Post(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            Assert.Equal("用户名或密码错误", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }

        [Fact]
        public void AWrongCaptchaShowsTheSiteMessageForAnotherTry()
        {
            // The code lambda supplies the typed captcha; a wrong one records the site's reply as
            // the answer, and the run stops unfinished with nothing posted.
            RunResult run = StandIn.Run<FW0579Site>(new FW0579Post(), HousePostAction.Post, StandIn.Listings(), code: () => "0000");

            Assert.Equal(new[] { "验证码错误，请重新输入" }, run.CaptchaAnswers);
            Assert.False(run.Finished);
            Assert.Empty(run.Statuses);
        }

        [Fact]
        public void APersonalAccountIsRefused()
        {
            // This is set after the constructor reset, so the login is refused with the site's
            // text as LoginMessage.
            _site.Personal = true;
            RunResult run = StandIn.Run<FW0579Site>(new FW0579Post(), HousePostAction.Post, StandIn.Listings());

            Assert.False(run.LoggedIn);
            Assert.Equal("您是个人用户，请注册为经纪人类型", run.LoginMessage);
        }
    }
}
