/*
 * Names WCF access states; numbering starts at 1, so a default zero matches none.
 */
namespace _calnoTo.WcfConnection
{
    public enum enumWcfAccessStatus
    {
        Unknown              = 1,
        Accessible           = 2,
        NotAccessible        = 3,
        NotLocallyAccessible = 4,
        NotPossible          = 5
    }
}
