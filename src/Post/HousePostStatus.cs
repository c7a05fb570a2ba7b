namespace HouseClient
{
    /// <summary>
    /// The result of one listing: the listing URL or a message, and the site's id for it.
    /// </summary>
    public class HousePostStatus
    {
        public bool Success { get; private set; }

        public string Message { get; private set; }

        public string RemoteId { get; private set; }

        public static HousePostStatus Create(bool success, string urlOrMessage, string remoteId)
        {
            return new HousePostStatus { Success = success, Message = urlOrMessage, RemoteId = remoteId };
        }
    }
}
