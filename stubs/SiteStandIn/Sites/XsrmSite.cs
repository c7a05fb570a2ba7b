// Stand-in for www.xsrm.com (象山房产), the site of XsrmPost: the member login on the home page,
// the house posting form with its captcha, and the page of a posted listing.
using System.Linq;
using System.Text;

namespace SiteStandIn
{
    public class XsrmSite : Site
    {
        private int _token = 300000;

        public override string[] Hosts
        {
            get { return new[] { "www.xsrm.com" }; }
        }

        public override string SessionCookie
        {
            get { return "ASPSESSIONIDXSRM"; }
        }

        public override Response Serve(Request request)
        {
            string path = request.Path;
            if (path == "/" || path == "/index.asp")
                return HomePage(request);
            if (path == "/user/login.asp" && request.IsPost)
                return Login(request);
            if (path == "/file/code.asp")
                return Captcha(request, "code" + request.Query["s"]);
            if (path == "/house/show.asp")
                return ShowPage(request.Query["id"]);
            if (path == "/house/housesend.asp")
            {
                if (request.Session.User == null)
                    return ErrorPage("您还没有登录，请先登录后再发布信息！");
                return request.IsPost && request.Query["action"] == "add" ? Save(request) : FormPage();
            }
            return NotFound();
        }

        private static string Row4(string caption, string controls, string caption2, string controls2)
        {
            return "<tr><td>" + caption + "</td><td>" + controls + "</td><td>" + caption2 + "</td><td>" + controls2 + "</td></tr>";
        }

        /// <summary>The site's error page: the reasons as list items.</summary>
        private Response ErrorPage(params string[] reasons)
        {
            return Page("<html><head><title>错误信息</title></head><body><table><tr><td>错误信息</td></tr><tr><td><b>产生错误的可能原因：</b><br />"
                + string.Concat(reasons.Select(r => "<li>" + r + "</li>")) + "</td></tr><tr><td><a href=\"javascript:history.go(-1)\">&lt;&lt; 返回上一页</a></td></tr></table></body></html>");
        }

        private Response HomePage(Request request)
        {
            string user = request.Session.User == null
                ? "<form name=\"login\" method=\"post\" action=\"/user/login.asp\">用户名：" + Input("username") + " 密码：" + Input("password", "", "password")
                    + Select("cookietime", "0=不保存", "1=保存一天", "30=保存一月") + "<input type=\"submit\" value=\"登录\" /></form>"
                : "<form name=\"logout\" action=\"/user/logout.asp\">欢迎您，" + request.Session.User + "<input type=\"submit\" value=\"退出\" /></form>";
            return Page("<html><head><title>象山房产</title></head><body><form name=\"search\" action=\"/search.asp\">" + Input("keyword") + "</form>"
                + user + "<a href=\"/house/housesend.asp\">发布房产信息</a></body></html>");
        }

        private Response Login(Request request)
        {
            if (!IsAccount(request.Form["username"], request.Form["password"]))
                return Alert("用户名或密码错误！");
            request.Session.User = request.Form["username"];
            return Page("<script language=\"javascript\">history.back(-1);</script>");
        }

