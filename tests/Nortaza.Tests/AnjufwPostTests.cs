using System.Collections.Generic;
using System.Linq;
using HouseClient;
using SiteStandIn;
using Xunit;

namespace Nortaza.Tests
{
    public class AnjufwPostTests
    {
        private readonly AnjufwSite _site = StandIn.Site<AnjufwSite>();

        public AnjufwPostTests()
        {
            // xUnit builds a new instance of this class for every test, so this runs before each
            // one and puts the account type back to "1" after the agent test sets "5".
            _site.AccountType = "1";
        }

        [Fact]
        public void PostsTheSaleAndTheRentListing()
        {
            List<HouseData> listings = StandIn.Listings();
            // Statuses follow the order of the input list: index 0 is the sale and index 1 the
            // rent listing. RemoteId is the Store id, which Find matches against Id.ToString().
            RunResult run = StandIn.Run<AnjufwSite>(new AnjufwPost(), HousePostAction.Post, listings);

            Assert.True(run.LoggedIn);
            Assert.Equal(2, run.Statuses.Count);
            Listing sale = _site.Store.Find(run.Statuses[0].RemoteId);
            Listing rent = _site.Store.Find(run.Statuses[1].RemoteId);
            Assert.True(run.Statuses[0].Success);
            // The success message is the listing's page URL built from the Store id (the first Add
            // gives 1001, then 1002, and so on), and sale and rent use different path patterns.
            Assert.Equal("http://www.anjufw.cn/hs/list/" + sale.Id + ".html", run.Statuses[0].Message);
            Assert.Equal("http://www.anjufw.cn/rent/listing/" + rent.Id + ".html", run.Statuses[1].Message);

            Assert.True(sale.Sell);
            Assert.Equal("4", sale.Fields["lb"]);
            Assert.Equal("S1001", sale.Fields["bh"]);
            Assert.Equal("普通住宅", sale.Fields["yt"]);
            Assert.Equal("江南", sale.Fields["fw"]);
            Assert.Equal("金色家园", sale.Fields["xqm"]);
            Assert.Equal("满五年", sale.Fields["wn"]);
            Assert.Equal("三室二厅", sale.Fields["hx"]);
            Assert.Equal("一厨一卫", sale.Fields["cw"]);
            Assert.Equal("5", sale.Fields["lc"]);
            Assert.Equal("11", sale.Fields["zlc"]);
            Assert.Equal("98.5", sale.Fields["mj"]);
            // An empty string, not null: NameValueCollection gives null for an absent key, so this
            // checks the field is posted with no value.
            Assert.Equal("", sale.Fields["ckmj"]);
            Assert.Equal("2008", sale.Fields["nf"]);
            Assert.Equal("120", sale.Fields["jg"]);
            Assert.Equal("万元净", sale.Fields["dw"]);
            Assert.Equal("可按揭", sale.Fields["fk"]);
            Assert.Equal("高档", sale.Fields["zx"]);
            // Compared with the input's ContentText rather than a literal, so the expectation
            // follows the data StandIn.Listings returns.
            Assert.Equal(listings[0].ContentText, sale.Fields["meno"]);
            Assert.Equal("王先生", sale.Fields["lxr"]);
            Assert.Equal("13800000000", sale.Fields["tel"]);

            Assert.False(rent.Sell);
            Assert.Equal("5", rent.Fields["lb"]);
            Assert.Equal("金东区", rent.Fields["fw"]);
            Assert.Equal("阳光花园", rent.Fields["xqm"]);
            Assert.Equal("二室一厅", rent.Fields["hx"]);
            Assert.Equal("3", rent.Fields["lc"]);
            Assert.Equal("6", rent.Fields["zlc"]);
            Assert.Equal("72", rent.Fields["mj"]);
            Assert.Equal("1800", rent.Fields["zj"]);
            Assert.Equal("元/月", rent.Fields["zjdw"]);
            Assert.Equal("押一付三", rent.Fields["fk"]);
            Assert.Equal("中档", rent.Fields["zx"]);
            // NameValueCollection returns repeated keys joined by commas, so this string holds
            // whether the client posts one field or one field per facility.
            Assert.Equal("床,空调,热水器,洗衣机,宽带", rent.Fields["pz"]);
        }

