/*
 * Runs Wz577888Post against a Wz577888Site and checks the stored form fields, the choice between
 * regular and free posting pages, and login results. The choice depends on the membership expiry
 * set on the site. Every field name shares the prefix P, and each stored listing records in its
 * free field which path it came through. The constructor keeps the membership current, so posting
 * takes the regular path unless a test overrides Expiry.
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
    public class Wz577888PostTests
    {
        /// <summary>
        /// This is the common prefix of the site's form field names, read from the site so the two
        /// always agree.
        /// </summary>
        private const string P = Wz577888Site.P;
        private readonly Wz577888Site _site = StandIn.Site<Wz577888Site>();

        public Wz577888PostTests()
        {
            // Runs before every test: an expiry a year ahead makes the membership current, so
            // listings go through the regular pages with free set to 0.
            _site.Expiry = DateTime.Today.AddYears(1);
        }

        [Fact]
        public void PostsTheSaleAndTheRentListing()
        {
            List<HouseData> listings = StandIn.Listings();
            RunResult run = StandIn.Run<Wz577888Site>(new Wz577888Post(), HousePostAction.Post, listings);

            Assert.True(run.LoggedIn);
            Assert.Equal(2, run.Statuses.Count);
            // The status Message is passed as the failure text, so a refused post shows the site's
            // reason.
            Assert.All(run.Statuses, s => Assert.True(s.Success, s.Message));
            Listing sale = _site.Store.Find(run.Statuses[0].RemoteId);
            Listing rent = _site.Store.Find(run.Statuses[1].RemoteId);
            // Both links end in the stored id; only the type query value differs between the sale
            // and the rent.
            Assert.Equal("http://house.wz.zj.cn/house/ShowHouse.aspx?type=sell&id=" + sale.Id, run.Statuses[0].Message);
            Assert.Equal("http://house.wz.zj.cn/house/ShowHouse.aspx?type=hack&id=" + rent.Id, run.Statuses[1].Message);

            Assert.True(sale.Sell);
            NameValueCollection f = sale.Fields;
            Assert.Equal("0", f["free"]);
            Assert.Equal("婺城区", f[P + "ddlArea"]);
            Assert.Equal("江南", f[P + "ddlAddress"]);
            Assert.Equal("金色家园", f[P + "txtCommunity"]);
            // Fields are read in the order listed, so the kitchen count is compared last, after
            // the balcony.
            Assert.Equal(new[] { "3", "2", "1", "1", "1" }, new[] { "ddlRoom", "ddlHall", "ddlToilet", "ddlBalcony", "ddlKitchen" }.Select(n => f[P + n]));
            Assert.Equal("普通住宅", f[P + "ddlHouseType"]);
            Assert.Equal("钢混", f[P + "ddlStructure"]);
            Assert.Equal("高档装修", f[P + "ddlFitment"]);
            Assert.Equal("南", f[P + "ddlOrientation"]);
            Assert.Equal("付3押1", f[P + "ddlPayment"]);
            Assert.Equal("98.5", f[P + "txtArea"]);
            Assert.Equal("5", f[P + "ddlFloor"]);
            Assert.Equal("11", f[P + "ddlTotalFloor"]);
            // The sale price sent is 12182, which equals 120 × 10000 / 98.5 = 12182.74 with the
            // fraction dropped; it is not the total of 120 that other sites receive.
            Assert.Equal("12182", f[P + "txtPrice"]);
            Assert.Equal("已满五年", f[P + "ddlProperty"]);
            Assert.Equal("2008", f[P + "txtYear"]);
            Assert.Equal("王先生", f[P + "txtContact"]);
            Assert.Equal("13800000000", f[P + "txtPhone"]);
            Assert.Equal("金华安家", f[P + "txtCompany"]);
            // ContentText, not Content, is what goes into the remark field.
            Assert.Equal(listings[0].ContentText, f[P + "txtRemark"]);
            // The exact bytes of the example image are compared, not just its length.
            Assert.Equal(File.ReadAllBytes("examples/house.jpg"), sale.Images.Single().Data);

            Assert.False(rent.Sell);
            f = rent.Fields;
            Assert.Equal("金东区", f[P + "ddlArea"]);
            Assert.Equal("多湖", f[P + "ddlAddress"]);
            Assert.Equal("阳光花园", f[P + "txtCommunity"]);
            Assert.Equal("2", f[P + "ddlRoom"]);
            Assert.Equal("1", f[P + "ddlHall"]);
            Assert.Equal("砖混", f[P + "ddlStructure"]);
            Assert.Equal("中档装修", f[P + "ddlFitment"]);
            Assert.Equal("72", f[P + "txtArea"]);
            Assert.Equal("3", f[P + "ddlFloor"]);
            Assert.Equal("6", f[P + "ddlTotalFloor"]);
            // The rent of 1800 passes through unchanged, with no division by area.
            Assert.Equal("1800", f[P + "txtPrice"]);
            Assert.Equal("床,空调,热水器,洗衣机,宽带", f[P + "txtFacility"]);
            Assert.Equal(listings[1].ContentText, f[P + "txtRemark"]);
            Assert.Single(rent.Images);
        }

        [Fact]
        public void AnExpiredMembershipPostsThroughTheFreePages()
        {
            // An expiry of yesterday makes the membership lapsed, overriding the constructor's
            // setting.
            _site.Expiry = DateTime.Today.AddDays(-1);

            RunResult run = StandIn.Run<Wz577888Site>(new Wz577888Post(), HousePostAction.Post, StandIn.Listings().Take(1).ToList());

            Assert.True(run.Statuses.Single().Success, run.Statuses.Single().Message);
            Listing sale = _site.Store.Find(run.Statuses[0].RemoteId);
            // free = 1 shows the listing came through the free pages, while the field names stay
            // the same.
            Assert.Equal("1", sale.Fields["free"]);
            Assert.Equal("金色家园", sale.Fields[P + "txtCommunity"]);
        }

        [Fact]
        public void ChecksTheLogin()
        {
            Wz577888Post poster = new Wz577888Post();

            // An empty run only logs in; the same poster instance then reports the session as
            // live.
            Assert.True(StandIn.Run<Wz577888Site>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteAlert()
        {
            // A wrong password stops the run before any listing, and LoginMessage holds the site's
            // text.
            RunResult run = StandIn.Run<Wz577888Site>(new Wz577888Post(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            Assert.Equal("用户名或密码错误！", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }
    }
}
