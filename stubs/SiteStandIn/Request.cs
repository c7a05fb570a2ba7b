// Stand-in for the real-estate websites: a request as a site sees it, its form parsed in the
// site's encoding.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace SiteStandIn
{
    public class Request
    {
        public Request(HttpListenerRequest request, Site site)
        {
            Method = request.HttpMethod;
            Url = request.Url;
            Path = request.Url.AbsolutePath.ToLowerInvariant();
            Query = HttpUtility.ParseQueryString(request.Url.Query, site.Encoding);
            Referer = request.Headers["Referer"];
            Headers = request.Headers;
            Form = new NameValueCollection();
            Files = new List<PostedFile>();
            if (request.HasEntityBody)
            {
                MemoryStream body = new MemoryStream();
                request.InputStream.CopyTo(body);
                string type = request.ContentType ?? string.Empty;
                if (type.StartsWith("multipart/form-data"))
                    ReadMultipart(body.ToArray(), type.Substring(type.IndexOf("boundary=") + 9), site.Encoding);
                else
                    Form = HttpUtility.ParseQueryString(Encoding.ASCII.GetString(body.ToArray()), site.Encoding);
            }
            Cookie cookie = request.Cookies[site.SessionCookie];
            if (cookie == null || !site.Sessions.TryGetValue(cookie.Value, out _session))
            {
                NewSessionId = Guid.NewGuid().ToString("N");
                _session = new Session();
                site.Sessions[NewSessionId] = _session;
            }
        }

        private readonly Session _session;

        public string Method { get; private set; }

        public Uri Url { get; private set; }

        /// <summary>The path in lower case.</summary>
        public string Path { get; private set; }

        public NameValueCollection Query { get; private set; }

        /// <summary>The posted fields; a name posted twice gives its values joined by commas.</summary>
        public NameValueCollection Form { get; private set; }

        public List<PostedFile> Files { get; private set; }

        public string Referer { get; private set; }

        public NameValueCollection Headers { get; private set; }

        public Session Session
        {
            get { return _session; }
        }

        /// <summary>Set when this request started a session, whose cookie goes with the answer.</summary>
        public string NewSessionId { get; private set; }

        public bool IsPost
        {
            get { return Method == "POST"; }
        }

        /// <summary>A query value, else a posted value.</summary>
        public string this[string name]
        {
            get { return Query[name] ?? Form[name]; }
        }

        private void ReadMultipart(byte[] body, string boundary, Encoding encoding)
        {
            byte[] separator = Encoding.ASCII.GetBytes("--" + boundary);
            List<int> starts = new List<int>();
            for (int i = IndexOf(body, separator, 0); i >= 0; i = IndexOf(body, separator, i + separator.Length))
                starts.Add(i);
            for (int p = 0; p + 1 < starts.Count; p++)
            {
                int from = starts[p] + separator.Length + 2;
                int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), from);
                string head = encoding.GetString(body, from, headEnd - from);
                int dataStart = headEnd + 4;
                byte[] data = body.Skip(dataStart).Take(starts[p + 1] - 2 - dataStart).ToArray();
                string name = HeadValue(head, "name");
                string fileName = HeadValue(head, "filename");
                if (fileName == null)
                    Form.Add(name, encoding.GetString(data));
                else
                    Files.Add(new PostedFile { Name = name, FileName = fileName, Data = data });
            }
        }

        private static string HeadValue(string head, string key)
        {
            int at = head.IndexOf("; " + key + "=\"");
            if (at < 0)
                return null;
            at += key.Length + 4;
            return head.Substring(at, head.IndexOf('"', at) - at);
        }

        private static int IndexOf(byte[] data, byte[] part, int from)
        {
            for (int i = from; i <= data.Length - part.Length; i++)
            {
                int j = 0;
                while (j < part.Length && data[i + j] == part[j])
                    j++;
                if (j == part.Length)
                    return i;
            }
            return -1;
        }
    }

    public class PostedFile
    {
        public string Name { get; set; }

        public string FileName { get; set; }

        public byte[] Data { get; set; }
    }

    /// <summary>What a site remembers of one visitor: the logged-in user and any other values.</summary>
    public class Session : Dictionary<string, object>
    {
        public string User { get; set; }
    }
}
