/*
 * Plain settable counts for a listing's rooms, halls, toilets, kitchens and balconies; nothing
 * checks them, and each is zero until assigned.
 */
namespace HouseClient
{
    /// <summary>The room counts of a listing.</summary>
    public class HouseType
    {
        public int RoomCount { get; set; }

        /// <summary>Halls.</summary>
        public int OfficeCount { get; set; }

        public int ToiletCount { get; set; }

        public int CookroomCount { get; set; }

        public int BalconyCount { get; set; }
    }
}
