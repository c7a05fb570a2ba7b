/*
 * Logs a user into a property-management site and then fills and submits its sell or rent listing
 * form from the current house data. LoginProc downloads the login page into curPage and fills the
 * credentials. It then either asks the user for a captcha through UserInputImageCode or submits
 * straight away; after a captcha, InputImageCodeCallback resumes the flow through SubmitLogin,
 * which reports back through the stored handler and LoginCallback. PostHouseData later replaces
 * curPage with the listing form, fills each table row by matching its label text, uploads up to
 * three images, posts the form and reports through ItemPostStop or PostNext. curPage is shared
 * between these steps, so SubmitLogin relies on LoginProc having set it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Drawing;
using System.IO;

using Openlab.Utils.Html;


namespace HouseClient
{
    // 区县有两个【江南，江北】和【金东区，婺城新区】一共四个二级区域
    public class Fang0579Post : HousePostBase
    {
        string loginUrl = "http://manage.vip.0579.cn/login.aspx";
        /// <summary>
        /// Prefix for the log entries written by GetErrorMsg, so each entry names this class and
        /// the calling step.
        /// </summary>
        String Tag = "Fang0579Post.";
        /// <summary>
        /// Form currently being filled: set by LoginProc, posted by SubmitLogin, then replaced by
        /// PostHouseData with the listing form.
        /// </summary>
        HousePostWebPage curPage = null;
        /// <summary>
        /// PostHouseData picks this page for sell data and rentUrl for any other DataType, and both
        /// pages go through the same row-matching code.
        /// </summary>
        private string sellUrl = "http://manage.vip.0579.cn/House_medium_CSFangyuan.aspx";
        private string rentUrl = "http://manage.vip.0579.cn/House_medium_CZFangyuan.aspx";

        /// <summary>
        /// District name to the id posted as the second area value; when no name matches the house
        /// data, PostHouseData falls back to "0".
        /// </summary>
        private Dictionary<string, string> _dictAreaList = new Dictionary<string, string>();
        public Fang0579Post()
            : base(Encoding.UTF8)
        {
            _dictAreaList["江南"] = "9";
            _dictAreaList["江北"] = "10";
            _dictAreaList["金东区"] = "11";
            _dictAreaList["婺城新区"] = "12";
        }

        /// <summary>
        /// Only the user name and password are overwritten on the parsed form; every other field
        /// the page carries is posted back unchanged.
        /// </summary>
        protected override void LoginProc()
        {
            string html = PostHelper.DownloadString(loginUrl, loginUrl);

            curPage = HousePostWebPage.Create(html);
            curPage.SetValue("ctl00$ContentPlaceHolder1$UserName", CurrentSiteUser.UserName);
            curPage.SetValue("ctl00$ContentPlaceHolder1$PassWord", CurrentSiteUser.Password);
            // Login takes one of two paths. If the page has a captcha field, the flow pauses here
            // until the user's code comes back through InputImageCodeCallback. Otherwise it
            // submits with an empty code, which SubmitLogin skips setting.
            var imgField = curPage.GetFieldByName("ctl00$ContentPlaceHolder1$CheckCode");
            if (imgField != null)
            {
                UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入登录验证码"));
            }
            else
            {
                SubmitLogin(string.Empty);
            }
        }

        /// <summary>
        /// Each call downloads a fresh captcha image, and both overloads use it, so a retry after a
        /// wrong code gets a new image.
        /// </summary>
        public override Image ReGetImageCode()
        {
            string url = "http://manage.vip.0579.cn/Checkcode.aspx"; 
            return PostHelper.GetImage(url, url, null);
        }

        /// <summary>
        /// The callback runs synchronously on the calling thread with the newly downloaded image.
        /// </summary>
        public override void ReGetImageCode(Action<Image> callback)
        {
            callback(ReGetImageCode());
        }

        /// <summary>
        /// The handler is stored before submitting so that SubmitLogin can report whether the code
        /// was accepted; SubmitLogin clears it after each use.
        /// </summary>
        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            InputImageCodeCallbackHandler = callback;
            SubmitLogin(imageCode);
        }

        private void SubmitLogin(string imgCode)
        { 
            if (!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue("ctl00$ContentPlaceHolder1$CheckCode", imgCode);
            }

            // An HTML image submit button posts its click position as name.x and name.y, so these
            // values make the server see the publish button as clicked.
            curPage.SetValue("ctl00$ContentPlaceHolder1$PublishOk.x", "20");
            curPage.SetValue("ctl00$ContentPlaceHolder1$PublishOk.y", "10");

            // The form's action attribute is resolved relative to the login page to get the URL to
            // post to.
            string url = curPage.Form.GetAttributeString("action", string.Empty);
            url = GetContextUrl(loginUrl, url); 
            string html = null;
            PostHelper.PostForm(url, loginUrl, curPage, null, ref html);
            if (!string.IsNullOrEmpty(html))
            {
                // Success is judged by the URL PostHelper reports after the post, not by the page
                // content.
                if (PostHelper.Url.Contains("http://manage.vip.0579.cn/default.aspx"))
                { 
                    if (null != InputImageCodeCallbackHandler)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }
                    LoginCallback(true, string.Empty);
                }
                else
                {
                    // 解析错误信息
                    string strErr = GetErrorMsg(html, "SubmitLogin:");
                    // A captcha error with a pending prompt is reported only to that prompt, so
                    // the user can retry without failing the login. Any other error first closes
                    // the prompt as handled and then fails the whole login through LoginCallback.
                    if (strErr.Contains("验证码") && null != InputImageCodeCallbackHandler)
                    {
                        InputImageCodeCallbackHandler(false, strErr);
                        InputImageCodeCallbackHandler = null;
                    }
                    else
                    {
                        if (null != InputImageCodeCallbackHandler)
                        {
                            InputImageCodeCallbackHandler(true, string.Empty);
                            InputImageCodeCallbackHandler = null;
                        }
                        LoginCallback(false, strErr);
                    }
                }
            }
            else
            {
                // An empty response reports no result of its own and hands control to DoNext
                // instead.
                DoNext();
            }
        }

        // 获取错误信息
        private string GetErrorMsg(string body, string tag)
        {
            string msg = null;
            LogManager.Error(Tag + tag + body);
            if (string.IsNullOrEmpty(msg))
                CrawlHelper.TrySubString(body, "alert('", "'", ref msg);
            if (string.IsNullOrEmpty(msg))
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref msg);
            if (string.IsNullOrEmpty(msg))
                msg = StringResource.FormError;
            return msg;
        }

        private void GetAreaInfo()
        {
        }

        /// <summary>
        /// Sets only the first field whose name ends with the given suffix, which lets callers skip
        /// the container prefix, e.g. "$Tel" matches "ctl00$ContentPlaceHolder1$Tel". If no field
        /// matches, nothing changes.
        /// </summary>
        private void SetFieldValue(string name, string value)
        {
            foreach (var field in curPage.Fields)
            {
                if (field.FieldName.EndsWith(name))
                {
                    field.FieldValue = value;
                    break;
                }
            }
        }

        protected override void PostHouseData()
        {
            // For example, a Sell record posts to the sell page.
            CurUrl = CurrentHouseData.DataType == HouseDataType.Sell ? sellUrl : rentUrl;
             string html = PostHelper.DownloadString(CurUrl, CurUrl);
             // The area label serves as the sign that the listing form loaded. Without it, the
             // page is treated as an error page and its message goes to PostNext.
             if (html.Contains("地区："))
             {
                 curPage = HousePostWebPage.Create(html);
                 foreach(var e in curPage.Form.GetElementsByTagName("tr"))
                 {
                     // Plain and non-breaking spaces are removed so labels match however the page
                     // spaces them, e.g. "标 题*" becomes "标题*".
                     string text = e.Text.Replace(" ", "").Replace("\u00A0", "");
                     if (!string.IsNullOrEmpty(text))
                     {
                         // A row whose text holds both labels spans more than one field, because
                         // its text includes the nested rows. It is skipped so that each inner row
                         // is handled once by its own label.
                         if ((text.Contains("地区：") && text.Contains("房源编号")))
                         {
                             continue;
                         }
                         // The else-if order matters: a row is filled by the first label in this
                         // chain that its text contains, and later checks are skipped.
                         if (text.Contains("房源编号"))
                         {
                             var feilds = e.GetElementsByTagName("input");
                             curPage.SetFieldValue(feilds[0], CurrentHouseData.UserDefineCode);
                         }
                         else if (text.Contains("标题*"))
                         {
                             var feilds = e.GetElementsByTagName("input");
                             // The title is cut to 25 characters by CrawlHelper.SubString before
                             // it is set.
                             curPage.SetFieldValue(feilds[0], CrawlHelper.SubString(CurrentHouseData.Title, 25));
                         }
                         else if (text.Contains("小区/"))
                         {
                             var feilds = e.GetElementsByTagName("input");
                             curPage.SetFieldValue(feilds[0], CurrentHouseData.AreaName);
                         }else if (text.Contains("地区："))
                         {
                             var feilds = e.GetElementsByTagName("input");
                             // Two cityClassid fields are added: the fixed city "1" and then the
                             // district id, and both are posted with the form.
                             curPage.SetFieldValue(feilds[0], "1"); // 市
                             curPage.AddField(new TextField("cityClassid", "1"));
                             string areaId = "0"; // 这里给一个默认值
                             // The first dictionary entry for which
                             // CrawlHelper.ContainsString(key, Wymc) holds supplies the id;
                             // otherwise the default "0" stays.
                             foreach(var kv in _dictAreaList)
                             {
                                 if (CrawlHelper.ContainsString(kv.Key, CurrentHouseData.Wymc))
                                 {
                                     areaId = kv.Value;
                                     break;
                                 }
                             }
                             curPage.AddField(new TextField("cityClassid", areaId));
                             curPage.SetFieldValue(feilds[1], areaId); //县,区 
                         }else if (text.Contains("房型"))
                         {
                             var selects = e.GetElementsByTagName("select");
                             // The property type is chosen as follows. Shops become 门面. Standard
                             // housing with FloorNum above 12 becomes 高层, and 8 to 12 becomes 小高层.
                             // For example, 15 gives 高层, 10 gives 小高层, and 7 keeps SubTypeName, as
                             // does every other subtype.
                             string typeName =  CurrentHouseData.SubTypeName;
                             if (CurrentHouseData.SubType == HouseDataSubType.Shop)
                             {
                                 typeName = "门面";
                             }
                             else if (CurrentHouseData.SubType == HouseDataSubType.Standard)
                             {
                                 if (CurrentHouseData.HouseFloor.FloorNum > 12)
                                 {
                                     typeName = "高层";
                                 }else if (CurrentHouseData.HouseFloor.FloorNum > 7)
                                 {
                                     typeName = "小高层";
                                 }
                             }
                             curPage.SetSelectByText(selects[0], typeName, 0);
                         }else if (text.Contains("户型"))
                         {
                             var selects = e.GetElementsByTagName("select");
                             var ht = CurrentHouseData.HouseType;
                             // The four selects are taken in page order as rooms, OfficeCount,
                             // toilets and balconies, and each is matched by the count's text,
                             // e.g. 3 selects the option "3".
                             curPage.SetSelectByText(selects[0], ht.RoomCount.ToString(), 0);
                             curPage.SetSelectByText(selects[1], ht.OfficeCount.ToString(), 0);
                             curPage.SetSelectByText(selects[2], ht.ToiletCount.ToString(), 0);
                             curPage.SetSelectByText(selects[3], ht.BalconyCount.ToString(), 0);
                         }
                         else if (text.Contains("土地性质"))
                         {
                             var selects = e.GetElementsByTagName("select");
                             // Land nature is always posted as 出让, whatever the house data holds.
                             curPage.SetSelectByText(selects[0], "出让",1);
                         }
                         else if (text.Contains("楼层"))
                         {
                             var feilds = e.GetElementsByTagName("input");
                             // The first input receives ProFloor and the second receives FloorNum.
                             curPage.SetFieldValue(feilds[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                             curPage.SetFieldValue(feilds[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                         }
                         else if (text.Contains("售价")|| text.Contains("租金"))
                         {
                             var feilds = e.GetElementsByTagName("input");
                             curPage.SetFieldValue(feilds[0], CurrentHouseData.Price.ToString());
                         }
                         else if (text.Contains("建筑面积"))
                         {
                             var feilds = e.GetElementsByTagName("input");
                             curPage.SetFieldValue(feilds[0], CurrentHouseData.BuildArea.ToString());
                         }
                         else if (text.Contains("装修程度"))
                         {
                             var feilds = e.GetElementsByTagName("input");
                             // Radio buttons are chosen by the text that follows them, so the
                             // value must match the page's label text.
                             curPage.SelectRadioByNextText(feilds[0], CurrentHouseData.ShortGanjiFitmentType, 0); 
                        }
                         else if (text.Contains("租赁方式"))
                         {
                             var feilds = e.GetElementsByTagName("input");
                             curPage.SelectRadioByNextText(feilds[0], CurrentHouseData.RentData.RentTypeString,0);
                         }
                         else if (text.Contains("最短租期"))
                         {
                             var feilds = e.GetElementsByTagName("input");
                             // The minimum lease is always posted as 半年.
                             curPage.SelectRadioByNextText(feilds[0], "半年", 0);
                         }
                         else if (text.Contains("付款要求"))
                         {
                             var feilds = e.GetElementsByTagName("input");
                             string payType = null;
                             // PayNum picks the payment option: 12 or more gives 一年一付, 6 to 11
                             // gives 半年一付, and anything lower, including 0, gives 一季一付.
                             int pay =CurrentHouseData.RentData.Payment.PayNum;
                             if (pay >= 12)
                             {
                                 payType = "  一年一付";
                             } else if (pay >= 6)
                             {
                                 payType = "半年一付";
                             }
                             else
                             {
                                 payType = "一季一付";
                             }
                             curPage.SelectRadioByNextText(feilds[0], payType, 0);
                         }
                         else if (text.Contains("年份"))  // 房龄 
                         {
                             var feilds = e.GetElementsByTagName("input");
                             curPage.SetFieldValue(feilds[0], CurrentHouseData.HouseAge.ToString());
                         }
                         else if (text.Contains("是否满五年"))
                         {
                             var feilds = e.GetElementsByTagName("input");
                             curPage.SelectRadioByNextText(feilds[0], CurrentHouseData.IsOverFiveYear?"是":"否", 0);
                         }
                         else if (text.Contains("地址"))
                         {
                             var feilds = e.GetElementsByTagName("input");
                             // This row guards against having no input; the other rows index their
                             // first element without a check.
                             if (feilds.Count > 0)
                             {
                                 curPage.SetFieldValue(feilds[0], CurrentHouseData.Address);
                             }
                         }
                         else if (text.Contains("配套设施"))
                         {
                             var feilds = e.GetElementsByTagName("input");
                             // Checkboxes whose following text matches the house's facilities are
                             // ticked.
                             curPage.SelectedCheckboxByNextText(feilds[0], CurrentHouseData.RentData.HouseHave); 
                        }
                         else if (text.Contains("朝向"))
                         {
                             var selects = e.GetElementsByTagName("select");
                             curPage.SetSelectByText(selects[0], CurrentHouseData.HouseOri, 1);
                         }else if (text.Contains("房屋结构"))
                         {
                             var selects = e.GetElementsByTagName("select");
                             curPage.SetSelectByText(selects[0], CurrentHouseData.Jzjg, 1);
                         }
                     }
                 }

                //  联系人 
                SetFieldValue("$Content", CurrentHouseData.ContentText);
                // Contact name and phone come from the poster's DisplayName and MobileNo, not from
                // the house record.
                SetFieldValue("$LinkMan", DisplayName);
                SetFieldValue("$Tel", MobileNo);

                // Only the first three images are uploaded, into slots numbered 1 to 3.
                var allImages = CurrentHouseData.AllImages;
                if (allImages.Count > 3)
                {
                    allImages = allImages.GetRange(0, 3);
                }
                int imgNum = 1;
                foreach (var image in allImages)
                {
                    var uploadUrl = "http://manage.vip.0579.cn/ajaxcheck/Ajax_publish_UpImage.aspx";
                    var requires = new Dictionary<string, string>();
                    // Each upload sends its slot number as PJC_Num and its file as
                    // PJC_uploadfile_N, e.g. the second image goes as PJC_uploadfile_2 into
                    // $PicUrl_2.
                    requires["PJC_Num"] = imgNum.ToString();
                    var result = UploadImage(image, requires, null, uploadUrl, CurUrl,
                        "PJC_uploadfile_" + imgNum.ToString(), "image/jpeg");
                    // On an uploadOk( reply, the second single-quoted JS argument is resolved
                    // against CurUrl and stored in the matching PicUrl field. A failed upload
                    // leaves its slot empty.
                    if (result.Contains("uploadOk("))
                    {
                        var jsParams = HouseHelper.Instance.ParseJsParam(result, '\'');
                        SetFieldValue("$PicUrl_" + imgNum.ToString(), GetContextUrl(CurUrl, jsParams[1]));
                    }

                    // The counter advances even after a failed upload, so slot numbers stay tied
                    // to each image's position.
                    imgNum++;
                }
                
                // 发送 
                curPage.SetValue("ctl00$ContentPlaceHolder1$PublishOk.x", "10");
                curPage.SetValue("ctl00$ContentPlaceHolder1$PublishOk.y", "10");  

                var action = curPage.Form.GetAttributeString("action", string.Empty);
                action = HousePostBase.GetContextUrl(CurUrl, action);

                // html is reused to receive the response of the listing post.
                PostHelper.PostForm(action, CurUrl, curPage, null, ref html);
                if (!string.IsNullOrEmpty(html))
                {
                    // Only the exact text 成功! counts as success; any other page goes through
                    // GetErrorMsg and then PostNext.
                    if (!html.Contains("成功!"))
                    {
                        string err = GetErrorMsg(html, "PostHouseData 2:");
                        PostNext(err);
                    }
                    else
                    {
                        string url = null;
                        // 管理地址
                        string houseId = null;
                        var doc = Openlab.Utils.Html.HtmlDocument.Create(html);
                        // The first link whose text is 查看 supplies the listing URL, and its query
                        // parameter N becomes the house id. Without such a link, success is still
                        // reported, with a null URL and a null id.
                        foreach (var ele in doc.GetElementsByTagName("a"))
                        {
                            if (ele.Text == "查看")
                            {
                                url = HousePostBase.GetContextUrl(CurUrl, ele.GetAttributeString("href", string.Empty));
                                houseId = HouseHelper.Instance.GetUrlParamByName(url, "N");
                                break;
                            }
                        }
                        ItemPostStop(HousePostStatus.Create(true, url, houseId));
                    }
                }
                else
                {
                    // An empty reply is reported as a network or service problem.
                    PostNext("请确认网络连接是否正确，并且检查服务是否打开");
                }

             }
             else
             {
                 string err = GetErrorMsg(html, "PostHouseData:");
                 PostNext(err);
             }
        }
    }
}
