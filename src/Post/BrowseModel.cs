using System.Net;

namespace HouseClient
{
    /// <summary>
    /// The request settings of a PostHelper and its last response.
    /// </summary>
    public class BrowseModel
    {
        public BrowseModel()
        {
            KeepAlive = true;
            Redirect = true;
        }

        public HttpWebResponse Response { get; internal set; }

        public bool KeepAlive { get; set; }

        /// <summary>Whether redirects are followed.</summary>
        public bool Redirect { get; set; }
    }
}
