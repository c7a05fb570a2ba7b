/*
 * Tests qz828Post against the site held in _site for posting, refreshing and deleting listings,
 * and for failed logins from a wrong password or captcha. Unlike the Zxip tests, a post's status
 * carries a RemoteId, which is used to find the stored listing, and its Message is the address of
 * the sale or rent list page. Seeded listings are added to the Store directly and their ids passed
 * to StandIn.Run, so refresh and delete need no earlier post. Each run waits through the 30-second
 * login delay.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using HouseClient;
using SiteStandIn;
using Xunit;

namespace Nortaza.Tests
{
    /// <summary>Each login waits 30 seconds before it posts, so each test takes that long.</summary>
    public class qz828PostTests
    {
        private readonly Qz828Site _site = StandIn.Site<Qz828Site>();

        [Fact]
        public void PostsTheSaleAndTheRentListing()
        {
            List<HouseData> listings = StandIn.Listings();
            RunResult run = StandIn.Run<Qz828Site>(new qz828Post(), HousePostAction.Post, listings);

            Assert.True(run.LoggedIn);
            Assert.Equal(2, run.Statuses.Count);
            // Each status's RemoteId is the key the Store knows the listing by, so Find returns
            // the listing that post created.
            Listing sale = _site.Store.Find(run.Statuses[0].RemoteId);
            Listing rent = _site.Store.Find(run.Statuses[1].RemoteId);
            Assert.True(run.Statuses[0].Success);
            // A successful post reports a list page address, and the sale and rent addresses
            // differ.
            Assert.Equal("http://house.qz828.net/uc/sell_list.aspx", run.Statuses[0].Message);
            Assert.Equal("http://house.qz828.net/uc/rent_list.aspx", run.Statuses[1].Message);

            Assert.True(sale.Sell);
            Assert.Equal("金色家园", sale.Fields["ddl_Community"]);
            Assert.Equal("S1001", sale.Fields["tb_Code"]);
            Assert.Equal("98.5", sale.Fields["tb_Area"]);
            // Rooms, halls and toilets go into one layout value here, not into separate fields.
            Assert.Equal("三室二厅一卫", sale.Fields["ddl_Layout"]);
            Assert.Equal("120", sale.Fields["tb_Price"]);
            Assert.Equal("5", sale.Fields["tb_Floor"]);
            Assert.Equal("11", sale.Fields["tb_TotalFloor"]);
            Assert.Equal("2008", sale.Fields["tb_Year"]);
            Assert.Equal("精装修", sale.Fields["ddl_Decoration"]);
            Assert.Equal("小高层", sale.Fields["ddl_Type"]);
            Assert.Equal("南", sale.Fields["rbl_Orientation"]);
            Assert.Equal(listings[0].Title, sale.Fields["tb_Title"]);
            Assert.Equal("婺城区宾虹路88号", sale.Fields["tb_Address"]);
            Assert.Equal("空调,热水器,宽带", sale.Fields["cbl_Facility"]);
            // The description is the listing's Content unchanged.
            Assert.Equal(listings[0].Content, sale.Fields["tb_Description"]);

            Assert.False(rent.Sell);
            Assert.Equal("阳光花园", rent.Fields["ddl_Community"]);
            Assert.Equal("二室一厅一卫", rent.Fields["ddl_Layout"]);
            Assert.Equal("1800", rent.Fields["tb_Price"]);
            Assert.Equal("3", rent.Fields["tb_Floor"]);
            Assert.Equal("6", rent.Fields["tb_TotalFloor"]);
            Assert.Equal("普通装修", rent.Fields["ddl_Decoration"]);
            Assert.Equal("多层", rent.Fields["ddl_Type"]);
            Assert.Equal(listings[1].Title, rent.Fields["tb_Title"]);
            Assert.Equal("床,空调,热水器,洗衣机,宽带", rent.Fields["cbl_Facility"]);
            // This field is checked only on the rent listing.
            Assert.Equal("否", rent.Fields["rbl_Share"]);
        }

        [Fact]
        public void RefreshesASeededListing()
        {
            // false marks the seeded listing as a rent listing, and Skip(1) passes the rent
            // listing to match it.
            Listing listing = _site.Store.Add(false, new NameValueCollection { { "tb_Title", "阳光花园两室" } });
            // Setting Refreshed a day back lets the later check tell that the refresh moved it
            // forward.
            listing.Refreshed = DateTime.Now.AddDays(-1);

            RunResult run = StandIn.Run<Qz828Site>(new qz828Post(), HousePostAction.Refresh, StandIn.Listings().Skip(1).ToList(), new List<string> { listing.Id.ToString() });

            Assert.True(run.Statuses.Single().Success);
            // A five-minute window leaves room for the login wait and the run itself.
            Assert.True(listing.Refreshed > DateTime.Now.AddMinutes(-5));
        }

        [Fact]
        public void RefreshOfAnUnknownIdShowsTheSiteAlert()
        {
            // For an id the Store does not hold, the site's alert text becomes the status Message.
            RunResult run = StandIn.Run<Qz828Site>(new qz828Post(), HousePostAction.Refresh, StandIn.Listings().Take(1).ToList(), new List<string> { "999999" });

            Assert.False(run.Statuses.Single().Success);
            // The status fails, and its Message carries the site's own alert text rather than text
            // made up by the poster.
            Assert.Equal("该房源不存在或已删除！", run.Statuses.Single().Message);
        }

        [Fact]
        public void DeletesASeededListing()
        {
            // true marks the seeded listing as a sale, and its Id is the one the delete is given.
            Listing listing = _site.Store.Add(true, new NameValueCollection { { "tb_Title", "金色家园三室" } });

            RunResult run = StandIn.Run<Qz828Site>(new qz828Post(), HousePostAction.Delete, StandIn.Listings().Take(1).ToList(), new List<string> { listing.Id.ToString() });

            Assert.True(run.Statuses.Single().Success);
            // The delete succeeds only if the listing is gone from the Store afterwards.
            Assert.Null(_site.Store.Find(listing.Id.ToString()));
        }

        [Fact]
        public void ChecksTheLogin()
        {
            qz828Post poster = new qz828Post();
            // CheckLogin is false before any run; the same instance reports true after logging in.
            Assert.False(poster.CheckLogin());

            Assert.True(StandIn.Run<Qz828Site>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteMessage()
        {
            // A wrong password stops the run at login: LoginMessage carries the site's text and no
            // status is reported.
            RunResult run = StandIn.Run<Qz828Site>(new qz828Post(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            Assert.Equal("用户名或密码错误！", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }

        [Fact]
        public void AWrongCaptchaShowsTheSiteMessage()
        {
            // The code argument supplies the captcha answer; this fixed answer makes the site
            // refuse the login.
            RunResult run = StandIn.Run<Qz828Site>(new qz828Post(), HousePostAction.Post, StandIn.Listings(), code: () => "0000");

            Assert.False(run.LoggedIn);
            // Only the login result and message are checked here; statuses are not asserted.
            Assert.Equal("验证码错误，请重新输入！", run.LoginMessage);
        }
    }
}
