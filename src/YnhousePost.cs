/*
 * Logs in to one property listing site and posts listings to it by downloading its HTML forms,
 * filling them and sending them back. LoginProc fills the login form and either submits it at once
 * or asks the user for an image code. The answer comes back through InputImageCodeCallback, which
 * picks SubmitLogin or SubmitPost by _isLogin. PostHouseData picks a form page by listing subtype,
 * fills each table row by matching its label text, then submits or waits for a code the same way.
 * The shared curPage carries the form between these steps, and results go out through
 * LoginCallback, ItemPostStop or PostNext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;

using Openlab.Utils.Html;

namespace HouseClient
{
    /// <summary>
    /// Overrides the base class's login, login check, image-code and posting hooks for this one
    /// site, keeping the form being filled in curPage between the prompt and the submit.
    /// </summary>
    public class YnhousePost : HousePostBase
    {
        /// <summary>
        /// One form page per listing subtype, chosen into CurUrl by PostHouseData. SubmitPost
        /// builds the listing page from it by replacing "Save" with "List" and "Page.action" with
        /// ".action", so registerSaveSecondHousePage.action becomes registerListSecondHouse.action.
        /// </summary>
        private string sellUrl = "http://www.ynhouse.com/secondRegister/registerSaveSecondHousePage.action";
        private string officeUrl = "http://www.ynhouse.com/secondRegister/registerSaveSecondOfficePage.action";
        private string shopUrl = "http://www.ynhouse.com/secondRegister/registerSaveSecondStorePage.action";
        private string villaUrl = "http://www.ynhouse.com/secondRegister/registerSaveSecondVillaPage.action";

        /// <summary>
        /// LoginProc sets this to the login form and PostHouseData replaces it per listing.
        /// SubmitLogin and SubmitPost read it after any image-code prompt, so it must be set before
        /// they run.
        /// </summary>
        private HousePostWebPage curPage = null;

        /// <summary>
        /// Prefix for log lines written by GetErrorMessage, joined with the caller's tag, as in
        /// "YnhousePost.SubmitLogin:".
        /// </summary>
        private string Tag = "YnhousePost.";
        private string loginUrl = "http://www.ynhouse.com/register/logon.jsp";

        /// <summary>
        /// Field name that takes the posting image code. It is reset per listing and set only when
        /// a row labelled "码：" has an input, and a non-null value is what makes PostHouseData
        /// prompt instead of submitting.
        /// </summary>
        private string imgCodeName = null;

        public YnhousePost()
            : base(Encoding.GetEncoding("gb2312"))
        {

        }

        /// <summary>
        /// Takes the form at index 1 of the login page, wraps it as curPage and fills the user name
        /// and password. A "rand" field means a code is needed, so the user is shown a fresh image
        /// and login continues in InputImageCodeCallback; otherwise SubmitLogin runs at once
        /// without a code.
        /// </summary>
        protected override void LoginProc()
        {
            string body = PostHelper.DownloadString(loginUrl, loginUrl);
            body = HousePostWebPage.GetFormHtmlByIndex(body, 1);

            curPage = HousePostWebPage.Create(body);
            curPage.SetValue("user.registerName", CurrentSiteUser.UserName);
            curPage.SetValue("user.password", CurrentSiteUser.Password);

            TextField imgCodeField = curPage.GetFieldByName("rand");
            if(imgCodeField != null)
            {
                // The prompt carries a freshly downloaded image; the typed answer returns through
                // InputImageCodeCallback, which routes it to SubmitLogin because _isLogin is still
                // false.
                UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入登录验证码"));
            }
            else
            {
                SubmitLogin(string.Empty);
            }
            
        }

        /// <summary>
        /// Login counts as done when the house form page shows the "小区：" label, the same marker
        /// PostHouseData requires before it fills a form.
        /// </summary>
        public override bool CheckLogin()
        {
            return base.CheckLogin(sellUrl, "小区：");
        }

        /// <summary>
        /// The callback is stored so the submit can report whether the code was accepted. Once
        /// logged in the code goes to the listing submit, else to the login submit.
        /// </summary>
        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            this.InputImageCodeCallbackHandler = callback;

            if (this._isLogin)
            {
                this.SubmitPost(imageCode);
            }
            else
            {
                this.SubmitLogin(imageCode);
            }
        }

        /// <summary>
        /// Downloads a new code image, using the image URL as its own referrer.
        /// </summary>
        public override Image ReGetImageCode()
        {
            string url = "http://www.ynhouse.com/randCodeImage";
            return PostHelper.GetImage(url, url, null);
        }

        /// <summary>
        /// Calls the synchronous overload and hands its image to the callback on the same thread.
        /// </summary>
        public override void ReGetImageCode(Action<Image> callback)
        {
            callback(this.ReGetImageCode());
        }

        /// <summary>
        /// Posts the login form to its action URL, resolved against the login page. Success is
        /// either the text "登录成功" or a script redirect "location='...'" whose target starts with
        /// "second". A code error is returned to the prompt as false so the user can retry; any
        /// other outcome closes the prompt with true and finishes login through LoginCallback.
        /// </summary>
        private void SubmitLogin(string imgCode)
        {
            // An empty code means LoginProc found no "rand" field, so the form keeps whatever that
            // field held.
            if(!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue("rand", imgCode);
            }

            string postUrl = curPage.Form.GetAttributeString("action", string.Empty);
            postUrl = GetContextUrl(loginUrl, postUrl);
            string body = null;
            PostHelper.PostForm(postUrl, loginUrl, curPage, null, ref body);

            string to = null;
            // to stays null when the page has no redirect script, which the null check in the
            // condition below allows for.
            CrawlHelper.TrySubString(body, "location='", "'", ref to);
            if (body.Contains("登录成功")
                || (!string.IsNullOrEmpty(to) && to.StartsWith("second")))
            {
                // The prompt is told the code was accepted before login is reported, and the
                // handler is cleared so a later submit without a prompt does not call a stale
                // callback.
                if (this.InputImageCodeCallbackHandler != null)
                {
                    this.InputImageCodeCallbackHandler(true, string.Empty);
                    this.InputImageCodeCallbackHandler = null;
                }
                LoginCallback(true, string.Empty);

            }
            else
            {
                string msg = this.GetErrorMessage(body, "SubmitLogin");
                // A message mentioning "验证码" is treated as a wrong code: only the prompt hears of
                // it, and login stays open for another try.
                if (msg.Contains("验证码")
                    && this.InputImageCodeCallbackHandler != null)
                {
                    this.InputImageCodeCallbackHandler(false, msg);
                    this.InputImageCodeCallbackHandler = null;
                }
                else
                {
                    // Any other failure closes an open prompt as accepted, so the user is not
                    // asked again, and ends login with the site's message.
                    if (this.InputImageCodeCallbackHandler != null)
                    {
                        this.InputImageCodeCallbackHandler(true, string.Empty);
                        this.InputImageCodeCallbackHandler = null;
                    }
                    LoginCallback(false, msg);
                }
            }
        }

        /// <summary>
        /// Writes the whole response to the error log, then takes the first message it finds, in
        /// this order: text inside alert('...'), text inside alert("..."), the text of the first
        /// span with CSS class "errorMessage", and finally StringResource.FormError as the
        /// fallback.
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
                // Only reached when neither alert form produced text; the page is parsed and the
                // first matching span wins.
                HtmlDocument doc = HtmlDocument.Create(body);
                foreach (HtmlElement span in doc.GetElementsByTagName("span"))
                {
                    if (span.CssClass == "errorMessage")
                    {
                        msg = span.Text.Trim();
                        break;
                    }
                }
                if (string.IsNullOrEmpty(msg))
                {
                    msg = StringResource.FormError;
                }
            }

            return msg;
        }

        /// <summary>
        /// Puts the code into the field PostHouseData found, adds submit.x and submit.y as an
        /// image-button click would, and uploads the form to its action resolved against CurUrl. A
        /// response holding "成功", "完成" or, in any case, "center/center" counts as success; the new
        /// listing's URL and id are then read from the list page.
        /// </summary>
        private void SubmitPost(string imgCode)
        {
            if (!string.IsNullOrEmpty(imgCode))
            {
                // imgCodeName was found in PostHouseData; an empty code means there was no such
                // field.
                curPage.SetValue(imgCodeName, imgCode);
            }
            curPage.SetValue("submit.x", "20");
            curPage.SetValue("submit.y", "20");

            string postUrl = curPage.Form.GetAttributeString("action", string.Empty);
            postUrl = GetContextUrl(this.CurUrl, postUrl);
            string body = null;
            PostHelper.UploadData(postUrl, this.CurUrl, curPage, null, ref body);

            if (!string.IsNullOrEmpty(body)
                && (body.Contains("成功")
                    || body.Contains("完成")
                    || body.ToLower().Contains("center/center")))
            {
                if (this.InputImageCodeCallbackHandler != null)
                {
                    this.InputImageCodeCallbackHandler(true, string.Empty);
                    this.InputImageCodeCallbackHandler = null;
                }

                string postedUrl = null;
                string postId = null;
                // Derives the list page from the form page, as traced at sellUrl, and downloads it
                // with the form page as referrer.
                string listUrl = this.CurUrl.Replace("Save", "List").Replace("Page.action", ".action");
                body = PostHelper.DownloadString(listUrl, this.CurUrl);
                HtmlDocument doc = HtmlDocument.Create(body);
                // Only the first link whose href contains "?id=" is used, resolved against the
                // list page, with its id parameter as the post id. If none matches, both stay null
                // and the post is still reported as successful.
                foreach (HtmlElement e in doc.GetElementsByTagName("a"))
                {
                    string href = e.GetAttributeString("href", string.Empty);
                    if (href.Contains("?id="))
                    {
                        postedUrl = GetContextUrl(listUrl, href);
                        postId = HouseHelper.Instance.GetUrlParamByName(postedUrl, "id");
                        break;
                    }
                }

                this.ItemPostStop(HousePostStatus.Create(true, postedUrl, postId));
            }
            else
            {
                // As in SubmitLogin, a code error goes back to the prompt as false so the same
                // filled form can be sent again with a new code. Other errors close the prompt and
                // move on to the next listing with the message.
                string msg = this.GetErrorMessage(body, "SubmitPost");
                if (msg.Contains("验证码")
                    && this.InputImageCodeCallbackHandler != null)
                {
                    this.InputImageCodeCallbackHandler(false, msg);
                    this.InputImageCodeCallbackHandler = null;
                }
                else
                {
                    if (this.InputImageCodeCallbackHandler != null)
                    {
                        this.InputImageCodeCallbackHandler(true, string.Empty);
                        this.InputImageCodeCallbackHandler = null;
                    }
                    this.PostNext(msg);
                }
            }
        }

        /// <summary>
        /// Fills and submits one listing. It chooses the form page by subtype and downloads it, and
        /// gives up with the page's error unless "小区：" is present. Each table row of the chosen
        /// form is matched by its label text, and the matching field is set from CurrentHouseData.
        /// </summary>
        protected override void PostHouseData()
        {
            // Cleared first so a code field found for the previous listing is not used for this
            // one.
            this.imgCodeName = null;
            // A SubType outside these four takes the house form.
            if (CurrentHouseData.SubType == HouseDataSubType.Standard)
            {
                this.CurUrl = this.sellUrl;
            }
            else if (CurrentHouseData.SubType == HouseDataSubType.Office)
            {
                this.CurUrl = this.officeUrl;
            }
            else if (CurrentHouseData.SubType == HouseDataSubType.Shop)
            {
                this.CurUrl = this.shopUrl;
            }
            else if (CurrentHouseData.SubType == HouseDataSubType.Villa)
            {
                this.CurUrl = this.villaUrl;
            }
            else
            {
                this.CurUrl = this.sellUrl;
            }

            string body = this.PostHelper.DownloadString(this.CurUrl, this.CurUrl);

            if (body.Contains("小区："))
            {
                // The page holds several forms: index 1 is used for sale listings and index 2 for
                // every other DataType.
                int index = CurrentHouseData.DataType == HouseDataType.Sell ? 1 : 2;
                string formHtml = HousePostWebPage.GetFormHtmlByIndex(body, index);
                this.curPage = HousePostWebPage.Create(formHtml);
                // The branches are tested in order and the first match wins, so order matters:
                // "所属片区：" is tested before "小区：", and "时间：" excludes "有效时间：" so that row reaches
                // its own branch.
                foreach (HtmlElement ele in curPage.Form.GetElementsByTagName("tr"))
                {
                    // Drops ASCII spaces, non-breaking spaces and ideographic spaces, so a label
                    // written "地 址：" still matches "地址：".
                    string formText = ele.Text.Replace(" ", string.Empty).Replace("\u00a0", string.Empty).Replace("\u3000", string.Empty);

                    // The title is cut by CrawlHelper.SubString with 20 here, and set again by
                    // field name after the loop.
                    if (formText.Contains("标题："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("input");
                        if (list.Count > 0)
                            curPage.SetFieldValue(list[0], CrawlHelper.SubString(CurrentHouseData.Title, 20));
                    }
                    else if (formText.Contains("地区:") || formText.Contains("地区："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("select");
                        if (list.Count > 0)
                        {
                            // Tries Wymc first; if nothing ends up selected, or the selection is a
                            // placeholder containing "---", the current user's city is chosen
                            // instead.
                            curPage.SetSelectByText(list[0], CurrentHouseData.Wymc, 0);

                            string selected = curPage.GetFieldByHtmlElement(list[0]).FieldValue;
                            if (string.IsNullOrEmpty(selected) || selected.Contains("---"))
                            {
                                curPage.SetSelectByText(list[0], HouseGlobal.CurrentUser.City, 1);
                            }
                        }
                    }
                    else if (formText.Contains("所属片区："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("input");
                        if (list.Count > 0)
                            curPage.SetFieldValue(list[0], CurrentHouseData.CommName + "-" + CurrentHouseData.AreaName);
                    }
                    else if (formText.Contains("小区："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("select");
                        if (list.Count > 0)
                            curPage.SetSelectByText(list[0], CurrentHouseData.AreaName, 1);
                    }
                    else if (formText.Contains("补充小区") || formText.Contains("所在商圈"))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("input");
                        if (list.Count > 0)
                            curPage.SetFieldValue(list[0], CurrentHouseData.AreaName);
                    }
                    else if (formText.Contains("地址："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("input");
                        if (list.Count > 0)
                            curPage.SetFieldValue(list[0], CurrentHouseData.Address);
                    }
                    else if (formText.Contains("经营项目："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("select");
                        if (list.Count > 0)
                            curPage.SetSelectByText(list[0], CurrentHouseData.ShopData.Type, 1);
                    }
                    else if (formText.Contains("户型："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("input");
                        if (list.Count > 0)
                        {
                            // Room, office and toilet counts fill the first three inputs in that
                            // order, and the balcony count fills a fourth only when the row has
                            // one; a 3/2/1/1 layout sends "3", "2", "1", "1".
                            HouseType ht = CurrentHouseData.HouseType;
                            curPage.SetFieldValue(list[0], ht.RoomCount.ToString());
                            curPage.SetFieldValue(list[1], ht.OfficeCount.ToString());
                            curPage.SetFieldValue(list[2], ht.ToiletCount.ToString());
                            if (list.Count > 3)
                            {
                                curPage.SetFieldValue(list[3], ht.BalconyCount.ToString());
                            }
                        }
                    }
                    else if (formText.Contains("楼层："))
                    {
                        // The first input takes ProFloor and the second, when present, FloorNum.
                        List<HtmlElement> list = ele.GetElementsByTagName("input");
                        if (list.Count > 0)
                            curPage.SetFieldValue(list[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                        if (list.Count > 1)
                        {
                            curPage.SetFieldValue(list[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                        }
                    }
                    else if (formText.Contains("建筑面积："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("input");
                        if (list.Count > 0)
                            curPage.SetFieldValue(list[0], CurrentHouseData.BuildArea.ToString());
                    }
                    else if (formText.Contains("使用面积："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("input");
                        if (list.Count > 0)
                            curPage.SetFieldValue(list[0], CurrentHouseData.UseArea.ToString());
                    }
                    else if (formText.Contains("朝向："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("select");
                        if (list.Count > 0)
                            curPage.SetSelectByText(list[0], CurrentHouseData.HouseOri, 0);
                    }
                    else if (formText.Contains("产权性质："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("input");
                        if (list.Count > 0)
                            curPage.SetFieldValue(list[0], CurrentHouseData.Privilege);
                    }
                    else if (formText.Contains("装修："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("select");
                        curPage.SetSelectByText(list[0], this.CurrentHouseData.ShortGanjiFitmentType, 1);
                    }
                    else if (formText.Contains("房龄："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("select");
                        if (list.Count > 0)
                            curPage.SetSelectByText(list[0], CurrentHouseData.HouseAgeShort.ToString(), -1);
                    }
                    else if (formText.Contains("建筑类型："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("select");
                        if (list.Count > 0)
                            curPage.SetSelectByText(list[0], CurrentHouseData.JZWX, 1);
                    }
                    else if (formText.Contains("基础设施：")
                        || formText.Contains("配套情况：")
                        || formText.Contains("设备情况："))
                    {
                        // Ticks the checkboxes in the row that match entries of
                        // RentData.HouseHave, starting from the row's first input.
                        List<HtmlElement> list = ele.GetElementsByTagName("input");
                        if (list.Count > 0)
                            curPage.SelectedCheckboxByNextText(list[0], CurrentHouseData.RentData.HouseHave, false);
                    }
                    else if (formText.Contains("月租：") || formText.Contains("租金："))
                    {
                        // Rent rows and sale price rows below both take the same Price value.
                        List<HtmlElement> list = ele.GetElementsByTagName("input");
                        if (list.Count > 0)
                            curPage.SetFieldValue(list[0], CurrentHouseData.Price.ToString());
                    }
                    else if (formText.Contains("价格：") || formText.Contains("售价："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("input");
                        if (list.Count > 0)
                            curPage.SetFieldValue(list[0], CurrentHouseData.Price.ToString());
                    }
                    else if (formText.Contains("付款方式："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("select");

                        // Sale listings always choose "贷款"; other listings use the text form of
                        // the rent payment.
                        if (CurrentHouseData.DataType == HouseDataType.Sell)
                        {
                            curPage.SetSelectByText(list[0], "贷款", -1);
                        }
                        else
                        {
                            curPage.SetSelectByText(list[0], CurrentHouseData.RentData.Payment.ToGanjiVipString(), -1);
                        }
                    }
                    else if (formText.Contains("房屋结构："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("select");
                        if (list.Count > 0)
                            curPage.SetSelectByText(list[0], CurrentHouseData.Jzjg, 1);
                    }
                    else if (formText.Contains("时间：") && !formText.Contains("有效时间："))
                    {
                        // Sets the viewing-time select to "电话预约".
                        List<HtmlElement> list = ele.GetElementsByTagName("select");
                        if (list.Count > 0)
                            curPage.SetSelectByText(list[0], "电话预约", 1);
                    }
                    else if (formText.Contains("有效时间："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("select");
                        if (list.Count > 0)
                            curPage.SetFieldValue(list[0], "15");
                    }
                    else if (formText.Contains("备注：") || formText.Contains("介绍："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("textarea");
                        if (list.Count > 0)
                            curPage.SetFieldValue(list[0], CurrentHouseData.ContentText);
                    }
                    else if (formText.Contains("联系人："))
                    {
                        // The contact name and phone come from this poster's DisplayName and
                        // MobileNo, not from the listing.
                        List<HtmlElement> list = ele.GetElementsByTagName("input");
                        if (list.Count > 0)
                            curPage.SetFieldValue(list[0], this.DisplayName);
                    }
                    else if (formText.Contains("电话："))
                    {
                        List<HtmlElement> list = ele.GetElementsByTagName("input");
                        if (list.Count > 0)
                            curPage.SetFieldValue(list[0], this.MobileNo);
                    }
                    else if (formText.Contains("码："))
                    {
                        // Only the field name is recorded here; the code itself is filled in by
                        // SubmitPost once the user answers.
                        List<HtmlElement> list = ele.GetElementsByTagName("input");
                        if (list.Count > 0)
                        {
                            imgCodeName = curPage.GetFieldByHtmlElement(list[0]).FieldName;
                        }
                    }
                    else if (formText.Contains("图片："))
                    {
                        // At most the first 8 images are sent. The row's select is set to that
                        // count, and each image is added as a file field named "uploads" with type
                        // "image/pjpeg".
                        List<HouseImage> imgList = CurrentHouseData.AllImages;
                        if (imgList.Count > 8)
                        {
                            imgList = imgList.GetRange(0, 8);
                        }

                        List<HtmlElement> list = ele.GetElementsByTagName("select");
                        if (list.Count > 0)
                        {
                            curPage.SetFieldValue(list[0], imgList.Count.ToString());
                        }

                        foreach (HouseImage img in imgList)
                        {
                            curPage.AddField(new FileTextField(null, img, "uploads", "image/pjpeg"));
                        }
                    }
                }   //End

                // Also set by field name, so the title is filled even when no row label matched
                // "标题：".
                curPage.SetValue("info.title", CrawlHelper.SubString(CurrentHouseData.Title, 20));

                // With no code field the form goes straight to SubmitPost; otherwise the user is
                // prompted and SubmitPost runs from InputImageCodeCallback with the answer.
                if (string.IsNullOrEmpty(this.imgCodeName))
                {
                    this.SubmitPost(string.Empty);
                }
                else
                {
                    UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入发布验证码"));
                }
            }
            else
            {
                // Without the "小区：" marker the page is not the expected form; its error is logged
                // and the next listing is tried.
                string msg = this.GetErrorMessage(body, "PostHouseData");
                this.PostNext(msg);
            }
        }

        /// <summary>
        /// Appends to retList each element of list, from index 1 on, whose value attribute contains
        /// any non-empty wanted string according to CrawlHelper.ContainsString. Elements already in
        /// retList are not added twice. With values "", "x1", "x2" and wanted "x2", only the third
        /// element is added.
        /// </summary>
        private void GetCheckList(List<HtmlElement> retList, List<HtmlElement> list, List<string> valList)
        {
            for(int i = 1; i < list.Count; i++)
            {
                string val = list[i].GetAttributeString("value", string.Empty);
                foreach (string wanted in valList)
                {
                    if (!string.IsNullOrEmpty(wanted) 
                        && CrawlHelper.ContainsString(val, wanted))
                    {
                        if (!retList.Contains(list[i]))
                        {
                            retList.Add(list[i]);
                        }
                        // One match is enough for an element, so the remaining wanted strings are
                        // not checked.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gathers the checkboxes matching RentData.HouseHave, plus those matching the subtype's
        /// own list for office, villa or shop, and joins their value attributes with ";". With
        /// matches "a" then "b" it returns "a;b", and with no matches it returns an empty string.
        /// </summary>
        private string GetCheckBoxValue(List<HtmlElement> list)
        {
            List<HtmlElement> retList = new List<HtmlElement>();

            this.GetCheckList(retList, list, CurrentHouseData.RentData.HouseHave);

            if (CurrentHouseData.SubType == HouseDataSubType.Office)
            {
                this.GetCheckList(retList, list, CurrentHouseData.OfficeData.BaseService);
            }
            else if (CurrentHouseData.SubType == HouseDataSubType.Villa)
            {
                this.GetCheckList(retList, list, CurrentHouseData.VillaData.HaveList);
            }
            else if (CurrentHouseData.SubType == HouseDataSubType.Shop)
            {
                this.GetCheckList(retList, list, CurrentHouseData.ShopData.BaseService);
            }

            StringBuilder strBud = new StringBuilder();
            foreach (HtmlElement ele in retList)
            {
                string val = ele.GetAttributeString("value", string.Empty);
                if (strBud.Length > 0)
                {
                    strBud.Append(";");
                }
                strBud.Append(val);
            }

            return strBud.ToString();
        }
    }   //End
}   //End
