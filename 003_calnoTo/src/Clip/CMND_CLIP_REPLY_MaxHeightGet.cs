/*
 * Reuses the common max-height reply unchanged, passing both constructors to the base, so it keeps
 * the base's command id and layout and its bytes decode with either class.
 */
using System;
using _calnoTo.Images;
using _calnoTo.CommonImageSource;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Clip
{
    public class CMND_CLIP_REPLY_MaxHeightGet : CMND_CMN_IMAGE_SRC_REPLY_MaxHeightGet
    {
        public CMND_CLIP_REPLY_MaxHeightGet(Int32 _MaxImageHeight)
            : base(_MaxImageHeight)
        {
        }
        public CMND_CLIP_REPLY_MaxHeightGet (byte[] _Data)
            : base (_Data)
        {
        }
    }
}
