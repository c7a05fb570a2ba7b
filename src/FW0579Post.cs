/*
 * Logs an agent account into a property-listing site and publishes one sell or rent listing per
 * call. LoginProc downloads the login form into curPage and either submits it at once through
 * SubmitLogin or first asks the user for an image code. That answer comes back through
 * InputImageCodeCallback into the same SubmitLogin. PostHouseData reuses curPage for the listing
 * form, fills it row by row by matching label text, and posts it. It then reads the manage page
 * for the new listing's link and id and uploads up to six images against that id. Results leave
 * through LoginCallback, ItemPostStop or PostNext.
 */
using Openlab.Utils.Html;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;

namespace HouseClient
{
    /// <summary>
    /// Field values are chosen by the visible label text in each table row. A row whose label
    /// matches no branch keeps the value the downloaded form already had.
    /// </summary>
    public class FW0579Post : HousePostBase
    {
        #region 实例变量

        //登录
        private string loginUrl = "http://user.0579fw.com/account/login";
        /// <summary>
        /// Prefix for every log message written here, followed by the method name and the response
        /// body.
        /// </summary>
        private string Tag = "FW0579Post.";
        /// <summary>
        /// Holds the login form from LoginProc until SubmitLogin posts it, so SubmitLogin relies on
        /// LoginProc having set it first. PostHouseData later replaces it with the listing form.
        /// </summary>
        private HousePostWebPage curPage = null;
        /// <summary>
        /// Add-new form pages: PostHouseData picks sellUrl or rentUrl by CurrentHouseData.DataType,
        /// and CheckLogin probes sellUrl.
        /// </summary>
        private string sellUrl = "http://user.0579fw.com/agency/outoldedit/0/addnew";
        private string rentUrl = "http://user.0579fw.com/agency/outrentedit/0/addnew";
        /// <summary>
        /// Listing pages read after a successful post to find the new listing's link and id, chosen
        /// by data type like the add forms.
        /// </summary>
        private string manageSellUrl = "http://user.0579fw.com/agency/outoldrefer";
        private string manageRentUrl = "http://user.0579fw.com/agency/outrentrefer";
        #endregion

        #region 初始化

        /// <summary>
        /// Gives the base class UTF-8 as the encoding for this site.
        /// </summary>
        public FW0579Post()
            : base(Encoding.UTF8)
        {

        }

        #endregion

