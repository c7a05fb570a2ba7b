namespace HouseClient
{
    /// <summary>
    /// What HousePostBase does with each listing after login.
    /// </summary>
    public enum HousePostAction
    {
        Post,
        Refresh,
        Delete
    }
}
