/*
 * Extra villa-listing data: a HaveList of strings that starts empty rather than null.
 */
using System.Collections.Generic;

namespace HouseClient
{
    public class VillaData
    {
        public VillaData()
        {
            HaveList = new List<string>();
        }

        public List<string> HaveList { get; set; }
    }
}
