// Stand-in for the member system that www.0570fx.com (Fx0570Site) and www.qzfclm.com (QzfclmSite)
// both run: the member login, with a captcha where the site asks one, the sale (cs_) and rent (cz_)
// forms, their save, manage, refresh and delete pages.
using System;
using System.Linq;
using System.Text;

namespace SiteStandIn
{
    public abstract class CsCzMemberSite : Site
    {
        private static readonly string[] Numerals = { "零", "一", "二", "三", "四", "五" };

        /// <summary>Whether the login form asks a captcha.</summary>
        protected abstract bool AsksCaptcha { get; }

        public override Response Serve(Request request)
        {
            if (request.Path == "/user/login.php")
                return LoginPage();
            if (request.Path == "/user/include/code.php" && AsksCaptcha)
                return Captcha(request);
            if (request.Path == "/user/checklogin.php" && request.IsPost)
                return Login(request);
            if (!request.Path.StartsWith("/user/"))
                return NotFound();
            if (request.Session.User == null)
                return Page("<script>alert('您还没有登录或登录已超时，请重新登录！');location.href='login.php';</script>");
            string page = request.Path.Substring("/user/".Length);
            if (page == "index.php")
                return Page("<html><head><title>会员中心首页</title></head><body><h3>会员中心首页</h3>欢迎您，" + request.Session.User + "</body></html>");
            bool sell = page.StartsWith("cs_");
            if (!sell && !page.StartsWith("cz_"))
                return NotFound();
            switch (page.Substring(3))
            {
                case "add.php":
                    return FormPage(sell);
                case "addup.php":
                    return request.IsPost ? Save(request, sell) : NotFound();
                case "manage.php":
                    return ManagePage(sell);
                case "up.php":
                    return Refresh(request, sell);
                case "del.php":
                    return Delete(request, sell);
            }
            return NotFound();
        }

        private Response LoginPage()
        {
            return Page("<html><head><title>会员登录</title></head><body>"
                + "<form name=\"search\" method=\"get\" action=\"/search.php\">" + Input("keyword") + "<input type=\"submit\" value=\"搜索\" /></form>"
                + "<form name=\"login\" method=\"post\" action=\"checklogin.php\"><table>"
                + Row("用户名：", Input("username"))
                + Row("密　码：", Input("password", "", "password"))
                + (AsksCaptcha ? Row("验证码：", Input("TextBCheckCode") + "<img src=\"include/code.php\" />") : string.Empty)
                + Row("保存登录：", Select("savetime", "0=不保存", "1=保存一天", "30=保存一月"))
                + Row("", "<input type=\"image\" name=\"imageField1\" src=\"images/login.gif\" />")
                + "</table></form></body></html>");
        }

        private Response Login(Request request)
        {
            if (AsksCaptcha && !IsCaptcha(request, request.Form["TextBCheckCode"]))
                return Alert("验证码错误，请重新输入！");
            if (!IsAccount(request.Form["username"], request.Form["password"]))
                return Alert("用户名或密码错误！");
            request.Session.User = request.Form["username"];
            return Redirect("index.php");
        }

        private static string Radios(string name, string checkedValue, params string[] options)
        {
            StringBuilder html = new StringBuilder();
            foreach (string option in options)
            {
                int split = option.IndexOf('=');
                string value = split < 0 ? option : option.Substring(0, split);
                html.Append("<input type=\"radio\" name=\"" + name + "\" value=\"" + value + "\"" + (value == checkedValue ? " checked" : "") + " />" + option.Substring(split + 1) + " ");
            }
            return html.ToString();
        }

        private static string Checkboxes(string name, params string[] options)
        {
            return string.Concat(options.Select(o => "<input type=\"checkbox\" name=\"" + name + "\" value=\"" + o + "\" />" + o + " "));
        }

