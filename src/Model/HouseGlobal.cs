using System;

namespace HouseClient
{
    public static class HouseGlobal
    {
        static HouseGlobal()
        {
            CurrentUser = new ClientUser();
        }

        public static ClientUser CurrentUser { get; set; }

        /// <summary>The time to compare site dates with; there is no server of ours, so the local clock.</summary>
        public static DateTime SrvDateTime
        {
            get { return DateTime.Now; }
        }
    }
}
