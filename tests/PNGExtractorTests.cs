/*
 * Writes a small .png container holding two legacy clips into a temporary directory, then drives
 * PNGLegacyExtractor against it as a library. One test extracts both clips and compares the bytes
 * and the status events. The other cancels midway and checks that nothing is left behind and the
 * queued clip never starts. Each test instance gets its own directory, created in the constructor
 * and deleted with its contents in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PNGExtractor;
using _calnoTo.Clip;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Legacy clips extracted from a .PNG container (015), called as a library.
    /// </summary>
    public class PNGExtractorTests : IDisposable
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "png-" + Guid.NewGuid());
        /// <summary>
        /// The first clip is 300000 bytes, so at a 4096-byte transfer size it takes 74 transfers
        /// and progress passes through 1 %. The second clip is short ASCII text.
        /// </summary>
        readonly byte[][] m_Clips = { Enumerable.Range(0, 300000).Select(i => (byte)(i % 251)).ToArray(), Encoding.ASCII.GetBytes("second legacy clip") };

        public PNGExtractorTests()
        {
            Directory.CreateDirectory(m_Dir);
            WriteContainer(Path.Combine(m_Dir, "clips.png"));
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        /// <summary>
        /// Writes one chunk in four parts. First the data length as 4 big-endian bytes: the
        /// BitConverter bytes reversed, on a little-endian machine. Then the 4-character type, then
        /// the data, then a 4-byte zero in the CRC position.
        /// </summary>
        static void Chunk(BinaryWriter w, string type, byte[] data)
        {
            w.Write(BitConverter.GetBytes(data.Length).Reverse().ToArray());
            w.Write(Encoding.ASCII.GetBytes(type));
            w.Write(data);
            w.Write(0);
        }

        // PNG signature, IHDR, the vDat chunk (int version, PACKINFO, FILEINFO, CLIPINFO table,
        // clips) and IEND.
        void WriteContainer(string file)
        {
            MemoryStream vdat = new MemoryStream();
            BinaryWriter v = new BinaryWriter(vdat, Encoding.Unicode);
            // Offset of the CLIPINFO table inside vDat: 4 bytes of version, 20 of PACKINFO (int,
            // uint, uint, ulong) and 8 of FILEINFO double, 32 in all.
            uint clipInfo = 4 + 20 + 8;
            v.Write(1);
            v.Write(m_Clips.Length);
            // 24 equals the offset at which the FILEINFO double is written: after the 4-byte
            // version and the 20-byte PACKINFO.
            v.Write(24u);
            v.Write(clipInfo);
            // Start of the clip data right after the table. With two rows of 408 bytes that is 32
            // + 816 = 848.
            v.Write((ulong)(clipInfo + 408 * m_Clips.Length));
            // Read back as ClipVersion, which the first test checks.
            v.Write(10d);
            for (int i = 0; i < m_Clips.Length; i++)
            {
                v.Write(i);
                // The writer's Unicode encoding writes chars as UTF-16. The 64-char name takes 128
                // bytes and the 128-char text 256; with two ints and two ulongs each row is 408
                // bytes.
                v.Write(("clip" + i).PadRight(64, '\0').ToCharArray());
                v.Write(0);
                v.Write("legacy".PadRight(128, '\0').ToCharArray());
                v.Write((ulong)m_Clips[i].Length);
                v.Write(0UL);
            }
            // Clips follow the table back to back in index order, so clip 1 starts right after
            // clip 0's 300000 bytes.
            foreach (byte[] clip in m_Clips)
            {
                v.Write(clip);
            }
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                w.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
                Chunk(w, "IHDR", new byte[13]);
                Chunk(w, "vDat", vdat.ToArray());
                Chunk(w, "IEND", new byte[0]);
            }
        }

        [Fact]
        public void ClipsAreExtractedFromTheContainer()
        {
            PNGLegacyExtractor extractor = new PNGLegacyExtractor("clips.png", m_Dir);
            List<ExtractClipStatusEventArgs> status = new List<ExtractClipStatusEventArgs>();
            ManualResetEvent done = new ManualResetEvent(false);
            // Completion is signalled on clip 0, which is requested second, so the wait covers
            // both extractions.
            extractor.OnExtractClipStatusHandler += (s, e) => { status.Add(e); if (e.m_ClipId == 0 && e.m_Status == enumClipStatus.Complete) done.Set(); };
            Assert.Equal(10d, extractor.ClipVersion);

            extractor.g_PNG_ExtractClip(1, Path.Combine(m_Dir, "one"));
            extractor.g_PNG_ExtractClip(0, Path.Combine(m_Dir, "zero"));
            Assert.True(done.WaitOne(10000));
            extractor.Dispose();

            Assert.Equal(m_Clips[1], File.ReadAllBytes(Path.Combine(m_Dir, "one")));
            Assert.Equal(m_Clips[0], File.ReadAllBytes(Path.Combine(m_Dir, "zero")));
            Assert.Equal(enumClipStatus.Complete, status.Last(e => e.m_ClipId == 1).m_Status);
            Assert.Equal(100, status.Last().m_PercentComplete);
            // The second clip starts after the first is complete.
            Assert.True(status.FindIndex(e => e.m_ClipId == 0) > status.FindIndex(e => e.m_ClipId == 1 && e.m_Status == enumClipStatus.Complete));
        }

        [Fact]
        public void ACancelledExtractionLeavesNoClips()
        {
            PNGLegacyExtractor extractor = new PNGLegacyExtractor("clips.png", m_Dir);
            // A small transfer size makes the extraction report progress in small steps, so a 1 %
            // report comes early in clip 0.
            extractor.m_ExtractClipTransferSize = 4096;
            List<ExtractClipStatusEventArgs> status = new List<ExtractClipStatusEventArgs>();
            ManualResetEvent started = new ManualResetEvent(false);
            ManualResetEvent release = new ManualResetEvent(false);
            extractor.OnExtractClipStatusHandler += (s, e) =>
            {
                status.Add(e);
                if (e.m_PercentComplete == 1)
                {
                    // Holds the extraction at 1 % until the cancel is under way.
                    started.Set();
                    release.WaitOne(10000);
                }
            };
            extractor.g_PNG_ExtractClip(0, Path.Combine(m_Dir, "zero"));
            extractor.g_PNG_ExtractClip(1, Path.Combine(m_Dir, "one"));
            Assert.True(started.WaitOne(10000));

            // Cancel runs on its own task, so the test thread stays free to release the blocked
            // handler if g_PNG_Cancel waits for the extraction to stop. SpinUntil holds the
            // release back until m_bCancel is set.
            Task cancel = Task.Run(() => extractor.g_PNG_Cancel());
            SpinWait.SpinUntil(() => extractor.m_bCancel, 10000);
            release.Set();
            Assert.True(cancel.Wait(10000));
            extractor.Dispose();

            Assert.Equal(enumClipStatus.Abort, status.Last().m_Status);
            // Clip 1 was queued behind clip 0, so it must never report. Clip 0's partly written
            // file must be removed.
            Assert.DoesNotContain(status, e => e.m_ClipId == 1);
            Assert.False(File.Exists(Path.Combine(m_Dir, "zero")));
        }
    }
}
