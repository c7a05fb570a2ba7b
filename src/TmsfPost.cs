/*
 * Automates a member account on a housing listing site: it logs in, fills and submits sell or rent
 * listing forms, uploads listing photos, and deletes or refreshes posted listings. Work starts
 * from the base-class overrides. Login loads the site's login form into curPage and either asks
 * the user for an image code or posts the form at once. A typed code comes back through
 * InputImageCodeCallback, which sends it to the login step or, once logged in, to a resubmit of
 * the listing form. Posting downloads the sell or rent form, resolves the community id (applying
 * for a new community when none matches), fills table rows by their label text, uploads each
 * image, then saves the form and reports through ItemPostStop or PostNext. curPage is shared state
 * that each step replaces or mutates, so a submit posts whatever page the step before it loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Openlab.Utils.Html;

namespace HouseClient
{
    //客户端业务逻辑处理
    public class TmsfPost : HousePostBase
    {
        /// <summary>
        /// The form currently being filled. LoginProc, PostHouseData, SubmitPost and
        /// RefreshHouseData each replace it, and SubmitLogin and SubmitPost post whatever it holds
        /// at that moment.
        /// </summary>
        private HousePostWebPage curPage = null;
        private const string loginUrl = "http://www.tmsf.com/mem/main.htm";
        /// <summary>
        /// Prefix for log entries; both error helpers put it in front of their tag and the raw
        /// response body.
        /// </summary>
        private string Tag = "TmsfPost.";
        private string yzmName = null;
        /// <summary>
        /// Reset to 0 at the start of every PostHouseData and raised by one in GetAreaInfo each
        /// time a lookup finds no matching community.
        /// </summary>
        private int addArea = 0;        // 添加小区次数，大于3则退出。防止无限递归。
        /// <summary>
        /// Cleared at the start of every GetAreaInfo call and set only when a community name
        /// matches.
        /// </summary>
        private string areaId = null;// 防止无限递归。地址无误了才设置它。

        #region url
        /// <summary>
        /// The sell form page also serves as the login probe in CheckLogin, because its
        /// community-name label only appears for a logged-in member.
        /// </summary>
        private const string sellUrl = "http://www.tmsf.com/mem/WebMemRelease_toNewSellhouseInfo.jspx";
        private const string sellSaveUrl = "http://www.tmsf.com/mem/WebMemRelease_saveNewSellhouseinfo.jspx";

        private const string rentUrl = "http://www.tmsf.com/mem/WebMemRelease_toNewRentalhouseInfo.jspx";
        private const string rentSaveUrl = "http://www.tmsf.com/mem/WebMemRelease_saveNewRentalhouseinfo.jspx";
        #endregion

        public TmsfPost()
            : base(Encoding.UTF8)
        {
        }

        /// <summary>
        /// Uses the same sell form page and the same community-name label that PostHouseData checks
        /// before it treats a download as the real listing form.
        /// </summary>
        public override bool CheckLogin()
        {
            // 检查是否保持登录状态
            return base.CheckLogin(sellUrl, "小区名称：");
        }

        // 接收用户输入验证码完毕事件。
        public override void InputImageCodeCallback(String imageCode, Action<bool, string> callback)
        {
            // Stored so that whichever path handles the code can report back once; every path that
            // calls it sets it back to null right after, so the UI is never notified twice.
            InputImageCodeCallbackHandler = callback;
            // _isLogin decides what the code belongs to: before login it fills the logincode
            // field, afterwards it resubmits the already filled listing form.
            if (!_isLogin)
            {
                // 登录时输入验证码
                SubmitLogin(imageCode);
            }
            else
            {
                // 输出验证码
                SubmitPost(imageCode, string.Empty);
            }
        }

        protected override void LoginProc()
        {
            // The login form is expected at index 2 among the page's forms; any other layout
            // yields an empty formHtml and the network error below.
            string body = base.PostHelper.DownloadString(loginUrl);

            string formHtml = HousePostWebPage.GetFormHtmlByIndex(body, 2);
            if (!string.IsNullOrEmpty(formHtml))
            {
                // Credentials go into the field names the login form uses, and the rest of the
                // form's fields keep the values parsed from the page.
                curPage=HousePostWebPage.Create(formHtml);
                curPage.SetValue("webMem.username", CurrentSiteUser.UserName);
                curPage.SetValue("webMem.userpwd", CurrentSiteUser.Password);

                // Replaces the form's onsubmit script with one that always allows submission.
                curPage.Form.SetAttribute("onsubmit", "return true");
                // A logincode field means an image code is required; the flow stops here until the
                // user answers through InputImageCodeCallback, which then calls SubmitLogin.
                if (curPage.GetFieldByName("logincode") != null)
                {
                    // 通知上层, 请求输入验证码。此时没有验证码还不影响点击"刷新验证码"按钮。
                    UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入登录验证码"));
                }
                else
                {
                    // No code field, so the form is posted straight away with nothing extra filled
                    // in.
                    SubmitLogin(string.Empty);
                }
            }
            else
            {
                // An empty form means the login page did not come back as expected, so login fails
                // with a connection message.
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// A random number is appended to the image address so each request returns a new code
        /// image instead of a cached one; the login page is sent as the referring page.
        /// </summary>
        public override Image ReGetImageCode()
        {
            // 重新刷新验证码。
            // http://www.tmsf.com/esf/image.jsp?i=2068410583
            string imgUrl = GetContextUrl(loginUrl, "/esf/image.jsp?i=" + _ran.Next().ToString());
            return this.PostHelper.GetImage(imgUrl, loginUrl);
        }
        /// <summary>
        /// Pulls a readable message out of a failed login response. It tries a single-quoted alert,
        /// then a double-quoted alert, then a 'msg':'…' field, and keeps the first that is found.
        /// For example, {'flag':false,'msg':'x'} yields x. The whole body is always logged, and
        /// StringResource.FormError is returned when nothing matches.
        /// </summary>
        private string GetErrorMsg(string body, string tag)
        {
            String errMsg = null;
            if (string.IsNullOrEmpty(errMsg))
            {
                CrawlHelper.TrySubString(body, "alert('", "'", ref errMsg);
            }
            if (string.IsNullOrEmpty(errMsg))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref errMsg);
            }
            if (string.IsNullOrEmpty(errMsg))
            {
                CrawlHelper.TrySubString(body, "'msg':'", "'", ref errMsg);
            }
            // Logged on every call, including when a message was found, so the raw response is
            // always kept for diagnosis.
            LogManager.Error(Tag + tag + body);
            if (string.IsNullOrEmpty(errMsg))
            {
                // 发布失败，服务器无返回结果。
                errMsg = StringResource.FormError;
            }
            return errMsg;
        }
        /// <summary>
        /// Posts curPage to the login action with the login page as referrer, and treats the
        /// response as a success only when it contains 'flag':true.
        /// </summary>
        private void SubmitLogin(string imgCode)
        {
            // 登录处理
            if (!string.IsNullOrEmpty(imgCode))
            {
                // An empty code means the form had no code field, so nothing extra is set.
                curPage.SetValue("logincode", imgCode);
            }

            string url = GetContextUrl(loginUrl, "/mem/WebMemLoginAction_doMemLogin.jspx");
            String body = String.Empty;
            PostHelper.PostForm(url, loginUrl, curPage, null, ref body);

            // The JSON-like reply carries the result in a flag field; any reply without
            // 'flag':true, including an empty one, goes to the error branch.
            if (body.Contains("'flag':true"))
            {
                // A code dialog is open only when the user typed a code; it is told the code was
                // accepted and then cleared.
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, String.Empty);
                    InputImageCodeCallbackHandler = null;
                }
                // 获取用户中心：
                body = base.PostHelper.DownloadString(GetContextUrl(loginUrl, "/esf/EsfLogin_go.jspx"), CurUrl);

                // Login is reported as successful only after the member-center request has
                // finished.
                LoginCallback(true, String.Empty);
            }
            else
            {
                String errMsg = GetErrorMsg(body, "LoginProc:");
                // Code-related failures are handled in two ways. If the user already typed a code,
                // the dialog is told it was wrong so it can ask again. If no code was asked for
                // yet, the user is prompted now with a fresh image.
                if (errMsg.Contains("验证码"))
                {
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(false, errMsg);
                        InputImageCodeCallbackHandler = null;
                    }
                    else { UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入登录验证码")); }
                }
                else
                {
                    // For any other failure the code was not the problem, so an open dialog is
                    // closed with success before the login itself is failed with the scraped
                    // message.
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, String.Empty);
                        InputImageCodeCallbackHandler = null;
                    }
                    LoginCallback(false, errMsg);
                }
            }
        }

        #region 数据发布
        /// <summary>
        /// Sums '+'-separated integer terms. For example, "12 + 30" splits into "12 " and " 30",
        /// and after trimming gives "42". Null or empty input returns an empty string, and a term
        /// that is not an integer makes int.Parse throw.
        /// </summary>
        private string ParseJsValue(string text)
        {
            // string a="123";
            // string b="qwe";
            // a+b
            if (!String.IsNullOrEmpty(text))
            {
                string[] arr = text.Split('+');

                int sum = 0;
                foreach (var item in arr)
                {
                    sum += int.Parse(item.Trim()); 
                }
                return sum.ToString();
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Fills and saves one listing. The steps run in this order: download the form, resolve the
        /// community id, fill rows, upload images, then post the save. The image uploads need the
        /// listing id that the downloaded form carries.
        /// </summary>
        protected override void PostHouseData()
        {
            // Each listing starts with a fresh limit on community lookups and applications.
            addArea = 0;
            if (CurrentHouseData.DataType == HouseDataType.Sell)
                CurUrl = sellUrl;
            else
                CurUrl = rentUrl;

            yzmName = null;
            // 获取物品信息录入表单内容
            String body = PostHelper.DownloadString(CurUrl, CurUrl);
            // An empty download is reported as a connection problem at the end of this method.
            if (!string.IsNullOrEmpty(body))
            {
                // Only the real form contains this label; any other page, such as a login or error
                // page, has its message scraped and the listing is skipped.
                if (body.Contains("小区名称："))
                {
                    string formHtml = HousePostWebPage.GetFormHtmlByIndex(body, 2);
                    curPage = HousePostWebPage.Create(formHtml);

                    // A null or empty id means no community matched and an application to add it
                    // was sent, so the listing is skipped with a message telling the user to wait
                    // for approval.
                    string areaid=GetAreaInfo();
                    if(string.IsNullOrEmpty(areaid))
                    {
                        PostNext("您的小区申请已提交成功，请等待验证后才可发布该小区的房源");
                        return;
                    }
                    // Rows are recognised by their label text and inputs inside a row are reached
                    // by position, so a change in the site's row layout can fill the wrong input
                    // or throw an index error.
                    foreach (HtmlElement item in curPage.Form.GetElementsByTagName("tr"))
                    {
                        string itemText = item.Text;

                        // Removes ASCII spaces, non-breaking spaces and ideographic spaces so that
                        // labels padded with any of them still match.
                        itemText = itemText.Replace(" ", "").Replace("\u00A0", "").Replace("\u3000", "");
                        // Sell and rent forms use different field-name prefixes for the community
                        // name and id.
                        if (itemText.Contains("小区名称："))
                        {
                            if (CurrentHouseData.DataType == HouseDataType.Sell)
                            {
                                curPage.SetFieldValue(curPage.GetFieldByName("sellhouse.communityname").Ele, CurrentHouseData.AreaName);
                                curPage.SetFieldValue(curPage.GetFieldByName("sellhouse.communityid").Ele, areaid);
                            }
                            else
                            {
                                curPage.SetFieldValue(curPage.GetFieldByName("rentalhouse.communityid").Ele, areaid);
                                curPage.SetFieldValue(curPage.GetFieldByName("rentalhouse.communityname").Ele, CurrentHouseData.AreaName);
                            }
                        }

                        // 其它填写
                        else if (itemText.Contains("出租方式："))
                        {
                            var eles = item.GetElementsByTagName("input");
                            // The rent type is picked by the text after the first radio button in
                            // the row.
                            curPage.SelectRadioByNextText(eles[0], CurrentHouseData.RentData.RentTypeString, 0);
                        }
                        else if (itemText.Contains("挂牌总价：") || itemText.Contains("租金："))
                        {
                            var items = item.GetElementsByTagName("input");
                            // The sale total price row and the rent row both take their first
                            // input from Price.
                            curPage.SetFieldValue(items[0], CurrentHouseData.Price.ToString());
                        }
                        else if (itemText.Contains("付款方式："))
                        {
                            var eles = item.GetElementsByTagName("input");
                            // The first input gets DepositNum and the second gets PayNum.
                            curPage.SetFieldValue(eles[0], CurrentHouseData.RentData.Payment.DepositNum.ToString());
                            curPage.SetFieldValue(eles[1], CurrentHouseData.RentData.Payment.PayNum.ToString());
                        }
                        else if (itemText.Contains("建筑面积："))
                        {
                            var items = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(items[0], CurrentHouseData.BuildArea.ToString());
                        }

                        else if (itemText.Contains("房型："))
                        {
                            var eles = item.GetElementsByTagName("select");
                            var houseType = CurrentHouseData.HouseType;
                            // The five selects are filled in order from room, office, cookroom,
                            // toilet and balcony counts, matched by option text.
                            curPage.SetSelectByText(eles[0], houseType.RoomCount.ToString(), 1);
                            curPage.SetSelectByText(eles[1], houseType.OfficeCount.ToString(), 1);
                            curPage.SetSelectByText(eles[2], houseType.CookroomCount.ToString(), 1);
                            curPage.SetSelectByText(eles[3], houseType.ToiletCount.ToString(), 1);
                            curPage.SetSelectByText(eles[4], houseType.BalconyCount.ToString(), 1);
                        }
                        else if (itemText.Contains("楼层："))
                        {
                            var items = item.GetElementsByTagName("input");
                            // ProFloor goes into the first input and FloorNum into the second.
                            curPage.SetFieldValue(items[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                            curPage.SetFieldValue(items[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                        }

                        else if (itemText.Contains("房屋情况："))
                        {
                            var eles = item.GetElementsByTagName("select");
                            // The three selects are filled in order from SubTypeName,
                            // ShortGanjiFitmentType and HouseOri, matched by option text.
                            curPage.SetSelectByText(eles[0], CurrentHouseData.SubTypeName, -1);
                            curPage.SetSelectByText(eles[1], CurrentHouseData.ShortGanjiFitmentType, -1);
                            curPage.SetSelectByText(eles[2], CurrentHouseData.HouseOri, -1);
                        }
                        else if (itemText.Contains("建筑年份："))
                        {
                            var items = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(items[0], CurrentHouseData.HouseAge.ToString());
                        }
                        else if (itemText.Contains("物业费："))
                        {
                            var items = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(items[0], CurrentHouseData.PropFee.ToString());
                        }
                        else if (itemText.Contains("配套设施："))
                        {
                            var eles = item.GetElementsByTagName("input");
                            curPage.SelectedCheckboxByNextText(eles[0], CurrentHouseData.RentData.HouseHave);
                        }
                        else if (itemText.Contains("看房时间："))
                        {
                            var eles = item.GetElementsByTagName("input");
                            // Viewing time is always set to the fixed text meaning "by
                            // appointment".
                            curPage.SetFieldValue(eles[0], "预约");
                        }

                        else if (itemText.Contains("房源标题："))
                        {
                            var items = item.GetElementsByTagName("input");
                            // The title is cut to at most 30 characters by CrawlHelper.SubString
                            // before it is set.
                            curPage.SetFieldValue(items[0], CrawlHelper.SubString(CurrentHouseData.Title, 30));
                        }
                        else if (itemText.Contains("系人："))
                        {
                            // The partial label "系人：" matches the contact-person row, which is
                            // filled with DisplayName.
                            var eles = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(eles[0], DisplayName);
                        }
                        else if (itemText.Contains("手机号码："))
                        {
                            var eles = item.GetElementsByTagName("input");
                            curPage.SetFieldValue(eles[0], MobileNo);
                        }
                    }

                    // 房源描述内容
                    String planPre = String.Empty;
                    String urlPost = String.Empty;
                    // The prefix "sell" or "rental" builds field names such as "sellhouse.descr"
                    // or "rentalhouse.pic".
                    if (CurrentHouseData.DataType == HouseDataType.Sell)
                    {
                        planPre = "sell";   // 出售
                        urlPost = sellSaveUrl;
                    }
                    else
                    {
                        planPre = "rental"; // 出租
                        urlPost = rentSaveUrl;
                    }

                    var content = CurrentHouseData.Content;
                    // Descriptions longer than 8000 characters are turned into plain text. <br>
                    // and <p> become line breaks, </p> is dropped, and the remaining markup is
                    // stripped by GetInnerText, which shortens the text. Shorter content is sent
                    // with its markup unchanged.
                    if (content.Length > 8000) {
                        var reg = new Regex(@"<br>|<p>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        content = reg.Replace(content, "\r\n");
                        reg = new Regex(@"</p>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        content = reg.Replace(content, string.Empty);
                        content = HouseHelper.Instance.GetInnerText(content).Trim();
                    }

                    curPage.SetValue(planPre + "house.descr", content);
                    curPage.SetValue(planPre + "house.isauth", "0");

                    // 图片上传部分
                    List<HouseImage> imagePaths = CurrentHouseData.AllImages;
                    // A rent listing keeps only its first 4 images and a sell listing its first
                    // 10; any images beyond that are not uploaded.
                    if (CurrentHouseData.DataType == HouseDataType.Rent)
                    {
                        if (imagePaths.Count > 4) { imagePaths = imagePaths.GetRange(0, 4); }
                    }
                    else
                    {
                        if (imagePaths.Count > 10)
                        {
                            imagePaths = imagePaths.GetRange(0, 10);
                        }
                    }

                    #region 先上传图片
                    //先上传图片
                    urlPost = GetContextUrl(CurUrl, "/esf/SuperUpload_upload.jspx");

                    string outImagName1 = "";  //室厅图片（出租）    
                    string outImagName2 = "";  //户型图片（出租）   
                    string outImagName3 = "";  //小区图片（出租）  
                    string outImagName4 = "";  //认证图片
                    int indexSellImgs = 0;    //小区图片计数器 
                    int indexRentImgs=0;      //其余图片计数器
                    // The listing id comes from a field in the downloaded form, for example
                    // "sellhouse.sellhouseid", and each uploaded image is attached to the listing
                    // through this id.
                    string tempHouseID = curPage.GetFieldByName(planPre + "house." + planPre + "houseid").FieldValue;//房源ID

                    foreach (HouseImage image in imagePaths)
                    {
                        //上传图片
                        Dictionary<string, string> extern_field = new Dictionary<string, string>();
                        extern_field.Add("Filename", Path.GetFileName(image.LocalImage));
                        extern_field.Add("Upload", "Submit Query");
                        // Images are uploaded one at a time. A successful reply contains
                        // 'flag':true and the stored file path, and a failed upload is skipped
                        // without stopping the loop.
                        String picBody = UploadImage(image, extern_field, null, urlPost, CurUrl, "fileName", "application/octet-stream");
                        int indexImgs = 0;  //对应图片数量
                        if (picBody.Contains("'flag':true"))
                        {
                            //判断一下图片的类型，分别记数，分别存储
                            string filename = "";
                            string realname = "";
                            CrawlHelper.TrySubString(picBody, "'path':'", "'", ref filename);   //获取filename
                            CrawlHelper.TrySubString(picBody, "'name':'", "'", ref realname);   //获取realname

                            TextField picField = curPage.GetFieldByName(planPre + "house.pic"); //小区图片   

                            string classId = string.Empty;
                            //判断销售类型为LocalSell 并且图片的类型为Default
                            if(image.ImageType == HouseImageEnum.Default && CurrentHouseData.DataType == HouseDataType.Sell)
                            {
                                if (string.IsNullOrEmpty(outImagName3))
                                    outImagName3 = filename;
                                else
                                    outImagName3 = filename + "," + outImagName3;

                                if (string.IsNullOrEmpty(outImagName4))
                                    outImagName4 = filename;
                                else
                                    outImagName4 = filename + "," + outImagName4;

                                indexImgs = indexSellImgs;   //本次图片的index 为“小区”图片计数器
                                classId = "1"; //标记发送
                                indexSellImgs += 1; //准备好小区图片的index
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(outImagName1))
                                    outImagName1 = filename;
                                else
                                    outImagName1 = filename + "," + outImagName1;

                                if (string.IsNullOrEmpty(outImagName2))
                                    outImagName2 = filename;
                                else
                                    outImagName2 = filename + "," + outImagName2;

                                indexImgs = indexRentImgs; //用已上传的图片数量做计数器
                                classId = "2";   //标记发送
                                indexRentImgs += 1;
                            }

                            // Registers the uploaded path with the listing under its class and
                            // index; the reply may hold the image's real path.
                            string url = "http://www.tmsf.com/mem/WebMemRelease_saveFileForHouse.jspx?mode=new&classid=" + classId + "&imgcount=" + indexImgs.ToString() + "&path=" + filename + "&"+planPre+"houseid=" + tempHouseID + "&_="+"1404040396982"; //时间戳
                            //发送图片请求
                            string realBody= base.PostHelper.DownloadString(url,CurUrl);
                            string realUrl=null;
                            //自然检索url;图片地址
                            if (CrawlHelper.TrySubString(realBody, "realpath\":\"", "\"", ref realUrl))
                            {
                                // The first real path returned becomes the listing's main picture
                                // unless the form already had a value in that field.
                                if (picField == null || string.IsNullOrEmpty(picField.FieldValue))
                                    curPage.SetValue(planPre + "house.pic", realUrl);  //小区图片 
                            }
                        }
                    }
                    // The counts follow the class split above: piccounta is the class 2 total and
                    // piccountb is the class 1 total.
                    curPage.SetValue(planPre + "house.piccounta", indexRentImgs.ToString());
                    curPage.SetValue(planPre + "house.piccountb", indexSellImgs.ToString());

                    urlPost = CurrentHouseData.DataType == HouseDataType.Sell ? sellSaveUrl : rentSaveUrl;
                    // The whole filled form is posted to the sell or rent save address, and body
                    // is overwritten with the save response.
                    PostHelper.UploadImages(urlPost, CurUrl, curPage, null, ref body);
                    #endregion
                    // Success is recognised only by the "保存成功！" text; anything else, including an
                    // empty reply, is reported as a failure with the scraped message.
                    if (string.IsNullOrEmpty(body) || !body.Contains("保存成功！"))
                    {
                        string errMsg = GetErrorMessage(body, "SubmitPost:");

                        if (InputImageCodeCallbackHandler != null)
                        {
                            InputImageCodeCallbackHandler(true, String.Empty);
                            InputImageCodeCallbackHandler = null;
                        }
                        PostNext(errMsg);
                    }
                    else
                    {
                        string houseId = string.Empty;
                        // The listing id is read from the save reply and combined with cs for sell
                        // or cz for rent to build the view page address. An id of 123 on a sell
                        // listing gives xq_cslook_123.htm.
                        CrawlHelper.TrySubString(body, "'" + planPre + "houseid':'", "'", ref houseId);

                        string typeCode = CurrentHouseData.DataType == HouseDataType.Sell ? "cs" : "cz";
                        string houseUrl = "http://www.tmsf.com/esf/xq_" + typeCode + "look_" + houseId + ".htm";

                        ItemPostStop(HousePostStatus.Create(true, houseUrl, houseId));
                    }
                }
                else
                {
                    string errMsg = GetErrorMessage(body, "PostHouseData:");
                    PostNext(errMsg);
                }
            }
            else
            {
                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// Works like the login error helper, with an HTML fallback. A body shorter than 50
        /// characters is returned as it is. Otherwise the text of the table row right after the one
        /// containing "操作失败" is returned, with "系统消息" removed, and StringResource.FormError is used
        /// when no such row exists.
        /// </summary>
        private string GetErrorMessage(string body, string tag)
        {
            String errMsg = null;
            // Logged before parsing, so the raw response is kept whatever message is extracted.
            LogManager.Error(Tag + tag+ ":" + body); // "SubmitPost:"
            CrawlHelper.TrySubString(body, "alert('", "'", ref errMsg);
            if (string.IsNullOrEmpty(errMsg))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref errMsg);
            }
            if (string.IsNullOrEmpty(errMsg))
            {
                CrawlHelper.TrySubString(body, "'msg':'", "'", ref errMsg);
            }
            if (string.IsNullOrEmpty(errMsg))
            {
                if (body.Length < 50)
                {
                    errMsg = body;
                }
                else
                {
                    HtmlDocument doc = HtmlDocument.Create(body);
                    List<HtmlElement> trs = doc.GetElementsByTagName("tr");

                    bool flagErr = false;
                    foreach (HtmlElement tr in trs)
                    {
                        string text = tr.Text;
                        // The same three kinds of space are removed as in the form filling, but
                        // only for matching; the returned message keeps the row's original text.
                        text = text.Replace(" ", "");
                        text = text.Replace("\u00A0", "");
                        text = text.Replace("\u3000", "");  // " "

                        if (text.Contains("操作失败"))
                        {
                            // The failure row itself only sets the flag, and the message is taken
                            // from the next row.
                            flagErr = true;
                        }
                        else if (flagErr)
                        {
                            errMsg = tr.Text.Trim().Replace("系统消息", "");
                            break;
                        }
                    }

                    if (string.IsNullOrEmpty(errMsg))
                    {
                        // 发布失败，服务器无返回结果。
                        errMsg = StringResource.FormError;
                    }
                }
            }
            return errMsg;
        }
        /// <summary>
        /// Resubmits the already filled curPage after a code has been entered while logged in. On
        /// success it looks up the new listing id among the member's own listings.
        /// </summary>
        private void SubmitPost(string imgCode, string houseId)
        {
            // 发布处理
            string urlPost = String.Empty;
            // 填写完成后，提交处理
            if (CurrentHouseData.DataType == HouseDataType.Sell)
                urlPost = sellSaveUrl;
            else
                urlPost = rentSaveUrl;

            String body = null;
            PostHelper.PostForm(urlPost, CurUrl, curPage, null, ref body);
            if (!string.IsNullOrEmpty(body))
            {
                if (body.Contains("保存成功"))
                {
                    // 获取房源编号，两个方法：a） 在url中sid之后取。 b） 在本次提交后到“我的房源交易中心 > 出租房源”中判断每一项。
                    // 出售房源管理
                    // http://www.tmsf.com/mem/toSellhouse/

                    urlPost = "http://www.tmsf.com/mem/toSellhouse/";
                    body = PostHelper.DownloadString(urlPost, CurUrl);
                    // The management page's form at index 2 replaces curPage, so the filled
                    // listing form is gone after this point.
                    var postForm = HousePostWebPage.GetFormHtmlByIndex(body, 2);

                    curPage = HousePostWebPage.Create(postForm);
                    // Only page 1 is requested, on the assumption that a new listing appears there
                    // first.
                    curPage.SetValue("page", "1");      // 第一页的，新发布的应该在这里
                    string itemPostUrl = ""; 
                    if (CurrentHouseData.DataType == HouseDataType.Sell)
                        itemPostUrl = "http://www.tmsf.com/mem/WebHouse_toSellhouseSeachList.jspx";
                    else
                        itemPostUrl = "http://www.tmsf.com/mem/WebHouse_toRentalSeachList.jspx";

                    PostHelper.PostForm(itemPostUrl, curPage, ref body);

                    // The reply is expected to be JSON with a "list" array. The first entry counts
                    // as the new listing only when its community name equals AreaName; otherwise
                    // houseId stays as it was passed in.
                    Hashtable resultHash = JSON.JsonDecode(body) as Hashtable;
                    ArrayList list = resultHash["list"] as ArrayList;
                    if (list.Count > 0)
                    {
                        var houseHash = list[0] as Hashtable;
                        string communityname = houseHash["communityname"].ToString();

                        if (communityname == CurrentHouseData.AreaName)
                        {
                            if (CurrentHouseData.DataType == HouseDataType.Sell)
                                houseId = houseHash["sellhouseid"].ToString();
                            else
                                houseId = houseHash["rentalhouseid"].ToString();
                        }
                    }

                    // 发布成功
                    ItemPostStop(HousePostStatus.Create(true, GetContextUrl(itemPostUrl, ""), houseId));   // 跳转到发布的房源页面
                }
                else
                {
                    string errMsg = GetErrorMessage(body, "SubmitPost:");
                    if (InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(true, String.Empty);
                        InputImageCodeCallbackHandler = null;
                    }
                    PostNext(errMsg);
                }
            }
            else
            {
                // An empty reply is handed to the base class's DoNext instead of being reported as
                // an error.
                DoNext();
            }
        }
        #endregion

        /// <summary>
        /// Finds the site's id for the listing's community. It first looks for an exact name match
        /// and then for a name containing AreaName through CrawlHelper.ContainsString. When neither
        /// matches it applies to add the community and returns that call's result.
        /// </summary>
        private string GetAreaInfo()
        {
            // After more than three misses within one listing it returns an empty id without
            // applying again.
            if (addArea > 3) return "";           // 防止无限递归
            areaId = string.Empty;

            // http://www.tmsf.com/mem/WebHouse_getCommunityList.jspx?t=0.5208385963055556
            string url = GetContextUrl(CurUrl, "/mem/WebHouse_getCommunityList.jspx?t=" + _ran.Next().ToString());
            // The random query value makes each request fetch a fresh community list.
            String body = PostHelper.DownloadString(url);
            if (!string.IsNullOrEmpty(body))
            {
                // The list is a JSON array of objects with communityname and communityid; the
                // first entry that matches wins.
                ArrayList list = JSON.JsonDecode(body) as ArrayList;
                foreach (var item in list)
                {
                    Hashtable dirHash = item as Hashtable;
                    string communityName = dirHash["communityname"].ToString();
                    if (communityName == CurrentHouseData.AreaName)
                    {
                        areaId = dirHash["communityid"].ToString();
                        return areaId;
                    }
                }

                foreach (var item in list)
                {
                    Hashtable dirHash = item as Hashtable;
                    string communityName = dirHash["communityname"].ToString();
                    if (CrawlHelper.ContainsString(communityName, CurrentHouseData.AreaName))
                    {
                        areaId = dirHash["communityid"].ToString();
                        return areaId;
                    }
                }
            }
            // Counted only when no community matched, because both matching loops return before
            // this point.
            addArea += 1;
            if (string.IsNullOrEmpty(areaId))      // 服务器上没有小区，应自动添加
            {
                return AddAreaInfo();
            }
            return areaId;
        }

        /// <summary>
        /// Fetches the community application form, fills in the name and selects the district by
        /// CommName, or by Wymc when CommName is empty, then posts it. It always returns null, so
        /// GetAreaInfo reports no id and the listing is skipped as pending.
        /// </summary>
        private string AddAreaInfo()
        {
            string url = GetContextUrl(CurUrl, "/mem/webhouse_applyCommInfo.htm");
            String body = PostHelper.DownloadString(url);
            if (!string.IsNullOrEmpty(body))
            {
                var page = HousePostWebPage.Create(body);
                page.SetValue("webSqCommunity.communityname", CurrentHouseData.AreaName);   // 小区名称
                page.SetSelectByText(
                    page.GetFieldByName("webSqCommunity.areaid").Ele, 
                    string.IsNullOrEmpty(CurrentHouseData.CommName)?CurrentHouseData.Wymc:CurrentHouseData.CommName, -1);   // 小区行政区域（松江区这类)

                string postUrl = GetContextUrl(url, "/mem/WebHouse_saveComminfo.jspx");
                PostHelper.PostForm(postUrl, url, page, null, ref body);
            }
            return null;
        }

        protected override void DeleteHouseData()
        {
            // CurDataRefId is sent as the sid of the listing to delete.
            var url = "http://www.tmsf.com/mem/WebHouse_deleteHouse.jspx?sid=" + CurDataRefId;
            string body = string.Empty;
            var page = new HousePostWebPage();

            // An empty form is posted to the listing's delete address, which also serves as the
            // referrer.
            PostHelper.PostForm(url, url, page, null, ref body);

            // Only a reply containing "删除成功" counts as deleted; any other reply gives the fixed
            // failure text.
            if (body.Contains("删除成功"))
            {
                ItemPostStop(HousePostStatus.Create(true, "删除成功", string.Empty));
            }
            else
            {
                PostNext("删除失败");
            }
        }
        protected override void RefreshHouseData()
        {
            // CurDataRefId is sent as the sid of the listing to refresh.
            var url = "http://www.tmsf.com/mem/WebHouse_refreshHouse.jspx?sid=" + CurDataRefId;
            string body = string.Empty;
            // curPage is replaced by an empty page, so the refresh sends only the sid in the
            // address.
            curPage = new HousePostWebPage();

            PostHelper.PostForm(url, url, curPage, null, ref body);

            // Any reply containing "成功" counts as refreshed. Otherwise the msg field is shown, or
            // the fixed failure text when that field is missing or empty.
            if (body.Contains("成功"))
            {
                ItemPostStop(HousePostStatus.Create(true, "刷新成功", string.Empty));
            }
            else
            {
                string msg = string.Empty;
                CrawlHelper.TrySubString(body, "msg':'", "'", ref msg);
                if (msg == "") msg = "刷新失败";
                PostNext(msg);
            }
        }
    }
}
