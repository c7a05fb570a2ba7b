/*
 * Extra office-listing data: a BaseService list that starts empty, never null.
 */
using System.Collections.Generic;

namespace HouseClient
{
    public class OfficeData
    {
        public OfficeData()
        {
            BaseService = new List<string>();
        }

        public List<string> BaseService { get; set; }
    }
}
