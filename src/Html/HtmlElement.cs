/*
 * Wraps an HtmlAgilityPack node (aliased Hap) as an element. It offers lookups by tag name, the
 * text, class and outer HTML, the parent, and attribute reading and writing. Each property or
 * lookup builds a new wrapper over the underlying node, so two wrappers of one node are different
 * objects but share that node. An attribute set through one wrapper is therefore seen through
 * every other wrapper and in the node's document.
 */
using System.Linq;
using Hap = HtmlAgilityPack;

namespace Openlab.Utils.Html
{
    public class HtmlElement : HtmlNode
    {
        internal HtmlElement(Hap.HtmlNode node)
            : base(node)
        {
        }

        /// <summary>All descendant elements with the tag name, in document order.</summary>
        public HtmlElementList GetElementsByTagName(string tagName)
        {
            // The match below compares names exactly, and HtmlAgilityPack keeps node names in
            // lower case, so lowering the argument lets "DIV" find <div> elements.
            string name = tagName.ToLowerInvariant();
            HtmlElementList list = new HtmlElementList();
            // Descendants leaves out the node itself, so an element never lists itself. The
            // NodeType test drops text and comment nodes, and every match gets a fresh wrapper.
            list.AddRange(Node.Descendants().Where(n => n.NodeType == Hap.HtmlNodeType.Element && n.Name == name).Select(n => new HtmlElement(n)));
            return list;
        }

        /// <summary>The decoded inner text of the element and its descendants.</summary>
        public string Text
        {
            get { return NodeText; }
        }

        /// <summary>The raw class attribute.</summary>
        public string CssClass
        {
            // Unlike GetAttributeString, this value is not entity-decoded, and a missing class
            // gives an empty string.
            get { return Node.GetAttributeValue("class", string.Empty); }
        }

        /// <summary>The outer HTML.</summary>
        public string HTML
        {
            get { return Node.OuterHtml; }
        }

        public string TagName
        {
            get { return Node.Name; }
        }

        public HtmlElement Parent
        {
            // Only a node with no parent gives null; any parent is wrapped as an HtmlElement
            // whatever its NodeType.
            get { return Node.ParentNode == null ? null : new HtmlElement(Node.ParentNode); }
        }

        public string GetAttributeString(string name, string defaultValue)
        {
            Hap.HtmlAttribute attribute = Node.Attributes[name];
            // A missing attribute gives defaultValue, but an attribute present with an empty value
            // gives "" instead. A present value is entity-decoded, so "a&amp;b" comes back as
            // "a&b".
            return attribute == null ? defaultValue : Hap.HtmlEntity.DeEntitize(attribute.Value);
        }

        public void SetAttribute(string name, string value)
        {
            // Adds the attribute when it is absent and replaces its value otherwise, on the node
            // shared by every wrapper of it.
            Node.SetAttributeValue(name, value);
        }
    }
}
