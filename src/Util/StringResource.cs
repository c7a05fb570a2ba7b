namespace HouseClient
{
    public static class StringResource
    {
        /// <summary>The message when a site's answer names no error of its own.</summary>
        public static string FormError
        {
            get { return "提交失败，网站没有给出原因"; }
        }
    }
}
