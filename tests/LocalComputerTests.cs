/*
 * Tests a LocalComputer that self-hosts the local services, all against one shared
 * LocalComputerHost built once per test class. The host copies the shipped settings into a fresh
 * temporary folder with the clip archive path pointed at its own clip folder. It then waits for
 * clip initialisation, writes and imports five seed clips, and waits until they are listed. The
 * tests use the seeds, the archive's events and the network adapter listing. WaitFor and Raised
 * turn the asynchronous results into timed-out polls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using _calnoTo.ClipArchive;
using _calnoTo.ReturnCodes;
using _calnoTo.WcfConnection;
using _torleLin;
using NetworkAdapterApi;
using Xunit;

namespace Tests
{
    // A client program's local side: LocalComputer self-hosting the local services from a copy of the shipped
    // settings whose clip archive folder holds a few seeded clips.
    public sealed class LocalComputerHost : IDisposable
    {
        /// <summary>
        /// A new Guid in the folder name keeps parallel or leftover runs from sharing files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "localcomputer-" + Guid.NewGuid());
        public string ClipDir { get { return Path.Combine(Dir, "clips"); } }
        // 0 listed and handed out, 1 acknowledged, 2 deleted, 3 and 4 exported
        public readonly Guid[] Seeds = Enumerable.Range(0, 5).Select(i => Guid.NewGuid()).ToArray();
        /// <summary>
        /// Set once in the constructor and shared, through the class fixture, by every test in
        /// LocalComputerTests.
        /// </summary>
        public LocalComputer Computer;

        /// <summary>
        /// The order matters: settings files first, then LocalComputer, then the wait for
        /// initialisation, then seeding.
        /// </summary>
        public LocalComputerHost()
        {
            Directory.CreateDirectory(Dir);
            // Only the archive path is replaced, so the archive folder becomes ClipDir;
            // SelfHostsTheLocalServices checks this through Computer.Path.
            File.WriteAllText(Path.Combine(Dir, "MTCConfig.xml"),
                File.ReadAllText(ConfigFileServiceTests.ShippedSettings("MTCConfig.xml")).Replace("/tmp/CameraSystem/ClipArchive", ClipDir));
            File.Copy(ConfigFileServiceTests.ShippedSettings("Folders.xml"), Path.Combine(Dir, "Folders.xml"));
            // Mono's WCF listeners of the five self-hosted services need more pool threads than the hosts ask for.
            ThreadPool.SetMinThreads(64, 64);
            Computer = new LocalComputer(Dir, "MTCConfig.xml", false);
            // Polls for up to 20 s until the clip archive reports its initialisation complete.
            LocalComputerTests.WaitFor(() => Computer.ClipsInitComplete);
            // the archive has made its folder; the seeds are imported into it
            for (int i = 0; i < Seeds.Length; i++)
            {
                // Each seed's comment is "seed " plus its index, for example "seed 0", which
                // ListsTheLocalClips reads back.
                ClipArchiveHosts.WriteClip(ClipDir, Seeds[i], "seed " + i, 5, 100);
                // ClipImport is given the clip's Guid as a string and returns 0 on success.
                Assert.Equal(0, Computer.ClipImport(Seeds[i].ToString(), _calnoTo.Clip.enumClipType.User, 0, "seed " + i, Guid.Empty, "", Guid.Empty));
            }
            // The listing may lag the imports, so this polls until every seed id appears in
            // GetClipIds.
            LocalComputerTests.WaitFor(() => Seeds.All(Computer.GetClipIds().Contains));
        }

        public void Dispose()
        {
            // The computer is disposed before its folder is deleted, since it works from files in
            // that folder.
            Computer.Dispose();
            Directory.Delete(Dir, true);
            // left in the temporary folder by the exports: the self-extractor's source and the clip list
            foreach (string left in Directory.GetFiles(Path.GetTempPath(), "DotNetZip-*.cs")) File.Delete(left);
            // ClipList.txt is removed separately because it lies directly in the temporary folder,
            // not under Dir.
            File.Delete(Path.Combine(Path.GetTempPath(), "ClipList.txt"));
        }
    }

    /// <summary>
    /// The fixture is shared, so tests run against one archive; each seed has one role, and counts
    /// are read relative to the current state.
    /// </summary>
    public class LocalComputerTests : IClassFixture<LocalComputerHost>
    {
        readonly LocalComputerHost m_Host;
        LocalComputer Computer { get { return m_Host.Computer; } }

        public LocalComputerTests(LocalComputerHost _Host) { m_Host = _Host; }

        /// <summary>
        /// Polls the condition every 50 ms and throws an xUnit failure once more than 20 000 ms
        /// have passed; the host constructor and NetworkAdapterTests use it too.
        /// </summary>
        public static void WaitFor(Func<bool> _Condition)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!_Condition())
            {
                if (sw.ElapsedMilliseconds > 20000) throw new Xunit.Sdk.XunitException("timed out");
                Thread.Sleep(50);
            }
        }

        // The first event args of _Subscribe's kind that _Match accepts, raised while _Act runs or after it.
        internal static T Raised<T>(Action<Action<T>> _Subscribe, Func<T, bool> _Match, Action _Act)
        {
            List<T> raised = new List<T>();
            // The handler is attached before _Act runs so events raised during the call are kept.
            // The list is locked because handlers add to it while WaitFor reads it.
            _Subscribe(e => { lock (raised) raised.Add(e); });
            _Act();
            T found = default(T);
            // A match counts only when non-null, so this suits reference-type event args. The
            // first matching event in arrival order is returned.
            WaitFor(() => { lock (raised) { found = raised.FirstOrDefault(_Match); return found != null; } });
            return found;
        }

        [Fact]
        public void SelfHostsTheLocalServicesAndBecomesAccessible()
        {
            Assert.Equal(enumWcfAccessStatus.Accessible, Computer.AccessStatus);
            Assert.Equal(enumWcfConnectionStatus.Connected, Computer.ConnectionStatus);
            Assert.True(Computer.IsLocalComputer);
            Assert.NotEqual(Guid.Empty, Computer.ClipArchiveId);
            // The archive path equals ClipDir because the host rewrote it in the copied settings.
            Assert.Equal(m_Host.ClipDir, Computer.Path);
        }

        [Fact]
        public void ListsTheLocalClipsAndHandsThemOutByKey()
        {
            // Assert.Subset takes the superset first: seeds 3 and 4 must be among the listed ids,
            // whatever else other tests have added.
            Assert.Subset(new HashSet<Guid>(Computer.GetClipIds()), new HashSet<Guid>(m_Host.Seeds.Skip(3)));
            Guid key;
            // GetClip hands out the clip together with a key. The finally block releases it with
            // that key even when an assertion fails.
            Clip clip = Computer.GetClip(m_Host.Seeds[0], out key);
            try
            {
                Assert.NotEqual(Guid.Empty, key);
                Assert.Equal("seed 0", clip.Comment);
                Assert.Equal(Computer.ClipArchiveId, clip.SrcClipId);
                enumRetCodes rc = enumRetCodes.Failure;
                Assert.True(clip.Connect(ref rc));
                int imageRc = -1;
                // Expects the first byte of the upper image to be 5, the same value passed to
                // WriteClip for every seed.
                Assert.Equal(5, clip.ImageUpper(ref imageRc).Image.Data[0]);
                Assert.Equal(0, imageRc);
                clip.Disconnect();
            }
            finally
            {
                Computer.ReleaseClip(m_Host.Seeds[0], key);
            }

            Guid noKey;
            // An unknown id gives no clip, and the key is set to Guid.Empty.
            Assert.Null(Computer.GetClip(Guid.NewGuid(), out noKey));
            Assert.Equal(Guid.Empty, noKey);
        }

        [Fact]
        public void ImportsAClipFileFromTheArchiveFolder()
        {
            Guid id = Guid.NewGuid();
            ClipArchiveHosts.WriteClip(m_Host.ClipDir, id, "imported", 3, 100);
            // The lambda adapts the (sender, args) event to Raised's single-argument handler. The
            // match on ClipId ignores events for other clips.
            EventArgsClipNew added = Raised<EventArgsClipNew>(h => Computer.OnClipNewHandler += (s, e) => h(e), e => e.ClipId == id,
                () => Assert.Equal(0, Computer.ClipImport(id.ToString(), _calnoTo.Clip.enumClipType.User, 0, "", Guid.Empty, "", Guid.Empty)));
            Assert.Equal(Computer.ClipArchiveId, added.ClipArchiveId);
            Assert.Contains(id, Computer.GetClipIds());

            // A name with no clip file behind it makes ClipImport return non-zero.
            Assert.NotEqual(0, Computer.ClipImport("no-such-clip", _calnoTo.Clip.enumClipType.User, 0, "", Guid.Empty, "", Guid.Empty));
        }

        [Fact]
        public void ExportsClipsUnderAFreshKeyAndRelaysTheirProgress()
        {
            string zipDir = Path.Combine(m_Host.Dir, "export");
            Directory.CreateDirectory(zipDir);
            Guid key = Guid.Empty;
            // the archive's final status of this export and of its copy to the export path: the self-extracting
            // package holds the clips, their list and the importer
            List<EventArgsExportClipsZipFileStatus> zipped = new List<EventArgsExportClipsZipFileStatus>();
            // Attached before the export so the archive's own status events for this key are
            // collected alongside the copy events.
            Computer.OnExportClipsZipFileStatusHandler += (s, e) => { lock (zipped) zipped.Add(e); };
            // The match closure reads key each time it runs, so it sees the value ClipsExport
            // assigned through ref. Skipping Started waits for the final copy status.
            Assert.Equal(enumExportClipStatus.Complete, Raised<EventArgsExportClipsZipFileCopyStatus>(h => Computer.OnExportClipsZipFileCopyStatusHandler += (s, e) => h(e),
                e => e.Key == key && e.Status != enumExportClipStatus.Started,
                () => Assert.Equal(0, Computer.ClipsExport(zipDir, "first.exe", m_Host.Seeds.Skip(3).ToArray(), ref key))).Status);
            // The last zip status for this key must also be Complete.
            lock (zipped) Assert.Equal(enumExportClipStatus.Complete, zipped.Last(e => e.Key == key).Status);
            Assert.NotEqual(Guid.Empty, key);
            // The self-extracting .exe is read as a zip. Its entries, sorted, must be the two clip
            // ids plus ClipImporter.exe and ClipList.txt.
            using (Ionic.Zip.ZipFile package = Ionic.Zip.ZipFile.Read(Path.Combine(zipDir, "first.exe")))
                Assert.Equal(m_Host.Seeds.Skip(3).Select(id => id.ToString()).Concat(new[] { "ClipImporter.exe", "ClipList.txt" }).OrderBy(n => n),
                    package.EntryFileNames.OrderBy(n => n));

            Guid second = Guid.Empty;
            Raised<EventArgsExportClipsZipFileStatus>(h => Computer.OnExportClipsZipFileStatusHandler += (s, e) => h(e),
                e => e.Key == second && e.Status != enumExportClipStatus.Started,
                () => Assert.Equal(0, Computer.ClipsExport(zipDir, "second.exe", m_Host.Seeds.Skip(3).ToArray(), ref second)));
            // Each export gets its own key, so a second export of the same clips does not reuse
            // the first one's key.
            Assert.NotEqual(key, second);
            Guid third = Guid.Empty;
            // Exporting into a folder that was never created returns non-zero.
            Assert.NotEqual(0, Computer.ClipsExport(Path.Combine(zipDir, "missing"), "third.exe", m_Host.Seeds.Skip(3).ToArray(), ref third));
        }

        [Fact]
        public void ArchiveEventsKeepTheClipListAndNewCount()
        {
            // The count is read first because it depends on what other tests sharing the fixture
            // have already done.
            ulong before = Computer.NewClipCount;
            Assert.True(before >= 2);
            // Acknowledging one clip must raise a count change to exactly one less than before.
            EventArgsClipNewCountChange count = Raised<EventArgsClipNewCountChange>(h => Computer.OnClipNewCountChangeHandler += (s, e) => h(e),
                e => e.NewClipCnt == before - 1,
                () => Assert.Equal(0, Computer.ClipNewAcknowledge(new[] { m_Host.Seeds[1] })));
            Assert.Equal(before - 1, Computer.NewClipCount);
            Guid key;
            Clip acknowledged = Computer.GetClip(m_Host.Seeds[1], out key);
            Assert.False(acknowledged.New);
            Computer.ReleaseClip(m_Host.Seeds[1], key);

            // Deleting seed 2 must raise a delete event whose id list includes it, after which it
            // is no longer listed.
            Raised<EventArgsClipDelete>(h => Computer.OnClipDeleteHandler += (s, e) => h(e), e => e.ClipIDs.Contains(m_Host.Seeds[2]),
                () => Assert.Equal(0, Computer.ClipDelete(new[] { m_Host.Seeds[2] })));
            Assert.DoesNotContain(m_Host.Seeds[2], Computer.GetClipIds());
        }

        [Fact]
        public void ListsTheLocalNetworkAdapters()
        {
            // Before networking is enabled, no adapter array is returned at all.
            Assert.Null(Computer.GetNetworkAdapters());
            // The first NetworkingEnable returns true; the adapters appear asynchronously
            // afterwards, hence the wait.
            Assert.True(Computer.NetworkingEnable());
            WaitFor(() => Computer.GetNetworkAdapters().Length > 0);
            NetworkAdapter[] adapters = Computer.GetNetworkAdapters();
            Assert.All(adapters, a => Assert.NotEqual(Guid.Empty, a.Id));
            Assert.Equal(adapters.Length, adapters.Select(a => a.Id).Distinct().Count());
            // A second NetworkingEnable returns false once networking is already on.
            Assert.False(Computer.NetworkingEnable());
        }
    }
}
