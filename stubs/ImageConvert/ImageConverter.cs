// Stand-in for the native ImageConvert decoder assembly (Sample Imaging Ltd.), which is not in the
// repository. 011 holds a field of this type; 001 (clip to MP4) calls g_GetRequiredSize and
// g_Decompress. Uncompressed frames, which are what the clips this project writes hold, are
// copied as they are, in the size their pixel format gives (enumPixelFormatSize). Compressed
// frames (Image2020.Flags Compression_J2K or Compression_JPEG) are handed to Debian's ffmpeg,
// which decodes them into the frame's pixel format.
using System;
using System.Diagnostics;
using System.Threading.Tasks;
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
            {
                string codec = (_Image.Flags & (uint)enumImageFlags.Compression_J2K) != 0 ? "jpeg2000" : "mjpeg";
                string pixels = g_GetRequiredSize(1, 1, (enumPixelFormat)_Image.PixelType) == 1 ? "gray" : "rgb24";
                ProcessStartInfo psi = new ProcessStartInfo("ffmpeg", "-v error -f image2pipe -c:v " + codec + " -i - -f rawvideo -pix_fmt " + pixels + " -");
                psi.UseShellExecute = false;
                psi.RedirectStandardInput = true;
                psi.RedirectStandardOutput = true;
                using (Process ffmpeg = Process.Start(psi))
                {
                    byte[] compressed = _Image.Data;
                    Task feed = Task.Run(() => { ffmpeg.StandardInput.BaseStream.Write(compressed, 0, compressed.Length); ffmpeg.StandardInput.Close(); });
                    int read, total = 0;
                    while (total < _Buffer.Length && (read = ffmpeg.StandardOutput.BaseStream.Read(_Buffer, total, _Buffer.Length - total)) > 0)
                        total += read;
                    feed.Wait();
                    ffmpeg.WaitForExit();
                    _Size = (uint)total;
                }
                return;
            }

            _Size = (uint)Math.Min(_Image.Data.Length, _Buffer.Length);
            Buffer.BlockCopy(_Image.Data, 0, _Buffer, 0, (int)_Size);
        }
    }
}
