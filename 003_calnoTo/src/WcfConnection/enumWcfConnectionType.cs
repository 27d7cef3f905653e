/*
 * Transport choices for WCF; Auto sits beside three concrete transports.
 */
namespace _calnoTo.WcfConnection
{
    public enum enumWcfConnectionType
    {
        NetTcp     = 1,
        Http       = 2,
        Auto       = 3,
        NamedPipes = 4
    }
}
