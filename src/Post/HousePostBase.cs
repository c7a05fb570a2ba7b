using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace HouseClient
{
    /// <summary>
    /// The base of every site class. Start logs in through LoginProc, which answers through
    /// LoginCallback, then runs the action on each listing in turn with CurrentHouseData and
    /// CurDataRefId set; ItemPostStop records a success and PostNext a failure, and each goes on
    /// to the next listing. A captcha goes to the caller through UserInputImageCode and comes back
    /// through InputImageCodeCallback.
    /// </summary>
    public abstract class HousePostBase
    {
        protected readonly Random _ran = new Random();
        protected bool _isLogin;
        protected Action<bool, string> InputImageCodeCallbackHandler;

        private List<HouseData> _items;
        private List<string> _refIds;
        private HousePostAction _action;
        private int _index;
        private Action<bool, string, List<HousePostStatus>> _finished;
        private Action<bool, string> _loginCallback;

        protected HousePostBase(Encoding encoding)
        {
            PostHelper = new PostHelper(encoding);
            Statuses = new List<HousePostStatus>();
        }

        protected PostHelper PostHelper { get; private set; }

        protected string CurUrl { get; set; }

        protected SiteUser CurrentSiteUser { get; private set; }

        protected HouseData CurrentHouseData { get; private set; }

        /// <summary>The site's id of the listing being refreshed or deleted.</summary>
        protected string CurDataRefId { get; private set; }

        protected string DisplayName
        {
            get { return HouseGlobal.CurrentUser.DisplayName; }
        }

        protected string MobileNo
        {
            get { return HouseGlobal.CurrentUser.MobileNo; }
        }

        /// <summary>
        /// Answers a login. Setting it starts a new login, so _isLogin turns false; calling it sets
        /// _isLogin to the result.
        /// </summary>
        protected Action<bool, string> LoginCallback
        {
            get
            {
                return (success, message) =>
                {
                    _isLogin = success;
                    _loginCallback(success, message);
                };
            }
            set
            {
                _isLogin = false;
                _loginCallback = value;
            }
        }

        /// <summary>Set by the caller: shows a captcha and answers through InputImageCodeCallback.</summary>
        public Action<InputImageCodeArgs> UserInputImageCode { get; set; }

        /// <summary>The result of each listing handled so far, in order.</summary>
        public List<HousePostStatus> Statuses { get; private set; }

        /// <summary>
        /// Logs in as the user, then runs the action on each listing, refIds giving the site ids
        /// for a refresh or delete. finished gets the login result, its message and the statuses.
        /// </summary>
        public void Start(SiteUser user, HousePostAction action, List<HouseData> items, List<string> refIds, Action<bool, string, List<HousePostStatus>> finished)
        {
            CurrentSiteUser = user;
            _action = action;
            _items = items;
            _refIds = refIds;
            _finished = finished;
            _index = -1;
            LoginCallback = (success, message) =>
            {
                if (success)
                    DoNext();
                else
                    Finish(false, message);
            };
            LoginProc();
        }

        protected abstract void LoginProc();

        protected abstract void PostHouseData();

        /// <summary>Whether the last login succeeded; a site class that can ask its site overrides it.</summary>
        public virtual bool CheckLogin()
        {
            return _isLogin;
        }

        protected virtual void RefreshHouseData()
        {
            PostNext("该网站不支持刷新");
        }

        protected virtual void DeleteHouseData()
        {
            PostNext("该网站不支持删除");
        }

        protected virtual bool RemoteDeleteHouseData()
        {
            return false;
        }

        public virtual Image ReGetImageCode()
        {
            return null;
        }

        public virtual void ReGetImageCode(Action<Image> callback)
        {
            callback(ReGetImageCode());
        }

        public virtual void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
        }

        /// <summary>Whether the page at url, fetched with this session, holds the marker text.</summary>
        protected bool CheckLogin(string url, string markerText)
        {
            string body = PostHelper.DownloadString(url, url);
            return body != null && body.Contains(markerText);
        }

        /// <summary>Records a success and goes on to the next listing.</summary>
        protected void ItemPostStop(HousePostStatus status)
        {
            Statuses.Add(status);
            DoNext();
        }

        /// <summary>Records a failure and goes on to the next listing.</summary>
        protected void PostNext(string message)
        {
            Statuses.Add(HousePostStatus.Create(false, message, null));
            DoNext();
        }

        /// <summary>Goes on to the next listing; after the last one the caller gets the statuses.</summary>
        protected void DoNext()
        {
            if (_finished == null)
                return;
            _index++;
            if (_index >= _items.Count)
            {
                Finish(true, string.Empty);
                return;
            }
            CurrentHouseData = _items[_index];
            CurDataRefId = _refIds != null && _index < _refIds.Count ? _refIds[_index] : null;
            if (_action == HousePostAction.Post)
                PostHouseData();
            else if (_action == HousePostAction.Refresh)
                RefreshHouseData();
            else
                DeleteHouseData();
        }

        private void Finish(bool success, string message)
        {
            Action<bool, string, List<HousePostStatus>> finished = _finished;
            _finished = null;
            if (finished != null)
                finished(success, message, Statuses);
        }

        /// <summary>Posts the fields and one image as multipart/form-data and gives the answer.</summary>
        protected string UploadImage(HouseImage image, Dictionary<string, string> fields, Dictionary<string, string> headers, string url, string referer, string fileFieldName, string contentType)
        {
            HousePostWebPage page = new HousePostWebPage();
            foreach (KeyValuePair<string, string> field in fields)
                page.SetValue(field.Key, field.Value);
            page.AddField(new FileTextField(null, image, fileFieldName, contentType));
            string body = null;
            PostHelper.UploadImages(url, referer, page, headers, ref body);
            return body;
        }

        /// <summary>Resolves a relative, root-relative or absolute URL, or an empty one, against baseUrl.</summary>
        protected static string GetContextUrl(string baseUrl, string url)
        {
            Uri result;
            if (Uri.TryCreate(new Uri(baseUrl), url ?? string.Empty, out result))
                return result.ToString();
            return url;
        }
    }
}
