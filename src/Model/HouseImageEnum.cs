/*
 * Image categories, named as they stand; Default is value 0.
 */
namespace HouseClient
{
    public enum HouseImageEnum
    {
        Default,
        Huxingtu,
        Roomtu,
        Orgtu
    }
}
