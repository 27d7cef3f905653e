/*
 * Reuses the common image-id-for-time request unchanged, passing the time, previous image id and
 * byte-array constructor to the base, so it keeps the base's command id and layout.
 */
using System;
using _calnoTo.Images;
using _calnoTo.CommonImageSource;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Clip
{
    public class CMND_CLIP_REQ_ImageIdForTime : CMND_CMN_IMAGE_SRC_REQ_ImageIdForTime
    {
        public CMND_CLIP_REQ_ImageIdForTime(Int64 _Time, Int64 _PrevImageId)
            : base(_Time, _PrevImageId)
        {
        }
        public CMND_CLIP_REQ_ImageIdForTime (byte[] _Data)
            : base (_Data)
        {
        }
    }
}
