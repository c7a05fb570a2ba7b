/*
 * Checks that Qu0573 logs in without a captcha and posts both listings to Qu0573Site, with fields
 * read back through each status's RemoteId. The site's Limit caps how many listings it accepts;
 * the constructor lifts it for every test, and one test sets it to zero. A failed post or login
 * shows the site's alert text, and the run still finishes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HouseClient;
using SiteStandIn;
using Xunit;

namespace Nortaza.Tests
{
    public class Qu0573Tests
    {
        /// <summary>
        /// Limit and the stored listings are both read through this object, so it must be the site
        /// the run talks to.
        /// </summary>
        private readonly Qu0573Site _site = StandIn.Site<Qu0573Site>();

        public Qu0573Tests()
        {
            // xUnit builds a new instance per test, so this lifts the cap for every test, and only
            // the test that sets Limit back to 0 sees a full account.
            _site.Limit = int.MaxValue;
        }

        [Fact]
        public void PostsTheSaleAndTheRentListing()
        {
            List<HouseData> listings = StandIn.Listings();
            RunResult run = StandIn.Run<Qu0573Site>(new Qu0573(), HousePostAction.Post, listings);

            Assert.True(run.LoggedIn);
            Assert.True(run.Statuses.All(s => s.Success));
            Listing sale = _site.Store.Find(run.Statuses[0].RemoteId);
            Listing rent = _site.Store.Find(run.Statuses[1].RemoteId);
            // Sale and rent pages use different address patterns built from the stored id.
            Assert.Equal("http://www.qz156.com/cs/csdetail_" + sale.Id + ".html", run.Statuses[0].Message);
            Assert.Equal("http://www.qz156.com/cz/czdetail_" + rent.Id + ".html", run.Statuses[1].Message);
            byte[] jpeg = File.ReadAllBytes("examples/house.jpg");

            Assert.True(sale.Sell);
            Assert.Equal("中介", sale.Fields["xxlb"]);
            Assert.Equal("S1001", sale.Fields["bh"]);
            Assert.Equal("婺城区宾虹路88号", sale.Fields["dizhi"]);
            Assert.Equal("婺城区", sale.Fields["quyu"]);
            Assert.Equal("普通住宅", sale.Fields["fwlx"]);
            Assert.Equal("三室二厅", sale.Fields["huxing"]);
            Assert.Equal("一卫", sale.Fields["wei"]);
            Assert.Equal("一阳台", sale.Fields["yangtai"]);
            Assert.Equal("98.5", sale.Fields["mianji"]);
            Assert.Equal("120", sale.Fields["jiage"]);
            Assert.Equal("产权", sale.Fields["chanquan"]);
            Assert.Equal("2008", sale.Fields["niandai"]);
            Assert.Equal("商品房", sale.Fields["fwxz"]);
            Assert.Equal("高档装修", sale.Fields["zxcd"]);
            Assert.Equal("11", sale.Fields["zlc"]);
            Assert.Equal("5", sale.Fields["lc"]);
            Assert.Equal("朝南", sale.Fields["chaoxiang"]);
            Assert.Equal("30", sale.Fields["yxts"]);
            // The remark field gets the plain ContentText.
            Assert.Equal(listings[0].ContentText, sale.Fields["beizhu"]);
            Assert.Equal("王先生", sale.Fields["lxr"]);
            Assert.Equal("13800000000", sale.Fields["shouji"]);
            Assert.Equal("10000", sale.Fields["qq"]);
            // The single image is sent under the field name pic1, and its bytes must match the
            // example file.
            Assert.Equal("pic1", sale.Images.Single().Name);
            Assert.Equal(jpeg, sale.Images.Single().Data);

            Assert.False(rent.Sell);
            Assert.Equal("R2001", rent.Fields["bh"]);
            Assert.Equal("金东区光南路12号", rent.Fields["dizhi"]);
            Assert.Equal("金东区", rent.Fields["quyu"]);
            Assert.Equal("二室一厅", rent.Fields["huxing"]);
            Assert.Equal("72", rent.Fields["mianji"]);
            Assert.Equal("1800", rent.Fields["zujin"]);
            Assert.Equal("季付", rent.Fields["fkfs"]);
            Assert.Equal("中档", rent.Fields["zxcd"]);
            Assert.Equal("6", rent.Fields["zlc"]);
            Assert.Equal("3", rent.Fields["lc"]);
            // Facilities are joined with commas into the one field named sheshi[].
            Assert.Equal("床,空调,热水器,洗衣机,宽带", rent.Fields["sheshi[]"]);
            Assert.Equal(listings[1].ContentText, rent.Fields["beizhu"]);
            Assert.Equal("王先生", rent.Fields["lxr"]);
            Assert.Equal(jpeg, rent.Images.Single().Data);
        }

        [Fact]
        public void ChecksTheLogin()
        {
            Qu0573 poster = new Qu0573();
            Assert.False(poster.CheckLogin());

            Assert.True(StandIn.Run<Qu0573Site>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteAlert()
        {
            RunResult run = StandIn.Run<Qu0573Site>(new Qu0573(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            Assert.Equal("用户名或密码错误！", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }

        [Fact]
        public void AFullAccountReportsTheLimitAndGoesOn()
        {
            // With a limit of 0 both listings are refused with the same limit message, yet the run
            // still finishes.
            _site.Limit = 0;
            RunResult run = StandIn.Run<Qu0573Site>(new Qu0573(), HousePostAction.Post, StandIn.Listings());

            Assert.True(run.Finished);
            Assert.Equal(new[] { "发布达到上限", "发布达到上限" }, run.Statuses.Select(s => s.Message));
        }

        [Fact]
        public void ARefusedPostShowsTheSiteAlert()
        {
            List<HouseData> sale = StandIn.Listings().Take(1).ToList();
            // An empty address makes the site refuse the post; its alert becomes the status
            // message and Success is false.
            sale[0].Address = string.Empty;

            RunResult run = StandIn.Run<Qu0573Site>(new Qu0573(), HousePostAction.Post, sale);

            Assert.False(run.Statuses.Single().Success);
            Assert.Equal("请填写详细地址！", run.Statuses.Single().Message);
        }
    }
}
