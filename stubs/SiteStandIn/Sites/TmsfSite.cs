// Stand-in for www.tmsf.com (透明售房网), the site of TmsfPost: the member login with its captcha,
// the sale and rent release forms with their community list, community applications, image
// uploads, the member's house lists, refresh and delete.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace SiteStandIn
{
    /// <summary>
    /// Routes requests on their path. The login page, captcha, login action, upload and xq_c view
    /// pages answer without a session. Other paths without a session user get a redirect script
    /// when they look like pages (.htm, a trailing slash, _tonew) and a flag-false message
    /// otherwise. Login checks the logincode captcha and removes it, pass or fail, before it tests
    /// the account. Each form page hands out a new draft house id from _draft, so the first is
    /// 5001. Images take two steps: Upload keeps the file in Uploads under a numbered temp path,
    /// then saveFileForHouse adds it to a session list keyed images plus the draft id. Save picks
    /// that list up when the posted draft id matches. Save also needs a community id found in
    /// Communities, a rent type for rentals, a float price and area, and a title. Community
    /// applications are only recorded in Applications, and refresh and delete act on the sid query
    /// against Store.
    /// </summary>
    public class TmsfSite : Site
    {
        private static readonly string[] Counts = { "0", "1", "2", "3", "4", "5", "6" };
        private int _draft = 5000;

        public TmsfSite()
        {
            Communities = new Dictionary<string, string> { { "2101", "金色家园" }, { "2102", "阳光花园" }, { "2103", "西湖花园" }, { "2104", "金色海岸" } };
            Applications = new List<NameValueCollection>();
        }

        public override string[] Hosts
        {
            get { return new[] { "www.tmsf.com" }; }
        }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public override string SessionCookie
        {
            get { return "JSESSIONID"; }
        }

        /// <summary>The communities the site knows, by id.</summary>
        public Dictionary<string, string> Communities { get; private set; }

        /// <summary>The community applications members sent.</summary>
        public List<NameValueCollection> Applications { get; private set; }

        public override Response Serve(Request request)
        {
            string path = request.Path;
            if (path == "/mem/main.htm")
                return LoginPage();
            if (path == "/esf/image.jsp")
                return Captcha(request, "logincode");
            if (path == "/mem/webmemloginaction_domemlogin.jspx" && request.IsPost)
                return Login(request);
            if (path == "/esf/superupload_upload.jspx" && request.IsPost)
                return Upload(request);
            if (path.StartsWith("/esf/xq_c"))
                return ViewPage(path);
            if (request.Session.User == null)
            {
                if (path.EndsWith(".htm") || path.EndsWith("/") || path.Contains("_tonew"))
                    return Page("<script>alert('您还没有登录或登录已超时，请重新登录！');location.href='/mem/main.htm';</script>");
                return Page("{'flag':false,'msg':'您还没有登录或登录已超时，请重新登录！'}");
            }
            if (path == "/esf/esflogin_go.jspx")
                return Page("<html><body>欢迎您，" + request.Session.User + "！<a href=\"/mem/toSellhouse/\">我的房源</a></body></html>");
            if (path == "/mem/webmemrelease_tonewsellhouseinfo.jspx" || path == "/mem/webmemrelease_tonewrentalhouseinfo.jspx")
                return FormPage(path.Contains("sell"));
            if (path == "/mem/webhouse_getcommunitylist.jspx")
                return Page("[" + string.Join(",", Communities.Select(c => "{\"communityid\":\"" + c.Key + "\",\"communityname\":\"" + c.Value + "\"}")) + "]");
            if (path == "/mem/webhouse_applycomminfo.htm")
                return ApplyPage();
            if (path == "/mem/webhouse_savecomminfo.jspx" && request.IsPost)
            {
                if (string.IsNullOrEmpty(request.Form["webSqCommunity.communityname"]) || string.IsNullOrEmpty(request.Form["webSqCommunity.areaid"]))
                    return Page("{'flag':false,'msg':'请填写小区名称并选择所属区域！'}");
                Applications.Add(new NameValueCollection(request.Form));
                return Page("{'flag':true,'msg':'申请已提交，请等待审核！'}");
            }
            if (path == "/mem/webmemrelease_savefileforhouse.jspx")
                return AttachImage(request);
            if ((path == "/mem/webmemrelease_savenewsellhouseinfo.jspx" || path == "/mem/webmemrelease_savenewrentalhouseinfo.jspx") && request.IsPost)
                return Save(request, path.Contains("sell"));
            if (path == "/mem/tosellhouse/")
                return ManagePage();
            if (path == "/mem/webhouse_tosellhouseseachlist.jspx" || path == "/mem/webhouse_torentalseachlist.jspx")
                return SearchList(path.Contains("sell"));
            if (path == "/mem/webhouse_refreshhouse.jspx" && request.IsPost)
                return Page(Store.Refresh(request.Query["sid"]) ? "{'flag':true,'msg':'刷新成功'}" : "{'flag':false,'msg':'该房源不存在或已删除！'}");
            if (path == "/mem/webhouse_deletehouse.jspx" && request.IsPost)
                return Page(Store.Remove(request.Query["sid"]) ? "{'flag':true,'msg':'删除成功'}" : "{'flag':false,'msg':'该房源不存在或已删除！'}");
            return NotFound();
        }

        private Response LoginPage()
        {
            return Page("<html><body>"
                + "<form name=\"search\" action=\"/esf/search.jspx\">" + Input("keyword") + "</form>"
                + "<form name=\"newhouse\" action=\"/newhouse/search.jspx\">" + Input("lpname") + "</form>"
                + "<form name=\"loginForm\" method=\"post\" action=\"/mem/WebMemLoginAction_doMemLogin.jspx\" onsubmit=\"return checkLogin();\"><table>"
                + Row("用户名：", Input("webMem.username")) + Row("密　码：", Input("webMem.userpwd", "", "password"))
                + Row("验证码：", Input("logincode") + "<img src=\"/esf/image.jsp?i=1\" />")
                + Row("", "<input type=\"submit\" value=\"登录\" />") + "</table></form></body></html>");
        }

        private Response Login(Request request)
        {
            bool captcha = IsCaptcha(request, request.Form["logincode"], "logincode");
            request.Session.Remove("logincode");
            if (!captcha)
                return Page("{'flag':false,'msg':'验证码错误！'}");
            if (!IsAccount(request.Form["webMem.username"], request.Form["webMem.userpwd"]))
                return Page("{'flag':false,'msg':'用户名或密码错误！'}");
            request.Session.User = request.Form["webMem.username"];
            return Page("{'flag':true,'msg':'登录成功'}");
        }

        private Response FormPage(bool sell)
        {
            string p = sell ? "sellhouse." : "rentalhouse.";
            StringBuilder html = new StringBuilder("<html><body>"
                + "<form name=\"search\" action=\"/esf/search.jspx\">" + Input("keyword") + "</form>"
                + "<form name=\"logout\" action=\"/mem/logout.jspx\"><input type=\"submit\" value=\"退出\" /></form>"
                + "<form name=\"houseForm\" method=\"post\" action=\"/mem/WebMemRelease_saveNew" + (sell ? "Sellhouse" : "Rentalhouse") + "info.jspx\"><table>");
            html.Append(Row("小区名称：", Input(p + "communityname") + Input(p + "communityid", "", "hidden") + Input(p + (sell ? "sellhouseid" : "rentalhouseid"), (++_draft).ToString(), "hidden")));
            if (!sell)
                html.Append(Row("出租方式：", string.Concat(new[] { "整租", "合租", "单间" }.Select((t, i) => Input(p + "renttype", (i + 1).ToString(), "radio") + t + " "))));
            html.Append(sell ? Row("挂牌总价：", Input(p + "price") + "万元") : Row("租　　金：", Input(p + "price") + "元/月"));
            if (!sell)
                html.Append(Row("付款方式：", "押" + Input(p + "deposit") + "付" + Input(p + "payment")));
            html.Append(Row("建筑面积：", Input(p + "buildarea") + "平方米"));
            html.Append(Row("房　　型：", Select(p + "room", Counts) + "室" + Select(p + "hall", Counts) + "厅" + Select(p + "kitchen", Counts) + "厨" + Select(p + "toilet", Counts) + "卫" + Select(p + "balcony", Counts) + "阳台"));
            html.Append(Row("楼　　层：", "第" + Input(p + "floor") + "层 共" + Input(p + "totalfloor") + "层"));
            html.Append(Row("房屋情况：", Select(p + "usage", "=请选择", "普通住宅", "公寓", "别墅", "商铺", "写字楼") + Select(p + "decoration", "=请选择", "毛坯", "简单装修", "中等装修", "精装修", "豪华装修")
                + Select(p + "orientation", "=请选择", "朝东", "朝南", "朝西", "朝北", "东南", "南北通透")));
            html.Append(Row("建筑年份：", Input(p + "buildyear") + "年"));
            html.Append(Row("物 业 费：", Input(p + "propertyfee") + "元/平方米·月"));
            if (!sell)
                html.Append(Row("配套设施：", string.Concat(new[] { "床", "空调", "热水器", "洗衣机", "冰箱", "电视", "宽带" }.Select(f => Input(p + "facility", f, "checkbox") + f + " "))));
            html.Append(Row("看房时间：", Input(p + "looktime")));
            html.Append(Row("房源标题：", Input(p + "title") + "（30字以内）"));
            html.Append(Row("房源描述：", "<textarea name=\"" + p + "descr\"></textarea>"));
            html.Append(Row("联 系 人：", Input(p + "linkman")));
            html.Append(Row("手机号码：", Input(p + "mobile") + Input(p + "pic", "", "hidden")));
            html.Append(Row("", "<input type=\"submit\" value=\"保存\" />"));
            return Page(html.Append("</table></form></body></html>").ToString());
        }

        private Response ApplyPage()
        {
            return Page("<html><body><form name=\"applyForm\" method=\"post\" action=\"/mem/WebHouse_saveComminfo.jspx\"><table>"
                + Row("小区名称：", Input("webSqCommunity.communityname"))
                + Row("所属区域：", Select("webSqCommunity.areaid", "=请选择", "1=上城区", "2=下城区", "3=西湖区", "4=拱墅区", "5=江干区", "6=滨江区", "7=萧山区", "8=余杭区"))
                + Row("小区地址：", Input("webSqCommunity.address"))
                + Row("", "<input type=\"submit\" value=\"提交申请\" />") + "</table></form></body></html>");
        }

        /// <summary>The uploader keeps the file under a path of its own; saveFileForHouse then ties it to a house.</summary>
        private Response Upload(Request request)
        {
            PostedFile file = request.Files.FirstOrDefault(f => f.Name == "fileName");
            if (file == null || file.Data.Length == 0)
                return Page("{'flag':false,'msg':'请选择要上传的图片'}");
            string path = "/upload/temp/" + (Uploads.Count + 1) + ".jpg";
            Uploads[path] = file;
            return Page("{'flag':true,'path':'" + path + "','name':'" + file.FileName + "'}");
        }

        private Response AttachImage(Request request)
        {
            string house = request.Query["sellhouseid"] ?? request.Query["rentalhouseid"];
            string path = request.Query["path"];
            if (string.IsNullOrEmpty(house) || path == null || !Uploads.ContainsKey(path))
                return Page("{\"flag\":false,\"msg\":\"图片不存在\"}");
            object images;
            if (!request.Session.TryGetValue("images" + house, out images))
                request.Session["images" + house] = images = new List<PostedFile>();
            ((List<PostedFile>)images).Add(Uploads[path]);
            return Page("{\"flag\":true,\"realpath\":\"http://www.tmsf.com/upload/house/" + house + "_" + request.Query["classid"] + "_" + request.Query["imgcount"] + ".jpg\"}");
        }

        private Response Save(Request request, bool sell)
        {
            string p = sell ? "sellhouse." : "rentalhouse.";
            float number;
            string id = request.Form[p + "communityid"];
            if (string.IsNullOrEmpty(id) || !Communities.ContainsKey(id))
                return Page("{'flag':false,'msg':'请从列表中选择小区！'}");
            if (!sell && string.IsNullOrEmpty(request.Form[p + "renttype"]))
                return Page("{'flag':false,'msg':'请选择出租方式！'}");
            if (!float.TryParse(request.Form[p + "price"], out number) || !float.TryParse(request.Form[p + "buildarea"], out number))
                return Page("{'flag':false,'msg':'请正确填写价格和面积！'}");
            if (string.IsNullOrEmpty(request.Form[p + "title"]))
                return Page("{'flag':false,'msg':'请填写房源标题！'}");
            object images;
            request.Session.TryGetValue("images" + request.Form[p + (sell ? "sellhouseid" : "rentalhouseid")], out images);
            Listing listing = Store.Add(sell, request.Form, (List<PostedFile>)images);
            return Page("{'flag':true,'msg':'保存成功！','" + (sell ? "sellhouseid" : "rentalhouseid") + "':'" + listing.Id + "'}");
        }

        private Response ViewPage(string path)
        {
            string id = path.Substring(path.LastIndexOf('_') + 1).Replace(".htm", string.Empty);
            Listing listing = Store.Find(id);
            if (listing == null || listing.Sell != path.StartsWith("/esf/xq_cslook_"))
                return NotFound();
            string p = listing.Sell ? "sellhouse." : "rentalhouse.";
            return Page("<html><body><h1>" + listing.Fields[p + "title"] + "</h1>" + listing.Fields[p + "communityname"] + "</body></html>");
        }

        /// <summary>The member's house list: its third form pages through the list, which it loads as JSON.</summary>
        private Response ManagePage()
        {
            StringBuilder html = new StringBuilder("<html><body>"
                + "<form name=\"search\" action=\"/esf/search.jspx\">" + Input("keyword") + "</form>"
                + "<form name=\"logout\" action=\"/mem/logout.jspx\"><input type=\"submit\" value=\"退出\" /></form>"
                + "<form name=\"listForm\" method=\"post\" action=\"/mem/WebHouse_toSellhouseSeachList.jspx\">" + Input("page", "1", "hidden") + Input("rows", "10", "hidden") + "</form><table>");
            foreach (Listing listing in Store.All.AsEnumerable().Reverse())
            {
                string p = listing.Sell ? "sellhouse." : "rentalhouse.";
                html.Append(Row(listing.Fields[p + "communityname"], "<a href=\"/esf/xq_c" + (listing.Sell ? "s" : "z") + "look_" + listing.Id + ".htm\">" + listing.Fields[p + "title"] + "</a>"));
            }
            return Page(html.Append("</table></body></html>").ToString());
        }

        private Response SearchList(bool sell)
        {
            string p = sell ? "sell" : "rental";
            IEnumerable<string> items = Store.All.Where(l => l.Sell == sell).Reverse().Take(10).Select(l => "{\"" + p + "houseid\":\"" + l.Id + "\",\"communityname\":\""
                + l.Fields[p + "house.communityname"] + "\",\"title\":\"" + l.Fields[p + "house.title"] + "\"}");
            return Page("{\"list\":[" + string.Join(",", items) + "]}");
        }
    }
}
