/*
 * Names WCF connection states, numbered from 1, so a default-initialized value of zero matches no
 * member.
 */
namespace _calnoTo.WcfConnection
{
    public enum enumWcfConnectionStatus
    {
        Unknown         = 1,
        Connected       = 2,
        UnableToConnect = 3,
        NotConnected    = 4,
        ConnectionLost  = 5,
        NotAllowed      = 6,
        NotPossible     = 7
    }
}
