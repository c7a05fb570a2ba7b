namespace HouseClient
{
    /// <summary>
    /// String helpers for reading pages.
    /// </summary>
    public static class CrawlHelper
    {
        private const string ChineseDigits = "零一二三四五六七八九";

        /// <summary>
        /// The text between the first start and the next end after it. On failure result stays as
        /// it was and false is returned; a null text fails.
        /// </summary>
        public static bool TrySubString(string text, string start, string end, ref string result)
        {
            if (text == null)
                return false;
            int from = text.IndexOf(start);
            if (from < 0)
                return false;
            from += start.Length;
            int to = text.IndexOf(end, from);
            if (to < 0)
                return false;
            result = text.Substring(from, to - from);
            return true;
        }

        /// <summary>The text cut to maxLength characters.</summary>
        public static string SubString(this string s, int maxLength)
        {
            return s == null || s.Length <= maxLength ? s : s.Substring(0, maxLength);
        }

        /// <summary>Whether either text contains the other; false when one is null.</summary>
        public static bool ContainsString(this string s, string part)
        {
            return s != null && part != null && (s.Contains(part) || part.Contains(s));
        }

        public static bool EqualsString(string a, string b)
        {
            return a != null && b != null && a.Trim() == b.Trim();
        }

        /// <summary>A count as a Chinese numeral: 3 gives 三, 10 gives 十, 12 gives 十二.</summary>
        public static string CovertIntToToUpper(int n)
        {
            if (n < 10)
                return ChineseDigits[n].ToString();
            string tens = n / 10 == 1 ? string.Empty : ChineseDigits[n / 10].ToString();
            return tens + "十" + (n % 10 == 0 ? string.Empty : ChineseDigits[n % 10].ToString());
        }
    }
}
