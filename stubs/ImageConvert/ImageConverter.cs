// Stand-in for the native ImageConvert decoder assembly (Sample Imaging Ltd.), which is not in the
// repository. 011 holds a field of this type; 001 (clip to MP4) calls g_GetRequiredSize and
// g_Decompress. Uncompressed frames, which are what the clips this project writes hold, are
// copied as they are, in the size their pixel format gives (enumPixelFormatSize). Compressed
// frames (Image2020.Flags Compression_J2K or Compression_JPEG) are refused: only a reformatted
// legacy clip can carry them, its "Hindsight" codestreams are a proprietary format, and no served
// .NET Framework package decodes them.
using System;
using _calnoTo.Images;

namespace ImageConvert
{
    public class ImageConverter
    {
        /// <summary>The size in bytes of a decoded frame of this size and pixel format.</summary>
        public int g_GetRequiredSize(uint _Width, uint _Height, enumPixelFormat _PixelFormat)
        {
            int bitsPerPixel = (int)Enum.Parse(typeof(enumPixelFormatSize), _PixelFormat.ToString());
            return (int)(_Width * _Height) * bitsPerPixel / 8;
        }

        /// <summary>Decodes the frame's pixels into _Buffer; _Size is the number of bytes written.</summary>
        public void g_Decompress(ref Image2020 _Image, out uint _Size, byte[] _Buffer)
        {
            if ((_Image.Flags & (uint)(enumImageFlags.Compression_J2K | enumImageFlags.Compression_JPEG)) != 0)
                throw new NotSupportedException("ImageConvert: compressed frames (flags " + _Image.Flags + ") cannot be decoded here");

            _Size = (uint)Math.Min(_Image.Data.Length, _Buffer.Length);
            Buffer.BlockCopy(_Image.Data, 0, _Buffer, 0, (int)_Size);
        }
    }
}
