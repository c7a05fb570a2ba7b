using System.Linq;
using Hap = HtmlAgilityPack;

namespace Openlab.Utils.Html
{
    /// <summary>
    /// A parsed page. Forms and options keep their children, so a form holds its fields and an
    /// option its text.
    /// </summary>
    public class HtmlDocument
    {
        private readonly Hap.HtmlDocument _document = new Hap.HtmlDocument();

        static HtmlDocument()
        {
            Hap.HtmlNode.ElementsFlags.Remove("form");
            Hap.HtmlNode.ElementsFlags.Remove("option");
        }

        public static HtmlDocument Create(string html)
        {
            HtmlDocument document = new HtmlDocument();
            document._document.LoadHtml(html ?? string.Empty);
            return document;
        }

        /// <summary>The document as an element, for pages that hold no form.</summary>
        public HtmlElement Root
        {
            get { return new HtmlElement(_document.DocumentNode); }
        }

        public HtmlElementList GetElementsByTagName(string tagName)
        {
            return Root.GetElementsByTagName(tagName);
        }

        public HtmlElement GetElementById(string id)
        {
            Hap.HtmlNode node = _document.DocumentNode.Descendants().FirstOrDefault(n => n.GetAttributeValue("id", null) == id);
            return node == null ? null : new HtmlElement(node);
        }
    }
}
