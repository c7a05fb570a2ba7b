/*
 * Posts, refreshes and deletes house listings on a UTF-8 property site that has a separate sign-on
 * host. LoginProc fills the login form and, when the form has a captcha field, asks the user for
 * the code. The answer returns through InputImageCodeCallback, which sends it to SubmitLogin while
 * _isLogin is false and to SubmitPost afterwards. PostHouseData fills the sell or rent form from
 * CurrentHouseData by walking its labelled li items, then submits through SubmitPost, which
 * confirms the result by reading the list page. curPage is shared between filling and submitting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Openlab.Utils.Html;

namespace HouseClient
{
    public class qz828Post : HousePostBase
    {
        /// <summary>
        /// Form being posted; login, post and refresh each replace it with their own page.
        /// </summary>
        HousePostWebPage curPage = null;
        private string loginUrl = "http://sso.qz828.net/login.aspx";
        private string rentUrl = "http://house.qz828.net/uc/rent_add.aspx";
        private string sellSaveUrl = string.Empty;
        private string sellUrl = "http://house.qz828.net/uc/sell_add.aspx";
        private string rentSaveUrl = string.Empty;
        private string Tag = "qz828Post.";
        /// <summary>
        /// Reset to null at the start of every post; only a non-empty value makes PostHouseData ask
        /// for a code before submitting.
        /// </summary>
        private string yzmName = null;


        #region 登录 退出
        public qz828Post() : base(Encoding.UTF8)
        {

        }

        /// <summary>
        /// Delegates to the base check, using the sell form URL and its community-name label as the
        /// marker.
        /// </summary>
        public override bool CheckLogin()
        {
            return base.CheckLogin(sellUrl, "小区名称");
        }

        /// <summary>输入图片验证码回调</summary>
        /// <param name="imageCode">图片验证码(为空表示取消)</param>
        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            InputImageCodeCallbackHandler = callback;
            if (!_isLogin)
            {
                SubmitLogin(imageCode);
            }
            else
            {
                SubmitPost(imageCode, string.Empty);
            }
        }

        /// <summary>子类执行登录动作</summary>
        protected override void LoginProc()
        {
            string body = PostHelper.DownloadString(loginUrl);
            // Only the form at index 1 of the login page is used; if none comes back, login fails
            // with a network message.
            string form = HousePostWebPage.GetFormHtmlByIndex(body, 1);
            if (!string.IsNullOrEmpty(form))
            {
                curPage = HousePostWebPage.Create(form);
                curPage.SetValue("email", CurrentSiteUser.UserName);
                curPage.SetValue("password", CurrentSiteUser.Password);
                curPage.SetValue("remEmail", "on");

                // The captcha field's presence decides the path. With the field, the user is shown
                // a freshly fetched image and login continues in InputImageCodeCallback; without
                // it, the login form is posted at once.
                if (curPage.GetFieldByName("TextBCheckCode") != null)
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

        public override System.Drawing.Image ReGetImageCode()
        {
            // Fetches the captcha image from a path resolved against the login URL, sending the
            // login URL as referer.
            return PostHelper.GetImage(GetContextUrl(loginUrl, "CheckCode.aspx"), loginUrl, null);
        }

        /// <summary>
        /// Turns a failed login reply into a message. It tries in order: the fixed
        /// profile-incomplete message when the basic-profile label is present, the first item li of
        /// a system notice block, a single-quoted alert, a double-quoted alert, and a 'msg':'...'
        /// value. It logs the reply and falls back to StringResource.FormError, so the result is
        /// never null or empty.
        /// </summary>
        private string GetErrorMsg(string body, string tag)
        {
            string error = null;
            if (body.Contains("基本资料："))
            {
                error = "请在网站上填写完基本资料成功后，再登录";
            }
            if (string.IsNullOrEmpty(error) && body.Contains("<div class=\"title\">系统提示信息</div>"))
            {
                CrawlHelper.TrySubString(body, "<li class=\"item\">", "</li>", ref error);
            }
            if (string.IsNullOrEmpty(error))
            {
                CrawlHelper.TrySubString(body, "alert('", "'", ref error);
            }
            if (string.IsNullOrEmpty(error))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref error);
            }
            if (string.IsNullOrEmpty(error))
            {
                CrawlHelper.TrySubString(body, "'msg':'", "'", ref error);
            }

            LogManager.Error(Tag + tag + body);
            if (string.IsNullOrEmpty(error)) error = StringResource.FormError;
            return error;
        }

        private void SubmitLogin(string imgCode)
        {
            // An empty code leaves the captcha field as the form had it.
            if (!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue("TextBCheckCode", imgCode);
            }

            // Blocks the calling thread for 30 seconds before every login post.
            System.Threading.Thread.Sleep(30000);
            string url = GetContextUrl(loginUrl, "login.aspx");
            string body = string.Empty;
            PostHelper.PostForm(url, loginUrl, curPage, null, ref body);
            // The sell-management text marks a logged-in reply. The pending code callback is
            // answered and cleared, then the member index page is loaded before login is reported.
            if (body.Contains("管理出售"))
            {
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }

                body = PostHelper.DownloadString(GetContextUrl(loginUrl, "/uc/index.aspx"), CurUrl);
                LoginCallback(true, string.Empty);
            }
            else
            {
                string error = GetErrorMsg(body, "LoginProc:");
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                LoginCallback(false, error);
            }
        }



        #endregion

        /// <summary>
        /// Returns the element after a label item, skipping one non-element node between them. If
        /// the node after that is not an HtmlElement either, the as-cast yields null.
        /// </summary>
        private HtmlElement getElement(HtmlElement label)
        {
            HtmlElement next;
            if (label.Next.IsElement())
                next = label.Next as HtmlElement;
            else
                next = label.Next.Next as HtmlElement;
            return next;
        }

        #region 发布，更新，刷新，删除
        /// <summary>发布</summary>
        protected override void PostHouseData()
        {
            // CurUrl picks the sell or rent form by DataType; it serves as the referer and as the
            // base for every later URL of this listing.
            if (CurrentHouseData.DataType == HouseDataType.Sell)
                CurUrl = sellUrl;
            else
                CurUrl = rentUrl;

            string body = PostHelper.DownloadString(CurUrl, "http://house.qz828.net/uc/");

            yzmName = null;

            // An empty reply is treated as a network problem; a reply without the community-name
            // label goes to GetErrorMessage.
            if (!string.IsNullOrEmpty(body))
            {
                if (body.Contains("小区名称"))
                {
                    string form = HousePostWebPage.GetFormHtmlByIndex(body, 1);
                    curPage = HousePostWebPage.Create(form);

                    foreach (HtmlElement element in curPage.Form.GetElementsByTagName("li"))
                    {
                        string text = "";
                        // Only li items whose HTML contains "60px" are treated as labels; all
                        // others are skipped. Plain spaces, U+00A0 and U+3000 are removed before
                        // matching, so a label with an ideographic space between its characters
                        // still matches.
                        if (element.HTML.Contains("60px"))
                        {
                            text = element.Text;
                            text = text.Replace(" ", "").Replace("\u00A0", "").Replace("\u3000", "");
                        }
                        else
                            continue;

                        // The field cell is the sibling right after the label item.
                        HtmlElement next = getElement(element);

                        // The order of these checks matters because the tests are substring
                        // matches; the single-character layout test leaves out the 房屋类型 label.
                        if (text.Contains("小区名称"))
                        {
                            List<HtmlElement> selects = next.GetElementsByTagName("select");
                            if (selects.Count > 0)
                                curPage.SetSelectByText(selects[0], CurrentHouseData.AreaName, 6);
                        }
                        else if (text.Contains("自定义编号"))
                        {
                            List<HtmlElement> inputs = next.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.UserDefineCode);
                        }
                        else if (text.Contains("房源编号："))
                        {
                            // Both numbering labels receive UserDefineCode.
                            List<HtmlElement> inputs = next.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.UserDefineCode);
                        }
                        else if (text.Contains("产证面积"))
                        {
                            List<HtmlElement> inputs = next.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.BuildArea.ToString());
                        }
                        else if (text.Contains("型") && !text.Contains("房屋类型"))
                        {
                            List<HtmlElement> selects = next.GetElementsByTagName("select");
                            string name = string.Empty;

                            // The layout option text is built from counts: the room count plus 室
                            // always, and the 厅 and 卫 parts only when their counts are above zero.
                            // For example, 3 rooms, 2 offices and 0 toilets give
                            // CovertIntToToUpper(3)+"室"+CovertIntToToUpper(2)+"厅".
                            name = CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.RoomCount) + "室";
                            if (CurrentHouseData.HouseType.OfficeCount > 0)
                                name += CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.OfficeCount) + "厅";
                            if (CurrentHouseData.HouseType.ToiletCount > 0)
                                name += CrawlHelper.CovertIntToToUpper(CurrentHouseData.HouseType.ToiletCount) + "卫";

                            curPage.SetSelectByText(selects[0], name, 0);
                        }
                        else if (text.Contains("售价") || text.Contains("租金"))
                        {
                            List<HtmlElement> inputs = next.GetElementsByTagName("input");
                            // One branch serves both the sale-price and rent labels; Price goes
                            // into the first input either way.
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.Price.ToString());
                        }
                        else if (text.Contains("楼层"))
                        {
                            List<HtmlElement> inputs = next.GetElementsByTagName("input");
                            // The first input takes the listing's floor and the second takes the
                            // building's floor count.
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                            curPage.SetFieldValue(inputs[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                        }
                        else if (text.Contains("房龄"))
                        {
                            List<HtmlElement> inputs = next.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.HouseAge.ToString());
                        }
                        else if (text.Contains("装修情况"))
                        {
                            List<HtmlElement> selects = next.GetElementsByTagName("select");
                            string name = CurrentHouseData.ShortGanjiFitmentType;
                            // Only 中 is remapped, to 普; other short fitment values are looked up
                            // unchanged.
                            if (name == "中") name = "普";
                            curPage.SetSelectByText(selects[0], name, 1);
                        }
                        else if (text.Contains("房屋类型"))
                        {
                            string name = CurrentHouseData.SubTypeName;

                            // The ordinary-residential subtype is replaced by a height class from
                            // FloorNum: under 7 gives 多层, 7 to 14 gives 小高层, and 15 or more gives
                            // 高层. For example, FloorNum 11 selects 小高层. Other subtype names are
                            // used as they are.
                            if (name == "普通住宅")
                            {
                                if (CurrentHouseData.HouseFloor.FloorNum < 7)
                                    name = "多层";
                                else if (CurrentHouseData.HouseFloor.FloorNum < 15)
                                    name = "小高层";
                                else
                                    name = "高层";
                            }

                            List<HtmlElement> selects = next.GetElementsByTagName("select");
                            curPage.SetSelectByText(selects[0], name, 1);
                        }
                        else if (text.Contains("朝向"))
                        {
                            List<HtmlElement> inputs = next.GetElementsByTagName("input");
                            // The orientation radio is chosen by the text after it, using
                            // ShortHouseOri.
                            curPage.SelectRadioByNextText(inputs[0], CurrentHouseData.ShortHouseOri, 0);
                        }
                        else if (text.Contains("房源标题"))
                        {
                            List<HtmlElement> inputs = next.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.Title);
                        }
                        else if (text.Contains("房源地址"))
                        {
                            List<HtmlElement> inputs = next.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.Address);
                        }
                        else if (text.Contains("房屋配置") || text.Contains("基础设施"))
                        {
                            List<HtmlElement> inputs = next.GetElementsByTagName("input");
                            // Checkbox ticking starts from the cell's third input (index 2), so
                            // the cell needs at least three inputs.
                            curPage.SelectedCheckboxByNextText(inputs[2], CurrentHouseData.RentData.HouseHave);
                        }
                        else if (text.Contains("是否合租"))
                        {
                            List<HtmlElement> inputs = next.GetElementsByTagName("input");
                            // The shared-rent question is answered 否 for 整租 and 是 for any other
                            // rent type.
                            curPage.SelectRadioByNextText(inputs[0], CurrentHouseData.RentData.RentTypeString == "整租" ? "否" : "是", 1);
                        }
                    }

                    // The description field is found by id, outside the label loop, and gets
                    // Content unchanged, markup included.
                    curPage.SetFieldValue((curPage.GetFieldById("tb_Description")).Ele, CurrentHouseData.Content);
                    // With yzmName empty, the form is submitted directly. Otherwise the user is
                    // asked for a post code first, and SubmitPost runs from
                    // InputImageCodeCallback.
                    if (string.IsNullOrEmpty(yzmName))
                    {
                        SubmitPost(string.Empty, "");
                    }
                    else
                    {
                        UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入发布验证码"));
                    }
                }
                else
                {
                    string error = GetErrorMessage(body, "PostHouseData:");
                    PostNext(error);
                }
            }
            else
            {
                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// Builds the post-failure message after logging the reply. It tries a single-quoted alert,
        /// then a double-quoted alert, then the text of a success-class font element, then the
        /// whole reply when it is under 50 characters. Next comes the first later row, after one
        /// containing the operation-failed text, that does not itself contain that text, with the
        /// system-message heading removed. StringResource.FormError is the final fallback. For
        /// example, rows header, 操作失败 and detail yield the detail row's text.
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
                CrawlHelper.TrySubString(body, "<font class='success'>", "</font>", ref error);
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
                    List<HtmlElement> trs = document.GetElementsByTagName("tr");
                    bool find = false;
                    foreach (HtmlElement tr in trs)
                    {
                        string text = tr.Text;
                        text = text.Replace(" ", "").Replace("\u00A0", "").Replace("\u3000", "");
                        if (text.Contains("操作失败"))
                        {
                            find = true;
                            continue;
                        }

                        if (find)
                        {
                            error = tr.Text.Trim().Replace("系统消息", "");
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
        private void SubmitPost(string imgCode, string houseId)
        {
            // Posts curPage to the sell or rent add page resolved against CurUrl. houseId keeps
            // the caller's value, which is empty from both callers, unless an id is found below.
            string url = GetContextUrl(CurUrl, CurrentHouseData.DataType == HouseDataType.Sell ? "sell_add.aspx" : "rent_add.aspx");
            string body = null;
            PostHelper.PostForm(url, CurUrl, curPage, null, ref body);
            if (!string.IsNullOrEmpty(body))
            {
                // A reply containing a modify link counts as saved; after 200 ms, the list page is
                // loaded with the add URL as referer.
                if (body.Contains("modify.aspx?"))
                {
                    System.Threading.Thread.Sleep(200);
                    string listUrl = GetContextUrl(CurUrl, CurrentHouseData.DataType == HouseDataType.Sell ? "sell_list.aspx" : "rent_list.aspx");
                    body = PostHelper.DownloadString(listUrl, url);
                    // When the title appears on the list page, the id is the text between the
                    // first modify-link prefix for this type and the next double quote. Success is
                    // reported with the list URL whether or not the id was found.
                    if (body.Contains(CurrentHouseData.Title))
                    {
                        CrawlHelper.TrySubString(body, 
                                                 CurrentHouseData.DataType == HouseDataType.Sell ? "sell_modify.aspx?secondhouseID=" : "rent_modify.aspx?secondhouseID=",
                                                 "\"", 
                                                 ref houseId);
                    }
                    ItemPostStop(HousePostStatus.Create(true, listUrl, houseId));
                }
                else
                {
                    string error = GetErrorMessage(body, "SubmitPost:");
                    // If no message could be extracted and the response contains "body", the raw
                    // page is shown.
                    if (error == StringResource.FormError && body.IndexOf("body")>-1)
                        error = body;
                    // The pending code callback is answered and cleared before the failure goes to
                    // PostNext.
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }
                    PostNext(error);
                }
            }
            else
            {
                // An empty reply goes to DoNext with no message, instead of to PostNext.
                DoNext();
            }
        }
        /// <summary>删除</summary>
        protected override void DeleteHouseData()
        {

            // Delete and refresh call the member pages with the stored listing id in the query
            // string.
            string url = string.Empty;
            if (CurrentHouseData.DataType == HouseDataType.Sell)
                url = "http://house.qz828.net/uc/sell_del.aspx?secondhouseID=" + CurDataRefId;
            else
                url = "http://house.qz828.net/uc/rent_del.aspx?secondhouseID=" + CurDataRefId;
            string body = string.Empty;
            HousePostWebPage page = new HousePostWebPage();
            // An empty form is posted to the delete URL, which is also sent as referer; only the
            // delete-success text counts as success.
            PostHelper.PostForm(url, url, page, null, ref body);
            if (body.Contains("删除成功"))
            {
                ItemPostStop(HousePostStatus.Create(true, "删除成功", string.Empty));
            }
            else
            {
                PostNext("删除失败");
            }
        }
        /// <summary>刷新</summary>
        protected override void RefreshHouseData()
        {
            string url = string.Empty;
            if (CurrentHouseData.DataType == HouseDataType.Sell)
                url = "http://house.qz828.net/uc/sell_refresh.aspx?secondhouseID=" + CurDataRefId;
            else
                url = "http://house.qz828.net/uc/rent_refresh.aspx?secondhouseID=" + CurDataRefId;
            string body = string.Empty;
            // curPage is replaced by an empty form, so any filled form from an earlier post is
            // discarded.
            curPage = new HousePostWebPage();
            PostHelper.PostForm(url, url, curPage, null, ref body);
            if (body.Contains("刷新成功"))
            {
                ItemPostStop(HousePostStatus.Create(true, "刷新成功", string.Empty));
            }
            else
            {
                string error = string.Empty;
                // The refresh error ends at ') rather than at a single quote; if error is still
                // empty, the fixed refresh-failure text is used.
                CrawlHelper.TrySubString(body, "alert('", "')", ref error);
                if (error == "") error = "刷新失败";
                PostNext(error);
            }
        }
        #endregion
    }
}
