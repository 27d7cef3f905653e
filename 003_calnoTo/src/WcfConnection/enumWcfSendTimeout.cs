/*
 * Send-timeout presets; casting a member to int yields 5 or 30.
 */
namespace _calnoTo.WcfConnection
{
    public enum enumWcfSendTimeout
    {
        Default = 5,
        Cloud   = 30
    }
}
