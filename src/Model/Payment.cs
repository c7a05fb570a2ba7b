namespace HouseClient
{
    /// <summary>The rent terms: months paid at a time and months of deposit.</summary>
    public class Payment
    {
        public int PayNum { get; set; }

        public int DepositNum { get; set; }

        /// <summary>For example 押一付三.</summary>
        public override string ToString()
        {
            return "押" + CrawlHelper.CovertIntToToUpper(DepositNum) + "付" + CrawlHelper.CovertIntToToUpper(PayNum);
        }

        public string To58String()
        {
            return ToString();
        }

        /// <summary>For example 付3押1.</summary>
        public string ToGanjiVipString()
        {
            return "付" + PayNum + "押" + DepositNum;
        }
    }
}
