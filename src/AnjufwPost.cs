/*
 * Logs in to a property-listing website and publishes or deletes sale and rental listings by
 * filling and posting its HTML forms through the PostHelper of the base class. LoginProc fills the
 * login form and hands off to SubmitLogin. SubmitLogin first tries account type "1" and, if that
 * fails, retries once as type "5", which also switches the publish and management addresses.
 * PostHouseData downloads the publish form, fills it row by row from CurrentHouseData, posts it,
 * and then reads the management list to find the new listing's id and link. Results go back
 * through LoginCallback, ItemPostStop or PostNext, and every step sets CurUrl before it is used as
 * referrer and base address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.IO;
using Openlab.Utils.Html;

namespace HouseClient
{
    public class AnjufwPost : HousePostBase
    {
        /// <summary>
        /// Prefix for the log entries that GetErrorMessage writes; the caller's tag and the raw
        /// body follow it.
        /// </summary>
        private string Tag = "AnjufwPost.";
        /// <summary>
        /// The form being filled at the moment. LoginProc, PostHouseData and DeleteHouseData
        /// replace it, and SubmitLogin and SelectCheckBox read it.
        /// </summary>
        HousePostWebPage curPage = null;
        string loginUrl = "http://www.anjufw.cn/member/login.asp";
        /// <summary>
        /// SubmitLogin overwrites sellUrl and rentUrl after a successful type "5" login, so
        /// CheckLogin and PostHouseData use whichever values are current.
        /// </summary>
        string sellUrl = "http://www.anjufw.cn/member/eshouse_fabu.asp";
        string rentUrl = "http://www.anjufw.cn/member/eshouse_fabu1.asp";
        /// <summary>
        /// Holds the listings that have already triggered a logout and re-login after an
        /// expired-membership reply, so each listing gets at most one such retry.
        /// </summary>
        List<HouseData> _loginList = new List<HouseData>();
        /// <summary>
        /// Pages are read and forms are posted using the GB2312 encoding passed to the base
        /// constructor.
        /// </summary>
        public AnjufwPost() : base(Encoding.GetEncoding("gb2312")) { }


        /// <summary>
        /// Downloads the login page and keeps only the form that GetFormHtmlByIndex returns for
        /// index 2. It then fills in the user name and password and submits as account type "1".
        /// CurUrl is set to the login page first, because SubmitLogin resolves the form action
        /// against it and sends it as referrer.
        /// </summary>
        protected override void LoginProc()
        {
            string body = PostHelper.DownloadString(loginUrl, loginUrl);
            CurUrl = loginUrl;
            body = HousePostWebPage.GetFormHtmlByIndex(body, 2);
            curPage = HousePostWebPage.Create(body);
            curPage.SetValue("reg_user", CurrentSiteUser.UserName);
            curPage.SetValue("reg_pwd", CurrentSiteUser.Password);
            SubmitLogin("1");
        }

        /// <summary>
        /// Relative management addresses, resolved later against CurUrl or sellUrl. A type "5"
        /// login replaces both with absolute addresses.
        /// </summary>
        private string sellManageUrl = "eshouse.asp?xxlb=4";
        private string rentManageUrl = "eshouse.asp?xxlb=1";

        /// <summary>
        /// Posts the login form for one account type and always ends by calling LoginCallback. A
        /// failed type "1" login waits five seconds and recurses once as type "5". A failed type
        /// "5" login reports the message from GetErrorMessage. The recursion cannot go deeper,
        /// because only type "1" retries. An empty reply is reported as a network or service
        /// problem.
        /// </summary>
        private void SubmitLogin(string type)
        {
            curPage.SetValue("reg_type", type);
            string actionPage = curPage.Form.GetAttributeString("action", string.Empty);
            // Coordinates of the image-button click, sent the way a browser sends them for an
            // image submit input.
            curPage.SetValue("imageField.x", "20");
            curPage.SetValue("imageField.y", "20");
            actionPage = GetContextUrl(CurUrl, actionPage);
            string body = null;
            PostHelper.PostForm(actionPage, CurUrl, curPage, null, ref body);
            if (!string.IsNullOrEmpty(body))
            {
                // Login counts as successful only when the reply contains the member-centre
                // redirect text. Any other non-empty body counts as failure.
                if (body.Contains("转向会员中心"))
                {
                    // Type "5" accounts publish and manage listings through the administer pages,
                    // so all four addresses switch here before any later publish, delete or login
                    // check.
                    if (type == "5")
                    {
                        sellUrl = "http://www.anjufw.cn/administer/jjr_hsfabu.asp";
                        rentUrl = "http://www.anjufw.cn/administer/jjrhouse_fabu1.asp";
                        sellManageUrl = "http://www.anjufw.cn/administer/jjrhouse.asp";
                        rentManageUrl = "http://www.anjufw.cn/administer/jjrhouse.asp";
                    }

                    if (type == "1")
                    {
                        // After a type "1" login, two fixed-value cookies are stored for the
                        // site's parent domain before the member pages are requested.
                        PostHelper.SetCookie("/", ".anjufw.cn", "hshits", "2984175");
                        PostHelper.SetCookie("/", ".anjufw.cn", "show_item", "3");
                    }
 
                    // Loads the member-centre pages, with the login page as referrer, before
                    // success is reported.
                    PostHelper.DownloadString("http://www.anjufw.cn/member/main.asp", loginUrl);
                    PostHelper.DownloadString("http://www.anjufw.cn/member/center.asp", loginUrl);
                    PostHelper.DownloadString("http://www.anjufw.cn/member/top.asp", loginUrl);

                    // LoginCallback may be the lambda that PostHouseData installs during a
                    // re-login. In that case success resumes posting the same listing.
                    LoginCallback(true, string.Empty);
                }
                else
                {
                    if (type == "1")
                    {
                        Thread.Sleep(5000);
                        SubmitLogin("5");
                    }
                    else
                    {
                        string error = GetErrorMessage(body,"SubmitLogin");
                        LoginCallback(false, error);
                    }
                }
            }
            else
            {
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        public override bool CheckLogin()
        {
            // Passes the current sale publish address and the 房源类别 caption to the base check.
            // PostHouseData uses the same caption to recognise the publish form.
            return CheckLogin(sellUrl, "房源类别");
        }

        /// <summary>
        /// Parses the Set-Cookie header of the last response kept in PostHelper.BrowseModel. Each
        /// cookie is merged into the store: a cookie of the same name already found for sellUrl
        /// gets the new value, and otherwise a new cookie is added on path "/" for the site's
        /// parent domain.
        /// </summary>
        private void GetCookie()
        {
            CookieCollection cookies = PostHelper.GetCookiesFromReponseHeadEx(PostHelper.BrowseModel.Response.Headers["Set-Cookie"], PostHelper.BrowseModel.Response.ResponseUri.Host);
            foreach (Cookie mycookie in cookies)
            {
                Cookie hscookie = PostHelper.FindCookie(sellUrl, mycookie.Name);
                if (hscookie == null)
                {
                    PostHelper.SetCookie(new Cookie(mycookie.Name, mycookie.Value, "/", ".anjufw.cn"));
                }
                else
                {
                    hscookie.Value = mycookie.Value;
                }
            }
        }
        /// <summary>
        /// Publishes CurrentHouseData. It picks the sale or rent form, fills each known row, posts
        /// the form and, on success, reports the listing's link and id. If the form page is missing
        /// because membership expired, it logs out, logs in again and re-enters itself once.
        /// </summary>
        protected override void PostHouseData()
        {
            CurUrl = CurrentHouseData.DataType == HouseDataType.Sell ? sellUrl : rentUrl;
            string body = PostHelper.DownloadString(CurUrl, CurUrl);
            // Only a page containing the 房源类别 caption is treated as the publish form. Anything
            // else goes to the error and expired-membership branch.
            if (body.Contains("房源类别"))
            {
                GetCookie();
                // Waits ten seconds after copying the form page's cookies and before filling the
                // form.
                Thread.Sleep(10000);
                curPage = HousePostWebPage.Create(body);
                // Each row's caption is the text of its first label, or else the whole row's text.
                // Ordinary, no-break and ideographic spaces are removed first, so "房 源 编 号" still
                // matches 房源编号. The checks run in order and stop at the first match, so for
                // example a caption that contains both 租金 and 价格 is handled as rent.
                foreach (HtmlElement tr in curPage.Form.GetElementsByTagName("tr"))
                {
                    string field = null;
                    List<HtmlElement> innerList = tr.GetElementsByTagName("label");
                    if (innerList.Count > 0)
                    {
                        field = innerList[0].Text;
                    }
                    if (string.IsNullOrEmpty(field))
                    {
                        field = tr.Text;
                    }
                    field = field.Replace(" ", "").Replace("\u00A0", "").Replace("\u3000", "");
                    if (field.Contains("房源类别"))
                    {
                        innerList = tr.GetElementsByTagName("select");
                        // Sale gives "4". Rent gives "1" for RentType.Single and "5" for any other
                        // rent type. For example, a single-room rental selects the option whose
                        // value is "1".
                        string v = CurrentHouseData.DataType == HouseDataType.Sell ? "4" : CurrentHouseData.RentData.RentType == RentType.Single ? "1" : "5";
                        curPage.SetSelectByValue(innerList[0], v, 1);
                        continue;
                    }
                    if (field.Contains("房源编号"))
                    {
                        innerList = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(innerList[0], CurrentHouseData.UserDefineCode);
                        continue;
                    }
                    if (field.Contains("业态"))
                    {
                        innerList = tr.GetElementsByTagName("select");
                        curPage.SetSelectByText(innerList[0], CurrentHouseData.SubTypeName, 1);
                        continue;
                    }
                    if (field.Contains("方位"))
                    {
                        innerList = tr.GetElementsByTagName("select");
                        string v = CurrentHouseData.Wymc;
                        // Listings whose Wymc contains 婺城区 choose a sub-area from the community
                        // name. A name containing 江南 gives 江南, otherwise one containing 江北 gives
                        // 江北, and any other name gives 婺城新区. Every other Wymc is used as it
                        // stands.
                        if (v.Contains("婺城区"))
                        {
                            if (CurrentHouseData.CommName.Contains("江南"))
                            {
                                v = "江南";
                            }
                            else if (CurrentHouseData.CommName.Contains("江北"))
                            {
                                v = "江北";
                            }
                            else
                            {
                                v = "婺城新区";
                            }
                        }
                        curPage.SetSelectByValue(innerList[0], v, -1);
                        continue;
                    }
                    if (field.Contains("小区名"))
                    {
                        innerList = tr.GetElementsByTagName("input");
                        // The area name is cut by CrawlHelper.SubString with a limit of 8. If the
                        // same row has a select, it receives the over-five-years choice.
                        curPage.SetFieldValue(innerList[0], CrawlHelper.SubString(CurrentHouseData.AreaName, 8));

                        innerList = tr.GetElementsByTagName("select");
                        if (innerList.Count > 0)
                        {
                            string v = CurrentHouseData.IsOverFiveYear ? "满五年" : "没满";
                            curPage.SetSelectByText(innerList[0], v, 1);
                        }
                        continue;
                    }
                    if (field.Contains("户型"))
                    {
                        innerList = tr.GetElementsByTagName("select");

                        string v = null;
                        // Unknow and Standard (ordinary housing) take a room and hall text; the
                        // kinds after Standard use the sub-type name instead. For example, 3 rooms
                        // and 2 halls yield the converted 3 followed by 室, then the converted 2
                        // followed by 厅.
                        if (CurrentHouseData.SubType <= HouseDataSubType.Standard)
                        {
                                HouseType type = CurrentHouseData.HouseType;
                                v = CrawlHelper.CovertIntToToUpper(type.RoomCount) + "室";
                                if (type.OfficeCount > 0)
                                    v += CrawlHelper.CovertIntToToUpper(type.OfficeCount) + "厅";
                        }
                        else
                        {
                            v = CurrentHouseData.SubTypeName;
                        }
                        curPage.SetFieldValue(innerList[0], v);

                        // A second select gets the kitchen and toilet text. For example, 1 kitchen
                        // and 2 toilets give the converted 1 followed by 厨, then the converted 2
                        // followed by 卫. The toilet part is dropped when the count is 0.
                        if (innerList.Count > 1)
                        {
                            HouseType type = CurrentHouseData.HouseType;
                            v = CrawlHelper.CovertIntToToUpper(type.CookroomCount) + "厨";
                            if (type.ToiletCount > 0)
                                v += CrawlHelper.CovertIntToToUpper(type.ToiletCount) + "卫";
                            curPage.SetFieldValue(innerList[1], v);
                        }
                        continue;
                    }
                    if (field.Contains("楼层"))
                    {
                        innerList = tr.GetElementsByTagName("select");
                        // The first select gets ProFloor and the second gets FloorNum, both as
                        // plain numbers.
                        curPage.SetFieldValue(innerList[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                        curPage.SetFieldValue(innerList[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                        continue;
                    }
                    // Rows about garage area are skipped, so their inputs keep the values the form
                    // already had.
                    if (field.Contains("面积") && !field.Contains("车库"))
                    {
                        innerList = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(innerList[0], CurrentHouseData.BuildArea.ToString());
                        continue;
                    }
                    if (field.Contains("建造年份"))
                    {
                        innerList = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(innerList[0], CurrentHouseData.HouseAge.ToString());
                        continue;
                    }
                    // For rent, Price goes into the input and the unit select is set to 元/月. The
                    // 价格 branch below does the same with 万元净.
                    if (field.Contains("租金"))
                    {
                        innerList = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(innerList[0], CurrentHouseData.Price.ToString());
                        innerList = tr.GetElementsByTagName("select");
                        curPage.SetFieldValue(innerList[0], "元/月");
                        continue;
                    }
                    if (field.Contains("价格"))
                    {
                        innerList = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(innerList[0], CurrentHouseData.Price.ToString());
                        innerList = tr.GetElementsByTagName("select");
                        curPage.SetFieldValue(innerList[0], "万元净");
                        continue;
                    }
                    if (field.Contains("付款方式"))
                    {
                        innerList = tr.GetElementsByTagName("select");
                        // Sale listings always select 可按揭. Rent listings use the text that the
                        // payment type's To58String gives.
                        string v = CurrentHouseData.DataType == HouseDataType.Sell ? "可按揭" : CurrentHouseData.RentData.Payment.To58String();
                        curPage.SetSelectByText(innerList[0], v, 1);
                        continue;
                    }
                    if (field.Contains("配置设施"))
                    {
                        innerList = tr.GetElementsByTagName("input");
                        // Ticks each facility checkbox whose caption matches one of the listing's
                        // HouseHave entries, as explained in SelectCheckBox.
                        SelectCheckBox(innerList, CurrentHouseData.RentData.HouseHave);
                        continue;
                    }

                    if (field.Contains("备注"))
                    {
                        innerList = tr.GetElementsByTagName("textarea");
                        // The remark is cut by CrawlHelper.SubString with a limit of 80. The same
                        // text is also written to "meno" after the loop.
                        curPage.SetFieldValue(innerList[0], CrawlHelper.SubString(CurrentHouseData.ContentText, 80));
                        continue;
                    }
                    if (field.Contains("装潢标准"))
                    {
                        innerList = tr.GetElementsByTagName("select");
                        string v = CurrentHouseData.ShortGanjiFitmentType;
                        // A single switch maps the short fitment code, so 简 becomes 普, 精 becomes 高
                        // and 豪 becomes 精. A 精 that came from 豪 is not mapped again, and codes
                        // outside the switch pass through unchanged.
                        switch (v)
                        {
                            case "简":
                                v = "普";
                                break;
                            case "精":
                                v = "高";
                                break;
                            case "豪":
                                v = "精";
                                break;
                        }
                        curPage.SetSelectByText(innerList[0], v, 1);
                        continue;
                    }
                    if (field.Contains("土地性质"))
                    {
                        innerList = tr.GetElementsByTagName("select");
                        // Land type, certificates, school district and validity always get fixed
                        // choices, whatever the listing data holds.
                        curPage.SetSelectByText(innerList[0], "出让土地", 1);
                        continue;
                    }
                    if (field.Contains("房源证件"))
                    {
                        innerList = tr.GetElementsByTagName("select");
                        curPage.SetSelectByText(innerList[0], "双证齐全", 1);
                        continue;
                    }
                    if (field.Contains("所在学区"))
                    {
                        innerList = tr.GetElementsByTagName("select");
                        curPage.SetSelectByText(innerList[0], "_ _", 1);
                        curPage.SetSelectByText(innerList[1], "_ _", 1);
                        continue;
                    }
                    if (field.Contains("有效期"))
                    {
                        innerList = tr.GetElementsByTagName("select");
                        curPage.SetFieldValue(innerList[0], "30");
                        continue;
                    }
                }
                // Contact name, mobile number and a 30-day validity are set by field name after
                // the loop, so they are sent even when no row caption matched them.
                curPage.SetValue("lxr", DisplayName);
                curPage.SetValue("tel", MobileNo);
                curPage.SetValue("yxq", "30");

                curPage.SetValue("meno", CrawlHelper.SubString(CurrentHouseData.ContentText, 80));

                string formUrl = GetContextUrl(CurUrl, curPage.Form.GetAttributeString("action", string.Empty));
                // Waits twenty seconds before posting. The Submit2 value is sent as if that button
                // had been clicked.
                Thread.Sleep(20000);
                curPage.SetValue("Submit2", "确认无误，发布房源");
                PostHelper.PostForm(formUrl, CurUrl, curPage, null, ref body);
                // Any of three reply texts counts as success: the success word, the daily-count
                // notice or the total-listings notice.
                if (body.Contains("成功") || body.Contains("你今天已发房源") || body.Contains("总共房源"))
                {
                     // When the post ended on an address containing "shhouse", that page is loaded
                     // with the form address as referrer and its cookies are merged.
                     if(PostHelper.Url.Contains("shhouse")){
                         string refrUrl = GetContextUrl(CurUrl, PostHelper.Url);
                         PostHelper.DownloadString(refrUrl, formUrl);
                         GetCookie();
                     }
                    string pubId = null;
                    string refreshUrl = null;
                    string listUrl=null;
                    // The list address comes from an on.href='...' redirect in the reply. If there
                    // is none, the management address for the data type is used.
                    CrawlHelper.TrySubString(body, "on.href='", "'", ref listUrl);
                    if (string.IsNullOrEmpty(listUrl))
                    {
                        listUrl = CurrentHouseData.DataType == HouseDataType.Sell ? sellManageUrl : rentManageUrl;
                    }
                    listUrl = GetContextUrl(CurUrl, listUrl);
                    body = PostHelper.DownloadString(listUrl, CurUrl);
                    HtmlDocument doc = HtmlDocument.Create(body);
                    // Links containing "/id=" or the list paths set refreshUrl, so the last one
                    // seen wins. The first "modi.asp?id=" link supplies pubId from its id
                    // parameter and ends the scan. Either value stays null when no such link
                    // exists.
                    foreach (HtmlElement aTag in doc.GetElementsByTagName("a"))
                    {
                        string href = aTag.GetAttributeString("href",string.Empty);
                        if (href.Contains("/id="))
                        {
                            refreshUrl = GetContextUrl(CurUrl, href);
                            continue;
                        }

                        if (href.Contains("/hs/list") || href.Contains("/rent/listing"))
                        {
                            refreshUrl = GetContextUrl(CurUrl, href);
                        }

                        if (href.Contains("modi.asp?id="))
                        {
                            pubId = HouseHelper.Instance.GetUrlParamByName(href, "id");
                            break;
                        }
                    }
                    ItemPostStop(HousePostStatus.Create(true, refreshUrl, pubId));
                }
                else
                {
                    string msg = GetErrorMessage(body, "PostHouseData");
                    PostNext(msg);
                }
            }
            else
            {
                string msg = GetErrorMessage(body, "PostHouseData");
                // An expired-membership reply is retried only when its location redirect points at
                // the logout page and this listing has not been retried before. The code visits
                // the logout page, records the listing, and replaces LoginCallback so that success
                // re-runs PostHouseData and failure moves on. The return keeps PostNext from
                // running while the new login is in progress.
                if (msg.Contains("会员已过期"))
                {
                    string url = null;
                    if (CrawlHelper.TrySubString(body, ".location.href='", "'", ref url))
                    {
                        if (url.Contains("logout.asp?action=logout") && !_loginList.Contains(CurrentHouseData))
                        {
                            PostHelper.DownloadString(GetContextUrl(CurUrl, url));                            
                            _loginList.Add(CurrentHouseData);
                            LoginCallback = (bool ret, string loginMsg) =>
                            {
                                if (ret)
                                {
                                    PostHouseData();
                                }
                                else
                                {
                                    PostNext(loginMsg);
                                }
                            };
                            LoginProc();
                            return;
                        }
                    }
                }

                PostNext(msg);
            }
        }

        /// <summary>
        /// Walks backwards through the Previous siblings, recursing until it finds a node whose
        /// text is not blank, and returns that text trimmed. It returns null once no earlier
        /// sibling is left. SelectCheckBox uses it to find a checkbox's caption.
        /// </summary>
        string GetPreviousEle(HtmlNode e)
        {
            HtmlNode previous = e.Previous;
            if (previous != null)
            {
                if (!string.IsNullOrEmpty(previous.NodeText) && !string.IsNullOrEmpty(previous.NodeText.Trim()))
                    return previous.NodeText.Trim();
                else
                    return GetPreviousEle(previous);
            }
            return null;
        }

        /// <summary>
        /// Loads the management page first so that it serves as referrer and base address. It then
        /// posts a new form carrying id = CurDataRefId and the delete button value to
        /// eshouse_del.asp, resolved against that page.
        /// </summary>
        protected override void DeleteHouseData()
        {
            CurUrl = GetContextUrl(sellUrl, sellManageUrl);
            PostHelper.DownloadString(CurUrl, CurUrl);

            curPage = new HousePostWebPage();
            curPage.SetValue("id", CurDataRefId);
            curPage.SetValue("Submit2", "删除所选房源");
            string url = GetContextUrl(CurUrl, "eshouse_del.asp");
            string body = null;
            PostHelper.PostForm(url, CurUrl, curPage, null, ref body);
            // Only the delete success marker counts as success. Any other body, or none, goes to
            // GetErrorMessage.
            if (body != null && body.Contains("房源成功"))
            {
                ItemPostStop(HousePostStatus.Create(true, string.Empty, string.Empty));
            }
            else
            {
                string msg = GetErrorMessage(body, "DeleteHouseData");
                PostNext(msg);
            }
        }

        /// <summary>
        /// For each input, the nearest preceding non-blank text is its caption. The input is
        /// checked as soon as any non-empty value matches that caption under
        /// CrawlHelper.ContainsString(value, caption). Inputs without a caption, or with no
        /// matching value, are left as they were.
        /// </summary>
        private void SelectCheckBox(List<HtmlElement> list, List<String> values)
        {
            foreach (HtmlElement element in list)
            {
                string caption = GetPreviousEle(element);
                if (!string.IsNullOrEmpty(caption))
                {
                    foreach (string value in values)
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            if (CrawlHelper.ContainsString(value, caption))
                            {
                                TextField tf = curPage.GetFieldByHtmlElement(element);
                                tf.Checked = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        //获取错误信息
        private string GetErrorMessage(string body,string tag)
        {
            // Logs the whole body, then tries each source in turn and keeps the first message it
            // finds: a single-quoted alert, then a double-quoted alert, then the text between ">>"
            // and "<br/>", then the first span with class "bt", and finally
            // StringResource.FormError. For example, a body containing alert('X') returns X.
            string msg = null;
            LogManager.Error(Tag + tag + ":" + body);
            CrawlHelper.TrySubString(body, "alert('", "'", ref msg);
            if (string.IsNullOrEmpty(msg))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref msg);
            }

            if (string.IsNullOrEmpty(msg))
            {
                CrawlHelper.TrySubString(body, ">>", "<br/>", ref msg);
            }

            if (string.IsNullOrEmpty(msg))
            {
                HtmlDocument doc = HtmlDocument.Create(body);
                foreach (HtmlElement span in doc.GetElementsByTagName("span"))
                {
                    if (span.CssClass == "bt")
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
    }
}
