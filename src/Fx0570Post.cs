/*
 * Automates a user session on one housing-listing website: logging in, publishing sale or rental
 * listings with photos, and deleting or refreshing existing listings. LoginProc fills the login
 * form and either submits it or asks the user for a captcha. The user's answer returns through
 * InputImageCodeCallback, which routes to SubmitLogin or SubmitPost depending on the login state.
 * PostHouseData fills the sale or rental form by matching table-row labels and attaching up to six
 * images, and SubmitPost uploads it and looks up the new listing's id. Both flows share the
 * curPage form, so each submit step must follow the step that built that form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using Openlab.Utils.Html;

namespace HouseClient
{
    /// <summary>
    /// Site-specific poster on top of HousePostBase, which supplies the shared helpers, current
    /// user and listing data, and the LoginCallback, PostNext and ItemPostStop reporting hooks.
    /// </summary>
    public class Fx0570Post : HousePostBase
    {
        /// <summary>
        /// Holds the form currently being filled. LoginProc sets it to the login form and
        /// PostHouseData to the listing form, and SubmitLogin and SubmitPost post whichever form is
        /// in it at the time.
        /// </summary>
        private HousePostWebPage curPage = null;
        private string loginUrl = "http://www.0570fx.com/user/login.php";
        private string rentUrl;
        private string sellSaveUrl;
        private string sellUrl = "http://www.0570fx.com/user/cs_add.php?houtaititle=发布出售信息";
        private string rentSaveUrl;
        /// <summary>
        /// Prefix put before every log entry written by GetErrorMsg and GetErrorMessage, so
        /// failures from this site can be told apart in the log.
        /// </summary>
        private string Tag = "Fx0570Post.";
        /// <summary>
        /// Decides whether PostHouseData asks for a captcha before submitting. PostHouseData resets
        /// it to null at the start of every posting.
        /// </summary>
        private string yzmName = null;

        /// <summary>
        /// Passes the GB2312 encoding to the base class and sets the rental-form URL, which carries
        /// a Chinese title in its query string like the sale URL.
        /// </summary>
        public Fx0570Post():base(Encoding.GetEncoding("GB2312"))
        {
            rentUrl = "http://www.0570fx.com/user/cz_add.php?houtaititle=发布出租信息";
           
        }

        /// <summary>
        /// 当前是否登录验证
        /// </summary>
        public override bool CheckLogin()
        {
            // Delegates to the base check, using the sale form page and the same category label
            // that PostHouseData looks for to recognise the listing form.
            return base.CheckLogin(sellUrl, "信息类别：");
        }
        /// <summary>
        /// 输入验证码
        /// </summary>
        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            // Stores the caller's callback so the login or post step can report once whether the
            // captcha round finished, and then clears it.
            this.InputImageCodeCallbackHandler = callback;
            if (!this._isLogin)
                this.SubmitLogin(imageCode);
            else
                this.SubmitPost(imageCode, string.Empty);
        }
        /// <summary>
        /// Downloads the login page and takes the form at index 1. If that form is missing, the
        /// page is treated as unreachable. Otherwise the form is kept in curPage so that
        /// SubmitLogin can post it later.
        /// </summary>
        protected override void LoginProc()
        {
            string html  = PostHelper.DownloadString(loginUrl);
            string form = HousePostWebPage.GetFormHtmlByIndex(html,1);
            if (!string.IsNullOrEmpty(form))
            {
                curPage = HousePostWebPage.Create(form);
                curPage.SetValue("username",CurrentSiteUser.UserName);
                curPage.SetValue("password",CurrentSiteUser.Password);
                curPage.SetValue("savetime","0");
                // Fixed click coordinates for the image submit button, sent as if that button had
                // been pressed.
                curPage.SetValue("imageField1.x","117");
                curPage.SetValue("imageField1.y","21");
                // A captcha field in the form means the user must type the code. Their answer
                // comes back through InputImageCodeCallback, which calls SubmitLogin because the
                // session is not yet logged in.
                if(curPage.GetFieldByName("TextBCheckCode") != null)
                {
                    this.UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入登录验证码"));
                }
                else
                {
                    this.SubmitLogin(string.Empty);
                }
            }
            else
            {
                // Login ends in failure here with a network or service hint, because the login
                // form could not be found in the page.
                this.LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }
        /// <summary>
        /// 获取验证码图片
        /// </summary>
        public override Image  ReGetImageCode()
        {
            // Downloads the captcha image with the login page as referer. Each call fetches a new
            // image, so it is also used to show a fresh code in the posting prompt.
            string url = "http://www.0570fx.com/user/include/code.php?v=0.305147";
            return this.PostHelper.GetImage(url, loginUrl, null);
        }

        /// <summary>
        /// Pulls a readable message out of a failed login response. It tries a single-quoted alert,
        /// then a double-quoted alert, then a 'msg' JSON-style field, and it falls back to the
        /// generic form error. The full body is logged in every case.
        /// </summary>
        private string GetErrorMsg(string body, string tag)
        {
            string msg = null;
            if (string.IsNullOrEmpty(msg))
                CrawlHelper.TrySubString(body, "alert('", "'", ref msg);
            if (string.IsNullOrEmpty(msg))
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref msg);
            if (string.IsNullOrEmpty(msg))
            {
                CrawlHelper.TrySubString(body, "'msg':'", "'", ref msg);
            }
            LogManager.Error(Tag + tag + body);
            if (string.IsNullOrEmpty(msg))
                msg = StringResource.FormError;
            return msg;
        }

        /// <summary>
        /// 提交登录表单 
        /// </summary>
        /// <param name="imgCode"></param>
        private void SubmitLogin(string imgCode)
        {
            if (!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue("TextBCheckCode", imgCode);
            }
            // Builds the URL of checklogin.php relative to the login page, and the login page is
            // sent as referer.
            string postUrl = GetContextUrl(loginUrl,"checklogin.php");
            string body = string.Empty;
            PostHelper.PostForm(postUrl, loginUrl, curPage, null, ref body);
            // Login counts as successful only when the response contains the member-centre home
            // page heading. Any other response is treated as a failure.
            if (body.Contains("会员中心首页"))
            {
                if (InputImageCodeCallbackHandler != null)
                {
                    // The captcha callback receives true on both success and failure. This only
                    // signals that the captcha prompt can close; the real result goes through
                    // LoginCallback.
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                // Requests the user index page with CurUrl as referer before reporting success.
                body = PostHelper.DownloadString(GetContextUrl(loginUrl, "/user/index.php"), CurUrl);
                LoginCallback(true, string.Empty);
            }
            else
            {
                // Extracts and logs the failure reason before the captcha prompt is closed. The
                // reason is passed on to LoginCallback.
                string errMsg = GetErrorMsg(body, "LoginProc:");
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                LoginCallback(false, errMsg);
            }

        }
       

        /// <summary>
        /// 提交信息
        /// </summary>
        protected override void PostHouseData()
        {
            // Chooses the form page by listing type: a sale listing uses sellUrl and anything else
            // uses rentUrl. CurUrl is kept because SubmitPost later builds its submit and manage
            // URLs from it.
            if (CurrentHouseData.DataType == HouseDataType.Sell)
                CurUrl = sellUrl;
            else
                CurUrl = rentUrl;

            // Clears any captcha requirement left over from a previous listing.
            yzmName = null;
            string body = PostHelper.DownloadString(CurUrl,"http://www.0570fx.com/user/index.php");
            if (!string.IsNullOrEmpty(body))
	        {
                // The category label appears only when the listing form loaded. Otherwise the page
                // is usually an error or login redirect, and it is parsed for a message.
                if (body.Contains("信息类别："))
                {
                    string form = HousePostWebPage.GetFormHtmlByIndex(body,1);

                    curPage = HousePostWebPage.Create(form);
                    // Replaces the form's onsubmit handler with one that always allows the submit.
                    curPage.Form.SetAttribute("onsubmit","return true");
                    foreach (HtmlElement  element in curPage.Form.GetElementsByTagName("tr"))
                    {
                        string key = element.Text;
                        // Removes ASCII spaces, no-break spaces and ideographic spaces from the
                        // row text, so labels match whatever padding the page puts inside the
                        // cell.
                        key = key.Replace(" ", "").Replace("\u00A0", "").Replace("\u3000", "");

                        if (key.Contains("详细地址："))
                        {
                            List<HtmlElement> selects = element.GetElementsByTagName("select");
                            if (selects.Count > 0)
                                curPage.SetSelectByText(selects[0],CurrentHouseData.Wymc,1);
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            if (inputs.Count > 0)
                            {
                                // The address is cut to 40 characters by CrawlHelper.SubString
                                // before it goes into the first input of the address row.
                                curPage.SetFieldValue(inputs[0], CrawlHelper.SubString(CurrentHouseData.Address,40));
                            }
                        }
                        else if (key.Contains("是否合租："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            string rt = string.Empty;
                            //合租0，整租1
                            if (CurrentHouseData.RentData.RentType == RentType.Whole)
                                rt = "1";
                            else
                                rt = "0";
                            curPage.SelectedRadioByValue(inputs[0], rt);
                        }
                        else if (key.Contains("房源编号："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.UserDefineCode);
                        }
                        else if (key.Contains("房屋类型："))
                        {
                            List<HtmlElement> selects = element.GetElementsByTagName("select");
                            curPage.SetSelectByText(selects[0], CurrentHouseData.SubTypeName);
                        }
                        else if (key.Contains("房屋户型："))
                        {
                            List<HtmlElement> selects = element.GetElementsByTagName("select");
                            string ht = string.Empty;
                            // Builds the layout option text, for example 3 rooms and 2 halls gives
                            // the converted 3 plus 室 and then the converted 2 plus 厅. With 0 halls
                            // the 厅 part is left out, so the option text ends at 室.
                            ht = CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.RoomCount) + "室";
                            if (CurrentHouseData.HouseType.OfficeCount > 0)
                                ht += CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.OfficeCount) + "厅";
                            curPage.SetSelectByText(selects[0], ht);
                            // The second and third selects in the layout row take the converted
                            // toilet and balcony counts, in that order.
                            curPage.SetSelectByText(selects[1], CrawlHelper.CovertIntToToUpper( CurrentHouseData.HouseType.ToiletCount));
                            curPage.SetSelectByText(selects[2], CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.BalconyCount));
                        }
                        else if (key.Contains("房屋面积："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.BuildArea.ToString());
                        }
                        else if (key.Contains("车库面积："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            // Garage area is always sent as zero.
                            curPage.SetFieldValue(inputs[0], "0");
                        }
                        else if (key.Contains("架空层面积："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], "0");
                        }
                        else if (key.Contains("出售价格：")||key.Contains("租金："))
                        {
                            // The sale price and rent labels share one branch, because only one of
                            // them appears on a given form.
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.Price.ToString());
                        }
                        else if (key.Contains("付款方式："))
                        {
                            List<HtmlElement> selects = element.GetElementsByTagName("select");
                            if (CurrentHouseData.DataType == HouseDataType.Sell)
                            {
                                curPage.SetSelectByText(selects[0], CurrentHouseData.RentData.Payment.ToString());
                            }
                            else
                            {
                                string payType = "";
                                // Maps the number of months paid at once onto the site's choices.
                                // PayNum 1 or less gives monthly, 2 to 3 quarterly, 4 to 6
                                // half-yearly and anything larger yearly; for example, PayNum 4
                                // gives 半年付.
                                if (this.CurrentHouseData.RentData.Payment.PayNum <= 1)
                                    payType = "月付";
                                else if(this.CurrentHouseData.RentData.Payment.PayNum <= 3)
                                    payType = "季付";
                                else if (this.CurrentHouseData.RentData.Payment.PayNum <= 6)
                                    payType = "半年付";
                                else
                                    payType = "年付";
                                curPage.SetSelectByText(selects[0], payType);
                            }
                        }
                        else if (key.Contains("产权性质："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
							curPage.SelectedRadioByValue(inputs[0], CurrentHouseData.Privilege);
                        }
                        else if (key.Contains("建成年份："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.HouseAge.ToString());
                        }
                        else if (key.Contains("使用年限："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                        }
                        else if (key.Contains("房屋性质："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
							curPage.SelectedRadioByValue(inputs[0], CurrentHouseData.Jyxz);
                        }
                        else if (key.Contains("装修程度："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            string fitment = CurrentHouseData.ShortGanjiFitmentType;
                            // Turns the short fitment code into the value the site uses, for
                            // example 精 becomes 新. Codes with no case are passed through
                            // unchanged.
                            switch (fitment)
                            {
                                case "毛": fitment = "无"; break;
                                case "简": fitment = "一般"; break;
                                case "中": fitment = "中档"; break;
                                case "精": fitment = "新"; break;
                                case "豪": fitment = "高档装修"; break;
                                default: break;
                            }
                            curPage.SetSelectByValue(inputs[0],fitment);
                        }
                        else if (key.Contains("房屋结构："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
							curPage.SelectedRadioByValue(inputs[0],CurrentHouseData.Jzjg);
                        }
                        else if (key.Contains("楼层："))
                        {
                            List<HtmlElement> selects = element.GetElementsByTagName("select");
                            // The three selects in the floor row take the floor number, the total
                            // floor count and the orientation text, in that order.
                            curPage.SetSelectByText(selects[0], CurrentHouseData.HouseFloor.FloorNum.ToString());
                            curPage.SetSelectByText(selects[1], CurrentHouseData.HouseFloor.ProFloor.ToString());
                            curPage.SetSelectByText(selects[2], CurrentHouseData.ShortHouseOri);
                        }
                        else if (key.Contains("有效天数："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            // The validity period is always set to the 30-day option.
                            curPage.SelectedRadioByValue(inputs[0], "30");
                        }
                        else if (key.Contains("基础设施："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            curPage.SelectedCheckboxByValues(inputs[0], CurrentHouseData.RentData.HouseHave);
                        }
                        else if (key.Contains("设备情况："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            curPage.SelectedCheckboxByValues(inputs[0], CurrentHouseData.RentData.HouseHave);
                        }
                        else if (key.Contains("周边配套："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            // Ticks a fixed set of nearby-facility boxes, the same for every
                            // listing.
                            List<string> bz = new List<string>(new string[] { "银行", "商场", "学校", "银行" });
                            curPage.SelectedCheckboxByValues(inputs[0], bz);
                        }
                        else if (key.Contains("详细备注："))
                        {
                            List<HtmlElement> textareas = element.GetElementsByTagName("textarea");
                            // The description is cut to 60 characters by CrawlHelper.SubString.
                            curPage.SetFieldValue(textareas[0], CrawlHelper.SubString(CurrentHouseData.ContentText,60));
                        }
                        else if (key.Contains("联系人："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], DisplayName);
                        }
                        else if (key.Contains("联系电话："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            // The phone number goes into the second input of its row, not the
                            // first.
                            curPage.SetFieldValue(inputs[1], HouseGlobal.CurrentUser.Telephone);
                        }
                        else if (key.Contains("手机号码："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], MobileNo);
                        }
                        else if (key.Contains("电子邮箱："))
                        {
                            List<HtmlElement> inputs = element.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], HouseGlobal.CurrentUser.Email);
                        }
                    }

                    List<HouseImage> imgs = CurrentHouseData.AllImages;
                    // Only the first six images are attached. For example, ten images are cut down
                    // to images 1 to 6.
                    if (imgs.Count > 6)
                    {
                       imgs = imgs.GetRange(0, 6);
                    }

                    int i = 1;
                    foreach (HouseImage img in imgs)
                    {
                        Dictionary<string, string> fileDic = new Dictionary<string, string>();
                        // Each image becomes a file field named pic1, pic2 and so on, numbered
                        // from 1 in list order. The file name is taken from the local path.
                        fileDic.Add("pic"+i, Path.GetFileName(img.LocalImage));
                        FileTextField file = new FileTextField(fileDic,img,"pic"+i,"image/pjpeg");
                        curPage.AddField(file);
                        i++;
                    }

                    // With no captcha needed, the form is submitted at once. Otherwise the user is
                    // prompted, and the answer reaches SubmitPost through InputImageCodeCallback
                    // once the session is logged in.
                    if (string.IsNullOrEmpty(this.yzmName))
                    {
                        SubmitPost(string.Empty, "");
                    }
                    else
                    {
                        this.UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入发布验证码"));
                    }

                }
                else
                {
                    // Parses, logs and reports a form page that lacks the category label, then
                    // moves on to the next item.
                    string msg = GetErrorMessage(body, "PostHouseData:");
                    this.PostNext(msg);
                }
	        }
            else
            {
                this.PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }


        /// <summary>
        /// Extracts a failure message from a posting response. It tries alerts in single and double
        /// quotes, then a success-styled font tag, then the raw body if it is under 50 characters.
        /// After that it takes the text of the table row right after the first row containing 操作失败,
        /// and it falls back to the generic form error.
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
                CrawlHelper.TrySubString(body, "<font class='success'>", "</font>", ref msg);
            }
            if (string.IsNullOrEmpty(msg))
            {
                // Very short responses are returned as they are, because they are taken to be a
                // plain message rather than a page.
                if (body.Length < 50)
                {
                    msg = body;
                }
                else
                {
                    HtmlDocument doc = HtmlDocument.Create(body);
                    List<HtmlElement> eles = doc.GetElementsByTagName("tr");
                    bool isEnd = false;
                    foreach (HtmlElement ele in eles)
                    {
                        string rowText = ele.Text;
                        rowText = rowText.Replace(" ", "").Replace("\u00A0", "").Replace("\u3000", "");
                        // Sets a flag at the failure heading row, so the next row without that
                        // heading, with 系统消息 removed, becomes the message.
                        if (rowText.Contains("操作失败"))
                        {
                            isEnd = true;
                        }
                        else
                        {
                            if (isEnd)
                            {
                                msg = ele.Text.Trim().Replace("系统消息", "");
                                break;
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(msg))
                    {
                        msg = StringResource.FormError;
                    }
                }
            }
            return msg;
        }

        private void SubmitPost(string imgCode, string houseId)
        {
            // Submit URL is cs_addup.php for sales and cz_addup.php for rentals, relative to the
            // form page. The form is sent as a multipart upload so the attached image fields go
            // with it.
            string url = GetContextUrl(CurUrl,CurrentHouseData.DataType == HouseDataType.Sell ? "cs_addup.php" : "cz_addup.php");
            string body = null;
            PostHelper.UploadImages(url, CurUrl, curPage, null, ref body);
            if (!string.IsNullOrEmpty(body))
            {
                // Both listing types check for the same success text.
                string successText = CurrentHouseData.DataType == HouseDataType.Sell ? "信息发布成功" : "信息发布成功";
                if (body.Contains(successText))
                        {
                            //信息发布成功
                            Thread.Sleep(200);
                            // After a short pause, opens the matching manage page. If the
                            // listing's user-defined code shows there, the id is read from the
                            // text between the edit link's id= and the next &; otherwise houseId
                            // stays as it was passed in.
                            string houseManageUrl = GetContextUrl(CurUrl, CurrentHouseData.DataType == HouseDataType.Sell ? "cs_manage.php?houtaititle=管理出售信息" : "cz_manage.php?houtaititle=管理出租信息");
                            body = PostHelper.DownloadString(houseManageUrl, url);
                            if (body.Contains(CurrentHouseData.UserDefineCode))
                            {
                                CrawlHelper.TrySubString(body, CurrentHouseData.DataType == HouseDataType.Sell ? "cs_up.php?id=" : "cz_up.php?id=", "&", ref houseId);
                            }
                            // Reports success with the manage page URL and any id found, and this
                            // ends the current item.
                            ItemPostStop(HousePostStatus.Create(true, houseManageUrl, houseId));
                        }
                        else
                        {
                            string msg = GetErrorMessage(body, "SubmitPost:");
                            // When no message could be parsed and the response contains "body",
                            // the raw response is shown.
                            if (msg == StringResource.FormError && body.IndexOf("body") > -1)
                                msg = body;
                            // Closes the captcha prompt with true before the failure is reported,
                            // the same way as in SubmitLogin.
                            if (this.InputImageCodeCallbackHandler != null)
                            {
                                this.InputImageCodeCallbackHandler(true, string.Empty);
                                this.InputImageCodeCallbackHandler = null;
                            }
                            PostNext(msg);
                        }

            }
            else
            {
                // An empty response skips reporting and moves on through DoNext.
                DoNext();
            }
        }
        /// <summary>
        /// Deletes the listing named by CurDataRefId. The sale or rental delete script gets an
        /// empty form post that uses the delete URL as its own referer, and success depends only on
        /// the 删除成功 text.
        /// </summary>
        protected override void DeleteHouseData()
        {
            //http://www.0570fx.com/user/cs_del.php?id=9136&cs_infotype=个人
            string url = string.Empty;
            if (CurrentHouseData.DataType == HouseDataType.Sell)
                url = "http://www.0570fx.com/user/cs_del.php?id=" + CurDataRefId ;
            else
                url = "http://www.0570fx.com/user/cz_del.php?id=" + CurDataRefId;
            string body = string.Empty;
            HousePostWebPage form = new HousePostWebPage();
            // The empty HousePostWebPage sends no fields; the id travels only in the query string.
            PostHelper.PostForm(url, url, form, null, ref body);
            if (body.Contains("删除成功"))
            {
                ItemPostStop(HousePostStatus.Create(true, "删除成功", string.Empty));
            }
            else
            {
                PostNext("删除失败");
            }
        }
        /// <summary>
        /// Refreshes the listing named by CurDataRefId by posting an empty form to the sale or
        /// rental refresh URL. Success depends on the 刷新成功 text, and curPage is replaced by the
        /// empty form.
        /// </summary>
        protected override void RefreshHouseData()
        {
            string url = string.Empty;
            //http://www.0570fx.com/user/cz_up.php?id=10237&cz_infotype=个人&page=1
            if (CurrentHouseData.DataType == HouseDataType.Sell)
                url = "http://www.0570fx.com/user/cs_up.php?id=" + CurDataRefId + "&cs_infotype=个人&page=1";
            else
                url = "http://www.0570fx.com/user/cz_up.php?id=" + CurDataRefId + "&cz_infotype=个人&page=1";
            string body = string.Empty;
            curPage = new HousePostWebPage();
            PostHelper.PostForm(url, url, curPage, null, ref body);
            if (body.Contains("刷新成功"))
            {
                ItemPostStop(HousePostStatus.Create(true, "刷新成功", string.Empty));
            }
            else
            {
                string rs = string.Empty;
                // On failure, uses the text of an alert('…') call if the page has one. Otherwise
                // the generic 刷新失败 message is reported.
                CrawlHelper.TrySubString(body, "alert('", "')", ref rs);
                if (rs == "")
                    rs = "刷新失败";
                PostNext(rs);
            }
        }
    }
}
