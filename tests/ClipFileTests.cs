/*
 * Exercises the clip file engine through ClipLocal against real files in a temporary folder that
 * belongs to one test instance and is deleted afterwards. Images turns pixel arrays into a
 * serialized multi-image batch, CreateClip creates a clip and writes each array as its own batch,
 * OpenClip reopens a clip by name, and Read checks a return code before parsing a reply. Most
 * tests write, close, reopen and then read, so their checks cover what was stored on disk and not
 * only what the writer held in memory. Ids start at 0, so the image made from Pixels(k, n) gets id
 * k - 1 and timestamp 1000 k. The last test writes a version-10 legacy file by hand and reformats
 * it into a new clip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ClipLocalApi;
using ManagedVariant;
using _calnoTo.Clip;
using _calnoTo.Images;
using _calnoTo.ReturnCodes;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The clip file engine (006) through ClipLocal (007), as the clip services use it.
    /// </summary>
    public class ClipFileTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder, and clip
        /// names are new GUIDs inside it.
        /// </summary>
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "clips-" + Guid.NewGuid());

        public ClipFileTests()
        {
            Directory.CreateDirectory(m_Dir);
        }

        public void Dispose()
        {
            // Deletes the folder recursively, together with every clip file the test left in it.
            Directory.Delete(m_Dir, true);
        }

        static MultiBufferImage2020 Images(params byte[][] pixels)
        {
            Variant multi = new Variant();
            multi.ArrayAddField((int)enumImageIDs.ID_MultiBufferImage2020);
            foreach (byte[] data in pixels)
            {
                // The fields go in this order: the id tag, source id 7, the byte count, a
                // timestamp of 1000 × the first pixel, the pixel format, then 10 and byte count /
                // 10 as the two dimensions. A 100-byte image is therefore 10 by 10, and the
                // 1000000-byte image is 10 by 100000.
                Variant image = new Variant(new object[] { (int)enumImageIDs.ID_Image2020, 7u, (uint)data.Length, 1000UL * data[0],
                    (uint)enumPixelFormat.MONO8, 10u, (uint)data.Length / 10u, 0u, 0u, 0u, 25u, 100u, data });
                // Every entry carries id 0. The reads by id show that the clip gives ids itself on
                // write.
                multi.ArrayAddField(new Variant(new object[] { (int)enumImageIDs.ID_BufferImage2020, 0, 0L, image }));
            }
            // Serializes the Variant and parses the bytes into the typed batch that WriteImages
            // takes by ref.
            return new MultiBufferImage2020(multi.ToByteArray());
        }

        // An image of n bytes, all equal to its number; its timestamp is 1000 x its number.
        static byte[] Pixels(int number, int n)
        {
            return Enumerable.Repeat((byte)number, n).ToArray();
        }

        ClipLocal CreateClip(string name, uint imageCount, ulong dataSize, params byte[][] pixels)
        {
            ClipLocal clip = new ClipLocal();
            // Creates with no flags, imageCount image header slots and dataSize pixel bytes,
            // MONO8, and 10, 10 with a maximum image size of 200. The clip is left open for
            // further writes, so callers must close it.
            Assert.Equal(enumRetCodes.Success, clip.Create(new CLIP_Create(name, m_Dir, enumClipFlags.None, imageCount, dataSize, enumPixelFormat.MONO8, 10, 10, 200)));
            foreach (byte[] data in pixels)
            {
                MultiBufferImage2020 images = Images(data);
                // Each array goes out as its own one-image write, and the wrap tests count on that
                // order.
                Assert.Equal(0, clip.WriteImages(ref images));
            }
            return clip;
        }

        ClipLocal OpenClip(string name)
        {
            ClipLocal clip = new ClipLocal();
            Assert.Equal(enumRetCodes.Success, clip.Open(new CLIP_Open(name, m_Dir, enumClipFlags.None)));
            return clip;
        }

        /// <summary>
        /// The return code is checked before parsing, because a failed read returns null rather
        /// than a reply.
        /// </summary>
        static BufferImage2020[] Read(byte[] reply, int retCode)
        {
            Assert.Equal(0, retCode);
            return new MultiBufferImage2020(reply).BufferImage2020s;
        }

        [Fact]
        public void ImagesWrittenToAClipAreReadBackAfterReopen()
        {
            string name = Guid.NewGuid().ToString();
            ClipLocal writer = CreateClip(name, 10, 1000, Pixels(1, 100), Pixels(2, 100), Pixels(3, 100), Pixels(4, 100), Pixels(5, 100));
            writer.Close();

            ClipLocal clip = OpenClip(name);
            // Starts non-zero, so the first read must set it to success.
            int rc = 1;
            // Id 2 is the third image written, so its pixels are all 3 and its timestamp is 3000.
            BufferImage2020 byId = Read(clip.ReadImageById(2, ref rc), rc).Single();
            Assert.Equal(2L, byId.ImageId);
            Image2020 image = byId.Image;
            Assert.Equal(Pixels(3, 100), image.Data);
            Assert.Equal(3000UL, image.Timestamp);
            Assert.Equal((uint)enumPixelFormat.MONO8, image.PixelType);
            Assert.Equal(10u, image.Height);
            Assert.Equal(7u, image.SourceId);

            // Offset 1 from id 2 asks for five images starting at id 3. Only ids 3 and 4 exist, so
            // the reply is cut to those two instead of failing.
            Assert.Equal(new[] { 3L, 4L }, Read(clip.ReadImageByOffset(1, 5, 2, ref rc), rc).Select(b => b.ImageId));
            // A negative offset counts backwards: 2 - 2 gives id 0.
            Assert.Equal(new[] { 0L }, Read(clip.ReadImageByOffset(-2, 1, 2, ref rc), rc).Select(b => b.ImageId));
            // 2500 lies between image 1 (2000) and image 2 (3000), and the image at or before that
            // time, id 1, is returned.
            Assert.Equal(1L, Read(clip.ReadImageByTime(2500, 0, ref rc), rc).Single().ImageId);
            Assert.Equal(4L, Read(clip.ReadImageUpper(ref rc), rc).Single().ImageId);
            Assert.Equal(0L, Read(clip.ReadImageLower(ref rc), rc).Single().ImageId);
            // MaxImageIndex is the highest stored id, which is 4 for five images.
            Assert.Equal(4u, clip.MaxImageIndex);
            Assert.Equal(enumPixelFormat.MONO8, clip.PixelType);

            // Id 5 is one past the last image, so the read returns null and reports
            // DoesNotExistInBuffer through rc.
            Assert.Null(clip.ReadImageById(5, ref rc));
            Assert.Equal((int)enumRetCodes.DoesNotExistInBuffer, rc);
            // 2 - 3 would be id -1, which lies before the first image, so it fails the same way.
            Assert.Null(clip.ReadImageByOffset(-3, 1, 2, ref rc));
            Assert.Equal((int)enumRetCodes.DoesNotExistInBuffer, rc);
            clip.Close();

            // An image of the clip's maximum size, here over 700000 bytes, is read back whole.
            string large = Guid.NewGuid().ToString();
            ClipLocal largeWriter = new ClipLocal();
            // One header slot, 2000000 data bytes and limits of 1000, 1000 and 1000000 bytes, so
            // the single image fills half the data area.
            Assert.Equal(enumRetCodes.Success, largeWriter.Create(new CLIP_Create(large, m_Dir, enumClipFlags.None, 1, 2000000, enumPixelFormat.MONO8, 1000, 1000, 1000000)));
            MultiBufferImage2020 largeImages = Images(Pixels(9, 1000000));
            Assert.Equal(0, largeWriter.WriteImages(ref largeImages));
            largeWriter.Close();
            clip = OpenClip(large);
            Assert.Equal(Pixels(9, 1000000), Read(clip.ReadImageById(0, ref rc), rc).Single().Image.Data);
            clip.Close();
        }

        [Fact]
        public void BoundariesFollowTheBufferWhenItWraps()
        {
            string name = Guid.NewGuid().ToString();
            // Eight header slots and exactly 300 data bytes, so the three 100-byte images fill the
            // data area with nothing to spare.
            ClipLocal clip = CreateClip(name, 8, 300, Pixels(1, 100), Pixels(2, 100), Pixels(3, 100));
            long upper = 0, lower = 0;
            // wrapped starts true and rc starts at 1, so the first request must clear both.
            bool wrapped = true;
            int rc = 1;
            clip.BoundariesRequest(ref upper, ref lower, ref wrapped, ref rc);
            // Boundaries are timestamps, not ids: lower is image 0 at 1000 and upper is image 2 at
            // 3000.
            Assert.Equal((0, 1000L, 3000L, false), (rc, lower, upper, wrapped));

            // 150 bytes do not fit after the third image: they go to the start over images 0 and 1.
            MultiBufferImage2020 images = Images(Pixels(4, 150));
            Assert.Equal(0, clip.WriteImages(ref images));
            clip.BoundariesRequest(ref upper, ref lower, ref wrapped, ref rc);
            Assert.Equal((0, 3000L, 4000L, true), (rc, lower, upper, wrapped));

            // 200 bytes wrap again: image 2, left at the end, and image 3 under them both go.
            images = Images(Pixels(5, 200));
            Assert.Equal(0, clip.WriteImages(ref images));
            clip.BoundariesRequest(ref upper, ref lower, ref wrapped, ref rc);
            // Only the 200-byte image remains, so both boundaries are its timestamp, 5000.
            Assert.Equal((0, 5000L, 5000L, true), (rc, lower, upper, wrapped));
            clip.Close();

            clip = OpenClip(name);
            // After reopening, the lowest image is the 200-byte one, so the wrapped state was
            // stored on disk.
            Assert.Equal(Pixels(5, 200), Read(clip.ReadImageLower(ref rc), rc).Single().Image.Data);
            // Id 3, the 150-byte image, was overwritten by the second wrap and reads as null.
            Assert.Null(clip.ReadImageById(3, ref rc));
            clip.Close();

            // With room for the pixels, the image header slots wrap: two slots keep two images.
            string slots = Guid.NewGuid().ToString();
            // Two slots and 1000 bytes: the 30 pixel bytes fit easily, so only the header slots
            // run out.
            clip = CreateClip(slots, 2, 1000, Pixels(1, 10), Pixels(2, 10), Pixels(3, 10));
            clip.BoundariesRequest(ref upper, ref lower, ref wrapped, ref rc);
            // The third image takes the slot of image 0, which leaves 2000 to 3000 with wrapped
            // set.
            Assert.Equal((0, 2000L, 3000L, true), (rc, lower, upper, wrapped));
            clip.Close();
        }

        [Fact]
        public void BufferSizesAndImageIdsAreGivenByIdAndByTime()
        {
            string name = Guid.NewGuid().ToString();
            // Sizes of 100, 50, 70 and 100 bytes give ids 0 to 3 with timestamps 1000 to 4000.
            CreateClip(name, 10, 1000, Pixels(1, 100), Pixels(2, 50), Pixels(3, 70), Pixels(4, 100)).Close();
            ClipLocal clip = OpenClip(name);
            ulong size;
            uint count;
            int rc = 1;
            // The id range is inclusive: ids 1 and 2 hold 50 + 70 = 120 bytes in 2 images.
            clip.GetBufferSizeById(1, 2, out size, out count, ref rc);
            Assert.Equal((0, 120UL, 2u), (rc, size, count));
            // 1500 falls on image 0 (1000), 3999 on image 2 (3000).
            clip.GetBufferSizeByTime(1500, 3999, out size, out count, ref rc);
            // Ids 0 to 2 hold 100 + 50 + 70 = 220 bytes in 3 images.
            Assert.Equal((0, 220UL, 3u), (rc, size, count));
            // Id 4 is past the last image, so the whole request fails rather than returning a
            // partial size.
            clip.GetBufferSizeById(2, 4, out size, out count, ref rc);
            Assert.Equal((int)enumRetCodes.DoesNotExistInBuffer, rc);

            long id;
            // A time equal to a stored timestamp gives that image: 3000 is id 2.
            clip.GetImageIdForTime(3000, 0, out id, ref rc);
            Assert.Equal((0, 2L), (rc, id));
            // Before the first image the first is given, after the last the last.
            clip.GetImageIdForTime(10, 0, out id, ref rc);
            Assert.Equal((0, 0L), (rc, id));
            clip.GetImageIdForTime(99999, 0, out id, ref rc);
            Assert.Equal((0, 3L), (rc, id));
            clip.Close();
        }

        [Fact]
        public void XmlPropertiesAreKeptInTheClip()
        {
            string name = Guid.NewGuid().ToString();
            Guid folder = Guid.NewGuid();
            ClipLocal clip = CreateClip(name, 4, 400, Pixels(1, 100));
            // Each value goes under \Properties as a typed Variant. After reopening, Location
            // comes back as OriginalLocation and TimeStamp as MarkerTime.
            Assert.Equal(0, clip.WriteXmlValue(@"\Properties", "Type", new Variant((int)enumClipType.System)));
            Assert.Equal(0, clip.WriteXmlValue(@"\Properties", "Location", new Variant("CAMERA 2")));
            Assert.Equal(0, clip.WriteXmlValue(@"\Properties", "TimeStamp", new Variant(123456789012L)));
            Assert.Equal(0, clip.WriteXmlValue(@"\Properties", "Comment", new Variant("gate")));
            // FolderId is stored as a string and comes back parsed as a Guid.
            Assert.Equal(0, clip.WriteXmlValue(@"\Properties", "FolderId", new Variant(folder.ToString())));
            clip.Close();

            clip = OpenClip(name);
            Assert.Equal(enumClipType.System, clip.Type);
            Assert.Equal("CAMERA 2", clip.OriginalLocation);
            Assert.Equal(123456789012L, clip.MarkerTime);
            Assert.Equal("gate", clip.Comment);
            Assert.Equal(folder, clip.FolderId);
            // The first open gives a clip without GroupId one and writes it back.
            Guid group = clip.GroupId;
            Assert.NotEqual(Guid.Empty, group);
            clip.Close();
            clip = OpenClip(name);
            Assert.Equal(group, clip.GroupId);
            clip.Close();
        }

        [Fact]
        public void OpeningAMissingOrEmptyClipFails()
        {
            ClipLocal clip = new ClipLocal();
            // A name with no file in the folder fails to open.
            Assert.Equal(enumRetCodes.Failure, clip.Open(new CLIP_Open(Guid.NewGuid().ToString(), m_Dir, enumClipFlags.None)));
            // The same ClipLocal is closed and then reused for the next open.
            clip.Close();
            string empty = Guid.NewGuid().ToString();
            // A zero-length file exists but holds no header, and it fails too.
            File.WriteAllBytes(Path.Combine(m_Dir, empty), new byte[0]);
            Assert.Equal(enumRetCodes.Failure, clip.Open(new CLIP_Open(empty, m_Dir, enumClipFlags.None)));
            clip.Close();
        }

        // A version-10 clip as the reformat reads it: a 40-byte master header, 24-byte image
        // headers (double OLE date, ulong data location, uint size), then the pixels.
        static void WriteLegacyClip(string file, ushort flags, DateTime time, params byte[][] pixels)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                // The master header adds up to 40 bytes: version 10 as a double, the two header
                // sizes, the image count, the total and largest pixel byte counts, the pixel
                // format, the flags, a 3 by 4 frame size, and a closing zero ushort.
                w.Write(10d);
                w.Write((ushort)40);
                w.Write((ushort)24);
                w.Write((uint)pixels.Length);
                w.Write((ulong)pixels.Sum(p => p.Length));
                w.Write((uint)pixels.Max(p => p.Length));
                w.Write((int)enumPixelFormat.MONO8);
                w.Write(flags);
                w.Write((ushort)3);
                w.Write((ushort)4);
                w.Write((ushort)0);
                // Data locations are offsets into the pixel area that follows the image headers,
                // starting at 0.
                ulong location = 0;
                for (int i = 0; i < pixels.Length; i++)
                {
                    // Each image is one second later than the one before, stored as an OLE
                    // Automation date.
                    w.Write(time.AddSeconds(i).ToOADate());
                    w.Write(location);
                    w.Write((uint)pixels[i].Length);
                    // The 4-byte zero pads each image header to 24 bytes: 8 + 8 + 4 + 4.
                    w.Write(0);
                    location += (ulong)pixels[i].Length;
                }
                foreach (byte[] p in pixels)
                {
                    w.Write(p);
                }
            }
        }

        [Fact]
        public void ALegacyClipIsReformattedIntoANewClip()
        {
            string name = Guid.NewGuid().ToString();
            DateTime time = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            // Fields of the even lines of a 3 x 4 frame.
            ushort flags = (ushort)(enumHSImageFlags.FieldInterpolate | enumHSImageFlags.EvenLine);
            // Two 6-byte images, each two lines of 3 pixels, which is one field of the 3 by 4
            // frame.
            WriteLegacyClip(Path.Combine(m_Dir, name), flags, time, new byte[] { 10, 10, 10, 30, 30, 30 }, new byte[] { 0, 1, 2, 100, 101, 102 });

            ClipLocal clip = new ClipLocal();
            // A legacy clip does not open as it is; NotInitialized tells the caller that it must
            // be reformatted first.
            Assert.Equal(enumRetCodes.NotInitialized, clip.Open(new CLIP_Open(name, m_Dir, enumClipFlags.None)));
            List<uint> percents = new List<uint>();
            ClipReformatCompleteEventArgs complete = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // Both handlers are attached before ReformatStart, so no progress or completion event
            // is missed. The completion handler also releases the wait below.
            clip.OnClipReformatPercentCompleteHandler += (s, e) => percents.Add(e.m_Percentage);
            clip.OnClipReformatCompleteHandler += (s, e) => { complete = e; done.Set(); };
            Assert.Equal(enumRetCodes.Success, clip.ReformatInit(new CLIP_Reformat(name, m_Dir)));
            Assert.Equal(enumRetCodes.Success, clip.ReformatStart());
            // Waits at most 10 seconds for the completion event.
            Assert.True(done.WaitOne(10000));

            Assert.Equal(enumClipStatus.Complete, complete.m_Status);
            // The id of the new clip is the file name read as a Guid.
            Assert.Equal(new Guid(name), complete.m_Id);
            // There is one progress step per image: 50 after the first of two and 100 after the
            // second.
            Assert.Equal(new uint[] { 50, 100 }, percents);
            Assert.Equal((3, 4, 12u), (complete.m_MaxWidth, complete.m_MaxHeight, complete.m_MaxImageSize));
            // The reformatted clip replaces the legacy file under the same name, and no other file
            // is left in the folder.
            Assert.Equal(new[] { name }, Directory.GetFiles(m_Dir).Select(Path.GetFileName));

            Assert.Equal(enumRetCodes.Success, clip.Open(new CLIP_Open(name, m_Dir, enumClipFlags.None)));
            int rc = 1;
            // Offset 0 from id 0 with a count of 2 gives ids 0 and 1.
            BufferImage2020[] images = Read(clip.ReadImageByOffset(0, 2, 0, ref rc), rc);
            // Odd lines are the mean of their neighbours; the last one copies the line above.
            Assert.Equal(new byte[] { 10, 10, 10, 20, 20, 20, 30, 30, 30, 30, 30, 30 }, images[0].Image.Data);
            Assert.Equal(new byte[] { 0, 1, 2, 50, 51, 52, 100, 101, 102, 100, 101, 102 }, images[1].Image.Data);
            // The OLE date is converted to a UTC file time, and image 1 keeps its one-second lead
            // over the start.
            Assert.Equal((ulong)time.AddSeconds(1).ToFileTimeUtc(), images[1].Image.Timestamp);
            // The field flags of the legacy header do not appear in the image flags after the
            // reformat.
            Assert.Equal((uint)enumImageFlags.None, images[1].Image.Flags);
            clip.Close();
        }
    }
}
