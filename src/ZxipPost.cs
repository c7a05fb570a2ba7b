/*
 * Logs into a listing site and publishes or deletes one listing per call. Login first posts the
 * login form with type "中介公司". If the response lacks the "二手房发布系统" text, it retries once as "通行证"
 * before reporting the page's validation error. PostHouseData loads the add form, fills it by
 * matching each row's label and posts it; a failing response becomes a message through
 * GetErrorMessage. DeleteHouseData posts a delete form for CurDataRefId through
 * RemoteDeleteHouseData and reports the result with ItemPostStop or PostNext.
 */
using Openlab.Utils.Html;
using System;
using System.Collections.Generic;
using System.Text;

namespace HouseClient
{
    public class ZxipPost : HousePostBase
    {
        #region 实例变量

        /// <summary>
        /// Prefix for log entries written by GetErrorMessage, followed by the caller's tag and the
        /// body.
        /// </summary>
        private string Tag = "ZxipPost.";
        /// <summary>
        /// Form parsed from the most recent login or add page; each method that uses it replaces it
        /// first.
        /// </summary>
        private HousePostWebPage curPage = null;
        #endregion

        #region  url

        private string loginUrl = "http://house.zxip.com/Account/login";
        /// <summary>
        /// The single add form used for every listing, and also the page CheckLogin probes.
        /// </summary>
        private string rentUrl = "http://house.zxip.com/Account/sellhouseAdd";
        #endregion

        #region 初始化

        public ZxipPost()
            : base(Encoding.UTF8)
        {

        }

        #endregion

        protected override void LoginProc()
        {
            LoginByType("中介公司");
        }

        /// <summary>
        /// Downloads a fresh login page on every attempt, so the retry posts a newly parsed form
        /// and not the one from the first try.
        /// </summary>
        private void LoginByType(string loginType)
        {
            var body = this.PostHelper.DownloadString(loginUrl, loginUrl);

            this.curPage = HousePostWebPage.Create(body);
            this.curPage.SetValue("UserName", this.CurrentSiteUser.UserName);
            this.curPage.SetValue("PassWord", this.CurrentSiteUser.Password);
            // LoginType is removed and then set, so the posted form carries the chosen type
            // instead of the page's own value.
            this.curPage.Remove("LoginType");
            this.curPage.SetValue("LoginType", loginType);
            
            var contextUrl = this.curPage.Form.GetAttributeString("action", string.Empty);
            contextUrl = HousePostBase.GetContextUrl(this.loginUrl, contextUrl);
            this.PostHelper.PostForm(contextUrl, this.loginUrl, this.curPage, null, ref body);

            // Success is recognised only by "二手房发布系统" appearing in the response.
            if (body.Contains("二手房发布系统"))
            {
                this.LoginCallback(true, string.Empty);
            }
            else
            {
                // A failed "中介公司" attempt retries once as "通行证". A failure there reports an error,
                // so recursion stops after two attempts.
                if (loginType == "中介公司")
                {
                    LoginByType("通行证");
                    return;
                }
                
                string errorMessage = null;
                HtmlDocument htmlDoc = HtmlDocument.Create(body);
                // The message is the trimmed text of the first div whose class contains
                // "validation-summary-errors", else the shared FormError text.
                foreach (var div in htmlDoc.GetElementsByTagName("div"))
                {
                    if (CrawlHelper.ContainsString(div.CssClass, "validation-summary-errors"))
                    {
                        errorMessage = div.Text.Trim();
                        break;
                    }
                }

                if (string.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = StringResource.FormError;
                }

                this.LoginCallback(false, errorMessage);
            }
        }

        /// <summary>
        /// 提取错误信息
        /// </summary>
        private string GetErrorMessage(string body, string tag)
        {
            string errorMessage = null;
            // Every call first logs the whole body under Tag plus the caller's tag.
            LogManager.Error(Tag + tag + ":" + body);

            // Message sources are tried in order: a single-quoted alert, then a double-quoted
            // alert, then the body itself when it is short, then page elements, and last
            // FormError.
            CrawlHelper.TrySubString(body, "alert('", "'", ref errorMessage);

            if (string.IsNullOrEmpty(errorMessage))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref errorMessage);
            }

