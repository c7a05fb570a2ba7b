// Stand-in for www.0570fc.com, the site of FC0570Post: the member login with its captcha, the sale
// and rent forms with their photo upload iframes, the listing page, refresh and delete.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SiteStandIn
{
    public class FC0570Site : Site
    {
        private int _upload;

        public override string[] Hosts
        {
            get { return new[] { "www.0570fc.com" }; }
        }

        public override Response Serve(Request request)
        {
            string page = request.Path.Substring(request.Path.LastIndexOf('/') + 1);
            if (request.Path == "/userslogin.asp")
                return request.IsPost ? Login(request) : LoginPage();
            if (request.Path == "/inc/userslogin_validatenum.asp")
                return Captcha(request);
            if (request.Session.User == null)
                return Page("<script>alert('您还没有登录或登录已超时，请重新登录！');location.href='/userslogin.asp';</script>");
            if (request.Path == "/inc/upfile.asp")
                return UploadPage(request.Query["n"]);
            if (request.Path == "/inc/upfile_save2.asp" && request.IsPost)
                return Upload(request);
            if (!request.Path.StartsWith("/myoffice/"))
                return NotFound();
            if (page == "index.asp")
                return Page("<html><body>会员中心 " + request.Session.User + "</body></html>");
            if (page == "housescssaveinfo.asp" || page == "housesczsaveinfo.asp")
                return FormPage(page == "housescssaveinfo.asp");
            if ((page == "housescssave.asp" || page == "housesczsave.asp") && request.IsPost)
                return Save(request, page == "housescssave.asp");
            if (page == "houseslist.asp")
                return ListPage();
            if (page == "housesup.asp" && request.IsPost)
                return Store.Refresh(request.Query["id"]) ? Page("<script>alert('房源刷新成功！');location.href='houseslist.asp';</script>") : Alert("该房源不存在或已被删除！");
            if (page == "housesdelete.asp" && request.IsPost)
                return Store.Remove(request.Query["id"]) ? Page("<script>alert('房源删除成功！');location.href='houseslist.asp';</script>") : Alert("该房源不存在或已被删除！");
            return NotFound();
        }

        private Response LoginPage()
        {
            return Page("<html><body>"
                + "<form name=\"search\" action=\"/search.asp\">" + Input("keyword") + "</form>"
                + "<form name=\"userslogin\" method=\"post\" action=\"userslogin.asp?action=chk\"><table>"
                + Row("用户名：", Input("username")) + Row("密　码：", Input("userpassword", "", "password"))
                + Row("验证码：", Input("usersloginyzm") + "<img src=\"/inc/userslogin_validatenum.asp\" />")
                + Row("", "<input type=\"submit\" name=\"Submit\" value=\"登 录\" />")
                + "</table></form></body></html>");
        }

        private Response Login(Request request)
        {
            bool captcha = IsCaptcha(request, request.Form["usersloginyzm"]);
            request.Session.Remove("captcha");
            if (!captcha)
                return Alert("验证码不正确，请重新输入！");
            if (!IsAccount(request.Form["username"], request.Form["userpassword"]))
                return Alert("用户名或密码不正确！");
            request.Session.User = request.Form["username"];
            return Page("<html><body>登录成功，正在登陆会员中心……<script>location.href='/myoffice/index.asp';</script></body></html>");
        }

        /// <summary>A row of two labels, each with its controls.</summary>
        private static string Pair(string caption, string controls, string caption2, string controls2)
        {
            return "<tr><td>" + caption + "</td><td>" + controls + "</td><td>" + caption2 + "</td><td>" + controls2 + "</td></tr>";
        }

        private static string Radios(string name, IEnumerable<string> values, string unit = "")
        {
            return string.Concat(values.Select(v => "<input type=\"radio\" name=\"" + name + "\" value=\"" + v + "\" />" + v + unit + " "));
        }

        private Response FormPage(bool sell)
        {
            string kind = sell ? "出售" : "出租";
            StringBuilder html = new StringBuilder("<html><body><form name=\"search\" action=\"/search.asp\">" + Input("keyword") + "</form>"
                + "<form name=\"myform\" method=\"post\" action=\"" + (sell ? "housescssave.asp" : "housesczsave.asp") + "\"><table>");
            html.Append(Row("信息分类：", kind + Input("housestype", kind, "hidden")));
            html.Append(Row("房源标题：", Input("housestitle")));
            html.Append(Row("房源编号：", Input("housesbh")));
            html.Append(Pair("房源楼型：", Select("houseslx", "低层", "多层", "小高层", "高层", "超高层"),
                "房源用途：", Select("housesyt", "普通住宅", "公寓", "别墅", "商住两用", "商铺", "写字楼")));
            html.Append(Pair("房源类型：", Select("housesfx", "平房", "1室1厅", "2室1厅", "2室2厅", "3室1厅", "3室2厅", "4室2厅", "5室以上"),
                "房源装修：", Select("houseszx", "无装修", "简易装修", "中档装修", "高档装修")));
            if (sell)
                html.Append(Row("建成年代：", Radios("housesnd", Enumerable.Range(1995, 22).Select(y => y.ToString()), "年")));
            html.Append(Pair("房源楼层：", "第" + Input("houseslc") + "层 共" + Input("houseszlc") + "层",
                "房源朝向：", Select("housescx", "东", "南", "西", "北", "东南", "西南", "东北", "西北", "南北")));
            if (sell)
            {
                html.Append(Row("房源价格：", Input("housesjg") + "万元"));
                html.Append(Row("房源面积：", Input("housesmj") + "平方米"));
                html.Append(Row("储藏间面积：", Input("housesccj") + "平方米"));
                html.Append(Row("阁楼面积：", Input("housesgl") + "平方米"));
            }
            else
            {
                html.Append(Row("房源租金：", Input("houseszj") + "元/月"));
                html.Append(Pair("租赁方式：", Radios("houseszlfs", new[] { "整租", "合租" }), "房源面积：", Input("housesmj") + "平方米"));
            }
            html.Append(Pair("房源所在区：", Select("housesqu", "=请选择", "柯城区", "衢江区", "婺城区", "金东区", "江山市", "龙游县"),
                "房源地址：", Input("housesdz")));
            html.Append(Row("小区名称：", Input("housesxq")));
            html.Append(Row("产权性质：", Input("housescq")));
            html.Append(Row("配套设施：", Input("housesptss")));
            html.Append(Row("房源图片：", string.Concat(Enumerable.Range(1, 6).Select(n => "<iframe src=\"../inc/upfile.asp?n=" + n + "\" width=\"300\" height=\"25\"></iframe>" + Input("housespic" + n, "", "hidden")))));
            html.Append(Row("房屋介绍：", "<textarea name=\"housesjs\"></textarea>"));
            html.Append(Row("联系人：", Input("houseslxr")));
            html.Append(Row("联系电话：", Input("housestel")));
            html.Append(Row("联系邮箱：", Input("housesemail")));
            html.Append(Row("", "<input type=\"submit\" name=\"Submit\" value=\"发布房源\" />"));
            return Page(html.Append("</table></form></body></html>").ToString());
        }

        /// <summary>The page in a photo iframe: its second form uploads one file for slot n.</summary>
        private Response UploadPage(string n)
        {
            return Page("<html><body><form name=\"del\" action=\"upfile_del.asp\">" + Input("n", n, "hidden") + "</form>"
                + "<form name=\"form1\" method=\"post\" action=\"upfile_save2.asp\" enctype=\"multipart/form-data\">"
                + Input("filepath", "upfile/houses/", "hidden") + Input("n", n, "hidden")
                + "<input type=\"file\" name=\"file1\" /><input type=\"submit\" name=\"Submit\" value=\"上传\" /></form></body></html>");
        }

        private Response Upload(Request request)
        {
            PostedFile file = request.Files.FirstOrDefault(f => f.Name == "file1");
            string n = request.Form["n"];
            if (file == null || string.IsNullOrEmpty(n) || request.Form["filepath"] == null)
                return Alert("请选择要上传的文件！");
            string path = "/" + request.Form["filepath"] + (++_upload) + ".jpg";
            Uploads[path] = file;
            return Page("<html><body>文件上传成功<script>parent.document.getElementById('housespic" + n + "').value=\"" + path + "\";</script></body></html>");
        }

        private Response Save(Request request, bool sell)
        {
            float number;
            if (string.IsNullOrEmpty(request.Form["housestitle"]) || string.IsNullOrEmpty(request.Form["housesxq"]))
                return Alert("请填写房源标题和小区名称！");
            if (string.IsNullOrEmpty(request.Form["housesqu"]))
                return Alert("请选择房源所在区！");
            if (!sell && string.IsNullOrEmpty(request.Form["houseszlfs"]))
                return Alert("请选择租赁方式！");
            if (!float.TryParse(request.Form[sell ? "housesjg" : "houseszj"], out number) || !float.TryParse(request.Form["housesmj"], out number))
                return Alert("价格和面积必须填写数字！");
            if (string.IsNullOrEmpty(request.Form["houseslxr"]) || string.IsNullOrEmpty(request.Form["housestel"]))
                return Alert("请填写联系人和联系电话！");
            List<PostedFile> images = Enumerable.Range(1, 6).Select(n => request.Form["housespic" + n]).Where(p => p != null && Uploads.ContainsKey(p)).Select(p => Uploads[p]).ToList();
            Store.Add(sell, request.Form, images);
            return Page("<script>alert('房源发布成功！');location.href='houseslist.asp';</script>");
        }

        /// <summary>The member's listings, newest first, in the page's third form.</summary>
        private Response ListPage()
        {
            StringBuilder html = new StringBuilder("<html><body><form name=\"search\" action=\"/search.asp\">" + Input("keyword") + "</form>"
                + "<form name=\"select\" action=\"houseslist.asp\">" + Select("housesselect", "4=全部房源", "1=出售", "2=出租") + "</form>"
                + "<form name=\"list\" method=\"post\" action=\"housesdelete.asp\"><table>"
                + "<tr><td>选择</td><td>编号</td><td>分类</td><td>标题</td><td>更新时间</td><td>操作</td></tr>");
            foreach (Listing listing in Store.All.AsEnumerable().Reverse())
            {
                html.Append("<tr><td><input type=\"checkbox\" name=\"id\" value=\"" + listing.Id + "\" /></td><td>" + listing.Fields["housesbh"] + "</td>"
                    + "<td>" + (listing.Sell ? "出售" : "出租") + "</td><td>" + listing.Fields["housestitle"] + "</td><td>" + listing.Refreshed.ToString("yyyy-MM-dd HH:mm") + "</td>"
                    + "<td><a href=\"housesup.asp?id=" + listing.Id + "\">刷新</a> <a href=\"housesdelete.asp?id=" + listing.Id + "\">删除</a></td></tr>");
            }
            return Page(html.Append("</table></form></body></html>").ToString());
        }
    }
}
