/*
 * Automates one account on a housing-listing website: it logs in, fills and uploads a sell or rent
 * listing with up to six photos, and deletes or refreshes an existing listing by its site id. The
 * base class drives the flow through LoginProc, PostHouseData, DeleteHouseData and
 * RefreshHouseData, and it receives outcomes through LoginCallback, ItemPostStop, PostNext and
 * DoNext. curPage is the shared form state. LoginProc or PostHouseData parse a page form into it
 * and fill it, and then SubmitLogin or SubmitPost send it, so each submit must follow its matching
 * fill. When a code prompt is answered, InputImageCodeCallback sends the answer to the login or to
 * the listing submit, depending on _isLogin.
 */
using Openlab.Utils.Html;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace HouseClient
{
    public class QzfclmPost : HousePostBase
    {
        /// <summary>
        /// The base class is given the GB2312 encoding for the site's pages. The two save URL
        /// fields are left unassigned here.
        /// </summary>
        public QzfclmPost() : base(Encoding.GetEncoding("GB2312")) {
            loginUrl = "http://www.qzfclm.com/user/login.php";
            curPage = null;
            Tag = @"QzfclmPost.";
            sellUrl = "http://www.qzfclm.com/user/cs_add.php?houtaititle=发布出售信息";
            rentUrl = "http://www.qzfclm.com/user/cz_add.php?houtaititle=发布出租信息";

            yzmName = null;
        }

        /// <summary>
        /// Holds the form currently being filled and sent. It is replaced when the login page is
        /// loaded, when a listing form is loaded and when a listing is refreshed, so it carries no
        /// state from one operation to the next.
        /// </summary>
        HousePostWebPage curPage;

        string loginUrl;
        string rentUrl;
        string sellSaveUrl;
        string sellUrl;
        string rentSaveUrl;

        string Tag;
        /// <summary>
        /// PostHouseData resets this to null before each post. While it stays null, the listing is
        /// submitted at once; otherwise the user is asked for a code first.
        /// </summary>
        string yzmName;

        /// <summary>
        /// The session counts as valid when the sell page contains the "information category"
        /// label. PostHouseData checks the same marker before it fills the form.
        /// </summary>
        public override bool CheckLogin() {
            return CheckLogin(sellUrl, "信息类别：");
        }

        /// <summary>
        /// The callback is stored so that SubmitLogin or SubmitPost can report to it and then clear
        /// it. A code entered before login completes goes to the login form. A code entered after
        /// that goes to the listing submit, with an empty house id.
        /// </summary>
        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback) {
            InputImageCodeCallbackHandler = callback;
            if (_isLogin == false)
            {
                SubmitLogin(imageCode);
            }
            else
            {
                SubmitPost(imageCode, string.Empty);
            }
        }

        /// <summary>
        /// Downloads the login page and builds curPage from the form at index 1. If no form is
        /// found, the failure is reported as a network problem and nothing is submitted.
        /// </summary>
        protected override void LoginProc()
        {
            var body = PostHelper.DownloadString(loginUrl);
            var form = HousePostWebPage.GetFormHtmlByIndex(body, 1);
            if (!string.IsNullOrEmpty(form))
            {
                curPage = HousePostWebPage.Create(form);
                curPage.SetValue("username", CurrentSiteUser.UserName);
                curPage.SetValue("password", CurrentSiteUser.Password);
                curPage.SetValue("savetime", "0");

                // The image-button fields are sent with fixed values, as the form's own submit
                // button would send them.
                curPage.SetValue("imageField1.x", "117");
                curPage.SetValue("imageField1.y", "21");

                // The user is asked for a code only when the form has a TextBCheckCode field. The
                // answer comes back through InputImageCodeCallback to SubmitLogin.
                if(curPage.GetFieldByName("TextBCheckCode") != null)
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

        public override Image ReGetImageCode() {
            string imgUrl = "";

            return PostHelper.GetImage(imgUrl, this.loginUrl, null);
        }

         /// <summary>
         /// Tries three patterns in order and keeps the first non-empty match: alert with single
         /// quotes, alert with double quotes, then a 'msg':'…' pair. For example, a body holding
         /// alert('密码错误') yields 密码错误. The whole body is logged in every case, and
         /// StringResource.FormError is returned when nothing matches.
         /// </summary>
         private string GetErrorMsg(string body, string tag)
         {
            string errorMsg = null;
            if (string.IsNullOrEmpty(errorMsg)) CrawlHelper.TrySubString(body, "alert('", "'", ref errorMsg);
            if (string.IsNullOrEmpty(errorMsg)) CrawlHelper.TrySubString(body, "alert(\"", "\"", ref errorMsg);
            if (string.IsNullOrEmpty(errorMsg)) CrawlHelper.TrySubString(body, "'msg':'", "'", ref errorMsg);

            LogManager.Error(Tag + tag + body);

            if(string.IsNullOrEmpty(errorMsg))
            {
                errorMsg = StringResource.FormError;
            }

            return errorMsg;
         }

        /// <summary>
        /// The code field is set only when a code was entered, so a form without a code prompt is
        /// sent as it was filled.
        /// </summary>
        private void SubmitLogin(string imgCode)
        {
            if(!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue("TextBCheckCode", imgCode);
            }

            // checklogin.php is resolved against the login page's context, and the post sends the
            // login page as the referrer.
            string url = GetContextUrl(loginUrl, @"checklogin.php");
            string body = string.Empty;

			// Redirects are off for the login post alone, so that PostHelper.Url shows the redirect
			// target instead of the followed page. Login counts as successful if the body has the
			// member-centre heading or the target is "index.php".
			PostHelper.BrowseModel.Redirect = false;
			PostHelper.PostForm(url, loginUrl, curPage, null, ref body);
			PostHelper.BrowseModel.Redirect = true;
            if (body.Contains(@"会员中心首页") || PostHelper.Url == "index.php")
            {
                if(PostHelper.Url == "index.php")
                {
                    // Only the redirect case copies cookies by hand, because the Set-Cookie header
                    // sits on the redirect response, which was not followed.
                    GetLoginCookie();
                }
                // The waiting code callback is notified once and then cleared, so a later prompt
                // cannot reuse a stale handler.
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                // The user index page is loaded with CurUrl as referrer before success is
                // reported. The downloaded body is not examined.
                body = PostHelper.DownloadString(GetContextUrl(loginUrl, "/user/index.php"), CurUrl);
                LoginCallback(true, string.Empty);
            }
            else
            {
                // A failed login is reported with the message parsed from the response, or with
                // FormError.
                string errorMsg = GetErrorMsg(body, @"LoginProc:");
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                LoginCallback(false, errorMsg);
            }
        }

        /// <summary>
        /// Parses the Set-Cookie header of the last response against its host. Each cookie's domain
        /// is rewritten to the site's dotted parent domain so that it applies across the site's
        /// hosts. A cookie whose name already exists in the store has its value updated. Any other
        /// cookie is added with path "/".
        /// </summary>
        protected void GetLoginCookie()
        {
            foreach (System.Net.Cookie ck in PostHelper.GetCookiesFromReponseHeadEx(PostHelper.BrowseModel.Response.Headers["Set-Cookie"],
                PostHelper.BrowseModel.Response.ResponseUri.Host))
            {
                ck.Domain = ".qzfclm.com";
                var oldCk = PostHelper.FindCookie("http://www.qzfclm.com", ck.Name);
                if (oldCk == null)
                {
                    PostHelper.SetCookie(new System.Net.Cookie(ck.Name, ck.Value, "/", ck.Domain));
                }
                else
                {
                    oldCk.Value = ck.Value;
                }
            }
        }


        /// <summary>
        /// The form is loaded from CurUrl, and SubmitPost later derives its endpoint and referrer
        /// from the same CurUrl. That is why CurUrl is set first.
        /// </summary>
        protected override void PostHouseData()
        {
            if (CurrentHouseData.DataType == HouseDataType.Sell)
                CurUrl = sellUrl;
            else
                CurUrl = rentUrl;

            // Every post starts without a pending code field, so the listing is submitted directly
            // unless yzmName is set again.
            yzmName = null;
            var body = PostHelper.DownloadString(CurUrl, "http://www.qzfclm.com/user/index.php");
            if (!string.IsNullOrEmpty(body))
            {
                // Without the "information category" label the page is taken as an error page, and
                // its message is parsed by GetErrorMessage.
                if (body.Contains(@"信息类别："))
                {
                    var form = HousePostWebPage.GetFormHtmlByIndex(body, 1);
                    curPage = HousePostWebPage.Create(form);

                    string text = string.Empty;
                    // Every table row of the form is scanned, and its text is normalized by
                    // removing ordinary spaces, no-break spaces (U+00A0) and ideographic spaces
                    // (U+3000), so that a label such as "详细 地址：" still matches. Because each
                    // branch ends with continue, a row holding several labels is handled only by
                    // the earliest check in this order.
                    foreach (var tr in curPage.Form.GetElementsByTagName("tr"))
                    {
                        text = tr.Text;
                        text = text.Replace(@" ", "").Replace("\u00A0", "").Replace("\u3000", "");
                        if (text.Contains(@"详细地址："))
                        {
                            // Only the address row checks its element counts. The other rows
                            // assume that the expected select or input exists and index it
                            // directly.
                            var selects = tr.GetElementsByTagName("select");
                            if (selects.Count > 0)
                                curPage.SetSelectByText(selects[0], CurrentHouseData.Wymc, 1);

                            var inputs = tr.GetElementsByTagName("input");
                            if (inputs.Count > 0)
                            {
                                // The address is passed through CrawlHelper.SubString with a limit
                                // of 40.
                                curPage.SetFieldValue(inputs[0], CrawlHelper.SubString(CurrentHouseData.Address, 40));
                            }

                            continue;
                        }
                        if (text.Contains(@"是否合租："))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            string shareValue = string.Empty;
                            if (CurrentHouseData.RentData.RentType == RentType.Whole)
                                shareValue = "1";
                            else
                                shareValue = "0";
                            curPage.SelectedRadioByValue(inputs[0], shareValue, 0);
                            continue;
                        }
                        if (text.Contains(@"房源编号："))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.UserDefineCode);
                            continue;
                        }
                        if (text.Contains(@"房屋类型："))
                        {
                            var selects = tr.GetElementsByTagName("select");
                            curPage.SetSelectByText(selects[0], CurrentHouseData.SubTypeName,0);
                            continue;
                        }
                        if (text.Contains(@"房屋户型："))
                        {
                            var selects = tr.GetElementsByTagName("select");
                            string layoutText = string.Empty;
                            // Builds the layout option text from CovertIntToToUpper. For example,
                            // RoomCount 3 and OfficeCount 2 give
                            // CovertIntToToUpper(3)+"室"+CovertIntToToUpper(2)+"厅". With
                            // OfficeCount 0 the hall part is left out. The row must hold three
                            // selects, for layout, toilets and balconies.
                            layoutText = CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.RoomCount) + "室";
                            if (CurrentHouseData.HouseType.OfficeCount > 0)
                                layoutText = layoutText + CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.OfficeCount) + "厅";
                            curPage.SetSelectByText(selects[0], layoutText,0) ;
                            curPage.SetSelectByText(selects[1], CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.ToiletCount),0);
                            curPage.SetSelectByText(selects[2], CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.BalconyCount),0);
                            continue;
                        }
                        if (text.Contains(@"房屋面积："))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.BuildArea.ToString());
                            continue;
                        }
                        // The garage area and the stilt-floor area below are always sent as "0",
                        // whatever the house data holds.
                        if (text.Contains(@"车库面积："))
                        {
                            var inputs = tr.GetElementsByTagName("input");

                            curPage.SetFieldValue(inputs[0], "0");
                            continue;
                        }
                        if (text.Contains(@"架空层面积："))
                        {
                            var inputs = tr.GetElementsByTagName("input");

                            curPage.SetFieldValue(inputs[0], "0");
                            continue;
                        }
                        // Both the sell price label and the rent label match here, so one branch
                        // fills the price on either form.
                        if (text.Contains(@"出售价格：") || text.Contains(@"租金："))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.Price.ToString());
                            continue;
                        }
                        if (text.Contains(@"付款方式："))
                        {
                            var selects = tr.GetElementsByTagName("select");
                            if (CurrentHouseData.DataType == HouseDataType.Sell)
                            {
                                curPage.SetSelectByText(selects[0], CurrentHouseData.RentData.Payment.ToString(),0);
                            }
                            else
                            {
                                string payText = "";
                                // Rent payment is bucketed by PayNum. A value of 1 or less maps to
                                // monthly, 2–3 to quarterly, 4–6 to half-yearly and anything
                                // larger to yearly. For example, PayNum 4 gives "半年付".
                                if (CurrentHouseData.RentData.Payment.PayNum <= 1)
                                    payText = "月付";
                                else if (CurrentHouseData.RentData.Payment.PayNum <= 3)
                                    payText = "季付";
                                else if (CurrentHouseData.RentData.Payment.PayNum <= 6)
                                    payText = "半年付";
                                else
                                    payText = "年付";
                                curPage.SetSelectByText(selects[0], payText, 0);
                            }

                            continue;
                        }
                        if (text.Contains(@"产权性质："))
                        {
                            var inputs = tr.GetElementsByTagName("input");

                            curPage.SelectedRadioByValue(inputs[0], CurrentHouseData.Privilege);
                            continue;
                        }
                        if (text.Contains(@"建成年份："))
                        {
                            var inputs = tr.GetElementsByTagName("input");

                            curPage.SetFieldValue(inputs[0], CurrentHouseData.HouseAge.ToString());
                            continue;
                        }
                        if (text.Contains(@"使用年限："))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            continue;
                        }
                        if (text.Contains(@"房屋性质："))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            curPage.SelectedRadioByValue(inputs[0], CurrentHouseData.Jyxz);
                            continue;
                        }
                        if (text.Contains(@"装修程度："))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            string val = CurrentHouseData.ShortGanjiFitmentType;
                            // The short fitment code is mapped to the site's option values, for
                            // example "精" becomes "新". A code with no case is passed through
                            // unchanged.
                            switch (val)
                            {
                                case "毛":
                                    val = "无";
                                    break;
                                case "简":
                                    val = "一般";
                                    break;
                                case "中":
                                    val = "中档";
                                    break;
                                case "精":
                                    val = "新";
                                    break;
                                case "豪":
                                    val = "高档装修";
                                    break;
                            }

                            curPage.SetSelectByValue(inputs[0], val,0);
                            continue;
                        }
                        if (text.Contains(@"房屋结构："))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            curPage.SelectedRadioByValue(inputs[0], CurrentHouseData.Jzjg);
                            continue;
                        }
                        if (text.Contains(@"楼层："))
                        {
                            // The floor row holds three selects, filled in order with FloorNum,
                            // ProFloor and the short orientation text.
                            var selects = tr.GetElementsByTagName("select");
                            
                            curPage.SetSelectByText(selects[0], CurrentHouseData.HouseFloor.FloorNum.ToString(), 0);
                            curPage.SetSelectByText(selects[1], CurrentHouseData.HouseFloor.ProFloor.ToString(), 0);
                            curPage.SetSelectByText(selects[2], CurrentHouseData.ShortHouseOri, 0);
                            continue;
                        }
                        if (text.Contains(@"有效天数："))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            // The validity period is always set to the radio whose value is "30".
                            curPage.SelectedRadioByValue(inputs[0], "30");
                            continue;
                        }
                        if (text.Contains(@"基础设施："))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            curPage.SelectedCheckboxByValues(inputs[0], CurrentHouseData.RentData.HouseHave, false);
                            continue;
                        }
                        if (text.Contains(@"设备情况："))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            curPage.SelectedCheckboxByValues(inputs[0], CurrentHouseData.RentData.HouseHave, false);
                            continue;
                        }
                        if (text.Contains(@"周边配套："))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            // The nearby-facilities checkboxes come from this fixed list, not from
                            // the house data.
                            List<string> facilities = new List<string>(new string[] { "银行" ,"商场","学校","银行"});
                            curPage.SelectedCheckboxByValues(inputs[0],facilities);
                            continue;
                        }
                        if (text.Contains(@"详细备注："))
                        {
                            var textareas = tr.GetElementsByTagName("textarea");
                            // The description text is passed through CrawlHelper.SubString with a
                            // limit of 60.
                            curPage.SetFieldValue(textareas[0], CrawlHelper.SubString(CurrentHouseData.ContentText, 60));
                            continue;
                        }
                        if (text.Contains(@"联系人："))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], DisplayName);
                            continue;
                        }
                        if (text.Contains(@"联系电话："))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            // The telephone goes into the second input of this row, not the first.
                            curPage.SetFieldValue(inputs[1], HouseGlobal.CurrentUser.Telephone);
                            continue;
                        }
                        if (text.Contains(@"手机号码："))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], MobileNo);
                            continue;
                        }
                        if (text.Contains(@"电子邮箱："))
                        {
                            var inputs = tr.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], HouseGlobal.CurrentUser.Email);
                            continue;
                        }
                    }
					// At most the first six images are attached. For example, eight images give
					// fields pic1 to pic6 from images 0 to 5. Each field carries the image's file
					// name as its form value, with content type image/pjpeg.
					List<HouseImage> postedImages = CurrentHouseData.AllImages;



					if (postedImages.Count > 6)
					{
						postedImages = postedImages.GetRange(0, 6);
					}

					int imageIndex = 1;

					foreach (HouseImage img in postedImages)
					{
						Dictionary<string, string> paramList = new Dictionary<string, string>();
						paramList.Add("pic" + imageIndex.ToString(), Path.GetFileName(img.LocalImage));

						FileTextField field = new FileTextField(paramList, img, "pic" + imageIndex.ToString(), "image/pjpeg");
						curPage.AddField(field);
						imageIndex++;
					}
					// With no code field pending, the listing is submitted at once with an empty
					// house id. Otherwise submission waits until the user's answer arrives through
					// InputImageCodeCallback.
					if (string.IsNullOrEmpty(yzmName))
					{
						SubmitPost(string.Empty, string.Empty);
					}
					else
					{
						this.UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入发布验证码"));
					}
				}
                else
                {
                    var errorMsg = GetErrorMessage(body, @"PostHouseData:");
                    PostNext(errorMsg);
                }
            }
           else
            {
                // An empty download is reported as a network problem, and the queue moves on
                // through PostNext.
                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
                return;
            }
        }

        /// <summary>
        /// Logs the body first and then looks for a message in this order: a single-quoted alert, a
        /// double-quoted alert, then the text inside a success font tag. A body shorter than 50
        /// characters is returned as it is, even when empty, and skips the FormError fallback.
        /// </summary>
        private string GetErrorMessage(string body, string tag)
        {
            string errorMsg = null;
            LogManager.Error(Tag + tag + @":" + body);
            CrawlHelper.TrySubString(body, @"alert('", "'", ref errorMsg);

            if (string.IsNullOrEmpty(errorMsg))
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref errorMsg);

            if (string.IsNullOrEmpty(errorMsg))
                CrawlHelper.TrySubString(body, "<font class='success'>", "</font>", ref errorMsg);

            if(string.IsNullOrEmpty(errorMsg))
            {
                if(body.Length < 50)
                {
                    errorMsg = body;
                }
                else
                {
                    // For a longer body, the message is the text of the first row after the row
                    // containing "操作失败", with "系统消息" removed. For example, rows "操作失败" then "系统消息
                    // 标题不能为空" give "标题不能为空" after trimming.
                    HtmlDocument doc = HtmlDocument.Create(body);
                    List<HtmlElement> trs = doc.GetElementsByTagName("tr");

                    bool errShow = false;
                    foreach(HtmlElement tr in trs)
                    {
                        string errText = tr.Text;
                        errText = errText.Replace(@" ", "").Replace("\u00A0", "").Replace("\u3000", "");
 
                        if(errText.Contains("操作失败"))
                        {
                            errShow = true;
                            continue;
                        }

                        if( errShow == true )
                        {
                            errorMsg = tr.Text.Trim().Replace("系统消息", "");
                            break;
                        }
                    }

                    if (string.IsNullOrEmpty(errorMsg))
                    {
                        errorMsg = StringResource.FormError;
                    }
                }

            }

            return errorMsg;
        }

        private void SubmitPost(string imgCode, string houseId)
        {
            // The submit endpoint is cs_addup.php for a sale or cz_addup.php for a rental,
            // resolved against CurUrl. UploadImages sends curPage, including the pic file fields,
            // with CurUrl as referrer.
            string url = GetContextUrl(CurUrl, CurrentHouseData.DataType == HouseDataType.Sell ? @"cs_addup.php" : @"cz_addup.php");

            string body = null;

            PostHelper.UploadImages(url, CurUrl, curPage, null, ref body);

            if (!string.IsNullOrEmpty(body))
            {
                var succSign = CurrentHouseData.DataType == HouseDataType.Sell ? @"信息发布成功" : "信息发布成功";
                if (body.Contains(succSign))
                {
                    // After the success text is found, the code waits 200 ms and then reads the
                    // management list for the listing just posted.
                    System.Threading.Thread.Sleep(200);
                    var urlPath = GetContextUrl(CurUrl, CurrentHouseData.DataType == HouseDataType.Sell ? @"cs_manage.php?houtaititle=管理出售信息" : @"cz_manage.php?houtaititle=管理出租信息");
                    body = PostHelper.DownloadString(urlPath, url);
                    // The site id is taken only when the list contains the listing's
                    // UserDefineCode. It is read from the edit link between "cs_up.php?id=" (or
                    // cz_up) and "&". For example, "cs_up.php?id=1234&page=1" gives 1234.
                    // Otherwise houseId keeps the value passed in.
                    if (body.Contains(CurrentHouseData.UserDefineCode))
                    {
                        CrawlHelper.TrySubString(body, CurrentHouseData.DataType == HouseDataType.Sell ? @"cs_up.php?id=" : @"cz_up.php?id=", @"&", ref houseId);
                    }

                    ItemPostStop(HousePostStatus.Create(true, urlPath, houseId));
                }
                else
                {
                    var errorMsg = GetErrorMessage(body, @"SubmitPost:");
                    // When no message could be parsed, a response containing "body" is shown as
                    // the whole response text.
                    if (errorMsg == StringResource.FormError && body.IndexOf(@"body") > -1)
                        errorMsg = body;
                    // The code callback is notified and cleared before the failure is passed on,
                    // just as in SubmitLogin.
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }
                    PostNext(errorMsg);
                }
            }
            else
            {
                // An empty response is not parsed for an error. The flow simply continues through
                // DoNext.
                DoNext();
            }
        }

        /// <summary>
        /// Deletes the listing whose site id is CurDataRefId, using cs_del.php for a sale and
        /// cz_del.php for a rental. An empty form is posted with the URL as its own referrer.
        /// </summary>
        protected override void DeleteHouseData()
        {
            string url = string.Empty;

            if (CurrentHouseData.DataType == HouseDataType.Sell)
                url = "http://www.qzfclm.com/user/cs_del.php?id=" + CurDataRefId;
            else
                url = "http://www.qzfclm.com/user/cz_del.php?id=" + CurDataRefId;

            string body = string.Empty;

            var page = new HousePostWebPage();
            PostHelper.PostForm(url, url, page, null, ref body);

            // Success is recognized only by the "删除成功" text. Any other response is reported as the
            // fixed "删除失败" message, without parsing.
            if (body.Contains(@"删除成功"))
            {
                ItemPostStop(HousePostStatus.Create(true, "删除成功", string.Empty));
            }
            else
            {
                PostNext(@"删除失败");
            }
        }

        /// <summary>
        /// Refreshes a listing through the same cs_up.php or cz_up.php link pattern that SubmitPost
        /// reads the site id from. The info type is fixed to "个人" and the page to 1.
        /// </summary>
        protected override void RefreshHouseData()
        {
            string url = string.Empty;

            if (CurrentHouseData.DataType == HouseDataType.Sell)
                url = "http://www.qzfclm.com/user/cs_up.php?id=" + CurDataRefId + @"&cs_infotype=个人&page=1";
            else
                url = "http://www.qzfclm.com/user/cz_up.php?id=" + CurDataRefId + @"&cz_infotype=个人&page=1";

            string body = string.Empty;

            // curPage is replaced with an empty form, so nothing left over from an earlier post is
            // sent with the refresh.
            curPage = new HousePostWebPage();

            PostHelper.PostForm(url, url, curPage, null, ref body);

            if (body.Contains(@"刷新成功"))
            {
                ItemPostStop(HousePostStatus.Create(true, "刷新成功", string.Empty));
            }
            else
            {
                string errorMsg = string.Empty;
                // On failure the message is taken between alert(' and '). If none is found, the
                // fixed "刷新失败" text is used.
                CrawlHelper.TrySubString(body, @"alert('", "')", ref errorMsg);

                if (errorMsg == "") errorMsg = "刷新失败";

                PostNext(errorMsg);
            }
        }
    }
}