        private Response FormPage(bool sell)
        {
            string p = sell ? "cs" : "cz";
            string[] layouts = Enumerable.Range(1, 5).SelectMany(r => Enumerable.Range(0, 3).Select(h => Numerals[r] + "室" + (h > 0 ? Numerals[h] + "厅" : ""))).ToArray();
            string[] floors = Enumerable.Range(1, 40).Select(f => f.ToString()).ToArray();
            StringBuilder html = new StringBuilder("<html><head><title>" + (sell ? "发布出售信息" : "发布出租信息") + "</title></head><body>");
            html.Append("<form name=\"find\" method=\"get\" action=\"" + p + "_manage.php\">" + Input("keyword") + "<input type=\"submit\" value=\"查找\" /></form>");
            html.Append("<form name=\"form1\" method=\"post\" action=\"" + p + "_addup.php\" enctype=\"multipart/form-data\" onsubmit=\"return checkform();\"><table>");
            html.Append(Row("信息类别：", Radios(p + "_infotype", "个人", "个人", "中介")));
            html.Append(Row("详细地址：", Select(p + "_quyu", "=请选择", "柯城区", "衢江区", "龙游县", "江山市", "常山县", "开化县") + Input(p + "_dz")));
            if (!sell)
                html.Append(Row("是否合租：", Radios("cz_hz", "", "0=合租", "1=整租")));
            html.Append(Row("房源编号：", Input(p + "_bh")));
            html.Append(Row("房屋类型：", Select(p + "_lx", "普通住宅", "公寓", "别墅", "商铺", "写字楼", "厂房", "仓库")));
            html.Append(Row("房屋户型：", Select(p + "_hx", layouts) + Select(p + "_wei", Numerals.Take(4).ToArray()) + "卫" + Select(p + "_yt", Numerals.Take(4).ToArray()) + "阳台"));
            html.Append(Row("房屋面积：", Input(p + "_mj") + "平方米"));
            if (sell)
            {
                html.Append(Row("车库面积：", Input("cs_ckmj") + "平方米"));
                html.Append(Row("架空层面积：", Input("cs_jkmj") + "平方米"));
                html.Append(Row("出售价格：", Input("cs_jiage") + "万元"));
                html.Append(Row("付款方式：", Select("cs_fk", "面议", "一次性付款", "按揭付款")));
                html.Append(Row("产权性质：", Radios("cs_cq", "", "个人产权", "单位产权", "集体产权", "使用权")));
            }
            else
            {
                html.Append(Row("租　　金：", Input("cz_zj") + "元/月"));
                html.Append(Row("付款方式：", Select("cz_fk", "月付", "季付", "半年付", "年付")));
            }
            html.Append(Row("建成年份：", Input(p + "_nf")));
            if (sell)
            {
                html.Append(Row("使用年限：", Input("cs_synx", "70")));
                html.Append(Row("房屋性质：", Radios("cs_xz", "", "商品房", "房改房", "经济适用房", "集资房")));
            }
            html.Append(Row("装修程度：", Radios(p + "_zx", "", "无=毛坯", "一般=简单装修", "中档=中等装修", "新=精装修", "高档装修=豪华装修")));
            if (sell)
                html.Append(Row("房屋结构：", Radios("cs_jiegou", "", "钢混", "砖混", "砖木", "框架")));
            html.Append(Row("楼　　层：", "共" + Select(p + "_zlc", floors) + "层 第" + Select(p + "_lc", floors) + "层 朝向" + Select(p + "_cx", "东", "南", "西", "北", "南北", "东西", "东南", "西南")));
            html.Append(Row("有效天数：", Radios(p + "_yxts", "", "7=7天", "15=15天", "30=30天", "90=90天")));
            if (sell)
                html.Append(Row("基础设施：", Checkboxes("cs_jcss", "水", "电", "煤气", "暖气", "有线电视", "宽带", "电话")));
            else
                html.Append(Row("设备情况：", Checkboxes("cz_sb", "床", "空调", "热水器", "洗衣机", "冰箱", "电视", "宽带", "煤气")));
            html.Append(Row("周边配套：", Checkboxes(p + "_zbpt", "银行", "商场", "学校", "医院", "超市", "公园", "菜场")));
            html.Append(Row("详细备注：", "<textarea name=\"" + p + "_bz\" rows=\"5\" cols=\"50\"></textarea>"));
            html.Append(Row("联 系 人：", Input(p + "_lxr")));
            html.Append(Row("联系电话：", Input(p + "_qh", "0570") + "-" + Input(p + "_dh")));
            html.Append(Row("手机号码：", Input(p + "_sj")));
            html.Append(Row("电子邮箱：", Input(p + "_email")));
            html.Append(Row("房屋图片：", string.Concat(Enumerable.Range(1, 6).Select(i => Input("pic" + i, "", "file")))));
            html.Append(Row("", "<input type=\"submit\" name=\"Submit\" value=\"发布信息\" />"));
            return Page(html.Append("</table></form></body></html>").ToString());
        }

