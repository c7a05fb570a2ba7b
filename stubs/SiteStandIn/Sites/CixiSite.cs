// Stand-in for fdc.cixi.cn (慈溪房地产网), the site of CixiPost: the member login, the one form
// for every kind of listing (fcfb.asp), the member centre with the user's listings and delete.
using System.Linq;
using System.Text;

namespace SiteStandIn
{
    public class CixiSite : Site
    {
        private static readonly string[] Numerals = { "零", "一", "二", "三", "四", "五", "六" };

        public override string[] Hosts
        {
            get { return new[] { "fdc.cixi.cn" }; }
        }

        public override Response Serve(Request request)
        {
            if (request.Path == "/login.asp")
                return request.IsPost ? Login(request) : LoginPage();
            if (request.Path == "/logout.asp")
            {
                request.Session.User = null;
                return Redirect("login.asp");
            }
            if (request.Path == "/fcfb.asp" || request.Path == "/userlogin.asp")
            {
                if (request.Session.User == null)
                    return Page("<script language=\"javascript\">alert('您还没有登录或登录已超时，请先登录！');location.href='login.asp';</script>");
                if (request.Path == "/fcfb.asp")
                    return request.Query["act"] == "save" && request.IsPost ? Save(request) : Page(Member(FormHtml()));
                if (request.Query["act"] == "del" && request.IsPost)
                {
                    if (!Store.Remove(request.Form["id"]))
                        return Alert("该信息不存在或已被删除！");
                    return Page("<script language=\"javascript\">alert('删除成功！');location.href='userlogin.asp?n=1';</script>");
                }
                return Page(Member(request.Query["n"] == "1" ? ListHtml() : "<p>欢迎您，" + request.Session.User + "！</p>"));
            }
            if (request.Path == "/home.asp" && Store.Find(request.Query["id"]) != null)
                return Page("<html><body><h1>" + Store.Find(request.Query["id"]).Fields["title"] + "</h1></body></html>");
            return NotFound();
        }

        private Response LoginPage()
        {
            return Page("<html><head><title>会员登录 - 慈溪房地产网</title></head><body>"
                + "<form name=\"login\" method=\"post\" action=\"login.asp?act=chk\"><table>"
                + Row("用户名：", Input("username")) + Row("密　码：", Input("password", "", "password"))
                + Row("", "<input type=\"submit\" name=\"Submit\" value=\"登录\" />")
                + "</table></form></body></html>");
        }

        private Response Login(Request request)
        {
            if (!IsAccount(request.Form["username"], request.Form["password"]))
                return Alert("用户名或密码错误，请重新输入！");
            request.Session.User = request.Form["username"];
            return Redirect("userlogin.asp");
        }

        /// <summary>A member centre page: the menu, then the content.</summary>
        private static string Member(string content)
        {
            return "<html><head><title>会员中心 - 慈溪房地产网</title></head><body><table><tr><td>"
                + "<a href=\"fcfb.asp\">发布信息</a><br /><a href=\"userlogin.asp?n=1\">管理信息</a><br /><a href=\"logout.asp\">退出登录</a>"
                + "</td><td>" + content + "</td></tr></table></body></html>";
        }

        private static string FormHtml()
        {
            StringBuilder html = new StringBuilder("<form name=\"fb\" method=\"post\" action=\"fcfb.asp?act=save\"><table>");
            html.Append(Row("发布类型", Select("lx", "出售", "出租", "求购", "求租") + " 区域 " + Select("qy", "江南", "江北", "城东", "城西", "开发区")));
            html.Append(Row("物业名称", Input("title")));
            html.Append(Row("物业地址", Input("address")));
            html.Append(Row("建成日期", Input("jcrq") + " 年"));
            html.Append(Row("物业类型", Select("wylx", "普通住宅", "别墅", "商铺", "写字楼", "商住两用", "厂房", "仓库")));
            html.Append(Row("物业套型", Select("shi", Numerals.Skip(1).ToArray()) + "室" + Select("ting", Numerals) + "厅" + Select("wei", Numerals) + "卫"
                + Select("chu", Numerals) + "厨" + Select("yt", Numerals) + "阳台"));
            html.Append(Row("基础设施", string.Concat(new[] { "床", "空调", "热水器", "洗衣机", "冰箱", "电视", "宽带", "煤气" }
                .Select(f => "<input type=\"checkbox\" name=\"jcss\" value=\"" + f + "\" />" + f + " "))));
            html.Append(Pair("使用面积", Input("symj") + "平方米", "建筑面积", Input("jzmj") + "平方米"));
            html.Append(Pair("朝向", Select("cx", "东", "南", "西", "北", "东南", "西南", "东北", "西北"), "室内情况", Select("zx", "未装修", "普通装修", "豪华装修")));
            html.Append(Pair("所在楼层", "第" + Input("lc") + "层", "价格", Input("jg") + "万元（出售）/元每月（出租）"));
            html.Append(Pair("楼层总数", "共" + Input("zlc") + "层", "建筑结构", Select("jzjg", "10=砖木", "20=砖混", "30=钢混", "40=框架")));
            html.Append(Row("备注：", "<textarea name=\"nr\" rows=\"8\"></textarea>（注：请勿填写网址）"));
            html.Append(Row("", "<input type=\"submit\" name=\"Submit\" value=\"发布\" />"));
            return html.Append("</table></form>").ToString();
        }

        private static string Pair(string caption1, string controls1, string caption2, string controls2)
        {
            return "<tr><td>" + caption1 + "</td><td>" + controls1 + "</td><td>" + caption2 + "</td><td>" + controls2 + "</td></tr>";
        }

        private Response Save(Request request)
        {
            string type = request.Form["lx"];
            float number;
            if (string.IsNullOrEmpty(request.Form["title"]) || string.IsNullOrEmpty(request.Form["address"]))
                return Alert("请填写物业名称和物业地址！");
            if (!float.TryParse(request.Form["jg"], out number) || !float.TryParse(request.Form["jzmj"], out number))
                return Alert("价格和面积必须是数字！");
            Store.Add(type == "出售" || type == "求购", request.Form);
            return Page("<script language=\"javascript\">alert('发布成功！');location.href='userlogin.asp?n=1';</script>");
        }

        /// <summary>The user's listings, newest first, each with its checkbox, and the delete form.</summary>
        private string ListHtml()
        {
            StringBuilder html = new StringBuilder("<form name=\"list\" method=\"post\" action=\"userlogin.asp?act=del\"><table><tr><td>选择</td><td>类型</td><td>物业名称</td><td>发布时间</td></tr>");
            foreach (Listing listing in Store.All.AsEnumerable().Reverse())
                html.Append("<tr><td><input type=\"checkbox\" name=\"id\" value=\"" + listing.Id + "\" /></td><td>" + listing.Fields["lx"]
                    + "</td><td><a href=\"home.asp?id=" + listing.Id + "\">" + listing.Fields["title"] + "</a></td><td>" + listing.Refreshed.ToString("yyyy-MM-dd") + "</td></tr>");
            html.Append("</table>" + Input("n", "1", "hidden") + Input("page", "1", "hidden"));
            return html.Append("<input type=\"button\" value=\"全选\" onclick=\"checkAll(this.form)\" /> <input type=\"submit\" name=\"Submit\" value=\"删除\" /></form>").ToString();
        }
    }
}
