// Stand-in for www.anjufw.cn (安居房屋网), the site of AnjufwPost: member and agent logins, the sale
// and rent forms, the manage pages and delete.
using System.Linq;
using System.Text;

namespace SiteStandIn
{
    public class AnjufwSite : Site
    {
        private static readonly string[] Numerals = { "一", "二", "三", "四", "五" };

        public AnjufwSite()
        {
            AccountType = "1";
        }

        public override string[] Hosts
        {
            get { return new[] { "www.anjufw.cn" }; }
        }

        /// <summary>The kind the account logs in as: 1 a member, 5 an agent.</summary>
        public string AccountType { get; set; }

        /// <summary>Ends the membership of every session now open: its next form page sends it to logout.</summary>
        public void ExpireSessions()
        {
            foreach (Session session in Sessions.Values)
                session["expired"] = true;
        }

        public override Response Serve(Request request)
        {
            string page = request.Path.Substring(request.Path.LastIndexOf('/') + 1);
            bool agent = request.Path.StartsWith("/administer/");
            if (request.Path == "/member/login.asp")
                return LoginPage();
            if (request.Path == "/member/chklogin.asp")
                return Login(request);
            if (request.Path == "/member/logout.asp")
            {
                request.Session.Clear();
                request.Session.User = null;
                return Redirect("login.asp");
            }
            if (request.Session.User == null || agent && (string)request.Session["kind"] != "5")
                return Page("<script>alert('请先登录！');location.href='/member/login.asp';</script>");
            if (page == "main.asp" || page == "center.asp" || page == "top.asp")
                return Page("<html><body>会员中心 " + request.Session.User + "</body></html>");
            if (page == "eshouse_fabu.asp" || page == "jjr_hsfabu.asp" || page == "eshouse_fabu1.asp" || page == "jjrhouse_fabu1.asp")
            {
                if (request.Session.ContainsKey("expired"))
                    return Page("<script>alert('您的会员已过期，请重新登录！');window.location.href='logout.asp?action=logout';</script>");
                return FormPage(page == "eshouse_fabu.asp" || page == "jjr_hsfabu.asp", agent);
            }
            if ((page == "eshouse_save.asp" || page == "jjrhouse_save.asp") && request.IsPost)
                return Save(request, agent);
            if (page == "eshouse.asp" || page == "jjrhouse.asp")
                return ManagePage(agent ? null : request.Query["xxlb"]);
            if (page == "eshouse_del.asp" && request.IsPost)
            {
                if (!Store.Remove(request.Form["id"]))
                    return Alert("没有找到该房源！");
                return Page("<script>alert('删除房源成功！');location.href='" + (agent ? "jjrhouse.asp" : "eshouse.asp?xxlb=4") + "';</script>");
            }
            return NotFound();
        }

        private Response LoginPage()
        {
            return Page("<html><body>"
                + "<form name=\"search\" action=\"/search.asp\">" + Input("key") + "</form>"
                + "<form name=\"top\" action=\"/member/chklogin.asp\">" + Input("user") + "</form>"
                + "<form name=\"login\" method=\"post\" action=\"chklogin.asp\"><table>"
                + Row("用户名：", Input("reg_user")) + Row("密码：", Input("reg_pwd", "", "password"))
                + Row("", Input("reg_type", "1", "hidden") + "<input type=\"image\" name=\"imageField\" src=\"/images/login.gif\" />")
                + "</table></form></body></html>");
        }

        private Response Login(Request request)
        {
            if (!IsAccount(request.Form["reg_user"], request.Form["reg_pwd"]) || request.Form["reg_type"] != AccountType)
                return Alert("用户名或密码错误，请重新输入！");
            request.Session.User = request.Form["reg_user"];
            request.Session["kind"] = AccountType;
            return Page("<html><body>登录成功，正在转向会员中心……<script>location.href='index.asp';</script></body></html>");
        }

