/*
 * Reuses the common pixel type reply unchanged, passing both constructors to the base, so it keeps
 * the base's command id and layout and its bytes decode with either class.
 */
using _calnoTo.Images;
using _calnoTo.CommonImageSource;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Clip
{
    public class CMND_CLIP_REPLY_PixelTypeGet : CMND_CMN_IMAGE_SRC_REPLY_PixelTypeGet
    {
        public CMND_CLIP_REPLY_PixelTypeGet(enumPixelFormat _PixelFormat)
            : base(_PixelFormat)
        {
        }
        public CMND_CLIP_REPLY_PixelTypeGet (byte[] _Data)
            : base (_Data)
        {
        }
    }
}