        [Fact]
        public void DeletesASeededListing()
        {
            Listing listing = _site.Store.Add(true, new System.Collections.Specialized.NameValueCollection { { "xqm", "金色家园" } });

            // One listing and one id, so Single below requires exactly one status.
            RunResult run = StandIn.Run<AnjufwSite>(new AnjufwPost(), HousePostAction.Delete, StandIn.Listings().Take(1).ToList(), new List<string> { listing.Id.ToString() });

            Assert.True(run.Statuses.Single().Success);
            Assert.Null(_site.Store.Find(listing.Id.ToString()));
        }

        [Fact]
        public void DeleteOfAnUnknownIdShowsTheSiteMessage()
        {
            // 999999 is not an id the Store holds here: ids start at 1001 and rise by one per Add,
            // so only the 998,999th Add would produce it.
            RunResult run = StandIn.Run<AnjufwSite>(new AnjufwPost(), HousePostAction.Delete, StandIn.Listings().Take(1).ToList(), new List<string> { "999999" });

            Assert.Equal("没有找到该房源！", run.Statuses.Single().Message);
        }

        [Fact]
        public void ADeleteThatGetsNoAnswerFails()
        {
            // Arms a failure on the delete path; the server answers a failure that has no response
            // by closing the connection unanswered, and the run must still finish with FormError
            // as the status.
            _site.FailNext("/member/eshouse_del.asp");

            RunResult run = StandIn.Run<AnjufwSite>(new AnjufwPost(), HousePostAction.Delete, StandIn.Listings().Take(1).ToList(), new List<string> { "999999" });

            Assert.True(run.Finished);
            Assert.Equal(StringResource.FormError, run.Statuses.Single().Message);
        }

        [Fact]
        public void ChecksTheLogin()
        {
            AnjufwPost poster = new AnjufwPost();
            // A fresh poster has no session, so CheckLogin is false until a run logs it in; the
            // run with an empty list only logs in.
            Assert.False(poster.CheckLogin());

            Assert.True(StandIn.Run<AnjufwSite>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AWrongPasswordShowsTheSiteAlert()
        {
            // The password argument overrides the account's password for this run; after the
            // failed login no listing is attempted, so Statuses stays empty.
            RunResult run = StandIn.Run<AnjufwSite>(new AnjufwPost(), HousePostAction.Post, StandIn.Listings(), password: "wrong");

            Assert.False(run.LoggedIn);
            Assert.Equal("用户名或密码错误，请重新输入！", run.LoginMessage);
            Assert.Empty(run.Statuses);
        }

        [Fact]
        public void AnAgentLogsInOnTheSecondTryAndPostsThroughTheAgentPages()
        {
            // Account type "5" makes the site treat the account as an agent; Skip(1) leaves only
            // the rent listing.
            _site.AccountType = "5";
            AnjufwPost poster = new AnjufwPost();
            RunResult run = StandIn.Run<AnjufwSite>(poster, HousePostAction.Post, StandIn.Listings().Skip(1).ToList());

            Assert.True(run.Statuses.Single().Success);
            Listing rent = _site.Store.Find(run.Statuses[0].RemoteId);
            Assert.Equal("阳光花园", rent.Fields["xqm"]);
            Assert.True(poster.CheckLogin());
        }

        [Fact]
        public void AnExpiredMembershipLogsInAgainAndPosts()
        {
            AnjufwPost poster = new AnjufwPost();
            List<HouseData> sale = StandIn.Listings().Take(1).ToList();
            Assert.True(StandIn.Run<AnjufwSite>(poster, HousePostAction.Post, new List<HouseData>()).LoggedIn);
            // Called between two runs on the same poster, so the second run starts with a session
            // the site no longer accepts and has to log in again before its post can succeed.
            _site.ExpireSessions();

            RunResult run = StandIn.Run<AnjufwSite>(poster, HousePostAction.Post, sale);

            Assert.True(run.Statuses.Last().Success);
            Assert.Equal("金色家园", _site.Store.Find(run.Statuses.Last().RemoteId).Fields["xqm"]);
        }
    }
}
