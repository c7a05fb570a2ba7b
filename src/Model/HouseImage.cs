namespace HouseClient
{
    public class HouseImage
    {
        /// <summary>The path of the image file.</summary>
        public string LocalImage { get; set; }

        public HouseImageEnum ImageType { get; set; }
    }
}