        private Response FormPage()
        {
            string token = (++_token).ToString();
            StringBuilder html = new StringBuilder("<html><body>"
                + "<form name=\"search\" action=\"/search.asp\">" + Input("keyword") + "</form>"
                + "<form name=\"logout\" action=\"/user/logout.asp\"><input type=\"submit\" value=\"退出\" /></form>"
                + "<form name=\"vote\" action=\"/vote.asp\">" + Input("voteid", "3", "hidden") + "</form>"
                + "<form name=\"jump\" action=\"/house/list.asp\">" + Select("classid", "1=二手房产", "2=出租房屋", "3=店铺厂房") + "</form>"
                + "<form name=\"housesend\" method=\"post\" action=\"housesend.asp?action=add\"><table>");
            html.Append(Row("信息分类：", string.Concat(new[] { "二手房产", "出租房屋", "店铺厂房", "求购求租" }.Select((t, i) => Input("classid", (i + 1).ToString(), "radio") + t + " "))));
            html.Append(Row("信息类型：", string.Concat(new[] { "出售", "出租", "求购", "求租" }.Select(t => Input("infotype", t + "信息", "radio") + t + " "))));
            html.Append(Row4("小区名称：", Input("xqname") + Select("xqlist", "=选择小区", "金色家园", "阳光花园", "丹城花园", "石浦新村"),
                "户　　型：", Select("huxing", "一室", "一室一厅", "两室", "两室一厅", "两室两厅", "三室", "三室一厅", "三室两厅", "三室三厅", "四室", "四室一厅", "四室两厅", "四室三厅", "别墅", "写字间", "厂房", "仓库", "商住两用", "其他")));
            html.Append(Row4("楼　　高：", Input("zlc") + "层", "所在楼层：", Input("lc") + "层"));
            html.Append(Row4("面　　积：", Input("mianji") + "平方米", "区　　域：", Select("quyu", "=请选择", "丹城镇", "石浦镇", "西周镇", "爵溪街道", "婺城区", "金东区")));
            html.Append(Row4("装修情况：", Input("zhuangxiu"), "房屋朝向：", Input("chaoxiang")));
            html.Append(Row("详细地址：", Input("address")));
            html.Append(Row("价　　格：", Input("price") + "万元（出租：元/月）"));
            html.Append(Row("备　　注：", "<textarea name=\"content\"></textarea>"));
            html.Append(Row("联系姓名：", Input("linkman")));
            html.Append(Row("联系电话：", Input("tel")));
            html.Append(Row("手机号码：", Input("mobile")));
            html.Append(Row("电子邮箱：", Input("email")));
            html.Append(Row("QQ号码：", Input("qq")));
            html.Append(Row("密码设置：", Input("infopass", "", "password") + "（修改、删除信息时用）"));
            html.Append(Row("验 证 码：", Input("housecode") + Input("codename", token, "hidden") + "<img src=\"/file/code.asp?s=" + token + "\" />"));
            html.Append(Row("", "<input type=\"submit\" value=\"发布信息\" />"));
            return Page(html.Append("</table></form></body></html>").ToString());
        }

        private Response Save(Request request)
        {
            bool captcha = IsCaptcha(request, request.Form["housecode"], "code" + request.Form["codename"]);
            request.Session.Remove("code" + request.Form["codename"]);
            if (!captcha)
                return ErrorPage("验证码错误！");
            float price;
            string[] missing = new[] { "classid=请选择信息分类！", "infotype=请选择信息类型！", "xqname=请填写小区名称！", "linkman=请填写联系姓名！", "infopass=请设置信息密码！" }
                .Where(r => string.IsNullOrEmpty(request.Form[r.Substring(0, r.IndexOf('='))])).Select(r => r.Substring(r.IndexOf('=') + 1)).ToArray();
            if (!float.TryParse(request.Form["price"], out price))
                missing = missing.Concat(new[] { "请正确填写价格！" }).ToArray();
            if (missing.Length > 0)
                return ErrorPage(missing);
            Listing listing = Store.Add(request.Form["infotype"] == "出售信息", request.Form);
            return Page("<html><body><p>信息发布成功！</p><a href=\"/house/show.asp?id=" + listing.Id + "\">查看您发布的象山房产信息</a> <a href=\"/house/housesend.asp\">继续发布</a></body></html>");
        }

        private Response ShowPage(string id)
        {
            Listing listing = Store.Find(id);
            if (listing == null)
                return ErrorPage("该信息不存在或已被删除！");
            return Page("<html><body><h1>" + listing.Fields["xqname"] + " " + listing.Fields["huxing"] + "</h1><p>" + listing.Fields["content"] + "</p></body></html>");
        }
    }
}
