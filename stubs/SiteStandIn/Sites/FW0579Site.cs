// Stand-in for user.0579fw.com (金华房产网 agency back office), the site of FW0579Post: the login
// with its captcha, the sale and rent add pages, the listing pages and the picture uploads with the
// default picture.
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SiteStandIn
{
    public class FW0579Site : Site
    {
        private static readonly Regex UploadPath = new Regex("^/agency/out(old|rent)upload/(\\d+)/out(old|rent)$");

        public override string[] Hosts
        {
            get { return new[] { "user.0579fw.com" }; }
        }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        /// <summary>Whether the account is a personal one rather than an agent's.</summary>
        public bool Personal { get; set; }

        public override Response Serve(Request request)
        {
            if (request.Path == "/account/login")
                return request.IsPost ? Login(request) : LoginPage();
            if (request.Path == "/home/verifycode")
                return Captcha(request);
            if (request.Session.User == null)
                return Redirect("/account/login?returnurl=" + request.Url.AbsolutePath);
            if (request.Path == "/home/index")
                return Redirect(Personal ? "/Person/Index" : "/Agency/Index");
            if (request.Path == "/agency/index" || request.Path == "/person/index")
                return Page("<html><body>欢迎您，" + request.Session.User + "</body></html>");
            if (request.Path == "/agency/outoldedit/0/addnew" || request.Path == "/agency/outrentedit/0/addnew")
            {
                bool sell = request.Path.Contains("outold");
                return request.IsPost ? Save(request, sell) : FormPage(sell);
            }
            if (request.Path == "/agency/outoldrefer" || request.Path == "/agency/outrentrefer")
                return ListPage(request.Path.Contains("outold"));
            Match upload = UploadPath.Match(request.Path);
            if (upload.Success && upload.Groups[1].Value == upload.Groups[3].Value)
                return Pictures(request, upload.Groups[1].Value == "old", upload.Groups[2].Value);
            return NotFound();
        }

        private Response Text(string text)
        {
            return new Response { ContentType = "text/plain; charset=utf-8", Body = Encoding.GetBytes(text) };
        }

        private Response LoginPage()
        {
            return Page("<html><body><form id=\"loginform\" method=\"post\" action=\"/account/login\"><table>"
                + Row("用户名：", Input("strusername")) + Row("密　码：", Input("struserpwd", "", "password"))
                + Row("验证码：", Input("strcheckcode") + "<img src=\"/home/verifycode\" />" + Input("needvcode", "0", "hidden"))
                + Row("", "<input type=\"submit\" value=\"登录\" />") + "</table></form></body></html>");
        }

        private Response Login(Request request)
        {
            if (!IsCaptcha(request, request.Form["strcheckcode"]))
                return Text("验证码错误，请重新输入");
            request.Session.Remove("captcha");
            if (!IsAccount(request.Form["strusername"], request.Form["struserpwd"]))
                return Text("用户名或密码错误");
            request.Session.User = request.Form["strusername"];
            return Text("ok");
        }

        private Response FormPage(bool sell)
        {
            string[] numerals = { "零", "一", "二", "三", "四", "五", "六" };
            string[] counts = numerals.Select((n, i) => i + "=" + n).ToArray();
            StringBuilder html = new StringBuilder("<html><body><form id=\"houseform\" method=\"post\" action=\"/agency/"
                + (sell ? "outoldedit" : "outrentedit") + "/0/addnew\"><table>");
            html.Append(Row("房源编号：", Input("txtNumber")));
            html.Append(Row("房源标题：", Input("txtTitle") + "（20字以内）"));
            html.Append(Row("区　　域：", Select("ddlCity", "金华") + Select("ddlArea", "0=请选择", "市区", "金东区", "开发区", "兰溪", "义乌", "东阳", "永康", "武义", "浦江", "磐安")));
            html.Append(Row("小区名称：", Input("txtCommunity")));
            html.Append(Row("房屋类型：", Select("ddlHouseType", "0=请选择", "普通住宅", "公寓", "别墅", "商铺", "写字楼", "厂房", "仓库")));
            html.Append(Row("房屋结构：", Select("ddlStructure", "0=请选择", "砖混", "钢混", "框架", "砖木", "其它")));
            html.Append(Row("户型：", Select("ddlRoom", counts.Skip(1).ToArray()) + "室" + Select("ddlHall", counts) + "厅"
                + Select("ddlToilet", counts) + "卫" + Select("ddlKitchen", counts) + "厨"));
            html.Append(Row("建筑面积：", Input("txtArea") + "平方米"));
            html.Append(sell ? Row("价格：", Input("txtPrice") + "万元") : Row("月租金：", Input("txtPrice") + "元/月"));
            html.Append(Row("房屋楼层：", "第" + Input("txtFloor") + "层 共" + Input("txtTotalFloor") + "层"));
            html.Append(Row("朝向：", Select("ddlToward", "0=请选择", "东", "南", "西", "北", "东南", "西南", "东北", "西北", "南北")));
            html.Append(Row("装修情况：", Select("ddlFitment", "0=请选择", "毛坯", "一般装修", "中等装修", "精装修", "豪华装修")));
            if (sell)
                html.Append(Row("权属：", Select("ddlLand", "0=请选择", "出让土地", "划拨土地") + Select("ddlRight", "0=请选择", "个人产权", "单位产权", "使用权")));
            else
                html.Append(Row("设备说明：", string.Concat(new[] { "床", "空调", "热水器", "洗衣机", "冰箱", "电视", "宽带" }
                    .Select(f => "<input type=\"checkbox\" name=\"chkEquipment\" value=\"" + f + "\" />" + f + " "))));
            html.Append(Row("备注：", "<textarea name=\"txtRemark\"></textarea>"));
            html.Append(Row("内部介绍：", "<textarea name=\"txtContent\"></textarea>"));
            html.Append(Row("", "<input type=\"submit\" name=\"Submit5\" value=\"保存\" />"));
            return Page(html.Append("</table></form></body></html>").ToString());
        }

        private Response Save(Request request, bool sell)
        {
            float number;
            if (string.IsNullOrEmpty(request.Form["txtTitle"]))
                return Text("请填写房源标题");
            if (string.IsNullOrEmpty(request.Form["txtCommunity"]))
                return Text("请填写小区名称");
            if (request.Form["ddlArea"] == "0")
                return Text("请选择区域");
            foreach (string name in new[] { "txtArea", "txtPrice", "txtFloor", "txtTotalFloor" })
            {
                if (!float.TryParse(request.Form[name], out number))
                    return Text("请正确填写面积、价格和楼层");
            }
            Store.Add(sell, request.Form);
            return Text("ok");
        }

        /// <summary>The listings of the kind, newest first.</summary>
        private Response ListPage(bool sell)
        {
            StringBuilder html = new StringBuilder("<html><body><table>");
            foreach (Listing listing in Store.All.Where(l => l.Sell == sell).Reverse())
            {
                string kind = sell ? "outold" : "outrent";
                html.Append("<tr><td><a href=\"http://www.0579fw.com/" + (sell ? "esf" : "rent") + "/" + listing.Id + ".html\" target=\"_blank\">"
                    + listing.Fields["txtTitle"] + "</a></td><td>" + listing.Fields["txtCommunity"] + "</td><td><a href=\"/agency/" + kind + "upload/"
                    + listing.Id + "/" + kind + "\">图片</a></td></tr>");
            }
            return Page(html.Append("</table></body></html>").ToString());
        }

        /// <summary>A listing's pictures: an upload adds one, pact=default makes one the default.</summary>
        private Response Pictures(Request request, bool sell, string id)
        {
            Listing listing = Store.Find(id);
            if (listing == null || listing.Sell != sell)
                return Text("{\"error\":\"房源不存在\"}");
            if (request.IsPost)
            {
                PostedFile file = request.Files.FirstOrDefault(f => f.Name == "upfile");
                if (file == null)
                    return Text("{\"error\":\"请选择图片\"}");
                listing.Images.Add(file);
                return Text("{\"jsonrpc\":\"2.0\",\"result\":\"" + PictureId(listing, listing.Images.Count - 1) + "\",\"id\":\"" + request.Form["id"] + "\"}");
            }
            string[] ids = listing.Images.Select((image, i) => PictureId(listing, i)).ToArray();
            if (request.Query["pact"] == "default")
            {
                if (!ids.Contains(request.Query["pid"]))
                    return Text("{\"error\":\"图片不存在\"}");
                listing.Fields["defaultpic"] = request.Query["pid"];
                return Text("{\"result\":\"1\"}");
            }
            StringBuilder html = new StringBuilder("<html><body><ul>");
            foreach (string pid in ids)
                html.Append("<li><img src=\"/upload/" + pid + ".jpg\" /><a href=\"javascript:;\" onclick=\"ajaxFormGet('" + pid + "','delete')\">删除</a> "
                    + "<a href=\"javascript:;\" onclick=\"ajaxFormGet('" + pid + "','default')\">设为默认</a></li>");
            return Page(html.Append("</ul></body></html>").ToString());
        }

        private static string PictureId(Listing listing, int index)
        {
            return (listing.Id * 100 + index + 1).ToString();
        }
    }
}
