/*
 * Two kinds of listing, Sell and Rent, where Sell is 0.
 */
namespace HouseClient
{
    public enum HouseDataType
    {
        Sell,
        Rent
    }
}
