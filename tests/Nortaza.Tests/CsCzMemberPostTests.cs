/*
 * Shared tests for the posters of sites that run the same member system. Each concrete subclass
 * fixes TPost and TSite, and xUnit runs these facts once per such subclass, never on the abstract
 * class. Sale fields carry the cs_ prefix and rent fields cz_, matching the cs_manage and
 * cz_manage pages the status messages point to. Every check goes through _site, so hosts and the
 * Store belong to whichever site the subclass picks.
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
    /// <summary>The jobs of Fx0570Post and QzfclmPost, whose sites run the same member system.</summary>
    public abstract class CsCzMemberPostTests<TPost, TSite> where TPost : HousePostBase, new() where TSite : CsCzMemberSite
    {
        protected readonly TSite _site = StandIn.Site<TSite>();

        [Fact]
        public void PostsTheSaleAndTheRentListing()
        {
            List<HouseData> listings = StandIn.Listings();
            // Both listings are posted in one run, and the statuses come back in input order, sale
            // first and rent second.
            RunResult run = StandIn.Run<TSite>(new TPost(), HousePostAction.Post, listings);

            Assert.True(run.LoggedIn);
            // Assert.All passes on an empty list too, so this accepts a login with no captcha as
            // well as any number of "OK" answers.
            Assert.All(run.CaptchaAnswers, answer => Assert.Equal("OK", answer));
            Assert.True(run.Statuses.All(s => s.Success));
            Listing sale = _site.Store.Find(run.Statuses[0].RemoteId);
            Listing rent = _site.Store.Find(run.Statuses[1].RemoteId);
            // StartsWith rather than Equal: the message is the manage page on the site's first
            // host and may carry more after the path.
            Assert.StartsWith("http://" + _site.Hosts[0] + "/user/cs_manage.php", run.Statuses[0].Message);
            Assert.StartsWith("http://" + _site.Hosts[0] + "/user/cz_manage.php", run.Statuses[1].Message);

            Assert.True(sale.Sell);
            NameValueCollection f = sale.Fields;
            Assert.Equal("个人", f["cs_infotype"]);
            // 婺城区 is no district of this site: the class takes the first one.
            Assert.Equal("柯城区", f["cs_quyu"]);
            Assert.Equal("婺城区宾虹路88号", f["cs_dz"]);
            Assert.Equal("S1001", f["cs_bh"]);
            Assert.Equal("普通住宅", f["cs_lx"]);
            Assert.Equal(new[] { "三室二厅", "一", "一" }, new[] { f["cs_hx"], f["cs_wei"], f["cs_yt"] });
            Assert.Equal("98.5", f["cs_mj"]);
            // Areas the listing does not give are posted as "0" on these sites rather than left
            // empty.
            Assert.Equal("0", f["cs_ckmj"]);
            Assert.Equal("0", f["cs_jkmj"]);
            Assert.Equal("120", f["cs_jiage"]);
            Assert.Equal("个人产权", f["cs_cq"]);
            Assert.Equal("2008", f["cs_nf"]);
            Assert.Equal("商品房", f["cs_xz"]);
            Assert.Equal("新", f["cs_zx"]);
            Assert.Equal("钢混", f["cs_jiegou"]);
            // Each array pairs expected values with fields in a fixed order, so one assertion
            // checks a whole group.
            Assert.Equal(new[] { "11", "5", "南" }, new[] { f["cs_zlc"], f["cs_lc"], f["cs_cx"] });
            Assert.Equal("30", f["cs_yxts"]);
            Assert.Equal("宽带", f["cs_jcss"]);
            Assert.Equal("银行,商场,学校", f["cs_zbpt"]);
            Assert.Equal(listings[0].ContentText, f["cs_bz"]);
            Assert.Equal(new[] { "王先生", "0579-80000000", "13800000000", "wang@example.com" }, new[] { f["cs_lxr"], f["cs_dh"], f["cs_sj"], f["cs_email"] });
            PostedFile image = sale.Images.Single();
            Assert.Equal("pic1", image.Name);
            // The image is uploaded under pic1 and must match examples/house.jpg byte for byte.
            Assert.Equal(File.ReadAllBytes("examples/house.jpg"), image.Data);

            Assert.False(rent.Sell);
            f = rent.Fields;
            Assert.Equal("1", f["cz_hz"]);
            Assert.Equal("金东区光南路12号", f["cz_dz"]);
            Assert.Equal("R2001", f["cz_bh"]);
            Assert.Equal(new[] { "二室一厅", "一", "一" }, new[] { f["cz_hx"], f["cz_wei"], f["cz_yt"] });
            Assert.Equal("72", f["cz_mj"]);
            Assert.Equal("1800", f["cz_zj"]);
            Assert.Equal("季付", f["cz_fk"]);
            Assert.Equal("2012", f["cz_nf"]);
            Assert.Equal("中档", f["cz_zx"]);
            Assert.Equal(new[] { "6", "3", "南" }, new[] { f["cz_zlc"], f["cz_lc"], f["cz_cx"] });
            Assert.Equal("床,空调,热水器,洗衣机,宽带", f["cz_sb"]);
            Assert.Equal(listings[1].ContentText, f["cz_bz"]);
            Assert.Equal(new[] { "王先生", "13800000000" }, new[] { f["cz_lxr"], f["cz_sj"] });
            Assert.Equal("pic1", rent.Images.Single().Name);
        }

        [Fact]
        public void RefreshesSeededListings()
        {
            Listing sale = _site.Store.Add(true, new NameValueCollection { { "cs_bh", "S1001" } });
            Listing rent = _site.Store.Add(false, new NameValueCollection { { "cz_bh", "R2001" } });
            // Backdated a day, so only a real refresh can pass the check below, which accepts any
            // time within the last minute.
            sale.Refreshed = rent.Refreshed = DateTime.Now.AddDays(-1);

            RunResult run = StandIn.Run<TSite>(new TPost(), HousePostAction.Refresh, StandIn.Listings(), new List<string> { sale.Id.ToString(), rent.Id.ToString() });

            Assert.True(run.Statuses.All(s => s.Success));
            Assert.True(sale.Refreshed > DateTime.Now.AddMinutes(-1));
            Assert.True(rent.Refreshed > DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public void RefreshOfAnUnknownIdShowsTheSiteMessage()
        {
            // 999999 is never handed out by the Store, whose ids start at 1001, so the site
            // answers with its not-found text.
            RunResult run = StandIn.Run<TSite>(new TPost(), HousePostAction.Refresh, StandIn.Listings().Take(1).ToList(), new List<string> { "999999" });

            Assert.Equal("该信息不存在或已被删除！", run.Statuses.Single().Message);
        }

        [Fact]
        public void DeletesSeededListings()
        {
            Listing sale = _site.Store.Add(true, new NameValueCollection { { "cs_bh", "S1001" } });
            Listing rent = _site.Store.Add(false, new NameValueCollection { { "cz_bh", "R2001" } });

            // The sale and rent ids go in one run, in the same order as the two input listings.
            RunResult run = StandIn.Run<TSite>(new TPost(), HousePostAction.Delete, StandIn.Listings(), new List<string> { sale.Id.ToString(), rent.Id.ToString() });

            Assert.True(run.Statuses.All(s => s.Success));
            Assert.Null(_site.Store.Find(sale.Id.ToString()));
            Assert.Null(_site.Store.Find(rent.Id.ToString()));
        }

        [Fact]
        public void ChecksTheLogin()
        {
            TPost poster = new TPost();
            // A new poster has no session, so CheckLogin is false until the run below logs it in.
            Assert.False(poster.CheckLogin());

            Assert.True(StandIn.Run<TSite>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteAlert()
        {
            // After the failed login, the site's alert becomes LoginMessage and no status is
            // produced.
            RunResult run = StandIn.Run<TSite>(new TPost(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            Assert.Equal("用户名或密码错误！", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }
    }
}
