// Stand-in for house.zxip.com (二手房发布系统), the site of ZxipPost: the agency and pass-account
// login, the one add page for sale and rent listings, the list of the user's listings and delete.
using System.Linq;
using System.Text;

namespace SiteStandIn
{
    public class ZxipSite : Site
    {
        public ZxipSite()
        {
            AccountType = "中介公司";
        }

        public override string[] Hosts
        {
            get { return new[] { "house.zxip.com" }; }
        }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        /// <summary>The login type the account belongs to: 中介公司 (an agency) or 通行证 (a pass account).</summary>
        public string AccountType { get; set; }

        public override Response Serve(Request request)
        {
            if (request.Path == "/account/login")
                return request.IsPost ? Login(request) : LoginPage(null);
            if (request.Session.User == null)
                return Redirect("/Account/login?ReturnUrl=" + System.Uri.EscapeDataString(request.Url.PathAndQuery));
            if (request.Path == "/account/index")
                return Page(Frame("<p>欢迎您，" + request.Session.User + "</p>"));
            if (request.Path == "/account/sellhouseadd")
                return request.IsPost ? Save(request) : Page(Frame(AddForm()));
            if (request.Path == "/account/sellhouselist")
                return ListPage();
            if (request.Path == "/account/sellhousedelete" && request.IsPost)
            {
                if (!Store.Remove(request.Form["id"]))
                    return Alert("该房源不存在或已被删除！");
                return Page("<script>alert('删除成功！');location.href='/Account/sellhouseList';</script>");
            }
            return NotFound();
        }

        private Response LoginPage(string error)
        {
            StringBuilder html = new StringBuilder("<html><head><title>用户登录</title></head><body>");
            html.Append("<form action=\"/Account/login\" method=\"post\">");
            if (error != null)
                html.Append("<div class=\"validation-summary-errors\"><ul><li>" + error + "</li></ul></div>");
            html.Append(Input("__RequestVerificationToken", "zx-token", "hidden"));
            html.Append("<p>用户名：" + Input("UserName") + "</p><p>密码：" + Input("PassWord", "", "password") + "</p>");
            html.Append("<p><input type=\"radio\" name=\"LoginType\" value=\"中介公司\" checked=\"checked\" />中介公司 "
                + "<input type=\"radio\" name=\"LoginType\" value=\"通行证\" />通行证</p>");
            html.Append("<p><input type=\"submit\" value=\"登录\" /></p></form></body></html>");
            return Page(html.ToString());
        }

        private Response Login(Request request)
        {
            if (request.Form["__RequestVerificationToken"] != "zx-token")
                return LoginPage("请求已失效，请刷新页面后重新登录。");
            if (!IsAccount(request.Form["UserName"], request.Form["PassWord"]) || request.Form["LoginType"] != AccountType)
                return LoginPage("用户名或密码不正确。");
            request.Session.User = request.Form["UserName"];
            return Redirect("/Account/Index");
        }

        /// <summary>A member page: the system's title, its menu and the content.</summary>
        private static string Frame(string content)
        {
            return "<html><head><title>二手房发布系统</title></head><body><h1>二手房发布系统</h1>"
                + "<div class=\"menu\"><a href=\"/Account/sellhouseAdd\">发布房源</a> <a href=\"/Account/sellhouseList\">我的房源</a></div>"
                + content + "</body></html>";
        }

        private static string AddForm()
        {
            string[] numerals = { "零", "一", "二", "三", "四", "五", "六" };
            StringBuilder html = new StringBuilder("<form action=\"/Account/sellhouseAdd\" method=\"post\"><table>");
            html.Append(Row("房源类型：", Select("HouseType", "出售", "出租", "求购", "求租")
                + " 区域 " + Select("Area", "江南", "江北", "城东", "城西", "开发区")
                + " 物业 " + Select("PropertyType", "普通住宅", "别墅", "商铺", "写字楼", "商住两用", "厂房", "仓库")));
            html.Append(Row("标题：", Input("Title")));
            html.Append(Row("地址：", Input("Address")));
            html.Append(Row("面积：", "使用面积 " + Input("UseArea") + " 建筑面积 " + Input("BuildArea") + " 平方米"));
            html.Append(Row("套型：", Select("Room", numerals.Skip(1).ToArray()) + "室" + Select("Hall", numerals) + "厅"
                + Select("Toilet", numerals) + "卫 朝向 " + Select("Orientation", "东", "南", "西", "北", "东南", "西南", "东北", "西北", "南北")));
            html.Append(Row("售价/租金：", Input("Price") + " 万元（出售）/ 元每月（出租）"));
            html.Append(Row("建成日期：", Input("BuildYear") + " 年"));
            html.Append(Row("所在楼层：", "第 " + Input("Floor") + " 层 共 " + Input("TotalFloor") + " 层"));
            html.Append(Row("基础设施：", Boxes("Facilities", "床", "空调", "热水器", "洗衣机", "冰箱", "电视", "宽带", "暖气")));
            html.Append(Row("房源特色：", Boxes("Features", "学区房", "地铁房", "满五年", "唯一住房", "南北通透", "拎包入住")));
            html.Append(Row("装修程度：", Select("Decoration", "毛坯", "简单装修", "精装修", "豪华装修")));
            html.Append(Row("备注：", "<textarea name=\"Remark\" rows=\"6\"></textarea>"));
            html.Append(Row("联系人：", Input("Contact") + " 电话 " + Input("Phone")));
            html.Append(Row("", "<input type=\"submit\" value=\"发布\" />"));
            return html.Append("</table></form>").ToString();
        }

        private static string Boxes(string name, params string[] texts)
        {
            return string.Concat(texts.Select(t => "<input type=\"checkbox\" name=\"" + name + "\" value=\"" + t + "\" />" + t + " "));
        }

        private Response Save(Request request)
        {
            string type = request.Form["HouseType"];
            float number;
            if (string.IsNullOrEmpty(request.Form["Title"]))
                return Alert("请填写标题！");
            if (!float.TryParse(request.Form["Price"], out number) || !float.TryParse(request.Form["BuildArea"], out number))
                return Alert("请正确填写价格和面积！");
            Store.Add(type == "出售" || type == "求购", request.Form);
            return Page("<script>alert('发布成功！');location.href='/Account/sellhouseList';</script>");
        }

        /// <summary>The user's listings, newest first, each with its number, to delete them by.</summary>
        private Response ListPage()
        {
            StringBuilder html = new StringBuilder("<form action=\"/Account/sellhouseDelete\" method=\"post\"><table><tr><th></th><th>编号</th><th>类型</th><th>标题</th></tr>");
            foreach (Listing listing in Store.All.AsEnumerable().Reverse())
                html.Append("<tr><td><input type=\"radio\" name=\"id\" value=\"" + listing.Id + "\" /></td><td>" + listing.Id + "</td><td>"
                    + listing.Fields["HouseType"] + "</td><td>" + listing.Fields["Title"] + "</td></tr>");
            html.Append("</table><input type=\"submit\" name=\"Submit\" value=\"删除\" /></form>");
            return Page(Frame(html.ToString()));
        }
    }
}
