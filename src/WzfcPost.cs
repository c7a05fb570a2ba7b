/*
 * Automates a member's listing on a property site that uses ASP.NET forms: it logs in, fills the
 * sell, rent or wanted edit form from CurrentHouseData, uploads photos, saves the form, then
 * publishes the saved entry from the member list page. LoginProc and PostHouseData build a form in
 * the shared curPage, and SubmitLogin and SubmitPost post it. When the site asks for a captcha,
 * InputImageCodeCallback re-enters the matching submit step with the typed code, so curPage must
 * still hold the prepared form at that point. Results go back through LoginCallback, PostNext or
 * ItemPostStop, and a pending captcha handler is always cleared after it is called.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Drawing;
using System.Text;
using Openlab.Utils.Html;
using System.IO;
using System.Threading;
using System.Web;

namespace HouseClient
{
    /// <summary>
    /// Site-specific poster built on HousePostBase; all page knowledge lives in labels, control
    /// names and response markers matched as text.
    /// </summary>
    public class WzfcPost : HousePostBase
    {
        /// <summary>
        /// Edit pages for the four listing kinds; PostHouseData copies one of them into CurUrl, and
        /// SubmitPost later uses CurUrl as both the URL base and the referer.
        /// </summary>
        string sellUrl = "http://www.wzfc.net/member/sellupdate.aspx?t=sell";
        string rentUrl = "http://www.wzfc.net/member/sellupdate.aspx?t=rent";
        string seeksellUrl = "http://www.wzfc.net/member/seekupdate.aspx?t=seeksell";
        string seekrentUrl = "http://www.wzfc.net/member/seekupdate.aspx?t=seekrent";

        /// <summary>
        /// Form currently being filled; it is replaced by LoginProc and PostHouseData and read by
        /// both submit methods, including on a captcha retry.
        /// </summary>
        HousePostWebPage curPage = null;
        /// <summary>
        /// Prefix for log entries written by GetErrorMessage.
        /// </summary>
        private string Tag = "WzfcPost.";
        /// <summary>
        /// Page bodies are handled as UTF-8 by the base helpers.
        /// </summary>
        public WzfcPost()
            : base(Encoding.UTF8)
        {
        }

        string loginUrl = "http://www.wzfc.net/login.aspx";
        /// <summary>
        /// 登陆操作
        /// </summary>
        protected override void LoginProc()
        {
            // The login URL is also sent as the referer.
            string body = PostHelper.DownloadString(loginUrl, loginUrl);
            // Only the form at index 1 of the page is kept, so the two credential fields below
            // must be in that form.
            body = HousePostWebPage.GetFormHtmlByIndex(body, 1);
            curPage = HousePostWebPage.Create(body);
            curPage.SetValue("ctl00$Main$TextBox1", CurrentSiteUser.UserName);
            curPage.SetValue("ctl00$Main$TextBox2", CurrentSiteUser.Password);
            // No captcha is sent on the first attempt; if the site asks for one,
            // InputImageCodeCallback calls SubmitLogin again with the code.
            SubmitLogin(string.Empty);

        }


        /// <summary>
        /// 判断用户当前状态
        /// </summary>
		public override bool CheckLogin()
        {
            // A session counts as logged in when the sell edit page shows the listing-name label;
            // a redirect to login would lack it.
            return this.CheckLogin(sellUrl, "房源名称：");
        }

        /// <summary>
        /// 处理图片
        /// </summary>
        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            // The handler is kept so the submit step can report whether the code was accepted;
            // each submit path clears it after one call.
            InputImageCodeCallbackHandler = callback;
            // _isLogin picks which step gets the code: the house post once logged in, otherwise
            // the login.
            if (_isLogin)
            {
                SubmitPost(imageCode);
            }
            else
            {
                SubmitLogin(imageCode);
            }
        }

        public override System.Drawing.Image ReGetImageCode()
        {
            string imageUrl = "";
            return PostHelper.GetImage(imageUrl, imageUrl, null);
        }

        /// <summary>
        /// Runs synchronously, so the callback fires on the caller's thread before this method
        /// returns.
        /// </summary>
        public override void ReGetImageCode(Action<Image> callback)
        {
            callback(ReGetImageCode());
        }


        /// <summary>
        /// Field name that SubmitPost fills with a captcha code; PostHouseData resets it to null at
        /// the start of every post.
        /// </summary>
        string imgCodeName = null;
        /// <summary>
        /// 提交登录信息
        /// </summary>
        private void SubmitLogin(string imgCode)
        {
            // The form's action may be relative, so it is resolved against the login page URL.
            string url = curPage.Form.GetAttributeString("action", string.Empty);
            url = GetContextUrl(loginUrl, url);
            string rebody = null;

            // rebody is filled by reference with the response text.
            PostHelper.PostForm(url, loginUrl, curPage, null, ref rebody);

            string redirectUrl = null;
            CrawlHelper.TrySubString(rebody, "location='", "'", ref redirectUrl);
            // Success is judged only by the response text: either the member-centre wording or an
            // AJAX partial-postback redirect marker.
            if (rebody.Contains("会员中心") || rebody.Contains("8|pageRedirect"))
            {
                if (InputImageCodeCallbackHandler != null)
                {
                    // A waiting captcha prompt is told the code was accepted before the login
                    // result is reported.
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                LoginCallback(true, string.Empty);
            }
            else
            {
                // The response is logged and reduced to a readable message.
                string msg = GetErrorMessage(rebody, "SubmitLogin");
                // A captcha complaint goes back to the prompt as a failure and LoginCallback is
                // not called, so the user can type a new code and retry.
                if (msg.Contains("验证码") && InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(false, msg);
                    InputImageCodeCallbackHandler = null;
                    return;
                }
                // For any other failure the prompt is closed with success, because the code is not
                // the problem, and the real error goes to LoginCallback.
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                LoginCallback(false, msg);
            }
        }


        /// <summary>
        /// Writes the whole body to the error log, then returns the first message found by trying,
        /// in order: a span with class ErrorMsg, a single-quoted alert, a double-quoted alert, a
        /// span with class errorMessage, and finally StringResource.FormError.
        /// </summary>
        private string GetErrorMessage(string body, string tag)
        {
            string errmsg = null;
            LogManager.Error(Tag + tag + ":" + body);

            if (string.IsNullOrEmpty(errmsg))
            {
                CrawlHelper.TrySubString(body, "<span class='ErrorMsg'>", "</span>", ref errmsg);
            }
            if (string.IsNullOrEmpty(errmsg))
            {
                CrawlHelper.TrySubString(body, "alert('", "'", ref errmsg);
            }
            if (string.IsNullOrEmpty(errmsg))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref errmsg);
            }
            if (string.IsNullOrEmpty(errmsg))
            {
                // Markup parsing is the last scan, used only when all three string searches find
                // nothing.
                HtmlDocument doc = HtmlDocument.Create(body);
                foreach (HtmlElement ele in doc.GetElementsByTagName("span"))
                {
                    if (ele.CssClass == "errorMessage")
                    {
                        // The first matching span wins, even when its trimmed text is empty, in
                        // which case the generic message is used.
                        errmsg = ele.Text.Trim();
                        break;
                    }
                }
                if (string.IsNullOrEmpty(errmsg))
                {
                    errmsg = StringResource.FormError;
                }
            }
            return errmsg;
        }

        /// <summary>
        /// Chooses the edit page for the listing kind, stops early when no publish quota is left,
        /// fills the edit form row by row, uploads up to five images, then hands the form to
        /// SubmitPost.
        /// </summary>
        protected override void PostHouseData()
        {
            string pageUrl = string.Empty;
            imgCodeName = null;

            // Any non-Sell DataType is handled as a rental; a CommunityBuy subtype switches to the
            // matching wanted page.
            if (CurrentHouseData.DataType == HouseDataType.Sell)
            {
                pageUrl = "http://www.wzfc.net/member/sell.aspx";
                if (this.CurrentHouseData.SubType == HouseDataSubType.CommunityBuy)
                    this.CurUrl = seeksellUrl;
                else
                    this.CurUrl = sellUrl;

            }
            else
            {
                pageUrl = "http://www.wzfc.net/member/rent.aspx";
                if (this.CurrentHouseData.SubType == HouseDataSubType.CommunityBuy)
                    this.CurUrl = seekrentUrl;
                else
                    this.CurUrl = rentUrl;
            }

            // The member list page shows the two publish counters that are checked next.
            string body = PostHelper.DownloadString(pageUrl, pageUrl);

            // Posting stops only when both counters read zero; if either has uses left the form is
            // still filled.
            if ((body.Contains("点数发布(0次)") && body.Contains("普通发布(0次)")))
            {
                this.PostNext("你发布次数为0次，不能发布！");
                return;
            }

            // body is reused later to find the image upload link, so it must stay the edit page.
            body = PostHelper.DownloadString(CurUrl, CurUrl);
            // A missing listing-name label means the edit form did not load, and the page text is
            // reported as the error.
            if (body.Contains("房源名称："))
            {

                string formBody = HousePostWebPage.GetFormHtmlByIndex(body, 1);
                curPage = HousePostWebPage.Create(formBody);
                // Each row is matched on its label text, and continue makes only the first
                // matching label apply to a row.
                foreach (HtmlElement ele in curPage.Form.GetElementsByTagName("tr"))
                {
                    // ASCII, non-breaking and full-width spaces are removed so labels such as the
                    // address one match whatever spacing the page uses.
                    string eleText = ele.Text.Replace(" ", "").Replace("\u00A0", "").Replace("　", "");
                    if (eleText.Contains("房源名称："))
                    {
                        HtmlElementList hlist = ele.GetElementsByTagName("input");
                        // The title is passed through CrawlHelper.SubString with a limit of 20
                        // before it is set.
                        curPage.SetFieldValue(hlist[0], CrawlHelper.SubString(CurrentHouseData.Title, 20));
                        continue;
                    }
                    if (eleText.Contains("物业地址："))
                    {
                        HtmlElementList hlist = ele.GetElementsByTagName("input");
                        curPage.SetFieldValue(hlist[0], CurrentHouseData.Address);
                        continue;
                    }
                    if (eleText.Contains("所属区域："))
                    {
                        HtmlElementList hlist = ele.GetElementsByTagName("select");
                        curPage.SetSelectByText(hlist[0], CurrentHouseData.Wymc, 1);
                        continue;
                    }
                    if (eleText.Contains("建筑结构："))
                    {
                        HtmlElementList hlist = ele.GetElementsByTagName("select");
                        HouseType ht = CurrentHouseData.HouseType;
                        // Room, toilet and hall counts go to the row's first three selects in that
                        // order, matched by option text.
                        curPage.SetSelectByText(hlist[0], ht.RoomCount.ToString(), 0);
                        curPage.SetSelectByText(hlist[1], ht.ToiletCount.ToString(), 0);
                        curPage.SetSelectByText(hlist[2], ht.OfficeCount.ToString(), 0);
                        continue;
                    }
                    if (eleText.Contains("房产类型："))
                    {
                        HtmlElementList hlist = ele.GetElementsByTagName("select");
                        curPage.SetSelectByText(hlist[0], CurrentHouseData.SubTypeName, 0);
                        continue;
                    }
                    if (eleText.Contains("所处楼层："))
                    {
                        HtmlElementList hlist = ele.GetElementsByTagName("input");
                        curPage.SetFieldValue(hlist[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                        continue;
                    }
                    if (eleText.Contains("最大楼层："))
                    {
                        HtmlElementList hlist = ele.GetElementsByTagName("input");
                        curPage.SetFieldValue(hlist[0], CurrentHouseData.HouseFloor.FloorNum.ToString());
                        continue;
                    }
                    if (eleText.Contains("建筑年代："))
                    {
                        HtmlElementList hlist = ele.GetElementsByTagName("select");
                        curPage.SetSelectByText(hlist[0], CurrentHouseData.HouseAge.ToString(), -1);
                        continue;
                    }
                    if (eleText.Contains("朝向："))
                    {
                        HtmlElementList hlist = ele.GetElementsByTagName("select");
                        curPage.SetSelectByText(hlist[0], CurrentHouseData.HouseOri, 0);
                        continue;
                    }
                    if (eleText.Contains("装修："))
                    {
                        HtmlElementList hlist = ele.GetElementsByTagName("select");
                        string fitment = CurrentHouseData.ShortGanjiFitmentType;
                        // "毛", "简" and "中" stay as they are; any other value, including an empty
                        // one, becomes "高".
                        switch (fitment)
                        {
                            case "毛":
                                fitment = "毛";
                                break;
                            case "简":
                                fitment = "简";
                                break;
                            case "中":
                                fitment = "中";
                                break;
                            default:
                                fitment = "高";
                                break;
                        }

                        curPage.SetSelectByText(hlist[0], fitment, 1);
                        continue;
                    }
                    if (eleText.Contains("配套设施：") || eleText.Contains("周边环境："))
                    {
                        HtmlElementList hlist = ele.GetElementsByTagName("input");
                        // Facilities and surroundings rows both take their checkboxes from
                        // RentData.HouseHave, starting from the row's first input.
                        curPage.SelectedCheckboxByNextText(hlist[0], CurrentHouseData.RentData.HouseHave, false);
                        continue;
                    }
                    if (eleText.Contains("备注：") || eleText.Contains("介绍："))
                    {
                        HtmlElementList hlist = ele.GetElementsByTagName("textarea");
                        // Line breaks are removed before the text is limited to 200 through
                        // CrawlHelper.SubString.
                        curPage.SetFieldValue(hlist[0], CrawlHelper.SubString(CurrentHouseData.ContentText.Replace("\r", "").Replace("\n", ""), 200));
                        continue;
                    }
                    if (eleText.Contains("建筑面积："))
                    {
                        HtmlElementList hlist = ele.GetElementsByTagName("input");
                        curPage.SetFieldValue(hlist[0], CurrentHouseData.BuildArea.ToString());
                        continue;
                    }
                    if (eleText.Contains("租赁方式："))
                    {
                        HtmlElementList hlist = ele.GetElementsByTagName("select");
                        curPage.SetSelectByText(hlist[0], CurrentHouseData.RentData.RentTypeString, 0);
                        continue;
                    }
                    // Total, sale and monthly rent labels all take the same Price value.
                    if (eleText.Contains("总价：") || eleText.Contains("售价：") || eleText.Contains("月租金："))
                    {
                        HtmlElementList hlist = ele.GetElementsByTagName("input");
                        curPage.SetFieldValue(hlist[0], CurrentHouseData.Price.ToString());
                        continue;
                    }

                    if (eleText.Contains("单价(可选)："))
                    {
                        HtmlElementList hlist = ele.GetElementsByTagName("input");
                        // Price is scaled by 10000 and divided by the area; for example Price 120
                        // and BuildArea 80 give 1200000 / 80 = 15000.
                        curPage.SetFieldValue(hlist[0], ((CurrentHouseData.Price * 10000f) / CurrentHouseData.BuildArea).ToString());
                        continue;
                    }
                }


                // Map data goes into hidden fields 1 and 3, with field 2 set alongside; without
                // map data all three keep the page's own values.
                if (!string.IsNullOrEmpty(CurrentHouseData.MapInfo))
                {
                    curPage.SetValue("ctl00$Main$HiddenField1", CurrentHouseData.MapInfo);
                    curPage.SetValue("ctl00$Main$HiddenField2", "15");
                    curPage.SetValue("ctl00$Main$HiddenField3", CurrentHouseData.MapInfo);
                }

                string uploadUrl = string.Empty;
                // Captures the query text after the upload page path up to the closing quote, and
                // the path is then joined back in front of it.
                CrawlHelper.TrySubString(body, "/Member/ImageUpLoad/UpLoad.aspx" , "'", ref uploadUrl);
                Dictionary<string, string> paramFields = new Dictionary<string, string>();
                uploadUrl = GetContextUrl(this.CurUrl, "/Member/ImageUpLoad/UpLoad.aspx" + uploadUrl);
                string uploadbody = PostHelper.DownloadString(uploadUrl);


                if (!string.IsNullOrEmpty(uploadbody))
                {
                    string imgList = "";
                    HousePostWebPage uploadCurPage = HousePostWebPage.Create(uploadbody);
                    // The upload form's fields are copied so that every image post repeats the
                    // page's own hidden state.
                    foreach (TextField field in uploadCurPage.Fields)
                    {
                        paramFields[field.FieldName] = field.FieldValue;
                    }
                    // Button2 is dropped so that the upload post does not also submit that button.
                    paramFields.Remove("Button2");
                    List<HouseImage> images = this.CurrentHouseData.AllImages;
                    if (images.Count > 0)
                    {
                        // Only the first five images are sent.
                        if (images.Count > 5)
                        {
                            images = images.GetRange(0, 5);
                        }
                        string imgPostUrl = GetContextUrl(uploadUrl, uploadCurPage.Form.GetAttributeString("action", string.Empty));
                        foreach (HouseImage imgData in images)
                        {
                            
                            // Waits 10 seconds before each upload, so five images block this
                            // thread for at least 50 seconds.
                            System.Threading.Thread.Sleep(10000);
                            // Each image is sent as the FileUpload1 file field with an image/pjpeg
                            // content type.
                            string imgBody = UploadImage(imgData, paramFields,null,imgPostUrl, imgPostUrl, "FileUpload1", "image/pjpeg");
                            if (!string.IsNullOrEmpty(imgBody))
                            {
                                string imgUrl = null;
                                // The stored image URL is read from the script that writes it into
                                // the image box; images with no URL in the reply are skipped.
                                CrawlHelper.TrySubString(imgBody, "ctl00_Main_HouseImages1_ImageAdd').value='", "'", ref imgUrl);
                                if (!string.IsNullOrEmpty(imgUrl))
                                {
                                    if (imgList == "")
                                        imgList = imgUrl;
                                    else
                                        imgList += "," + imgUrl;
                                }
                            }

                        }
                    }
                    // Uploaded image URLs are joined with commas, for example "a.jpg,b.jpg"; if
                    // every upload fails the field is set to an empty string.
                    curPage.SetValue("ctl00$Main$HouseImages1$Image1", imgList);
                }

                // The image and Button2 buttons are removed so that the post acts as a click on
                // Button1 only.
                curPage.Remove("ctl00$Main$HouseImages1$ImageButton1");
                curPage.Remove("ctl00$Main$Button2");
                // The script-manager value names the update panel and Button1 as the source of an
                // asynchronous partial postback.
                curPage.SetValue("ctl00$ScriptManager1", "ctl00$Main$UpdatePanel1|ctl00$Main$Button1");
                SubmitPost(string.Empty);
            }
            else
            {
                string errMsg = GetErrorMessage(body, "PostHouseData");
                PostNext(errMsg);
            }
        }

        /// <summary>
        /// Posts the filled form as an AJAX partial postback, then on success publishes the saved
        /// entry from the member list page; on failure it routes a captcha complaint back to the
        /// prompt or reports the error.
        /// </summary>
        private void SubmitPost(string imgCode)
        {
            if (!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue(imgCodeName, imgCode);
            }
            string url = curPage.Form.GetAttributeString("action", string.Empty);
            url = GetContextUrl(this.CurUrl, url);
            string body = null;
            // The same headers are reused for the later list-page post, so both are sent as AJAX
            // delta requests.
            Dictionary<string, string> headerList = new System.Collections.Generic.Dictionary<string, string>();
            headerList.Add("Accept", "*/*");
            headerList.Add("Content-Type", "application/x-www-form-urlencoded");
            headerList.Add("X-MicrosoftAjax", "Delta=true");
            // The return parameter is appended with "&", so the resolved action is expected to
            // carry a query string already.
            PostHelper.PostForm(url + "&return=ctl00$Main$LinkButton1", this.CurUrl, curPage, headerList, ref body);
            // A save counts as successful when the reply redirects to an update page with an id or
            // closes the window.
            if (!string.IsNullOrEmpty(body) && (body.Contains("||sellupdate.aspx?id=") || body.Contains("||seekupdate.aspx?id=") || body.Contains("window.close()")))
            {
                string listUrl = string.Empty;
                string type = string.Empty;
                if (CurrentHouseData.DataType == HouseDataType.Sell)
                {
                    if (this.CurrentHouseData.SubType == HouseDataSubType.CommunityBuy)
                    {
                        listUrl = "http://www.wzfc.net/member/seeksell.aspx";
                        type = "求购";
                    }
                    else
                    {
                        listUrl = "http://www.wzfc.net/member/sell.aspx";
                        type = "出售";
                    }
                }
                else
                {
                    if (this.CurrentHouseData.SubType == HouseDataSubType.CommunityBuy)
                    {
                        listUrl = "http://www.wzfc.net/member/seekrent.aspx";
                        type = "求租";
                    }
                    else
                    {
                        listUrl = "http://www.wzfc.net/member/rent.aspx";
                        type = "出租";
                    }
                }


                // The captcha prompt is closed with success once the save has gone through, before
                // publishing is tried.
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                string houseUrl = null;
                string houseId = null;

                body = PostHelper.DownloadString(listUrl);

                HtmlDocument doc = HtmlDocument.Create(body);
                // Takes the first link whose onclick contains "?id=", using its quoted URL when
                // one is found, and reads that URL's id parameter.
                foreach (HtmlElement ele in doc.GetElementsByTagName("a"))
                {
                    string onclick = ele.GetAttributeString("onclick", string.Empty);
                    if (onclick.Contains("?id="))
                    {
                        string quotedUrl = string.Empty;
                        CrawlHelper.TrySubString(onclick, "'", "'", ref quotedUrl);
                        houseUrl = GetContextUrl(listUrl, string.IsNullOrEmpty(quotedUrl) ? onclick : quotedUrl);
                        houseId = HouseHelper.Instance.GetUrlParamByName(houseUrl, "id");
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(houseId))
                {
                    HousePostWebPage listPage = HousePostWebPage.Create(body);

                    listPage.Remove("ctl00$Main$Button3");
                    listPage.Remove("ctl00$Main$Button4");
                    listPage.Remove("ctl00$Main$Repeater1$ctl01$ImageButton2");

                    // Normal publishing is preferred; the points button is used only when normal
                    // uses read zero and points remain, and with both at zero Button1 is still
                    // chosen.
                    string action = "";
                    if (!body.Contains("普通发布(0次)"))
                        action = "ctl00$Main$Button1";
                    else if (!body.Contains("点数发布(0次)"))
                        action = "ctl00$Main$Button2";
                    else
                        action = "ctl00$Main$Button1";

                    // Only the chosen button is left in the form, so the server sees one button as
                    // the postback source.
                    if (action == "ctl00$Main$Button1")
                        listPage.Remove("ctl00$Main$Button2");
                    else
                        listPage.Remove("ctl00$Main$Button1");

                    // Ticks the repeater row checkbox so that the publish action applies to that
                    // row.
                    listPage.SetValue("ctl00$main$repeater1$ctl01$checkbox1", "on");
                    listPage.SetValue("ctl00$scriptmanager1", "ctl00$Main$UpdatePanel2|" + action);

                    // Builds the whole urlencoded body by hand: values are encoded, names are not,
                    // and a trailing "&" is left.
                    StringBuilder sb = new StringBuilder();
                    foreach (TextField field in listPage.Fields)
                    {
                        sb.Append(field.FieldName + "=" + HttpUtility.UrlEncode(field.FieldValue) + "&");
                    }
                    // The body is carried as one nameless field in a fresh page, so PostForm sends
                    // this prepared string instead of the list page's fields.
                    listPage = new HousePostWebPage();
                    TextField tfield = new TextField("", sb.ToString(), TextFieldType.Other);
                    listPage.AddField(tfield);
                    PostHelper.PostForm(listUrl, CurUrl, listPage, headerList, ref body);

                    // Publishing is confirmed only by the total-posted wording; otherwise the
                    // entry stays saved but unpublished and PostNext reports that.
                    if (!string.IsNullOrEmpty(body) && (body.Contains("您共发布了")))
                    {
                        ItemPostStop(HousePostStatus.Create(true, houseUrl, houseId));
                    }
                    else
                    {
                        PostNext("数据保存到网站" + type + "管理列表中，但发布失败");
                    }
                }
                else
                {
                    PostNext("数据保存到网站" + type + "管理列表中，但发布失败");
                }
            }
            else
            {
                // The failure message comes from the save response, which may be null when the
                // post returned nothing.
                string errMsg = GetErrorMessage(body, "SubmitPost");

                // As in SubmitLogin, a captcha complaint returns the prompt a failure and skips
                // PostNext so that a new code can be tried.
                if (errMsg.Contains("验证码") && InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(false, errMsg);
                    InputImageCodeCallbackHandler = null;
                    return;
                }
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                PostNext(errMsg);

            }
        }


        /// <summary>
        /// Adds to retList each element from index 1 onward whose value contains any non-empty
        /// wanted string; an element is added once even if several strings match, and the element
        /// at index 0 is never checked.
        /// </summary>
        private void GetCheckList(List<HtmlElement> retList, List<HtmlElement> list, List<string> valList)
        {
            for (int i = 1; i < list.Count; i++)
            {
                string val = list[i].GetAttributeString("value", string.Empty);
                foreach (string wanted in valList)
                {
                    if (!string.IsNullOrEmpty(wanted) && CrawlHelper.ContainsString(val, wanted))
                    {
                        if (!retList.Contains(list[i]))
                        {
                            retList.Add(list[i]);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Collects checkbox values matching HouseHave plus the subtype's own list for office,
        /// villa or shop, and joins them with semicolons, e.g. "a;b".
        /// </summary>
        private string GetCheckBoxValue(List<HtmlElement> list)
        {
            List<HtmlElement> retList = new List<HtmlElement>();
            // retList is shared across both calls, so an element matched by both lists appears
            // once, in order of first match.
            GetCheckList(retList, list, this.CurrentHouseData.RentData.HouseHave);
            if (CurrentHouseData.SubType == HouseDataSubType.Office)
            {
                GetCheckList(retList, list, this.CurrentHouseData.OfficeData.BaseService);
            }
            else if (CurrentHouseData.SubType == HouseDataSubType.Villa)
            {
                GetCheckList(retList, list, this.CurrentHouseData.VillaData.HaveList);
            }
            else if (CurrentHouseData.SubType == HouseDataSubType.Shop)
            {
                GetCheckList(retList, list, this.CurrentHouseData.ShopData.BaseService);
            }

            StringBuilder sb = new StringBuilder();
            foreach (HtmlElement ele in retList)
            {
                string val = ele.GetAttributeString("value", string.Empty);
                if (sb.Length > 0)
                {
                    sb.Append(";");
                }
                sb.Append(val);
            }
            return sb.ToString();
        }
    }
}
