/*
 * Automates logging in, posting, refreshing and deleting house listings on a property site's admin
 * backend, sharing one cookie session through PostHelper. LoginProc and PostHouseData each parse a
 * form into curPage. If that form has a verify-code field, they hand a captcha image to the user
 * through UserInputImageCode. The user's answer returns through InputImageCodeCallback, which
 * calls SubmitLogin or SubmitPost depending on _isLogin. For a listing, PostHouseData looks up the
 * estate, loads the matching create page and fills it in WriteForm, which also uploads photos.
 * SubmitPost then sends that same curPage, so WriteForm must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Openlab.Utils.Html;
using System.Collections;
using System.Net;

using System.Drawing;
using System.IO;

namespace HouseClient
{
	public class Home0577Post : HousePostBase
	{
		private string loginUrl = "http://admin.0577home.net/login.html";
		private string Tag = "Home0577Post.";
		/// <summary>
		/// The form being filled. LoginProc and every WriteForm call replace it, so SetValue calls
		/// always act on the form parsed last.
		/// </summary>
		private HousePostWebPage curPage = null;
		private string estateUrl = "http://admin.0577home.net/house/create.html?hasEstate=1";
		private string noEstateUrl = "http://admin.0577home.net/house/create.html?hasEstate=0";
		private Dictionary<string, string> _dictAreaList = new Dictionary<string, string>();
		/// <summary>
		/// "1" when the estate lookup in PostHouseData picked an entry, which selects estateUrl
		/// instead of noEstateUrl.
		/// </summary>
		private string hasEstate = "0";
		/// <summary>
		/// Estate entry chosen from the JSON lookup. WriteForm reads its "id", "regional_id" and
		/// "street_id" keys; when it is null, WriteForm selects the district by text and queries
		/// the street instead.
		/// </summary>
		private Hashtable areaHashTable = null;
		/// <summary>
		/// Allows only one blocked-keyword resubmit per listing; PostHouseData resets it.
		/// </summary>
		private bool isRePost = false;
		/// <summary>
		/// Last code passed to SubmitPost. It outlives the listing, so a later form with a
		/// verify-code field is first submitted with this code before the user is asked again.
		/// </summary>
		private string oldImageCode = null;
		/// <summary>
		/// House_uuid of the form whose photos were uploaded. Re-parsing that same form after an
		/// error then skips a second upload.
		/// </summary>
		private string uploadedUuid = null;
		/// <summary>
		/// Counts re-logins started by PostHouseData. No code here resets it, so after five the
		/// login page is reported as an error.
		/// </summary>
		private int autoLoginCount = 0;

		public Home0577Post()
			: base(Encoding.UTF8)
		{

		}

		protected override void LoginProc()
		{
			// GetCookie reads the last response's headers, so it has to follow this download
			// directly.
			string loginHtml = PostHelper.DownloadString(loginUrl, loginUrl);
			GetCookie();
			curPage = HousePostWebPage.Create(loginHtml);
			curPage.SetValue("LoginForm[username]", CurrentSiteUser.UserName);
			curPage.SetValue("LoginForm[password]", CurrentSiteUser.Password);
			TextField image = curPage.GetFieldByName("LoginForm[verifyCode]");
			if (image != null)
			{
				// Login does not finish here: the user's answer comes back through
				// InputImageCodeCallback, which calls SubmitLogin while _isLogin is false.
				UserInputImageCode.Invoke(new InputImageCodeArgs(this, ReGetImageCode(), "请输入登录验证码"));
			}
			else
			{
				SubmitLogin(string.Empty);
			}
		}

		public override Image ReGetImageCode()
		{
			// The tick count makes every request URL different, so a new image is fetched each
			// time.
			string imageUrl = "http://admin.0577home.net/default/captcha.html?v=" + DateTime.Now.Ticks.ToString();
			if (_isLogin)
			{
				// After login the house captcha endpoint is used, since that image belongs to the
				// posting form.
				imageUrl = "http://admin.0577home.net/house/captcha.html?v=" + DateTime.Now.Ticks.ToString();
			}

			Image img = null;
			// Any exception gets exactly one retry; a second failure propagates to the caller.
			try
			{
				img = PostHelper.GetImage(imageUrl, imageUrl, null);
			}
			catch
			{
				img = PostHelper.GetImage(imageUrl, imageUrl, null);
			}

			return img;
		}

		public override void ReGetImageCode(Action<Image> callback)
		{
			callback.Invoke(ReGetImageCode());
		}

		public override void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
		{
			// Stored so SubmitLogin or SubmitPost can report whether the code was accepted. Each
			// invokes it and then clears it.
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
			// With an empty code the verify field keeps whatever the parsed form held.
			if (!string.IsNullOrEmpty(imgCode))
			{
				curPage.SetValue("LoginForm[verifyCode]", imgCode);
			}

			string postUrl = curPage.Form.GetAttributeString("action", string.Empty);
			// A relative form action is resolved against the login page.
			postUrl = GetContextUrl(loginUrl, postUrl);
			string body = null;
			PostHelper.PostForm(postUrl, loginUrl, curPage, null, ref body);
			if (!string.IsNullOrEmpty(body))
			{
				// Success is recognised only by the welcome text in the response body.
				if (body.Contains("欢迎回来:"))//登陆成功
				{
					GetCookie();
					if (InputImageCodeCallbackHandler != null)
					{
						InputImageCodeCallbackHandler(true, string.Empty);
						InputImageCodeCallbackHandler = null;
					}

					HtmlDocument doc = HtmlDocument.Create(body);
					foreach (HtmlElement script in doc.GetElementsByTagName("script"))
					{
						string scriptUrl = script.GetAttributeString("src", string.Empty);
						if (scriptUrl.Contains("http://"))
						{
							PostHelper.DownloadString(scriptUrl, loginUrl);
						}
					}
					PostHelper.DownloadString("http://admin.0577home.net/", loginUrl);
					GetCookie();
					// The template cookie is set before LoginCallback, so any request made from
					// the callback already carries it.
					PostHelper.SetCookie(new System.Net.Cookie("think_template", "default", "/", ".0577home.net"));

					LoginCallback(true, string.Empty); //登陆后回调入口
				}
				else//登陆失败
				{
					string errorStr = GetErrorMsg(body, "SubmitLogin:");
					// A captcha error goes back to the prompt as false so the user can try a new
					// code, and LoginCallback is not called.
					if (errorStr.Contains("验证码") && InputImageCodeCallbackHandler != null)
					{
						InputImageCodeCallbackHandler(false, errorStr);
						InputImageCodeCallbackHandler = null;
					}
					else
					{
						// Any other error closes the prompt as accepted, then reports the failure
						// through LoginCallback.
						if (InputImageCodeCallbackHandler != null)
						{
							InputImageCodeCallbackHandler(true, string.Empty);
							InputImageCodeCallbackHandler = null;
						}
						LoginCallback(false, errorStr);
					}
				}
			}
			else
			{
				// An empty response moves on through DoNext without calling LoginCallback.
				DoNext();
			}
		}

		/// <summary>
		/// Tries sources in order until one yields text. It looks for the errorMessage div by
		/// substring, then any div whose class contains errorMessage or errorSummary, preferring
		/// its first li. Next come alert text in single quotes, then in double quotes. If nothing
		/// matches, it logs the whole body under Tag plus tag and returns StringResource.FormError.
		/// </summary>
		private string GetErrorMsg(string body, string tag)
		{
			string resultStr = null;
			if (string.IsNullOrEmpty(resultStr))
			{
				CrawlHelper.TrySubString(body, "<div class=\"errorMessage\">", "</div>", ref resultStr);
			}
			if (string.IsNullOrEmpty(resultStr))
			{
				HtmlDocument doc = HtmlDocument.Create(body);
				foreach (HtmlElement element in doc.GetElementsByTagName("div"))
				{
					string className = element.CssClass;
					if (CrawlHelper.ContainsString("errorMessage", className) || CrawlHelper.ContainsString("errorSummary", className))
					{
						resultStr = element.Text.Trim();
						List<HtmlElement> liList = element.GetElementsByTagName("li");
						if (liList.Count > 0)
						{
							resultStr = liList[0].Text.Trim();
						}
						break;
					}
				}
			}
			if (string.IsNullOrEmpty(resultStr))
			{
				CrawlHelper.TrySubString(body, "alert('", "'", ref resultStr);
			}
			if (string.IsNullOrEmpty(resultStr))
			{
				CrawlHelper.TrySubString(body, "alert(\"", "\"", ref resultStr);
			}
			if (string.IsNullOrEmpty(resultStr))
			{
				LogManager.Error(Tag + tag + body);
				resultStr = StringResource.FormError;
			}

			return resultStr;
		}

		private void SetFieldValue(string name, string value)
		{
			// Matches by name suffix and sets only the first field found. For example, "[price]"
			// would match "House[price]".
			foreach (TextField field in curPage.Fields)
			{
				if (field.FieldName.EndsWith(name))
				{
					field.FieldValue = value;
					break;
				}
			}
		}

		private void GetCookie()
		{
			//处理cookies
			CookieCollection cookies = PostHelper.GetCookiesFromReponseHeadEx(PostHelper.BrowseModel.Response.Headers["Set-Cookie"], PostHelper.BrowseModel.Response.ResponseUri.Host);
			foreach (var item in cookies)
			{
				var cookie = (System.Net.Cookie)item;
				var baseCookie = PostHelper.FindCookie(loginUrl, cookie.Name);
				if (baseCookie == null)
				{
					PostHelper.SetCookie(new System.Net.Cookie(cookie.Name, cookie.Value, "/", ".0577home.net"));
				}
				else
				{
					baseCookie.Value = cookie.Value;
				}
			}
		}

		public override bool CheckLogin()
		{
			// Hands the base check the estate create page and the property-type label.
			// PostHouseData uses the same label to decide the form loaded.
			return base.CheckLogin(estateUrl, "物业类型");
		}

		/// <summary>
		/// Takes the field name from radioInput and keeps only its checked value; firstInput is never read.
		/// </summary>
		private void SetFiledValue(HtmlElement firstInput, HtmlElement radioInput)
		{
			// Turns a radio group into plain fields. It takes the checked member's value, or an
			// empty string if none is checked.
			string fieldName = curPage.GetFieldByHtmlElement(radioInput).FieldName;
			string checkedValue = "";
			List<TextField> radios = curPage.GetFieldsByName(fieldName);

			foreach (TextField radio in radios)
			{
				if (radio.Checked)
				{
					checkedValue = radio.FieldValue;
					break;
				}
			}

			// All fields of that name are removed. Two are added back in order: first an empty
			// one, then one holding the checked value.
			curPage.Remove(fieldName);
			TextField field = new TextField(fieldName, "");
			curPage.AddField(field);
			field = new TextField(fieldName, checkedValue);
			curPage.AddField(field);
		}

		private void WriteForm(string body)
		{
			// Parses the form at index 1 of the page and replaces curPage with it.
			string formBody = HousePostWebPage.GetFormHtmlByIndex(body, 1);
			curPage = HousePostWebPage.Create(formBody);

			// Only div.row elements are read, and their labels are compared with spaces and
			// non-breaking spaces removed. The first matching label wins, so order matters: "描述标题"
			// is tested before "描述", and "单价" before "总价". Input indexes assume the page's fixed
			// row layout.
			foreach (HtmlElement div in curPage.Form.GetElementsByTagName("div"))
			{
				string cssClass = div.GetAttributeString("class", "");
				if (cssClass != "row")
				{
					continue;
				}
				string innerText = div.Text.Replace(" ", "").Replace("\u00A0", "");
				if (string.IsNullOrEmpty(innerText))
				{
					continue;
				}

				if (innerText.Contains("物业类型"))
				{
					List<HtmlElement> input = div.GetElementsByTagName("input");

					string houseType = CurrentHouseData.SubTypeName;
					// An ordinary residence ("普通住宅") is matched to the radio labelled "二手".
					if (houseType == "普通住宅") houseType = "二手";
					curPage.SelectRadioByNextText(input[3], houseType, 0);

					SetFiledValue(input[0], input[3]);
				}
				else if (innerText.Contains("名称"))
				{
					List<HtmlElement> input = div.GetElementsByTagName("input");
					if (areaHashTable != null)
					{
						curPage.SetValue("House[estate_id]", areaHashTable["id"].ToString());//select名称
					}
					// The house name is cut to 10 characters with CrawlHelper.SubString.
					curPage.SetValue("House[houseName]", CrawlHelper.SubString(CurrentHouseData.AreaName, 10));//select物业名称
				}
				else if (innerText.Contains("地址*"))
				{
					List<HtmlElement> input = div.GetElementsByTagName("input");
					curPage.SetFieldValue(input[0], CurrentHouseData.Address);
				}
				else if (innerText.Contains("土地性质"))
				{
					List<HtmlElement> selects = div.GetElementsByTagName("select");
					curPage.SetSelectByText(selects[0], "国有出让", 1);
				}
				else if (innerText.Contains("区域*"))
				{
					List<HtmlElement> selects = div.GetElementsByTagName("select");
					if (areaHashTable != null)
					{
						curPage.SetSelectByValue(selects[0], areaHashTable["regional_id"].ToString(), 1);
						curPage.SetValue("House[street_id]", areaHashTable["street_id"].ToString());
					}
					else
					{
						// Without an estate match, the district is chosen by Wymc text. Its value
						// is then posted to the street endpoint, which returns options.
						curPage.SetSelectByText(selects[0], CurrentHouseData.Wymc, 1);//select区域
						string area = curPage.GetFieldByHtmlElement(selects[0]).FieldValue;
						string url = "http://admin.0577home.net/house/dynamicStreet.html";
						string streetBody = string.Empty;
						HousePostWebPage postPage = new HousePostWebPage();
						postPage.SetValue("regional", area);
						postPage.SetValue("selectedValue", "0");
						PostHelper.PostForm(url, CurUrl, postPage, null, ref streetBody);
						// Removing the blank option lets TrySubString pick the first real street's
						// value.
						streetBody = streetBody.Replace("<option value=\"\"></option>", "");
						string value = "";
						CrawlHelper.TrySubString(streetBody, "value=\"", "\"", ref value);
						curPage.SetValue("House[street_id]", value);
					}
				}
				else if (innerText.Contains("自定义编号"))
				{
					List<HtmlElement> input = div.GetElementsByTagName("input");
					curPage.SetFieldValue(input[0], CurrentHouseData.UserDefineCode);
				}
				else if (innerText.Contains("交易类型*"))
				{
					List<HtmlElement> input = div.GetElementsByTagName("input");
					string tradeType = string.Empty;
					// Sell with subtype "求购" gives "求购"; other sells give "出售". Non-sell data
					// gives "求租" or "出租" by the same subtype test.
					if (CurrentHouseData.DataType == HouseDataType.Sell)
					{
						if (CurrentHouseData.SubTypeName == "求购")
							tradeType = "求购";
						else tradeType = "出售";
					}
					else
					{
						if (CurrentHouseData.SubTypeName == "求购")
							tradeType = "求租";
						else tradeType = "出租";
					}

					curPage.SelectRadioByNextText(input[1], tradeType, 0);
					SetFiledValue(input[0], input[1]);
				}
				else if (innerText.Contains("租赁方式"))
				{
					List<HtmlElement> input = div.GetElementsByTagName("input");
					curPage.SelectRadioByNextText(input[1], CurrentHouseData.RentData.RentTypeString, 0);
					SetFiledValue(input[0], input[1]);
					curPage.SelectRadioByNextText(input[4], CurrentHouseData.RentData.Restrict, 0);
					SetFiledValue(input[3], input[4]);
				}
				else if (innerText.Contains("面积*"))
				{
					List<HtmlElement> input = div.GetElementsByTagName("input");
					curPage.SetFieldValue(input[0], CurrentHouseData.BuildArea.ToString());
				}
				else if (innerText.Contains("单价"))
				{
					List<HtmlElement> input = div.GetElementsByTagName("input");
					try
					{
						// Price is multiplied by 10000, divided by area and truncated. For
						// example, 120 and 100 give 12000. Any exception leaves the field unset.
						float price = CurrentHouseData.Price * 10000 / CurrentHouseData.BuildArea;
						curPage.SetFieldValue(input[0], ((int)price).ToString());
					}
					catch { }
				}
				else if (innerText.Contains("总价") || innerText.Contains("租价"))
				{
					List<HtmlElement> input = div.GetElementsByTagName("input");
					curPage.SetFieldValue(input[0], CurrentHouseData.Price.ToString());
				}
				else if (innerText.Contains("朝向"))
				{
					List<HtmlElement> input = div.GetElementsByTagName("input");
					curPage.SetFieldValue(input[0], CurrentHouseData.ShortHouseOri);
				}
				else if (innerText.Contains("房型"))
				{
					List<HtmlElement> selects = div.GetElementsByTagName("select");
					HouseType houseType = CurrentHouseData.HouseType;
					curPage.SetSelectByText(selects[0], houseType.RoomCount.ToString(), 0);
					curPage.SetSelectByText(selects[1], houseType.OfficeCount.ToString(), 0);
					curPage.SetSelectByText(selects[2], houseType.ToiletCount.ToString(), 0);
				}
				else if (innerText.Contains("装修情况"))
				{
					List<HtmlElement> input = div.GetElementsByTagName("input");
					string fitment = "一般";
					// Unknown fitment codes keep the default "一般".
					switch (CurrentHouseData.ShortGanjiFitmentType)
					{
						case "毛":
							fitment = "无装修";
							break;
						case "简":
							fitment = "一般";
							break;
						case "中":
							fitment = "中档";
							break;
						case "精":
							fitment = "高档";
							break;
						case "豪":
							fitment = "豪华";
							break;
					}

					curPage.SelectRadioByNextText(input[1], fitment, 0);
					SetFiledValue(input[0], input[1]);
				}
				else if (innerText.Contains("家具清单"))
				{
					List<HtmlElement> input = div.GetElementsByTagName("input");
					curPage.SetFieldValue(input[0], string.Join(",", CurrentHouseData.RentData.HouseHave.ToArray()));
				}
				else if (innerText.Contains("描述标题") || innerText.Contains("广告语"))//单行文本框
				{
					List<HtmlElement> input = div.GetElementsByTagName("input");
					if (input.Count > 0)
						curPage.SetFieldValue(input[0], CurrentHouseData.Title);
				}
				else if (innerText.Contains("描述") || innerText.Contains("详细介绍"))//多行文本框
				{
					List<HtmlElement> textareas = div.GetElementsByTagName("textarea");
					if (textareas.Count > 0)
					{
						//对房源信息中的关键词进行过滤和替换，以避免提交时报“屏蔽的关键词”；
						curPage.SetFieldValue(textareas[0], CurrentHouseData.Content.Replace("return", string.Empty).Replace("select", string.Empty).Replace("横河", string.Empty).Replace("专做", string.Empty));

					}
				}
				else if (innerText.Contains("楼层"))
				{
					List<HtmlElement> input = div.GetElementsByTagName("input");
					// The last two inputs take the current floor and the total floors.
					curPage.SetFieldValue(input[input.Count - 2], CurrentHouseData.HouseFloor.ProFloor.ToString());
					curPage.SetFieldValue(input[input.Count - 1], CurrentHouseData.HouseFloor.FloorNum.ToString());
					string hightLow = string.Empty;
					// The ratio picks the floor zone: below 0.3 is low, below 0.7 is middle,
					// otherwise high. For example, 5 of 18 gives 0.28, so "低区"; 9 of 18 gives 0.5,
					// so "中区".
					float offset = (float)CurrentHouseData.HouseFloor.ProFloor / (float)CurrentHouseData.HouseFloor.FloorNum;
					if (offset < 0.3f)
					{
						hightLow = "低区";
					}
					else if (offset < 0.7f)
					{
						hightLow = "中区";
					}
					else
					{
						hightLow = "高区";
					}
					curPage.SelectRadioByNextText(input[1], hightLow, 0);
					SetFiledValue(input[0], input[1]);
				}
			}
			// House[hidden] is reset to one empty field, and a second one holding "0" is added
			// after the image-type fields are cleared.
			curPage.Remove("House[hidden]");
			curPage.AddField(new TextField("House[hidden]", ""));
			curPage.SetValue("ImageType_1[]", string.Empty);
			curPage.SetValue("ImageType_2[]", string.Empty);
			curPage.SetValue("ImageType_3[]", string.Empty);

			curPage.AddField(new TextField("House[hidden]", "0"));
			// Photos are uploaded only when the form has a floor-plan section, once for each
			// House_uuid. Each upload is tied to the listing through the form's House_uuid and the
			// PHPSESSID found in the page script, so these must be read from the same page the
			// form came from.
			if (body.Contains("房源户型图") && curPage.GetFieldById("House_uuid").FieldValue != uploadedUuid)
			{
				string PHPSESSID = string.Empty;
				CrawlHelper.TrySubString(body, "PHPSESSID':'", "'", ref PHPSESSID);
				string parentUUID = curPage.GetFieldById("House_uuid").FieldValue;
				uploadedUuid = parentUUID;
				List<HouseImage> thumbImages = CurrentHouseData.AllImages;
				// At most the first 15 images are uploaded.
				if (thumbImages.Count > 15) //最多只能15张图片，取前15张
				{
					thumbImages = thumbImages.GetRange(0, 15);
				}
				string imageUploadUrl = "http://admin.0577home.net/house/imageUpload.html";
				foreach (HouseImage img in thumbImages)
				{
					string imageType = "";
					// Floor plans map to "2", room photos to "1" and other pictures to "3"; any
					// other type sends an empty string.
					if (img.ImageType == HouseImageEnum.Huxingtu) imageType = "2";
					else if (img.ImageType == HouseImageEnum.Roomtu) imageType = "1";
					else if (img.ImageType == HouseImageEnum.Orgtu) imageType = "3";

					Dictionary<string, string> fields = new Dictionary<string, string>();
					fields.Add("Filename", System.IO.Path.GetFileName(img.LocalImage));
					fields["Upload"] = "Submit Query";
					fields["parent_id"] = "0";
					fields["image_type"] = imageType;
					fields["parent_uuid"] = parentUUID;
					fields["PHPSESSID"] = PHPSESSID;
					fields["image_type"] = imageType;

					string result = UploadImage(img, fields, null, imageUploadUrl, CurUrl, "Filedata", "application/octet-stream");
				}
			}
		}

		protected override void PostHouseData()
		{
			// Per-listing state is reset so a previous listing's estate or retry flag does not
			// carry over.
			isRePost = false;
			hasEstate = "0";
			areaHashTable = null;
			// The area name is URL-escaped for the estate autocomplete query.
			string url = "http://admin.0577home.net/house/dynamicEstate.html?term=" + Uri.EscapeDataString(CurrentHouseData.AreaName);
			string body = PostHelper.DownloadString(url, CurUrl);
			if (!string.IsNullOrEmpty(body))
			{
				try
				{

					ArrayList jArray = (ArrayList)JSON.JsonDecode(body);

					foreach (object item in jArray)
					{
						Hashtable estate = item as Hashtable;
						// An entry whose "value" equals the area name is preferred. Otherwise the
						// first entry found is used.
						if (estate != null && CrawlHelper.EqualsString(estate["value"].ToString(), CurrentHouseData.AreaName))
						{
							areaHashTable = estate;
							hasEstate = "1";
							break;
						}
					}

					if (areaHashTable == null)
					{
						foreach (object item in jArray)
						{
							Hashtable estate = item as Hashtable;
							if (estate != null)
							{
								areaHashTable = estate;
								hasEstate = "1";
								break;
							}
						}
					}
				}
				catch
				{

				}
			}

			if (hasEstate == "1")
				CurUrl = estateUrl;
			else CurUrl = noEstateUrl;

			string addHtml = PostHelper.DownloadString(CurUrl, CurUrl);
			if (addHtml == null)
			{
				PostNext("请确认网络连接是否正确，并且检查服务是否打开");
				return;
			}
			// The simple backend version is switched off, and then the create page is downloaded
			// again.
			if (addHtml.Contains("当前是简单版后台"))
			{
				PostHelper.DownloadString("http://admin.0577home.net/house/changeVersion.html", CurUrl);
				addHtml = PostHelper.DownloadString(CurUrl, CurUrl);
			}
			if (addHtml.Contains("物业类型"))
			{
				var html = PostHelper.DownloadString("http://admin.0577home.net/notice/readOne.html");

				WriteForm(addHtml);
				html = PostHelper.DownloadString("http://admin.0577home.net/notice/readOne.html");

				TextField image = curPage.GetFieldByName("House[verifyCode]");
				// The user is asked only when the form has a verify field and no code is kept;
				// otherwise the kept code, possibly null, is submitted.
				if (image != null && string.IsNullOrEmpty(oldImageCode))
				{
					UserInputImageCode.Invoke(new InputImageCodeArgs(this, ReGetImageCode(), "请输入发布验证码"));
				}
				else
				{
					SubmitPost(oldImageCode);
				}
			}
			else
			{
				string errMsg = GetErrorMsg(addHtml, "PostHouseData:");
				// A login page in place of the form starts a re-login. LoginCallback is replaced
				// so that success restarts PostHouseData and failure moves on with the message.
				if (autoLoginCount < 5 && addHtml.Contains("用户登陆"))
				{
					autoLoginCount++;
					LoginCallback = (bool isLogin, string msg) =>
					{
						if (isLogin)
						{
							PostHouseData();
						}
						else
						{
							PostNext(msg);
						}
					};
					LoginProc();
				}
				else
				{
					PostNext(errMsg);
				}
			}
		}

		private void SubmitPost(string imgCode)
		{
			if (!string.IsNullOrEmpty(imgCode))
			{
				curPage.SetValue("House[verifyCode]", imgCode);
			}
			// Kept even when empty; an empty value makes the next captcha form prompt the user.
			oldImageCode = imgCode;
			// Sets the submit button's value so the site sees which button was pressed.
			curPage.SetValue("yt0", "发布");

			var html = PostHelper.DownloadString("http://admin.0577home.net/notice/readOne.html");
			string postUrl = curPage.Form.GetAttributeString("action", string.Empty);
			postUrl = GetContextUrl(CurUrl, postUrl);
			// Keep-alive is turned on only for this form submission and turned off right after.
			PostHelper.BrowseModel.KeepAlive = true;
			string body = null;
			PostHelper.UploadImages(postUrl, CurUrl, curPage, null, ref body);
			PostHelper.BrowseModel.KeepAlive = false;
			if (!string.IsNullOrEmpty(body))
			{
				// Success is shown either by the success text or by the request ending on the
				// house list page.
				if (body.Contains("发布成功") || PostHelper.Url.IndexOf("/house/index.html", StringComparison.InvariantCultureIgnoreCase) > -1)
				{
					if (InputImageCodeCallbackHandler != null)
					{
						InputImageCodeCallbackHandler(true, string.Empty);
						InputImageCodeCallbackHandler = null;
					}

					string href = string.Empty;
					body = PostHelper.DownloadString("http://admin.0577home.net/house/index.html");
					string refId = null;
					HtmlDocument doc = HtmlDocument.Create(body);
					// The first link of the form /view_*.html on the list page gives the posted
					// listing's URL and id.
					foreach (HtmlElement a in doc.GetElementsByTagName("a"))
					{
						string link = a.GetAttributeString("href", string.Empty);
						if (link.Contains("/view_") && link.EndsWith(".html"))
						{
							href = GetContextUrl(CurUrl, a.GetAttributeString("href", string.Empty));
							refId = HouseIdHelper.Substring(href, '_', '.');
							break;
						}
					}
					ItemPostStop(HousePostStatus.Create(true, href, refId));
				}
				else
				{
					string errMsg = GetErrorMsg(body, "PostHouseData 2:");
					// On a captcha error with an open prompt, the form is re-parsed from the error
					// page and the user is told the code failed.
					if (errMsg.Contains("验证码") && InputImageCodeCallbackHandler != null)
					{
						WriteForm(body);
						InputImageCodeCallbackHandler(false, errMsg);
						InputImageCodeCallbackHandler = null;
					}
					else if (errMsg.Contains("验证码"))
					{
						// A code kept from an earlier listing that the site no longer takes: the
						// user is asked for a new one.
						WriteForm(body);
						UserInputImageCode.Invoke(new InputImageCodeArgs(this, ReGetImageCode(), "请输入发布验证码"));
					}
					else if (errMsg.Contains("屏蔽的关键词") && !isRePost)
					{
						isRePost = true;
						WriteForm(body);
						// Break and paragraph tags become line breaks, closing paragraph tags are
						// dropped, and inner text is taken. For example, "a<br>b</p>" becomes
						// "a\r\nb".
						var reg = new Regex("<br>|<p>", RegexOptions.IgnoreCase);
						string content = reg.Replace(CurrentHouseData.Content, "\r\n");
						reg = new Regex("</p>", RegexOptions.IgnoreCase);
						content = reg.Replace(content, string.Empty);
						content = HouseHelper.Instance.GetInnerText(content).Trim()
							.Replace("横河", string.Empty)
							.Replace("服务", string.Empty)
							.Replace("聚划算", string.Empty)
							.Replace("北京", string.Empty);
						curPage.SetValue("HouseDetail[content]", content);
						// Resubmitting with an empty code clears oldImageCode, and isRePost stops
						// a second keyword retry.
						SubmitPost(string.Empty);
					}
					else
					{
						if (InputImageCodeCallbackHandler != null)
						{
							InputImageCodeCallbackHandler(true, string.Empty);
							InputImageCodeCallbackHandler = null;
						}
						PostNext(errMsg);
					}
				}
			}
			else
			{
				// An empty response closes any open prompt and moves to the next item.
				if (InputImageCodeCallbackHandler != null)
				{
					InputImageCodeCallbackHandler(true, string.Empty);
					InputImageCodeCallbackHandler = null;
				}
				PostNext("请确认网络连接是否正确，并且检查服务是否打开");
			}
		}

		protected override void DeleteHouseData()
		{
			// Any non-null response from the delete URL counts as success.
			if (RemoteDeleteHouseData())
			{
				ItemPostStop(HousePostStatus.Create(true, "删除成功", string.Empty));
			}
			else
			{
				PostNext("删除失败");
			}
		}

		protected override bool RemoteDeleteHouseData()
		{
			// Without a reference id, no request is made.
			if (string.IsNullOrEmpty(this.CurDataRefId)) return false;

			string url = "http://admin.0577home.net/house/delete.html?id=" + CurDataRefId;
			string body = PostHelper.DownloadString(url);
			if (body != null)
			{
				return true;
			}
			return false;
		}

		protected override void RefreshHouseData()
		{
			string refreshUrl = "http://admin.0577home.net/house/refresh.html?id=" + CurDataRefId + "&&ajax=my_house_list";
			string body = PostHelper.DownloadString(refreshUrl);
			// Any non-null response from the refresh URL counts as success.
			if (body != null)
			{
				ItemPostStop(HousePostStatus.Create(true, "刷新成功", string.Empty));
			}
			else
			{
				string errMsg = string.Empty;
				CrawlHelper.TrySubString(body, "alert('", "')", ref errMsg);
				if (errMsg == "") errMsg = "刷新失败"; 
				PostNext(errMsg);
			}
		}
	}
}
