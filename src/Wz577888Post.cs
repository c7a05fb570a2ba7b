/*
 * Automates listing a property on a house-listing website through its ASP.NET web forms. LoginProc
 * fills and posts the login form, confirms the session from markers on the returned page, and
 * picks the add-listing and manager URLs from the account's expiry date. PostHouseData then runs
 * in order: it fetches the add form, uploads up to five images, fills each table row by its label,
 * submits, and reports success, review, or an error to the base class. The shared curPage field
 * and the four URL fields carry state from login into posting, so LoginProc must succeed first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;

using Openlab.Utils.Html;

using System.Web;

namespace HouseClient
{
    public class Wz577888Post : HousePostBase
    {
        /// <summary>
        /// Used both as the target and as the referrer for every login request.
        /// </summary>
        string loginUrl = "http://house.wz.zj.cn/house/user/Login.aspx";
        /// <summary>
        /// Prefix for log entries written by GetErrorMsg, followed by the caller's tag.
        /// </summary>
        string Tag = "Wz577888Post.";

        /// <summary>
        /// Holds the parsed form that is being filled. LoginProc sets it and PostHouseData replaces
        /// it, so it is valid only for the step that most recently set it.
        /// </summary>
        HousePostWebPage curPage = null;

        /// <summary>
        /// These four stay null until LoginProc sees a logged-in page, and CheckLogin and
        /// PostHouseData read them afterwards.
        /// </summary>
        string sellUrl = null;
        string rentUrl = null;
        string sellManager = null;
        string rentManager = null;

        /// <summary>
        /// Tells the base class to use UTF-8 for its requests and responses.
        /// </summary>
        public Wz577888Post()
            : base(Encoding.UTF8)
        {
        }

        protected override void LoginProc()
        {
            //登录页面
            string body = PostHelper.DownloadString(loginUrl, loginUrl);
            curPage = HousePostWebPage.Create(body);
            // The .x/.y pair imitates a click on an image submit button, which is how the browser
            // reports that button in the posted form.
            curPage.SetValue("ctl00$SiteHeader$txtUsername", CurrentSiteUser.UserName);
            curPage.SetValue("ctl00$SiteHeader$txtPassword", CurrentSiteUser.Password);
            curPage.SetValue("ctl00$SiteHeader$btnLogin.x", "18");
            curPage.SetValue("ctl00$SiteHeader$btnLogin.y", "2");
            string actionUrl = curPage.Form.GetAttributeString("action", string.Empty);
            actionUrl = GetContextUrl(loginUrl, "/house/user/Login.aspx");
            PostHelper.PostForm(actionUrl, loginUrl, curPage,null ,ref body);
            // Read before re-checking the login, so a failed attempt can report the server's alert
            // text. With isDefault true it falls back to the generic form error.
            string error = GetErrorMsg(body, "LoginProc:", true);

            //判定登录状态
            body = PostHelper.DownloadString(loginUrl, loginUrl);
            if (body.Contains("退出") || body.Contains("欢迎您："))
            {
                body = PostHelper.DownloadString("http://house.wz.zj.cn/house/user/index.aspx",loginUrl);

                string exipreTimeString = null;
                bool isFree = false;
                // Takes the text between the expiry-date label and the next space. DateTime.Parse
                // throws if that text is not a date.
                if (CrawlHelper.TrySubString(body, "期日：", " ", ref exipreTimeString))
                {
                    DateTime exipreTime = DateTime.Parse(exipreTimeString);
                    // Any expiry on or after the server time sets isFree, which selects the URLs
                    // without the free=1 flag and the House.aspx manager. An expired or missing
                    // date selects the free=1 variants and the HouseFree2 manager.
                    if (exipreTime >= HouseGlobal.SrvDateTime)
                    {
                        isFree = true;
                    }
                }

                if (isFree)
                {
                    sellUrl = "http://house.wz.zj.cn/house/user/AddHouse.aspx?type=sell";
                    rentUrl = "http://house.wz.zj.cn/house/user/AddHouse.aspx?type=hack";

                    sellManager = "http://house.wz.zj.cn/house/user/House.aspx?type=sell";
                    rentManager = "http://house.wz.zj.cn/house/user/House.aspx?type=hack";
                }
                else
                {
                    sellUrl = "http://house.wz.zj.cn/house/user/AddHouse.aspx?type=sell&free=1";
                    rentUrl = "http://house.wz.zj.cn/house/user/AddHouse.aspx?type=hack&free=1";

                    sellManager = "http://house.wz.zj.cn/house/user/HouseFree2.aspx?type=sell";
                    rentManager = "http://house.wz.zj.cn/house/user/HouseFree2.aspx?type=hack";
                }

                LoginCallback(true, string.Empty);
            }
            else
            {
                LoginCallback(false, error);
            }
        }

        /// <summary>
        /// Looks for a message in order: a single-quoted alert, a double-quoted alert, then a 'msg'
        /// JSON value. A body under 50 characters is used whole, trimmed. The full body is always
        /// logged. With isDefault false the result may be null.
        /// </summary>
        string GetErrorMsg(string body, string tag, bool isDefault)
        {
            string msgError = null;
            // msgError was just set to null, so this first search always runs.
            if(string.IsNullOrEmpty(msgError))
            {
                CrawlHelper.TrySubString(body, "alert('", "'", ref msgError);
            }
            if (string.IsNullOrEmpty(msgError))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref msgError);
            }
            if (string.IsNullOrEmpty(msgError))
            {
                CrawlHelper.TrySubString(body, "'msg':'", "'", ref msgError);
            }
            if (string.IsNullOrEmpty(msgError) && body.Length < 50)
            {
                msgError = body.Trim();
            }

            LogManager.Error(Tag + tag + body);

            if (string.IsNullOrEmpty(msgError) && isDefault)
            {
                msgError = StringResource.FormError;
            }
            return msgError;
        }

        /// <summary>
        /// Checks the sell form for the listing-number label. sellUrl is null until LoginProc
        /// succeeds.
        /// </summary>
        public override bool CheckLogin()
        {
            return CheckLogin(sellUrl, "编号：");
        }

        protected override void PostHouseData()
        {
            // CurUrl is the chosen add-listing page. It serves as referrer, as the base for
            // relative URLs, and as the source of the type parameter used later.
            CurUrl = ((CurrentHouseData.DataType == HouseDataType.Sell) ? (sellUrl) : (rentUrl));
            string body = PostHelper.DownloadString(CurUrl, CurUrl);
            curPage = HousePostWebPage.Create(body);
            string error = GetErrorMsg(body, "PostHouseData 1", false);

            // An error that mentions the username label does not stop the post. Any other
            // extracted message ends this item through PostNext.
            if (!string.IsNullOrEmpty(error) && !error.Contains("用户名"))
            {
                PostNext(error);
                return;
            }

            {
                List<HouseImage> houseImages = CurrentHouseData.AllImages;

                // Only the first five images are sent, matching the five txtImage slots. With 7
                // images, images 1–5 go to slots 1–5.
                if (houseImages.Count > 5)
                {
                    houseImages = houseImages.GetRange(0, 5);
                }

                int index = 1;
                foreach (HouseImage houseImage in houseImages)
                {
                    // Each image is posted from a freshly downloaded copy of the form, so uploads
                    // never change curPage's own fields.
                    string imageBody = PostHelper.DownloadString(CurUrl, CurUrl);
                    HousePostWebPage imageCurPage = HousePostWebPage.Create(imageBody);

                    // All upload buttons and the add button are removed, and btnUpfile1 is then
                    // set. ASP.NET treats only that one button as clicked, so the post acts as an
                    // upload into slot 1.
                    for (int i = 1; i < 6; i++)
                    {
                        imageCurPage.Remove("ctl00$ctl00$body$content$btnUpfile" + i);
                    }

                        imageCurPage.Remove("ctl00$ctl00$body$content$btnAdd");
                        imageCurPage.AddField(new FileTextField(null, houseImage, "ctl00$ctl00$body$content$txtUpfile1", "image/jpeg"));
                        imageCurPage.SetValue("ctl00$ctl00$body$content$btnUpfile1", "上传");

                    string imageActionUrl = imageCurPage.Form.GetAttributeString("action", string.Empty);
                    imageActionUrl = GetContextUrl(CurUrl, imageActionUrl);

                    PostHelper.UploadImages(imageActionUrl, CurUrl, imageCurPage, null, ref imageBody);
                    if (!string.IsNullOrEmpty(imageBody))
                    {
                        imageCurPage = HousePostWebPage.Create(imageBody);
                        // The server returns the stored image name in txtImage1. It is copied into
                        // the matching slot on curPage, so the final submit refers to the uploaded
                        // files.
                        TextField imageField = imageCurPage.GetFieldByName("ctl00$ctl00$body$content$txtImage1");
                        if (imageField != null && !string.IsNullOrEmpty(imageField.FieldValue))
                        {
                            curPage.SetValue("ctl00$ctl00$body$content$txtImage" + index, imageField.FieldValue);
                        }
                    }
                    // The index advances even when an upload returns nothing, so slot numbers
                    // always follow image order and a failed image leaves its slot unset.
                    index++;
                }

                //基本信息
                foreach (HtmlElement element in curPage.Form.GetElementsByTagName("tr"))
                {
                    // A row's label comes from its first th, else its first td, else the whole row
                    // text.
                    string title = null;
                    List<HtmlElement> tagList = element.GetElementsByTagName("th");
                    if (tagList.Count > 0)
                    {
                        title = tagList[0].Text;
                    }
                    if (string.IsNullOrEmpty(title))
                    {
                        tagList = element.GetElementsByTagName("td");
                        if (tagList.Count > 0)
                        {
                            title = tagList[0].Text;
                        }
                    }
                    if (string.IsNullOrEmpty(title))
                    {
                        title = element.Text;
                    }

                    // Strips ASCII, no-break and ideographic spaces, so a label matches however
                    // the page pads it.
                    title = title.Replace(" ", "").Replace("\u00A0", "").Replace("\u3000", "");

                    // The listing-number row is left as the server rendered it.
                    if (title.Contains("编号："))
                    {
                        continue;
                    }
                    else if (title.Contains("地段："))
                    {
                        List<HtmlElement> selectList = element.GetElementsByTagName("select");
                        // Each row of the address page has a bold district heading and a set of
                        // segment links. These are collected into addressDick while the links are
                        // searched for the community name.
                        string splitBody = PostHelper.DownloadString("http://house.wz.zj.cn/house/Include/SelectAddress.aspx", CurUrl);
                        HtmlDocument splitHtml = HtmlDocument.Create(splitBody);
                        Dictionary<string, List<string>> addressDick = new Dictionary<string, List<string>>();
                        bool isLocation = false;
                        foreach (HtmlElement splitElement in splitHtml.GetElementsByTagName("tr"))
                        {
                            List<HtmlElement> splitTitleElements = splitElement.GetElementsByTagName("b");
                            if (splitTitleElements.Count > 0)
                            {
                                string splitTitle = splitTitleElements[0].Text.Trim();
                                // A repeated heading replaces its earlier list.
                                addressDick[splitTitle] = new List<string>();
                                foreach (HtmlElement splitNextElement in splitElement.GetElementsByTagName("a"))
                                {
                                    addressDick[splitTitle].Add(splitNextElement.Text.Trim());
                                    if (CrawlHelper.ContainsString(splitNextElement.Text, CurrentHouseData.CommName))
                                    {
                                        isLocation = true;
                                        curPage.SetSelectByText(selectList[0], splitTitle, 1);
                                        curPage.SetFieldValue(selectList[1], splitNextElement.Text.Trim());
                                        // The break leaves only the inner link loop. Later
                                        // districts are still scanned, and a later match sets both
                                        // selects again.
                                        break;
                                    }
                                }
                            }
                        }

                        // With no match, the district is chosen from Wymc and the segments read
                        // back for it. This assumes the selected text is one of the collected
                        // headings, or the dictionary lookup throws. If no segment matches, the
                        // first segment is used.
                        if (!isLocation)
                        {
                            curPage.SetSelectByText(selectList[0], CurrentHouseData.Wymc, 1);
                            string currentName = curPage.GetFieldByHtmlElement(selectList[0]).FieldValue;
                            foreach (string nextName in addressDick[currentName])
                            {
                                if (CrawlHelper.ContainsString(nextName, CurrentHouseData.CommName))
                                {
                                    isLocation = true;
                                    curPage.SetFieldValue(selectList[1], nextName);
                                    break;
                                }
                            }
                            if (!isLocation)
                            {
                                curPage.SetFieldValue(selectList[1], addressDick[currentName][0]);
                            }
                        }

                    }
                    else if (title.Contains("小区名称："))
                    {
                        List<HtmlElement> inputList = element.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputList[0], CurrentHouseData.AreaName);
                    }
                    else if (title.Contains("户型："))
                    {
                        List<HtmlElement> selectList = element.GetElementsByTagName("select");
                        HouseType houseType = CurrentHouseData.HouseType;
                        // Each house-type count is chosen by option value from its number. For
                        // example, RoomCount 3 selects the option whose value is "3".
                        curPage.SetSelectByValue(selectList[0], houseType.RoomCount.ToString(), -1);
                        curPage.SetSelectByValue(selectList[1], houseType.OfficeCount.ToString(), -1);
                        curPage.SetSelectByValue(selectList[2], houseType.ToiletCount.ToString(), -1);
                        curPage.SetSelectByValue(selectList[3], houseType.BalconyCount.ToString(), -1);
                        curPage.SetSelectByValue(selectList[4], houseType.CookroomCount.ToString(), -1);

                        curPage.SetSelectByText(selectList[5], CurrentHouseData.SubTypeName, 6);
                    }
                    else if (title.Contains("结构："))
                    {
                        List<HtmlElement> selectList = element.GetElementsByTagName("select");
                        curPage.SetSelectByText(selectList[0], CurrentHouseData.Jzjg, 1);

                        // The three one-character fitment codes are mapped to the site's option
                        // text. Any other value is passed through unchanged.
                        string fitment = CurrentHouseData.ShortGanjiFitmentType;
                        switch (fitment)
                        {
                            case "毛":
                                fitment = "无";
                                break;
                            case "简":
                                fitment = "一";
                                break;
                            case "精":
                                fitment = "高";
                                break;
                        }
                        curPage.SetSelectByText(selectList[1], fitment, 1);
                    }
                    else if (title.Contains("朝向："))
                    {
                        List<HtmlElement> selectList = element.GetElementsByTagName("select");
                        curPage.SetSelectByText(selectList[0], CurrentHouseData.ShortHouseOri, 1);
                        // The payment select shares this row and is always filled from RentData,
                        // whatever the listing type.
                        curPage.SetSelectByText(selectList[1], CurrentHouseData.RentData.Payment.ToGanjiVipString(), 1);
                    }
                    else if (title.Contains("面积："))
                    {
                        List<HtmlElement> inputList = element.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputList[0], CurrentHouseData.BuildArea.ToString());
                    }
                    else if (title.Contains("楼层："))
                    {

                        List<HtmlElement> selectList = element.GetElementsByTagName("select");
                        // The selects take the floor number and the total floor count as option
                        // values.
                        curPage.SetSelectByValue(selectList[0], CurrentHouseData.HouseFloor.ProFloor.ToString(), -1);
                        curPage.SetSelectByValue(selectList[1], CurrentHouseData.HouseFloor.FloorNum.ToString(), -1);
                    }
                    else if (title.Contains("价格："))
                    {
                        List<HtmlElement> inputList = element.GetElementsByTagName("input");
                        if (CurrentHouseData.DataType == HouseDataType.Rent)
                        {
                            curPage.SetFieldValue(inputList[0], CurrentHouseData.Price.ToString());
                        }
                        else
                        {
                            // Sale prices are entered per unit of area. Price is scaled by 10000
                            // and divided by BuildArea. For example, 120 × 10000 / 80 gives 15000,
                            // and the int cast drops any fraction.
                            float averageMoney = CurrentHouseData.Price * 10000f / CurrentHouseData.BuildArea;
                            curPage.SetFieldValue(inputList[0], ((int)averageMoney).ToString());
                        }
                    }
                    else if (title.Contains("设施："))
                    {
                        List<HtmlElement> inputList = element.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputList[0], CurrentHouseData.RentData.HouseHaveString);
                    }
                    else if (title.Contains("权："))
                    {
                        List<HtmlElement> selectList = element.GetElementsByTagName("select");
                        // The select is set to the "over five years" or "under five years" text
                        // from IsOverFiveYear, and the input gets HouseAge.
                        curPage.SetSelectByText(selectList[0], CurrentHouseData.IsOverFiveYear?"已满五年":"未满五年", 3);
                        List<HtmlElement> inputList = element.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputList[0], CurrentHouseData.HouseAge.ToString());
                    }
                    else if (title.Contains("联系人："))
                    {
                        List<HtmlElement> inputList = element.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputList[0], DisplayName);
                        curPage.SetFieldValue(inputList[1], MobileNo);
                    }
                    else if (title.Contains("联系单位："))
                    {
                        List<HtmlElement> inputList = element.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputList[0], HouseGlobal.CurrentUser.CompanyName);
                    }
                    else if (title.Contains("说明："))
                    {
                        List<HtmlElement> textareaList = element.GetElementsByTagName("textarea");
                        // The description is cut through CrawlHelper.SubString with a limit of
                        // 300.
                        curPage.SetFieldValue(textareaList[0], CrawlHelper.SubString(CurrentHouseData.ContentText, 300));
                    }
                }


                // The upload buttons are removed and the file inputs emptied, so the final post
                // carries no file and no upload-button click.
                for (int i = 1; i < 6; i++)
                {
                    curPage.Remove("ctl00$ctl00$body$content$btnUpfile" + i);
                    curPage.SetValue("ctl00$ctl00$body$content$txtUpfile" + i, string.Empty);
                }

                string actionUrl = curPage.Form.GetAttributeString("action", string.Empty);
                actionUrl = GetContextUrl(CurUrl, actionUrl);

                // The type value ("sell" or "hack") is used to recognise this listing's result
                // link in the response.
                string type = HouseHelper.Instance.GetUrlParamByName(CurUrl, "type");

                // Blocks the calling thread for 20 seconds before every submit.
                Thread.Sleep(20 * 1000);

                PostHelper.UploadImages(actionUrl, CurUrl, curPage, null, ref body);
                // If the server asks for the district and segment again, the address value is read
                // from the old page before curPage is replaced. It is then copied into a form
                // rebuilt from the response and posted once more.
                if (body.Contains("请选择区域和地段"))
                {
                    string address = curPage.GetFieldByName("ctl00$ctl00$body$content$ddlAddress").FieldValue;
                    curPage = HousePostWebPage.Create(body);
                    curPage.SetValue("ctl00$ctl00$body$content$ddlAddress", address);
                    PostHelper.UploadImages(actionUrl, CurUrl, curPage, null, ref body);
                }

                // Success is either the published message or a result link for this type.
                if (body.Contains("发布成功") || body.IndexOf("result.aspx?type=" + type + "&id=", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    string curItemUrl = null;
                    string curHouseId = null;
                    if (body.IndexOf("result.aspx?type=" + type + "&id=", StringComparison.InvariantCultureIgnoreCase) > -1)
                    {
                        string resultUrl = null;
                        // The result page is reached through a location.href redirect, and the
                        // listing id is read from that redirect URL.
                        if (CrawlHelper.TrySubString(body, "location.href = '", "'", ref resultUrl))
                        {
                            resultUrl = GetContextUrl(CurUrl, resultUrl);
                            body = PostHelper.DownloadString(resultUrl, CurUrl);
                        }
                        curHouseId = HouseHelper.Instance.GetUrlParamByName(resultUrl, "id");

                        HtmlDocument doc = HtmlDocument.Create(body);
                        foreach (HtmlElement itemElement in doc.GetElementsByTagName("a"))
                        {
                            // The listing URL is the href of the first link labelled "view this
                            // info" or "view listing".
                            if (CrawlHelper.ContainsString(itemElement.Text, "查看此信息") || CrawlHelper.ContainsString(itemElement.Text, "查看房源"))
                            {
                                curItemUrl = itemElement.GetAttributeString("href", string.Empty);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // With no result link, the manager page is searched instead. The first
                        // "modify" button's onclick, resolved against the manager URL, supplies
                        // both the item URL and the id.
                        string manageUrl=((CurrentHouseData.DataType == HouseDataType.Sell) ? (sellManager) : (rentManager));
                        body = PostHelper.DownloadString(manageUrl);
                        HtmlDocument doc = HtmlDocument.Create(body);
                        foreach (HtmlElement itemElement in doc.GetElementsByTagName("input"))
                        {
                            if (itemElement.GetAttributeString("value", string.Empty) == "修改")
                            {
                                curItemUrl = GetContextUrl(manageUrl,itemElement.GetAttributeString("onclick", string.Empty));
                                curHouseId=HouseHelper.Instance.GetUrlParamByName(curItemUrl,"id");
                                break;
                            }
                        }
                    }

                    //发布完成
                    ItemPostStop(HousePostStatus.Create(true, curItemUrl, curHouseId));
                }
                else if (body.Contains("正在审核中"))
                {
                    // A listing under review is reported through PostNext, not counted as a
                    // finished post.
                    PostNext("您的信息发布成功！正在审核中");
                }
                else if (body.Contains("无法找到此页信息"))
                {
                    PostNext("无法找到此页信息");
                }
                else
                {
                    error = GetErrorMsg(body, "SubmitPost:", true);
                    string curTmpUrl = null;
                    // If the response redirects, the message is taken from the redirected page
                    // instead and replaces the first one.
                    if (CrawlHelper.TrySubString(body, "location.href = '", "'", ref curTmpUrl))
                    {
                        error = GetErrorMsg(PostHelper.DownloadString(GetContextUrl(CurUrl, curTmpUrl)), "SubmitPost:", true);
                    }
                    // The image-code callback is called at most once: false with the message when
                    // the error mentions a verification code, otherwise true. It is cleared after
                    // use so a later pass cannot call it again.
                    if (error.Contains("验证码") && InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(false, error);
                        InputImageCodeCallbackHandler = null;
                    }
                    else
                    {
                        if (InputImageCodeCallbackHandler != null)
                        {
                            InputImageCodeCallbackHandler(true, string.Empty);
                            InputImageCodeCallbackHandler = null;
                        }
                        PostNext(error);
                    }
                }
            }          
        }
    }
}
