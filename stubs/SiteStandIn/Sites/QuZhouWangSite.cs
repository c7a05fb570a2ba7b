// Stand-in for www.quzhouwang.com (衢州网), the site of QuZhouWangPost: the ajax login with its
// captcha, the sale and rent forms, the image upload, the member's listing page, and the ajax
// refresh and delete.
using System;
using System.Linq;
using System.Text;

namespace SiteStandIn
{
    /// <summary>
    /// Routes requests on their path. The login page, captcha image, ajax endpoint and upload
    /// endpoint need no login, while other /account/ paths without a session user redirect to login
    /// with the current path and query as ReturnUrl. Ajax login needs a drawn captcha under session
    /// key code and removes it after one check, pass or fail, before testing the account. Uploads
    /// go into Uploads under a random .jpg path; the form posts those paths comma-separated in
    /// AntAllImages, and Save attaches only the paths still found there. Refresh and delete act on
    /// the InfoID query against Store, and the list page shows sale and rent listings together.
    /// </summary>
    public class QuZhouWangSite : Site
    {
        public override string[] Hosts
        {
            get { return new[] { "www.quzhouwang.com" }; }
        }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public override string SessionCookie
        {
            get { return "ASP.NET_SessionId"; }
        }

        public override Response Serve(Request request)
        {
            if (request.Path == "/account/memberlogin.aspx")
                return Page("<html><body><div id=\"login\">会员登录 用户名：" + Input("chrname") + " 密码：" + Input("chrpwd", "", "password")
                    + " 验证码：" + Input("chrcode") + "<img src=\"/inc/getcode.php\" /> <a href=\"#\" onclick=\"login()\">登录</a></div></body></html>");
            if (request.Path == "/inc/getcode.php")
                return Captcha(request, "code");
            if (request.Path == "/public/ajax.aspx" && request.IsPost)
                return Ajax(request);
            if (request.Path == "/swfupload/upload.ashx" && request.IsPost)
                return Upload(request);
            if (request.Path.StartsWith("/account/") && request.Session.User == null)
                return Redirect("/Account/MemberLogin.aspx?ReturnUrl=" + Uri.EscapeDataString(request.Url.PathAndQuery));
            if (request.Path == "/account/memberloginover.aspx")
                return Page("<html><body>会员中心 欢迎您，" + request.Session.User + "</body></html>");
            if (request.Path == "/account/memberhousesaleadd.aspx" || request.Path == "/account/memberhouserentadd.aspx")
                return FormPage(request.Path == "/account/memberhousesaleadd.aspx");
            if (request.Path == "/account/memberhouseaddover.aspx" && request.IsPost)
                return Save(request);
            if (request.Path == "/account/memberhouse.aspx")
                return ListPage();
            return NotFound();
        }

        private static Response Text(string text)
        {
            return new Response { ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };
        }

        /// <summary>Login answers 1 or the message; delete 0 or 1; refresh a state and a message.</summary>
        private Response Ajax(Request request)
        {
            string action = request["action"];
            if (action == "login")
            {
                object drawn;
                if (!request.Session.TryGetValue("code", out drawn) || string.IsNullOrEmpty(request.Form["chrcode"]))
                    return Text("请输入验证码！");
                bool captcha = IsCaptcha(request, request.Form["chrcode"], "code");
                request.Session.Remove("code");
                if (!captcha)
                    return Text("验证码错误！");
                if (!IsAccount(request.Form["chrname"], request.Form["chrpwd"]))
                    return Text("用户名或密码错误！");
                request.Session.User = request.Form["chrname"];
                return Text("1");
            }
            string id = request.Query["InfoID"];
            if (action == "deletehouse")
                return Text(request.Session.User != null && Store.Remove(id) ? "0" : "1");
            if (action == "flushhouseall")
            {
                if (request.Session.User == null)
                    return Text("{'state':'Error','msg':'请先登录！'}");
                return Text(Store.Refresh(id) ? "{'state':'Success','msg':'刷新成功'}" : "{'state':'Error','msg':'该房源不存在或已删除！'}");
            }
            return Text("-1");
        }

        private Response Upload(Request request)
        {
            PostedFile file = request.Files.FirstOrDefault(f => f.Name == "Filedata");
            if (file == null || file.Data.Length == 0)
                return Text("{\"error\":1,\"info\":\"请选择图片\"}");
            string url = "/Upload/images/" + Guid.NewGuid().ToString("N") + ".jpg";
            Uploads[url] = file;
            return Text("{\"error\":0,\"info\":[{\"url\":\"" + url + "\"}]}");
        }

