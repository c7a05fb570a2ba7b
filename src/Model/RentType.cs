/*
 * Three rental kinds; Whole is the default value, 0.
 */
namespace HouseClient
{
    public enum RentType
    {
        Whole,
        Share,
        Single
    }
}
