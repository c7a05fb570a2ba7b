// Stand-in for house.cnyw.net, the site of CnywPost: the login with its captcha, the sale and rent
// forms with the cover photo and the editor's image upload, the manage pages, refresh and delete.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SiteStandIn
{
    public class CnywSite : Site
    {
        private int _upload;

        public override string[] Hosts
        {
            get { return new[] { "house.cnyw.net" }; }
        }

        public override Response Serve(Request request)
        {
            string ac = request.Query["ac"];
            if (request.Path == "/login.php")
                return request.IsPost ? Login(request) : LoginPage();
            if (request.Path == "/include/seccode.php")
                return Captcha(request, "seccode");
            if (request.Path == "/editor/php/upload_json.php")
                return Upload(request);
            if (request.Path != "/user.php")
                return NotFound();
            if (request.Session.User == null)
                return Page("<script>alert('请先登录！');window.location.href='login.php';</script>");
            if (ac == "main")
                return Page("<html><body><form action=\"search.php\">" + Input("keyword") + "</form>会员中心 " + request.Session.User + "</body></html>");
            if (ac == "sell_add" || ac == "rent_add")
                return FormPage(ac == "sell_add");
            if ((ac == "sell_save" || ac == "rent_save") && request.IsPost)
                return Save(request, ac == "sell_save");
            if (ac == "house_main")
                return ManagePage(request.Query["action"]);
            if (ac == "control" && request.IsPost)
                return Control(request);
            return NotFound();
        }

        private Response LoginPage()
        {
            return Page("<html><body>"
                + "<form name=\"search\" action=\"search.php\">" + Input("keyword") + "</form>"
                + "<form name=\"mail\" action=\"subscribe.php\">" + Input("email") + "</form>"
                + "<form name=\"login\" method=\"post\" action=\"login.php?action=login\"><table>"
                + Row("用户名：", Input("username")) + Row("密　码：", Input("password", "", "password"))
                + Row("验证码：", Input("imgcode") + "<img src=\"include/seccode.php\" />")
                + Row("", "<input type=\"submit\" name=\"submit\" value=\"登录\" />")
                + "</table></form></body></html>");
        }

        private Response Login(Request request)
        {
            bool captcha = IsCaptcha(request, request.Form["imgcode"], "seccode");
            request.Session.Remove("seccode");
            if (!captcha)
                return Alert("验证码错误，请重新输入！");
            if (!IsAccount(request.Form["username"], request.Form["password"]))
                return Alert("用户名或密码错误！");
            request.Session.User = request.Form["username"];
            return Page("<script>window.location.href='user.php?ac=main';</script>");
        }

        private static string Radios(string name, params string[] labels)
        {
            return string.Concat(labels.Select(l => "<input type=\"radio\" name=\"" + name + "\" value=\"" + l + "\" />" + l + " "));
        }

        private static string Numbers(string name, string unit)
        {
            return Select(name, Enumerable.Range(0, 10).Select(n => n.ToString()).ToArray()) + unit;
        }

        private Response FormPage(bool sell)
        {
            StringBuilder html = new StringBuilder("<html><body><form action=\"search.php\">" + Input("keyword") + "</form>"
                + "<form action=\"login.php?action=logout\">" + Input("back", "", "hidden") + "</form>"
                + "<form name=\"fabu\" method=\"post\" enctype=\"multipart/form-data\" action=\"user.php?ac=" + (sell ? "sell_save" : "rent_save") + "\"><table>");
            html.Append(sell ? Row("类　　型：", Radios("infotype", "出售", "求购")) : Row("租赁方式：", Radios("zulin", "出租", "求租", "合租")));
            html.Append(Row("房　　型：", Select("fangxing", "普通住宅", "公寓", "别墅", "商住两用")));
            html.Append(Row("户　　型：", Numbers("shi", "室") + Numbers("ting", "厅") + Numbers("chu", "厨") + Numbers("wei", "卫") + Numbers("yangtai", "阳台")));
            html.Append(Row("标　　题：", Input("title")));
            if (sell)
                html.Append(Row("房屋产权：", Select("chanquan", "商品房", "房改房", "经济适用房", "集资房", "私房")));
            html.Append(Row("区　　域：", Select("quyu", "0=请选择", "婺城区", "金东区", "开发区", "兰溪市", "义乌市", "永康市", "东阳市")));
            html.Append(Row("小区名称：", Input("xiaoqu")));
            html.Append(Row("地　　址：", Input("dizhi")));
            html.Append(Row("楼　　层：", "第" + Input("louceng") + "层 共" + Input("zonglouceng") + "层"));
            if (sell)
                html.Append(Row("价　　格：", Input("jiage") + "万元"));
            else
            {
                html.Append(Row("性别要求：", Radios("xingbie", "不限", "限男", "限女")));
                html.Append(Row("租　　金：", Input("zujin") + "元/月"));
                html.Append(Row("付租方式：", Select("fuzu", "押一付一", "押一付三", "押二付三", "半年付", "年付", "面议")));
            }
            html.Append(Row("建筑面积：", Input("mianji") + "平方米"));
            if (sell)
                html.Append(Row("房　　龄：", Input("fangling") + "年"));
            html.Append(Row("朝　　向：", Select("chaoxiang", "东", "南", "西", "北", "东南", "西南", "东北", "西北", "南北", "东西")));
            html.Append(Row("装修程度：", Radios("zhuangxiu", "毛坯", "简装", "中装", "精装", "豪装")));
            if (!sell)
                html.Append(Row("基本设施：", string.Concat(new[] { "床", "空调", "热水器", "洗衣机", "冰箱", "电视", "宽带", "暖气" }
                    .Select(f => "<input type=\"checkbox\" name=\"sheshi[]\" value=\"" + f + "\" />" + f + " "))));
            html.Append(Row("封面照片：", "<input type=\"file\" name=\"photo\" />" + Input("fyzp", "", "hidden")));
            html.Append(Row(sell ? "详细说明：" : "备注内容：", "<textarea name=\"content\"></textarea>"));
            html.Append(Row("联 系 人：", Input("lianxiren")));
            html.Append(Row("联系手机：", Input("shouji")));
            html.Append(Row("", "<input type=\"submit\" name=\"submit\" value=\"发布\" />"));
            return Page(html.Append("</table></form></body></html>").ToString());
        }

        private Response Save(Request request, bool sell)
        {
            float number;
            if (string.IsNullOrEmpty(request.Form[sell ? "infotype" : "zulin"]))
                return Alert(sell ? "请选择信息类型！" : "请选择租赁方式！");
            if (string.IsNullOrEmpty(request.Form["title"]) || string.IsNullOrEmpty(request.Form["xiaoqu"]))
                return Alert("请填写标题和小区名称！");
            if (!float.TryParse(request.Form[sell ? "jiage" : "zujin"], out number) || !float.TryParse(request.Form["mianji"], out number))
                return Alert("价格和面积必须是数字！");
            if (string.IsNullOrEmpty(request.Form["lianxiren"]) || string.IsNullOrEmpty(request.Form["shouji"]))
                return Alert("请填写联系人和联系手机！");
            Store.Add(sell, request.Form, request.Files);
            return Page("<script>alert('发布成功！');window.location.href='user.php?ac=house_main&action=" + (sell ? "sell" : "rent") + "';</script>");
        }

        /// <summary>The member's listings of the kind, newest first; the sale list for any other action.</summary>
        private Response ManagePage(string action)
        {
            bool sell = action != "rent";
            StringBuilder html = new StringBuilder("<html><body><form action=\"search.php\">" + Input("keyword") + "</form>"
                + "<form action=\"login.php?action=logout\">" + Input("back", "", "hidden") + "</form>"
                + "<form action=\"user.php\">" + Input("ac", "house_main", "hidden") + Input("q") + "</form>"
                + "<form name=\"list\" method=\"post\" action=\"user.php?ac=control&amp;action=house_del\"><table>"
                + "<tr><td>选择</td><td>类别</td><td>标题</td><td>小区</td><td>更新时间</td><td>操作</td></tr>");
            foreach (Listing listing in Store.All.Where(l => l.Sell == sell).Reverse())
            {
                string kind = sell ? "sell" : "rent";
                html.Append("<tr><td><input type=\"checkbox\" name=\"info_id[]\" value=\"" + listing.Id + "\" /></td>"
                    + "<td>" + (sell ? "出售" : "出租") + "</td>"
                    + "<td><a href=\"house.php?id=" + listing.Id + "&amp;type=" + kind + "\" target=\"_blank\">" + listing.Fields["title"] + "</a></td>"
                    + "<td>" + listing.Fields["xiaoqu"] + "</td><td>" + listing.Refreshed.ToString("yyyy-MM-dd HH:mm") + "</td>"
                    + "<td><a href=\"user.php?ac=" + kind + "_edit&amp;id=" + listing.Id + "\">修改</a></td></tr>");
            }
            return Page(html.Append("</table><input type=\"submit\" name=\"job_delete\" value=\"删除\" /></form></body></html>").ToString());
        }

        /// <summary>Refresh (update_house, by the listing's kind) and delete of the checked ids.</summary>
        private Response Control(Request request)
        {
            string[] ids = (request.Form["info_id[]"] ?? string.Empty).Split(',');
            if (request.Query["action"] == "update_house")
            {
                string type = request.Query["updatetype"];
                List<Listing> listings = ids.Select(id => Store.Find(id)).Where(l => l != null && (type == "sell" && l.Sell || type == "rent" && !l.Sell)).ToList();
                if (listings.Count == 0)
                    return Alert("信息不存在！");
                listings.ForEach(l => Store.Refresh(l.Id.ToString()));
                return Page("<script>alert('刷新成功！');window.location.href='user.php?ac=house_main&action=" + type + "';</script>");
            }
            if (request.Query["action"] == "house_del" && request.Form["job_delete"] == "删除")
            {
                if (ids.Count(id => Store.Remove(id)) == 0)
                    return Alert("信息不存在或已删除！");
                return Page("<script>alert('删除成功！');window.location.href='user.php?ac=house_main';</script>");
            }
            return Alert("参数错误！");
        }

        /// <summary>The editor's (KindEditor) image upload, answering in JSON with the stored path.</summary>
        private Response Upload(Request request)
        {
            PostedFile file = request.Files.FirstOrDefault(f => f.Name == "imgFile");
            if (request.Session.User == null || file == null)
                return Page("{\"error\":1,\"message\":\"" + (file == null ? "请选择文件。" : "请先登录。") + "\"}");
            string path = "/upload/image/" + (++_upload) + ".jpg";
            Uploads[path] = file;
            return Page("{\"error\":0,\"url\":\"" + path.Replace("/", "\\/") + "\"}");
        }
    }
}
