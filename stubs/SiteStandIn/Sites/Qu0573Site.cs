// Stand-in for www.qz156.com, the site of Qu0573: the member login, the sale and rent forms with
// their photos, the sale and rent manage pages and the listing pages.
using System.Linq;
using System.Text;

namespace SiteStandIn
{
    /// <summary>
    /// Routes each request on its path. Login and logout are open; any other /user/ path without a
    /// session user gets an alert script that sends it to the login page. A path that starts with
    /// /user/cs_ or /cs/ counts as sale, and any other path counts as rent. The add page saves only
    /// on a POST whose query action is save. Otherwise it refuses once Store holds Limit listings
    /// of that kind across all accounts, and since Limit starts at int.MaxValue, only a caller that
    /// lowers it reaches that refusal. Save checks the address, a float area and price or rent, and
    /// the contact and mobile fields, then stores the form with its non-empty files. Manage and
    /// .html detail pages read the same Store by listing id.
    /// </summary>
    public class Qu0573Site : Site
    {
        private static readonly string[] Numerals = { "一", "二", "三", "四", "五" };

        public Qu0573Site()
        {
            Limit = int.MaxValue;
        }

        public override string[] Hosts
        {
            get { return new[] { "www.qz156.com" }; }
        }

        public override string SessionCookie
        {
            get { return "PHPSESSID"; }
        }

        /// <summary>How many listings of a kind the account may hold; past it the form page refuses.</summary>
        public int Limit { get; set; }

        public override Response Serve(Request request)
        {
            if (request.Path == "/user/login.php")
                return request.IsPost ? Login(request) : LoginPage();
            if (request.Path == "/user/logout.php")
            {
                request.Session.User = null;
                return Redirect("login.php");
            }
            if (request.Path.StartsWith("/user/") && request.Session.User == null)
                return Page("<script>alert('请先登录！');location.href='/user/login.php';</script>");
            if (request.Path == "/user/index.php")
                return Page("<html><body><h2>会员管理中心</h2>欢迎您，" + request.Session.User
                    + "<ul><li>房源管理</li><li><a href=\"cs_manage.php\">出售房源</a></li><li><a href=\"cz_manage.php\">出租房源</a></li></ul></body></html>");
            bool sell = request.Path.StartsWith("/user/cs_") || request.Path.StartsWith("/cs/");
            if (request.Path == "/user/cs_add.php" || request.Path == "/user/cz_add.php")
            {
                if (request.Query["action"] == "save" && request.IsPost)
                    return Save(request, sell);
                if (Store.All.Count(l => l.Sell == sell) >= Limit)
                    return Page("<html><body>您发布的房源已达上限，不能再发布！</body></html>");
                return FormPage(sell);
            }
            if (request.Path == "/user/cs_manage.php" || request.Path == "/user/cz_manage.php")
                return ManagePage(sell);
            Listing listing = request.Path.EndsWith(".html") ? Store.Find(request.Path.Substring(request.Path.LastIndexOf('_') + 1).Replace(".html", "")) : null;
            if (listing != null && listing.Sell == sell)
                return Page("<html><body><h1>" + listing.Fields["dizhi"] + "</h1>" + listing.Fields["huxing"] + " " + listing.Fields["mianji"] + "平方米</body></html>");
            return NotFound();
        }

        private Response LoginPage()
        {
            return Page("<html><body><form name=\"login\" method=\"post\" action=\"login.php?action=login\"><table>"
                + Row("用户名：", Input("username")) + Row("密　码：", Input("password", "", "password"))
                + Row("", "<input type=\"submit\" name=\"Submit\" value=\"登录\" />")
                + "</table></form></body></html>");
        }

        private Response Login(Request request)
        {
            if (!IsAccount(request.Form["username"], request.Form["password"]))
                return Alert("用户名或密码错误！");
            request.Session.User = request.Form["username"];
            return Redirect("/user/index.php");
        }

        private static string Radios(string name, params string[] values)
        {
            return string.Concat(values.Select(v => "<input type=\"radio\" name=\"" + name + "\" value=\"" + v + "\" />" + v + " "));
        }

