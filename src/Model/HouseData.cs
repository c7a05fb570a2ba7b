using System.Collections.Generic;

namespace HouseClient
{
    /// <summary>
    /// One listing, as the listings file gives it. The derived texts give the labels the site
    /// classes look for.
    /// </summary>
    public class HouseData
    {
        private static readonly string[] SubTypeNames = { string.Empty, "普通住宅", "别墅", "求购", "商铺", "写字楼", "商住两用", "厂房", "仓库" };

        public HouseData()
        {
            HouseType = new HouseType();
            HouseFloor = new HouseFloor();
            RentData = new RentData();
            AllImages = new List<HouseImage>();
            ShopData = new ShopData();
            OfficeData = new OfficeData();
            VillaData = new VillaData();
        }

        public HouseDataType DataType { get; set; }

        public HouseDataSubType SubType { get; set; }

        public string SubTypeName
        {
            get { return SubTypeNames[(int)SubType]; }
        }

        /// <summary>A factory or warehouse.</summary>
        public bool IsOtherHouse
        {
            get { return SubType == HouseDataSubType.Factory || SubType == HouseDataSubType.Storehouse; }
        }

        public string Title { get; set; }

        public string Address { get; set; }

        /// <summary>The estate or community (小区).</summary>
        public string AreaName { get; set; }

        public string CommName { get; set; }

        /// <summary>The district, for example 婺城区.</summary>
        public string Wymc { get; set; }

        /// <summary>The user's own code for the listing.</summary>
        public string UserDefineCode { get; set; }

        /// <summary>Sale price in 万元, rent in 元 a month.</summary>
        public float Price { get; set; }

        public float BuildArea { get; set; }

        public float UseArea { get; set; }

        /// <summary>The year built.</summary>
        public int HouseAge { get; set; }

        public string HouseAgeShort { get; set; }

        public float PropFee { get; set; }

        public HouseType HouseType { get; set; }

        public HouseFloor HouseFloor { get; set; }

        public RentData RentData { get; set; }

        /// <summary>The orientation, for example 朝南 or 南北通透.</summary>
        public string HouseOri { get; set; }

        /// <summary>The orientation without 朝 and 通透, for example 南.</summary>
        public string ShortHouseOri
        {
            get { return HouseOri == null ? null : HouseOri.Replace("朝", string.Empty).Replace("通透", string.Empty); }
        }

        /// <summary>The fitment: 毛坯, 简单装修, 中等装修, 精装修 or 豪华装修.</summary>
        public string FitmentType { get; set; }

        /// <summary>The first character of the fitment: 毛, 简, 中, 精 or 豪.</summary>
        public string ShortGanjiFitmentType
        {
            get { return string.IsNullOrEmpty(FitmentType) ? FitmentType : FitmentType.Substring(0, 1); }
        }

        /// <summary>毛坯, 简装, 中装, 精装 or 豪装.</summary>
        public string ShortFitmentType
        {
            get
            {
                string text = ShortGanjiFitmentType;
                return string.IsNullOrEmpty(text) ? text : text + (text == "毛" ? "坯" : "装");
            }
        }

        /// <summary>The building structure.</summary>
        public string Jzjg { get; set; }

        /// <summary>The nature of the house.</summary>
        public string Jyxz { get; set; }

        /// <summary>The building type.</summary>
        public string JZWX { get; set; }

        /// <summary>The property right.</summary>
        public string Privilege { get; set; }

        public bool IsOverFiveYear { get; set; }

        /// <summary>The description as HTML.</summary>
        public string Content { get; set; }

        /// <summary>The description as plain text.</summary>
        public string ContentText { get; set; }

        public string MapInfo { get; set; }

        /// <summary>Bus lines and the like, separated by commas.</summary>
        public string Traffic { get; set; }

        public List<HouseImage> AllImages { get; set; }

        public ShopData ShopData { get; set; }

        public OfficeData OfficeData { get; set; }

        public VillaData VillaData { get; set; }
    }
}
