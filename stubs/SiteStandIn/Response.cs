// Stand-in for the real-estate websites: an answer of a site.
using System.Collections.Generic;

namespace SiteStandIn
{
    public class Response
    {
        public Response()
        {
            Status = 200;
            Headers = new List<KeyValuePair<string, string>>();
        }

        public int Status { get; set; }

        public string ContentType { get; set; }

        public byte[] Body { get; set; }

        public List<KeyValuePair<string, string>> Headers { get; private set; }
    }
}
