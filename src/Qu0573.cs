/*
 * Automates posting house listings to one property website whose pages are gb2312-encoded.
 * LoginProc downloads the login page, fills the credentials into its form, posts it and reports
 * the result through LoginCallback. PostHouseData loads the sell or rent form by data type, parses
 * it into curPage and hands off to FillForm. FillForm fills table rows by matching their label
 * text, attaches up to six images and submits everything in one upload. After a successful submit
 * it reads the matching management page to find the new listing's id and detail URL; every failure
 * path ends in PostNext with a message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Openlab.Utils.Html;

namespace HouseClient
{
    public class Qu0573 : HousePostBase
    {
        private const string baseUrl = "http://www.qz156.com/";
        private string loginUrl = "http://www.qz156.com/user/login.php";
        /// <summary>
        /// Prefix for log entries, so errors from the three steps can be told apart in the log.
        /// </summary>
        private string Tag = "Qz156.";
        /// <summary>
        /// Parsed form page shared between steps: PostHouseData and LoginProc set it, and FillForm
        /// reads it, so FillForm must only run after PostHouseData has stored the current form
        /// here.
        /// </summary>
        private HousePostWebPage curPage = null;
        /// <summary>
        /// Used both as the rent posting form and as the page CheckLogin probes.
        /// </summary>
        private string rentUrl = "http://www.qz156.com/user/cz_add.php?houtaititle=发布出租信息";
        private string sellUrl = "http://www.qz156.com/user/cs_add.php?houtaititle=发布出售信息";

        /// <summary>
        /// Hands the gb2312 encoding to the base class; the Chinese label and marker strings
        /// matched below are compared against text read through it.
        /// </summary>
        public Qu0573()
            : base(Encoding.GetEncoding("gb2312"))
        { }

        protected override void LoginProc()
        {
            string html = base.PostHelper.DownloadString(this.loginUrl);

            // CurUrl must be the login page before GetContextUrl runs, because the form's action,
            // possibly relative or empty, is resolved against it.
            base.CurUrl = loginUrl;

            if (!string.IsNullOrEmpty(html))
            {
                curPage = HousePostWebPage.Create(html);
                curPage.SetValue("username", CurrentSiteUser.UserName);
                curPage.SetValue("password", CurrentSiteUser.Password);

                string posturl = GetContextUrl(CurUrl, curPage.Form.GetAttributeString("action", string.Empty));

                // html is passed by ref and replaced by the server's reply to the login post.
                base.PostHelper.PostForm(posturl, curPage, ref html);

                if (!string.IsNullOrEmpty(html))
                {
                    // Login counts as successful only when both member-area markers appear in the
                    // reply; one alone is treated as a failure.
                    if (html.Contains("会员管理中心") && html.Contains("房源管理"))
                        this.LoginCallback(true, string.Empty);
                    else
                    {
                        string errMsg = null;
                        // Pulls the message from the first alert('...') in the reply, up to the
                        // next single quote; if there is none, a generic form error is reported
                        // and the whole reply is logged.
                        CrawlHelper.TrySubString(html, "alert('", "'",ref errMsg);
                        if (string.IsNullOrEmpty(errMsg))
                        {
                            errMsg = StringResource.FormError;
                            LogManager.Error(Tag + "LoginProc:" + html);
                        }

                        this.LoginCallback(false, errMsg);
                    }
                }
                else
                {
                    // The same network message is used when the login reply is empty and when the
                    // login page itself could not be downloaded.
                    this.LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
                }
            }
            else
            {
                this.LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }


        public override bool CheckLogin()
        {
            // Probes the rent form with the same listing-code label that PostHouseData uses to
            // recognise a usable form.
            return CheckLogin(rentUrl, "房源编号：");
        }

        protected override void PostHouseData()
        {
            // Sell data uses the sell form; every other data type falls to the rent form.
            string url = (CurrentHouseData.DataType == HouseDataType.Sell) ? sellUrl : rentUrl;

            string html = PostHelper.DownloadString(url);
            CurUrl = url;

            if (!string.IsNullOrEmpty(html))
            {
                // The listing-code label marks a real posting form; without it the page is logged
                // and, if it says no more posts are allowed, the limit message replaces the
                // generic form error.
                if (html.Contains("房源编号："))
                {
                    curPage = HousePostWebPage.Create(html);
                    FillForm();
                }
                else
                {
                    string content = StringResource.FormError;

                    if (html.Contains("不能再发布"))
                        content = "发布达到上限";

                    LogManager.Error(Tag + "PostHouseData:" + html);

                    PostNext(content);
                }
            }
            else
            {
                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        private void FillForm()
        {
            string rowText, payment;
            List<HtmlElement> lstInput;

            // Rows are tested against an else-if chain, so each row fills at most one field group
            // and the first matching label wins; short labels such as the ones ending in 层： or 人：
            // are checked late so that longer, more specific labels are matched first.
            foreach (HtmlElement element in curPage.Form.GetElementsByTagName("tr"))
            {
                rowText = element.Text;

                if (string.IsNullOrEmpty(rowText))
                    continue;

                if (rowText.Contains("信息类别："))
                {
                    lstInput = element.GetElementsByTagName("input");
                    curPage.SetFieldValue(lstInput[0], "中介");
                }
                else if (rowText.Contains("房源编号："))
                {
                    lstInput = element.GetElementsByTagName("input");
                    curPage.SetFieldValue(lstInput[0], CurrentHouseData.UserDefineCode);
                }
                else if (rowText.Contains("详细地址："))
                {
                    lstInput = element.GetElementsByTagName("input");
                    // The address goes through CrawlHelper.SubString with 40 before filling the
                    // row's first input; the same row's first select is then chosen by the estate
                    // name text.
                    curPage.SetFieldValue(lstInput[0], CrawlHelper.SubString(CurrentHouseData.Address, 40));

                    lstInput = element.GetElementsByTagName("select");
                    curPage.SetSelectByText(lstInput[0], CurrentHouseData.Wymc, 0);
                }
                else if (rowText.Contains("房屋类型："))
                {
                    lstInput = element.GetElementsByTagName("select");
                    curPage.SetSelectByText(lstInput[0], CurrentHouseData.SubTypeName, 0);
                }
                else if (rowText.Contains("房屋户型："))
                {
                    lstInput = element.GetElementsByTagName("select");

                    string value = null;
                    // Offices and shops get fixed layout options; other subtypes build a
                    // room-and-hall option from the room and hall counts converted by
                    // CovertIntToToUpper, so the text matches the select's option wording.
                    if (CurrentHouseData.SubType == HouseDataSubType.Office)
                    {
                        value = "其它";
                    }
                    else if (CurrentHouseData.SubType == HouseDataSubType.Shop)
                    {
                        value = "店面";
                    }
                    else
                    {
                        value = string.Format("{0}室{1}厅", CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.RoomCount), CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.OfficeCount));
                    }
                    curPage.SetFieldValue(lstInput[0], value);
                    // The second and third selects in the layout row take the toilet and balcony
                    // counts in the same converted form.
                    curPage.SetFieldValue(lstInput[1], string.Format("{0}卫", CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.ToiletCount)));
                    curPage.SetFieldValue(lstInput[2], string.Format("{0}阳台", CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.BalconyCount)));
                }
                else if (rowText.Contains("房屋面积："))
                {
                    lstInput = element.GetElementsByTagName("input");
                    curPage.SetFieldValue(lstInput[0], CurrentHouseData.BuildArea.ToString());
                }
                else if (rowText.Contains("金：") || rowText.Contains("价格："))
                {
                    lstInput = element.GetElementsByTagName("input");
                    curPage.SetFieldValue(lstInput[0], CurrentHouseData.Price.ToString());
                }
                else if (rowText.Contains("付款方式：") && CurrentHouseData.DataType == HouseDataType.Rent)
                {
                    lstInput = element.GetElementsByTagName("select");
                    payment = null;
                    // PayNum maps by thresholds: 12 or more gives yearly, 6 to 11 half-yearly, 3
                    // to 5 quarterly, and anything lower, including 0, monthly; for example,
                    // PayNum 6 selects the half-yearly option.
                    if (CurrentHouseData.RentData.Payment.PayNum >= 12)
                    {
                        payment = "年付";
                    }
                    else if (CurrentHouseData.RentData.Payment.PayNum >= 6)
                    {
                        payment = "半年付";
                    }
                    else if (CurrentHouseData.RentData.Payment.PayNum >= 3)
                    {
                        payment = "季付";
                    }
                    else
                    {
                        payment = "月付";
                    }
                    curPage.SetFieldValue(lstInput[0], payment);
                }
                else if (rowText.Contains("产权性质："))
                {
                    lstInput = element.GetElementsByTagName("input");
                    curPage.SelectedRadioByValue(lstInput[0], "产权", 0);
                }
                else if (rowText.Contains("建成年份："))
                {
                    lstInput = element.GetElementsByTagName("input");
                    curPage.SetFieldValue(lstInput[0], CurrentHouseData.HouseAge.ToString());
                }
                else if (rowText.Contains("房屋性质："))
                {
                    lstInput = element.GetElementsByTagName("input");
                    curPage.SelectedRadioByValue(lstInput[0], "商品房");
                }
                else if (rowText.Contains("装修程度："))
                {
                    lstInput = element.GetElementsByTagName("input");

                    // Stays at the basic option when ShortGanjiFitmentType matches no case,
                    // including null, since the switch has no default branch.
                    string FitmentType = "一般";
                    switch (CurrentHouseData.ShortGanjiFitmentType)
                    {
                        case "毛":
                            FitmentType = "无";
                            break;
                        case "简":
                            FitmentType = "一般";
                            break;
                        case "中":
                            FitmentType = "中档";
                            break;
                        case "精":
                        case "豪":
                            FitmentType = "高档装修";
                            break;
                    }
                    curPage.SelectedRadioByValue(lstInput[0], FitmentType);
                 }
                else if (rowText.Contains("层："))
                {
                    lstInput = element.GetElementsByTagName("select");
                    // The floor row's three selects take FloorNum, ProFloor and HouseOri, in that
                    // order.
                    curPage.SetFieldValue(lstInput[0], CurrentHouseData.HouseFloor.FloorNum.ToString());
                    curPage.SetFieldValue(lstInput[1], CurrentHouseData.HouseFloor.ProFloor.ToString());
                    curPage.SetFieldValue(lstInput[2], CurrentHouseData.HouseOri);
                }
                else if (rowText.Contains("有效天数："))
                {
                    lstInput = element.GetElementsByTagName("input");
                    // Validity is always sent as 30 days, whatever the listing data holds.
                    curPage.SetFieldValue(lstInput[0], "30");
                }
                else if (rowText.Contains("基础设施：") || rowText.Contains("设备情况："))
                {
                    lstInput = element.GetElementsByTagName("input");
                    // Checkboxes are ticked by the text that follows them, taken from
                    // RentData.HouseHave for both data types.
                    curPage.SelectedCheckboxByNextText(lstInput[0], CurrentHouseData.RentData.HouseHave);
                }
                else if (rowText.Contains("详细备注："))
                {
                    lstInput = element.GetElementsByTagName("textarea");
                    curPage.SetFieldValue(lstInput[0], CurrentHouseData.ContentText);
                }
                else if (rowText.Contains("人："))
                {
                    lstInput = element.GetElementsByTagName("input");
                    curPage.SetFieldValue(lstInput[0], DisplayName);
                }
                else if (rowText.Contains("手机号码："))
                {
                    lstInput = element.GetElementsByTagName("input");
                    curPage.SetFieldValue(lstInput[0], MobileNo);
                }
                else if (rowText.Contains("QQ号码："))
                {
                    lstInput = element.GetElementsByTagName("input");
                    // The QQ number comes from the global current user, not from the listing.
                    curPage.SetFieldValue(lstInput[0], HouseGlobal.CurrentUser.OICQ);
                }
            }


            List<HouseImage> lstImages = CurrentHouseData.AllImages;
            // Only the first six images are sent; GetRange returns a new list, so AllImages itself
            // is not trimmed.
            if (lstImages.Count > 6) lstImages = lstImages.GetRange(0, 6);

            int imgIndex = 1;
            foreach (HouseImage image in lstImages)
            {
                // File fields are named pic1, pic2 and so on, each sent with the image/pjpeg
                // content type.
                FileTextField field = new FileTextField(null, image, "pic" + imgIndex.ToString(), "image/pjpeg");

                curPage.AddField(field);

                imgIndex++;
            }

            string postUrl = curPage.Form.GetAttributeString("action", string.Empty);

            postUrl = HousePostBase.GetContextUrl(CurUrl, postUrl);

            string responseText = null;

            // Submits the filled form together with the file fields to the resolved action URL,
            // passing CurUrl as well; the reply comes back through responseText.
            PostHelper.UploadImages(postUrl, CurUrl, curPage, null, ref responseText);
            if (!string.IsNullOrEmpty(responseText))
            {
                if (responseText.Contains("成功"))
                {
                    // Success is judged only by the success word in the reply; the id is then read
                    // from the management list for the same data type.
                    string listUrl = CurrentHouseData.DataType == HouseDataType.Sell ? "/user/cs_manage.php" : "/user/cz_manage.php";

                    listUrl = GetContextUrl(CurUrl, listUrl);

                    responseText = PostHelper.DownloadString(listUrl);

                    string detailurl = null;
                    string id = null;

                    HtmlDocument doc = HtmlDocument.Create(responseText);
                    string section = CurrentHouseData.DataType == HouseDataType.Sell ? "cs" : "cz";

                    // The first link whose text exactly equals the edit label is taken; its id
                    // query parameter builds the detail path, for example sell data with id 123
                    // gives /cs/csdetail_123.html.
                    foreach (HtmlElement element in doc.GetElementsByTagName("a"))
                    {
                        if (element.Text == "修改")
                        {
                           id = HouseHelper.Instance.GetUrlParamByName(element.GetAttributeString("href", string.Empty), "id");

                           detailurl = "/" + section + "/" + section +	"detail_" + id + ".html";
                           detailurl = GetContextUrl(CurUrl, detailurl);
                           break;
                        }
                    }

                    // Reported as a success even when no edit link was found, in which case
                    // detailurl and id are still null.
                    ItemPostStop(HousePostStatus.Create(true, detailurl, id));
                }
                else
                {
                    string errMessage = null;
                    // Same alert extraction as in LoginProc: an empty result falls back to the
                    // generic form error and logs the full reply.
                    CrawlHelper.TrySubString(responseText, "alert('", "'", ref errMessage);

                    if (string.IsNullOrEmpty(errMessage))
                    {
                        errMessage = StringResource.FormError;
                        LogManager.Error(Tag + "FillForm:" + responseText);
                    }

                    PostNext(errMessage);
                }
            }
            else
            {
                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }
    }
}
