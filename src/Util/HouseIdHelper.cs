namespace HouseClient
{
    public static class HouseIdHelper
    {
        /// <summary>The text after the last startChar up to the next endChar, for example the id of .../house_123.html.</summary>
        public static string Substring(string s, char startChar, char endChar)
        {
            int from = s.LastIndexOf(startChar) + 1;
            int to = s.IndexOf(endChar, from);
            return to < 0 ? s.Substring(from) : s.Substring(from, to - from);
        }
    }
}
