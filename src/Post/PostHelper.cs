using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace HouseClient
{
    /// <summary>
    /// The HTTP client of one poster: one cookie store, the site's encoding for pages and forms.
    /// A failed request gives a null body; it does not throw.
    /// </summary>
    public class PostHelper
    {
        private readonly Encoding _encoding;
        private readonly CookieContainer _cookies = new CookieContainer();

        public PostHelper(Encoding encoding)
        {
            _encoding = encoding;
            BrowseModel = new BrowseModel();
        }

        public BrowseModel BrowseModel { get; private set; }

        /// <summary>The URL of the last response, or its Location when redirects are off.</summary>
        public string Url { get; private set; }

        public string DownloadString(string url, string referer = null)
        {
            return Decode(Send("GET", url, referer, null, null, null));
        }

        public void DownloadString(string url, string referer, Dictionary<string, string> headers, out string body, out string responseHeaders)
        {
            body = Decode(Send("GET", url, referer, headers, null, null));
            responseHeaders = BrowseModel.Response == null ? null : BrowseModel.Response.Headers.ToString();
        }

        public void PostForm(string url, string referer, HousePostWebPage page, Dictionary<string, string> headers, ref string body)
        {
            string data = string.Join("&", page.Fields.Where(f => f.IsPosted && !(f is FileTextField))
                .Select(f => HttpUtility.UrlEncode(f.FieldName, _encoding) + "=" + HttpUtility.UrlEncode(f.FieldValue ?? string.Empty, _encoding)));
            body = Decode(Send("POST", url, referer, headers, "application/x-www-form-urlencoded", Encoding.ASCII.GetBytes(data)));
        }

        public void PostForm(string url, HousePostWebPage page, ref string body)
        {
            PostForm(url, null, page, null, ref body);
        }

        /// <summary>Posts the page as multipart/form-data, its FileTextFields as files.</summary>
        public void UploadImages(string url, string referer, HousePostWebPage page, Dictionary<string, string> headers, ref string body)
        {
            string boundary = "----NortazaBoundary" + DateTime.Now.Ticks.ToString("x");
            MemoryStream data = new MemoryStream();
            foreach (TextField field in page.Fields.Where(f => f.IsPosted))
            {
                FileTextField file = field as FileTextField;
                string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.FieldName + "\"";
                head += file == null ? "\r\n\r\n" : "; filename=\"" + file.FileName + "\"\r\nContent-Type: " + file.ContentType + "\r\n\r\n";
                Write(data, _encoding.GetBytes(head));
                Write(data, file == null ? _encoding.GetBytes(field.FieldValue ?? string.Empty) : File.ReadAllBytes(file.Image.LocalImage));
                Write(data, Encoding.ASCII.GetBytes("\r\n"));
            }
            Write(data, Encoding.ASCII.GetBytes("--" + boundary + "--\r\n"));
            body = Decode(Send("POST", url, referer, headers, "multipart/form-data; boundary=" + boundary, data.ToArray()));
        }

        public void UploadData(string url, string referer, HousePostWebPage page, Dictionary<string, string> headers, ref string body)
        {
            UploadImages(url, referer, page, headers, ref body);
        }

        public Image GetImage(string url, string referer, Dictionary<string, string> headers = null)
        {
            byte[] data = Send("GET", url, referer, headers, null, null);
            try
            {
                return data == null ? null : Image.FromStream(new MemoryStream(data));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public void SetCookie(string path, string domain, string name, string value)
        {
            SetCookie(new Cookie(name, value, path, domain));
        }

        public void SetCookie(Cookie cookie)
        {
            _cookies.Add(cookie);
        }

        /// <summary>The stored cookie of that name that goes with the URL, or null.</summary>
        public Cookie FindCookie(string url, string name)
        {
            return _cookies.GetCookies(new Uri(url)).Cast<Cookie>().FirstOrDefault(c => c.Name == name);
        }

        /// <summary>Parses a Set-Cookie header as the host sent it; a null header gives no cookies.</summary>
        public CookieCollection GetCookiesFromReponseHeadEx(string setCookieHeader, string host)
        {
            CookieContainer container = new CookieContainer();
            Uri uri = new Uri("http://" + host + "/");
            if (!string.IsNullOrEmpty(setCookieHeader))
                container.SetCookies(uri, setCookieHeader);
            return container.GetCookies(uri);
        }

        private byte[] Send(string method, string url, string referer, Dictionary<string, string> headers, string contentType, byte[] data)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.CookieContainer = _cookies;
                request.KeepAlive = BrowseModel.KeepAlive;
                request.AllowAutoRedirect = BrowseModel.Redirect;
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/49.0 Safari/537.36";
                request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
                // A referer with non-ASCII characters (a query in Chinese) goes out escaped, as a browser sends it.
                Uri refererUri;
                request.Referer = referer != null && referer.StartsWith("http") && Uri.TryCreate(referer, UriKind.Absolute, out refererUri) ? refererUri.AbsoluteUri : referer;
                request.ContentType = contentType;
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        if (header.Key == "Accept")
                            request.Accept = header.Value;
                        else if (header.Key == "Content-Type")
                            request.ContentType = header.Value;
                        else
                            request.Headers[header.Key] = header.Value;
                    }
                }
                if (data != null)
                {
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(data, 0, data.Length);
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    response = (HttpWebResponse)e.Response;
                }
                // Only the stream is closed: the response stays readable as BrowseModel.Response.
                BrowseModel.Response = response;
                string location = response.Headers["Location"];
                Url = !BrowseModel.Redirect && location != null ? location : response.ResponseUri.ToString();
                MemoryStream body = new MemoryStream();
                using (Stream stream = response.GetResponseStream())
                    stream.CopyTo(body);
                return body.ToArray();
            }
            catch (Exception e) when (e is WebException || e is UriFormatException || e is NotSupportedException || e is IOException)
            {
                LogManager.Error(method + " " + url + ": " + e.Message);
                return null;
            }
        }

        private string Decode(byte[] data)
        {
            return data == null ? null : _encoding.GetString(data);
        }

        private static void Write(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }
    }
}
