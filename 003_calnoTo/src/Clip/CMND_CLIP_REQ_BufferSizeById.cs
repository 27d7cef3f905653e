/*
 * Reuses the common image source buffer-size-by-id request unchanged, passing the begin and end
 * image ids and the byte-array constructor to the base, so it keeps the base's command id and
 * field layout.
 */
using System;
using _calnoTo.Images;
using _calnoTo.CommonImageSource;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Clip
{
    public class CMND_CLIP_REQ_BufferSizeById : CMND_CMN_IMAGE_SRC_REQ_BufferSizeById
    {
        public CMND_CLIP_REQ_BufferSizeById(Int64 _BeginImageId, Int64 _EndImageId)
            : base(_BeginImageId, _EndImageId)
        {
        }
        public CMND_CLIP_REQ_BufferSizeById (byte[] _Data)
            : base (_Data)
        {
        }
    }
}
