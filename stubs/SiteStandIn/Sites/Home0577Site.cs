// Stand-in for admin.0577home.net (the 0577home house back end, a Yii site), the site of Home0577Post:
// the login with its captcha, the estate and street look-ups, the house form with its captcha and
// its image uploads, the house list, refresh and delete. Its districts, streets and estates are
// sample data that fit examples/listings.json.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace SiteStandIn
{
    public class Home0577Site : Site
    {
        private static readonly string[] Regions = { "=请选择", "1=婺城区", "2=金东区", "3=开发区" };

        private static readonly Dictionary<string, string[]> Streets = new Dictionary<string, string[]>
        {
            { "1", new[] { "11=城东街道", "12=江南街道", "13=城北街道" } },
            { "2", new[] { "21=多湖街道", "22=东孝街道" } },
            { "3", new[] { "31=秋滨街道" } },
        };

        /// <summary>The estates: id, name, region, street.</summary>
        private static readonly string[][] Estates = { new[] { "501", "金色家园", "1", "12" }, new[] { "502", "江滨花园", "1", "11" } };

        /// <summary>The images uploaded for a form, by the form's uuid; each named by its image_type.</summary>
        private readonly Dictionary<string, List<PostedFile>> _images = new Dictionary<string, List<PostedFile>>();

        private bool _timeOutNextForm;

        public override string[] Hosts
        {
            get { return new[] { "admin.0577home.net" }; }
        }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public override string SessionCookie
        {
            get { return "PHPSESSID"; }
        }

        /// <summary>The next house form that any session asks for finds the session timed out and sends it to the login.</summary>
        public void TimeOutNextForm()
        {
            _timeOutNextForm = true;
        }

        public override Response Serve(Request request)
        {
            string path = request.Path;
            if (path == "/login.html")
                return request.IsPost ? Login(request) : LoginPage(null);
            if (path == "/default/captcha.html")
                return Captcha(request);
            if (path == "/house/imageupload.html" && request.IsPost)
                return Upload(request);
            if (request.Session.User == null)
                return Redirect("/login.html");
            if (path == "/")
                return Page("<html><head><title>0577房产网 管理后台</title></head><body><div id=\"header\">欢迎回来:" + request.Session.User + " <a href=\"/logout.html\">退出</a></div>"
                    + "<div id=\"menu\"><a href=\"/house/create.html?hasEstate=0\">发布房源</a> <a href=\"/house/index.html\">我的房源</a></div></body></html>");
            if (path == "/house/captcha.html")
                return Captcha(request, "postcaptcha");
            if (path == "/notice/readone.html")
                return Page("0");
            if (path == "/house/dynamicestate.html")
                return EstateList(request.Query["term"]);
            if (path == "/house/dynamicstreet.html")
                return Page("<option value=\"\"></option>" + string.Concat(StreetsOf(request.Form["regional"]).Select(Option)));
            if (path == "/house/create.html")
            {
                if (_timeOutNextForm)
                {
                    _timeOutNextForm = false;
                    request.Session.User = null;
                    return Redirect("/login.html");
                }
                bool hasEstate = request.Query["hasEstate"] == "1";
                return request.IsPost ? Save(request, hasEstate) : FormPage(request, hasEstate, null);
            }
            if (path == "/house/index.html")
                return ListPage();
            if (path == "/house/refresh.html")
                return Store.Refresh(request.Query["id"]) ? ListPage() : PageNotFound();
            if (path == "/house/delete.html")
                return Store.Remove(request.Query["id"]) ? Redirect("/house/index.html") : PageNotFound();
            return NotFound();
        }

        private Response LoginPage(string error)
        {
            string message = error == null ? string.Empty : "<div class=\"errorMessage\">" + error + "</div>";
            return Page("<html><head><title>用户登陆 - 0577房产网</title></head><body><h2>用户登陆</h2>"
                + "<form id=\"login-form\" action=\"/login.html\" method=\"post\">"
                + DivRow("用户名", Input("LoginForm[username]"))
                + DivRow("密码", Input("LoginForm[password]", "", "password") + message)
                + DivRow("验证码", Input("LoginForm[verifyCode]") + "<img src=\"/default/captcha.html\" alt=\"\" />")
                + "<div class=\"row buttons\"><input type=\"submit\" name=\"yt0\" value=\"登陆\" /></div></form></body></html>");
        }

        private Response Login(Request request)
        {
            if (!IsCaptcha(request, request.Form["LoginForm[verifyCode]"]))
                return LoginPage("验证码不正确。");
            if (!IsAccount(request.Form["LoginForm[username]"], request.Form["LoginForm[password]"]))
                return LoginPage("用户名或密码错误。");
            request.Session.User = request.Form["LoginForm[username]"];
            return Redirect("/");
        }

        /// <summary>The estates whose name holds the term, as the autocomplete reads them.</summary>
        private Response EstateList(string term)
        {
            IEnumerable<string> found = Estates.Where(e => !string.IsNullOrEmpty(term) && e[1].Contains(term))
                .Select(e => "{\"id\":\"" + e[0] + "\",\"label\":\"" + e[1] + "\",\"value\":\"" + e[1] + "\",\"regional_id\":\"" + e[2] + "\",\"street_id\":\"" + e[3] + "\"}");
            return new Response { ContentType = "application/json; charset=utf-8", Body = Encoding.GetBytes("[" + string.Join(",", found) + "]") };
        }

        private static string[] StreetsOf(string region)
        {
            string[] streets;
            return region != null && Streets.TryGetValue(region, out streets) ? streets : new string[0];
        }

        /// <summary>An upload of the page's Flash uploader, which sends the session id as a field.</summary>
        private Response Upload(Request request)
        {
            Session session;
            string uuid = request.Form["parent_uuid"];
            PostedFile file = request.Files.FirstOrDefault(f => f.Name == "Filedata" && f.Data.Length > 0);
            if (!Sessions.TryGetValue(request.Form["PHPSESSID"] ?? string.Empty, out session) || session.User == null)
                return Page("{\"error\":\"Login Required\"}");
            if (file == null || string.IsNullOrEmpty(uuid))
                return Page("{\"error\":\"请选择要上传的图片\"}");
            if (!_images.ContainsKey(uuid))
                _images[uuid] = new List<PostedFile>();
            _images[uuid].Add(new PostedFile { Name = request.Form["image_type"], FileName = file.FileName, Data = file.Data });
            return Page("{\"error\":\"\",\"src\":\"/upload/house/" + uuid + "_" + _images[uuid].Count + ".jpg\"}");
        }

        private Response FormPage(Request request, bool hasEstate, List<string> errors)
        {
            string sessionId = Sessions.First(s => s.Value == request.Session).Key;
            string[] rooms = Enumerable.Range(1, 9).Select(n => n.ToString()).ToArray();
            string[] halls = Enumerable.Range(0, 6).Select(n => n.ToString()).ToArray();
            StringBuilder html = new StringBuilder("<html><head><title>发布房源</title></head><body>");
            html.Append("<form id=\"search-form\" action=\"/house/index.html\" method=\"get\">" + Input("keyword") + "<input type=\"submit\" value=\"搜索\" /></form>");
            html.Append("<form id=\"house-form\" action=\"/house/create.html?hasEstate=" + (hasEstate ? "1" : "0") + "\" method=\"post\" enctype=\"multipart/form-data\">");
            if (errors != null)
                html.Append("<div class=\"errorSummary\"><p>请更正下列输入错误:</p><ul>" + string.Concat(errors.Select(e => "<li>" + e + "</li>")) + "</ul></div>"
                    + string.Concat(errors.Select(e => "<div class=\"errorMessage\">" + e + "</div>")));
            html.Append(DivRow("物业类型", Radios("House[property_type]", "1=二手房", "2=别墅", "3=商铺", "4=写字楼", "5=厂房仓库")));
            html.Append(DivRow("交易类型 <span class=\"required\">*</span>", Radios("House[trade_type]", "1=出售", "2=出租", "3=求购", "4=求租")));
            html.Append(DivRow("小区名称", Input("House[houseName]") + (hasEstate ? Input("House[estate_id]", "", "hidden") : string.Empty)));
            html.Append(DivRow("所属区域 <span class=\"required\">*</span>", Select("House[regional_id]", Regions) + Select("House[street_id]", "=")));
            html.Append(DivRow("详细地址 <span class=\"required\">*</span>", Input("House[address]")));
            html.Append(DivRow("土地性质", Select("House[land_type]", "=请选择", "1=国有出让", "2=集体土地", "3=划拨土地")));
            html.Append(DivRow("自定义编号", Input("House[user_code]")));
            html.Append(DivRow("建筑面积 <span class=\"required\">*</span>", Input("House[area]") + " 平方米"));
            html.Append(DivRow("单价", Input("House[unit_price]") + " 元/平方米"));
            html.Append(DivRow("总价", Input("House[price]") + " 万元"));
            html.Append(DivRow("租价", Input("House[rent_price]") + " 元/月"));
            html.Append(DivRow("租赁方式", Radios("House[rent_type]", "1=整租", "2=合租") + " 租客要求 " + Radios("House[rent_limit]", "1=不限", "2=限男生", "3=限女生")));
            html.Append(DivRow("朝向", Input("House[orientation]")));
            html.Append(DivRow("房型", Select("House[room]", rooms) + "室" + Select("House[hall]", halls) + "厅" + Select("House[toilet]", halls) + "卫"));
            html.Append(DivRow("装修情况", Radios("House[decoration]", "1=无装修", "2=一般", "3=中档", "4=高档", "5=豪华")));
            html.Append(DivRow("家具清单", Input("House[furniture]")));
            html.Append(DivRow("楼层", Radios("House[floor_zone]", "1=低区", "2=中区", "3=高区") + " 第 " + Input("House[floor]") + " 层 共 " + Input("House[total_floor]") + " 层"));
            html.Append(DivRow("描述标题", Input("HouseDetail[title]")));
            html.Append(DivRow("房源描述", "<textarea name=\"HouseDetail[content]\" rows=\"10\" cols=\"80\"></textarea>"));
            html.Append(DivRow("房源户型图", "<span id=\"spanButtonPlaceHolder\"></span> 室内图、户型图、小区图，最多15张"));
            html.Append(DivRow("验证码", Input("House[verifyCode]") + "<img src=\"/house/captcha.html\" alt=\"\" />"));
            html.Append("<input type=\"hidden\" id=\"House_uuid\" name=\"House[uuid]\" value=\"" + Guid.NewGuid().ToString("N") + "\" />");
            html.Append("<div class=\"row buttons\"><input type=\"submit\" name=\"yt0\" value=\"发布\" /></div></form>");
            html.Append("<script type=\"text/javascript\">var swfu = new SWFUpload({upload_url:'/house/imageUpload.html',file_post_name:'Filedata',post_params:{'PHPSESSID':'" + sessionId + "'}});</script>");
            return Page(html.Append("</body></html>").ToString());
        }

        private Response Save(Request request, bool hasEstate)
        {
            // PHP keeps the last value of a name that is posted more than once.
            NameValueCollection fields = new NameValueCollection();
            foreach (string name in request.Form.AllKeys.Where(k => k != null))
                fields[name] = request.Form.GetValues(name).Last();
            string trade = fields["House[trade_type]"];
            bool sell = trade == "1" || trade == "3";
            List<string> required = new List<string> { "House[trade_type]=交易类型", "House[property_type]=物业类型", "House[houseName]=小区名称", "House[regional_id]=所属区域",
                "House[street_id]=所属街道", "House[address]=详细地址", "House[area]=建筑面积", "HouseDetail[title]=描述标题", "HouseDetail[content]=房源描述" };
            required.AddRange(sell ? new[] { "House[price]=总价" } : new[] { "House[rent_price]=租价", "House[rent_type]=租赁方式" });
            List<string> errors = required.Select(r => r.Split('=')).Where(r => string.IsNullOrEmpty(fields[r[0]])).Select(r => r[1] + "不能为空白。").ToList();
            // The site's captcha takes a code once: a code that passed is spent.
            if (!IsCaptcha(request, fields["House[verifyCode]"], "postcaptcha"))
                errors.Add("验证码不正确。");
            else
                request.Session.Remove("postcaptcha");
            if (errors.Count > 0)
                return FormPage(request, hasEstate, errors);
            string uuid = fields["House[uuid]"] ?? string.Empty;
            List<PostedFile> images;
            if (_images.TryGetValue(uuid, out images))
                _images.Remove(uuid);
            Store.Add(sell, fields, images);
            return Redirect("/house/index.html");
        }

        /// <summary>The user's houses, newest first.</summary>
        private Response ListPage()
        {
            StringBuilder html = new StringBuilder("<html><head><title>我的房源</title></head><body><table id=\"my_house_list\">");
            foreach (Listing listing in Store.All.AsEnumerable().Reverse())
                html.Append("<tr><td><a href=\"/house/view_" + listing.Id + ".html\" target=\"_blank\">" + listing.Fields["HouseDetail[title]"] + "</a></td><td>" + (listing.Sell ? "出售" : "出租")
                    + "</td><td>" + listing.Refreshed.ToString("yyyy-MM-dd HH:mm") + "</td><td><a href=\"/house/refresh.html?id=" + listing.Id + "&amp;ajax=my_house_list\">刷新</a> "
                    + "<a href=\"/house/delete.html?id=" + listing.Id + "\">删除</a></td></tr>");
            return Page(html.Append("</table></body></html>").ToString());
        }

        private Response PageNotFound()
        {
            Response response = Page("<html><body><h2>Error 404</h2><div class=\"error\">请求的页面不存在。</div></body></html>");
            response.Status = 404;
            return response;
        }

        private static string DivRow(string label, string controls)
        {
            return "<div class=\"row\"><label>" + label + "</label>" + controls + "</div>";
        }

        private static string Option(string option)
        {
            string[] pair = option.Split('=');
            return "<option value=\"" + pair[0] + "\">" + pair[1] + "</option>";
        }

        /// <summary>A radio list as Yii writes it: a hidden empty value of the name, then the radios with their labels.</summary>
        private static string Radios(string name, params string[] options)
        {
            string id = name.Replace("[", "_").Replace("]", string.Empty);
            StringBuilder html = new StringBuilder("<input type=\"hidden\" id=\"yt" + id + "\" name=\"" + name + "\" value=\"\" /><span id=\"" + id + "\">");
            for (int i = 0; i < options.Length; i++)
            {
                string[] pair = options[i].Split('=');
                html.Append("<input type=\"radio\" id=\"" + id + "_" + i + "\" name=\"" + name + "\" value=\"" + pair[0] + "\" /> <label for=\"" + id + "_" + i + "\">" + pair[1] + "</label> ");
            }
            return html.Append("</span>").ToString();
        }
    }
}