        private Response FormPage(bool sell)
        {
            string[] layouts = Enumerable.Range(0, 5).SelectMany(r => Enumerable.Range(0, 3).Select(h => Numerals[r] + "室" + (h == 0 ? "零" : Numerals[h - 1]) + "厅"))
                .Concat(new[] { "店面", "其它" }).ToArray();
            string[] floors = Enumerable.Range(1, 40).Select(f => f.ToString()).ToArray();
            StringBuilder html = new StringBuilder("<html><body><h2>" + (sell ? "发布出售信息" : "发布出租信息") + "</h2>"
                + "<form name=\"form1\" method=\"post\" enctype=\"multipart/form-data\" action=\"" + (sell ? "cs_add.php" : "cz_add.php") + "?action=save\"><table>");
            html.Append(Row("信息类别：", Radios("xxlb", "个人", "中介")));
            html.Append(Row("房源编号：", Input("bh")));
            html.Append(Row("详细地址：", Select("quyu", "婺城区", "金东区", "兰溪市", "义乌市", "东阳市", "永康市", "武义县", "浦江县", "磐安县") + Input("dizhi")));
            html.Append(Row("房屋类型：", Select("fwlx", "普通住宅", "公寓", "别墅", "商铺", "写字楼", "厂房", "仓库")));
            html.Append(Row("房屋户型：", Select("huxing", layouts) + Select("wei", "零卫", "一卫", "二卫", "三卫") + Select("yangtai", "零阳台", "一阳台", "二阳台", "三阳台")));
            html.Append(Row("房屋面积：", Input("mianji") + "平方米"));
            html.Append(sell ? Row("出售价格：", Input("jiage") + "万元") : Row("租　　金：", Input("zujin") + "元/月"));
            if (!sell)
                html.Append(Row("付款方式：", Select("fkfs", "月付", "季付", "半年付", "年付")));
            else
                html.Append(Row("产权性质：", Radios("chanquan", "产权", "使用权")));
            html.Append(Row("建成年份：", Input("niandai")));
            html.Append(Row("房屋性质：", Radios("fwxz", "商品房", "房改房", "经济适用房", "集资房")));
            html.Append(Row("装修程度：", Radios("zxcd", "无", "一般", "中档", "高档装修")));
            html.Append(Row("楼　　层：", "共" + Select("zlc", floors) + "层 第" + Select("lc", floors) + "层 朝向" + Select("chaoxiang", "朝南", "朝北", "朝东", "朝西", "南北通透", "东西向")));
            html.Append(Row("有效天数：", Input("yxts", "30") + "天"));
            if (!sell)
                html.Append(Row("基础设施：", string.Concat(new[] { "床", "空调", "热水器", "洗衣机", "冰箱", "电视", "宽带", "煤气" }
                    .Select(f => "<input type=\"checkbox\" name=\"sheshi[]\" value=\"" + f + "\" />" + f + " "))));
            html.Append(Row("详细备注：", "<textarea name=\"beizhu\" rows=\"6\"></textarea>"));
            html.Append(Row("联 系 人：", Input("lxr")));
            html.Append(Row("手机号码：", Input("shouji")));
            html.Append(Row("QQ号码：", Input("qq")));
            html.Append(Row("房屋照片：", string.Concat(Enumerable.Range(1, 6).Select(i => Input("pic" + i, "", "file")))));
            html.Append(Row("", "<input type=\"submit\" name=\"Submit\" value=\"提交\" />"));
            return Page(html.Append("</table></form></body></html>").ToString());
        }

        private Response Save(Request request, bool sell)
        {
            float number;
            if (string.IsNullOrEmpty(request.Form["dizhi"]))
                return Alert("请填写详细地址！");
            if (!float.TryParse(request.Form["mianji"], out number) || !float.TryParse(request.Form[sell ? "jiage" : "zujin"], out number))
                return Alert(sell ? "请正确填写面积和价格！" : "请正确填写面积和租金！");
            if (string.IsNullOrEmpty(request.Form["lxr"]) || string.IsNullOrEmpty(request.Form["shouji"]))
                return Alert("请填写联系人和手机号码！");
            Store.Add(sell, request.Form, request.Files.Where(f => f.Data.Length > 0).ToList());
            return Page("<script>alert('信息发布成功！');location.href='" + (sell ? "cs_manage.php" : "cz_manage.php") + "';</script>");
        }

        /// <summary>The account's sale or rent listings, newest first.</summary>
        private Response ManagePage(bool sell)
        {
            string tag = sell ? "cs" : "cz";
            StringBuilder html = new StringBuilder("<html><body><h2>会员管理中心</h2><table><tr><td>房源</td><td>操作</td></tr>");
            foreach (Listing listing in Store.All.Where(l => l.Sell == sell).Reverse())
                html.Append("<tr><td><a href=\"/" + tag + "/" + tag + "detail_" + listing.Id + ".html\">" + listing.Fields["dizhi"] + "</a></td>"
                    + "<td><a href=\"" + tag + "_edit.php?id=" + listing.Id + "\">修改</a></td></tr>");
            return Page(html.Append("</table></body></html>").ToString());
        }
    }
}