        /// <summary>The site's message box; a failure names 操作失败 and its reason in the row below.</summary>
        private Response Message(string text, bool success, string back)
        {
            string rows = success ? "<tr><td><font class='success'>" + text + "</font></td></tr>"
                : "<tr><td>操作失败</td></tr><tr><td>" + text + "</td></tr>";
            return Page("<html><body><table width=\"400\"><tr><td>系统消息</td></tr>" + rows
                + "<tr><td><a href=\"" + back + "\">返回</a></td></tr></table></body></html>");
        }

        private Response Save(Request request, bool sell)
        {
            string p = sell ? "cs" : "cz";
            float number;
            string error = null;
            if (string.IsNullOrEmpty(request.Form[p + "_dz"]))
                error = "请填写详细地址！";
            else if (!float.TryParse(request.Form[p + "_mj"], out number))
                error = "请正确填写房屋面积！";
            else if (!float.TryParse(request.Form[sell ? "cs_jiage" : "cz_zj"], out number))
                error = sell ? "请正确填写出售价格！" : "请正确填写租金！";
            else if (string.IsNullOrEmpty(request.Form[p + "_lxr"]) || string.IsNullOrEmpty(request.Form[p + "_sj"]))
                error = "请填写联系人和手机号码！";
            if (error != null)
                return Message(error, false, "javascript:history.back();");
            Store.Add(sell, request.Form, request.Files);
            return Message("信息发布成功", true, p + "_manage.php");
        }

        /// <summary>The listings of the kind, newest first, each with its refresh, edit and delete links.</summary>
        private Response ManagePage(bool sell)
        {
            string p = sell ? "cs" : "cz";
            StringBuilder html = new StringBuilder("<html><head><title>" + (sell ? "管理出售信息" : "管理出租信息") + "</title></head><body><table>");
            html.Append("<tr><td>编号</td><td>地址</td><td>" + (sell ? "价格(万元)" : "租金(元/月)") + "</td><td>刷新时间</td><td>操作</td></tr>");
            foreach (Listing listing in Store.All.Where(l => l.Sell == sell).Reverse())
            {
                html.Append("<tr><td>" + listing.Fields[p + "_bh"] + "</td><td>" + listing.Fields[p + "_dz"] + "</td><td>" + listing.Fields[sell ? "cs_jiage" : "cz_zj"] + "</td><td>" + listing.Refreshed.ToString("yyyy-MM-dd HH:mm") + "</td>"
                    + "<td><a href=\"" + p + "_up.php?id=" + listing.Id + "&" + p + "_infotype=个人&page=1\">刷新</a> "
                    + "<a href=\"" + p + "_edit.php?id=" + listing.Id + "\">修改</a> "
                    + "<a href=\"" + p + "_del.php?id=" + listing.Id + "\" onclick=\"return confirm('确定要删除吗？');\">删除</a></td></tr>");
            }
            return Page(html.Append("</table></body></html>").ToString());
        }

        private Listing Find(Request request, bool sell)
        {
            Listing listing = Store.Find(request.Query["id"]);
            return listing != null && listing.Sell == sell ? listing : null;
        }

        private Response Refresh(Request request, bool sell)
        {
            Listing listing = Find(request, sell);
            if (listing == null)
                return Alert("该信息不存在或已被删除！");
            Store.Refresh(listing.Id.ToString());
            return Page("<script>alert('刷新成功！');location.href='" + (sell ? "cs" : "cz") + "_manage.php';</script>");
        }

        private Response Delete(Request request, bool sell)
        {
            Listing listing = Find(request, sell);
            if (listing == null)
                return Alert("该信息不存在或已被删除！");
            Store.Remove(listing.Id.ToString());
            return Page("<script>alert('删除成功！');location.href='" + (sell ? "cs" : "cz") + "_manage.php';</script>");
        }
    }
}
