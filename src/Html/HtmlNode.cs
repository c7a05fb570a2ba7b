using Hap = HtmlAgilityPack;

namespace Openlab.Utils.Html
{
    /// <summary>
    /// A node of a parsed page, element or text, over HtmlAgilityPack.
    /// </summary>
    public class HtmlNode
    {
        internal readonly Hap.HtmlNode Node;

        internal HtmlNode(Hap.HtmlNode node)
        {
            Node = node;
        }

        internal static HtmlNode Wrap(Hap.HtmlNode node)
        {
            if (node == null)
                return null;
            return node.NodeType == Hap.HtmlNodeType.Element ? new HtmlElement(node) : new HtmlNode(node);
        }

        /// <summary>The previous sibling, text nodes included, or null.</summary>
        public HtmlNode Previous
        {
            get { return Wrap(Node.PreviousSibling); }
        }

        /// <summary>The next sibling, text nodes included, or null.</summary>
        public HtmlNode Next
        {
            get { return Wrap(Node.NextSibling); }
        }

        /// <summary>The decoded text of the node and its descendants.</summary>
        public string NodeText
        {
            get { return Hap.HtmlEntity.DeEntitize(Node.InnerText); }
        }

        public bool IsElement()
        {
            return Node.NodeType == Hap.HtmlNodeType.Element;
        }

        public override bool Equals(object obj)
        {
            HtmlNode other = obj as HtmlNode;
            return other != null && other.Node == Node;
        }

        public override int GetHashCode()
        {
            return Node.GetHashCode();
        }
    }
}
