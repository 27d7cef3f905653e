/*
 * Tests clip-to-video conversion end to end. Each test writes a clip of two-tone frames into its
 * own temporary folder and opens it in a ClipConverter whose status events feed a shared list and
 * an end signal. It then converts the clip synchronously or asynchronously and checks the
 * resulting .mp4 by running ffprobe and ffmpeg as child processes. WriteClip has to run before
 * Converter, since OpenLocalClip opens the clip by name from that same folder. The folder, status
 * list and end signal belong to one test instance, and xunit builds a new instance for each test.
 * Stream properties come back as one CSV line and pixels as raw RGB bytes of the first frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ClipLocalApi;
using ManagedVariant;
using _VELVALIXClipConverter;
using _calnoTo.Clip;
using _calnoTo.Images;
using _calnoTo.ReturnCodes;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Clip to MP4 (001): a clip written with ClipLocal, converted through the ImageConvert and
    /// MediaFoundation stand-ins (ffmpeg), read back with ffprobe and ffmpeg.
    /// </summary>
    public class ClipConverterTests : IDisposable
    {
        /// <summary>
        /// One folder per test instance; clips and converted videos are written here and the whole
        /// tree is removed by Dispose.
        /// </summary>
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "mp4-" + Guid.NewGuid());
        /// <summary>
        /// Statuses in the order the status events arrived; added under a lock because asynchronous
        /// conversions raise them from another thread.
        /// </summary>
        readonly List<enumConversionStatus> m_Statuses = new List<enumConversionStatus>();
        /// <summary>
        /// Set once a terminal status (Complete, Canceled or Failed) arrives, so asynchronous tests
        /// can wait for the end with a timeout instead of polling.
        /// </summary>
        readonly ManualResetEvent m_Ended = new ManualResetEvent(false);

        public ClipConverterTests()
        {
            Directory.CreateDirectory(m_Dir);
        }

        public void Dispose()
        {
            // The recursive delete removes the clip files and every converted .mp4 together.
            Directory.Delete(m_Dir, true);
        }

        // A clip of `count` frames: the top half of each frame is `top`, the bottom half `bottom`.
        string WriteClip(int count, uint width, uint height, enumPixelFormat format, byte[] top, byte[] bottom)
        {
            string name = Guid.NewGuid().ToString();
            // The frame is width*height/2 copies of top followed by as many copies of bottom,
            // flattened. For 320x240 MONO8 with one-byte pixels that is 38400 bytes of top and
            // then 38400 of bottom, 76800 in all, so the first 120 rows are top. With three-byte
            // RGB pixels it comes to 230400 bytes.
            byte[] data = Enumerable.Repeat(top, (int)(width * height / 2)).Concat(Enumerable.Repeat(bottom, (int)(width * height / 2))).SelectMany(p => p).ToArray();
            ClipLocal clip = new ClipLocal();
            // The clip is sized to hold exactly count frames of data.Length bytes each, and Create
            // must succeed before any frame is written.
            Assert.Equal(enumRetCodes.Success, clip.Create(new CLIP_Create(name, m_Dir, enumClipFlags.None, (uint)count, (ulong)(count * data.Length), format, (int)width, (int)height, (uint)data.Length)));
            for (int i = 0; i < count; i++)
            {
                // Every frame carries the same pixel data; only the fourth field changes, being
                // 1000 times the frame's index.
                Variant image = new Variant(new object[] { (int)enumImageIDs.ID_Image2020, 1u, (uint)data.Length, 1000UL * (ulong)i,
                    (uint)format, width, height, 0u, 0u, 0u, 60u, 100u, data });
                // The image is wrapped as the single buffer of a multi-buffer image, which is the
                // form WriteImages takes.
                Variant multi = new Variant();
                multi.ArrayAddField((int)enumImageIDs.ID_MultiBufferImage2020);
                multi.ArrayAddField(new Variant(new object[] { (int)enumImageIDs.ID_BufferImage2020, 0, 0L, image }));
                MultiBufferImage2020 images = new MultiBufferImage2020(multi.ToByteArray());
                Assert.Equal(0, clip.WriteImages(ref images));
            }
            // The clip is closed after the last write and before any converter opens it by name.
            clip.Close();
            return name;
        }

        ClipConverter Converter(string clipName)
        {
            ClipConverter converter = new ClipConverter();
            // Records every status and sets m_Ended on a terminal one; the handler stays attached
            // for the converter's whole lifetime, across repeated conversions.
            converter.OnConversionStatusEvent += (s, e) =>
            {
                lock (m_Statuses) m_Statuses.Add(e.m_Status);
                if (e.m_Status == enumConversionStatus.Complete || e.m_Status == enumConversionStatus.Canceled || e.m_Status == enumConversionStatus.Failed)
                    m_Ended.Set();
            };
            Assert.Equal((int)enumRetCodes.Success, converter.OpenLocalClip(clipName, m_Dir));
            return converter;
        }

        static byte[] Run(string program, string args)
        {
            // Standard output is redirected so the tool's CSV text or raw frame bytes can be read
            // into memory; standard error is not captured.
            ProcessStartInfo info = new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(info))
            using (MemoryStream output = new MemoryStream())
            {
                // Output is read to the end before WaitForExit, because waiting first could stall
                // once the pipe buffer fills with a large raw frame.
                p.StandardOutput.BaseStream.CopyTo(output);
                p.WaitForExit();
                // A non-zero exit code fails the test, so a missing or unreadable video fails here
                // rather than in a later comparison.
                Assert.Equal(0, p.ExitCode);
                return output.ToArray();
            }
        }

        // width, height, frame rate and frame count of the video stream, as ffprobe reads them.
        static string Probe(string file)
        {
            // ffprobe decodes and counts the frames, then prints the chosen fields as one
            // comma-separated line with no section prefix, for example "h264,640,480,25/1,10".
            return System.Text.Encoding.ASCII.GetString(Run("ffprobe", "-v error -count_frames -select_streams v:0 -show_entries stream=codec_name,width,height,r_frame_rate,nb_read_frames -of csv=p=0 \"" + file + "\"")).Trim();
        }

        // The RGB of the first frame's pixel at the middle of row y.
        static byte[] FirstFramePixel(string file, int y)
        {
            byte[] rgb = Run("ffmpeg", "-v error -i \"" + file + "\" -frames:v 1 -f rawvideo -pix_fmt rgb24 -");
            // The index assumes 640-pixel rows of 3 bytes each. For y=20 it is (20*640+320)*3 =
            // 39360, which is the pixel at column 320 of row 20.
            return rgb.Skip((y * 640 + 320) * 3).Take(3).ToArray();
        }

        [Fact]
        public void AClipConvertsToAnUprightMp4OfAllItsFrames()
        {
            // Ten 320x240 gray frames, bright (250) above and dark (5) below.
            string clipName = WriteClip(10, 320, 240, enumPixelFormat.MONO8, new byte[] { 250 }, new byte[] { 5 });
            using (ClipConverter converter = Converter(clipName))
            {
                enumConversionStatus complete = enumConversionStatus.Started;
                // The complete event must be raised before the synchronous call returns, since its
                // status is checked straight after.
                converter.OnConversionCompleteEvent += (s, e) => complete = e.m_Status;
                Assert.Equal((int)enumRetCodes.Success, converter.BeginConversion(enumConversionPlaybackRate.Fps25, enumConversionQuality.Medium, m_Dir, "video"));
                Assert.Equal(enumConversionStatus.Complete, complete);
            }
            string file = Path.Combine(m_Dir, "video.mp4");
            // Ten frames at 25/1 in a 640x480 video, twice the clip's size in each dimension.
            Assert.Equal("h264,640,480,25/1,10", Probe(file));
            // The clip's first line is at the top of the video.
            Assert.True(FirstFramePixel(file, 20)[0] > 200);
            // Row 460 lies in the bottom half of a 480-row frame, where the dark value should
            // show. A gray source gives equal R, G and B, so the red byte alone is enough.
            Assert.True(FirstFramePixel(file, 460)[0] < 50);
        }

        [Fact]
        public void TheAsyncPathReportsEachStageAndKeepsEveryNthFrameInRealTime()
        {
            // RGB frames: red above, blue below.
            string clipName = WriteClip(10, 320, 240, enumPixelFormat.RGB8_PACKED, new byte[] { 255, 0, 0 }, new byte[] { 0, 0, 255 });
            int progressEvents = 0;
            using (ClipConverter converter = Converter(clipName))
            {
                converter.OnConversionProgressEvent += (s, e) => Interlocked.Increment(ref progressEvents);
                // Recorded at 60 fps, played at 30: every second frame.
                Assert.Equal((int)enumRetCodes.Success, converter.BeginConversionAsync(enumConversionPlaybackRate.RealTime, enumConversionQuality.High, m_Dir, "video", 60));
                // Dispose runs only after the end signal, so the whole conversion finishes inside
                // the using block.
                Assert.True(m_Ended.WaitOne(60000));
            }
            // Exactly these three statuses, in this order, with no Failed status or repeats.
            Assert.Equal(new[] { enumConversionStatus.Started, enumConversionStatus.Finalizing, enumConversionStatus.Complete }, m_Statuses.ToArray());
            Assert.True(progressEvents > 0);
            string file = Path.Combine(m_Dir, "video.mp4");
            // Ten frames recorded at 60 fps and played at 30/1 keep every second one, so 10/2 = 5
            // frames remain.
            Assert.Equal("h264,640,480,30/1,5", Probe(file));
            byte[] top = FirstFramePixel(file, 20), bottom = FirstFramePixel(file, 460);
            // Red high and blue low at row 20, and the reverse at row 460, checks both the colour
            // order and the orientation.
            Assert.True(top[0] > 200 && top[2] < 50);
            Assert.True(bottom[2] > 200 && bottom[0] < 50);
        }

        [Fact]
        public void AClipSlowerThanRealTimeKeepsEveryFrame()
        {
            string clipName = WriteClip(10, 320, 240, enumPixelFormat.MONO8, new byte[] { 200 }, new byte[] { 100 });
            using (ClipConverter converter = Converter(clipName))
            {
                // A 25 fps clip is slower than the 30 fps real-time output, so no frame has to be
                // dropped.
                Assert.Equal((int)enumRetCodes.Success, converter.BeginConversionAsync(enumConversionPlaybackRate.RealTime, enumConversionQuality.Low, m_Dir, "video", 25));
                Assert.True(m_Ended.WaitOne(60000));
            }
            // All 10 frames survive, at the 30/1 real-time rate.
            Assert.Equal("h264,640,480,30/1,10", Probe(Path.Combine(m_Dir, "video.mp4")));
        }

        [Fact]
        public void AConversionClosesTheClipSoASecondOneFails()
        {
            // Two frames are enough, since this test checks clip state rather than content.
            string clipName = WriteClip(2, 320, 240, enumPixelFormat.MONO8, new byte[] { 200 }, new byte[] { 100 });
            HashSet<Thread> threads = new HashSet<Thread>();
            using (ClipConverter converter = Converter(clipName))
            {
                // The status events of each conversion come from a thread that Dispose ends.
                converter.OnConversionStatusEvent += (s, e) => { lock (threads) threads.Add(Thread.CurrentThread); };
                Assert.Equal((int)enumRetCodes.Success, converter.BeginConversion(enumConversionPlaybackRate.Fps25, enumConversionQuality.Low, m_Dir, "first"));
                // The first conversion closes the clip, so a second one on the same converter
                // fails without writing a file.
                Assert.Equal((int)enumRetCodes.Failure, converter.BeginConversion(enumConversionPlaybackRate.Fps25, enumConversionQuality.Low, m_Dir, "second"));
                // Opened again, it converts again.
                Assert.Equal((int)enumRetCodes.Success, converter.OpenLocalClip(clipName, m_Dir));
                Assert.Equal((int)enumRetCodes.Success, converter.BeginConversion(enumConversionPlaybackRate.Fps25, enumConversionQuality.Low, m_Dir, "third"));
            }
            Assert.True(File.Exists(Path.Combine(m_Dir, "first.mp4")));
            Assert.False(File.Exists(Path.Combine(m_Dir, "second.mp4")));
            Assert.True(File.Exists(Path.Combine(m_Dir, "third.mp4")));
            Thread[] ended;
            lock (threads) ended = threads.ToArray();
            // Every thread that raised a status event must have ended within five seconds of the
            // converter's Dispose.
            Assert.All(ended, t => Assert.True(t.Join(5000)));
        }

        [Fact]
        public void ACancelledConversionReportsCanceledAndLeavesNoFile()
        {
            // Sixty full-size frames give the conversion time to raise a progress event before it
            // can finish.
            string clipName = WriteClip(60, 640, 480, enumPixelFormat.MONO8, new byte[] { 200 }, new byte[] { 100 });
            using (ClipConverter converter = Converter(clipName))
            {
                // Cancels on the first progress event; any later progress events during the same
                // run call CancelConversion again.
                converter.OnConversionProgressEvent += (s, e) => converter.CancelConversion();
                Assert.Equal((int)enumRetCodes.Success, converter.BeginConversionAsync(enumConversionPlaybackRate.Fps30, enumConversionQuality.Low, m_Dir, "video", 0));
                Assert.True(m_Ended.WaitOne(60000));
            }
            // A cancelled run reports only Started and then Canceled, with no Finalizing status.
            Assert.Equal(new[] { enumConversionStatus.Started, enumConversionStatus.Canceled }, m_Statuses.ToArray());
            Assert.False(File.Exists(Path.Combine(m_Dir, "video.mp4")));
        }

        [Fact]
        public void AMissingClipFailsAndNothingIsConverted()
        {
            using (ClipConverter converter = new ClipConverter())
            {
                converter.OnConversionStatusEvent += (s, e) => m_Statuses.Add(e.m_Status);
                // A fresh random name matches no clip in the folder, so opening fails.
                Assert.Equal((int)enumRetCodes.Failure, converter.OpenLocalClip(Guid.NewGuid().ToString(), m_Dir));
                // With no clip open, both the asynchronous and the synchronous conversion fail
                // before raising any status, which the empty list confirms.
                Assert.Equal((int)enumRetCodes.Failure, converter.BeginConversionAsync(enumConversionPlaybackRate.Fps25, enumConversionQuality.Low, m_Dir, "video", 0));
                Assert.Equal((int)enumRetCodes.Failure, converter.BeginConversion(enumConversionPlaybackRate.Fps25, enumConversionQuality.Low, m_Dir, "video"));
            }
            Assert.Empty(m_Statuses);
            // Nothing at all is written to the folder, not even a partial video.
            Assert.Empty(Directory.GetFiles(m_Dir));
        }
    }
}
