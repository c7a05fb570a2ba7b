// Stand-in for www.wzfc.net, the site of WzfcPost (an ASP.NET site, UTF-8): the login, the edit
// forms of sale, rent and wanted ads (saved by an asynchronous postback), the image upload popup,
// and the member lists, where a saved listing is published.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SiteStandIn
{
    public class WzfcSite : Site
    {
        public static readonly string[] Facilities = { "床", "空调", "热水器", "洗衣机", "冰箱", "电视", "宽带", "煤气", "暖气" };
        private static readonly string[] Lists = { "sell", "rent", "seeksell", "seekrent" };
        /// <summary>
        /// As in Wz577888Site, this fixed __VIEWSTATE is sent with every form and never read back,
        /// unlike ASP.NET, which restores the page's state from the posted value.
        /// </summary>
        private const string ViewState = "<input type=\"hidden\" name=\"__VIEWSTATE\" value=\"/wEPDwUKMTY3NzE5MjIzNmRk\" />";

        private readonly Dictionary<int, string> _kinds = new Dictionary<int, string>();
        private readonly HashSet<int> _published = new HashSet<int>();

        public WzfcSite()
        {
            NormalPosts = 10;
        }

        public override string[] Hosts
        {
            get { return new[] { "www.wzfc.net" }; }
        }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public override string SessionCookie
        {
            get { return "ASP.NET_SessionId"; }
        }

        /// <summary>How many listings the account may still publish the normal way, and with points.</summary>
        public int NormalPosts { get; set; }

        public int PointPosts { get; set; }

        /// <summary>The list a stored listing is in (sell, rent, seeksell, seekrent).</summary>
        public string KindOf(Listing listing)
        {
            string kind;
            return _kinds.TryGetValue(listing.Id, out kind) ? kind : null;
        }

        public bool IsPublished(Listing listing)
        {
            return _published.Contains(listing.Id);
        }

        public override Response Serve(Request request)
        {
            string page = request.Path.Substring(request.Path.LastIndexOf('/') + 1);
            if (request.Path == "/login.aspx")
                return request.IsPost ? Login(request) : LoginPage(string.Empty);
            if (request.Path == "/house/view.aspx")
            {
                Listing listing = Store.Find(request.Query["id"]);
                return listing == null || !IsPublished(listing) ? Page("<html><body>该房源不存在或未发布</body></html>") : Page("<html><body><h1>" + listing.Fields["ctl00$Main$Title"] + "</h1></body></html>");
            }
            if (!request.Path.StartsWith("/member/"))
                return NotFound();
            if (request.Session.User == null)
                return Redirect("/login.aspx?ReturnUrl=" + Uri.EscapeDataString(request.Url.PathAndQuery));
            if (page == "default.aspx")
                return Page("<html><body>会员中心：" + request.Session.User + "，欢迎您！</body></html>");
            string kind = request.Query["t"];
            if ((page == "sellupdate.aspx" && (kind == "sell" || kind == "rent")) || (page == "seekupdate.aspx" && (kind == "seeksell" || kind == "seekrent")))
                return request.IsPost ? Save(request, kind, page) : EditPage(kind, page);
            if (request.Path == "/member/imageupload/upload.aspx")
                return request.IsPost ? Upload(request) : UploadPage(kind);
            kind = page.Replace(".aspx", string.Empty);
            if (Lists.Contains(kind))
                return request.IsPost ? Publish(request, kind) : Page(ListPage(kind));
            return NotFound();
        }

        private Response LoginPage(string error)
        {
            return Page("<html><body><form name=\"search\" action=\"/search.aspx\" method=\"get\">" + Input("key") + "</form>"
                + "<form name=\"aspnetForm\" method=\"post\" action=\"login.aspx\" id=\"aspnetForm\">" + ViewState + "<table>"
                + Row("用户名：", Input("ctl00$Main$TextBox1")) + Row("密　码：", Input("ctl00$Main$TextBox2", "", "password"))
                + Row(error, Input("ctl00$Main$Button1", "登录", "submit")) + "</table></form></body></html>");
        }

        private Response Login(Request request)
        {
            if (!IsAccount(request.Form["ctl00$Main$TextBox1"], request.Form["ctl00$Main$TextBox2"]))
                return LoginPage("<span class='ErrorMsg'>用户名或密码错误！</span>");
            request.Session.User = request.Form["ctl00$Main$TextBox1"];
            return Redirect("/member/default.aspx");
        }

        private Response EditPage(string kind, string page)
        {
            bool seek = kind.StartsWith("seek"), sell = kind.EndsWith("sell");
            StringBuilder html = new StringBuilder("<html><body><form name=\"xq\" action=\"/xiaoqu/search.aspx\" method=\"get\">小区查询：" + Input("xq") + "</form>");
            html.Append("<form name=\"aspnetForm\" method=\"post\" action=\"" + page + "?t=" + kind + "\" id=\"aspnetForm\">" + ViewState + "<table>");
            html.Append(Row("房源名称：", Input("ctl00$Main$Title")));
            if (!seek)
                html.Append(Row("物业地址：", Input("ctl00$Main$Address")));
            html.Append(Row("所属区域：", Select("ctl00$Main$Area", "=请选择", "婺城区", "金东区", "开发区", "兰溪市", "义乌市", "东阳市", "永康市", "武义县", "浦江县")));
            html.Append(Row("建筑结构：", Select("ctl00$Main$Room", Counts("室")) + Select("ctl00$Main$Toilet", Counts("卫")) + Select("ctl00$Main$Hall", Counts("厅"))));
            html.Append(Row("房产类型：", Select("ctl00$Main$HouseType", "普通住宅", "公寓", "别墅", "商铺", "写字楼", "商住两用", "厂房", "仓库")));
            if (!seek)
            {
                html.Append(Row("所处楼层：", Input("ctl00$Main$Floor") + "层"));
                html.Append(Row("最大楼层：", Input("ctl00$Main$MaxFloor") + "层"));
                html.Append(Row("建筑年代：", Select("ctl00$Main$BuildYear", Enumerable.Range(1980, 40).Select(y => y + "=" + y + "年").ToArray())));
                html.Append(Row("朝　　向：", Select("ctl00$Main$Toward", "南", "北", "东", "西", "东南", "西南", "东北", "西北", "南北")));
            }
            html.Append(Row("装　　修：", Select("ctl00$Main$Decorate", "毛坯", "简单装修", "中等装修", "高档装修")));
            if (!seek)
                html.Append(Row("配套设施：", "<span id=\"ctl00_Main_Facility\">" + string.Concat(Facilities.Select((f, i) => "<input id=\"ctl00_Main_Facility_" + i + "\" type=\"checkbox\" name=\"ctl00$Main$Facility$" + i + "\" /><label for=\"ctl00_Main_Facility_" + i + "\">" + f + "</label> ")) + "</span>"));
            html.Append(Row("建筑面积：", Input("ctl00$Main$BuildArea") + "平方米"));
            if (!sell)
                html.Append(Row("租赁方式：", Select("ctl00$Main$RentMode", "整租", "合租", "单间")));
            html.Append(sell ? Row(seek ? "售价：" : "总　价：", Input("ctl00$Main$Price") + "万元") : Row("月租金：", Input("ctl00$Main$Price") + "元/月"));
            if (kind == "sell")
                html.Append(Row("单价(可选)：", Input("ctl00$Main$UnitPrice") + "元/平方米"));
            html.Append(Row(seek ? "介　　绍：" : "备　　注：", "<textarea name=\"ctl00$Main$Content\" rows=\"6\"></textarea>"));
            html.Append("</table>" + Input("ctl00$Main$HiddenField1", "", "hidden") + Input("ctl00$Main$HiddenField2", "", "hidden") + Input("ctl00$Main$HiddenField3", "", "hidden"));
            html.Append("<div>图片：" + Input("ctl00$Main$HouseImages1$Image1", "", "hidden") + Input("ctl00$Main$HouseImages1$ImageAdd", "", "hidden")
                + "<input type=\"image\" name=\"ctl00$Main$HouseImages1$ImageButton1\" src=\"/images/add.gif\" />"
                + "<a href=\"javascript:;\" onclick=\"window.open('/Member/ImageUpLoad/UpLoad.aspx?t=" + kind + "','upload','width=420,height=200')\">上传图片</a></div>");
            html.Append(Input("ctl00$Main$Button1", "保存", "submit") + Input("ctl00$Main$Button2", "保存并继续", "submit"));
            return Page(html.Append("</form></body></html>").ToString());
        }

        private static string[] Counts(string unit)
        {
            return Enumerable.Range(0, 7).Select(n => n + "=" + n + unit).ToArray();
        }

        /// <summary>An asynchronous postback of Button1 stores the listing unpublished and sends the browser to its edit page.</summary>
        private Response Save(Request request, string kind, string page)
        {
            float number;
            string error = null;
            if (request.Form["ctl00$ScriptManager1"] != "ctl00$Main$UpdatePanel1|ctl00$Main$Button1")
                error = "请点击保存按钮提交！";
            else if (string.IsNullOrEmpty(request.Form["ctl00$Main$Title"]))
                error = "请填写房源名称！";
            else if (string.IsNullOrEmpty(request.Form["ctl00$Main$Area"]))
                error = "请选择所属区域！";
            else if (!float.TryParse(request.Form["ctl00$Main$Price"], out number) || !float.TryParse(request.Form["ctl00$Main$BuildArea"], out number))
                error = "请正确填写价格和面积！";
            if (error != null)
                return Delta("scriptBlock", "ScriptContentNoTags", "alert('" + error + "');");
            List<PostedFile> images = (request.Form["ctl00$Main$HouseImages1$Image1"] ?? string.Empty).Split(',')
                .Where(Uploads.ContainsKey).Select(path => Uploads[path]).ToList();
            Listing listing = Store.Add(kind.EndsWith("sell"), request.Form, images);
            _kinds[listing.Id] = kind;
            return Delta("pageRedirect", string.Empty, page + "?id=" + listing.Id);
        }

        /// <summary>The answer to an asynchronous postback: one length|type|id|content| part.</summary>
        private Response Delta(string type, string id, string content)
        {
            // The answer holds just this one part in this stub, unlike an ASP.NET
            // partial-rendering answer, which also carries hiddenField parts such as __VIEWSTATE
            // and the page's lists of postback controls.
            return new Response { ContentType = "text/plain; charset=utf-8", Body = Encoding.GetBytes(content.Length + "|" + type + "|" + id + "|" + content + "|") };
        }

        private Response UploadPage(string kind)
        {
            return Page("<html><body><form method=\"post\" action=\"UpLoad.aspx?t=" + kind + "\" enctype=\"multipart/form-data\">" + ViewState
                + "<input type=\"file\" name=\"FileUpload1\" />" + Input("Button1", "上传", "submit") + Input("Button2", "完成", "submit") + "</form></body></html>");
        }

        private Response Upload(Request request)
        {
            PostedFile file = request.Files.FirstOrDefault(f => f.Name == "FileUpload1" && f.Data.Length > 0);
            if (file == null)
                return Alert("请选择要上传的图片！");
            string path = "/UpFiles/House/" + (Uploads.Count + 1) + ".jpg";
            Uploads[path] = file;
            return Page("<script>window.opener.document.getElementById('ctl00_Main_HouseImages1_ImageAdd').value='" + path + "';window.close();</script>");
        }

        /// <summary>
        /// The list of one kind, newest first: a repeater (header ctl00, items from ctl01) whose
        /// unpublished items carry a checkbox to publish them.
        /// </summary>
        private string ListPage(string kind)
        {
            List<Listing> listings = Store.All.Where(l => KindOf(l) == kind).Reverse().ToList();
            StringBuilder html = new StringBuilder("<html><body><form name=\"aspnetForm\" method=\"post\" action=\"" + kind + ".aspx\" id=\"aspnetForm\">" + ViewState);
            html.Append("<div id=\"ctl00_Main_UpdatePanel2\">" + Summary(kind) + "<table><tr><td>选择</td><td>房源名称</td><td>状态</td><td>删除</td></tr>");
            for (int i = 0; i < listings.Count; i++)
            {
                string item = "ctl00$Main$Repeater1$ctl" + (i + 1).ToString("00") + "$";
                bool published = IsPublished(listings[i]);
                html.Append("<tr><td>" + (published ? string.Empty : "<input type=\"checkbox\" name=\"" + item + "CheckBox1\" />") + Input(item + "HiddenField1", listings[i].Id.ToString(), "hidden") + "</td>"
                    + "<td><a href=\"javascript:;\" onclick=\"window.open('/house/view.aspx?id=" + listings[i].Id + "')\">" + listings[i].Fields["ctl00$Main$Title"] + "</a></td>"
                    + "<td>" + (published ? "已发布" : "未发布") + "</td><td><input type=\"image\" name=\"" + item + "ImageButton2\" src=\"/images/del.gif\" /></td></tr>");
            }
            html.Append("</table>" + Input("ctl00$Main$Button1", "普通发布(" + NormalPosts + "次)", "submit") + Input("ctl00$Main$Button2", "点数发布(" + PointPosts + "次)", "submit"));
            html.Append(Input("ctl00$Main$Button3", "全选", "submit") + Input("ctl00$Main$Button4", "删除所选", "submit") + "</div></form></body></html>");
            return html.ToString();
        }

        private string Summary(string kind)
        {
            return "<p>您共发布了" + Store.All.Count(l => KindOf(l) == kind && IsPublished(l)) + "条信息。</p>";
        }

        /// <summary>An asynchronous postback of Button1 (normal) or Button2 (points) publishes the checked items.</summary>
        private Response Publish(Request request, string kind)
        {
            string button = (request.Form["ctl00$ScriptManager1"] ?? string.Empty).Replace("ctl00$Main$UpdatePanel2|", string.Empty);
            if (button != "ctl00$Main$Button1" && button != "ctl00$Main$Button2")
                return Delta("scriptBlock", "ScriptContentNoTags", "alert('请选择发布方式！');");
            List<Listing> chosen = request.Form.AllKeys.Where(k => k != null && k.StartsWith("ctl00$Main$Repeater1$", StringComparison.OrdinalIgnoreCase) && k.EndsWith("$CheckBox1", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(request.Form[k]))
                .Select(k => Store.Find(request.Form[k.Substring(0, k.Length - "CheckBox1".Length) + "HiddenField1"])).Where(l => l != null && KindOf(l) == kind && !IsPublished(l)).ToList();
            if (chosen.Count == 0)
                return Delta("scriptBlock", "ScriptContentNoTags", "alert('请选择要发布的信息！');");
            if ((button == "ctl00$Main$Button1" ? NormalPosts : PointPosts) < chosen.Count)
                return Delta("scriptBlock", "ScriptContentNoTags", "alert('您的发布次数不足！');");
            foreach (Listing listing in chosen)
                _published.Add(listing.Id);
            if (button == "ctl00$Main$Button1")
                NormalPosts -= chosen.Count;
            else
                PointPosts -= chosen.Count;
            return Delta("updatePanel", "ctl00_Main_UpdatePanel2", Summary(kind));
        }
    }
}
