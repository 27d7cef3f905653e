/*
 * Drives the client library over NetTcp against a live engine, with one shared host for the whole
 * class and a fixed test order. EngineEndToEndHost builds a LocalComputer from a copy of the
 * shipped settings, waits for its clips to load and turns on discovery; its Engine property blocks
 * until discovery has reported an engine. The tests reuse one engine session through Connected,
 * borrow cameras through WithCamera, and wait for asynchronous results with WaitFor and Raised.
 * ByNameOrderer runs the tests by method name, so the letter prefixes set the order and the tests
 * that make the engine go away come last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using _calnoTo.Camera;
using _calnoTo.DiscoveryMessages;
using _calnoTo.Images;
using _calnoTo.License;
using _calnoTo.NetworkAdapters;
using _calnoTo.ReturnCodes;
using _calnoTo.WcfConnection;
using _torleLin;
using NetworkAdapterApi;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// Every client job end to end against the engine stand-in (stubs/EngineStandIn). These tests run only
// inside the "client" network namespace of .ci/engine-netns, with the stand-in at 10.99.0.1; the
// normal test run leaves this class out (-noclass Tests.EngineEndToEndTests).
using static Tests.LocalComputerTests;

namespace Tests
{
    // The client program as Start joins it: LocalComputer with a copy of the shipped settings (its clip
    // archive in a temporary folder), networking and engine discovery enabled.
    public sealed class EngineEndToEndHost : IDisposable
    {
        /// <summary>
        /// These ids must match what the engine reports: A1 checks the engine id and C1 the two
        /// camera ids.
        /// </summary>
        public static readonly Guid EngineId = new Guid("5e2a7c10-0b1d-4c3e-9f00-000000000001");
        public static readonly Guid Camera1 = new Guid("5e2a7c10-0b1d-4c3e-9f00-0000000000c1");
        public static readonly Guid Camera2 = new Guid("5e2a7c10-0b1d-4c3e-9f00-0000000000c2");
        public const string EngineAddress = "10.99.0.1";

        /// <summary>
        /// Each host gets a fresh folder for its settings and clip archive, and Dispose deletes it.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "engine-e2e-" + Guid.NewGuid());
        public string ClipDir { get { return Path.Combine(Dir, "clips"); } }
        public readonly LocalComputer Computer;
        public readonly List<Engine> Discovered = new List<Engine>();

        public EngineEndToEndHost()
        {
            Directory.CreateDirectory(Dir);
            // The settings copy replaces the shipped archive path with ClipDir, so clips
            // downloaded in E1 land in the temporary folder.
            File.WriteAllText(Path.Combine(Dir, "MTCConfig.xml"),
                File.ReadAllText(ConfigFileServiceTests.ShippedSettings("MTCConfig.xml")).Replace("/tmp/CameraSystem/ClipArchive", ClipDir));
            File.Copy(ConfigFileServiceTests.ShippedSettings("Folders.xml"), Path.Combine(Dir, "Folders.xml"));
            // Raises the pool's minimum worker and I/O threads to 64, so many callbacks and
            // blocking waits can run at once without waiting for the pool to add threads.
            ThreadPool.SetMinThreads(64, 64);
            Computer = new LocalComputer(Dir, "MTCConfig.xml", false);
            // The local clip archive must finish loading before use, because E1 counts its clips.
            WaitFor(() => Computer.ClipsInitComplete);
            // The handler is attached before discovery is enabled, so an engine found at once is
            // still recorded. The lock guards the list against the thread that raises the event.
            Computer.OnEngineNewHandler += (s, e) => { lock (Discovered) Discovered.Add(e.NewEngine); };
            Computer.NetworkingEnable();
            Computer.EngineDiscoverEnable(enumWcfConnectionType.NetTcp, enumDiscoverBroadcast.Enable);
        }

        /// <summary>The engine discovery found (waits for it).</summary>
        public Engine Engine
        {
            get
            {
                Engine found = null;
                // Polls under the same lock the handler takes and returns the first engine found;
                // A1 checks that it is the only one.
                WaitFor(() => { lock (Discovered) found = Discovered.FirstOrDefault(); return found != null; });
                return found;
            }
        }

        public void Dispose()
        {
            // The LocalComputer is disposed before its folder with the settings and clips is
            // deleted.
            Computer.Dispose();
            Directory.Delete(Dir, true);
        }
    }

    // The jobs run in the order of their names: the last ones (time change, reboot) make the engine go away.
    public class ByNameOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            // Ordinal comparison orders the names by character code, the same on every culture.
            return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// xUnit finds the orderer by its type name and assembly name.
    /// </summary>
    [TestCaseOrderer("Tests.ByNameOrderer", "Tests")]
    public class EngineEndToEndTests : IClassFixture<EngineEndToEndHost>
    {
        readonly EngineEndToEndHost m_Host;
        LocalComputer Computer { get { return m_Host.Computer; } }
        Engine Engine { get { return m_Host.Engine; } }

        public EngineEndToEndTests(EngineEndToEndHost _Host) { m_Host = _Host; }

        /// <summary>
        /// Reuses a session an earlier test left open. It waits until the engine is accessible,
        /// connects only when not yet connected, and puts the return code in the failure message.
        /// </summary>
        Engine Connected()
        {
            Engine engine = Engine;
            WaitFor(() => engine.AccessStatus == enumWcfAccessStatus.Accessible);
            if (engine.ConnectionStatus != enumWcfConnectionStatus.Connected)
            {
                enumRetCodes rc = enumRetCodes.Failure;
                Assert.True(engine.Connect(ref rc), "engine connect: " + rc);
            }
            return engine;
        }

        // A connected camera of the connected engine, released after _Use.
        void WithCamera(Guid _CameraId, Action<Camera> _Use)
        {
            // GetCamera hands out the camera together with a key that ReleaseCamera needs. The
            // release runs in finally, so the camera is given back even when _Use fails.
            Engine engine = Connected();
            Guid key;
            Camera camera = engine.GetCamera(_CameraId, out key);
            Assert.NotNull(camera);
            try
            {
                enumRetCodes rc = enumRetCodes.Failure;
                Assert.True(camera.Connect(ref rc), "camera connect: " + rc);
                _Use(camera);
                camera.Disconnect();
            }
            finally
            {
                engine.ReleaseCamera(_CameraId, key);
            }
        }

        [Fact]
        public void A1_DiscoveryFindsTheEngine()
        {
            Engine engine = Engine;
            Assert.Equal(EngineEndToEndHost.EngineId, engine.Id);
            Assert.Equal("Engine Stand-In", engine.DisplayName);
            WaitFor(() => engine.AccessStatus == enumWcfAccessStatus.Accessible);
            Assert.Equal(IPAddress.Parse(EngineEndToEndHost.EngineAddress), engine.IPAddress);
            Assert.Equal(11000, engine.NetTcpPort);
            // Any version from 1.1 on is accepted.
            Assert.True(engine.Version >= new Version(1, 1));
            Assert.Equal(20, engine.MaxConnectionCnt);
            Assert.Single(m_Host.Discovered);
        }

        [Fact]
        public void A2_AnEngineIsFoundByAddress()
        {
            // A second, separate LocalComputer, so this search does not go through the fixture's
            // discovery.
            LocalComputer second = new LocalComputer(false);
            try
            {
                Engine found = new Engine();
                // Searches the engine address over ports 11000 to 11001; the engine that is found
                // is already accessible and lists its cameras.
                Assert.True(second.EngineFindMessage(enumWcfConnectionType.NetTcp, EngineEndToEndHost.EngineAddress, 11000, 11001, ref found));
                Assert.Equal(EngineEndToEndHost.EngineId, found.Id);
                Assert.Equal("Engine Stand-In", found.DisplayName);
                Assert.Equal(enumWcfAccessStatus.Accessible, found.AccessStatus);
                Assert.Contains(EngineEndToEndHost.Camera2, found.GetCameraIds());

                Engine none = new Engine();
                // A port range where the engine does not listen finds nothing and returns false.
                Assert.False(second.EngineFindMessage(enumWcfConnectionType.NetTcp, EngineEndToEndHost.EngineAddress, 12000, 12001, ref none));
            }
            finally
            {
                second.Dispose();
            }
        }

        [Fact]
        public void B1_EngineConnectAndDisconnectCountTheConnection()
        {
            Engine engine = Engine;
            WaitFor(() => engine.AccessStatus == enumWcfAccessStatus.Accessible);
            // Drops any session left by an earlier test and waits until the engine counts no
            // connections, so the counts below start from zero.
            if (engine.ConnectionStatus == enumWcfConnectionStatus.Connected) engine.Disconnect();
            WaitFor(() => engine.CurrentConnectionCnt == 0);

            enumRetCodes rc = enumRetCodes.Failure;
            // Raised gets the handler to attach, the event it waits for (a count of 1) and the
            // connect call to make; the count must also read 1 afterwards.
            Raised<EventArgsEngineConnectionCountChanged>(h => engine.OnConnectionCountChangedHandler += (s, e) => h(e), e => e.ConnectionCount == 1,
                () => Assert.True(engine.Connect(ref rc)));
            Assert.Equal(enumRetCodes.Success, rc);
            Assert.Equal(enumWcfConnectionStatus.Connected, engine.ConnectionStatus);
            Assert.Equal(1, engine.CurrentConnectionCnt);

            Raised<EventArgsEngineConnectionCountChanged>(h => engine.OnConnectionCountChangedHandler += (s, e) => h(e), e => e.ConnectionCount == 0,
                () => engine.Disconnect());
            // Once the count has dropped to 0, the engine is no longer marked Connected.
            Assert.NotEqual(enumWcfConnectionStatus.Connected, engine.ConnectionStatus);
        }

        [Fact]
        public void C1_CamerasAreListedAndHandedOut()
        {
            Engine engine = Connected();
            // The camera list may not be filled right after connecting, so the test waits until
            // both ids are present.
            WaitFor(() => engine.GetCameraIds() != null && engine.GetCameraIds().Count == 2);
            // Ordering by string makes the check independent of list order.
            Assert.Equal(new[] { EngineEndToEndHost.Camera1, EngineEndToEndHost.Camera2 }, engine.GetCameraIds().OrderBy(g => g.ToString()));

            Guid key, other;
            Camera camera = engine.GetCamera(EngineEndToEndHost.Camera2, out key);
            // Asking for the same camera twice gives two different keys, and each must be released
            // with its own key.
            Camera again = engine.GetCamera(EngineEndToEndHost.Camera2, out other);
            try
            {
                Assert.NotEqual(Guid.Empty, key);
                Assert.NotEqual(key, other);
                Assert.Equal("Camera 2", camera.DisplayName);
                Assert.Equal(128, camera.WidthMax);
                Assert.Equal(96, camera.HeightMax);
                Assert.Equal(5, camera.FixedFrameRate);
                Assert.Equal(8.0, camera.GainMax);
                Assert.Equal(50, camera.ImageQuality);
                Assert.Equal(enumRemoteLensEnable.Disabled, camera.RemoteLensEnable);
            }
            finally
            {
                engine.ReleaseCamera(EngineEndToEndHost.Camera2, key);
                engine.ReleaseCamera(EngineEndToEndHost.Camera2, other);
            }

            Guid none;
            // An unknown camera id gives null and an empty key.
            Assert.Null(engine.GetCamera(Guid.NewGuid(), out none));
            Assert.Equal(Guid.Empty, none);
        }

        [Fact]
        public void C2_ACameraConnectsOnlyWithinAnEngineSession()
        {
            Engine engine = Connected();
            Guid key;
            Camera camera = engine.GetCamera(EngineEndToEndHost.Camera1, out key);
            try
            {
                enumRetCodes rc = enumRetCodes.Failure;
                Assert.True(camera.Connect(ref rc));
                Assert.Equal(enumRetCodes.Success, rc);
                Assert.Equal(enumWcfConnectionStatus.Connected, camera.ConnectionStatus);
                Assert.Equal(enumCameraAccessStatus.Accessible, camera.RemoteAccessStatus);
                camera.Disconnect();

                // Ending the engine session marks the camera NotAllowed and makes its connect
                // fail; once the engine reconnects, the camera connects again.
                engine.Disconnect();
                Assert.Equal(enumWcfConnectionStatus.NotAllowed, camera.ConnectionStatus);
                Assert.False(camera.Connect(ref rc));
                Assert.True(engine.Connect(ref rc));
                Assert.True(camera.Connect(ref rc));
                camera.Disconnect();
            }
            finally
            {
                engine.ReleaseCamera(EngineEndToEndHost.Camera1, key);
            }
        }

        [Fact]
        public void C3_LiveImagesArriveAndDiffer()
        {
            WithCamera(EngineEndToEndHost.Camera1, camera =>
            {
                List<Image2020> images = new List<Image2020>();
                // Keeps only Camera1 images and locks the list, because events add to it while the
                // test thread reads it.
                camera.OnLiveImageHandler += (s, e) => { if (e.CameraId == EngineEndToEndHost.Camera1) lock (images) images.Add(e.Image); };
                Assert.Equal(0, camera.LiveImageStart(10));
                WaitFor(() => { lock (images) return images.Count >= 3; });
                Assert.Equal(0, camera.LiveImageStop());
                Image2020[] got;
                lock (images) got = images.ToArray();
                // Every live image holds 160 × 120 = 19200 bytes of pixels.
                Assert.All(got, i => Assert.Equal(160u * 120u, (uint)i.Data.Length));
                // More than one timestamp and different first and last pixels show that new frames
                // arrive, not one frame repeated.
                Assert.True(got.Select(i => i.Timestamp).Distinct().Count() > 1);
                Assert.False(got.First().Data.SequenceEqual(got.Last().Data));

                Image2020 requested = camera.LiveImageRequest();
                Assert.NotNull(requested);
                // An image requested on its own is no older than the last one streamed.
                Assert.True(requested.Timestamp >= got.Last().Timestamp);
            });
        }

        [Fact]
        public void C4_BoundariesMove()
        {
            WithCamera(EngineEndToEndHost.Camera1, camera =>
            {
                List<EventArgsBoundaries> seen = new List<EventArgsBoundaries>();
                camera.OnBoundariesHandler += (s, e) => { lock (seen) seen.Add(e); };
                Assert.Equal(0, camera.BoundariesStart());
                // Waits until at least two different upper boundaries have been reported, so the
                // boundary has moved at least once.
                WaitFor(() => { lock (seen) return seen.Select(b => b.BoundaryUpper).Distinct().Count() >= 2; });
                Assert.Equal(0, camera.BoundariesStop());
                EventArgsBoundaries first, last;
                lock (seen) { first = seen.First(); last = seen.Last(); }
                // The upper boundary grows while the camera records, and lower never passes upper.
                Assert.True(last.BoundaryUpper > first.BoundaryUpper);
                Assert.True(last.BoundaryLower <= last.BoundaryUpper);

                long upper = 0, lower = 0;
                bool wrapped = true;
                // A direct request gives an upper boundary at least as new as the last event, and
                // the buffer is not wrapped.
                Assert.Equal(0, camera.BoundariesRequest(ref upper, ref lower, ref wrapped));
                Assert.True(upper >= last.BoundaryUpper);
                Assert.False(wrapped);
            });
        }

        [Fact]
        public void C5_ImagesAreReadByTimeOffsetUpperLowerAndId()
        {
            WithCamera(EngineEndToEndHost.Camera1, camera =>
            {
                int rc = -1;
                // Waits until the buffer holds at least six ids, from lower to lower + 5, so the
                // reads of lower + 1 to lower + 3 below find their images.
                WaitFor(() => { BufferImage2020 l = camera.ImageLower(0, 1, ref rc); return l != null && camera.ImageUpper(ref rc).ImageId >= l.ImageId + 5; });
                BufferImage2020 upper = camera.ImageUpper(ref rc);
                Assert.Equal(0, rc);
                BufferImage2020 lower = camera.ImageLower(0, 1, ref rc);
                Assert.Equal(0, rc);
                Assert.True(lower.ImageId < upper.ImageId);
                Assert.True(lower.Image.Timestamp < upper.Image.Timestamp);

                // Reading by the upper image's own timestamp returns that same image.
                BufferImage2020 byTime = camera.ImageByTime((long)upper.Image.Timestamp, 0, ref rc);
                Assert.Equal(0, rc);
                Assert.Equal(upper.ImageId, byTime.ImageId);

                // Offset 1 from the lower id with a count of 3 gives the next three ids in order,
                // each with different pixels.
                MultiBufferImage2020 byOffset = camera.ImageByOffset(1, 3, lower.ImageId, ref rc);
                Assert.Equal(0, rc);
                Assert.Equal(new[] { lower.ImageId + 1, lower.ImageId + 2, lower.ImageId + 3 }, byOffset.BufferImage2020s.Select(b => b.ImageId));
                Assert.False(byOffset.BufferImage2020s[0].Image.Data.SequenceEqual(byOffset.BufferImage2020s[1].Image.Data));

                long id;
                // The timestamp of the middle image, lower + 2, maps back to its id.
                Assert.Equal(0, camera.GetImageIdForTime((long)byOffset.BufferImage2020s[1].Image.Timestamp, 0, out id));
                Assert.Equal(lower.ImageId + 2, id);
                ulong size;
                uint count;
                // The id range is inclusive, so lower to lower + 2 is three images of 19200 bytes,
                // 57600 bytes in all.
                Assert.Equal(0, camera.GetDataSizeById(lower.ImageId, lower.ImageId + 2, out size, out count));
                Assert.Equal(3u, count);
                Assert.Equal(3ul * 160 * 120, size);

                // An offset far past the upper image gives null and a non-zero rc.
                Assert.Null(camera.ImageByOffset(1000000, 1, upper.ImageId, ref rc));
                Assert.NotEqual(0, rc);
            });
        }

        [Fact]
        public void D1_CameraSettingsAndLensChange()
        {
            WithCamera(EngineEndToEndHost.Camera1, camera =>
            {
                // Waits for the gain event carrying 4.0, and the property then reads 4.0.
                Raised<EventArgsGainChange>(h => camera.OnGainChangeHandler += (s, e) => h(e), e => e.Gain == 4.0, () => Assert.Equal(0, camera.GainChange(4.0)));
                Assert.Equal(4.0, camera.Gain);
                // A gain above GainMax throws ArgumentOutOfRangeException and leaves the gain
                // unchanged.
                Assert.Throws<ArgumentOutOfRangeException>(() => camera.GainChange(camera.GainMax + 1));
                Assert.Equal(4.0, camera.Gain);

                // For shutter, frame rate and quality any event is accepted; the properties are
                // then polled until they show the new values.
                Raised<EventArgsShutterRateChange>(h => camera.OnShutterRateChangeHandler += (s, e) => h(e), e => true, () => Assert.Equal(0, camera.ShutterRateChange(500)));
                WaitFor(() => camera.ShutterRate == 500);
                Raised<EventArgsFixedFrameRateChange>(h => camera.OnFixedFrameRateChangeHandler += (s, e) => h(e), e => true, () => Assert.Equal(0, camera.FixedFrameRateChange(false, 15)));
                WaitFor(() => camera.FixedFrameRate == 15);
                Raised<EventArgsImageQualityChange>(h => camera.OnImageQualityChangeHandler += (s, e) => h(e), e => true, () => Assert.Equal(0, camera.ImageQualityChange(60)));
                WaitFor(() => camera.ImageQuality == 60);

                Raised<EventArgsRegionOfInterestChange>(h => camera.OnRegionOfInterestChangeHandler += (s, e) => h(e), e => true,
                    () => Assert.Equal(0, camera.RegionOfInterestChange(80, 60, 8, 4)));
                // The region is given as width, height and the two offsets, and all four
                // properties must change.
                WaitFor(() => camera.Width == 80 && camera.Height == 60 && camera.OffsetX == 8 && camera.OffsetY == 4);
                int frameRate;
                // Estimating a 16 by 16 region gives a frame rate above the fixed rate of 15 set
                // just before.
                Assert.Equal(0, camera.RegionOfInterestEstimate(16, 16, 0, 0, out frameRate));
                Assert.True(frameRate > camera.FixedFrameRate);
                int rc = -1;
                // Waits until the newest buffered image has the new width of 80, which shows that
                // recording uses the new region.
                WaitFor(() => { BufferImage2020 u = camera.ImageUpper(ref rc); return u != null && u.Image.Width == 80; });

                int min = 0, max = 0, before = 0, after = 0;
                // Reads the focus motor's range and current position into min, max and before.
                Assert.Equal(0, camera.RemoteLensMotorPosition(enumRemoteLensMotor.Focus, ref min, ref max, ref before));
                // Turning focus clockwise at fast speed raises a position event with a value above
                // the start. A later position read must reach that same value.
                EventArgsRemoteLensMotorPosition moved = Raised<EventArgsRemoteLensMotorPosition>(h => camera.OnRemoteLensMotorPositionHandler += (s, e) => h(e),
                    e => e.Motor == enumRemoteLensMotor.Focus,
                    () => Assert.Equal(0, camera.RemoteLensAdjustment(enumRemoteLensMotor.Focus, enumRemoteLensSpeed.Fast, enumRemoteLensDirection.ClockWise, enumRemoteLensDump.Disabled)));
                Assert.True(moved.MotorCurrent > before);
                WaitFor(() => { camera.RemoteLensMotorPosition(enumRemoteLensMotor.Focus, ref min, ref max, ref after); return after == moved.MotorCurrent; });
            });
        }

        [Fact]
        public void E1_AClipIsMadeListedCommentedDownloadedAndDeleted()
        {
            Engine engine = Connected();
            // The engine's clip list must be loaded before the new clip can be found in it.
            WaitFor(() => engine.ClipsInitComplete);
            Guid clipId = Guid.Empty;
            WithCamera(EngineEndToEndHost.Camera2, camera =>
            {
                long upper = 0, lower = 0;
                bool wrapped = false;
                WaitFor(() => camera.BoundariesRequest(ref upper, ref lower, ref wrapped) == 0 && upper - lower > 10000000);   // 1 s of frames
                // The clip spans the whole buffer with its marker in the middle. Its id comes from
                // the OnClipNew event, because MakeClip returns only a code.
                EventArgsClipNew made = Raised<EventArgsClipNew>(h => engine.OnClipNewHandler += (s, e) => h(e), e => true,
                    () => Assert.Equal(0, camera.MakeClip(lower, upper, (lower + upper) / 2, Guid.Empty, Guid.Empty)));
                clipId = made.ClipId;
            });
            WaitFor(() => engine.GetClipIds().Contains(clipId));

            Guid key;
            Clip clip = engine.GetClip(clipId, out key);
            try
            {
                // The clip is read only once its status is Complete.
                WaitFor(() => clip.Status == _calnoTo.Clip.enumClipStatus.Complete);
                enumRetCodes rc = enumRetCodes.Failure;
                Assert.True(clip.Connect(ref rc));
                int imageRc = -1;
                BufferImage2020 first = clip.ImageLower(0, 1, ref imageRc);
                Assert.Equal(0, imageRc);
                // Camera2's images are 128 wide, which is its WidthMax.
                Assert.Equal(128u, first.Image.Width);
                BufferImage2020 byId = clip.ImageById(first.ImageId + 1, ref imageRc);
                Assert.Equal(0, imageRc);
                Assert.Equal(first.ImageId + 1, byId.ImageId);

                Raised<EventArgsClipCommentChange>(h => engine.OnClipCommentChangeHandler += (s, e) => h(e), e => e.ClipId == clipId && e.ClipComment == "end to end",
                    () => Assert.Equal(0, clip.CommentUpdate("end to end")));
                WaitFor(() => clip.Comment == "end to end");

                int before = Computer.GetClipIds().Length;
                // Downloading to the local computer raises its own OnClipNew event naming the
                // local clip archive, and its clip count goes up by one.
                EventArgsClipNew downloaded = Raised<EventArgsClipNew>(h => Computer.OnClipNewHandler += (s, e) => h(e), e => true,
                    () => Assert.Equal(0, Computer.ClipDownload(clip, Guid.Empty, Guid.Empty)));
                Assert.Equal(Computer.ClipArchiveId, downloaded.ClipArchiveId);
                WaitFor(() => Computer.GetClipIds().Length == before + 1);
                clip.Disconnect();
            }
            finally
            {
                // Uses the key from GetClip and runs even when an assertion fails.
                engine.ReleaseClip(clipId, key);
            }

            // Deleting raises an event that lists the deleted ids, and the id then leaves the
            // engine's clip list.
            Raised<EventArgsClipDelete>(h => engine.OnClipDeleteHandler += (s, e) => h(e), e => e.ClipIDs.Contains(clipId),
                () => Assert.Equal(0, engine.ClipDelete(new[] { clipId })));
            WaitFor(() => !engine.GetClipIds().Contains(clipId));
        }

        [Fact]
        public void F1_GpioChangesAndTheBufferResets()
        {
            Engine engine = Connected();
            // GpioChange sets the pre-event, post-event and offset values; the event carries the
            // first two, and the properties show all three.
            EventArgsGpioChange gpio = Raised<EventArgsGpioChange>(h => engine.OnGPIOChangeHandler += (s, e) => h(e), e => e.PreEvent == 1500,
                () => Assert.Equal(0, engine.GpioChange(1500, 2500, 10)));
            Assert.Equal(2500, gpio.PostEvent);
            WaitFor(() => engine.GpioPreEvent == 1500 && engine.GpioPostEvent == 2500 && engine.GpioOffsetEvent == 10);

            WithCamera(EngineEndToEndHost.Camera1, camera =>
            {
                int rc = -1;
                BufferImage2020 upperBefore = camera.ImageUpper(ref rc);
                Assert.Equal(0, rc);
                // After ResetBuffer the lowest image has an id above the newest one from before,
                // so the old images are gone and ids keep rising instead of starting over.
                Assert.Equal(0, engine.ResetBuffer());
                WaitFor(() => { BufferImage2020 l = camera.ImageLower(0, 1, ref rc); return l != null && l.ImageId > upperBefore.ImageId; });
            });
        }

        [Fact]
        public void F2_LicenceValidationIsRefused()
        {
            Engine engine = Connected();
            string hardwareKey = null;
            // Every licence check is refused: the product key gives a non-zero code and hardware
            // key NA, and both the activation key and the client key are reported invalid.
            Assert.NotEqual(0, engine.LicenseValidateProductKey("AAAA-BBBB-CCCC-DDDD", ref hardwareKey));
            Assert.Equal("NA", hardwareKey);
            enumActivationCodes activation = enumActivationCodes.Success;
            Assert.NotEqual(0, engine.LicenseValidateActivationKey("AAAA-BBBB-CCCC-DDDD", "EEEE-FFFF", ref activation));
            Assert.Equal(enumActivationCodes.ActivationKeyInvalid, activation);
            enumClientValidationCodes client = enumClientValidationCodes.Success;
            engine.LicenseValidateClient("AAAA-BBBB-CCCC-DDDD", ref client);
            Assert.Equal(enumClientValidationCodes.ClientKeyInvalid, client);
        }

        [Fact]
        public void G1_EngineAdaptersAndWifiCommands()
        {
            Engine engine = Connected();
            // Waits for at least two adapters; exactly one wired and one wireless adapter are
            // expected.
            WaitFor(() => engine.GetNetworkAdapters() != null && engine.GetNetworkAdapters().Length >= 2);
            NetworkAdapter[] adapters = engine.GetNetworkAdapters();
            NetworkAdapter wired = adapters.Single(a => a.Type == NetworkAdapterType.Wired);
            Assert.Equal(IPAddress.Parse(EngineEndToEndHost.EngineAddress), wired.IPAddress);
            NetworkAdapterWireless wifi = (NetworkAdapterWireless)adapters.Single(a => a.Type == NetworkAdapterType.Wireless);

            // A scan raises an event listing the access points, and the adapter's own list is
            // polled until it holds the one the test needs.
            EventArgsScanAccessPoints scan = Raised<EventArgsScanAccessPoints>(h => wifi.OnScanAccessPointsHandler += (s, e) => h(e), e => true,
                () => Assert.True(wifi.ScanAccessPoint()));
            Assert.Contains("Guest", scan.AccessPoints.Select(a => a.SSID));
            WaitFor(() => wifi.AccessPoints.Any(a => a.SSID == "VELVALIX-CAM"));
            // Deleting an unknown profile returns false.
            Assert.False(wifi.DeleteProfile("no such profile"));
            // Connecting by the access point's hardware address counts only once the Complete
            // status event arrives. Disconnecting works the same way, and its event names this
            // adapter.
            Raised<EventArgsConnectStatusChange>(h => wifi.OnConnectStatusHandler += (s, e) => h(e),
                e => e.WirelessConnectStatus == WirelessConnectStatus.Complete, () => Assert.True(wifi.Connect(PhysicalAddress.Parse("020056AC1003"), true)));
            Assert.True(wifi.IsConnected);
            EventArgsDisconnectStatusChange disconnected = Raised<EventArgsDisconnectStatusChange>(h => wifi.OnDisconnectStatusHandler += (s, e) => h(e),
                e => e.WirelessDisconnectStatus == WirelessDisconnectStatus.Complete, () => Assert.True(wifi.Disconnect()));
            Assert.Equal(wifi.Id, disconnected.Id);
            Assert.False(wifi.IsConnected);
        }

        [Fact]
        public void H1_AnUpgradeFileIsTransferredAndExecuted()
        {
            Engine engine = Connected();
            Upgrade upgrade = null;
            Assert.Equal(enumRetCodes.Success, engine.GetUpgrade(ref upgrade));
            Assert.True(upgrade.Connect());
            string dir = Path.Combine(m_Host.Dir, "upgrade");    // the two namespaces share the file system
            try
            {
                List<EventArgsProcessStarted> started = new List<EventArgsProcessStarted>();
                List<EventArgsProcessComplete> complete = new List<EventArgsProcessComplete>();
                // Both lists are filled from event threads while the test reads them, so every
                // access is locked.
                upgrade.OnProcessStartedHandler += (s, e) => { lock (started) started.Add(e); };
                upgrade.OnProcessCompleteHandler += (s, e) => { lock (complete) complete.Add(e); };

                // The script exits with its first argument, so the caller chooses the exit status
                // of each run.
                byte[] script = Encoding.ASCII.GetBytes("#!/bin/sh\nexit $1\n");
                int rc = -1;
                // CreateFile returns a file id that the transfers and CloseFile take.
                Guid file = upgrade.CreateFile(dir, "upgrade.sh", ref rc);
                Assert.Equal(0, rc);
                // The script goes over in two chunks, 8 bytes and then the rest, which must be
                // appended in order.
                upgrade.TransferFile(file, script.Take(8).ToArray(), ref rc);
                Assert.Equal(0, rc);
                upgrade.TransferFile(file, script.Skip(8).ToArray(), ref rc);
                Assert.Equal(0, rc);
                upgrade.CloseFile(file, ref rc);
                Assert.Equal(0, rc);
                // The file is checked directly on disk.
                Assert.Equal(script, File.ReadAllBytes(Path.Combine(dir, "upgrade.sh")));

                // ExecuteFile returns the id that the started and complete events carry; argument
                // 0 exits with 0 and argument 3 with 3.
                int ok = upgrade.ExecuteFile(dir, "upgrade.sh", "0", true, 10000, ref rc);
                Assert.Equal(0, rc);
                int failed = upgrade.ExecuteFile(dir, "upgrade.sh", "3", true, 10000, ref rc);
                Assert.Equal(0, rc);
                // Waits until both runs have completed, in either order.
                WaitFor(() => { lock (complete) return complete.Any(c => c.Id == ok) && complete.Any(c => c.Id == failed); });
                lock (started) Assert.Contains(started, s => s.Id == ok && s.Name == "upgrade.sh");
                lock (complete)
                {
                    Assert.Equal(0, complete.First(c => c.Id == ok).Status);
                    Assert.NotEqual(0, complete.First(c => c.Id == failed).Status);
                }

                // Transferring to an unknown file id fails with a non-zero code.
                upgrade.TransferFile(Guid.NewGuid(), script, ref rc);
                Assert.NotEqual(0, rc);
            }
            finally
            {
                upgrade.Disconnect();
            }
        }

        [Fact]
        public void Y1_EventsOfACallRightAfterConnectArrive()
        {
            // Five rounds, each with a new client, check every time that the event of a call made
            // right after connecting arrives.
            for (int run = 0; run < 5; run++)
            {
                LocalComputer client = new LocalComputer(false);
                try
                {
                    Engine engine = new Engine();
                    Assert.True(client.EngineFindMessage(enumWcfConnectionType.NetTcp, EngineEndToEndHost.EngineAddress, 11000, 11001, ref engine));
                    // The count is read first, because other sessions, such as the fixture's own,
                    // may already be counted.
                    int count = engine.CurrentConnectionCnt;
                    enumRetCodes rc = enumRetCodes.Failure;
                    Raised<EventArgsEngineConnectionCountChanged>(h => engine.OnConnectionCountChangedHandler += (s, e) => h(e), e => e.ConnectionCount == count + 1,
                        () => Assert.True(engine.Connect(ref rc)));
                    // PreEvent changes with every round, so an event from an earlier round cannot
                    // satisfy the wait.
                    Raised<EventArgsGpioChange>(h => engine.OnGPIOChangeHandler += (s, e) => h(e), e => e.PreEvent == 100 + run,
                        () => Assert.Equal(0, engine.GpioChange(100 + run, 2500, 10)));
                    // Disconnecting must bring the count back to its starting value.
                    Raised<EventArgsEngineConnectionCountChanged>(h => engine.OnConnectionCountChangedHandler += (s, e) => h(e), e => e.ConnectionCount == count,
                        () => engine.Disconnect());
                }
                finally
                {
                    client.Dispose();
                }
            }
        }

        [Fact]
        public void Z1_SystemTimeChangesAndTheEngineReboots()
        {
            // A fresh session: after an access re-test the client can keep a session marked Connected
            // that no longer works (left open, see the closing note).
            Connected().Disconnect();
            Engine engine = Connected();
            DateTime time = new DateTime(2030, 6, 1, 12, 0, 0, DateTimeKind.Utc);
            // Only year, month, day and hour are set; every other field keeps its default.
            _calnoTo.Engine.SystemTimeDescription description = new _calnoTo.Engine.SystemTimeDescription
            {
                wYear = (ushort)time.Year, wMonth = (ushort)time.Month, wDay = (ushort)time.Day, wHour = (ushort)time.Hour,
            };
            // the engine is found again, running on its new clock; its access event comes once its
            // properties are read again, and only then is a session opened
            FoundAgain(() => Assert.Equal(0, engine.ChangeSystemTime(description)));
            WithCamera(EngineEndToEndHost.Camera1, camera =>
            {
                int rc = -1;
                // Camera timestamps are UTC file times, and the wait ends once a new image is
                // dated at or after the new time.
                WaitFor(() => { BufferImage2020 u = camera.ImageUpper(ref rc); return u != null && DateTime.FromFileTimeUtc((long)u.Image.Timestamp) >= time; });
            });

            // Reboot makes the engine go away the same way; afterwards a new session opens and the
            // engine counts one connection.
            FoundAgain(() => Assert.Equal(0, engine.Reboot()));
            Connected();
            WaitFor(() => engine.CurrentConnectionCnt == 1);
        }

        // _Command makes the engine go away; discovery finds it again.
        void FoundAgain(Action _Command)
        {
            // The access handler is attached before the command runs, so the Accessible event that
            // comes when the engine is found again is not missed.
            Raised<EventArgsAccessStatus>(h => Computer.OnEngineAccessStatusHandler += (s, e) => h(e),
                e => e.AccessStatus == enumWcfAccessStatus.Accessible, () =>
                {
                    _Command();
                    // Right after the command the engine must already be marked NotAccessible, so
                    // the Accessible event awaited can only come from finding it again.
                    Assert.Equal(enumWcfAccessStatus.NotAccessible, Engine.AccessStatus);
                    // Asks for the engine again at once through a discovery message.
                    Computer.EngineDiscoverMessage();
                });
        }
    }
}