            if (string.IsNullOrEmpty(errorMessage))
            {
                // A body under 50 characters is returned whole; for example, a 20-character
                // plain-text reply becomes the message unchanged.
                if (body.Length < 50)
                {
                    errorMessage = body;
                }
                else
                {
                    HtmlDocument htmlDoc = HtmlDocument.Create(body);
                    // The first ul with class exactly "errorMessage" wins: its first li text
                    // untrimmed, or its own trimmed text when it has no li.
                    var eles = htmlDoc.GetElementsByTagName("ul");
                    foreach (var ele in eles)
                    {
                        if (ele.CssClass == "errorMessage")
                        {
                            var lis = ele.GetElementsByTagName("li");
                            if (lis.Count > 0)
                            {
                                errorMessage = lis[0].Text;
                            }
                            else
                            {
                                errorMessage = ele.Text.Trim();
                            }
                            break;
                        }
                    }

                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        // Otherwise the first table's text, with "提示信息" removed and trimmed, is
                        // used. Only that one table is looked at.
                        eles = htmlDoc.GetElementsByTagName("table");
                        foreach (var ele in eles)
                        {
                            errorMessage = ele.Text.Replace("提示信息", "").Trim();
                            break;
                        }
                    }

                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        errorMessage = StringResource.FormError;
                    }
                }
            }

            return errorMessage;
        }

        public override bool CheckLogin()
        {
            // Uses the add form and its "房源类型" label as the logged-in check.
            return this.CheckLogin(this.rentUrl, "房源类型");
        }

        /// <summary>
        /// Posts a delete form for CurDataRefId. True only when the site answers that it was
        /// deleted.
        /// </summary>
        protected override bool RemoteDeleteHouseData()
        {
            string url = "http://house.zxip.com/Account/sellhouseDelete";
            // Built as an empty page rather than parsed from the site, so only these four fields
            // are posted; CurUrl is sent as the referrer.
            var deleteData = new HousePostWebPage();
            deleteData.SetValue("n", "1");
            deleteData.SetValue("id", this.CurDataRefId);//要删除的id
            deleteData.SetValue("page", "1");
            deleteData.SetValue("Submit", "删除");

            string body = null;
            this.PostHelper.PostForm(url, this.CurUrl, deleteData, null, ref body);
            return body != null && body.Contains("删除成功");
        }

        protected override void DeleteHouseData()
        {
            // A success is reported with an empty url and refId.
            if (this.RemoteDeleteHouseData())
                this.ItemPostStop(HousePostStatus.Create(true, string.Empty, string.Empty));
            else
                this.PostNext("删除失败");
        }

        protected override void PostHouseData()
        {
            // The same add form serves sell and rent; the data type only changes the first select.
            this.CurUrl = this.rentUrl;
            var body = this.PostHelper.DownloadString(this.CurUrl, this.CurUrl);

            // The "房源类型" label marks a loaded form. Any other page goes to GetErrorMessage.
            if (body.Contains("房源类型"))
            {
                this.curPage = HousePostWebPage.Create(body);
                foreach (var row in this.curPage.Form.GetElementsByTagName("tr"))
                {
                    // A row's label is the first th text, else the first td text, else the whole
                    // row text. Branches match that label, so text in later cells decides only
                    // when no th or td label is found.
                    string tip = null;
                    var columns = row.GetElementsByTagName("th");
                    if (columns.Count > 0)
                    {
                        tip = columns[0].Text;
                    }

                    if (string.IsNullOrEmpty(tip))
                    {
                        columns = row.GetElementsByTagName("td");
                        if (columns.Count > 0)
                        {
                            tip = columns[0].Text;
                        }
                    }

                    if (string.IsNullOrEmpty(tip))
                    {
                        tip = row.Text;
                    }

                    if (tip.Contains("房源类型："))
                    {
                        var ctrls = row.GetElementsByTagName("select");
                        
                        string dataTypeText = null;
                        // A CommunityBuy sub-type turns the listing into a wanted ad. For example, Sell
                        // becomes "求购" rather than "出售".
                        if (this.CurrentHouseData.SubType == HouseDataSubType.CommunityBuy)
                        {
                            dataTypeText = this.CurrentHouseData.DataType == HouseDataType.Sell ? "求购" : "求租";
                        }
                        else
                        {
                            dataTypeText = this.CurrentHouseData.DataType == HouseDataType.Sell ? "出售" : "出租";
                        }
                        // The three selects are set in order to the type text, CommName and
                        // SubTypeName.
                        this.curPage.SetSelectByText(ctrls[0], dataTypeText);
                        this.curPage.SetSelectByText(ctrls[1], this.CurrentHouseData.CommName);
                        this.curPage.SetSelectByText(ctrls[2], this.CurrentHouseData.SubTypeName);
                    }
                    else if (tip.Contains("标题："))
                    {
                        var ctrls = row.GetElementsByTagName("input");
                        this.curPage.SetFieldValue(ctrls[0], this.CurrentHouseData.Title);
                    }
                    else if (tip.Contains("地址："))
                    {
                        var ctrls = row.GetElementsByTagName("input");
                        this.curPage.SetFieldValue(ctrls[0], this.CurrentHouseData.Address);
                    }
                    else if (tip.Contains("面积："))
                    {
                        var ctrls = row.GetElementsByTagName("input");
                        // UseArea goes into the first input and BuildArea into the second.
                        this.curPage.SetFieldValue(ctrls[0],
                            this.CurrentHouseData.UseArea.ToString());

                        this.curPage.SetFieldValue(ctrls[1],
                            this.CurrentHouseData.BuildArea.ToString());
                    }
                    else if (tip.Contains("套型："))
                    {
                        var ctrls = row.GetElementsByTagName("select");
                        var houseType = this.CurrentHouseData.HouseType;
                        this.curPage.SetSelectByText(ctrls[0], CrawlHelper.CovertIntToToUpper(houseType.RoomCount));
                        this.curPage.SetSelectByText(ctrls[1], CrawlHelper.CovertIntToToUpper(houseType.OfficeCount));
                        this.curPage.SetSelectByText(ctrls[2], CrawlHelper.CovertIntToToUpper(houseType.ToiletCount));
                        // The fourth select in this row takes the orientation text, not a kitchen
                        // count.
                        this.curPage.SetSelectByText(ctrls[3], this.CurrentHouseData.ShortHouseOri);
                    }
                    else if (tip.Contains("租金："))
                    {
                        var ctrls = row.GetElementsByTagName("input");
                        this.curPage.SetFieldValue(ctrls[0],
                            this.CurrentHouseData.Price.ToString());
                    }
                    else if (tip.Contains("建成日期："))
                    {
                        var ctrls = row.GetElementsByTagName("input");
                        // HouseAge is written as its ToString text into the completion-date field.
                        this.curPage.SetFieldValue(ctrls[0],
                            this.CurrentHouseData.HouseAge.ToString());
                    }
                    else if (tip.Contains("所在楼层"))
                    {
                        var ctrls = row.GetElementsByTagName("input");
                        this.curPage.SetFieldValue(ctrls[0],
                            this.CurrentHouseData.HouseFloor.ProFloor.ToString());
                        this.curPage.SetFieldValue(ctrls[1],
                            this.CurrentHouseData.HouseFloor.FloorNum.ToString());
                    }
                    else if (tip.Contains("物业类型"))
                    {
                        var ctrls = row.GetElementsByTagName("select");
                        this.curPage.SetSelectByText(ctrls[0],
                            this.CurrentHouseData.SubTypeName);
                    }
                    else if (tip.Contains("基础设施："))
                    {
                        var ctrls = row.GetElementsByTagName("input");
                        // Checkboxes are picked by the text that follows each one, matched against
                        // HouseHave.
                        this.curPage.SelectedCheckboxByNextText(ctrls[0],
                            this.CurrentHouseData.RentData.HouseHave);
                    }
                    else if (tip.Contains("房源特色："))
                    {
                        var ctrls = row.GetElementsByTagName("input");

                        // Traffic is a comma-separated list whose parts are matched to checkbox
                        // texts. An empty Traffic leaves the checkboxes as loaded.
                        if (!string.IsNullOrEmpty(this.CurrentHouseData.Traffic))
                        {
                            var trafs = this.CurrentHouseData.Traffic.Split(',');
                            this.curPage.SelectedCheckboxByNextText(ctrls[0],
                                new List<string>(trafs));
                        }
                    }
                    else if (tip.Contains("装修程度："))
                    {
                        var ctrls = row.GetElementsByTagName("select");
                        var ganjiFitmentType = this.CurrentHouseData.ShortGanjiFitmentType;
                        // Only "中" is mapped, to "简"; other values are matched unchanged.
                        switch (ganjiFitmentType)
                        {
                            case "中":
                                ganjiFitmentType = "简";
                                break;
                        }

                        this.curPage.SetSelectByText(ctrls[0],
                            ganjiFitmentType);
                    }
                    else if (tip.Contains("注："))
                    {
                        var ctrls = row.GetElementsByTagName("textarea");
                        //房屋介绍

                        System.Text.RegularExpressions.Regex reg1 = new System.Text.RegularExpressions.Regex("<br>|<p>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        // Turns the HTML description into plain text. <br> and <p> become CRLF in
                        // any letter case, </p> is dropped, and GetInnerText strips what remains
                        // before the trim. For example, "<p>A</p><p>B</p>" becomes "\r\nA\r\nB"
                        // before GetInnerText and trimming.
                        string content = reg1.Replace(CurrentHouseData.Content, "\r\n");
                        System.Text.RegularExpressions.Regex reg2 = new System.Text.RegularExpressions.Regex("</p>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        content = reg2.Replace(content, string.Empty);
                        content = HouseHelper.Instance.GetInnerText(content).Trim();
                        this.curPage.SetFieldValue(ctrls[0], content);
                    }
                    else if (tip.Contains("联系人："))
                    {
                        var ctrls = row.GetElementsByTagName("input");
                        // The first input takes DisplayName and the second MobileNo.
                        this.curPage.SetFieldValue(ctrls[0], this.DisplayName);
                        this.curPage.SetFieldValue(ctrls[1], this.MobileNo);
                    }
                }

                var contextUrl = this.curPage.Form.GetAttributeString("action", string.Empty);
                contextUrl = HousePostBase.GetContextUrl(this.CurUrl, contextUrl);
                this.PostHelper.PostForm(contextUrl, this.CurUrl, this.curPage, null, ref body);
                // Success requires "发布成功" in the response. url and refId stay null, so the
                // reported status carries no link or id.
                if (body.Contains("发布成功"))
                {
                    string url = null;
                    string refId = null;

                    this.ItemPostStop(HousePostStatus.Create(true, url, refId));
                }
                else
                {
                    string errorMessage = this.GetErrorMessage(body, "PostHouseData2:");

                    this.PostNext(errorMessage);
                }
            }
            else
            {
                string errorMessage = this.GetErrorMessage(body, "PostHouseData:");

                this.PostNext(errorMessage);
            }
        }
    }

}
