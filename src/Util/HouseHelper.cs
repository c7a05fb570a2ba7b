using System.Collections.Generic;
using System.Web;
using Openlab.Utils.Html;

namespace HouseClient
{
    public class HouseHelper
    {
        private static readonly HouseHelper _instance = new HouseHelper();

        public static HouseHelper Instance
        {
            get { return _instance; }
        }

        /// <summary>The value of a query parameter of an absolute or relative URL, or null.</summary>
        public string GetUrlParamByName(string url, string name)
        {
            int query = url.IndexOf('?');
            foreach (string pair in url.Substring(query + 1).Split('&'))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                if (parts.Length == 2 && parts[0] == name)
                    return HttpUtility.UrlDecode(parts[1]);
            }
            return null;
        }

        /// <summary>The text of an HTML fragment, without its tags.</summary>
        public string GetInnerText(string html)
        {
            return HtmlDocument.Create(html).Root.Text;
        }

        /// <summary>The quoted arguments of a script call, such as 'a' and 'b' of f('a','b').</summary>
        public string[] ParseJsParam(string js, char quote)
        {
            string[] parts = js.Substring(js.IndexOf('(') + 1).Split(quote);
            List<string> parameters = new List<string>();
            for (int i = 1; i < parts.Length; i += 2)
                parameters.Add(parts[i]);
            return parameters.ToArray();
        }
    }
}
