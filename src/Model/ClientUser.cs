namespace HouseClient
{
    /// <summary>The user's own profile, given to the sites as contact.</summary>
    public class ClientUser
    {
        public string DisplayName { get; set; }

        public string MobileNo { get; set; }

        public string Telephone { get; set; }

        public string Email { get; set; }

        public string OICQ { get; set; }

        public string City { get; set; }

        public string CompanyName { get; set; }
    }
}
