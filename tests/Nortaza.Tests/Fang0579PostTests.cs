/*
 * Checks that Fang0579Post logs in with one captcha and posts both listings to Fang0579Site, where
 * most form fields carry the prefix in P. The sale and rent fields are read back from _site.Store
 * through each status's RemoteId, and the page address is returned as the status message. A login
 * check on a kept poster, a wrong password and a wrong captcha follow, each showing the site's
 * alert text. Because xUnit builds a new instance per test, each test gets its own site from
 * StandIn.Site.
 */
using System.Collections.Generic;
using System.Linq;
using HouseClient;
using SiteStandIn;
using Xunit;

namespace Nortaza.Tests
{
    public class Fang0579PostTests
    {
        /// <summary>
        /// The form's field names carry this prefix, so P + "Title" reads the posted title; only
        /// cityClassid is read without it.
        /// </summary>
        private const string P = "ctl00$ContentPlaceHolder1$";
        private readonly Fang0579Site _site = StandIn.Site<Fang0579Site>();

        [Fact]
        public void PostsTheSaleAndTheRentListing()
        {
            List<HouseData> listings = StandIn.Listings();
            RunResult run = StandIn.Run<Fang0579Site>(new Fang0579Post(), HousePostAction.Post, listings);

            Assert.True(run.LoggedIn);
            Assert.Equal(new[] { "OK" }, run.CaptchaAnswers);
            Assert.True(run.Statuses.All(s => s.Success));
            Listing sale = _site.Store.Find(run.Statuses[0].RemoteId);
            Listing rent = _site.Store.Find(run.Statuses[1].RemoteId);
            // Sale and rent pages share one address pattern that differs only in the stored id.
            Assert.Equal("http://manage.vip.0579.cn/House_Show.aspx?N=" + sale.Id, run.Statuses[0].Message);
            Assert.Equal("http://manage.vip.0579.cn/House_Show.aspx?N=" + rent.Id, run.Statuses[1].Message);

            Assert.True(sale.Sell);
            Assert.Equal("S1001", sale.Fields[P + "Number"]);
            Assert.Equal(listings[0].Title, sale.Fields[P + "Title"]);
            Assert.Equal("金色家园", sale.Fields[P + "CommName"]);
            Assert.Equal("1", sale.Fields[P + "CityID"]);
            Assert.Equal("0", sale.Fields[P + "AreaID"]);
            // cityClassid joins CityID and AreaID with a comma: the sale's 1 and 0 give "1,0", and
            // the rent's AreaID of 11 gives "1,11" below.
            Assert.Equal("1,0", sale.Fields["cityClassid"]);
            Assert.Equal("婺城区宾虹路88号", sale.Fields[P + "Address"]);
            Assert.Equal("小高层", sale.Fields[P + "HouseKind"]);
            Assert.Equal(new[] { "3", "2", "1", "1" }, new[] { "Room", "Hall", "Toilet", "Balcony" }.Select(n => sale.Fields[P + n]));
            Assert.Equal("5", sale.Fields[P + "Floor"]);
            Assert.Equal("11", sale.Fields[P + "TotalFloor"]);
            Assert.Equal("98.5", sale.Fields[P + "BuildArea"]);
            Assert.Equal("120", sale.Fields[P + "Price"]);
            Assert.Equal("出让", sale.Fields[P + "Land"]);
            Assert.Equal("2008", sale.Fields[P + "BuildYear"]);
            Assert.Equal("1", sale.Fields[P + "FiveYear"]);
            Assert.Equal("精装修", sale.Fields[P + "Fitment"]);
            Assert.Equal("南", sale.Fields[P + "Toward"]);
            Assert.Equal("钢混", sale.Fields[P + "Structure"]);
            // The form gets the plain ContentText, not the HTML Content.
            Assert.Equal(listings[0].ContentText, sale.Fields[P + "Content"]);
            Assert.Equal("王先生", sale.Fields[P + "LinkMan"]);
            Assert.Equal("13800000000", sale.Fields[P + "Tel"]);
            Assert.Single(sale.Images);

            Assert.False(rent.Sell);
            Assert.Equal("R2001", rent.Fields[P + "Number"]);
            Assert.Equal("阳光花园", rent.Fields[P + "CommName"]);
            Assert.Equal("11", rent.Fields[P + "AreaID"]);
            Assert.Equal("1,11", rent.Fields["cityClassid"]);
            Assert.Equal("多层", rent.Fields[P + "HouseKind"]);
            Assert.Equal(new[] { "2", "1", "1", "1" }, new[] { "Room", "Hall", "Toilet", "Balcony" }.Select(n => rent.Fields[P + n]));
            Assert.Equal("3", rent.Fields[P + "Floor"]);
            Assert.Equal("6", rent.Fields[P + "TotalFloor"]);
            Assert.Equal("72", rent.Fields[P + "BuildArea"]);
            Assert.Equal("1800", rent.Fields[P + "Price"]);
            Assert.Equal("中等装修", rent.Fields[P + "Fitment"]);
            // Rent-only fields (rent type, minimum term, payment) have no counterpart in the sale
            // form.
            Assert.Equal("整租", rent.Fields[P + "RentType"]);
            Assert.Equal("半年", rent.Fields[P + "MinTerm"]);
            Assert.Equal("一季一付", rent.Fields[P + "PayType"]);
            Assert.Equal("床,空调,热水器,洗衣机,宽带", rent.Fields[P + "Facility"]);
            Assert.Equal("砖混", rent.Fields[P + "Structure"]);
            Assert.Equal("王先生", rent.Fields[P + "LinkMan"]);
            Assert.Single(rent.Images);
        }

        [Fact]
        public void ChecksTheLoginThroughTheBase()
        {
            Fang0579Post poster = new Fang0579Post();
            // A new poster is not logged in until a run has logged it in.
            Assert.False(poster.CheckLogin());

            // An empty listing list makes the run only log in; the same poster then passes
            // CheckLogin.
            Assert.True(StandIn.Run<Fang0579Site>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteAlert()
        {
            RunResult run = StandIn.Run<Fang0579Site>(new Fang0579Post(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            // With a wrong password the site's alert becomes LoginMessage and no listing is tried.
            Assert.Equal("用户名或密码错误！", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }

        [Fact]
        public void AWrongCaptchaShowsTheSiteAlertForAnotherTry()
        {
            // A wrong typed code records the site's alert as the captcha answer and leaves the run
            // unfinished with no statuses.
            RunResult run = StandIn.Run<Fang0579Site>(new Fang0579Post(), HousePostAction.Post, StandIn.Listings(), code: () => "0000");

            Assert.Equal(new[] { "验证码错误！" }, run.CaptchaAnswers);
            Assert.False(run.Finished);
            Assert.Empty(run.Statuses);
        }
    }
}
