namespace HouseClient
{
    /// <summary>The account on the target site.</summary>
    public class SiteUser
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
