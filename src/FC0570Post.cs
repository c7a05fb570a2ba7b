/*
 * Automates house listings on one property site through its HTML forms: it logs in, posts sale or
 * rent listings with up to six photos, and deletes or refreshes a posted listing by id. LoginProc
 * fills the second form of the login page and either submits it at once or asks the user for a
 * captcha. The user's answer returns through InputImageCodeCallback, which goes to SubmitLogin or
 * SubmitPost depending on login state. PostHouseData fills the sale or rent form row by row,
 * uploads images through the form's iframes, then calls SubmitPost, which reads back the new
 * item's id from the listing page. curPage and CurUrl are shared, and SubmitPost relies on
 * PostHouseData having set both.
 */
using Openlab.Utils.Html;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace HouseClient
{
    /// <summary>
    /// Site-specific poster; the base class drives the order of login, post, delete and refresh
    /// calls and receives results through LoginCallback, ItemPostStop and PostNext.
    /// </summary>
    public class FC0570Post : HousePostBase
    {
        private string yzmName = string.Empty;
        private string loginUrl = "http://www.0570fc.com/userslogin.asp";
        /// <summary>
        /// Prefix of the error log tag, put before the method label.
        /// </summary>
        private string Tag = "FC0570Post.";
        /// <summary>
        /// The form currently being filled or submitted; the login form, the sale or rent form and
        /// the listing page's form each replace it in turn, so a later step overwrites an earlier
        /// one's page.
        /// </summary>
        private HousePostWebPage curPage = null;
        /// <summary>
        /// Sale form page; CheckLogin also probes it, and PostHouseData picks it when the data type
        /// is Sell.
        /// </summary>
        private string sellUrl = "http://www.0570fc.com/myoffice/housescssaveinfo.asp";
        /// <summary>
        /// Rent form page, used by PostHouseData for every data type other than Sell.
        /// </summary>
        private string rentUrl = "http://www.0570fc.com/myoffice/housesczsaveinfo.asp";
        /// <summary>
        /// Passes the gb2312 encoding to the base class for this site's pages.
        /// </summary>
        public FC0570Post()
            : base(System.Text.Encoding.GetEncoding("gb2312"))
        {
        }
        /// <summary>
        /// Loads the login page and fills its second form with the current site user's name and
        /// password; if the form has a captcha field, the user is asked for the code and the login
        /// waits for InputImageCodeCallback, otherwise it is submitted straight away.
        /// </summary>
        protected override void LoginProc()
        {
            string body = PostHelper.DownloadString(loginUrl, loginUrl);
            if (!string.IsNullOrEmpty(body))
            {
                string formStr = HousePostWebPage.GetFormHtmlByIndex(body, 1);//取得第2个form的html代码
                curPage = HousePostWebPage.Create(formStr);
                curPage.SetValue("username", CurrentSiteUser.UserName);
                curPage.SetValue("userpassword", CurrentSiteUser.Password);
                // The captcha field's presence on the page decides the path, so a login form
                // without it never prompts the user.
                if (curPage.GetFieldByName("usersloginyzm") != null)
                {
                    UserInputImageCode(
                        new InputImageCodeArgs(this, ReGetImageCode(),
                        "请输入登录验证码"));
                }
                else
                {
                    SubmitLogin(String.Empty);
                }
            }
            else
            {
                // An empty login page is reported as a network or service problem rather than a
                // login failure.
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }
        public override Image ReGetImageCode()
        {
            // The random t parameter makes each captcha request a distinct URL, so a fresh image
            // is fetched instead of a repeated one; the login page is sent as referer.
            string code_url = "http://www.0570fc.com/inc/userslogin_validatenum.asp?t=" + _ran.Next();
            return PostHelper.GetImage(code_url, loginUrl);
        }
        public override void ReGetImageCode(Action<Image> callback)
        {
            callback(ReGetImageCode());
        }
        /// <summary>
        /// Treats the session as logged in by loading the sale form and checking for one of its
        /// labels; the check itself is done in the base class.
        /// </summary>
        public override bool CheckLogin()
        {
            return base.CheckLogin(sellUrl, "信息分类：");
        }
        /// <summary>
        /// Stores the dialog callback so whichever submit runs next can answer it, then sends the
        /// code to the login or to the pending post according to _isLogin.
        /// </summary>
        public override void InputImageCodeCallback(String imageCode, Action<bool, string> callback)
        {
            InputImageCodeCallbackHandler = callback;
            if (!_isLogin)
            {
                SubmitLogin(imageCode);
            }
            else
            {
                SubmitPost(imageCode);
            }
        }
        /// <summary>
        /// Posts the filled login form to its action URL, resolved against the login page; the code
        /// is written only when one was given, so the no-captcha path leaves that field untouched.
        /// </summary>
        private void SubmitLogin(string imgCode)
        {
            if (!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue("usersloginyzm", imgCode);
            }
            string posturl = curPage.Form.GetAttributeString("action", string.Empty);
            posturl = GetContextUrl(loginUrl, posturl);
            string postBody = string.Empty;
            PostHelper.PostForm(posturl, loginUrl, curPage, null, ref postBody);
            // Success is recognised only by a marker text in the response; the dialog callback is
            // answered once and cleared so it is never called twice.
            if (postBody.Contains("正在登陆会员中心"))
            {
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                // Loads the member index page after the login succeeds; that response is not
                // inspected.
                postBody = PostHelper.DownloadString(GetContextUrl(loginUrl, "/myoffice/index.asp"));
                LoginCallback(true, String.Empty);
            }
            else
            {
                string msg = GetErrorMsg(postBody, "LoginProc:");
                // A failure message mentioning the captcha keeps the login open: an open dialog
                // gets false with the message so the user can retry, and without a dialog a new
                // captcha prompt is raised.
                if (msg.Contains("验证码"))
                {
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(false, msg);
                        InputImageCodeCallbackHandler = null;
                    }
                    else
                    {
                        UserInputImageCode(
                        new InputImageCodeArgs(this, ReGetImageCode(),
                        "请输入登录验证码"));
                    }
                }
                else
                {
                    // Any other failure closes the dialog with true and an empty message and
                    // reports the real error through LoginCallback.
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }
                    LoginCallback(false, msg);
                }
            }
        }
        /// <summary>
        /// Takes the first alert text from the response, trying single quotes and then double
        /// quotes, logs the whole body under the tag, and falls back to StringResource.FormError
        /// when no alert is found.
        /// </summary>
        private string GetErrorMsg(string body, string tag)
        {
            string msg = null;

            if (string.IsNullOrEmpty(msg))
                CrawlHelper.TrySubString(body, "alert('", "'", ref msg);
            if (string.IsNullOrEmpty(msg))
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref msg);
            LogManager.Error(Tag + tag + body);
            if (string.IsNullOrEmpty(msg))
                msg = StringResource.FormError;
            return msg;
        }

        /// <summary>
        /// Chooses the sale or rent form from the data type, fills it from CurrentHouseData,
        /// uploads images, then submits through SubmitPost; if the page lacks the title label it is
        /// treated as an error page and the item is skipped through PostNext.
        /// </summary>
        protected override void PostHouseData()
        {
            if (CurrentHouseData.DataType == HouseDataType.Sell)
                CurUrl = sellUrl;
            else
                CurUrl = rentUrl;
            string body = PostHelper.DownloadString(CurUrl, CurUrl);
            if (body.Contains("房源标题："))
            {
                // The second form on the page holds the listing fields, like the login page.
                string formStr = HousePostWebPage.GetFormHtmlByIndex(body, 1);//取得第2个form的html代码
                curPage = HousePostWebPage.Create(formStr);
                HtmlElement formEle = curPage.Form;
                // Fields are found by the label text in each table row rather than by field name;
                // a row can hold several labels, so some branches fill a second input or select in
                // the same row.
                foreach (var tr in curPage.Form.GetElementsByTagName("tr"))
                {
                    var rowText = "";
                    rowText = tr.Text;
                    // Strips ASCII spaces, non-breaking spaces and ideographic spaces so labels
                    // match however the page spaces them, e.g. a title label with a space inside
                    // still matches.
                    rowText = rowText.Replace(" ", "").Replace("\u00A0", "").Replace("\u3000", "");
                    if (rowText.Contains("房源标题："))
                    {
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputs[0], CrawlHelper.SubString(CurrentHouseData.Title, 50));
                    }
                    else if (rowText.Contains("房源编号："))
                    {
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputs[0], CurrentHouseData.UserDefineCode);
                    }
                    // This is a plain if, not else if, so a row already matched for title or code
                    // is still checked here and in the chain below.
                    if (rowText.Contains("房源楼型："))
                    {
                        List<HtmlElement> selects = tr.GetElementsByTagName("select");
                        string buildingType = "";
                        // Floor count picks the building type: under 4 is low-rise, under 8
                        // multi-storey, under 12 small high-rise, under 21 high-rise, else super
                        // high-rise; e.g. 6 floors gives multi-storey and 15 gives high-rise.
                        if (CurrentHouseData.HouseFloor.FloorNum < 4)
                            buildingType = "低层";
                        else if (CurrentHouseData.HouseFloor.FloorNum < 8)
                            buildingType = "多层";
                        else if (CurrentHouseData.HouseFloor.FloorNum < 12)
                            buildingType = "小高层";
                        else if (CurrentHouseData.HouseFloor.FloorNum < 21)
                            buildingType = "高层";
                        else
                            buildingType = "超高层";
                        curPage.SetSelectByText(selects[0], buildingType, 0);

                        // Usage sits in a second select of the same row, so it is set only when
                        // that label is present and the row has more than one select.
                        if (rowText.Contains("房源用途：") && selects.Count > 1)
                        {
                            curPage.SetSelectByText(selects[1], CurrentHouseData.SubTypeName, 0);
                        }
                    }
                    else if (rowText.Contains("房源类型："))
                    {
                        List<HtmlElement> selects = tr.GetElementsByTagName("select");
                        
                        string buildingType = CurrentHouseData.SubTypeName;
                        HouseType type = CurrentHouseData.HouseType;
                        // For ordinary residences the sub type is replaced by a room layout: 3
                        // rooms and 2 halls gives the text 3室2厅, while exactly 1 room and 0 halls
                        // gives the bungalow option.
                        if (buildingType == "普通住宅")
                        {
                            if (type.RoomCount == 1 && type.OfficeCount == 0)
                                buildingType = "平房";
                            else
                                buildingType = string.Format("{0}室{1}厅", type.RoomCount, type.OfficeCount);
                        }
                        curPage.SetSelectByText(selects[0], buildingType, 0);

                        if (rowText.Contains("房源装修：") && selects.Count > 1)
                        {
                            // Maps the short fitment code to the option text: the bare, simple and
                            // medium codes get their own options, and any other value, including
                            // an empty one, becomes the high-end option.
                            var fitment=CurrentHouseData.ShortGanjiFitmentType;
                            if (fitment== "毛")
                                fitment = "无装修";
                            else if (fitment == "简")
                                fitment = "简易装修";
                            else if (fitment == "中")
                                fitment = "中档装修";
                            else
                                fitment = "高档装修";
                            curPage.SetSelectByText(selects[1], fitment, 0);
                        }
                    }
                    else if (rowText.Contains("建成年代："))
                    {
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        // Building age is picked as a radio button by value, starting from the
                        // row's first input.
                        curPage.SelectedRadioByValue(inputs[0], CurrentHouseData.HouseAge.ToString(), 0);
                    }
                    else if (rowText.Contains("房源楼层："))
                    {
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        // First input takes the floor the unit is on and second the building's
                        // total floors.
                        curPage.SetFieldValue(inputs[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                        curPage.SetFieldValue(inputs[1], CurrentHouseData.HouseFloor.FloorNum.ToString());

                        if (rowText.Contains("房源朝向："))
                        {
                            List<HtmlElement> selects = tr.GetElementsByTagName("select");
                            // Orientation is written to the row's first select as a field value,
                            // not chosen by option text.
                            curPage.SetFieldValue(selects[0], CurrentHouseData.ShortHouseOri);
                        }
                    }
                    else if (rowText.Contains("房源价格：")||rowText.Contains("房源租金："))
                    {
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");                        
                        curPage.SetFieldValue(inputs[0], CurrentHouseData.Price.ToString());
                    }
                    else if (rowText.Contains("租赁方式："))
                    {
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        // Rent type goes to the first input; when the row has more than two
                        // inputs, the third takes the usable area.
                        curPage.SetFieldValue(inputs[0], CurrentHouseData.RentData.RentTypeString);
                        if (inputs.Count > 2)
                        {
                            curPage.SetFieldValue(inputs[2], CurrentHouseData.UseArea.ToString());
                        }
                    }
                    else if (rowText.Contains("房源面积："))
                    {
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputs[0], CurrentHouseData.UseArea.ToString());
                    }
                    else if (rowText.Contains("储藏间面积："))
                    {
                        // Storage and attic areas are always submitted as 0.
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputs[0], "0");
                    }
                    else if (rowText.Contains("阁楼面积："))
                    {
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputs[0], "0");
                    }
                    else if (rowText.Contains("房源所在区："))
                    {
                        List<HtmlElement> selects = tr.GetElementsByTagName("select");
                        // District select is chosen by the Wymc text.
                        curPage.SetSelectByText(selects[0], CurrentHouseData.Wymc, -1);
                        if (rowText.Contains("房源地址："))
                        {
                            List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                            // Address, estate name and property right each go through
                            // CrawlHelper.SubString with a limit of 30.
                            curPage.SetFieldValue(inputs[0], CrawlHelper.SubString(CurrentHouseData.Address, 30));
                        }
                    }
                    else if (rowText.Contains("小区名称："))
                    {
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputs[0], CrawlHelper.SubString(CurrentHouseData.AreaName, 30));
                    }
                    else if (rowText.Contains("产权性质："))
                    {
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputs[0], CrawlHelper.SubString(CurrentHouseData.Privilege, 30));
                    }
                    else if (rowText.Contains("配套设施："))
                    {
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputs[0], CurrentHouseData.RentData.HouseHaveString);
                    }
                    else if (rowText.Contains("交通介绍："))
                    {
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                    }
                    else if (rowText.Contains("房屋介绍："))
                    {
                        List<HtmlElement> inputs = tr.GetElementsByTagName("textarea");
                        curPage.SetFieldValue(inputs[0], CurrentHouseData.ContentText);
                    }
                    else if (rowText.Contains("联系人："))
                    {
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        // Contact name, phone and e-mail come from the poster's own properties and
                        // the current global user, not from the house data.
                        curPage.SetFieldValue(inputs[0], DisplayName);
                    }
                    else if (rowText.Contains("联系电话："))
                    {
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputs[0], MobileNo);
                    }
                    else if (rowText.Contains("联系邮箱："))
                    {
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputs[0], HouseGlobal.CurrentUser.Email);
                    }
                }
                string posturl = string.Empty;
                // Each photo slot is an iframe holding its own upload form; image i uses iframe i
                // and fills hidden field housespic i of the main form.
                var iframes = curPage.Form.GetElementsByTagName("IFRAME");
                if (iframes.Count > 0)
                {
                    var images = CurrentHouseData.AllImages;
                    // At most the first six images are uploaded; e.g. with 9 images only images 1
                    // to 6 are sent.
                    if (images.Count > 6)
                    {
                        images = images.GetRange(0, 6);
                    }
                    string referer = CurUrl;
                    int i = 1;
                    foreach (var image in images)
                    {
                        posturl = GetContextUrl(CurUrl, iframes[i - 1].GetAttributeString("src", ""));
                        // Loads the slot's upload page with the main form as referer and takes its
                        // second form, whose fields are sent along with the file.
                        string uploadPageBody = PostHelper.DownloadString(posturl, CurUrl);//取得加载图片的页面
                        string uploadFormHtml = HousePostWebPage.GetFormHtmlByIndex(uploadPageBody, 1);//取得第2个form的html代码
                        HousePostWebPage uploadPage = HousePostWebPage.Create(uploadFormHtml);
                        Dictionary<string, string> fields = new Dictionary<string, string>();
                        foreach (var item in uploadPage.Fields)
                        {
                            // If a field name appears twice, the later value wins.
                            fields[item.FieldName] = item.FieldValue;
                        }

                        string uploadBody = string.Empty;
                        string uploadUrl = "http://www.0570fc.com/inc/upfile_save2.asp";
                        // The file goes in field file1 with the upload page as referer; a failed
                        // upload leaves that photo field unset, and posting goes on.
                        uploadBody = UploadImage(image, fields, null, uploadUrl, posturl, "file1", "image/pjpeg");
                        if (!string.IsNullOrEmpty(uploadBody) && uploadBody.Contains("文件上传成功"))
                        {
                            string imgPath = string.Empty;
                            // The saved path is cut out of the script the response uses to set the
                            // parent page's housespic field, then written into the main form.
                            CrawlHelper.TrySubString(uploadBody, "parent.document.getElementById('housespic" + i + "').value=\"", "\"", ref imgPath);
                            curPage.SetValue("housespic" + i, imgPath);
                        }
                        i++;
                    }
                }
                // Listings are submitted without a captcha; the empty code is passed only because
                // SubmitPost shares its signature with the captcha path.
                SubmitPost(string.Empty);
            }
            else
            {
                string errorMessage = GetErrorMessage(body, "PostHouseData:");
                PostNext(errorMessage);
            }
        }
        /// <summary>
        /// Submits curPage to its action URL resolved against CurUrl, so PostHouseData must have
        /// run first; the dialog callback, if any, is answered with true once on every path before
        /// the result is reported.
        /// </summary>
        private void SubmitPost(string imgCode)
        {
            String posturl = GetContextUrl(CurUrl, curPage.Form.GetAttributeString("action", string.Empty));
            string postBody = null;
            PostHelper.PostForm(posturl, CurUrl, curPage, null, ref postBody);
            // An empty response closes the captcha dialog and fails the item as a network error.
            if (!string.IsNullOrEmpty(postBody))
            {
                // Either of two marker texts counts as success.
                if (postBody.Contains("发布成功") || postBody.Contains("邮件信息通知"))
                {
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }
                    string rId = null;
                    string listUrl = "http://www.0570fc.com/myoffice/houseslist.asp";
                    postBody = PostHelper.DownloadString(listUrl, posturl);
                    // The third form of the listing page holds the posted items; the row whose
                    // space-stripped text contains the item's own code gives the id from its first
                    // input's field value.
                    string frmStr = HousePostWebPage.GetFormHtmlByIndex(postBody, 2);//取得第3个form的html代码
                    curPage = HousePostWebPage.Create(frmStr);
                    foreach (var item in curPage.Form.GetElementsByTagName("tr"))
                    {
                        if (item.Text.Replace(" ", "").Replace("\u00A0", "").Replace("\u3000", "").Contains(CurrentHouseData.UserDefineCode))
                        {
                            var nodes = item.GetElementsByTagName("input");
                            if (nodes.Count > 0)
                            {
                                rId = curPage.GetFieldByHtmlElement(nodes[0]).FieldValue;
                            }
                            // Stops at the first matching row; if no row matches, or the row has
                            // no input, the id stays null and is still reported with success.
                            break;
                        }
                    }
                    ItemPostStop(HousePostStatus.Create(true, posturl, rId));
                }
                else
                {
                    string errMsg = GetErrorMessage(postBody, "SubmitPost:");
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }
                    PostNext(errMsg);
                }
            }
            else
            {
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }
        /// <summary>
        /// Logs the body under the tag, then tries a single-quoted alert, a double-quoted alert,
        /// the whole body when it is under 50 characters, and finally the text of every list item
        /// containing a full-width exclamation mark, before falling back to
        /// StringResource.FormError.
        /// </summary>
        private string GetErrorMessage(string body, string tag)
        {
            string msg = null;
            LogManager.Error(Tag + tag + ":" + body);
            CrawlHelper.TrySubString(body, "alert('", "'", ref msg);
            if (string.IsNullOrEmpty(msg))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref msg);
            }
            if (string.IsNullOrEmpty(msg))
            {
                if (body.Length < 50)
                    msg = body;
                else
                {
                    HtmlDocument doc = HtmlDocument.Create(body);
                    var lis = doc.GetElementsByTagName("li");
                    foreach (var li in lis)
                    {
                        if (li.Text.Contains("！"))
                        {
                            // Each match is appended with a leading separator, so two items A and
                            // B give the text " ，A ，B".
                            msg = msg + " ，" + li.Text.Trim();
                        }
                    }
                    if (string.IsNullOrEmpty(msg))
                        msg = StringResource.FormError;
                }
            }
            return msg;
        }
        /// <summary>
        /// Deletes the item whose id is CurDataRefId by posting an empty form to the delete URL;
        /// only the site's delete-success text counts as success, and any other response gives a
        /// fixed failure message.
        /// </summary>
        protected override void DeleteHouseData()
        {
            Random rand = new Random();
            string url = "http://www.0570fc.com/myoffice/housesdelete.asp?id=" + CurDataRefId + "&pages=1&housesselect=4&s_search=0";
            string postbody = string.Empty;
            HousePostWebPage page = new HousePostWebPage();
            PostHelper.PostForm(url, url, page, null, ref postbody);
            if (postbody.Contains("删除成功"))
            {
                ItemPostStop(HousePostStatus.Create(true, "删除成功", string.Empty));
            }
            else
            {
                PostNext("删除失败");
            }
        }
        /// <summary>
        /// Refreshes the item CurDataRefId the same way; any response containing the success word
        /// counts as success, otherwise the alert text is reported, or a fixed failure message when
        /// none is found.
        /// </summary>
        protected override void RefreshHouseData()
        {
            Random rand = new Random();
            string url = "http://www.0570fc.com/myoffice/housesup.asp?id=" + CurDataRefId + "&pages=1&housesselect=4&s_search=0";
            string postbody = string.Empty;
            curPage = new HousePostWebPage();
            PostHelper.PostForm(url, url, curPage, null, ref postbody);
            if (postbody.Contains("成功"))
            {
                ItemPostStop(HousePostStatus.Create(true, "刷新成功", string.Empty));
            }
            else
            {
                string errormsg = string.Empty;
                CrawlHelper.TrySubString(postbody, "alert('", "'", ref errormsg);
                if (errormsg == "")
                    errormsg = "刷新失败";
                PostNext(errormsg);
            }
        }
    }
}
