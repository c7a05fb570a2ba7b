/*
 * Posts house listings to a classifieds site by driving its HTML forms. LoginProc fetches the
 * login form into curPage. SubmitLogin then sends that form, either at once or after the user
 * types a captcha that comes back through InputImageCodeCallback. PostHouseData chooses a form URL
 * (CurUrl) and a management URL (mangerUrl) for the listing's category, fills curPage row by row,
 * uploads pictures and hands off to SubmitPost. After a successful post, SubmitPost scrapes the
 * management page for the new listing's id, which the refresh and delete calls later send as
 * CurDataRefId. Because curPage, CurUrl and mangerUrl are shared between these steps, each submit
 * must follow the method that prepared them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using Openlab.Utils.Html;
using System.Threading;

namespace HouseClient
{
    /// <summary>
    /// Every site-specific step goes through the HousePostBase overrides below; the gb2312 encoding
    /// is handed to the base constructor.
    /// </summary>
    public class CnywPost : HousePostBase
    {
        private string yzmName = string.Empty;
        /// <summary>
        /// Serves as the login page, the referer for login requests and the base URL for resolving
        /// relative form actions during login.
        /// </summary>
        private string loginUrl = "http://house.cnyw.net/login.php";
        /// <summary>
        /// Prefix for every log entry written by this class.
        /// </summary>
        private string Tag = "CnywPost.";
        /// <summary>
        /// The form currently being filled or submitted. LoginProc and PostHouseData replace it,
        /// and SubmitPost replaces it again with the management page's form after a successful
        /// post.
        /// </summary>
        private HousePostWebPage curPage = null;

        /// <summary>
        /// Also the page CheckLogin probes and the referer for RefreshHouseData.
        /// </summary>
        private string sellUrl = "http://house.cnyw.net/user.php?ac=sell_add";
        private string rentUrl = "http://house.cnyw.net/user.php?ac=rent_add";
        /// <summary>
        /// Base of the listing-management URL. PostHouseData resets it before appending a category,
        /// because += on the previous value would otherwise pile up suffixes (for example
        /// "...action=sellrent").
        /// </summary>
        private string mangerUrl = "http://house.cnyw.net/user.php?ac=house_main&action=";
        public CnywPost()
            : base(Encoding.GetEncoding("gb2312"))
        {
        }

        #region Overrides of HousePostBase
        /// <summary>
        /// Downloads the login page and parses the form at index 2. It fills in the user name and
        /// password and sets an empty submit field. If the form has an imgcode field, the login
        /// continues later, when the user's captcha arrives through InputImageCodeCallback. An
        /// empty download reports failure and asks the user to check the network connection and
        /// service.
        /// </summary>
        protected override void LoginProc()
        {
            string html = PostHelper.DownloadString(loginUrl, loginUrl);
            if (!string.IsNullOrEmpty(html))
            {
                string frmhtml = HousePostWebPage.GetFormHtmlByIndex(html, 2);
                curPage = HousePostWebPage.Create(frmhtml);
                curPage.SetValue("username", CurrentSiteUser.UserName);
                curPage.SetValue("password", CurrentSiteUser.Password);
                curPage.SetValue("submit", "");

                if (curPage.GetFieldByName("imgcode") != null)
                {
                    UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入登录验证码"));
                }
                else
                {
                    SubmitLogin(string.Empty);
                }
            }
            else
            {
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// Appending a random number makes each captcha URL differ from the last, so every call
        /// asks the server for a new image; the login page is sent as referer.
        /// </summary>
        public override Image ReGetImageCode()
        {
            string url = "http://house.cnyw.net/include/seccode.php?t=" + _ran.Next().ToString();
            return PostHelper.GetImage(url, loginUrl, null);
        }

        /// <summary>
        /// Runs the callback synchronously on the calling thread with a freshly downloaded image.
        /// </summary>
        public override void ReGetImageCode(Action<Image> callback)
        {
            callback(ReGetImageCode());
        }

        /// <summary>
        /// Counts the session as logged in when the sell form page contains the spaced
        /// contact-person label.
        /// </summary>
        public override bool CheckLogin()
        {
            return CheckLogin(sellUrl, "联 系 人");
        }

        #region BeginPostHouse
        /// <summary>
        /// Picks the update type from the listing: other houses map to factory, and subtypes
        /// ordered at or after Shop map to market. Everything else maps to sell or rent by
        /// DataType. It posts CurDataRefId as info_id[] and reports success without reading the
        /// reply.
        /// </summary>
        protected override void RefreshHouseData()
        {
            string updstr = null;
            if (CurrentHouseData.IsOtherHouse)
                updstr = "factory";                       
            else if (CurrentHouseData.SubType >= HouseDataSubType.Shop)
                updstr = "market";                       
            else
            {
                if (CurrentHouseData.DataType == HouseDataType.Sell)
                    updstr = "sell";
                else
                    updstr = "rent";
            }
            string url = "http://house.cnyw.net/user.php?ac=control&action=update_house&updatetype="+ updstr;
            var pageData = new HousePostWebPage();
            pageData.SetValue("info_id[]", CurDataRefId);
            string html = null;
            PostHelper.PostForm(url, sellUrl, pageData, null, ref html);
            ItemPostStop(HousePostStatus.Create(true, string.Empty, string.Empty));
        }

        /// <summary>
        /// Keeps the captcha dialog's callback so SubmitLogin or SubmitPost can answer it. _isLogin
        /// decides whether the code belongs to the login or to a post.
        /// </summary>
        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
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
        /// Resolves the form's action attribute against loginUrl and posts curPage.
        /// </summary>
        private void SubmitLogin(string imgCode)
        {
            if (!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue("imgcode", imgCode);
            }

            string posturl = curPage.Form.GetAttributeString("action", string.Empty);
            posturl = GetContextUrl(loginUrl, posturl);

            string html = string.Empty;
            PostHelper.PostForm(posturl, loginUrl, curPage, null, ref html);            
            // The server's redirect script to the member home page is the only sign of success. On
            // success the home page is fetched before LoginCallback(true) is raised.
            if (html.Contains("window.location.href='user.php?ac=main'"))
            {
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                html = PostHelper.DownloadString(GetContextUrl(loginUrl, "user.php?ac=main"));
                LoginCallback(true, string.Empty);
            }
            else
            {
                string strErrMsg = GetErrorMsg(html, "LoginProc:");
                // The message mentions the verification code. If a dialog is open, it gets false
                // so the user can retry; if not (the login form had no captcha field), a captcha
                // prompt is opened.
                if (strErrMsg.Contains("验证码"))
                {
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(false, strErrMsg);
                        InputImageCodeCallbackHandler = null;
                    }
                    else
                    {
                        UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入登录验证码"));
                    }
                }
                else
                {
                    // Any other error answers an open dialog with true and releases it; the
                    // failure itself goes to LoginCallback with the extracted message.
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }
                    LoginCallback(false, strErrMsg);
                }
            }
        }
        /// <summary>
        /// Takes the text between alert(' and the next single quote, or failing that the
        /// double-quoted form; for example "alert('abc')" yields "abc". The whole body is logged,
        /// and StringResource.FormError is used when no alert text is found.
        /// </summary>
        private string GetErrorMsg(string body, string tag)
        {
            string errMsg = null;
            if (string.IsNullOrEmpty(errMsg))
                CrawlHelper.TrySubString(body, "alert('", "'", ref errMsg);
            if (string.IsNullOrEmpty(errMsg))
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref errMsg);

            LogManager.Error(Tag + tag + body);
            if (string.IsNullOrEmpty(errMsg))
                errMsg = StringResource.FormError;
            return errMsg;
        }

        /// <summary>
        /// Waits, then picks the form and management category by subtype name. 商铺 (shop) leads to
        /// dianpu_add and market; 仓库 or 厂房 (warehouse, factory) lead to cf_add and factory.
        /// Otherwise the choice is sell or rent by DataType. The spaced contact label marks a real
        /// form page; any other page is turned into an error and the queue moves on through
        /// PostNext.
        /// </summary>
        protected override void PostHouseData()
        {
            // Together with the sleep in SubmitPost, each post waits at least 16 seconds before
            // the network calls.
            Thread.Sleep(8000);
            string subTypeName = CurrentHouseData.SubTypeName;
            mangerUrl = "http://house.cnyw.net/user.php?ac=house_main&action=";
            if (subTypeName == "商铺" || subTypeName == "商铺")
            {
                CurUrl = "http://house.cnyw.net/user.php?ac=dianpu_add";
                mangerUrl += "market";
            }
            else if (subTypeName == "仓库" || subTypeName == "厂房")
            {
                CurUrl = "http://house.cnyw.net/user.php?ac=cf_add";
                mangerUrl += "factory";
            }
            else if ((CurrentHouseData.DataType == HouseDataType.Sell))
            {
                CurUrl = sellUrl;
                mangerUrl += "sell";
            }
            else
            {
                CurUrl = rentUrl;
                mangerUrl += "rent";
            }

            string html = PostHelper.DownloadString(CurUrl, CurUrl);
            if (html.Contains("联 系 人："))
            {
                // The form at index 2 is parsed again here; every following field is set on this
                // new curPage.
                string frmhtml = HousePostWebPage.GetFormHtmlByIndex(html, 2);
                curPage = HousePostWebPage.Create(frmhtml);
                // Each table row is matched by its label text, and the first matching branch wins.
                // Controls are picked by position within the row, so a row holding fewer inputs or
                // selects than an index used here throws.
                foreach (var tr in curPage.Form.GetElementsByTagName("tr"))
                {
                    string fieldname = null;
                    fieldname = tr.Text;
                    // Removes ordinary, no-break and ideographic spaces, and the literal "&nbsp;",
                    // from the row label. Labels such as "联 系 人：" then match the unspaced keys
                    // below.
                    fieldname = fieldname.Replace(" ", "").Replace("\u00A0", "").Replace("\u3000", "").Replace("&nbsp;", "");
                    // 类型 (type) gets 出售 for sale listings, 求购 for the 求购 subtype, and otherwise an
                    // empty text.
                    if (fieldname.Contains("类型："))
                    {
                        var nextChildren = tr.GetElementsByTagName("input");
                        string selValue = "";
                        if (CurrentHouseData.DataType == HouseDataType.Sell) selValue = "出售"; else if (subTypeName == "求购") selValue = "求购";
                        curPage.SelectRadioByNextText(nextChildren[0], selValue, 0);
                    }
                    else if (fieldname.Contains("租赁方式："))
                    {
                        var nextChildren = tr.GetElementsByTagName("input");
                        string selValue = CurrentHouseData.RentData.RentTypeString;
                        // 合租 (shared rental) is kept as it is; any other rent type becomes 求租 for
                        // the 求购 subtype, or else 出租.
                        if (selValue != "合租") { if (subTypeName == "求购") selValue = "求租"; else selValue = "出租"; }
                        curPage.SelectRadioByNextText(nextChildren[0], selValue, 0);
                    }
                    else if (fieldname.Contains("选择："))
                    {
                        var nextChildren = tr.GetElementsByTagName("input");                        
                        curPage.SelectRadioByNextText(nextChildren[0], subTypeName, 1);
                    }
                    else if (fieldname.Contains("房型："))
                    {
                        var nextChildren = tr.GetElementsByTagName("select");
                        curPage.SetSelectByText(nextChildren[0], subTypeName, 1);
                    }
                    else if (fieldname.Contains("户型："))
                    {
                        var nextChildren = tr.GetElementsByTagName("select");
                        // Fills five selects in row order from room, office, kitchen, toilet and
                        // balcony counts; a RoomCount of 2 selects the option whose text is "2".
                        curPage.SetSelectByText(nextChildren[0], CurrentHouseData.HouseType.RoomCount.ToString(), 0);
                        curPage.SetSelectByText(nextChildren[1], CurrentHouseData.HouseType.OfficeCount.ToString(), 0);
                        curPage.SetSelectByText(nextChildren[2], CurrentHouseData.HouseType.CookroomCount.ToString(), 0);
                        curPage.SetSelectByText(nextChildren[3], CurrentHouseData.HouseType.ToiletCount.ToString(), 0);
                        curPage.SetSelectByText(nextChildren[4], CurrentHouseData.HouseType.BalconyCount.ToString(), 0);
                    }
                    else if (fieldname.Contains("标题："))
                    {
                        var nextChildren = tr.GetElementsByTagName("input");
                        // The title is cut to 30 with CrawlHelper.SubString before filling; the
                        // area name below is cut to 7.
                        curPage.SetFieldValue(nextChildren[0], CrawlHelper.SubString(CurrentHouseData.Title,30));
                    }
                    else if (fieldname.Contains("房屋产权："))
                    {
                        var nextChildren = tr.GetElementsByTagName("select");
                        curPage.SetSelectByText(nextChildren[0], CurrentHouseData.Jyxz,0);
                    }
                    else if (fieldname.Contains("区域："))
                    {
                        var nextChildren = tr.GetElementsByTagName("select");
                        curPage.SetSelectByText(nextChildren[0], CurrentHouseData.Wymc, -1);
                    }
                    else if (fieldname.Contains("小区名称："))
                    {
                        var nextChildren = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(nextChildren[0], CrawlHelper.SubString(CurrentHouseData.AreaName, 7));
                    }
                    // Starts a separate if chain. A row already matched above is checked again
                    // from 地址 (address) onward, and the first match in this chain wins.
                    if (fieldname.Contains("地址："))
                    {
                        var nextChildren = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(nextChildren[0], CrawlHelper.SubString(CurrentHouseData.Address, 30));
                    }
                    else if (fieldname.Contains("楼层："))
                    {
                        var nextChildren = tr.GetElementsByTagName("input");
                        // The first input gets the listing's own floor and the second gets the
                        // building's floor count.
                        curPage.SetFieldValue(nextChildren[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                        curPage.SetFieldValue(nextChildren[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                    }
                    else if (fieldname.Contains("性别要求："))
                    {
                        var nextChildren = tr.GetElementsByTagName("input");
                        curPage.SelectRadioByNextText(nextChildren[0], CurrentHouseData.RentData.Restrict, 0);

                    }
                    else if (fieldname.Contains("价格："))
                    {
                        var nextChildren = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(nextChildren[0], CurrentHouseData.Price.ToString());
                        nextChildren = tr.GetElementsByTagName("select");
                        // When the price row also holds a unit select, it is set to 万元 (ten
                        // thousand yuan) for sales and 元/月 (yuan per month) otherwise.
                        if (nextChildren.Count > 0)
                        {
                            string pName = string.Empty;
                            if (CurrentHouseData.DataType == HouseDataType.Sell)
                                pName = "万元";
                            else
                                pName = "元/月";

                            curPage.SetFieldValue(nextChildren[0], pName);
                        }
                    }
                    else if (fieldname.Contains("租金："))
                    {
                        var nextChildren = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(nextChildren[0], CurrentHouseData.Price.ToString());
                    }
                    else if (fieldname.Contains("付租方式："))
                    {
                        var nextChildren = tr.GetElementsByTagName("select");
                        curPage.SetSelectByText(nextChildren[0], CurrentHouseData.RentData.Payment.ToString(), 7);
                    }
                    else if (fieldname.Contains("面积："))
                    {
                        var nextChildren = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(nextChildren[0], CurrentHouseData.BuildArea.ToString());
                    }
                    else if (fieldname.Contains("房龄："))
                    {
                        var nextChildren = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(nextChildren[0], CurrentHouseData.HouseAge.ToString());
                    }
                    else if (fieldname.Contains("朝向："))
                    {
                        var nextChildren = tr.GetElementsByTagName("select");
                        curPage.SetSelectByText(nextChildren[0], CurrentHouseData.ShortHouseOri, 0);
                    }
                    else if (fieldname.Contains("装修程度："))
                    {
                        var nextChildren = tr.GetElementsByTagName("input");
                        string fitment = CurrentHouseData.ShortFitmentType;
                        // Radio matching starts from the row's second input rather than the first.
                        curPage.SelectRadioByNextText(nextChildren[1], fitment, 0);
                    }
                    else if (fieldname.Contains("详细说明：") || fieldname.Contains("备注内容："))
                    {
                        var nextChildren = tr.GetElementsByTagName("textarea");
                        curPage.SetFieldValue(nextChildren[0], CurrentHouseData.Content);
                    }else if (fieldname.Contains("基本设施：")){
                         var nextChildren = tr.GetElementsByTagName("input");
                         // Ticks the checkboxes whose following text matches the listing's
                         // facilities.
                         curPage.SelectedCheckboxByNextText(nextChildren[0], CurrentHouseData.RentData.HouseHave,true);
                    }                    
                    else if (fieldname.Contains("联系人："))
                    {
                        var nextChildren = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(nextChildren[0], DisplayName);
                    }
                    else if (fieldname.Contains("联系手机："))
                    {
                        var nextChildren = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(nextChildren[0], MobileNo);
                    }
                }



                // The first picture becomes a file field named photo inside the form itself. Up to
                // six of the remaining pictures are uploaded one by one to the editor endpoint, so
                // at most seven are sent.
                List<HouseImage> listImages = CurrentHouseData.AllImages;
                if (listImages.Count > 0)
                {
                    var firstImg = new FileTextField(null, listImages[0], "photo", "image/pjpeg");
                    curPage.AddField(firstImg);
                    listImages.RemoveAt(0);
                    if (listImages.Count > 6)
                    {                       
                        listImages = listImages.GetRange(0, 6);
                    }
                    foreach (var houseImage in listImages)
                    {
                        var picData = new Dictionary<string, string>();
                        picData["Filename"] = Path.GetFileName(houseImage.LocalImage);
                        picData["Upload"] = "Submit Query";
                        string uploadUrl = "http://house.cnyw.net/editor/php/upload_json.php?dir=image";
                        var result = UploadImage(houseImage, picData, null, uploadUrl, CurUrl, "imgFile", "application/octet-stream");
                        string imgPath = string.Empty;
                        // The returned JSON URL has its backslashes removed, so "\/up\/a.jpg"
                        // becomes "/up/a.jpg". It is then appended to the fyzp field; two uploads
                        // give ",/up/a.jpg,/up/b.jpg", leading comma included.
                        if (CrawlHelper.TrySubString(result, "url\":\"", "\"", ref imgPath))
                        {
                            imgPath = imgPath.Replace("\\", "");
                            TextField imgHidden = curPage.GetFieldByName("fyzp");
                            if (imgHidden == null ||string.IsNullOrEmpty(imgHidden.FieldValue))
                            {
                                curPage.SetValue("fyzp", "," + imgPath);
                            }
                            else
                            {
                                imgHidden.FieldValue += "," + imgPath;
                            }
                        }
                    }
                }

                SubmitPost(string.Empty);
            }
            else
            {
                string errMsg = GetErrorMessage(html, "PostHouseData:");
                PostNext(errMsg);
            }
        }

        /// <summary>
        /// Waits, resolves the form action against CurUrl and sends curPage with UploadData, which
        /// carries the photo file field. An empty reply and an unrecognized reply both release any
        /// open captcha handler with true and move on through PostNext.
        /// </summary>
        private void SubmitPost(string imgCode)
        {
            Thread.Sleep(8000);
            string posturl = GetContextUrl(CurUrl, curPage.Form.GetAttributeString("action", string.Empty));
            string html = null;
            PostHelper.UploadData(posturl, CurUrl, curPage, null, ref html);
            // An empty reply closes the captcha dialog and fails the item as a network error.
            if (!string.IsNullOrEmpty(html))
            {
                // Either 发布成功 (published successfully) or the mail-notification text counts as
                // success.
                if (html.Contains("发布成功") || html.Contains("邮件信息通知"))
                {
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }

                    string refid = null;
                    // Loads the management page for the category chosen in PostHouseData and
                    // parses its form at index 3.
                    html = PostHelper.DownloadString(mangerUrl, posturl);
                    string frmhtml = HousePostWebPage.GetFormHtmlByIndex(html, 3);
                    curPage = HousePostWebPage.Create(frmhtml);

                    foreach (var tr in curPage.Form.GetElementsByTagName("tr"))
                    {
                        // Strips spaces as the field labels were stripped. The first row
                        // mentioning 出售 or 出租, matching the data type, supplies the id between
                        // "?id=" and the next "&"; refid stays null if no row matches.
                        if (tr.Text.Replace(" ", "").Replace("\u00A0", "").Replace("\u3000", "").Contains(CurrentHouseData.DataType == HouseDataType.Sell ? "出售" : "出租"))
                        {
                            CrawlHelper.TrySubString(tr.HTML, "?id=", "&",ref refid);
                            break;
                        }
                    }

                    ItemPostStop(HousePostStatus.Create(true, posturl, refid));
                }
                else
                {
                    string errMsg = GetErrorMessage(html, "SubmitPost:"); 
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
        /// Logs the body with the tag plus an extra colon, so "SubmitPost:" is logged as
        /// "CnywPost.SubmitPost::". If no alert text is found, a body under 50 characters becomes
        /// the message as it is. A longer body is parsed as HTML, and each li whose text holds a
        /// full-width "！" is added after " ，". Two such items give " ，A！ ，B！", and
        /// StringResource.FormError is used when none are found.
        /// </summary>
        private string GetErrorMessage(string body,string tag)
        {
            string errMsg = null;
            LogManager.Error(Tag + tag+":" + body);
            CrawlHelper.TrySubString(body, "alert('", "'", ref errMsg);
            if(string.IsNullOrEmpty(errMsg))
                CrawlHelper.TrySubString(body, "alert(\"", "\"",ref errMsg);
            if (string.IsNullOrEmpty(errMsg))
            {
                if(body.Length<50){
                    errMsg = body;
                }else{
                    var doc = HtmlDocument.Create(body);
                    var lis = doc.GetElementsByTagName("li");
                    foreach (var li in lis)
                    {
                        if (li.Text.Contains("！"))
                        {
                            errMsg += " ，" + li.Text.Trim();
                        }
                    }
                    if (string.IsNullOrEmpty(errMsg))
                        errMsg = StringResource.FormError;
                }
            }
            return errMsg;
        }
        #endregion

        #region DeleteHouse
        /// <summary>
        /// Returns false without a request when no id is known. Otherwise it posts the id with the
        /// delete button value and an empty picture list, and succeeds only when the reply contains
        /// 删除成功 (deleted successfully); any other reply is logged.
        /// </summary>
        protected override bool RemoteDeleteHouseData()
        {
            if (string.IsNullOrEmpty(CurDataRefId))
                return false;
            string url = "http://house.cnyw.net/user.php?ac=control&action=house_del";
            string html = string.Empty;
            var pageData = new HousePostWebPage();
            pageData.SetValue("info_id[]", CurDataRefId);
            pageData.SetValue("job_delete", "删除");
            pageData.SetValue("pic_url[]", "");
            PostHelper.PostForm(url, url, pageData, null, ref html);
            if (html.Contains("删除成功"))
            {
                return true;
            }
            else
            {
                LogManager.Error(Tag + "RemoteDeleteHouseData:" + html);
                return false;
            }
        }

        /// <summary>
        /// Turns the remote result into either a finished item or a 删除失败 (delete failed) message
        /// passed to PostNext.
        /// </summary>
        protected override void DeleteHouseData()
        {
            if (RemoteDeleteHouseData())
            {
                ItemPostStop(HousePostStatus.Create(true, "删除成功", string.Empty));
            }
            else
            {
                PostNext("删除失败");
            }
        }
        #endregion

        #endregion
    }
}