        /// <summary>
        /// An empty download ends login at once with a network message. Otherwise the credentials
        /// go onto the parsed form, and the presence of a strcheckcode field picks the path.
        /// </summary>
        protected override void LoginProc()
        {

            var body = this.PostHelper.DownloadString(this.loginUrl);
            if (!string.IsNullOrEmpty(body))
            {
                this.curPage = HousePostWebPage.Create(body);
                this.curPage.SetValue("strusername", this.CurrentSiteUser.UserName);
                this.curPage.SetValue("struserpwd", this.CurrentSiteUser.Password);
                // needvcode is sent as "0" on both paths; the code field, when present, is filled
                // later by SubmitLogin.
                this.curPage.SetValue("needvcode", "0");
                var fieldOfImageCode = this.curPage.GetFieldByName("strcheckcode");
                if (fieldOfImageCode != null)
                {
                    // Login does not finish here; it continues only when InputImageCodeCallback is
                    // called with the user's answer. The image shown is fetched by ReGetImageCode
                    // at this moment.
                    this.UserInputImageCode(new InputImageCodeArgs(this, this.ReGetImageCode(), "请输入登录验证码"));
                }
                else
                {
                    // Without a code field the form is posted now; the empty string keeps
                    // SubmitLogin from touching strcheckcode.
                    this.SubmitLogin(string.Empty);
                }
            }
            else
            {
                this.LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// Posts curPage to its action attribute, resolved against loginUrl. It reports through
        /// LoginCallback, except for a rejected image code, which goes only to the pending
        /// image-code handler.
        /// </summary>
        private void SubmitLogin(string imgCode)
        {
            if (!string.IsNullOrEmpty(imgCode))
            {
                this.curPage.SetValue("strcheckcode", imgCode);
            }

            string body = null;
            string contextUrl = HousePostBase.GetContextUrl(this.loginUrl, this.curPage.Form.GetAttributeString("action", string.Empty));
            this.PostHelper.PostForm(contextUrl, this.loginUrl, this.curPage, null, ref body);


            if (!string.IsNullOrEmpty(body))
            {
                // Success is detected only by the substring "ok" anywhere in the response body.
                if (body.Contains("ok"))
                {
                    // The handler exists only when login came through InputImageCodeCallback. It
                    // is told the code was accepted and then cleared, so a later login cannot call
                    // it again.
                    if (this.InputImageCodeCallbackHandler != null)
                    {
                        this.InputImageCodeCallbackHandler(true, string.Empty);
                        this.InputImageCodeCallbackHandler = null;
                    }
                    // The home page is loaded only so that PostHelper.Url can be checked
                    // afterwards. A path containing "/Person/" marks an individual account, which
                    // is refused even though the site accepted the login.
                    this.PostHelper.DownloadString("http://user.0579fw.com/home/index");
                    if (this.PostHelper.Url.IndexOf("/Person/", StringComparison.InvariantCultureIgnoreCase) > -1) //个人用户
                    {
                        this.LoginCallback(false, "您是个人用户，请注册为经纪人类型");
                        return;
                    }

                    this.LoginCallback(true, string.Empty);
                }
                else if (body.Contains("验证码") && this.InputImageCodeCallbackHandler != null)
                {
                    this.InputImageCodeCallbackHandler(false, body);
                    this.InputImageCodeCallbackHandler = null;
                }
                else
                {
                    // A pending handler is first released as accepted, so that this failure is
                    // reported once, through LoginCallback with the raw body.
                    if (this.InputImageCodeCallbackHandler != null)
                    {
                        this.InputImageCodeCallbackHandler(true, string.Empty);
                        this.InputImageCodeCallbackHandler = null;
                    }
                    LogManager.Error(this.Tag + "LoginProc:" + body);

                    this.LoginCallback(false, body);
                }
            }
            else
            {
                // An empty post response is treated as a network failure, the same as an empty
                // login page.
                this.LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// Fetches a fresh verify-code image, sending the image url itself as the referrer.
        /// </summary>
        public override Image ReGetImageCode()
        {
            string url = "http://user.0579fw.com/home/verifycode";
            return this.PostHelper.GetImage(url, url, null);
        }

        /// <summary>
        /// Runs the callback on the calling thread before returning; no asynchronous fetch happens.
        /// </summary>
        public override void ReGetImageCode(System.Action<Image> callback)
        {
            callback(this.ReGetImageCode());
        }

        /// <summary>
        /// The callback is stored before submitting because SubmitLogin reads and then clears
        /// InputImageCodeCallbackHandler to report the result.
        /// </summary>
        public override void InputImageCodeCallback(string imageCode, System.Action<bool, string> callback)
        {
            this.InputImageCodeCallbackHandler = callback;
            this.SubmitLogin(imageCode);
        }

        /// <summary>
        /// Passes the sell form url and the "小区名称：" label, the same label PostHouseData uses for
        /// the community field, to the base CheckLogin.
        /// </summary>
        public override bool CheckLogin()
        {
            return this.CheckLogin(this.sellUrl, "小区名称：");
        }

        protected override void PostHouseData()
        {
            // Fixed 8-second wait; together with the 12-second wait before the submit, each
            // listing takes at least 20 seconds.
            Thread.Sleep(8000);
            this.CurUrl = this.CurrentHouseData.DataType == HouseDataType.Sell ? this.sellUrl : this.rentUrl;
            var body = this.PostHelper.DownloadString(this.CurUrl, this.CurUrl);
            if (!string.IsNullOrEmpty(body))
            {
                // The listing-number label is the sign that the real form loaded. Any other page
                // is handled as an error page below.
                if (body.Contains("房源编号："))
                {
                    this.curPage = HousePostWebPage.Create(body);
                    // Each row is handled by the first label in this else-if chain that it
                    // contains. For example, a row holding both "价格说明：" and "面积：" is filled as an
                    // area row. Every branch indexes ctrls directly, so a matched row must contain
                    // the expected inputs or selects.
                    foreach (var row in this.curPage.Form.GetElementsByTagName("tr"))
                    {
                        string rowText = row.Text;
                        if (rowText.Contains("房源编号："))
                        {
                            var ctrls = row.GetElementsByTagName("input");
                            this.curPage.SetFieldValue(ctrls[0], this.CurrentHouseData.UserDefineCode);
                        }
                        else if (rowText.Contains("小区名称："))
                        {
                            var ctrls = row.GetElementsByTagName("input");
                            this.curPage.SetFieldValue(ctrls[0],
                                this.CurrentHouseData.AreaName);
                        }
                        else if (rowText.Contains("房屋类型："))
                        {
                            var ctrls = row.GetElementsByTagName("select");
                            this.curPage.SetSelectByText(ctrls[0],
                                this.CurrentHouseData.SubTypeName, 1);
                        }
                        else if (rowText.Contains("房屋结构："))
                        {
                            var ctrls = row.GetElementsByTagName("select");
                            this.curPage.SetSelectByText(ctrls[0],
                                this.CurrentHouseData.Jzjg, 1);
                        }
                        else if (rowText.Contains("面积："))
                        {
                            var ctrls = row.GetElementsByTagName("input");
                            this.curPage.SetFieldValue(ctrls[0],
                            this.CurrentHouseData.BuildArea.ToString());
                        }
                        else if (rowText.Contains("价格说明：") || rowText.Contains("价格：") || rowText.Contains("月租"))
                        {
                            var ctrls = row.GetElementsByTagName("input");
                            this.curPage.SetFieldValue(ctrls[0],
                            this.CurrentHouseData.Price.ToString());
                        }
                        else if (rowText.Contains("户型：") || rowText.Contains("套型："))
                        {
                            var ctrls = row.GetElementsByTagName("select");
                            var houseType = this.CurrentHouseData.HouseType;
                            // Counts are turned into option text by
                            // CrawlHelper.CovertIntToToUpper. The four selects are taken as rooms,
                            // offices, toilets and kitchens, so the row needs at least four
                            // selects.
                            this.curPage.SetSelectByText(ctrls[0], CrawlHelper.CovertIntToToUpper(houseType.RoomCount), 0);
                            this.curPage.SetSelectByText(ctrls[1], CrawlHelper.CovertIntToToUpper(houseType.OfficeCount), -1);
                            this.curPage.SetSelectByText(ctrls[2], CrawlHelper.CovertIntToToUpper(houseType.ToiletCount), -1);
                            this.curPage.SetSelectByText(ctrls[3], CrawlHelper.CovertIntToToUpper(houseType.CookroomCount), -1);
                        }
                        else if (rowText.Contains("权属："))
                        {
                            // Land type and ownership are always set to fixed texts, never taken
                            // from the house data.
                            var ctrls = row.GetElementsByTagName("select");
                            this.curPage.SetSelectByText(ctrls[0],
                            "出让土地", 1);

                            this.curPage.SetSelectByText(ctrls[1],
                                "个人产权", 1);
                        }
                        else if (rowText.Contains("朝向："))
                        {
                            var ctrls = row.GetElementsByTagName("select");
                            this.curPage.SetSelectByText(ctrls[0],
                                this.CurrentHouseData.ShortHouseOri, 1);
                        }
                        else if (rowText.Contains("装修情况："))
                        {
                            var ctrls = row.GetElementsByTagName("select");
                            string ganjiFitmentType = null;
                            // Only "简" is renamed, to "一般装修"; every other short fitment text is
                            // matched against the options unchanged.
                            switch (this.CurrentHouseData.ShortGanjiFitmentType)
                            {
                                case "简":
                                    ganjiFitmentType = "一般装修";
                                    break;
                                default:
                                    ganjiFitmentType = this.CurrentHouseData.ShortGanjiFitmentType;
                                    break;
                            }
                            this.curPage.SetSelectByText(ctrls[0],
                            ganjiFitmentType, 1);
                        }
                        else if (rowText.Contains("房屋楼层："))
                        {
                            var ctrls = row.GetElementsByTagName("input");
                            // ProFloor goes into the first input and FloorNum into the second.
                            this.curPage.SetFieldValue(ctrls[0],
                                this.CurrentHouseData.HouseFloor.ProFloor.ToString());
                            this.curPage.SetFieldValue(ctrls[1],
                                this.CurrentHouseData.HouseFloor.FloorNum.ToString());
                        }
                        else if (rowText.Contains("设备说明："))
                        {
                            var ctrls = row.GetElementsByTagName("input");
                            // Checkboxes are ticked from RentData.HouseHave for both sell and rent
                            // listings.
                            this.curPage.SelectedCheckboxByValues(ctrls[0],
                                this.CurrentHouseData.RentData.HouseHave);
                        }
                        else if (rowText.Contains("房源标题："))
                        {
                            var ctrls = row.GetElementsByTagName("input");
                            this.curPage.SetFieldValue(ctrls[0],
                                CrawlHelper.SubString(CurrentHouseData.Title, 20)); 
                            //标题限制20个字符
                        }
                        else if (rowText.Contains("域："))
                        {
                            var ctrls = row.GetElementsByTagName("select");
                            var wymc = this.CurrentHouseData.Wymc;
                            // "婺城" is replaced by "市区" before matching. Only the last select in
                            // the row is set, so any earlier selects there keep their loaded
                            // values.
                            if (this.CurrentHouseData.Wymc == "婺城")
                            {
                                wymc = "市区";
                            }
                            this.curPage.SetSelectByText(ctrls[ctrls.Count - 1],
                                wymc, 1);
                        }
                        else if (rowText.Contains("备注："))
                        {
                            var ctrls = row.GetElementsByTagName("textarea");
                            // The description is prefixed with the contact mobile number and an
                            // HTML line break.
                            this.curPage.SetFieldValue(ctrls[0],
                                "联系电话：" + this.MobileNo + "<br />" + this.CurrentHouseData.Content);

                        }
                    }

                    // txtContent is set by name after the row loop, with ContentText cut to 300
                    // characters.
                    this.curPage.SetValue("txtContent", CrawlHelper.SubString(CurrentHouseData.ContentText, 300));//内部介绍

                    var contextUrl = HousePostBase.GetContextUrl(this.CurUrl, this.curPage.Form.GetAttributeString("action", string.Empty));
                    // Removing Submit5 keeps that field out of the posted form.
                    this.curPage.Remove("Submit5");
                    Thread.Sleep(12000);
                    // The form is posted to its action resolved against the add page, which is
                    // also sent as the referrer.
                    this.PostHelper.PostForm(contextUrl, this.CurUrl, this.curPage, null, ref body);
                    if (!string.IsNullOrEmpty(body))
                    {
                        // As with login, success is only the substring "ok" in the response.
                        if (body.Contains("ok"))
                        {
                            this.CurUrl = this.CurrentHouseData.DataType == HouseDataType.Sell ? this.manageSellUrl : this.manageRentUrl;
                            body = this.PostHelper.DownloadString(this.CurUrl);

                            string url = null;
                            string refId = null;
                            var htmlDoc = HtmlDocument.Create(body);
                            // The first anchor whose href holds both "detail-" and "id=", or ends
                            // in ".html", is taken as the posted listing. Later links are not
                            // examined.
                            foreach (var link in htmlDoc.GetElementsByTagName("a"))
                            {
                                contextUrl = link.GetAttributeString("href", string.Empty);
                                if (!string.IsNullOrEmpty(contextUrl) && ((contextUrl.Contains("detail-") && contextUrl.Contains("id=")) || contextUrl.EndsWith(".html")))
                                {
                                    url = HousePostBase.GetContextUrl(this.CurUrl, contextUrl);
                                    // For an .html link the id is cut from the href between '/'
                                    // and '.' by HouseIdHelper.Substring. Otherwise it is read
                                    // from the "id" query parameter.
                                    if (contextUrl.EndsWith(".html"))
                                    {
                                        refId = HouseIdHelper.Substring(contextUrl, '/', '.');
                                    }
                                    else
                                    {
                                        refId = HouseHelper.Instance.GetUrlParamByName(contextUrl, "id");
                                    }
                                    break;
                                }
                            }

                            // Images are uploaded only when an id was found. Without one the post
                            // still ends as successful, with a null refId and possibly a null url.
                            if (!string.IsNullOrEmpty(refId))
                            {
                                string picId = string.Empty;
                                string mod = this.CurrentHouseData.DataType == HouseDataType.Sell ? "OutOld" : "OutRent";
                                try
                                {
                                    var images = this.CurrentHouseData.AllImages;
                                    // At most the first six images are sent; the list from
                                    // AllImages is narrowed with GetRange, not filtered.
                                    if (images.Count > 6)
                                    {
                                        images = images.GetRange(0, 6);
                                    }
                                    string uploadUrl = "http://user.0579fw.com/Agency/" + mod + "Upload/" + refId + "/" + mod;
                                    // Rent uploads use a lower-case path instead of the one built
                                    // from mod.
                                    if (this.CurrentHouseData.DataType == HouseDataType.Rent)
                                    {
                                        uploadUrl = "http://user.0579fw.com/agency/outrentupload/" + refId + "/outrent";
                                    }

                                    foreach (var image in images)
                                    {
                                        var fileInfo = new FileInfo(image.LocalImage);
                                        var data = new Dictionary<string, string>();
                                        // Only name and size change between images; the other form
                                        // values are fixed.
                                        data["uid"] = "123";
                                        data["id"] = "WU_FILE_0";
                                        data["name"] = Path.GetFileName(image.LocalImage);
                                        data["type"] = "image/jpeg";
                                        data["size"] = fileInfo.Length.ToString();
                                        data["lastModifiedDate"] = "Mon Jul 14 2014 19:20:06 GMT+0800 (北京时间)";
                                        var uploadBody = this.UploadImage(image, data, null, uploadUrl, this.CurUrl, "upfile", "image/jpeg");
                                        if (!string.IsNullOrEmpty(uploadBody))
                                        {
                                            // picId is read once, after the first upload that
                                            // returns a body. The upload page is fetched and the
                                            // text between "ajaxFormGet('" and "','delete'" is cut
                                            // out, and later images skip this step.
                                            if (string.IsNullOrEmpty(picId))
                                            {
                                                body = this.PostHelper.DownloadString(uploadUrl, uploadUrl);
                                                CrawlHelper.TrySubString(body, "ajaxFormGet('", "','delete'", ref picId);
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    // Any exception during uploads, such as a missing local file,
                                    // is logged and swallowed, so the listing is still reported as
                                    // posted.
                                    LogManager.Error(Tag + "UploadImageError");
                                }

                                // When a picture id was found, an XMLHttpRequest-style GET asks
                                // the site to mark it as default. Its response is not checked.
                                if (!string.IsNullOrEmpty(picId))
                                {
                                    string setDefaultUrl = "http://user.0579fw.com/agency/" + mod + "upload/" + refId + "/" + mod + "?pid=" + picId + "&pact=default&_=1415775191342";
                                    //setdefault
                                    var header = new Dictionary<string, string>();
                                    header["X-Requested-With"] = "XMLHttpRequest";

                                    var headers = string.Empty;

                                    this.PostHelper.DownloadString(setDefaultUrl, this.CurUrl, header, out body, out headers);
                                }
                            }


                            // Success is reported with whatever url and refId the manage page
                            // gave, either of which may be null.
                            this.ItemPostStop(HousePostStatus.Create(true, url, refId));
                        }
                        else
                        {
                            LogManager.Error(this.Tag + "PostHouseData 2:" + body);
                            // The raw response body becomes the PostNext message.
                            this.PostNext(body);
                        }
                    }
                    else
                    {
                        this.PostNext("请确认网络连接是否正确，并且检查服务是否打开");
                    }
                }
                else
                {
                    LogManager.Error(this.Tag + "PostHouseData:" + body);
                    // The message is the trimmed text of the element with id "Label2" when present
                    // and non-empty, else the shared FormError text.
                    var htmlDoc = HtmlDocument.Create(body);
                    string error = null;
                    var lbErrorMessage = htmlDoc.GetElementById("Label2");
                    if (lbErrorMessage != null)
                    {
                        error = lbErrorMessage.Text.Trim();
                    }

                    if (string.IsNullOrEmpty(error))
                    {
                        error = StringResource.FormError;
                    }

                    this.PostNext(error);
                }
            }
            else
            {
                this.PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }
    }
}
