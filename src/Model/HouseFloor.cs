namespace HouseClient
{
    public class HouseFloor
    {
        /// <summary>The unit's own floor.</summary>
        public int ProFloor { get; set; }

        /// <summary>The floors of the building.</summary>
        public int FloorNum { get; set; }
    }
}
