/*
 * Automates one listing site's member account: it logs in, posts sale or rent listings with their
 * images, and deletes or refreshes listings, all over form posts through PostHelper. LoginProc
 * builds the login fields and then either asks the user for an image code or calls SubmitLogin
 * directly. PostHouseData downloads the add-listing form, fills it row by row, uploads the images
 * and then either calls SubmitPost or asks for a code. InputImageCodeCallback routes a typed code
 * back to SubmitLogin or SubmitPost, depending on _isLogin. The curPage field carries the form
 * being built from one of these steps to the next.
 */
using Openlab.Utils.Html;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace HouseClient
{
    using Hashtable = System.Collections.Hashtable;
    using ArrayList = System.Collections.ArrayList;

    /// <summary>
    /// 衢州
    /// http://www.quzhouwang.com/Account/MemberLogin.aspx
    /// http://www.quzhouwang.com/account/MemberHouseRentAdd.aspx?MenuID=6&sID=42
    /// http://www.quzhouwang.com/account/MemberHouseSaleAdd.aspx?MenuID=6&sID=43
    /// </summary>
    public class QuZhouWangPost : HousePostBase
    {
        /// <summary>
        /// Holds the form fields being built for the next post. LoginProc, PostHouseData and
        /// RefreshHouseData replace it with a new page, so SubmitLogin and SubmitPost must run
        /// after the step that filled it.
        /// </summary>
        private HousePostWebPage curPage = null;

        /// <summary>
        /// Prefix for log lines written by GetErrorMessage, followed there by the caller's own tag.
        /// </summary>
        private string Tag = "QuZhouWangPost.";

        /// <summary>
        /// When this is null or empty, PostHouseData submits the listing without asking for an
        /// image code. No shown code assigns it.
        /// </summary>
        private string yzmName = null;

        private string loginUrl = "http://www.quzhouwang.com/Account/MemberLogin.aspx";

        private string sellUrl = "http://www.quzhouwang.com/account/MemberHouseSaleAdd.aspx?MenuID=6&sID=43";

        private string rentUrl = "http://www.quzhouwang.com/account/MemberHouseRentAdd.aspx?MenuID=6&sID=42";

        /// <summary>
        /// Every request and response for this site goes through UTF-8, passed to the base class
        /// here.
        /// </summary>
        public QuZhouWangPost()
            : base(Encoding.UTF8)
        {
        }

        /// <summary>
        /// Login is judged by opening the sale form and looking for the community-name label.
        /// SubmitPost's parent step, PostHouseData, uses the same label to decide whether the form
        /// came back.
        /// </summary>
        public override bool CheckLogin()
        {
            return this.CheckLogin(sellUrl, "小区名称：");
        }

        /// <summary>
        /// The callback is stored first so the submit step can report the outcome of the typed
        /// code. The submit step clears it after calling it once, so it answers a single attempt.
        /// </summary>
        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            InputImageCodeCallbackHandler = callback;

            if (!this._isLogin)
            {
                this.SubmitLogin(imageCode);
            }
            else
            {
                this.SubmitPost(imageCode);
            }
        }

        protected override void LoginProc()
        {
            // CurUrl is set first because the download below and SubmitLogin both send it as the
            // referrer.
            this.CurUrl = this.loginUrl;

            // Only the download's success is used: an empty result ends login with a network
            // message. The field values below are set on a fresh page rather than parsed from this
            // HTML.
            string html = this.PostHelper.DownloadString(loginUrl, CurUrl);
            if (!string.IsNullOrEmpty(html))
            {
                this.curPage = new HousePostWebPage();
                this.curPage.SetValue("action", "login");
                this.curPage.SetValue("chrname", this.CurrentSiteUser.UserName);
                this.curPage.SetValue("chrpwd", this.CurrentSiteUser.Password);
                this.curPage.SetValue("chrcode", "");
                this.curPage.SetValue("flag", "");
                // The tick count since 1970 as a string is cut by CrawlHelper.SubString with
                // length 13, and the result is sent as the "_" field.
                string timeStamp = CrawlHelper.SubString((DateTime.Now - new DateTime(1970, 1, 1)).Ticks.ToString(), 13);
                this.curPage.SetValue("_", timeStamp);
                // The captcha prompt appears only when the form page has a field named "code".
                // Otherwise login is submitted straight away with an empty code, and SubmitLogin
                // then leaves "chrcode" empty.
                if (this.curPage.GetFieldByName("code") != null)
                {
                    UserInputImageCode(new InputImageCodeArgs(this, this.ReGetImageCode(), "请输入登录验证码"));
                }
                else
                {
                    this.SubmitLogin(string.Empty);
                }
            }
            else
            {
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// An empty imgCode leaves "chrcode" as LoginProc set it. Every reply other than an empty
        /// one ends in exactly one of these: a login callback, an image-code prompt, or a failed
        /// callback to the pending code handler.
        /// </summary>
        private void SubmitLogin(string imgCode)
        {
            if (!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue("chrcode", imgCode);
            }

            string body = null;
            string postUrl = "http://www.quzhouwang.com/public/ajax.aspx";
            this.PostHelper.PostForm(postUrl, CurUrl, curPage, null, ref body);
            if (!string.IsNullOrEmpty(body))
            {
                // A body of exactly "1" counts as success. Any other text, even one containing
                // "1", goes to the error branch.
                if (body == "1")
                {
                    // The pending code dialog is told the code was accepted and is then cleared,
                    // so a later error cannot reuse it.
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }

                    // The login-over page is requested with the same referrer before success is
                    // reported. Its reply is read into body but not examined.
                    string loginOverUrl = GetContextUrl(postUrl, "/Account/MemberLoginOver.aspx?flag=");

                    body = PostHelper.DownloadString(loginOverUrl, CurUrl);
                    LoginCallback(true, string.Empty);
                }
                else
                {
                    string error = GetErrorMessage(body, "SubmitLogin:");
                    // An error mentioning the verification code keeps login open. If a typed code
                    // is pending it is reported as wrong and cleared, and the user retries through
                    // InputImageCodeCallback. If no code is pending, a new image is fetched and
                    // the user is prompted.
                    if (error.Contains("验证码"))
                    {
                        if (this.InputImageCodeCallbackHandler != null)
                        {
                            InputImageCodeCallbackHandler(false, error);
                            InputImageCodeCallbackHandler = null;
                        }
                        else
                        {
                            UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入登录验证码"));
                        }
                    }
                    else
                    {
                        // Any other error closes a pending code dialog as if accepted, so it is
                        // not left waiting, and then login fails with the parsed message.
                        if (InputImageCodeCallbackHandler != null)
                        {
                            InputImageCodeCallbackHandler(true, string.Empty);
                            InputImageCodeCallbackHandler = null;
                        }
                        LoginCallback(false, error);
                    }
                }
            }
            else
            {
                // An empty reply is handed to DoNext instead of reporting a login result.
                DoNext();
            }
        }

        protected override void PostHouseData()
        {
            // Each listing post starts with a three-second pause; UploadImages and SubmitPost add
            // two more.
            Thread.Sleep(3000);

            // The listing's type picks the sale or rent form. CurUrl keeps that choice for the
            // image URLs and for SubmitPost's target and referrer.
            CurUrl = this.CurrentHouseData.DataType == HouseDataType.Sell ? this.sellUrl : this.rentUrl;

            string body = this.PostHelper.DownloadString(CurUrl, CurUrl);

            if (!string.IsNullOrEmpty(body))
            {
                // The community-name label shows the form loaded. Without it the page is treated
                // as an error page and parsed for a message.
                if (body.Contains("小区名称："))
                {
                    // The third form on the page (index 2) is the one filled and posted.
                    string formHtml = HousePostWebPage.GetFormHtmlByIndex(body, 2);
                    this.curPage = HousePostWebPage.Create(formHtml);

                    List<HtmlElement> elements = null;

                    // Each table row is matched by its label: the first cell's text, or the whole
                    // row's text when it has no cells. Branches are tried in order and a row takes
                    // only the first label it contains.
                    foreach (var element in curPage.Form.GetElementsByTagName("tr"))
                    {
                        string text = null;
                        var tds = element.GetElementsByTagName("td");

                        if (tds.Count > 0)
                        {
                            text = tds[0].Text;
                        }
                        else
                        {
                            text = element.Text;
                        }

                        // Ordinary spaces, non-breaking spaces and full-width spaces are removed,
                        // so a label such as "标 题：" still matches "标题：".
                        text = text.Replace(" ", "").Replace("\u00A0", "").Replace("\u3000", "");
                        if (text.Contains("房源性质："))
                        {
                            // The first input in this row is set to "1" and marked checked, so a
                            // radio or checkbox is sent as selected.
                            elements = element.GetElementsByTagName("input");
                            this.curPage.SetFieldValue(elements[0], "1");
                            this.curPage.GetFieldByHtmlElement(elements[0]).Checked = true;
                        }

                        else if (text.Contains("房源编号："))
                        {
                            elements = element.GetElementsByTagName("input");
                            curPage.SetFieldValue(elements[0], CurrentHouseData.UserDefineCode);
                        }
                        else if (text.Contains("标题："))
                        {
                            elements = element.GetElementsByTagName("input");
                            curPage.SetFieldValue(elements[0], this.CurrentHouseData.Title);
                        }
                        else if (text.Contains("小区名称："))
                        {
                            elements = element.GetElementsByTagName("input");
                            curPage.SetFieldValue(elements[0], CurrentHouseData.AreaName);
                        }
                        else if (text.Contains("小区方位："))
                        {
                            // SetSelectByText picks an option whose text matches the value. The
                            // third argument differs per field (-1, 0 or 1) and is passed through
                            // unchanged.
                            elements = element.GetElementsByTagName("select");
                            curPage.SetSelectByText(elements[0], this.CurrentHouseData.Wymc, -1);
                        }
                        else if (text.Contains("地址："))
                        {
                            elements = element.GetElementsByTagName("input");
                            curPage.SetFieldValue(elements[0], CurrentHouseData.Address);
                        }
                        else if (text.Contains("整套户型："))
                        {
                            // This row needs at least five fields, in order: rooms, halls,
                            // toilets, the listing's floor and the total floor count. When the row
                            // has no inputs, its selects are used in the same order.
                            elements = element.GetElementsByTagName("input");
                            var houseType = CurrentHouseData.HouseType;

                            if (elements.Count == 0)
                            {
                                elements = element.GetElementsByTagName("select");
                            }
                            curPage.SetFieldValue(elements[0], houseType.RoomCount.ToString());
                            curPage.SetFieldValue(elements[1], houseType.OfficeCount.ToString());
                            curPage.SetFieldValue(elements[2], houseType.ToiletCount.ToString());

                            curPage.SetFieldValue(elements[3], CurrentHouseData.HouseFloor.ProFloor.ToString());
                            curPage.SetFieldValue(elements[4], CurrentHouseData.HouseFloor.FloorNum.ToString());
                        }
                        else if (text.Contains("面积："))
                        {
                            // The first input takes the built area and the second the building
                            // age.
                            elements = element.GetElementsByTagName("input");
                            curPage.SetFieldValue(elements[0], CurrentHouseData.BuildArea.ToString());
                            curPage.SetFieldValue(elements[1], CurrentHouseData.HouseAge.ToString());
                        }
                        else if (text.Contains("付款要求："))
                        {
                            elements = element.GetElementsByTagName("select");
                            // Both values come from RentData, and this runs for sale listings too
                            // whenever the form has this row.
                            curPage.SetSelectByText(elements[0], this.CurrentHouseData.RentData.Payment.ToString(), 1);
                            curPage.SetSelectByText(elements[1], this.CurrentHouseData.RentData.RentTypeString, 0);
                        }
                        else if (text.Contains("房屋装修："))
                        {
                            elements = element.GetElementsByTagName("select");
                            var fitment = CurrentHouseData.ShortGanjiFitmentType;
                            curPage.SetSelectByText(elements[0], fitment, 1);
                            curPage.SetSelectByText(elements[1], CurrentHouseData.ShortHouseOri, -1);
                        }
                        else if (text.Contains("房屋类型："))
                        {
                            elements = element.GetElementsByTagName("select");
                            var houseType = CurrentHouseData.SubTypeName;
                            curPage.SetSelectByText(elements[0], houseType, 1);
                        }
                        else if (text.Contains("房屋配置："))
                        {
                            elements = element.GetElementsByTagName("input");
                            // Checkboxes in this row whose parent text matches the rent data's
                            // amenities are ticked, starting from the row's first input.
                            curPage.SelectedCheckboxByParentText(elements[0], this.CurrentHouseData.RentData.HouseHave, true);
                        }
                        else if (text.Contains("联系电话："))
                        {
                            elements = element.GetElementsByTagName("input");
                            curPage.SetFieldValue(elements[0], this.MobileNo);
                        }
                        else if (text.Contains("售价：") || text.Contains("租金："))
                        {
                            elements = element.GetElementsByTagName("input");
                            curPage.SetFieldValue(elements[0], this.CurrentHouseData.Price.ToString());
                        }
                        else if (text.Contains("房源简单描述："))
                        {
                            elements = element.GetElementsByTagName("textarea");
                            curPage.SetFieldValue(elements[0], this.CurrentHouseData.Content);
                        }
                    }

                    // Images are uploaded after the fields are filled and before submitting,
                    // because UploadImages writes the uploaded URLs into curPage.
                    this.UploadImages();

                    if (string.IsNullOrEmpty(this.yzmName))
                    {
                        SubmitPost(string.Empty);
                    }
                    else
                    {
                        this.UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入发布验证码"));
                    }
                }
                else
                {
                    string error = GetErrorMessage(body, "PostHouseData:");
                    PostNext(error);
                }
            }
            else
            {
                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        public override Image ReGetImageCode()
        {
            // The captcha URL is resolved against the current form's address and gets a new random
            // query value on each call, so repeated fetches use different URLs.
            string imgurl = GetContextUrl(this.CurUrl, "/inc/getcode.php?s=" + this._ran.Next().ToString());
            return PostHelper.GetImage(imgurl, this.loginUrl, null);
        }

        /// <summary>
        /// Runs synchronously: the callback receives the image before this method returns.
        /// </summary>
        public override void ReGetImageCode(Action<Image> callback)
        {
            callback(ReGetImageCode());
        }

        /// <summary>
        /// The message is taken from the first source that yields text. These are: the element with
        /// id "errormsg", a single-quoted alert(...), a double-quoted alert(...), the whole body if
        /// it is under 50 characters, the first li with class "ab", the first div, and finally
        /// StringResource.FormError.
        /// </summary>
        private string GetErrorMessage(string body, string tag)
        {
            string error = null;

            HtmlDocument doc = HtmlDocument.Create(body);
            HtmlElement errorElem = doc.GetElementById("errormsg");
            if (errorElem != null)
            {
                error = errorElem.Text.Trim();
            }

            // The full response body is logged every time, whichever source the message comes
            // from.
            LogManager.Error(Tag + tag + ":" + body);

            if (string.IsNullOrEmpty(error))
            {
                CrawlHelper.TrySubString(body, "alert('", "'", ref error);
                if (string.IsNullOrEmpty(error))
                {
                    CrawlHelper.TrySubString(body, "alert(\"", "\"", ref error);
                }

                if (string.IsNullOrEmpty(error))
                {
                    // A short body is returned whole as the message. For example, a login reply of
                    // "2" yields "2", which SubmitLogin then checks for the code wording.
                    if (body.Length < 50)
                    {
                        error = body;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(error))
                        {
                            foreach (var elem in doc.GetElementsByTagName("li"))
                            {
                                if (elem.CssClass == "ab")
                                {
                                    error = elem.Text;
                                    break;
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(error))
                        {
                            var elements = doc.GetElementsByTagName("div");
                            // Only the first div is examined, since the loop always breaks after
                            // it. Its first paragraph is used if it has one; otherwise its whole
                            // text with "系统消息" removed.
                            foreach (var elem in elements)
                            {
                                var ps = elem.GetElementsByTagName("p");
                                if (ps.Count > 0)
                                {
                                    error = ps[0].Text.Trim();
                                }
                                else
                                {
                                    error = elem.Text.Trim().Replace("系统消息", "");
                                }

                                break;
                            }

                            // A blank first div, or a page with no div, falls back to the generic
                            // form error.
                            if (string.IsNullOrEmpty(error))
                            {
                                error = StringResource.FormError;
                            }
                        }
                    }
                }
            }

            return error;
        }

        /// <summary>
        /// An empty imgCode leaves "code" as the form had it. The target action is "addhousesale"
        /// or "addhouserent", matching the form PostHouseData chose.
        /// </summary>
        private void SubmitPost(string imgCode)
        {
            if (!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue("code", imgCode);
            }
            string saction = "";
            if(CurrentHouseData.DataType == HouseDataType.Sell)saction = "addhousesale";
            else saction = "addhouserent";
            string postUrl = GetContextUrl(CurUrl, "/Account/MemberHouseAddOver.aspx?saction="+saction);
            string body = null;

            Thread.Sleep(3000);
            PostHelper.PostForm(postUrl, CurUrl, curPage, null, ref body);
            if (!string.IsNullOrEmpty(body))
            {
                // Only a reply containing "发布成功" counts as a post. The new listing's link is then
                // looked up in the member's listing page.
                if (body.Contains("发布成功"))
                {
                    string houseId = string.Empty;

                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }

                    string houseListUrl = "http://www.quzhouwang.com/Account/MemberHouse.aspx?MenuID=6&sID=44";
                    body = PostHelper.DownloadString(houseListUrl, postUrl);
                    HtmlDocument htmlDoc = HtmlDocument.Create(body);
                    var aNodes = htmlDoc.GetElementsByTagName("a");

                    // Matches hrefs with a hyphen, 1 to 20 digits and ".html", such as
                    // "x-12345.html". The first such link on the list page is taken.
                    Regex houseUrlRegex = new Regex("-\\d{1,20}\\.html");

                    foreach (var link in aNodes)
                    {
                        string url = link.GetAttributeString("href", string.Empty);
                        if (houseUrlRegex.IsMatch(url))
                        {
                            // The matched href is resolved to an absolute URL. The house id is cut
                            // from it by HouseIdHelper.Substring with '-' and '.' as delimiters.
                            postUrl = GetContextUrl(houseListUrl, url);
                            houseId = HouseIdHelper.Substring(postUrl, '-', '.');
                            break;
                        }
                    }

                    // If no link matched, postUrl is still the submit address and houseId is
                    // empty, and the post is still reported as successful.
                    this.ItemPostStop(HousePostStatus.Create(true, postUrl, houseId));
                }
                else
                {
                    // A failed post closes the code dialog as accepted rather than asking again.
                    // The parsed error moves on to the next item.
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }
                    string error = GetErrorMessage(body, "PostHouseData:");
                    this.PostNext(error);
                }
            }
            else
            {
                // An empty reply is handed to DoNext with no status for this item.
                DoNext();
            }
        }

        /// <summary>
        /// 上传图片
        /// </summary>
        private void UploadImages()
        {
            Thread.Sleep(3000);
            // Every image is sent in its own request with the same upload settings plus its local
            // file name, under the file field "Filedata".
            var images = CurrentHouseData.AllImages;
            string houseImages = string.Empty;

            foreach (var image in images)
            {
                var imgArgs = new Dictionary<string, string>();
                imgArgs.Add("maxSize", "512000");
                imgArgs.Add("createThumb", "true");
                imgArgs.Add("thumbWidth", "320");
                imgArgs.Add("from", CurrentHouseData.DataType == HouseDataType.Sell ? "HouseSales" : "HouseSales");
                imgArgs.Add("createMiddle", "false");
                imgArgs.Add("uploadDir", "Upload/images/");
                imgArgs.Add("debug", "false");
                imgArgs.Add("resizeWidth", "600");
                imgArgs.Add("watermarkMiddle", "true");
                imgArgs.Add("type", "gif%2Cjpg%2Cjpeg%2Cpng%2Cbmp");
                imgArgs.Add("resizeCutEnable", "false");
                imgArgs.Add("resizeHeight", "450");
                imgArgs.Add("maxNum", "20");
                imgArgs.Add("middleHeight", "208");
                imgArgs.Add("thumbHeight", "240");
                imgArgs.Add("middleWidth", "334");
                imgArgs.Add("watermark", "true");
                imgArgs.Add("name", Path.GetFileName(image.LocalImage));
                imgArgs.Add("Filename", Path.GetFileName(image.LocalImage));
                imgArgs.Add("Upload", "Submit Query");

                var body = this.UploadImage(image, imgArgs, null, GetContextUrl(CurUrl, "/SWFupload/upload.ashx"),
                                CurUrl, "Filedata", "application/octet-stream");

                  
                // A reply counts only when it parses to a JSON object whose "error" is "0". The
                // "url" of the first "info" entry is then kept. Other replies are skipped without
                // notice.
                if (!string.IsNullOrEmpty(body))
                {
                    var result = JSON.JsonDecode(body) as Hashtable;
                    var errorCode = result == null ? null : result["error"].ToString();
                    if (errorCode == "0")
                    {
                        var info = result["info"] as ArrayList;
                        var image0 = info[0] as Hashtable;

                        var url = image0["url"].ToString();
                        // URLs are joined with commas in upload order. For example, successful
                        // uploads returning "a.jpg" and "b.jpg" give "a.jpg,b.jpg".
                        if (houseImages == "") houseImages = url;
                        else houseImages += "," + url;
                    }

                }
            }

            // Set even when nothing uploaded, in which case the field is sent as an empty string.
            curPage.SetValue("AntAllImages", houseImages);
        }

        protected override void DeleteHouseData()
        {
            string timestamp = CrawlHelper.SubString((DateTime.Now - new DateTime(1970, 1, 1)).Ticks.ToString(), 13);
            // CurDataRefId identifies the listing, and the same timestamp form as at login is
            // added as "_".
            string delUrl = "http://www.quzhouwang.com/public/ajax.aspx?action=deletehouse&InfoID=" + CurDataRefId + "&_=" + timestamp;

            string body = string.Empty;
            HousePostWebPage deleteHousePage = new HousePostWebPage();
            // An empty page is posted, so all parameters travel in the query string. The URL is
            // also sent as its own referrer.
            this.PostHelper.PostForm(delUrl, delUrl, deleteHousePage, null, ref body);

            // Only an exact "0" counts as deleted; every other reply, including an empty one,
            // reports the deletion as failed.
            if (body == "0")//	0表示成功，1表示失败 
            {
                this.ItemPostStop(HousePostStatus.Create(true, "删除成功", string.Empty));
            }
            else
            {
                this.PostNext("删除失败");
            }
        }

        protected override void RefreshHouseData()
        {
            string timestamp = CrawlHelper.SubString((DateTime.Now - new DateTime(1970, 1, 1)).Ticks.ToString(), 13);

            // Same query-string scheme as DeleteHouseData, with the refresh action instead.
            string refreshUrl = "http://www.quzhouwang.com/public/ajax.aspx?action=flushhouseall&InfoID=" + this.CurDataRefId + "&_=" + timestamp;

            string body = string.Empty;
            this.curPage = new HousePostWebPage();
            this.PostHelper.PostForm(refreshUrl, refreshUrl, this.curPage, null, ref body);

            // Success is any reply containing "Success".
            if (body.Contains("Success"))
            {
                this.ItemPostStop(HousePostStatus.Create(true, "刷新成功", string.Empty));
            }
            else
            {
                string msg = string.Empty;
                // On failure the text after "msg':'" and up to the next single quote is used as
                // the message. When none is found, a generic refresh-failed message is used.
                CrawlHelper.TrySubString(body, "msg':'", "'", ref msg);

                if (msg == "")
                    msg = "刷新失败";
                this.PostNext(msg);
            }
        }
    }
}
