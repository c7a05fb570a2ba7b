/*
 * Extra shop-listing data: the business as Type, and a BaseService list that starts empty so
 * callers can add to it at once.
 */
using System.Collections.Generic;

namespace HouseClient
{
    public class ShopData
    {
        public ShopData()
        {
            BaseService = new List<string>();
        }

        /// <summary>The business (经营项目).</summary>
        public string Type { get; set; }

        public List<string> BaseService { get; set; }
    }
}
