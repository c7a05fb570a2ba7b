using System.Collections.Generic;

namespace HouseClient
{
    /// <summary>The rent terms and the facilities of a listing.</summary>
    public class RentData
    {
        public RentData()
        {
            HouseHave = new List<string>();
            Payment = new Payment();
        }

        public List<string> HouseHave { get; set; }

        public string HouseHaveString
        {
            get { return string.Join(",", HouseHave); }
        }

        public Payment Payment { get; set; }

        public RentType RentType { get; set; }

        public string RentTypeString
        {
            get { return RentType == RentType.Whole ? "整租" : RentType == RentType.Share ? "合租" : "单间"; }
        }

        /// <summary>Who may rent, for example 不限.</summary>
        public string Restrict { get; set; }
    }
}
