/*
 * xUnit tests that start the settings, notifier, clip archive, clip and clip-creation hosts in
 * this process on a temporary folder of seeded clips. They drive those hosts over their WCF
 * connections and check the replies, the notifier events and the clip files on disk.
 * ClipArchiveHosts is a class fixture: it is built once for ClipArchiveServiceTests, writes eight
 * seed clips, opens the hosts in order and subscribes an ArchiveEvents listener to the default
 * notifier. Tests take Events.Mark before sending a command and then Wait from that mark for a
 * matching event, so events left by earlier tests are skipped. Tests that change a clip each use
 * their own seed, because the fixture's state is shared by every test of the class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ClipLocalApi;
using Ionic.Zip;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.Clip;
using _calnoTo.ClipArchive;
using _calnoTo.Images;
using _calnoTo.NotifierEvents;
using _calnoTo.ReturnCodes;
using _calnoTo.WcfConnection;
using WcfConnectionLib.ConnectService;
using WcfConnectionLib.ConnectService.Notifier;
using WcfServiceClipArchive;
using WcfServiceClipArchiveLib;
using WcfServiceConfigFileLib;
using WcfServiceNotifierLib;
using Xunit;

namespace Tests
{
    // A client program's subscription to one notifier: every event it receives, in order.
    public sealed class ArchiveEvents : IDisposable
    {
        /// <summary>
        /// The notifier connection that carries the subscription; it is disposed after m_Events in
        /// Dispose.
        /// </summary>
        readonly ConnectServiceNotifier m_Connection;
        readonly NotifierClientEvents m_Events;
        /// <summary>
        /// Written from the notifier's callback thread and read by Wait on the test thread, so
        /// every access takes a lock on the list itself.
        /// </summary>
        readonly List<EventArgs_NE> m_Received = new List<EventArgs_NE>();

        public ArchiveEvents(Guid _NotifierId, int _NetTcpPort, int _HttpPort, params enumNotifierEventIDs[] _Ids)
        {
            m_Connection = new ConnectServiceNotifier(_NotifierId, "127.0.0.1", IPAddress.Loopback, _NetTcpPort, _HttpPort, enumWcfConnectionType.NetTcp, 5);
            // Right after the hosts start, Mono's thread pool grows slowly and the client's 3 s ping can time out:
            // a client tries again, as the connection's keep-alive does.
            enumWcfConnectionStatus status = enumWcfConnectionStatus.Unknown;
            // Up to five tries; the loop stops at the first Connected status, and the assert below
            // still fails the fixture if all five tries fail.
            for (int attempt = 0; attempt < 5 && status != enumWcfConnectionStatus.Connected; attempt++) status = m_Connection.Connect();
            Assert.Equal(enumWcfConnectionStatus.Connected, status);
            m_Events = new NotifierClientEvents(m_Connection);
            // The handler only appends, so the index of an event in m_Received is its arrival
            // order, which Mark and Wait rely on.
            m_Events.On_NE_EventHandler += (s, e) => { lock (m_Received) m_Received.Add(e); };
            // Only the listed ids are subscribed, so events of any other id never reach
            // m_Received.
            foreach (enumNotifierEventIDs id in _Ids) m_Events.I_EventAdd(id);
            // a call that waits for its reply, so the one-way subscribe and event-adds ahead of it are done
            Assert.Equal(0, m_Connection.ConnectionStatus());
        }

        /// <summary>
        /// The count of events received so far: take it before sending a command, then pass it to
        /// Wait so only events that arrive later are searched.
        /// </summary>
        public int Mark { get { lock (m_Received) return m_Received.Count; } }

        // The first event _Id after _Mark that _Match accepts, read with _Read; fails after 20 s.
        public T Wait<T>(int _Mark, enumNotifierEventIDs _Id, Func<byte[], T> _Read, Func<T, bool> _Match)
        {
            // Polls every 50 ms for at most 20 s. Each pass scans again from _Mark, so an event
            // that arrived before the call is still found.
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 20000)
            {
                lock (m_Received)
                {
                    // Skip(_Mark) drops events that came before the mark, and the filter keeps
                    // only events of the wanted id, in arrival order.
                    foreach (EventArgs_NE e in m_Received.Skip(_Mark).Where(e => e.EventId == (int)_Id))
                    {
                        // Every pass parses each candidate again from its raw bytes; _Match picks
                        // out this test's event, for example by clip id or by a fresh key.
                        T ne = _Read(e.EventData);
                        if (_Match(ne)) return ne;
                    }
                }
                // The sleep is outside the lock, so the callback can add events between passes.
                Thread.Sleep(50);
            }
            // Raising an xUnit exception fails the calling test with the id that never came.
            throw new Xunit.Sdk.XunitException("no event " + _Id);
        }

        public void Dispose()
        {
            m_Events.Dispose();
            m_Connection.Dispose();
        }
    }

    // The settings, notifier and clip archive hosts as LocalComputer starts them (plus ClipCreate and the dynamic
    // notifier), on a copy of the shipped settings whose archive folder holds the seeded clips.
    public sealed class ClipArchiveHosts : IDisposable
    {
        /// <summary>
        /// A fresh folder per fixture under the temp path, so separate runs never share clips or
        /// settings; Dispose deletes it.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "cliparchive-" + Guid.NewGuid());
        public string ClipDir { get { return Path.Combine(Dir, "clips"); } }
        // 0 images and export, 1 new-acknowledge, 2 move, 3 (1.2 MB) disk space, 4 copy and delete, 5 upload, 6 sub-clip, 7 comments
        public readonly Guid[] Seeds = Enumerable.Range(0, 8).Select(i => Guid.NewGuid()).ToArray();
        /// <summary>
        /// Opened first in the constructor and closed last in Dispose; it has no null check there
        /// because it is created with the field.
        /// </summary>
        public readonly CreateServiceConfigFile Config = new CreateServiceConfigFile();
        CreateServiceNotifier m_Notifier;
        CreateServiceNotifierPostEvent m_PostEvent;
        CreateServiceNotifierDynamic m_Dynamic;
        CreateServiceClipArchive m_Archive;
        CreateServiceClip m_Clip;
        CreateServiceClipCreate m_ClipCreate;
        public ArchiveEvents Events;

        /// <summary>
        /// These are the clip archive host's ports. The upload test sends them as the destination,
        /// and the late-notifier test connects its listener through them.
        /// </summary>
        public int NetTcpPort { get { return m_Archive.NetTcpPort; } }
        public int HttpPort { get { return m_Archive.HttpPort; } }

        public ClipArchiveHosts()
        {
            try
            {
                // ClipDir is Dir/clips, and this call also creates Dir.
                Directory.CreateDirectory(ClipDir);
                // The shipped settings are copied with their archive path swapped for ClipDir, so
                // the archive host scans the seeded clips and writes new clips there.
                File.WriteAllText(Path.Combine(Dir, "MTCConfig.xml"),
                    File.ReadAllText(ConfigFileServiceTests.ShippedSettings("MTCConfig.xml")).Replace("/tmp/CameraSystem/ClipArchive", ClipDir));
                // A writable copy of the folder list, so the FoldersUpdate test can watch the
                // saved file change.
                File.Copy(ConfigFileServiceTests.ShippedSettings("Folders.xml"), Path.Combine(Dir, "Folders.xml"));
                // Seed 3 gets 12 images of 100000 bytes (1,200,000 bytes, more than 1 MiB); every
                // other seed gets 5 images of 100 bytes, with the comment "seed i".
                for (int i = 0; i < Seeds.Length; i++)
                    WriteClip(ClipDir, Seeds[i], "seed " + i, i == 3 ? 12 : 5, i == 3 ? 100000 : 100);

                // The hosts open in dependency order: settings, notifier, the notifier's
                // post-event and dynamic services, then archive, clip and clip-create. Dispose
                // closes them in reverse order.
                Assert.Equal(enumRetCodes.Success, Config.Open(true));
                m_Notifier = new CreateServiceNotifier(Dir, "MTCConfig.xml");
                Assert.Equal(enumRetCodes.Success, m_Notifier.Open(true));
                m_PostEvent = new CreateServiceNotifierPostEvent();
                Assert.Equal(enumRetCodes.Success, m_PostEvent.Open(true));
                m_Dynamic = new CreateServiceNotifierDynamic();
                Assert.Equal(enumRetCodes.Success, m_Dynamic.Open(true));
                m_Archive = new CreateServiceClipArchive(Dir, "MTCConfig.xml");
                Assert.Equal(enumRetCodes.Success, m_Archive.Open(true));
                m_Clip = new CreateServiceClip(Dir, "MTCConfig.xml");
                Assert.Equal(enumRetCodes.Success, m_Clip.Open(true));
                m_ClipCreate = new CreateServiceClipCreate(Dir, "MTCConfig.xml");
                Assert.Equal(enumRetCodes.Success, m_ClipCreate.Open(true));
                // Guid.Empty selects the default notifier on the notifier host's ports. The ids
                // listed are every event that the tests below wait for.
                Events = new ArchiveEvents(Guid.Empty, m_Notifier.NetTcpPort, m_Notifier.HttpPort,
                    enumNotifierEventIDs.ID_ClipNew, enumNotifierEventIDs.ID_ClipComplete, enumNotifierEventIDs.ID_ClipCommentChange,
                    enumNotifierEventIDs.ID_ClipDelete, enumNotifierEventIDs.ID_ClipGroupCommentChange, enumNotifierEventIDs.ID_ClipFolderIdChange,
                    enumNotifierEventIDs.ID_ClipNewAcknowledge, enumNotifierEventIDs.ID_ClipArchiveFoldersChanged,
                    enumNotifierEventIDs.ID_ExportClipsZipFileStatus, enumNotifierEventIDs.ID_ExportClipsZipFileCopyStatus);
            }
            catch
            {
                // Dispose checks each host for null, so it can close whatever opened before the
                // failure; rethrowing still fails the fixture.
                Dispose();
                throw;
            }
        }

        // A clip of _Count images of _Size bytes; image n holds the byte n + 1 and is taken at 1000 x (n + 1).
        public static void WriteClip(string _Dir, Guid _Id, string _Comment, int _Count, int _Size)
        {
            // Writes the clip file straight to disk with ClipLocal, without going through any
            // host.
            ClipLocal clip = new ClipLocal();
            // _Size is divided by 10 in whole numbers; the sizes used here (100 and 100000) divide
            // exactly.
            Assert.Equal(enumRetCodes.Success, clip.Create(new CLIP_Create(_Id.ToString(), _Dir, enumClipFlags.None, (uint)_Count, (ulong)(_Count * _Size), enumPixelFormat.MONO8, 10, _Size / 10, (uint)_Size)));
            // With n starting at 1, the image at index 0 holds byte 1 and timestamp 1000. A
            // 5-image clip spans timestamps 1000 to 5000, which the image-reading test checks.
            for (int n = 1; n <= _Count; n++)
            {
                byte[] data = Enumerable.Repeat((byte)n, _Size).ToArray();
                // The timestamp field is 1000UL * n and the last field is the pixel data; the data
                // length is given twice, as a uint each time.
                Variant image = new Variant(new object[] { (int)enumImageIDs.ID_Image2020, 7u, (uint)data.Length, 1000UL * (ulong)n,
                    (uint)enumPixelFormat.MONO8, 10u, (uint)data.Length / 10u, 0u, 0u, 0u, 25u, 100u, data });
                // Each image is wrapped as a one-entry multi-buffer array (the id field, then one
                // buffer image) and written by its own WriteImages call.
                Variant multi = new Variant();
                multi.ArrayAddField((int)enumImageIDs.ID_MultiBufferImage2020);
                multi.ArrayAddField(new Variant(new object[] { (int)enumImageIDs.ID_BufferImage2020, 0, 0L, image }));
                MultiBufferImage2020 images = new MultiBufferImage2020(multi.ToByteArray());
                Assert.Equal(0, clip.WriteImages(ref images));
            }
            // These properties come back in the archive listing: Comment as Comment, the TimeStamp
            // 3000 as MarkerTime, and New as the New flag.
            Assert.Equal(0, clip.WriteXmlValue(@"\Properties", "Comment", new Variant(_Comment)));
            Assert.Equal(0, clip.WriteXmlValue(@"\Properties", "TimeStamp", new Variant(3000L)));
            // The New flag is stored as the string form of true, not as a boolean Variant.
            Assert.Equal(0, clip.WriteXmlValue(@"\Properties", "New", new Variant(true.ToString())));
            // The clip is closed before any host opens, so the archive reads complete files when
            // it scans.
            clip.Close();
        }

        public void Dispose()
        {
            // The subscriber disconnects first, while its notifier host is still open.
            if (Events != null) Events.Dispose();
            if (m_ClipCreate != null) m_ClipCreate.Close();
            if (m_Clip != null) m_Clip.Close();
            if (m_Archive != null) m_Archive.Close();
            if (m_Dynamic != null) m_Dynamic.Close();
            if (m_PostEvent != null) m_PostEvent.Close();
            if (m_Notifier != null) m_Notifier.Close();
            Config.Close();
            // Removes the seeds and every clip, export and settings file that the tests wrote.
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// Shares one ClipArchiveHosts across all its tests. xUnit runs the tests of a class one at a
    /// time, but in no fixed order.
    /// </summary>
    public class ClipArchiveServiceTests : IClassFixture<ClipArchiveHosts>
    {
        readonly ClipArchiveHosts m_Hosts;
        /// <summary>
        /// The fixture's default-notifier subscription, opened once for all tests.
        /// </summary>
        ArchiveEvents Events { get { return m_Hosts.Events; } }

        public ClipArchiveServiceTests(ClipArchiveHosts _Hosts) { m_Hosts = _Hosts; }

        /// <summary>
        /// Opens a fresh archive connection for each command and disposes it afterwards. rc starts
        /// at -1, so a reply that never sets it reads as a failure.
        /// </summary>
        static byte[] Command(enumClipArchiveCommands _Id, ByteArrayBase _Request, out int _RetCode)
        {
            using (ConnectServiceClipArchive archive = new ConnectServiceClipArchive(false, 0))
            {
                Assert.Equal(enumWcfConnectionStatus.Connected, archive.Connect());
                int rc = -1;
                // A null request is sent as null bytes; commands that take no request pass null.
                byte[] reply = archive.Command((int)_Id, _Request == null ? null : _Request.ToByteArray(), ref rc);
                _RetCode = rc;
                return reply;
            }
        }

        /// <summary>
        /// For commands whose reply is not needed: the call must return 0.
        /// </summary>
        static void Command(enumClipArchiveCommands _Id, ByteArrayBase _Request)
        {
            int rc;
            Command(_Id, _Request, out rc);
            Assert.Equal(0, rc);
        }

        /// <summary>
        /// Connects to the clip service for one clip id. A test that connects to an unknown id sees
        /// a status other than Connected.
        /// </summary>
        static ConnectServiceClip OpenClip(Guid _Id)
        {
            ConnectServiceClip clip = new ConnectServiceClip(_Id);
            Assert.Equal(enumWcfConnectionStatus.Connected, clip.Connect());
            return clip;
        }

        /// <summary>
        /// Sends a command on an open clip connection and asserts a return code of 0 before handing
        /// back the reply, which may be null.
        /// </summary>
        static byte[] ClipCommand(ConnectServiceClip _Clip, int _Id, ByteArrayBase _Request)
        {
            int rc = -1;
            byte[] reply = _Clip.Command(_Id, _Request == null ? null : _Request.ToByteArray(), ref rc);
            Assert.Equal(0, rc);
            return reply;
        }

        // Every clip of the archive, asked for two at a time as a client pages through them.
        static List<ClipInfo> Clips()
        {
            // The next request starts at the number of clips already gathered. For example, with 8
            // clips the requests start at 0, 2, 4 and 6, and the reply at 6 sets MoreClips to 0.
            List<ClipInfo> clips = new List<ClipInfo>();
            while (true)
            {
                int rc;
                byte[] reply = Command(enumClipArchiveCommands.ClipsGet, new CMND_CLIP_ARCHIVE_REQ_ClipsGet(clips.Count, 2), out rc);
                // A start past the last clip gets a Failure code and no reply; that check also
                // ends paging on an empty archive, with an empty list.
                if (rc != 0) return clips;
                CMND_CLIP_ARCHIVE_REPLY_ClipsGet page = new CMND_CLIP_ARCHIVE_REPLY_ClipsGet(reply);
                // Every page that succeeds must hold one or two clips; an empty page would
                // otherwise repeat the same request forever.
                Assert.InRange(page.Count, 1, 2);
                for (int i = 0; i < page.Count; i++) clips.Add(page.GetClipInfo(i));
                if (page.MoreClips == 0) return clips;
            }
        }

        /// <summary>
        /// Single throws if the clip is missing from the listing or listed twice.
        /// </summary>
        static ClipInfo Listed(Guid _Id)
        {
            return Clips().Single(c => c.Id == _Id);
        }

        /// <summary>
        /// Opens the clip file straight from disk with ClipLocal, so values are checked apart from
        /// what the hosts report, and closes it after _Read.
        /// </summary>
        static T OnDisk<T>(string _Dir, Guid _Id, Func<ClipLocal, T> _Read)
        {
            ClipLocal clip = new ClipLocal();
            Assert.Equal(enumRetCodes.Success, clip.Open(new CLIP_Open(_Id.ToString(), _Dir, enumClipFlags.None)));
            T value = _Read(clip);
            clip.Close();
            return value;
        }

        /// <summary>
        /// Gives the pixel data of every image, in order, so that two clips compare as sequences of
        /// byte arrays.
        /// </summary>
        static byte[][] ImagesOnDisk(string _Dir, Guid _Id)
        {
            return OnDisk(_Dir, _Id, clip =>
            {
                int rc = -1;
                // Reads from offset 0 for MaxImageIndex + 1 images; a 5-image seed has
                // MaxImageIndex 4, so all 5 images are read.
                byte[] reply = clip.ReadImageByOffset(0, (int)clip.MaxImageIndex + 1, 0, ref rc);
                Assert.Equal(0, rc);
                return new MultiBufferImage2020(reply).BufferImage2020s.Select(b => b.Image.Data).ToArray();
            });
        }

        [Fact]
        public void ClipsAreListedPageByPageWithTheirStoredProperties()
        {
            List<ClipInfo> clips = Clips();
            // No clip id appears twice across the pages.
            Assert.Equal(clips.Count, clips.Select(c => c.Id).Distinct().Count());
            for (int i = 0; i < m_Hosts.Seeds.Length; i++)
            {
                ClipInfo seed = clips.Single(c => c.Id == m_Hosts.Seeds[i]);
                // Seed 7's comment is changed by another test, so only its other properties are
                // checked.
                if (i != 7) Assert.Equal("seed " + i, seed.Comment); // seed 7's comment is changed by another test
                Assert.Equal(3000L, seed.MarkerTime);
                Assert.Equal(enumClipStatus.Complete, seed.Status);
                // Each clip is one file named by its id in ClipDir.
                Assert.Equal(Path.Combine(m_Hosts.ClipDir, seed.Id.ToString()), seed.FullFileName);
            }
            // past the last clip
            int rc;
            // A request at the count just gathered lies past the last clip.
            Assert.Null(Command(enumClipArchiveCommands.ClipsGet, new CMND_CLIP_ARCHIVE_REQ_ClipsGet(clips.Count, 2), out rc));
            Assert.Equal((int)enumRetCodes.Failure, rc);
        }

        [Fact]
        public void DiskSpaceIsTheLimitAndTheMegabytesTheClipsTake()
        {
            int rc;
            CMND_CLIP_ARCHIVE_REPLY_DiskSpaceClipsGet space = new CMND_CLIP_ARCHIVE_REPLY_DiskSpaceClipsGet(
                Command(enumClipArchiveCommands.DiskSpaceClipsGet, null, out rc));
            Assert.Equal(0, rc);
            // The limit comes from the shipped settings and is returned as it is.
            Assert.Equal(40000UL, space.DiskSpaceLimit);
            // The expected figure is built from the listed sizes, which include any clips added by
            // earlier tests.
            ulong bytes = (ulong)Clips().Sum(c => c.Size);
            Assert.True(bytes > 1024 * 1024);
            // The used space is in whole megabytes, truncated. For example, about 1.2 MB of clips
            // gives 1,200,000 / 1,048,576 = 1.
            Assert.Equal(bytes / (1024 * 1024), space.DiskSpaceUsed);
        }

        [Fact]
        public void ImagesAreReadFromAClipThroughServiceClip()
        {
            using (ConnectServiceClip clip = OpenClip(m_Hosts.Seeds[0]))
            {
                // wrapped starts as true and the bounds start at 0, so the assert below proves the
                // call wrote every value.
                long upper = 0, lower = 0;
                bool wrapped = true;
                int rc = -1;
                clip.BoundariesRequest(ref upper, ref lower, ref wrapped, ref rc);
                // Seed 0's 5 images have timestamps 1000 to 5000, so lower is 1000 and upper is
                // 5000.
                Assert.Equal((0, 1000L, 5000L, false), (rc, lower, upper, wrapped));

                // Image id 2 is the third image: byte 3, taken at 3000.
                BufferImage2020 byId = new MultiBufferImage2020(clip.ImageById(2, ref rc)).BufferImage2020s.Single();
                Assert.Equal((0, 2L, 3000UL), (rc, byId.ImageId, byId.Image.Timestamp));
                Assert.Equal(Enumerable.Repeat((byte)3, 100), byId.Image.Data);
                Assert.Equal(new[] { 3L, 4L }, new MultiBufferImage2020(clip.ImageByOffset(1, 2, 2, ref rc)).BufferImage2020s.Select(b => b.ImageId));
                // 2500 lies between the images at 2000 and 3000, and the image at 2000 (id 1) is
                // the one returned.
                Assert.Equal(1L, new MultiBufferImage2020(clip.ImageByTime(2500, 0, ref rc)).BufferImage2020s.Single().ImageId);
                // The upper image is the last of the five, id 4.
                Assert.Equal(4L, new MultiBufferImage2020(clip.ImageUpper(ref rc)).BufferImage2020s.Single().ImageId);
                // Id 9 lies past the 5 images: the reply is null and the code is
                // DoesNotExistInBuffer.
                Assert.Null(clip.ImageById(9, ref rc));
                Assert.Equal((int)enumRetCodes.DoesNotExistInBuffer, rc);
            }
        }

        [Fact]
        public void CommentAndGroupCommentChangedThroughTheClipReachItsFileTheArchiveAndSubscribers()
        {
            // Seed 7 is changed only here; the listing test skips its comment for that reason.
            Guid id = m_Hosts.Seeds[7];
            int mark = Events.Mark;
            using (ConnectServiceClip clip = OpenClip(id))
            {
                Assert.Null(ClipCommand(clip, (int)enumClipCommands.CommentChange, new CMND_CLIP_REQ_CommentChange("gate 3")));
                Assert.Null(ClipCommand(clip, (int)enumClipCommands.GroupCommentChange, new CMND_CLIP_REQ_GroupCommentChange("night shift")));
            }
            // Both waits start from the same mark and match on clip id and text, so the order in
            // which the two events arrive does not matter.
            Events.Wait(mark, enumNotifierEventIDs.ID_ClipCommentChange, b => new NE_ClipCommentChange(b), e => e.ClipId == id && e.Comment == "gate 3");
            Events.Wait(mark, enumNotifierEventIDs.ID_ClipGroupCommentChange, b => new NE_ClipGroupCommentChange(b), e => e.ClipId == id && e.ClipGroupComment == "night shift");

            // The change is checked in three places: the archive listing, a fresh clip connection,
            // and the file on disk.
            ClipInfo listed = Listed(id);
            Assert.Equal(("gate 3", "night shift"), (listed.Comment, listed.GroupComment));
            using (ConnectServiceClip clip = OpenClip(id))
                Assert.Equal("gate 3", new CMND_CLIP_REPLY_CommentGet(ClipCommand(clip, (int)enumClipCommands.CommentGet, null)).Comment);
            Assert.Equal("night shift", OnDisk(m_Hosts.ClipDir, id, c => c.GroupComment));
        }

        [Fact]
        public void ANewClipAcknowledgedThroughTheClipIsNoLongerNew()
        {
            Guid id = m_Hosts.Seeds[1];
            // Seeds are written with New set, so seed 1 starts out new.
            Assert.True(Listed(id).New);
            int mark = Events.Mark;
            using (ConnectServiceClip clip = OpenClip(id))
                ClipCommand(clip, (int)enumClipCommands.NewAcknowledge, null);
            // The event must name exactly this one clip.
            Events.Wait(mark, enumNotifierEventIDs.ID_ClipNewAcknowledge, b => new NE_ClipNewAcknowledge(b), e => e.ClipIDs.SequenceEqual(new[] { id }));
            Assert.False(Listed(id).New);
            Assert.False(OnDisk(m_Hosts.ClipDir, id, c => c.New));
        }

        [Fact]
        public void ClipsMovedToAFolderCarryItInTheirFiles()
        {
            // A folder id that no other test uses, so the event can be matched on the folder
            // alone.
            Guid id = m_Hosts.Seeds[2], folder = Guid.NewGuid();
            int mark = Events.Mark;
            Command(enumClipArchiveCommands.ClipMove, new CMND_CLIP_ARCHIVE_REQ_ClipMove(new[] { id }, folder));
            NE_ClipFolderIdChange moved = Events.Wait(mark, enumNotifierEventIDs.ID_ClipFolderIdChange, b => new NE_ClipFolderIdChange(b), e => e.ClipFolderId == folder);
            // The move names one clip, so the event lists exactly that clip.
            Assert.Equal(new[] { id }, moved.ClipIDs);
            Assert.Equal(folder, Listed(id).FolderId);
            Assert.Equal(folder, OnDisk(m_Hosts.ClipDir, id, c => c.FolderId));
        }

        // A copy of seed 4 into its own folder and group, through the archive; its id is the new clip's.
        Guid CopySeed(Guid _Folder, Guid _Group)
        {
            // The copy source is seed 4's file path in ClipDir; seed 4 is only read, never
            // changed, so copies are alike each time.
            string source = Path.Combine(m_Hosts.ClipDir, m_Hosts.Seeds[4].ToString());
            int mark = Events.Mark;
            Command(enumClipArchiveCommands.ClipCopy, new CMND_CLIP_ARCHIVE_REQ_ClipCopy(source, _Folder, _Group));
            // The new clip is matched by its fresh folder id. Its complete event is then matched
            // by the new clip's id, scanning from the same mark.
            NE_ClipNew added = Events.Wait(mark, enumNotifierEventIDs.ID_ClipNew, b => new NE_ClipNew(b), e => e.ClipFolderId == _Folder);
            NE_ClipComplete done = Events.Wait(mark, enumNotifierEventIDs.ID_ClipComplete, b => new NE_ClipComplete(b), e => e.ClipId == added.ClipId);
            Assert.Equal(enumClipStatus.Complete, done.ClipStatus);
            return added.ClipId;
        }

        [Fact]
        public void ACopiedClipIsANewClipOfItsFolderAndGroup()
        {
            Guid folder = Guid.NewGuid(), group = Guid.NewGuid();
            Guid copy = CopySeed(folder, group);
            ClipInfo listed = Listed(copy);
            // The copy keeps the source comment, takes the requested folder and group, and is
            // marked new.
            Assert.Equal((folder, group, true, "seed 4"), (listed.FolderId, listed.GroupId, listed.New, listed.Comment));
            Assert.Equal(ImagesOnDisk(m_Hosts.ClipDir, m_Hosts.Seeds[4]), ImagesOnDisk(m_Hosts.ClipDir, copy));
            Assert.Equal((folder, group), OnDisk(m_Hosts.ClipDir, copy, c => (c.FolderId, c.GroupId)));
        }

        [Fact]
        public void ADeletedClipLeavesTheArchiveAndTheDisk()
        {
            // The unknown id is sent alongside the copy, and the command must still return 0.
            Guid copy = CopySeed(Guid.NewGuid(), Guid.NewGuid()), unknown = Guid.NewGuid();
            int mark = Events.Mark;
            Command(enumClipArchiveCommands.ClipDelete, new CMND_CLIP_ARCHIVE_REQ_ClipDelete(new[] { copy, unknown }));
            NE_ClipDelete deleted = Events.Wait(mark, enumNotifierEventIDs.ID_ClipDelete, b => new NE_ClipDelete(b), e => e.ClipIDs.Contains(copy));
            // The event lists only the clip that existed; the unknown id is left out.
            Assert.Equal(new[] { copy }, deleted.ClipIDs);
            // A deleted clip's file is gone from ClipDir.
            Assert.False(File.Exists(Path.Combine(m_Hosts.ClipDir, copy.ToString())));
            Assert.DoesNotContain(Clips(), c => c.Id == copy);
        }

        [Fact]
        public void UpdatedFoldersAreGivenBackAndSavedToTheFoldersFile()
        {
            // A fresh folder id each run, so the file content differs from any earlier update.
            string folders = "<Folders><Folder Id=\"" + Guid.NewGuid() + "\" Name=\"Night\" /></Folders>";
            Guid client = Guid.NewGuid();
            int mark = Events.Mark;
            Command(enumClipArchiveCommands.FoldersUpdate, new CMND_CLIP_ARCHIVE_REQ_FoldersUpdate(client, folders));
            // The event is matched on the client id sent with the update, and it carries back the
            // same folders text.
            NE_ClipArchiveFoldersChange changed = Events.Wait(mark, enumNotifierEventIDs.ID_ClipArchiveFoldersChanged, b => new NE_ClipArchiveFoldersChange(b), e => e.ClientId == client);
            Assert.Equal(folders, changed.Folders);
            int rc;
            // The return code of FoldersGet is not checked here; only the folders text is
            // compared.
            Assert.Equal(folders, new CMND_CLIP_ARCHIVE_REPLY_FoldersGet(Command(enumClipArchiveCommands.FoldersGet, null, out rc)).Folders);
            string file = Path.Combine(m_Hosts.Dir, "Folders.xml");
            Stopwatch sw = Stopwatch.StartNew();
            while (File.ReadAllText(file) != folders && sw.ElapsedMilliseconds < 5000) Thread.Sleep(50);
            Assert.Equal(folders, File.ReadAllText(file));
        }

        [Fact]
        public void ASubClipIsMadeFromAClipThroughServiceClip()
        {
            // Seed 6 has images at 1000, 2000, 3000, 4000 and 5000.
            Guid source = m_Hosts.Seeds[6], folder = Guid.NewGuid();
            int mark = Events.Mark;
            using (ConnectServiceClip clip = OpenClip(source))
                ClipCommand(clip, (int)enumClipCommands.MakeClip, new CMND_CLIP_REQ_MakeClip(2000, 4000, 3000, Guid.NewGuid(), folder));
            NE_ClipNew made = Events.Wait(mark, enumNotifierEventIDs.ID_ClipNew, b => new NE_ClipNew(b), e => e.ClipFolderId == folder);
            // The sub-clip is written into the same archive folder, under its own id.
            Assert.Equal(Path.Combine(m_Hosts.ClipDir, made.ClipId.ToString()), made.ClipFullName);
            NE_ClipComplete done = Events.Wait(mark, enumNotifierEventIDs.ID_ClipComplete, b => new NE_ClipComplete(b), e => e.ClipId == made.ClipId);
            Assert.Equal(enumClipStatus.Complete, done.ClipStatus);
            // Skip(1).Take(3) keeps the source images at 2000, 3000 and 4000, which the sub-clip
            // made with the 2000 and 4000 arguments must match.
            Assert.Equal(ImagesOnDisk(m_Hosts.ClipDir, source).Skip(1).Take(3), ImagesOnDisk(m_Hosts.ClipDir, made.ClipId));
            Assert.Equal(enumClipStatus.Complete, Listed(made.ClipId).Status);
        }

        [Fact]
        public void AClipIsMadeFromAnotherByUploadThroughServiceClipCreate()
        {
            // Seed 5 is uploaded back into the archive it came from, under a new clip id.
            Guid source = m_Hosts.Seeds[5], folder = Guid.NewGuid(), group = Guid.NewGuid();
            int mark = Events.Mark;
            // to this archive (empty id: the default) on this computer, by NetTcp
            Command(enumClipArchiveCommands.ClipUpload, new CMND_CLIP_ARCHIVE_REQ_ClipUpload(source, "127.0.0.1", IPAddress.Loopback,
                enumWcfConnectionType.NetTcp, m_Hosts.HttpPort, m_Hosts.NetTcpPort, 5, Guid.Empty, m_Hosts.ClipDir, group, folder));
            // The new clip is found by the fresh folder id, then matched by its own id for
            // completion.
            NE_ClipNew made = Events.Wait(mark, enumNotifierEventIDs.ID_ClipNew, b => new NE_ClipNew(b), e => e.ClipFolderId == folder);
            NE_ClipComplete done = Events.Wait(mark, enumNotifierEventIDs.ID_ClipComplete, b => new NE_ClipComplete(b), e => e.ClipId == made.ClipId);
            Assert.Equal(enumClipStatus.Complete, done.ClipStatus);
            Assert.Equal(ImagesOnDisk(m_Hosts.ClipDir, source), ImagesOnDisk(m_Hosts.ClipDir, made.ClipId));
            // The uploaded clip keeps the source comment and takes the requested group and folder.
            Assert.Equal(("seed 5", group, folder), OnDisk(m_Hosts.ClipDir, made.ClipId, c => (c.Comment, c.GroupId, c.FolderId)));
            ClipInfo listed = Listed(made.ClipId);
            Assert.Equal((enumClipStatus.Complete, "seed 5"), (listed.Status, listed.Comment));
            // The settings allow named pipes too: ServiceClipCreate listens on them (a loopback port stands for the pipe here).
            using (System.Net.Sockets.TcpClient pipe = new System.Net.Sockets.TcpClient())
                pipe.Connect(IPAddress.Loopback, MicrosoftWorkAround.MonoWcfWorkaround.NamedPipesPortBase + MicrosoftWorkAround.MonoWcfWorkaround.PortOffset("ServiceClipCreate"));
        }

        // A 1 x 1 icon, as the self-extractor's builder needs one.
        static byte[] Icon()
        {
            // Builds a minimal icon in memory for the export's working folder.
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write((ushort)0); w.Write((ushort)1); w.Write((ushort)1);
                w.Write((byte)1); w.Write((byte)1); w.Write((byte)0); w.Write((byte)0); w.Write((ushort)1); w.Write((ushort)32); w.Write(48); w.Write(22);
                w.Write(40); w.Write(1); w.Write(2); w.Write((ushort)1); w.Write((ushort)32); w.Write(new byte[24]);
                w.Write(new byte[8]);
                return ms.ToArray();
            }
        }

        // Exports two seeds to _Name in a new folder, run from _WorkDir; gives the final zip status event and the export path.
        string Export(string _WorkDir, string _Name, Guid[] _Clips, out NE_ExportClipsZipFileStatus _Status)
        {
            // Each export gets its own folder, so the package never already exists, except when a
            // test reuses the path on purpose.
            string exportDir = Path.Combine(m_Hosts.Dir, "export-" + Guid.NewGuid());
            Directory.CreateDirectory(exportDir);
            string cwd = Environment.CurrentDirectory;
            // The working directory belongs to the whole process; it is set to _WorkDir for the
            // command and restored in finally, even when an assert fails.
            Environment.CurrentDirectory = _WorkDir;
            try
            {
                // A fresh key ties the status events to this export alone.
                Guid key = Guid.NewGuid();
                int mark = Events.Mark;
                Command(enumClipArchiveCommands.ExportClips, new CMND_CLIP_ARCHIVE_REQ_ExportClips(exportDir, _Name, _Clips, key));
                // The Started status is skipped, so _Status is the final Complete or Failed
                // status.
                _Status = Events.Wait(mark, enumNotifierEventIDs.ID_ExportClipsZipFileStatus, b => new NE_ExportClipsZipFileStatus(b),
                    e => e.Key == key && e.Status != enumExportClipStatus.Started);
                // Only a completed zip goes on to the copy step, so the copy status is waited for
                // only then.
                if (_Status.Status == enumExportClipStatus.Complete)
                    Events.Wait(mark, enumNotifierEventIDs.ID_ExportClipsZipFileCopyStatus, b => new NE_ExportClipsZipFileCopyStatus(b),
                        e => e.Key == key && e.Status == enumExportClipStatus.Complete);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                // left in the temporary folder: the builder's source by DotNetZip, the clip list by a failed export
                foreach (string left in Directory.GetFiles(Path.GetTempPath(), "DotNetZip-*.cs")) File.Delete(left);
                File.Delete(Path.Combine(Path.GetTempPath(), "ClipList.txt"));
            }
            // The package path is returned whether or not the file exists; a failed export is
            // checked against it.
            return Path.Combine(exportDir, _Name);
        }

        [Fact]
        public void ExportedClipsAreTheEntriesOfTheSelfExtractingZip()
        {
            // The working folder holds the icon and the importer file that the export looks for
            // beside the program.
            string work = Path.Combine(m_Hosts.Dir, "installed");
            Directory.CreateDirectory(work);
            File.WriteAllBytes(Path.Combine(work, "2020Icon.ico"), Icon());
            File.WriteAllText(Path.Combine(work, "ClipImporter.exe"), "importer");
            Guid[] clips = { m_Hosts.Seeds[0], m_Hosts.Seeds[3] };
            NE_ExportClipsZipFileStatus status;
            string package = Export(work, "pack.exe", clips, out status);
            Assert.Equal(enumExportClipStatus.Complete, status.Status);

            using (ZipFile zip = ZipFile.Read(package))
            {
                // Compared in sorted order: one entry per clip id, plus ClipList.txt and
                // ClipImporter.exe.
                Assert.Equal(clips.Select(c => c.ToString()).Concat(new[] { "ClipList.txt", "ClipImporter.exe" }).OrderBy(n => n),
                    zip.Entries.Select(e => e.FileName).OrderBy(n => n));
                MemoryStream clip = new MemoryStream();
                // The entry for seed 3, the large clip, must be byte for byte the clip file in
                // ClipDir.
                zip[clips[1].ToString()].Extract(clip);
                Assert.Equal(File.ReadAllBytes(Path.Combine(m_Hosts.ClipDir, clips[1].ToString())), clip.ToArray());
            }
            int rc;
            // the package is never overwritten
            Command(enumClipArchiveCommands.ExportClips, new CMND_CLIP_ARCHIVE_REQ_ExportClips(Path.GetDirectoryName(package), "pack.exe", clips, Guid.NewGuid()), out rc);
            Assert.Equal((int)enumRetCodes.Failure, rc);
        }

        [Fact]
        public void AnExportWithoutTheImporterAndIconBesideTheProgramFails()
        {
            // An empty working folder: neither the importer nor the icon is present.
            string work = Path.Combine(m_Hosts.Dir, "bare");
            Directory.CreateDirectory(work);
            NE_ExportClipsZipFileStatus status;
            string package = Export(work, "pack.exe", new[] { m_Hosts.Seeds[0] }, out status);
            // The export reports Failed and leaves no package behind.
            Assert.Equal(enumExportClipStatus.Failed, status.Status);
            Assert.False(File.Exists(package));
        }

        [Fact]
        public void AnUnknownClipIdGivesFailure()
        {
            // A clip id the archive does not hold gets no clip connection.
            using (ConnectServiceClip clip = new ConnectServiceClip(Guid.NewGuid()))
                Assert.NotEqual(enumWcfConnectionStatus.Connected, clip.Connect());
            int rc;
            Command(enumClipArchiveCommands.ClipCommentChange, new CMND_CLIP_ARCHIVE_REQ_ClipCommentChange(Guid.NewGuid(), "x"), out rc);
            Assert.Equal((int)enumRetCodes.Failure, rc);
            // An id 100 past ClipMove is not a known command.
            Command(enumClipArchiveCommands.ClipMove + 100, null, out rc);
            Assert.Equal((int)enumRetCodes.InvalidCommandId, rc);
        }

        [Fact]
        public void AClipIsFoundInItsArchiveWhileAnotherIsNotYetScanned()
        {
            // The test works on the singleton that the hosts use, so the default archive is saved
            // here and always put back in finally.
            ClipArchiveManager manager = ClipArchiveManager.Instance;
            ClipArchive defaultArchive = manager.ClipArchiveDefault;
            string dir = Path.Combine(m_Hosts.Dir, "second-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            Guid clip = Guid.NewGuid();
            ClipArchiveHosts.WriteClip(dir, clip, "second", 3, 100);
            ClipArchive unscanned = new ClipArchive(), scanned = new ClipArchive();
            try
            {
                // registered, as archives are, through the default, which is then given back
                Assert.Equal(0, unscanned.g_Initialize(Guid.NewGuid(), dir, 1UL << 30, 40000, enumSrcClipType.CloudView, false));
                manager.ClipArchiveDefault = unscanned;
                Assert.Equal(0, scanned.g_Initialize(Guid.NewGuid(), dir, 1UL << 30, 40000, enumSrcClipType.Local, true));
                manager.ClipArchiveDefault = scanned;
                // The hosts' own default is restored before the clip is asked for, so the clip
                // must be found through a registered archive rather than the default.
                manager.ClipArchiveDefault = defaultArchive;

                // Connecting by id alone reaches the clip written in the second folder, and its
                // comment matches what WriteClip stored.
                using (ConnectServiceClip served = OpenClip(clip))
                    Assert.Equal("second", new CMND_CLIP_REPLY_CommentGet(ClipCommand(served, (int)enumClipCommands.CommentGet, null)).Comment);
            }
            finally
            {
                // Restores the default a second time, for the case where an assert failed before
                // the earlier restore.
                manager.ClipArchiveDefault = defaultArchive;
                unscanned.Dispose();
                scanned.Dispose();
            }
        }

        [Fact]
        public void AnArchiveWhoseNotifierAppearsLaterStillPostsToIt()
        {
            // A notifier id that exists nowhere yet, and a fresh id for the archive.
            Guid notifier = Guid.NewGuid(), id = Guid.NewGuid();
            string dir = Path.Combine(m_Hosts.Dir, "late-" + id);
            Directory.CreateDirectory(dir);
            ClipArchive archive = new ClipArchive();
            try
            {
                // no notifier of that id yet: the first connection fails
                archive.g_NotifierAdd(notifier);
                using (ConnectServiceNotifierDynamic owner = new ConnectServiceNotifierDynamic())
                {
                    Assert.Equal(enumWcfConnectionStatus.Connected, owner.Connect());
                    // The dynamic notifier is created under that id only after the archive has
                    // been told about it.
                    Assert.Equal(0, owner.Create(notifier, false, 0));
                    // Subscribes to that notifier through the clip archive host's ports, for the
                    // init-complete event only.
                    using (ArchiveEvents events = new ArchiveEvents(notifier, m_Hosts.NetTcpPort, m_Hosts.HttpPort, enumNotifierEventIDs.ID_ClipArchiveClipsInitComplete))
                    {
                        Assert.Equal(0, archive.g_Initialize(id, dir, 1UL << 30, 40000, enumSrcClipType.Local, true));
                        // The listener is fresh, so the search starts at 0; the event must carry
                        // this archive's id.
                        events.Wait(0, enumNotifierEventIDs.ID_ClipArchiveClipsInitComplete, b => new NE_ClipArchiveClipsInitComplete(b), e => e.ClipArchiveId == id);
                    }
                    // The dynamic notifier is released before its owner connection closes.
                    owner.Release();
                }
            }
            finally
            {
                // The archive is disposed even when a wait or assert fails.
                archive.Dispose();
            }
        }
    }
}
