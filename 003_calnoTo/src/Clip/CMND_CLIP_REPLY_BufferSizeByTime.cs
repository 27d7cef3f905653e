/*
 * Reuses the common image source buffer-size-by-time reply unchanged, passing both constructors to
 * the base, so it keeps the base's command id and field layout and its bytes decode with either
 * class.
 */
using System;
using _calnoTo.Images;
using _calnoTo.CommonImageSource;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Clip
{
    public class CMND_CLIP_REPLY_BufferSizeByTime : CMND_CMN_IMAGE_SRC_REPLY_BufferSizeByTime
    {
        public CMND_CLIP_REPLY_BufferSizeByTime(UInt64 _TotalDataSize, UInt32 _TotalImageCnt)
            : base(_TotalDataSize, _TotalImageCnt)
        {
        }
        public CMND_CLIP_REPLY_BufferSizeByTime (byte[] _Data)
            : base (_Data)
        {
        }
    }
}
