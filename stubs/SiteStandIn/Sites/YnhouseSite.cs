// Stand-in for www.ynhouse.com, the site of YnhousePost (gb2312): the login with its captcha, the
// four register pages (house, office, store, villa), each with a sale and a rent form that asks a
// captcha and takes the images, and the lists of what was registered.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SiteStandIn
{
    public class YnhouseSite : Site
    {
        private static readonly string[] Facilities = { "床", "空调", "热水器", "洗衣机", "冰箱", "电视", "宽带", "煤气", "暖气", "电梯", "车位" };
        private static readonly string[] Kinds = { "house", "office", "store", "villa" };
        private const string Prefix = "/secondregister/register";

        private readonly Dictionary<int, string> _kinds = new Dictionary<int, string>();

        public override string[] Hosts
        {
            get { return new[] { "www.ynhouse.com" }; }
        }

        public override string SessionCookie
        {
            get { return "JSESSIONID"; }
        }

        /// <summary>The register page a stored listing came from (house, office, store, villa).</summary>
        public string KindOf(Listing listing)
        {
            string kind;
            return _kinds.TryGetValue(listing.Id, out kind) ? kind : null;
        }

        public override Response Serve(Request request)
        {
            if (request.Path == "/register/logon.jsp")
                return LoginPage();
            if (request.Path == "/register/logon.action" && request.IsPost)
                return Login(request);
            if (request.Path == "/randcodeimage")
                return Captcha(request);
            if (request.Path == "/second/show.action")
            {
                Listing shown = Store.Find(request.Query["id"]);
                return Page("<html><body>" + (shown == null ? "该信息不存在" : "<h1>" + shown.Fields["info.title"] + "</h1>") + "</body></html>");
            }
            if (!request.Path.StartsWith(Prefix) && request.Path != "/center/center.jsp")
                return NotFound();
            if (request.Session.User == null)
                return Page("<script>alert('请先登录！');location.href='/register/logon.jsp';</script>");
            if (request.Path == "/center/center.jsp")
                return Page("<html><body>会员中心：" + request.Session.User + "</body></html>");
            string action = request.Path.Substring(Prefix.Length);
            string kind = Kinds.FirstOrDefault(k => action.EndsWith("second" + k + "page.action") || action.EndsWith("second" + k + ".action"));
            if (kind == null)
                return NotFound();
            if (action.StartsWith("list"))
                return ListPage(kind);
            if (action.EndsWith("page.action"))
                return FormPage(kind);
            return request.IsPost ? Save(request, kind) : NotFound();
        }

        private Response LoginPage()
        {
            return Page("<html><body><form name=\"search\" action=\"/search.action\">" + Input("keyword") + "</form>"
                + "<form name=\"logon\" method=\"post\" action=\"logon.action\"><table>"
                + Row("用户名：", Input("user.registerName")) + Row("密　码：", Input("user.password", "", "password"))
                + Row("验证码：", Input("rand") + "<img src=\"/randCodeImage\" />")
                + Row("", "<input type=\"image\" name=\"submit\" src=\"/images/logon.gif\" />") + "</table></form></body></html>");
        }

        private Response Login(Request request)
        {
            if (!IsCaptcha(request, request.Form["rand"]))
                return Alert("验证码错误，请重新输入！");
            if (!IsAccount(request.Form["user.registerName"], request.Form["user.password"]))
                return Alert("用户名或密码错误！");
            request.Session.User = request.Form["user.registerName"];
            request.Session.Remove("captcha");
            return Page("<html><body>登录成功，正在进入会员中心……<script>location='/center/center.jsp';</script></body></html>");
        }

        /// <summary>A register page: a search form, then the sale form (1) and the rent form (2).</summary>
        private Response FormPage(string kind)
        {
            StringBuilder html = new StringBuilder("<html><body><form name=\"search\" action=\"/search.action\">" + Input("keyword") + "</form>");
            foreach (bool sell in new[] { true, false })
                html.Append(Form(kind, sell));
            return Page(html.Append("</body></html>").ToString());
        }

        private static string Form(string kind, bool sell)
        {
            string save = "registerSaveSecond" + char.ToUpper(kind[0]) + kind.Substring(1) + ".action";
            StringBuilder html = new StringBuilder("<form name=\"" + (sell ? "sale" : "rent") + "\" method=\"post\" action=\"" + save + "\" enctype=\"multipart/form-data\">"
                + Input("info.dealType", sell ? "1" : "2", "hidden") + "<table>");
            html.Append(Row("标　　题：", Input("info.title")));
            html.Append(Row("地　　区：", Select("info.area", "=---请选择---", "婺城区", "金东区", "兰溪市", "义乌市", "东阳市", "永康市", "武义县", "浦江县", "磐安县")));
            html.Append(Row("所属片区：", Input("info.section")));
            html.Append(Row("小区：", Select("info.community", "=---请选择---", "江南名城", "金色家园", "阳光花园", "金都美地", "万达广场", "世贸中心")));
            html.Append(Row("地　　址：", Input("info.address")));
            if (kind == "store")
                html.Append(Row("经营项目：", Select("info.business", "=---请选择---", "餐饮", "服装", "超市", "美容美发", "其它")));
            if (kind == "house" || kind == "villa")
                html.Append(Row("户　　型：", Input("info.room") + "室" + Input("info.hall") + "厅" + Input("info.toilet") + "卫" + (kind == "villa" ? Input("info.balcony") + "阳台" : string.Empty)));
            html.Append(Row("楼　　层：", "第" + Input("info.floor") + "层 共" + Input("info.totalFloor") + "层"));
            html.Append(Row("建筑面积：", Input("info.buildArea") + "平方米"));
            html.Append(Row("使用面积：", Input("info.useArea") + "平方米"));
            html.Append(Row("朝　　向：", Select("info.orientation", "南", "北", "东", "西", "东南", "西南", "东北", "西北", "南北")));
            html.Append(Row("装　　修：", Select("info.fitment", "毛坯", "简装", "中装", "精装", "豪装")));
            html.Append(Row("建筑类型：", Select("info.buildType", "平房", "多层", "小高层", "高层")));
            html.Append(Row("房屋结构：", Select("info.structure", "砖木", "砖混", "钢混", "框架", "其它")));
            html.Append(Row(kind == "house" ? "配套情况：" : kind == "villa" ? "设备情况：" : "基础设施：", string.Concat(Facilities.Select(f => Input("info.facility", f, "checkbox") + f + " "))));
            if (sell)
            {
                html.Append(Row("产权性质：", Input("info.property")));
                html.Append(Row("房　　龄：", Select("info.buildYear", Enumerable.Range(1980, 40).Select(y => y + "=" + y + "年").ToArray())));
                html.Append(Row("售　　价：", Input("info.price") + "万元"));
                html.Append(Row("付款方式：", Select("info.payment", "一次性", "贷款", "分期")));
            }
            else
            {
                html.Append(Row("月　　租：", Input("info.price") + "元/月"));
                html.Append(Row("付款方式：", Select("info.payment", "付1押1", "付3押1", "付6押1", "年付", "面议")));
            }
            html.Append(Row("看房时间：", Select("info.viewTime", "随时看房", "电话预约", "周末看房")));
            html.Append(Row("有效时间：", Select("info.days", "7=7天", "15=15天", "30=30天", "90=90天")));
            html.Append(Row("房源介绍：", "<textarea name=\"info.content\" rows=\"6\"></textarea>"));
            html.Append(Row("联 系 人：", Input("info.linkman")));
            html.Append(Row("联系电话：", Input("info.phone")));
            html.Append(Row("图　　片：", Select("uploadCount", Enumerable.Range(0, 9).Select(n => n.ToString()).ToArray()) + "张 " + Input("uploads", "", "file")));
            html.Append(Row("验 证 码：", Input("rand") + "<img src=\"/randCodeImage\" />"));
            html.Append(Row("", "<input type=\"image\" name=\"submit\" src=\"/images/submit.gif\" />"));
            return html.Append("</table></form>").ToString();
        }

        private Response Save(Request request, string kind)
        {
            float number;
            if (!IsCaptcha(request, request.Form["rand"]))
                return Alert("验证码错误，请重新输入！");
            request.Session.Remove("captcha");
            string deal = request.Form["info.dealType"];
            if (deal != "1" && deal != "2" || string.IsNullOrEmpty(request.Form["info.title"]) || string.IsNullOrEmpty(request.Form["info.area"]))
                return Alert("请填写标题并选择地区！");
            if (!float.TryParse(request.Form["info.price"], out number) || !float.TryParse(request.Form["info.buildArea"], out number))
                return Alert("请正确填写价格和面积！");
            if (string.IsNullOrEmpty(request.Form["info.linkman"]) || string.IsNullOrEmpty(request.Form["info.phone"]))
                return Alert("请填写联系人和联系电话！");
            Listing listing = Store.Add(deal == "1", request.Form, request.Files.Where(f => f.Name == "uploads" && f.Data.Length > 0).ToList());
            _kinds[listing.Id] = kind;
            return Page("<script>alert('信息登记成功！');location.href='../center/center.jsp';</script>");
        }

        /// <summary>What was registered from one page, newest first.</summary>
        private Response ListPage(string kind)
        {
            StringBuilder html = new StringBuilder("<html><body><a href=\"/center/center.jsp\">会员中心</a><table>");
            foreach (Listing listing in Store.All.Where(l => KindOf(l) == kind).Reverse())
                html.Append("<tr><td><a href=\"/second/show.action?id=" + listing.Id + "\">" + listing.Fields["info.title"] + "</a></td><td>" + (listing.Sell ? "出售" : "出租") + "</td></tr>");
            return Page(html.Append("</table></body></html>").ToString());
        }
    }
}