        private Response FormPage(bool sell)
        {
            StringBuilder html = new StringBuilder("<html><body>"
                + "<form name=\"search\" action=\"/Search.aspx\">" + Input("keyword") + "<input type=\"submit\" value=\"搜索\" /></form>"
                + "<div class=\"menu\"><form name=\"quick\" action=\"/HouseList.aspx\">" + Select("type", "1=出售", "2=出租") + "</form></div>"
                + "<form name=\"form1\" method=\"post\" action=\"MemberHouseAddOver.aspx?saction=" + (sell ? "addhousesale" : "addhouserent") + "\"><table>");
            html.Append(Row("房源性质：", "<input type=\"radio\" name=\"InfoType\" value=\"1\" />个人 <input type=\"radio\" name=\"InfoType\" value=\"2\" />中介"));
            html.Append(Row("房源编号：", Input("HouseCode")));
            html.Append(Row("房源标题：", Input("Title")));
            html.Append(Row("小区名称：", Input("CommunityName")));
            html.Append(Row("小区方位：", Select("AreaID", "=请选择", "1=柯城区", "2=衢江区", "3=龙游县", "4=江山市", "5=常山县", "6=开化县")));
            html.Append(Row("详细地址：", Input("Address")));
            html.Append(Row("整套户型：", Input("Room") + "室" + Input("Hall") + "厅" + Input("Toilet") + "卫 第" + Input("Floor") + "层 共" + Input("FloorAll") + "层"));
            html.Append(Row("建筑面积：", Input("BuildArea") + "平方米 建造年代：" + Input("BuildYear") + "年"));
            if (!sell)
                html.Append(Row("付款要求：", Select("PayType", "面议", "押一付一", "押一付三", "押二付一", "半年付", "年付") + Select("RentType", "整租", "合租", "单间")));
            html.Append(Row("房屋装修：", Select("Fitment", "毛坯", "简单装修", "中等装修", "精装修", "豪华装修") + " 朝向：" + Select("Toward", "东", "南", "西", "北", "东南", "西南", "东北", "西北", "南北")));
            html.Append(Row("房屋类型：", Select("HouseType", "公寓", "普通住宅", "别墅", "商住两用", "商铺", "写字楼")));
            if (!sell)
                html.Append(Row("房屋配置：", string.Concat(new[] { "床", "空调", "热水器", "洗衣机", "冰箱", "电视", "宽带", "天然气" }
                    .Select(f => "<label><input type=\"checkbox\" name=\"Config\" value=\"" + f + "\" />" + f + "</label> "))));
            html.Append(Row("联系电话：", Input("Tel")));
            html.Append(sell ? Row("售价：", Input("Price") + "万元") : Row("租金：", Input("Price") + "元/月"));
            html.Append(Row("房源简单描述：", "<textarea name=\"Content\" rows=\"8\"></textarea>"));
            html.Append(Row("房源图片：", Input("AntAllImages", "", "hidden") + "<span id=\"swfupload\"></span>"));
            html.Append(Row("", "<input type=\"submit\" name=\"btnSubmit\" value=\"发布房源\" />"));
            return Page(html.Append("</table></form></body></html>").ToString());
        }

        private Response Save(Request request)
        {
            bool sell = request.Query["saction"] == "addhousesale";
            float number;
            if (string.IsNullOrEmpty(request.Form["Title"]) || string.IsNullOrEmpty(request.Form["CommunityName"]))
                return Alert("请填写房源标题和小区名称！");
            if (!float.TryParse(request.Form["BuildArea"], out number) || !float.TryParse(request.Form["Price"], out number))
                return Alert("请正确填写面积和" + (sell ? "售价" : "租金") + "！");
            string[] images = (request.Form["AntAllImages"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            Store.Add(sell, request.Form, images.Where(Uploads.ContainsKey).Select(i => Uploads[i]).ToList());
            return Page("<html><body><div class=\"msgbox\"><p>房源发布成功！</p><a href=\"MemberHouse.aspx?MenuID=6&sID=44\">返回房源管理</a></div></body></html>");
        }

        /// <summary>The member's sale and rent listings, newest first.</summary>
        private Response ListPage()
        {
            StringBuilder html = new StringBuilder("<html><body><div class=\"menu\"><a href=\"MemberHouseSaleAdd.aspx?MenuID=6&sID=43\">发布出售</a>"
                + " <a href=\"MemberHouseRentAdd.aspx?MenuID=6&sID=42\">发布出租</a></div><table>");
            foreach (Listing listing in Store.All.AsEnumerable().Reverse())
                html.Append("<tr><td><a href=\"/house/" + (listing.Sell ? "sale" : "rent") + "-" + listing.Id + ".html\">" + listing.Fields["Title"] + "</a></td>"
                    + "<td><a href=\"javascript:flush(" + listing.Id + ")\">刷新</a> <a href=\"javascript:del(" + listing.Id + ")\">删除</a></td></tr>");
            return Page(html.Append("</table></body></html>").ToString());
        }
    }
}
