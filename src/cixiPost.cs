/*
 * Posts and deletes house listings on one gb2312-encoded property site by driving its HTML forms
 * through HousePostBase. LoginProc loads the login page, fills the username and password into
 * curPage and posts it, judging success by a marker text in the reply. PostHouseData reuses
 * curPage for the publish form: it walks the form's rows, fills each field a row's label names
 * from CurrentHouseData, posts, and on success reads the new listing's id from the member list
 * page. Results go back through LoginCallback, through ItemPostStop for success and through
 * PostNext with a message from GetErrorMessage for failure.
 */
using Openlab.Utils.Html;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace HouseClient
{
    public class CixiPost : HousePostBase
    {
        private string Tag = "ZzjjwPost.";

        /// <summary>
        /// Parsed form currently being filled; LoginProc sets it and PostHouseData replaces it, so
        /// it holds whichever page was loaded last.
        /// </summary>
        HousePostWebPage curPage = null;

        private string loginUrl = "http://fdc.cixi.cn/login.asp";

        private string rentUrl = "http://fdc.cixi.cn/fcfb.asp";

        /// <summary>
        /// Hands the gb2312 encoding to HousePostBase for this site's pages.
        /// </summary>
        public CixiPost()
            : base(System.Text.Encoding.GetEncoding("gb2312"))
        {

        }

        protected override void LoginProc()
        {
            // The login page is requested with its own URL as referer.
            string body = PostHelper.DownloadString(loginUrl, loginUrl);

            curPage = HousePostWebPage.Create(body);

            curPage.SetValue("username", CurrentSiteUser.UserName);
            curPage.SetValue("password", CurrentSiteUser.Password);

            // The form's action attribute, or an empty string when it is absent, is resolved
            // against the login page URL before posting.
            string url = curPage.Form.GetAttributeString("action", string.Empty);
            url = GetContextUrl(loginUrl, url);

            // PostForm overwrites body with the reply, and the marker test below reads that reply.
            PostHelper.PostForm(url, loginUrl, curPage, null, ref  body);

            if (body.Contains("管理信息"))
            {
                LoginCallback(true, string.Empty);
            }
            else
            {
                string error = GetErrorMessage(body, "LoginProc:");
                LoginCallback(false, error);
            }

        }
        /// <summary>
        /// Builds a readable failure message from a reply, logging the whole reply first. It tries
        /// in order: a single-quoted alert's text, a double-quoted alert's text, the whole reply if
        /// it is under 50 characters, the first li of a ul with class errorMessage (or that ul's
        /// own text), the first table's text without its heading word, and finally
        /// StringResource.FormError. A short reply is returned verbatim, even when it is empty,
        /// because the FormError fallback sits only in the long-reply branch.
        /// </summary>
        private string GetErrorMessage(string body, string tag)
        {
            string error = null;

            LogManager.Error(Tag + tag + ":" + body);

            CrawlHelper.TrySubString(body, "alert('", "'", ref error);
            if (string.IsNullOrEmpty(error))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref error);
            }
            if (string.IsNullOrEmpty(error))
            {
                if (body.Length < 50)
                {
                    error = body;
                }
                else
                {
                    HtmlDocument document = HtmlDocument.Create(body);
                    List<HtmlElement> eles = document.GetElementsByTagName("ul");
                    foreach (HtmlElement ele in eles)
                    {
                        if (ele.CssClass == "errorMessage")
                        {
                            List<HtmlElement> liList = ele.GetElementsByTagName("li");
                            if (liList.Count > 0)
                            {
                                error = liList[0].Text;
                            }
                            else
                            {
                                error = ele.Text.Trim();
                            }
                            break;
                        }
                    }

                    if (string.IsNullOrEmpty(error))
                    {
                        eles = document.GetElementsByTagName("table");
                        foreach (HtmlElement ele in eles)
                        {
                            // Only the first table is read, because the loop breaks after one
                            // pass.
                            error = ele.Text.Replace("提示信息", "").Trim();
                            break;
                        }
                    }

                    if (string.IsNullOrEmpty(error))
                    {
                        error = StringResource.FormError;
                    }
                }
            }

            return error;
        }

        /// <summary>检测登录</summary>
        public override bool CheckLogin()
        {
            // Delegates to the base check, using the publish page URL and the publish-type label
            // text as the marker.
            return base.CheckLogin(rentUrl, "发布类型");
        }

        /// <summary>服务器端删除</summary>
        protected override bool RemoteDeleteHouseData()
        {
            // The delete form is built from scratch rather than parsed. It has fixed fields plus
            // the listing's stored id from CurDataRefId, and it is posted with CurUrl as referer.
            string url = "http://fdc.cixi.cn/userlogin.asp?act=del";
            HousePostWebPage page = new HousePostWebPage();
            page.SetValue("n", "1");
            page.SetValue("id", CurDataRefId);
            page.SetValue("page", "1");
            page.SetValue("Submit", "删除");
            string body = null;
            PostHelper.PostForm(url, CurUrl, page, null, ref body);
            // Only the site's delete success message counts as deleted.
            return body != null && body.Contains("删除成功");
        }

        protected override void DeleteHouseData()
        {
            // A successful delete reports an empty URL and id; a failure passes a fixed message to
            // PostNext.
            if (RemoteDeleteHouseData())
                ItemPostStop(HousePostStatus.Create(true, string.Empty, string.Empty));
            else
                PostNext("删除失败");
        }

        protected override void PostHouseData()
        {
            // CurUrl is set here and later serves as the referer and as the base for resolving the
            // form action and the list page path.
            CurUrl = rentUrl;
            string body = PostHelper.DownloadString(CurUrl, CurUrl);

            // The publish-type label text marks the publish form; any other reply is turned into a
            // failure message by GetErrorMessage.
            if (body.Contains("发布类型"))
            {
                curPage = HousePostWebPage.Create(body);
                // Each row is classified by a label: the first th's text, otherwise the first td's
                // text, otherwise the whole row text. The else-if chain below matches by substring
                // and the first hit wins. A row whose label contains several keywords therefore
                // gets only the earliest branch, and rows with no keyword keep the values the form
                // already had.
                foreach (HtmlElement tr in curPage.Form.GetElementsByTagName("tr"))
                {
                    string label = null;
                    List<HtmlElement> ths = tr.GetElementsByTagName("th");
                    if (ths.Count > 0)
                    {
                        label = ths[0].Text;
                    }
                    if (string.IsNullOrEmpty(label))
                    {
                        List<HtmlElement> tds = tr.GetElementsByTagName("td");
                        if (tds.Count > 0)
                        {
                            label = tds[0].Text;
                        }
                    }

                    if (string.IsNullOrEmpty(label))
                    {
                        label = tr.Text;
                    }
                    if (label.Contains("发布类型"))
                    {
                        //发布类型
                        List<HtmlElement> selects = tr.GetElementsByTagName("select");
                        string select = null;

                        // The first select gets one of four option texts. CommunityBuy uses the
                        // first pair and other subtypes the second pair; within each pair, Sell
                        // takes the first text and any other DataType the second.
                        if (CurrentHouseData.SubType == HouseDataSubType.CommunityBuy)
                        {
                            select = CurrentHouseData.DataType == HouseDataType.Sell ? "求购" : "求租";
                        }
                        else
                        {
                            select = CurrentHouseData.DataType == HouseDataType.Sell ? "出售" : "出租";
                        }
                        curPage.SetSelectByText(selects[0], select);
                        //小区名称
                        curPage.SetSelectByText(selects[1], CurrentHouseData.CommName);
                    }
                    else if (label.Contains("物业名称"))
                    {
                        //物业名称
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputs[0], CurrentHouseData.Title);
                    }
                    else if (label.Contains("物业地址"))
                    {
                        //物业地址
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputs[0], CurrentHouseData.Address);
                    }
                    else if (label.Contains("建成日期"))
                    {
                        //建成日期
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputs[0], CurrentHouseData.HouseAge.ToString());
                    }
                    else if (label.Contains("物业类型"))
                    {
                        //物业类型
                        List<HtmlElement> selects = tr.GetElementsByTagName("select");
                        curPage.SetSelectByText(selects[0], CurrentHouseData.SubTypeName);
                    }
                    else if (label.Contains("物业套型"))
                    {
                        //物业套型
                        List<HtmlElement> selects = tr.GetElementsByTagName("select");
                        HouseType ht = CurrentHouseData.HouseType;
                        // The five selects are expected in the order room, office, toilet,
                        // cookroom, balcony. Each count passes through
                        // CrawlHelper.CovertIntToToUpper before it is matched against option text.
                        curPage.SetSelectByText(selects[0], CrawlHelper.CovertIntToToUpper(ht.RoomCount));
                        curPage.SetSelectByText(selects[1], CrawlHelper.CovertIntToToUpper(ht.OfficeCount));
                        curPage.SetSelectByText(selects[2], CrawlHelper.CovertIntToToUpper(ht.ToiletCount));
                        curPage.SetSelectByText(selects[3], CrawlHelper.CovertIntToToUpper(ht.CookroomCount));
                        curPage.SetSelectByText(selects[4], CrawlHelper.CovertIntToToUpper(ht.BalconyCount));
                    }
                    else if (label.Contains("基础设施"))
                    {
                        //基础设施
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        // SelectedCheckboxByNextText gets the row's first input and the HouseHave
                        // text to tick checkboxes against.
                        curPage.SelectedCheckboxByNextText(inputs[0], CurrentHouseData.RentData.HouseHave, false);
                    }
                    else if (label.Contains("面积"))
                    {
                        //面积 、 建筑面积
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        // The area row holds two inputs: UseArea goes in the first and BuildArea
                        // in the second.
                        curPage.SetFieldValue(inputs[0], CurrentHouseData.UseArea.ToString());
                        curPage.SetFieldValue(inputs[1], CurrentHouseData.BuildArea.ToString());
                    }
                    else if (label.Contains("朝向"))
                    {
                        //朝向、室内情况
                        List<HtmlElement> selects = tr.GetElementsByTagName("select");
                        //朝向
                        curPage.SetSelectByText(selects[0], CurrentHouseData.ShortHouseOri);

                        //室内情况
                        string select = CurrentHouseData.ShortGanjiFitmentType;
                        // The short fitment value is mapped onto the site's three interior
                        // options: 毛 becomes 未, 简 and 中 become 普, and any other value, including
                        // null, becomes 豪.
                        switch (select)
                        {
                            case "毛":
                                select = "未";
                                break;
                            case "简":
                            case "中":
                                select = "普";
                                break;
                            default:
                                select = "豪";
                                break;
                        }

                        curPage.SetSelectByText(selects[1], select);
                    }
                    else if (label.Contains("所在楼层"))
                    {
                        //所在楼层
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        // This row also carries the price input, so Price is written to its second
                        // input.
                        curPage.SetFieldValue(inputs[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                        //租金
                        curPage.SetFieldValue(inputs[1], CurrentHouseData.Price.ToString());
                    }
                    else if (label.Contains("楼层总数"))
                    {
                        //楼层总数
                        List<HtmlElement> inputs = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputs[0], CurrentHouseData.HouseFloor.FloorNum.ToString());
                        //建筑结构
                        List<HtmlElement> selects = tr.GetElementsByTagName("select");
                        // The building-structure select is given the fixed value "30" whatever the
                        // listing holds.
                        curPage.SetFieldValue(selects[0], "30");
                    }
                    else if (label.Contains("注："))
                    {
                        //物业简介

                        //替换掉<a网站地址</a>，不然服务器端有URL地址黑名单禁止发布
                        List<HtmlElement> textareas = tr.GetElementsByTagName("textarea");
                        // Line breaks are kept before tags are stripped: <br> and <p> in any case
                        // become CRLF and </p> is dropped. For example, "a<br>b<p>c</p>" becomes
                        // "a\r\nb\r\nc" before GetInnerText and Trim.
                        Regex regex = new Regex("<br>|<p>", RegexOptions.IgnoreCase);
                        string content = regex.Replace(CurrentHouseData.Content, "\r\n");

                        regex = new Regex("</p>", RegexOptions.IgnoreCase);
                        content = regex.Replace(content, string.Empty);

                        content = HouseHelper.Instance.GetInnerText(content).Trim();

                        curPage.SetFieldValue(textareas[0], content);
                    }


                }

                // The form action is resolved against the publish page URL, and the reply to the
                // post replaces body.
                string url = curPage.Form.GetAttributeString("action", string.Empty);
                url = GetContextUrl(CurUrl, url);


                PostHelper.PostForm(url, CurUrl, curPage, null, ref body);

                // Success is judged by the publish-success text; the new id is then read from the
                // member list page.
                if (body.Contains("发布成功"))
                {
                    string houseUrl = null;
                    string id = null;

                    //取出返回主页中的houseId
                    url = "/userlogin.asp?n=1";
                    url = GetContextUrl(CurUrl, url);
                    body = PostHelper.DownloadString(url);
                    HtmlDocument document = HtmlDocument.Create(body);
                    // The value of the first checkbox input found is taken as the listing id, and
                    // the public house URL is built from it. If there is no checkbox, success is
                    // still reported with a null URL and id.
                    foreach (HtmlElement input in document.GetElementsByTagName("input"))
                    {
                        string inputType = input.GetAttributeString("type", string.Empty);
                        if (inputType.Contains("checkbox"))
                        {
                            id = input.GetAttributeString("value", string.Empty);
                            houseUrl = "http://fdc.cixi.cn/home.asp?id=" + id;
                            break;
                        }
                    }
                    ItemPostStop(HousePostStatus.Create(true, houseUrl, id));
                    return;
                }
                else
                {
                    // The log tag tells a rejected submission apart from a publish form that
                    // failed to load.
                    string error = GetErrorMessage(body, "PostHouseData2:");
                    PostNext(error);
                }
            }
            else
            {
                string error = GetErrorMessage(body, "PostHouseData:");
                PostNext(error);
            }
        }
    }
}
