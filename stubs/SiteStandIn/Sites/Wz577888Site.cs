// Stand-in for house.wz.zj.cn (the Wenzhou house site, ASP.NET), the site of Wz577888Post: the login
// in the site header, the member centre with the membership's expiry date, the VIP and the free
// add-house pages with their image uploads, the address table, the result page and the house
// lists. Its districts and areas are sample data that fit examples/listings.json.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace SiteStandIn
{
    public class Wz577888Site : Site
    {
        /// <summary>The prefix of the add-house form's field names.</summary>
        public const string P = "ctl00$ctl00$body$content$";

        /// <summary>
        /// The same fixed __VIEWSTATE goes into every form, and a posted one is never read in this
        /// stub, unlike ASP.NET, which builds the value from the page's state and loads that state
        /// back from it on a postback.
        /// </summary>
        private const string ViewState = "<input type=\"hidden\" name=\"__VIEWSTATE\" id=\"__VIEWSTATE\" value=\"/wEPDwUKMTY1NDU2MTA1MmRk\" />";

        private static readonly Dictionary<string, string[]> Addresses = new Dictionary<string, string[]>
        {
            { "婺城区", new[] { "江南", "城中", "城北" } },
            { "金东区", new[] { "多湖", "东孝", "孝顺" } },
            { "开发区", new[] { "秋滨", "三江" } },
        };

        private static readonly string[] Counts = Enumerable.Range(0, 10).Select(n => n.ToString()).ToArray();

        private static readonly string[] Floors = Enumerable.Range(1, 40).Select(n => n.ToString()).ToArray();

        private int _uploads;

        public Wz577888Site()
        {
            Expiry = DateTime.Today.AddYears(1);
        }

        public override string[] Hosts
        {
            get { return new[] { "house.wz.zj.cn" }; }
        }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public override string SessionCookie
        {
            get { return "ASP.NET_SessionId"; }
        }

        /// <summary>The last day of the account's VIP membership; after it only the free pages take listings.</summary>
        public DateTime Expiry { get; set; }

        public override Response Serve(Request request)
        {
            string page = request.Path.Substring(request.Path.LastIndexOf('/') + 1);
            if (request.Path == "/house/user/login.aspx")
                return request.IsPost ? Login(request) : LoginPage(request.Session.User, string.Empty);
            if (request.Path == "/house/include/selectaddress.aspx")
                return AddressPage();
            if (request.Session.User == null)
                return Redirect("/house/user/Login.aspx?ReturnUrl=" + Uri.EscapeDataString(request.Url.PathAndQuery));
            if (page == "index.aspx")
                return Page("<html><head><title>会员中心</title></head><body><div id=\"SiteHeader\">欢迎您：" + request.Session.User + " <a href=\"Logout.aspx\">退出</a></div>"
                    + "<div class=\"member\">会员类型：" + (Expiry < DateTime.Today ? "VIP会员（已过期）" : "VIP会员") + " &nbsp; 到期日：" + Expiry.ToString("yyyy-MM-dd") + " <a href=\"Pay.aspx\">续费</a></div>"
                    + "<ul><li><a href=\"AddHouse.aspx?type=sell\">发布出售</a></li><li><a href=\"AddHouse.aspx?type=hack\">发布出租</a></li></ul></body></html>");
            if (page == "addhouse.aspx")
            {
                if (request.Query["free"] != "1" && Expiry < DateTime.Today)
                    return Alert("您的VIP会员已到期，请续费后再使用VIP发布！");
                if (!request.IsPost)
                    return FormPage(request, new NameValueCollection());
                for (int n = 1; n <= 5; n++)
                {
                    if (request.Form[P + "btnUpfile" + n] != null)
                        return Upload(request, n);
                }
                // A postback that no button sent only shows the page again, as ASP.NET does.
                return request.Form[P + "btnAdd"] != null ? Save(request) : FormPage(request, request.Form);
            }
            if (page == "result.aspx")
            {
                Listing listing = Store.Find(request.Query["id"]);
                if (listing == null)
                    return Page("<html><body><div class=\"msg\">无法找到此页信息</div></body></html>");
                return Page("<html><body><h3>发布成功！</h3><a href=\"http://house.wz.zj.cn/house/ShowHouse.aspx?type=" + request.Query["type"] + "&amp;id=" + listing.Id + "\" target=\"_blank\">查看此信息</a> "
                    + "<a href=\"AddHouse.aspx?type=" + request.Query["type"] + "\">继续发布</a></body></html>");
            }
            if (page == "house.aspx" || page == "housefree2.aspx")
                return ListPage(request.Query["type"], page == "housefree2.aspx");
            return NotFound();
        }

        private Response LoginPage(string user, string script)
        {
            string header = user != null ? "欢迎您：" + user + " <a href=\"/house/user/Logout.aspx\">退出</a> <a href=\"/house/user/index.aspx\">会员中心</a>"
                : "用户名：" + Input("ctl00$SiteHeader$txtUsername") + " 密码：" + Input("ctl00$SiteHeader$txtPassword", "", "password")
                    + "<input type=\"image\" name=\"ctl00$SiteHeader$btnLogin\" src=\"/house/images/login.gif\" /> <a href=\"/house/user/Register.aspx\">注册</a>";
            return Page("<html><head><title>会员登录 - 温州房产网</title></head><body><form name=\"aspnetForm\" method=\"post\" action=\"Login.aspx\" id=\"aspnetForm\">"
                + ViewState + "<div id=\"SiteHeader\">" + header + "</div><div class=\"main\">请在页面顶部登录会员中心。</div>" + script + "</form></body></html>");
        }

        private Response Login(Request request)
        {
            if (request.Form["ctl00$SiteHeader$btnLogin.x"] == null)
                return LoginPage(request.Session.User, string.Empty);
            if (!IsAccount(request.Form["ctl00$SiteHeader$txtUsername"], request.Form["ctl00$SiteHeader$txtPassword"]))
                return LoginPage(request.Session.User, "<script type=\"text/javascript\">alert('用户名或密码错误！');</script>");
            request.Session.User = request.Form["ctl00$SiteHeader$txtUsername"];
            return Redirect("/house/user/index.aspx");
        }

        /// <summary>The table the address picker shows: each district in bold, then its areas.</summary>
        private Response AddressPage()
        {
            StringBuilder html = new StringBuilder("<html><body><table>");
            foreach (KeyValuePair<string, string[]> district in Addresses)
                html.Append("<tr><td><b>" + district.Key + "</b></td><td>" + string.Concat(district.Value.Select(a => "<a href=\"javascript:void(0)\" onclick=\"setAddress('" + district.Key + "','" + a + "')\">" + a + "</a> ")) + "</td></tr>");
            return Page(html.Append("</table></body></html>").ToString());
        }

        /// <summary>The add-house page with the values of the form (a postback shows the posted values again).</summary>
        private Response FormPage(Request request, NameValueCollection values)
        {
            bool sell = request.Query["type"] == "sell";
            string[] addresses;
            Addresses.TryGetValue(values[P + "ddlArea"] ?? string.Empty, out addresses);
            StringBuilder html = new StringBuilder("<html><head><title>" + (sell ? "发布出售房源" : "发布出租房源") + "</title></head><body>");
            html.Append("<form name=\"aspnetForm\" method=\"post\" action=\"AddHouse.aspx" + request.Url.Query + "\" id=\"aspnetForm\" enctype=\"multipart/form-data\">" + ViewState);
            html.Append("<div id=\"SiteHeader\">欢迎您：" + request.Session.User + " <a href=\"/house/user/Logout.aspx\">退出</a></div><table class=\"form\">");
            html.Append(Th("房源编号：", "发布后自动生成"));
            html.Append(Th("区域地段：", Drop(values, "ddlArea", new[] { "" }.Concat(Addresses.Keys)) + Drop(values, "ddlAddress", new[] { "" }.Concat(addresses ?? new string[0]))
                + " <a href=\"javascript:openAddress('/house/Include/SelectAddress.aspx')\">选择地段</a>"));
            html.Append(Th("小区名称：", Text(values, "txtCommunity")));
            html.Append(Th("户型：", Drop(values, "ddlRoom", Counts) + "室" + Drop(values, "ddlHall", Counts) + "厅" + Drop(values, "ddlToilet", Counts) + "卫"
                + Drop(values, "ddlBalcony", Counts) + "阳台" + Drop(values, "ddlKitchen", Counts) + "厨 类型：" + Drop(values, "ddlHouseType", new[] { "普通住宅", "公寓", "别墅", "商铺", "写字楼", "厂房", "其它" })));
            html.Append(Th("结构：", Drop(values, "ddlStructure", new[] { "钢混", "砖混", "砖木", "框架", "其它" }) + " 装修：" + Drop(values, "ddlFitment", new[] { "无装修", "一般装修", "中档装修", "高档装修", "豪华装修" })));
            html.Append(Th("朝向：", Drop(values, "ddlOrientation", new[] { "东", "南", "西", "北", "东南", "东北", "西南", "西北", "南北" }) + " 付款方式：" + Drop(values, "ddlPayment", new[] { "付1押1", "付3押1", "付6押1", "年付" })));
            html.Append(Th("面积：", Text(values, "txtArea") + " 平方米"));
            html.Append(Th("楼层：", "第" + Drop(values, "ddlFloor", Floors) + "层 共" + Drop(values, "ddlTotalFloor", Floors) + "层"));
            html.Append(Th("价格：", Text(values, "txtPrice") + (sell ? " 元/平方米" : " 元/月")));
            if (!sell)
                html.Append(Th("设施：", Text(values, "txtFacility") + " 如：空调,热水器,宽带"));
            if (sell)
                html.Append(Th("产权：", Drop(values, "ddlProperty", new[] { "已满五年", "未满五年", "满两年", "不详" }) + " 建造年份：" + Text(values, "txtYear")));
            html.Append(Th("联系人：", Text(values, "txtContact") + " 电话：" + Text(values, "txtPhone")));
            html.Append(Th("联系单位：", Text(values, "txtCompany")));
            html.Append(Th("补充说明：", "<textarea name=\"" + P + "txtRemark\" rows=\"6\" cols=\"60\">" + WebUtility.HtmlEncode(values[P + "txtRemark"] ?? string.Empty) + "</textarea>"));
            html.Append(Th("房源图片：", string.Concat(Enumerable.Range(1, 5).Select(n => "<div><input type=\"file\" name=\"" + P + "txtUpfile" + n + "\" />"
                + "<input type=\"submit\" name=\"" + P + "btnUpfile" + n + "\" value=\"上传\" />" + Text(values, "txtImage" + n, "hidden") + "</div>"))));
            html.Append(Th(string.Empty, "<input type=\"submit\" name=\"" + P + "btnAdd\" value=\"发布\" />"));
            return Page(html.Append("</table></form></body></html>").ToString());
        }

        /// <summary>Keeps the file of upload slot n and shows the page again with its path in txtImage n.</summary>
        private Response Upload(Request request, int n)
        {
            PostedFile file = request.Files.FirstOrDefault(f => f.Name == P + "txtUpfile" + n && f.Data.Length > 0);
            if (file == null)
                return Alert("请选择要上传的图片！");
            string path = "/house/upload/" + DateTime.Now.ToString("yyyyMMdd") + "/" + ++_uploads + Path.GetExtension(file.FileName);
            Uploads[path] = file;
            NameValueCollection values = new NameValueCollection(request.Form);
            values[P + "txtImage" + n] = path;
            return FormPage(request, values);
        }

        private Response Save(Request request)
        {
            NameValueCollection form = request.Form;
            string[] addresses;
            if (!Addresses.TryGetValue(form[P + "ddlArea"] ?? string.Empty, out addresses) || !addresses.Contains(form[P + "ddlAddress"]))
                return Alert("请选择区域和地段！");
            foreach (string[] field in new[] { "txtCommunity=小区名称", "txtArea=面积", "txtPrice=价格", "txtContact=联系人", "txtPhone=联系电话" }.Select(f => f.Split('=')))
            {
                if (string.IsNullOrEmpty(form[P + field[0]]))
                    return Alert("请填写" + field[1] + "！");
            }
            float number;
            if (!float.TryParse(form[P + "txtArea"], out number) || !float.TryParse(form[P + "txtPrice"], out number))
                return Alert("面积和价格只能填写数字！");
            List<PostedFile> images = Enumerable.Range(1, 5).Select(n => form[P + "txtImage" + n]).Where(p => p != null && Uploads.ContainsKey(p)).Select(p => Uploads[p]).ToList();
            // The site keeps whether the listing came from the free pages.
            NameValueCollection fields = new NameValueCollection(form) { { "free", request.Query["free"] == "1" ? "1" : "0" } };
            string type = request.Query["type"];
            Listing listing = Store.Add(type == "sell", fields, images);
            return Page("<script type=\"text/javascript\">alert('发布成功！');location.href = 'result.aspx?type=" + type + "&id=" + listing.Id + "';</script>");
        }

        /// <summary>The user's listings of the kind, from the VIP or the free pages, newest first.</summary>
        private Response ListPage(string type, bool free)
        {
            StringBuilder html = new StringBuilder("<html><body><table>");
            foreach (Listing listing in Store.All.Where(l => l.Sell == (type == "sell") && (l.Fields["free"] == "1") == free).Reverse())
                html.Append("<tr><td>" + listing.Id + "</td><td>" + listing.Fields[P + "txtCommunity"] + "</td><td>" + listing.Fields[P + "txtPrice"] + "</td><td><input type=\"button\" value=\"修改\" "
                    + "onclick=\"location.href='EditHouse.aspx?type=" + type + "&id=" + listing.Id + "'\" /></td></tr>");
            return Page(html.Append("</table></body></html>").ToString());
        }

        private static string Th(string label, string controls)
        {
            return "<tr><th>" + label + "</th><td>" + controls + "</td></tr>";
        }

        private static string Text(NameValueCollection values, string name, string type = "text")
        {
            return Input(P + name, WebUtility.HtmlEncode(values[P + name] ?? string.Empty), type);
        }

        /// <summary>A drop-down list whose values are its texts, the value of the form selected.</summary>
        private static string Drop(NameValueCollection values, string name, IEnumerable<string> options)
        {
            return "<select name=\"" + P + name + "\">" + string.Concat(options.Select(o => "<option value=\"" + o + "\"" + (o == values[P + name] ? " selected=\"selected\"" : string.Empty) + ">"
                + (o.Length == 0 ? "请选择" : o) + "</option>")) + "</select>";
        }
    }
}
