// Stand-in for sso.qz828.net and house.qz828.net (衢州房产网), the site of qz828Post: the login
// with its captcha on sso.qz828.net, which sets a ticket for all of .qz828.net, and the member
// pages on house.qz828.net: the sale and rent forms, the lists, refresh and delete.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SiteStandIn
{
    /// <summary>
    /// Serves two hosts from one instance. The sign-on host answers only its login page and
    /// captcha. Every path on the house host first needs a cookie named by Ticket whose value maps,
    /// through _tickets, to the email that logged in; without it the request is redirected to
    /// sign-on with its full URL as ReturnUrl. A successful login stores a fresh random ticket and
    /// sets it as a cookie for the whole domain before redirecting, so the ticket rather than the
    /// session carries the login across hosts. The captcha in session is removed after each
    /// attempt, whether it passed or not. Member pages are routed on the last path segment: a sell_
    /// prefix picks sale, and the text after the first underscore picks the action, so
    /// sell_del.aspx deletes only a sale listing whose secondhouseID is found. Save checks the
    /// title, the community and a float price and area, then stores the form without images.
    /// </summary>
    public class Qz828Site : Site
    {
        private const string Ticket = "qz828_ticket";
        private readonly Dictionary<string, string> _tickets = new Dictionary<string, string>();

        public override string[] Hosts
        {
            get { return new[] { "sso.qz828.net", "house.qz828.net" }; }
        }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public override Response Serve(Request request)
        {
            if (request.Url.Host == "sso.qz828.net")
            {
                if (request.Path == "/login.aspx")
                    return request.IsPost ? Login(request) : LoginPage();
                if (request.Path == "/checkcode.aspx")
                    return Captcha(request);
                return NotFound();
            }
            if (UserOf(request) == null)
                return Redirect("http://sso.qz828.net/login.aspx?ReturnUrl=" + Uri.EscapeDataString("http://" + request.Url.Host + request.Url.PathAndQuery));
            string page = request.Path.Substring(request.Path.LastIndexOf('/') + 1);
            bool sell = page.StartsWith("sell_");
            string id = request.Query["secondhouseID"];
            Listing listing = Store.Find(id);
            bool found = listing != null && listing.Sell == sell;
            switch (page.Substring(page.IndexOf('_') + 1))
            {
                case "index.aspx":
                    return Page(Member("<p>欢迎您，" + UserOf(request) + "</p>"));
                case "add.aspx":
                    return request.IsPost ? Save(request, sell) : Page(Member(FormHtml(sell)));
                case "list.aspx":
                    return Page(Member(ListHtml(sell)));
                case "del.aspx":
                    if (!found)
                        return Page(Member("<script>alert('该房源不存在或已删除！');</script>"));
                    Store.Remove(id);
                    return Page(Member("<p>删除成功！</p><a href=\"" + (sell ? "sell" : "rent") + "_list.aspx\">返回列表</a>"));
                case "refresh.aspx":
                    if (!found)
                        return Page(Member("<script>alert('该房源不存在或已删除！');</script>"));
                    Store.Refresh(id);
                    return Page(Member("<p>刷新成功！</p><a href=\"" + (sell ? "sell" : "rent") + "_list.aspx\">返回列表</a>"));
            }
            return NotFound();
        }

        /// <summary>The user of the ticket the request carries, or null.</summary>
        private string UserOf(Request request)
        {
            foreach (string cookie in (request.Headers["Cookie"] ?? string.Empty).Split(';'))
            {
                string[] pair = cookie.Trim().Split(new[] { '=' }, 2);
                string user;
                if (pair.Length == 2 && pair[0] == Ticket && _tickets.TryGetValue(pair[1], out user))
                    return user;
            }
            return null;
        }

        private Response LoginPage()
        {
            return Page("<html><head><title>用户登录 - 衢州房产网</title></head><body>"
                + "<form action=\"http://house.qz828.net/search.aspx\" method=\"get\">" + Input("kw") + "<input type=\"submit\" value=\"搜索\" /></form>"
                + "<form action=\"login.aspx\" method=\"post\"><ul>"
                + "<li>邮箱：" + Input("email") + "</li><li>密码：" + Input("password", "", "password") + "</li>"
                + "<li>验证码：" + Input("TextBCheckCode") + "<img src=\"CheckCode.aspx\" alt=\"看不清，换一张\" /></li>"
                + "<li><input type=\"checkbox\" name=\"remEmail\" />记住邮箱 <input type=\"submit\" value=\"登录\" /></li>"
                + "</ul></form></body></html>");
        }

        private Response Login(Request request)
        {
            string error = null;
            if (!IsCaptcha(request, request.Form["TextBCheckCode"]))
                error = "验证码错误，请重新输入！";
            else if (!IsAccount(request.Form["email"], request.Form["password"]))
                error = "用户名或密码错误！";
            request.Session.Remove("captcha");
            if (error != null)
                return Page("<html><body><div class=\"box\"><div class=\"title\">系统提示信息</div><ul><li class=\"item\">" + error
                    + "</li><li><a href=\"login.aspx\">返回</a></li></ul></div></body></html>");
            string ticket = Guid.NewGuid().ToString("N");
            _tickets[ticket] = request.Form["email"];
            Response response = Redirect("http://house.qz828.net/uc/index.aspx");
            response.Headers.Add(new KeyValuePair<string, string>("Set-Cookie", Ticket + "=" + ticket + "; domain=.qz828.net; path=/"));
            return response;
        }

        /// <summary>A member page: the search form, the menu, then the content.</summary>
        private static string Member(string content)
        {
            return "<html><head><title>会员中心 - 衢州房产网</title></head><body>"
                + "<form action=\"/search.aspx\" method=\"get\">" + Input("kw") + "</form>"
                + "<div class=\"menu\"><a href=\"sell_add.aspx\">发布出售</a> <a href=\"sell_list.aspx\">管理出售</a> "
                + "<a href=\"rent_add.aspx\">发布出租</a> <a href=\"rent_list.aspx\">管理出租</a></div>" + content + "</body></html>";
        }

        private static string Line(string label, string controls)
        {
            return "<ul><li style=\"width:60px\">" + label + "</li>\n<li>" + controls + "</li></ul>";
        }

        private static string Radios(string name, params string[] texts)
        {
            return string.Concat(texts.Select(t => "<input type=\"radio\" name=\"" + name + "\" value=\"" + t + "\" />" + t + " "));
        }

        private static string FormHtml(bool sell)
        {
            string[] numerals = { "零", "一", "二", "三", "四", "五" };
            string[] layouts = (from r in Enumerable.Range(1, 5) from h in Enumerable.Range(0, 3) from t in Enumerable.Range(1, 2)
                                select numerals[r] + "室" + (h > 0 ? numerals[h] + "厅" : "") + numerals[t] + "卫").ToArray();
            StringBuilder html = new StringBuilder("<form method=\"post\" action=\"" + (sell ? "sell" : "rent") + "_add.aspx\">" + Input("__VIEWSTATE", "dDwtMTQ4", "hidden"));
            html.Append(Line("小区名称：", Select("ddl_Community", "0=请选择", "金色家园", "阳光花园", "江南花苑", "锦绣华庭", "书院小区", "其它小区")));
            html.Append(Line("自定义编号：", Input("tb_Code")));
            html.Append(Line("产证面积：", Input("tb_Area") + "平方米"));
            html.Append(Line("户　　型：", Select("ddl_Layout", layouts)));
            html.Append(Line(sell ? "售　　价：" : "租　　金：", Input("tb_Price") + (sell ? "万元" : "元/月")));
            html.Append(Line("楼　　层：", "第" + Input("tb_Floor") + "层 共" + Input("tb_TotalFloor") + "层"));
            html.Append(Line("房　　龄：", "建于" + Input("tb_Year") + "年"));
            html.Append(Line("装修情况：", Select("ddl_Decoration", "毛坯", "普通装修", "精装修", "豪华装修")));
            html.Append(Line("房屋类型：", Select("ddl_Type", "多层", "小高层", "高层", "别墅", "商铺", "写字楼", "商住两用", "厂房", "仓库")));
            html.Append(Line("朝　　向：", Radios("rbl_Orientation", "东", "南", "西", "北", "东南", "西南", "东北", "西北", "南北")));
            html.Append(Line("房源标题：", Input("tb_Title")));
            html.Append(Line("房源地址：", Input("tb_Address")));
            html.Append(Line(sell ? "基础设施：" : "房屋配置：", Input("hf_Facility", "", "hidden") + "<input type=\"checkbox\" id=\"cb_All\" />全选 "
                + string.Concat(new[] { "床", "空调", "热水器", "洗衣机", "冰箱", "电视", "宽带", "暖气" }.Select(f => "<input type=\"checkbox\" name=\"cbl_Facility\" value=\"" + f + "\" />" + f + " "))));
            if (!sell)
                html.Append(Line("是否合租：", Radios("rbl_Share", "是", "否")));
            html.Append(Line("房源描述：", "<textarea id=\"tb_Description\" name=\"tb_Description\" rows=\"8\"></textarea>"));
            return html.Append("<input type=\"submit\" name=\"btn_Submit\" value=\"发布\" /></form>").ToString();
        }

        private Response Save(Request request, bool sell)
        {
            string error = null;
            float number;
            if (string.IsNullOrEmpty(request.Form["tb_Title"]))
                error = "请填写房源标题！";
            else if (request.Form["ddl_Community"] == "0")
                error = "请选择小区！";
            else if (!float.TryParse(request.Form["tb_Price"], out number) || !float.TryParse(request.Form["tb_Area"], out number))
                error = "请正确填写价格和面积！";
            if (error != null)
                return Page(Member("<table><tr><td>系统消息</td></tr><tr><td>操作失败</td></tr><tr><td>" + error + "</td></tr></table>"));
            Listing listing = Store.Add(sell, request.Form);
            string kind = sell ? "sell" : "rent";
            return Page(Member("<p>发布成功！</p><a href=\"" + kind + "_modify.aspx?secondhouseID=" + listing.Id + "\">修改房源</a> <a href=\"" + kind + "_list.aspx\">返回列表</a>"));
        }

        /// <summary>The user's sale or rent listings, newest first, with their modify, refresh and delete links.</summary>
        private string ListHtml(bool sell)
        {
            string kind = sell ? "sell" : "rent";
            StringBuilder html = new StringBuilder("<table><tr><td>编号</td><td>房源标题</td><td>刷新时间</td><td>操作</td></tr>");
            foreach (Listing listing in Store.All.Where(l => l.Sell == sell).Reverse())
                html.Append("<tr><td>" + listing.Id + "</td><td>" + listing.Fields["tb_Title"] + "</td><td>" + listing.Refreshed.ToString("yyyy-MM-dd HH:mm") + "</td><td>"
                    + "<a href=\"" + kind + "_modify.aspx?secondhouseID=" + listing.Id + "\">修改</a> <a href=\"" + kind + "_refresh.aspx?secondhouseID=" + listing.Id + "\">刷新</a> "
                    + "<a href=\"" + kind + "_del.aspx?secondhouseID=" + listing.Id + "\" onclick=\"return confirm('确定删除？')\">删除</a></td></tr>");
            return html.Append("</table>").ToString();
        }
    }
}