        private Response FormPage(bool sell, bool agent)
        {
            string[] layouts = Enumerable.Range(0, 5).SelectMany(r => new[] { Numerals[r] + "室" }.Concat(Enumerable.Range(0, 2).Select(h => Numerals[r] + "室" + Numerals[h] + "厅"))).ToArray();
            string[] floors = Enumerable.Range(1, 40).Select(f => f.ToString()).ToArray();
            StringBuilder html = new StringBuilder("<html><body><form name=\"fabu\" method=\"post\" action=\"" + (agent ? "jjrhouse_save.asp" : "eshouse_save.asp") + "\"><table>");
            html.Append(Row("<label>房源类别：</label>", sell ? Select("lb", "4=出售") : Select("lb", "1=单间出租", "5=整套出租")));
            html.Append(Row("<label>房源编号：</label>", Input("bh")));
            html.Append(Row("<label>业　　态：</label>", Select("yt", "普通住宅", "公寓", "别墅", "商铺", "写字楼", "厂房", "仓库")));
            html.Append(Row("<label>方　　位：</label>", Select("fw", "江南", "江北", "婺城新区", "金东区", "开发区")));
            html.Append(Row("<label>小区名称：</label>", Input("xqm") + (sell ? Select("wn", "满五年", "没满") : string.Empty)));
            html.Append(Row("<label>户　　型：</label>", Select("hx", layouts) + Select("cw", "一厨", "一厨一卫", "一厨二卫", "二厨二卫")));
            html.Append(Row("<label>楼　　层：</label>", "第" + Select("lc", floors) + "层 共" + Select("zlc", floors) + "层"));
            html.Append(Row("<label>建筑面积：</label>", Input("mj") + "平方米"));
            if (sell)
                html.Append(Row("<label>车库面积：</label>", Input("ckmj") + "平方米"));
            html.Append(Row("<label>建造年份：</label>", Input("nf")));
            html.Append(sell ? Row("<label>价　　格：</label>", Input("jg") + Select("dw", "万元净", "万元"))
                : Row("<label>租　　金：</label>", Input("zj") + Select("zjdw", "元/月", "元/年")));
            html.Append(Row("<label>付款方式：</label>", sell ? Select("fk", "一次性", "可按揭") : Select("fk", "押一付一", "押一付三", "押二付三", "半年付", "年付")));
            if (!sell)
                html.Append(Row("<label>配置设施：</label>", string.Concat(new[] { "床", "空调", "热水器", "洗衣机", "冰箱", "电视", "宽带" }.Select(f => f + "<input type=\"checkbox\" name=\"pz\" value=\"" + f + "\" /> "))));
            html.Append(Row("<label>备　　注：</label>", "<textarea name=\"meno\"></textarea>"));
            html.Append(Row("<label>装潢标准：</label>", Select("zx", "毛坯", "普通", "中档", "高档", "精装")));
            html.Append(Row("<label>土地性质：</label>", Select("td", "_ _", "出让土地", "划拨土地")));
            html.Append(Row("<label>房源证件：</label>", Select("zjqk", "_ _", "双证齐全", "房产证", "土地证")));
            html.Append(Row("<label>所在学区：</label>", Select("xx", "_ _", "环城小学", "南苑小学") + Select("zx2", "_ _", "四中", "五中")));
            html.Append(Row("<label>有 效 期：</label>", Select("yxq", "30", "60", "90")));
            html.Append(Row("<label>联 系 人：</label>", Input("lxr")));
            html.Append(Row("<label>联系电话：</label>", Input("tel")));
            html.Append(Row("", "<input type=\"submit\" name=\"Submit2\" value=\"确认无误，发布房源\" />"));
            return Page(html.Append("</table></form></body></html>").ToString());
        }

        private Response Save(Request request, bool agent)
        {
            string type = request.Form["lb"];
            string price = type == "4" ? request.Form["jg"] : request.Form["zj"];
            float number;
            if (type == null || string.IsNullOrEmpty(request.Form["xqm"]) || !float.TryParse(price, out number))
                return Alert("请填写完整的房源信息！");
            Store.Add(type == "4", request.Form);
            return Page("<script>alert('发布房源成功！');location.href='" + (agent ? "jjrhouse.asp" : "eshouse.asp?xxlb=" + (type == "4" ? "4" : "1")) + "';</script>");
        }

        /// <summary>The listings of the kind (4 sale, 1 rent; all for an agent), newest first.</summary>
        private Response ManagePage(string kind)
        {
            StringBuilder html = new StringBuilder("<html><body><table>");
            foreach (Listing listing in Store.All.Where(l => kind == null || l.Sell == (kind == "4")).Reverse())
            {
                string view = listing.Sell ? "/hs/list/" + listing.Id + ".html" : "/rent/listing/" + listing.Id + ".html";
                html.Append("<tr><td><a href=\"" + view + "\">" + listing.Fields["xqm"] + "</a></td><td><a href=\"modi.asp?id=" + listing.Id + "\">修改</a></td></tr>");
            }
            return Page(html.Append("</table>总共房源 " + Store.All.Count + " 套</body></html>").ToString());
        }
    }
}
