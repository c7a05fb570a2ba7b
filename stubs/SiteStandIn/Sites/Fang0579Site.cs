// Stand-in for manage.vip.0579.cn (金华房产网 agent back office, ASP.NET), the site of Fang0579Post:
// the login with its captcha, the sale and rent forms with their picture uploads, and the listing
// page a post links to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SiteStandIn
{
    public class Fang0579Site : Site
    {
        private const string P = "ctl00$ContentPlaceHolder1$";

        public override string[] Hosts
        {
            get { return new[] { "manage.vip.0579.cn" }; }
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
            if (request.Path == "/login.aspx")
                return request.IsPost && request.Form[P + "PublishOk.x"] != null ? Login(request) : LoginPage();
            if (request.Path == "/checkcode.aspx")
                return Captcha(request);
            if (request.Session.User == null)
                return Page("<script type=\"text/javascript\">alert('请先登录！');top.location.href='login.aspx';</script>");
            if (request.Path == "/default.aspx")
                return Page("<html><body>管理中心 " + request.Session.User + "</body></html>");
            if (request.Path == "/house_medium_csfangyuan.aspx" || request.Path == "/house_medium_czfangyuan.aspx")
            {
                bool sell = request.Path.Contains("_cs");
                return request.IsPost && request.Form[P + "PublishOk.x"] != null ? Save(request, sell) : FormPage(sell);
            }
            if (request.Path == "/ajaxcheck/ajax_publish_upimage.aspx" && request.IsPost)
                return Upload(request);
            if (request.Path == "/house_show.aspx")
            {
                Listing listing = Store.Find(request.Query["N"]);
                return listing == null ? Alert("该房源不存在！") : Page("<html><body><h1>" + listing.Fields[P + "Title"] + "</h1></body></html>");
            }
            return NotFound();
        }

        private static string Form(string action, string rows)
        {
            return "<html><body><form name=\"aspnetForm\" method=\"post\" action=\"" + action + "\" id=\"aspnetForm\">"
                + Input("__VIEWSTATE", "/wEPDwUKMTY1NDU2MTA1MmRk", "hidden") + rows + "</form></body></html>";
        }

        private static string Radios(string name, params string[] options)
        {
            return string.Concat(options.Select((o, i) =>
            {
                string[] parts = o.Split('=');
                string id = name.Replace('$', '_') + "_" + i;
                return "<input id=\"" + id + "\" type=\"radio\" name=\"" + name + "\" value=\"" + parts[0] + "\" /><label for=\"" + id + "\">" + parts.Last() + "</label>";
            }));
        }

        private Response LoginPage()
        {
            return Page(Form("login.aspx", "<table>" + Row("用户名：", Input(P + "UserName")) + Row("密　码：", Input(P + "PassWord", "", "password"))
                + Row("验证码：", Input(P + "CheckCode") + "<img src=\"Checkcode.aspx\" />")
                + Row("", "<input type=\"image\" name=\"" + P + "PublishOk\" src=\"images/login.gif\" />") + "</table>"));
        }

        private Response Login(Request request)
        {
            if (!IsCaptcha(request, request.Form[P + "CheckCode"]))
                return Alert("验证码错误！");
            request.Session.Remove("captcha");
            if (!IsAccount(request.Form[P + "UserName"], request.Form[P + "PassWord"]))
                return Alert("用户名或密码错误！");
            request.Session.User = request.Form[P + "UserName"];
            return Redirect("/default.aspx");
        }

        private Response FormPage(bool sell)
        {
            string[] digits = Enumerable.Range(0, 10).Select(i => i.ToString()).ToArray();
            StringBuilder rows = new StringBuilder();
            rows.Append(Row("房源编号：", Input(P + "Number")));
            rows.Append(Row("标题<font color=\"red\">*</font>：", Input(P + "Title")));
            rows.Append(Row("小区/楼盘名称：", Input(P + "CommName")));
            rows.Append(Row("地区：", "<span id=\"areaMenu\"></span><script type=\"text/javascript\" src=\"js/area.js\"></script>"
                + Input(P + "CityID", "0", "hidden") + Input(P + "AreaID", "0", "hidden")));
            rows.Append(Row("地址：", Input(P + "Address")));
            rows.Append(Row("房型：", Select(P + "HouseKind", "多层", "小高层", "高层", "别墅", "公寓", "门面", "写字楼", "厂房")));
            rows.Append(Row("户型：", Select(P + "Room", digits.Skip(1).ToArray()) + "室" + Select(P + "Hall", digits) + "厅"
                + Select(P + "Toilet", digits) + "卫" + Select(P + "Balcony", digits) + "阳台"));
            rows.Append(Row("楼层：", "第" + Input(P + "Floor") + "层，共" + Input(P + "TotalFloor") + "层"));
            rows.Append(Row("建筑面积：", Input(P + "BuildArea") + "平方米"));
            rows.Append(sell ? Row("售价：", Input(P + "Price") + "万元") : Row("租金：", Input(P + "Price") + "元/月"));
            if (sell)
                rows.Append(Row("土地性质：", Select(P + "Land", "0=请选择", "出让", "划拨", "集体")));
            rows.Append(Row("建造年份：", Input(P + "BuildYear") + "年"));
            if (sell)
                rows.Append(Row("是否满五年：", Radios(P + "FiveYear", "1=是", "0=否")));
            rows.Append(Row("装修程度：", Radios(P + "Fitment", "毛坯", "简单装修", "中等装修", "精装修", "豪华装修")));
            if (!sell)
            {
                rows.Append(Row("租赁方式：", Radios(P + "RentType", "整租", "合租", "单间")));
                rows.Append(Row("最短租期：", Radios(P + "MinTerm", "一个月", "三个月", "半年", "一年")));
                rows.Append(Row("付款要求：", Radios(P + "PayType", "一月一付", "一季一付", "半年一付", "一年一付")));
                rows.Append(Row("配套设施：", string.Concat(new[] { "床", "空调", "热水器", "洗衣机", "冰箱", "电视", "宽带", "暖气" }
                    .Select(f => "<input type=\"checkbox\" name=\"" + P + "Facility\" value=\"" + f + "\" />" + f + " "))));
            }
            rows.Append(Row("朝向：", Select(P + "Toward", "0=请选择", "东", "南", "西", "北", "东南", "西南", "东北", "西北", "南北")));
            rows.Append(Row("房屋结构：", Select(P + "Structure", "0=请选择", "砖混", "钢混", "框架", "砖木", "其他")));
            rows.Append(Row("房源图片：", string.Concat(Enumerable.Range(1, 3).Select(n => "<input type=\"file\" name=\"PJC_uploadfile_" + n + "\" />"
                + Input(P + "PicUrl_" + n, "", "hidden")))));
            rows.Append(Row("房源描述：", "<textarea name=\"" + P + "Content\"></textarea>"));
            rows.Append(Row("联系人：", Input(P + "LinkMan")));
            rows.Append(Row("联系电话：", Input(P + "Tel")));
            rows.Append(Row("", "<input type=\"image\" name=\"" + P + "PublishOk\" src=\"images/publish.gif\" />"));
            return Page(Form(sell ? "House_medium_CSFangyuan.aspx" : "House_medium_CZFangyuan.aspx",
                "<table><tr><td><table>" + rows + "</table></td></tr></table>"));
        }

        private Response Upload(Request request)
        {
            string num = request.Form["PJC_Num"];
            PostedFile file = request.Files.FirstOrDefault(f => f.Name == "PJC_uploadfile_" + num);
            if (file == null)
                return Page("<script type=\"text/javascript\">alert('请选择要上传的图片！');</script>");
            string path = "/UploadFiles/House/" + Guid.NewGuid().ToString("N") + ".jpg";
            Uploads[path] = file;
            return Page("<script type=\"text/javascript\">parent.uploadOk('" + num + "','" + path + "');</script>");
        }

        private Response Save(Request request, bool sell)
        {
            float number;
            if (string.IsNullOrEmpty(request.Form[P + "Title"]) || string.IsNullOrEmpty(request.Form[P + "CommName"]))
                return Alert("标题和小区名称不能为空！");
            foreach (string name in new[] { "BuildArea", "Price", "Floor", "TotalFloor" })
            {
                if (!float.TryParse(request.Form[P + name], out number))
                    return Alert("请正确填写面积、价格和楼层！");
            }
            List<PostedFile> images = new List<PostedFile>();
            for (int n = 1; n <= 3; n++)
            {
                PostedFile image;
                Uri url;
                if (Uri.TryCreate(request.Form[P + "PicUrl_" + n], UriKind.Absolute, out url) && Uploads.TryGetValue(url.AbsolutePath, out image))
                    images.Add(image);
            }
            Listing listing = Store.Add(sell, request.Form, images);
            return Page("<html><body><div class=\"msg\">房源发布成功!</div><a href=\"House_Show.aspx?N=" + listing.Id + "\">查看</a> "
                + "<a href=\"" + (sell ? "House_medium_CSFangyuan.aspx" : "House_medium_CZFangyuan.aspx") + "\">继续发布</a></body></html>");
        }
    }
}
