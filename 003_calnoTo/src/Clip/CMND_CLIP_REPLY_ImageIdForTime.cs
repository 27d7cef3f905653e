/*
 * Reuses the common image-id-for-time reply unchanged, passing both constructors to the base, so
 * it keeps the base's command id and layout and its bytes decode with either class.
 */
using System;
using _calnoTo.Images;
using _calnoTo.CommonImageSource;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Clip
{
    public class CMND_CLIP_REPLY_ImageIdForTime : CMND_CMN_IMAGE_SRC_REPLY_ImageIdForTime
    {
        public CMND_CLIP_REPLY_ImageIdForTime(Int64 _ImageId)
            : base(_ImageId)
        {
        }
        public CMND_CLIP_REPLY_ImageIdForTime (byte[] _Data)
            : base (_Data)
        {
        }
    }
}
