/*
 * Runs YnhousePost against a YnhouseSite and checks the stored fields, which form each SubType is
 * sent to, and login and captcha failures. A run of two listings answers three captchas, one more
 * than the number of listings. A wrong code ends the run after the first captcha, with Finished
 * still false. KindOf reports the form a stored listing came through, and Sell reports whether it
 * is a sale.
 */
using System.Collections.Generic;
using System.Linq;
using HouseClient;
using SiteStandIn;
using Xunit;

namespace Nortaza.Tests
{
    public class YnhousePostTests
    {
        private readonly YnhouseSite _site = StandIn.Site<YnhouseSite>();

        [Fact]
        public void PostsTheSaleAndTheRentListing()
        {
            List<HouseData> listings = StandIn.Listings();
            RunResult run = StandIn.Run<YnhouseSite>(new YnhousePost(), HousePostAction.Post, listings);

            Assert.True(run.LoggedIn);
            // Three captcha answers for two listings.
            Assert.Equal(new[] { "OK", "OK", "OK" }, run.CaptchaAnswers);
            Assert.Equal(2, run.Statuses.Count);
            Assert.True(run.Statuses.All(s => s.Success));
            Listing sale = _site.Store.Find(run.Statuses[0].RemoteId);
            Listing rent = _site.Store.Find(run.Statuses[1].RemoteId);
            Assert.Equal("http://www.ynhouse.com/second/show.action?id=" + sale.Id, run.Statuses[0].Message);
            Assert.Equal("http://www.ynhouse.com/second/show.action?id=" + rent.Id, run.Statuses[1].Message);

            Assert.True(sale.Sell);
            Assert.Equal("house", _site.KindOf(sale));
            Assert.Equal(listings[0].Title, sale.Fields["info.title"]);
            Assert.Equal("婺城区", sale.Fields["info.area"]);
            // section joins 江南, the value Wz577888 stores as ddlAddress, and the community name
            // with a hyphen.
            Assert.Equal("江南-金色家园", sale.Fields["info.section"]);
            Assert.Equal("金色家园", sale.Fields["info.community"]);
            Assert.Equal("婺城区宾虹路88号", sale.Fields["info.address"]);
            Assert.Equal("3", sale.Fields["info.room"]);
            Assert.Equal("2", sale.Fields["info.hall"]);
            Assert.Equal("1", sale.Fields["info.toilet"]);
            Assert.Equal("5", sale.Fields["info.floor"]);
            Assert.Equal("11", sale.Fields["info.totalFloor"]);
            Assert.Equal("98.5", sale.Fields["info.buildArea"]);
            // A use area of 85 is sent beside the build area of 98.5.
            Assert.Equal("85", sale.Fields["info.useArea"]);
            Assert.Equal("南", sale.Fields["info.orientation"]);
            // Fitment uses this site's short wording, which differs from what the other sites
            // receive for the same listing.
            Assert.Equal("精装", sale.Fields["info.fitment"]);
            Assert.Equal("多层", sale.Fields["info.buildType"]);
            Assert.Equal("钢混", sale.Fields["info.structure"]);
            Assert.Equal("空调,热水器,宽带", sale.Fields["info.facility"]);
            Assert.Equal("个人产权", sale.Fields["info.property"]);
            Assert.Equal("2008", sale.Fields["info.buildYear"]);
            Assert.Equal("120", sale.Fields["info.price"]);
            Assert.Equal("贷款", sale.Fields["info.payment"]);
            Assert.Equal("电话预约", sale.Fields["info.viewTime"]);
            Assert.Equal("15", sale.Fields["info.days"]);
            Assert.Equal(listings[0].ContentText, sale.Fields["info.content"]);
            Assert.Equal("王先生", sale.Fields["info.linkman"]);
            Assert.Equal("13800000000", sale.Fields["info.phone"]);
            // uploadCount matches the single image stored.
            Assert.Equal("1", sale.Fields["uploadCount"]);
            Assert.Single(sale.Images);

            Assert.False(rent.Sell);
            Assert.Equal("house", _site.KindOf(rent));
            Assert.Equal(listings[1].Title, rent.Fields["info.title"]);
            Assert.Equal("金东区", rent.Fields["info.area"]);
            Assert.Equal("阳光花园", rent.Fields["info.community"]);
            Assert.Equal("2", rent.Fields["info.room"]);
            Assert.Equal("1", rent.Fields["info.hall"]);
            Assert.Equal("3", rent.Fields["info.floor"]);
            Assert.Equal("6", rent.Fields["info.totalFloor"]);
            Assert.Equal("72", rent.Fields["info.buildArea"]);
            // The rent listing's fitment is also sent in the short wording.
            Assert.Equal("中装", rent.Fields["info.fitment"]);
            Assert.Equal("床,空调,热水器,洗衣机,宽带", rent.Fields["info.facility"]);
            Assert.Equal("1800", rent.Fields["info.price"]);
            Assert.Equal("付3押1", rent.Fields["info.payment"]);
            Assert.Equal(listings[1].ContentText, rent.Fields["info.content"]);
            Assert.Equal("13800000000", rent.Fields["info.phone"]);
            Assert.Single(rent.Images);
        }

        [Fact]
        public void EachSubTypeGoesToItsOwnForm()
        {
            // Two copies of the sample pair give sale, rent, sale, rent, and each is then given a
            // different SubType.
            List<HouseData> listings = StandIn.Listings().Concat(StandIn.Listings()).ToList();
            listings[0].SubType = HouseDataSubType.Villa;
            listings[1].SubType = HouseDataSubType.Shop;
            listings[2].SubType = HouseDataSubType.Office;
            listings[3].SubType = HouseDataSubType.Unknow;
            RunResult run = StandIn.Run<YnhouseSite>(new YnhousePost(), HousePostAction.Post, listings);

            Assert.True(run.Statuses.All(s => s.Success));
            List<Listing> stored = run.Statuses.Select(s => _site.Store.Find(s.RemoteId)).ToList();
            // Villa, Shop and Office each get their own form; Unknow falls back to the ordinary
            // house form.
            Assert.Equal(new[] { "villa", "store", "office", "house" }, stored.Select(_site.KindOf));
            // Sell follows the input listing, not the SubType: the shop ad stays a rent and the
            // office ad stays a sale.
            Assert.Equal(new[] { true, false, true, false }, stored.Select(l => l.Sell));
            // The villa form still receives the balcony count, and the shop form receives the rent
            // price of 1800.
            Assert.Equal("1", stored[0].Fields["info.balcony"]);
            Assert.Equal("1800", stored[1].Fields["info.price"]);
        }

        [Fact]
        public void ChecksTheLogin()
        {
            YnhousePost poster = new YnhousePost();
            // A new poster has no session yet.
            Assert.False(poster.CheckLogin());

            Assert.True(StandIn.Run<YnhouseSite>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            // The login from the empty run stays with the poster.
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteAlert()
        {
            RunResult run = StandIn.Run<YnhouseSite>(new YnhousePost(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            // A wrong password yields the site's text as LoginMessage and no statuses.
            Assert.Equal("用户名或密码错误！", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }

        [Fact]
        public void AWrongCaptchaShowsTheSiteAlert()
        {
            // A wrong code stops the run at the first captcha: one answer holding the site's text,
            // Finished false and no statuses.
            RunResult run = StandIn.Run<YnhouseSite>(new YnhousePost(), HousePostAction.Post, StandIn.Listings(), code: () => "0000");

            Assert.Equal(new[] { "验证码错误，请重新输入！" }, run.CaptchaAnswers);
            Assert.False(run.Finished);
            Assert.Empty(run.Statuses);
        }
    }
}
