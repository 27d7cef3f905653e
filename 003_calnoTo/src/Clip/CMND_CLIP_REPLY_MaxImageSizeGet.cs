/*
 * Reuses the common max-image-size reply unchanged, passing both constructors to the base, so it
 * keeps the base's command id and layout and its bytes decode with either class.
 */
using _calnoTo.Images;
using _calnoTo.CommonImageSource;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Clip
{
    public class CMND_CLIP_REPLY_MaxImageSizeGet : CMND_CMN_IMAGE_SRC_REPLY_MaxImageSizeGet
    {
        public CMND_CLIP_REPLY_MaxImageSizeGet(uint _MaxImageSize)
            : base(_MaxImageSize)
        {
        }
        public CMND_CLIP_REPLY_MaxImageSizeGet (byte[] _Data)
            : base (_Data)
        {
        }
    }
}
