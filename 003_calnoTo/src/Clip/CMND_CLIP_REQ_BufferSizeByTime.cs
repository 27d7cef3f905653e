/*
 * Reuses the common buffer-size-by-time request unchanged; the two Int64 arguments are passed to
 * the base, which stores them as its begin and end times, so the command id and field layout are
 * the base's.
 */
using System;
using _calnoTo.Images;
using _calnoTo.CommonImageSource;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Clip
{
    public class CMND_CLIP_REQ_BufferSizeByTime : CMND_CMN_IMAGE_SRC_REQ_BufferSizeByTime
    {
        public CMND_CLIP_REQ_BufferSizeByTime (Int64 _BeginImageId, Int64 _EndImageId)
            : base (_BeginImageId, _EndImageId)
        {
        }
        public CMND_CLIP_REQ_BufferSizeByTime (byte[] _Data)
            : base (_Data)
        {
        }
    }
}
