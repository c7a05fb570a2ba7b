/*
 * A plain List of HtmlElement with nothing added; GetElementsByTagName returns it.
 */
using System.Collections.Generic;

namespace Openlab.Utils.Html
{
    public class HtmlElementList : List<HtmlElement>
    {
    }
}
