// Stand-in for the real-estate websites: what every stand-in site shares (sessions, the account,
// the store of listings, captchas, pages in the site's encoding).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace SiteStandIn
{
    public abstract class Site
    {
        private readonly Random _random = new Random();
        private string _failPath;
        private string _failPage;

        protected Site()
        {
            Sessions = new Dictionary<string, Session>();
            Store = new Store();
            Uploads = new Dictionary<string, PostedFile>();
        }

        public StandInServer Server { get; internal set; }

        /// <summary>The host names the site answers for.</summary>
        public abstract string[] Hosts { get; }

        public virtual Encoding Encoding
        {
            get { return Encoding.GetEncoding("gb2312"); }
        }

        public virtual string SessionCookie
        {
            get { return "SESSIONID"; }
        }

        public Dictionary<string, Session> Sessions { get; private set; }

        public Store Store { get; private set; }

        /// <summary>Images uploaded on their own, by the path the site gave them.</summary>
        public Dictionary<string, PostedFile> Uploads { get; private set; }

        /// <summary>The code of the captcha drawn last.</summary>
        public string LastCaptcha { get; private set; }

        public abstract Response Serve(Request request);

        /// <summary>
        /// Called by a test: the next request to the path and query fails as on a broken site, with
        /// errorPage as a server error, or with no answer at all (the connection closed) when it is null.
        /// </summary>
        public void FailNext(string pathAndQuery, string errorPage = null)
        {
            _failPath = pathAndQuery;
            _failPage = errorPage;
        }

        /// <summary>Whether the request to url is the one to fail; answer is then its error page, or null for none.</summary>
        internal bool Fails(Uri url, out Response answer)
        {
            answer = null;
            if (!string.Equals(_failPath, url.PathAndQuery, StringComparison.OrdinalIgnoreCase))
                return false;
            _failPath = null;
            if (_failPage != null)
            {
                answer = Page(_failPage);
                answer.Status = 500;
            }
            return true;
        }

        protected bool IsAccount(string user, string password)
        {
            return user == Server.User && password == Server.Password;
        }

        /// <summary>A page in the site's encoding.</summary>
        protected Response Page(string html)
        {
            return new Response { ContentType = "text/html; charset=" + Encoding.WebName, Body = Encoding.GetBytes(html) };
        }

        /// <summary>A script alert, then back, the way these sites answer a bad form.</summary>
        protected Response Alert(string message)
        {
            return Page("<script language=\"javascript\">alert('" + message + "');history.back();</script>");
        }

        /// <summary>A select; an option "v=text" has the value v, any other its text as value.</summary>
        protected static string Select(string name, params string[] options)
        {
            StringBuilder html = new StringBuilder("<select name=\"" + name + "\">");
            foreach (string option in options)
            {
                int split = option.IndexOf('=');
                html.Append("<option value=\"" + (split < 0 ? option : option.Substring(0, split)) + "\">" + option.Substring(split + 1) + "</option>");
            }
            return html.Append("</select>").ToString();
        }

        protected static string Input(string name, string value = "", string type = "text")
        {
            return "<input type=\"" + type + "\" name=\"" + name + "\" value=\"" + value + "\" />";
        }

        protected static string Row(string caption, string controls)
        {
            return "<tr><td>" + caption + "</td><td>" + controls + "</td></tr>";
        }

        protected Response Redirect(string url)
        {
            Response response = Page(string.Empty);
            response.Status = 302;
            response.Headers.Add(new KeyValuePair<string, string>("Location", url));
            return response;
        }

        protected Response NotFound()
        {
            Response response = Page("<html><body><h1>404 Not Found</h1></body></html>");
            response.Status = 404;
            return response;
        }

        /// <summary>Draws a new four-digit code into a PNG and remembers it in the session under key.</summary>
        protected Response Captcha(Request request, string key = "captcha")
        {
            string code = _random.Next(1000, 10000).ToString();
            request.Session[key] = code;
            LastCaptcha = code;
            // libgdiplus is not safe to draw with from several threads at once.
            lock (typeof(Site))
            using (Bitmap bitmap = new Bitmap(60, 22))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericMonospace, 12))
            {
                graphics.Clear(Color.White);
                graphics.DrawString(code, font, Brushes.Black, 4, 2);
                MemoryStream png = new MemoryStream();
                bitmap.Save(png, ImageFormat.Png);
                return new Response { ContentType = "image/png", Body = png.ToArray() };
            }
        }

        /// <summary>Whether the code is the one the session's captcha under key shows.</summary>
        protected bool IsCaptcha(Request request, string code, string key = "captcha")
        {
            object expected;
            return request.Session.TryGetValue(key, out expected) && string.Equals((string)expected, code, StringComparison.OrdinalIgnoreCase);
        }
    }
}
