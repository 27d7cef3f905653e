/*
 * Reuses the common max-width reply unchanged, passing both constructors to the base, so it keeps
 * the base's command id and layout and its bytes decode with either class.
 */
using System;
using _calnoTo.Images;
using _calnoTo.CommonImageSource;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Clip
{
    public class CMND_CLIP_REPLY_MaxWidthGet : CMND_CMN_IMAGE_SRC_REPLY_MaxWidthGet
    {
        public CMND_CLIP_REPLY_MaxWidthGet(Int32 _MaxImageWidth)
            : base(_MaxImageWidth)
        {
        }
        public CMND_CLIP_REPLY_MaxWidthGet (byte[] _Data)
            : base (_Data)
        {
        }
    }
}
