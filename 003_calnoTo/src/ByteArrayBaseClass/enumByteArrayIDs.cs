/*
 * Byte-array message ids: 1 for discover messages, 100 for notifier events, 200 for images.
 */
namespace _calnoTo.ByteArrayBaseClass
{
    internal enum enumByteArrayIDs
    {
        ID_DiscoverMsgs = 1,
        ID_NotifierEvents = 100,
        ID_Images = 200
    }
}
