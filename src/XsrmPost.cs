/*
 * Logs in to a gb2312-encoded housing site, then fills in and submits its listing form for the
 * current house record. LoginProc loads the home page, fills the form at index 1 with the site
 * user's credentials and posts it. PostHouseData loads the posting page, walks the table rows of
 * the form at index 4 and fills each field by matching the row's label text. Both steps keep the
 * parsed form in curPage, which ReGetImageCode and SubmitPost later write into, so a form must be
 * loaded before a captcha image is requested. If the form has a captcha row, submission waits for
 * the code to come back through InputImageCodeCallback; otherwise the form is posted at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Drawing;
using Openlab.Utils.Html;
using System.IO;

namespace HouseClient
{
    /// <summary>
    /// 象山
    /// </summary>
    public class XsrmPost : HousePostBase
    {
        /// <summary>
        /// Name of the captcha input, set by PostHouseData when the form has a 验证码 row. While it is
        /// empty the form is posted without asking for a code. It is never cleared, so once found
        /// it stays set for later posts on the same instance.
        /// </summary>
        string yzmName = string.Empty;
       const string loginUrl = "http://www.xsrm.com/";
       const string Tag = "XsrmPost.";
        /// <summary>
        /// Parsed form shared by login, posting, captcha refresh and submit; LoginProc and
        /// PostHouseData each replace it with the form they load.
        /// </summary>
        HousePostWebPage curPage = null;
        const string sellUrl = "http://www.xsrm.com/house/housesend.asp";
        public XsrmPost()
            :
            base(Encoding.GetEncoding("gb2312"))
        {
        }

       /// <summary>
       /// Success is judged only by the reply containing the history.back(-1) script, and any other
       /// reply is reported as a failure with the alert text taken from it. An empty home-page
       /// download reports a network error without posting anything.
       /// </summary>
       protected override void LoginProc()
        {
            string body = PostHelper.DownloadString(loginUrl, loginUrl);
            if (!string.IsNullOrEmpty(body))
            {
               // The login form is picked by its index on the home page, so a change in the page's
               // form order would fill the wrong form.
               string form= HousePostWebPage.GetFormHtmlByIndex(body, 1);
                curPage = HousePostWebPage.Create(form);
                curPage.SetValue("username", CurrentSiteUser.UserName);
                curPage.SetValue("password", CurrentSiteUser.Password);
               // The action attribute may be relative, so GetContextUrl resolves it against the
               // home page URL; an absent action resolves from an empty string.
               string postUrl=curPage.Form.GetAttributeString("action", string.Empty);
               postUrl = GetContextUrl(loginUrl, postUrl);
                // The same body variable is passed by ref and receives the login reply, replacing
                // the home page HTML.
                PostHelper.PostForm(postUrl, loginUrl, curPage, null, ref body);
                if (body.Contains("history.back(-1)"))
                {
                    LoginCallback(true, string.Empty);
                }
                else
                {
                    string errMsg = GetErrorMsg(body, "LoginProc:");
                    LoginCallback(false, errMsg);
                }
              
            }
            else
            {
                LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

      
       /// <summary>
       /// Passes the posting page URL and the 信息分类： label, which PostHouseData also uses as its
       /// sign that the posting form was served.
       /// </summary>
       public override bool CheckLogin()
        {
            return CheckLogin(sellUrl, "信息分类：");
        }


        /// <summary>
        /// 获取返回信息中的 错误提示
        /// </summary>
        private  string GetErrorMsg(string body, string tag)
        {
            // Tries a single-quoted alert(' first, then a double-quoted one. It logs the whole
            // reply with the caller's tag whether or not a message was found, and falls back to
            // StringResource.FormError when neither pattern yields text.
            string errorMsg = null;
            if (string.IsNullOrEmpty(errorMsg))
            {
                CrawlHelper.TrySubString(body,"alert('", "'", ref errorMsg);
            }
            if (string.IsNullOrEmpty(errorMsg))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref errorMsg);
            }
            LogManager.Error(Tag + tag + body);
            if (string.IsNullOrEmpty(errorMsg))
            {
                errorMsg = StringResource.FormError;
            }
           return errorMsg;
        }

       /// <summary>
       /// Fills the posting form from CurrentHouseData and then either submits it or asks for a
       /// captcha. If the page lacks the 信息分类： label, the post is abandoned through PostNext with
       /// the page's error text.
       /// </summary>
       protected override void PostHouseData()
       {
           // CurUrl is set here because SubmitPost resolves the form action against it and sends
           // it as the referer.
           CurUrl = sellUrl;
           string body = PostHelper.DownloadString(CurUrl, CurUrl);
           if (body.Contains("信息分类："))
           {
              string postHtml = HousePostWebPage.GetFormHtmlByIndex(body, 4);
               curPage = HousePostWebPage.Create(postHtml);
               var htmlform = curPage.Form;
               List<HtmlElement> list;

               // Rows are matched by their label text rather than by field names, and each branch
               // takes the first input, select or textarea in the row or in a given cell. Because
               // the branches form an else-if chain, a row is handled only by the first label in
               // the chain that it contains.
               foreach (HtmlElement tr in curPage.Form.GetElementsByTagName("tr"))
               {
                   string plabel = null;
                   List<HtmlElement> tds = tr.GetElementsByTagName("td");
                   plabel = tr.Text;
                   plabel = plabel.Replace(" ", "").Replace("\xa0", "").Replace("\u3000","");
                   if (plabel.Contains("信息分类："))
                   {
                       list = tr.GetElementsByTagName("input");
                       // Data types other than Sell and Rent fall back to 店铺厂房.
                       string category = "店铺厂房";
                       if (CurrentHouseData.DataType == HouseDataType.Sell)
                           category = "二手房产";
                       else if (CurrentHouseData.DataType == HouseDataType.Rent)
                           category = "出租房屋";
                       curPage.SelectRadioByNextText(list[0], category);
                   }
                   else if (plabel.Contains("信息类型："))
                   {
                       list = tr.GetElementsByTagName("input");
                       // Every type except Rent, including types other than Sell, is sent as 出售信息.
                       string infoType = "出售信息";
                       if (CurrentHouseData.DataType == HouseDataType.Sell)
                           infoType = "出售信息";
                       else if (CurrentHouseData.DataType == HouseDataType.Rent)
                           infoType = "出租信息";
                       // Unlike the category row, this radio is picked with SelectedRadioByValue
                       // rather than by the text after it.
                       curPage.SelectedRadioByValue(list[0], infoType);
                   }
                   else if (plabel.Contains("小区名称："))
                   {
                       // This row holds two label/value pairs. tds[1] is the first value cell and
                       // tds[3] the second. The row text contains both labels, which is why the
                       // second label is tested inside this branch.
                       list = tds[1].GetElementsByTagName("input");
                       // The text box receives AreaName passed through SubString(20), while the
                       // select in the same cell is matched against the full AreaName.
                       curPage.SetFieldValue(list[0], CurrentHouseData.AreaName.SubString(20));
                       list = tds[1].GetElementsByTagName("select");
                       curPage.SetSelectByValue(list[0], CurrentHouseData.AreaName);
                       if (plabel.Contains("户型："))
                       {
                           list = tds[3].GetElementsByTagName("select");
                           // The room-type select is matched by value against the label built by
                           // GetHouseType.
                           curPage.SetSelectByValue(list[0], GetHouseType());
                       }
                   }
                   else if (plabel.Contains("楼高："))
                   {
                       list = tds[1].GetElementsByTagName("input");
                       // The total floor count goes into the 楼高 field and the unit's own floor
                       // into 所在楼层.
                       curPage.SetFieldValue(list[0], CurrentHouseData.HouseFloor.FloorNum.ToString());
                       if (plabel.Contains("所在楼层："))
                       {
                           list = tds[3].GetElementsByTagName("input");
                           curPage.SetFieldValue(list[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                       }
                   }
                   else if (plabel.Contains("面积："))
                   {
                       list = tds[1].GetElementsByTagName("input");
                       curPage.SetFieldValue(list[0], CurrentHouseData.UseArea.ToString());
                       if (plabel.Contains("区域："))
                       {
                           list = tds[3].GetElementsByTagName("select");
                           // The area select is matched by its visible text against Wymc, not by
                           // its value.
                           curPage.SetSelectByText(list[0], CurrentHouseData.Wymc);
                       }
                   }
                   else if (plabel.Contains("装修情况："))
                   {
                       list = tds[1].GetElementsByTagName("input");
                       curPage.SetFieldValue(list[0], CurrentHouseData.FitmentType);
                       if (plabel.Contains("房屋朝向："))
                       {

                           list = tds[3].GetElementsByTagName("input");
                           curPage.SetFieldValue(list[0], CurrentHouseData.ShortHouseOri);
                       }
                   }
                   else if (plabel.Contains("详细地址："))
                   {
                       list = tr.GetElementsByTagName("input");
                       curPage.SetFieldValue(list[0], CurrentHouseData.Address);
                   }
                   else if (plabel.Contains("价格："))
                   {
                       list = tr.GetElementsByTagName("input");
                       curPage.SetFieldValue(list[0], CurrentHouseData.Price.ToString());
                   }
                   else if (plabel.Contains("备注："))
                   {
                       list = tr.GetElementsByTagName("textarea");
                       curPage.SetFieldValue(list[0], CurrentHouseData.ContentText);
                   }
                   else if (plabel.Contains("联系姓名："))
                   {
                       list = tr.GetElementsByTagName("input");
                       // The contact name and both phone rows use the poster's DisplayName and
                       // MobileNo; 联系电话： and 手机号码： receive the same number.
                       curPage.SetFieldValue(list[0], DisplayName);
                   }
                   else if (plabel.Contains("联系电话："))
                   {
                       list = tr.GetElementsByTagName("input");
                       curPage.SetFieldValue(list[0], MobileNo);
                   }
                   else if (plabel.Contains("手机号码："))
                   {
                       list = tr.GetElementsByTagName("input");
                       curPage.SetFieldValue(list[0], MobileNo);
                   }
                   else if (plabel.Contains("电子邮箱："))
                   {
                       list = tr.GetElementsByTagName("input");
                       // Email and QQ come from HouseGlobal.CurrentUser, not from the site account
                       // used to log in.
                       curPage.SetFieldValue(list[0], HouseGlobal.CurrentUser.Email);
                   }
                 
                   else if (plabel.Contains("QQ号码："))
                   {
                       list = tr.GetElementsByTagName("input");
                       curPage.SetFieldValue(list[0], HouseGlobal.CurrentUser.OICQ);
                   }
                   else if (plabel.Contains("密码设置："))
                   {
                       list = tr.GetElementsByTagName("input");
                       // The listing password row reuses the site account's password.
                       curPage.SetFieldValue(list[0], CurrentSiteUser.Password);
                   }
                   else if (plabel.Contains("验证码："))
                   {
                       list = tr.GetElementsByTagName("input");
                      // The captcha field is only recorded, not filled; the code itself arrives
                      // later through InputImageCodeCallback.
                      TextField imgcode= curPage.GetFieldByHtmlElement(list[0]);
                      if (imgcode != null)
                      {
                          yzmName = imgcode.FieldName;
                      }
                  }
               }
               if (string.IsNullOrEmpty(yzmName))
               {
                   // With no captcha row the form is submitted straight away with an empty code,
                   // which SubmitPost then leaves unset.
                   SubmitPost(string.Empty);
               }
               else
               {
                       // ReGetImageCode also writes a new token into the codename field, so the
                       // image shown to the user and the token posted with the form stay paired.
                       UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入发布验证码"));
               }
           }
           else
           {
               PostNext(GetErrorMessage(body, "PostHouseData:"));
           }
       }

       /// <summary>
       /// Posts the filled form and settles the pending captcha callback, if there is one, before
       /// ending the item. A reply without the 产生错误的可能原因： text counts as success. A reply with it
       /// is an error, and an error that mentions 验证码 sends the user back to the captcha.
       /// </summary>
       private void SubmitPost(string imgCode)
       {
           if(!string.IsNullOrEmpty(imgCode))
           {
            // The code goes into the housecode field; an empty code leaves that field as it was
            // parsed.
            curPage.SetValue("housecode", imgCode);
           }
           string postUrl;
         // The form action is resolved against the posting page URL, as in the login.
         postUrl= GetContextUrl(CurUrl, curPage.Form.GetAttributeString("action", string.Empty));
         string body=null;
      PostHelper.PostForm(postUrl, CurUrl, curPage, null, ref body);
         if (!string.IsNullOrEmpty(body))
         {
                if (!body.Contains("产生错误的可能原因："))
                {
                    if (InputImageCodeCallbackHandler != null)
                    {
                        // The handler is called once and then cleared, so a later reply cannot
                        // report to a caller that has already been answered.
                        InputImageCodeCallbackHandler(true, string.Empty);
                        InputImageCodeCallbackHandler = null;
                    }

                    string houseId = null;
                    string houseUrl = null;
                    HtmlDocument dom = HtmlDocument.Create(body);
                    // The listing's URL is the href of the first link whose text contains "象山房产",
                    // with an empty id. If no such link exists, houseUrl and houseId both stay null.
                    foreach (HtmlElement link in dom.GetElementsByTagName("a"))
                    {
                        if (link.Text.ContainsString("象山房产"))
                        {
                            houseUrl = link.GetAttributeString("href", string.Empty);
                            houseId = "";
                            break;
                        }
                    }
                    // Success is reported even when no matching link was found, in which case the
                    // URL and id are null.
                    ItemPostStop(HousePostStatus.Create(true, houseUrl, houseId));
                }
                else
                {
                    string erromsg;
                    erromsg = GetErrorMessage(body, "SubmitPost:");
                    // A captcha error with a pending handler reports failure to it, so the caller
                    // can ask again. With no handler, as when the first submit carried no code, a
                    // new image is fetched and the user is asked directly.
                    if (erromsg.Contains("验证码"))
                    {
                        if (InputImageCodeCallbackHandler != null)
                        {
                            InputImageCodeCallbackHandler(false, erromsg);
                            InputImageCodeCallbackHandler = null;
                        }
                        else
                        {
                            UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), "请输入发布验证码"));  
                        }
                    }
                    else
                    {
                              // Any other error ends this item: the handler is told the code was
                              // accepted (true), and PostNext carries the message.
                              if (InputImageCodeCallbackHandler != null)
                        {
                            InputImageCodeCallbackHandler(true, string.Empty);
                            InputImageCodeCallbackHandler = null;
                        }

                        PostNext(erromsg);
                    }
                }
            
        }
         else
         {
             // An empty reply is treated as a network failure. The handler is closed with true so
             // that the failure is reported once, through PostNext.
             if (InputImageCodeCallbackHandler != null)
             {
                 InputImageCodeCallbackHandler(true, string.Empty);
                 InputImageCodeCallbackHandler = null;
             }
             PostNext("请确认网络连接是否正确，并且检查服务是否打开");
         }
      
       }

       public override Image ReGetImageCode()
       {
           // Random.Next excludes its upper bound, so the token is a six-digit number from 100000
           // to 999998. It is stored in codename and sent as s, with a second random number as t;
           // for example, token 482193 gives s=482193. The method needs curPage to be loaded
           // first.
           string token = _ran.Next(100000, 999999).ToString();
          string url= "http://www.xsrm.com/file/code.asp?s=" + token + "&t=" + _ran.Next().ToString();
          curPage.SetValue("codename", token);
          return PostHelper.GetImage(url, loginUrl, null);
      }


       public override void ReGetImageCode(Action<Image> callback)
       {
           // The callback runs synchronously on the caller's thread before this method returns.
           callback(ReGetImageCode());
       }

        public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            // Stores the callback for SubmitPost or SubmitLogin to settle, then routes the code by
            // _isLogin: before login it goes to SubmitLogin, afterwards to SubmitPost.
            InputImageCodeCallbackHandler = callback;
            if (!_isLogin)
            {
                SubmitLogin(imageCode);
            }
            else
            {
                SubmitPost(imageCode); 
            }
        }

       private void SubmitLogin(string imgCode)
       {
       }
        /// <summary>
        /// Works like GetErrorMsg but with more fallbacks. When no alert text is found, a reply
        /// under 50 characters is returned whole. A longer reply is parsed, and the text of every
        /// li containing a full-width ！ is appended, each preceded by " ，"; for example, items A！
        /// and B！ give " ，A！ ，B！". FormError is used only if nothing matched.
        /// </summary>
        private string GetErrorMessage(string body, string tag)
        {
            string errorMsg = null;
            LogManager.Error(Tag + tag + ":" + body);
            CrawlHelper.TrySubString(body, "alert('", "'", ref errorMsg);
            if (string.IsNullOrEmpty(errorMsg))
            {
                CrawlHelper.TrySubString(body,"alert(\"", "\"", ref errorMsg);
            }
            if (string.IsNullOrEmpty(errorMsg))
            {
                if (body.Length < 50)
                {
                    errorMsg = body;
                }
                else
                    {
                        HtmlDocument dom = HtmlDocument.Create(body);
                        List<HtmlElement> list = dom.GetElementsByTagName("li");
                        foreach (HtmlElement li in list)
                        {
                            if (li.Text.Contains("！"))
                            {
                                errorMsg += " ，" + li.Text.Trim();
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

        /// <summary>
        /// 获取房子类型
        /// </summary>
        private string GetHouseType()
        {
            // Starts from SubTypeName, which is kept only for a Standard house whose room count is
            // below 1; every other path overwrites it.
            string st = CurrentHouseData.SubTypeName;
           HouseType ht= CurrentHouseData.HouseType;
               if (CurrentHouseData.SubType == HouseDataSubType.Standard)
               {
                   // Hall counts above the listed options use the largest one: one room with any
                   // halls gives 一室一厅, and two rooms with three halls give 两室两厅.
                   if (ht.RoomCount == 1)
                   {
                       if (ht.OfficeCount == 0)
                           st = "一室";
                       else
                           st = "一室一厅";
                   }
                   else if (ht.RoomCount == 2)
                   {
                       if (ht.OfficeCount == 0)
                           st = "两室";
                       else if (ht.OfficeCount == 1)
                           st = "两室一厅";
                       else
                           st = "两室两厅";
                   }
                   else if (ht.RoomCount == 3)
                   {
                       if (ht.OfficeCount == 0)
                           st = "三室";
                       else if (ht.OfficeCount == 1)
                           st = "三室一厅";
                       else if (ht.OfficeCount == 2)
                           st = "三室两厅";
                       else
                           st = "三室三厅";
                   }
                   else if (ht.RoomCount >= 4)
                   {
                       // Four or more rooms all map to the 四室 labels; for example, 5 rooms and 2
                       // halls give 四室两厅.
                       if (ht.OfficeCount == 0)
                           st = "四室";
                       else if (ht.OfficeCount == 1)
                           st = "四室一厅";
                       else if (ht.OfficeCount == 2)
                           st = "四室两厅";
                       else
                           st = "四室三厅";
                   }
               }
               else if (CurrentHouseData.SubType == HouseDataSubType.Factory)
               {
                   // Non-standard subtypes map to fixed labels, and any subtype not listed becomes
                   // 其他.
                   st = "厂房";
               }
               else if (CurrentHouseData.SubType == HouseDataSubType.Office)
               {
                   st = "写字间";
               }
               else if (CurrentHouseData.SubType == HouseDataSubType.MixedUse)
               {
                   st = "商住两用";
               }
               else if (CurrentHouseData.SubType == HouseDataSubType.Storehouse)
               {
                   st = "仓库";
               }
               else if (CurrentHouseData.SubType == HouseDataSubType.Villa)
               {
                   st = "别墅";
               }
               else
                   st = "其他"; 

            return st;
        }
    }
}
