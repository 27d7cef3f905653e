/*
 * Tests the cloud view server over NetTcp. One fixture, shared by every test in the class, starts
 * a single server in a temp folder from the shipped settings with their folder paths rewritten.
 * The fixture also gives direct SQL access to the server's database, so tests can insert users and
 * check rows. Each test adds its own random users, so tests running against the one server never
 * share accounts. Client helpers open a session connection, log in and attach, or send one command
 * through a fresh share or clip archive connection. The tests cover login, upload, sharing,
 * invitations, per-user clip state, logout and the session watchdog, polling wherever the server
 * works in the background.
 */
extern alias SqlStandIn;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using SqlConnection = SqlStandIn::System.Data.SqlClient.SqlConnection;
using SqlCommand = SqlStandIn::System.Data.SqlClient.SqlCommand;
using SqlDataReader = SqlStandIn::System.Data.SqlClient.SqlDataReader;
using _calnoTo;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.ClipArchive;
using _calnoTo.CloudView;
using _calnoTo.CloudViewShare;
using _calnoTo.ReturnCodes;
using _calnoTo.WcfConnection;
using WcfConnectionLib.ConnectService;
using _torleLin;
using CloudViewServer;
using Xunit;

namespace Tests
{
    // The cloud view server as its start (CloudViewServer) opens it, in this process, on its shipped settings
    // with the clip archive, upload, share and mail folders in a temp folder; the database is PostgreSQL (.ci/postgres).
    public sealed class CloudViewHosts : IDisposable
    {
        /// <summary>
        /// Root of every folder the server uses; Dispose deletes it after stopping the server.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "cloudview-" + Guid.NewGuid());
        public string MailDir { get { return Path.Combine(Dir, "mail"); } }
        public string ShareDir { get { return Path.Combine(Dir, "shares"); } }
        public readonly string DBConnection;
        public readonly int NetTcpPort;
        readonly Server m_Server;

        public CloudViewHosts()
        {
            Directory.CreateDirectory(Dir);
            string settings = Path.Combine(Dir, "MTCConfig.xml");
            // The shipped settings are copied with each fixed folder path replaced by one under
            // Dir, so clips, uploads, shares and mail files land in this run's folder.
            File.WriteAllText(settings, File.ReadAllText(ConfigFileServiceTests.ShippedSettings("MTCConfig.xml", "CloudViewServer"))
                .Replace("/tmp/CameraSystem/CloudView/ClipArchive", Path.Combine(Dir, "clips"))
                .Replace("/tmp/CameraSystem/CloudView/Uploads", Path.Combine(Dir, "uploads"))
                .Replace("/tmp/CameraSystem/CloudView/Shares", ShareDir)
                .Replace("/tmp/CameraSystem/CloudView/Mail", MailDir));
            // Folders.xml is copied unchanged next to the rewritten settings, since the server is
            // started from Dir.
            File.Copy(ConfigFileServiceTests.ShippedSettings("Folders.xml", "CloudViewServer"), Path.Combine(Dir, "Folders.xml"));
            // The tests read the connection string from the same settings file the server loads,
            // so both reach one database.
            DBConnection = XDocument.Load(settings).Root.Element("CloudView").Element("DBConnection").Value;
            // The server starts here and is stopped by Dispose; its NetTcp port is read once and
            // used for every client connection.
            m_Server = new Server(Dir);
            NetTcpPort = m_Server.NetTcpPort;
        }

        // A row of SiteUsers; the user name is an e-mail address, as the invitations need.
        public string AddUser(string _Password, bool _Active, out int _UserId)
        {
            // The id is drawn from 1,000,000 up to int.MaxValue - 1, with the generator seeded
            // from a new Guid so that instances created close together don't repeat one sequence.
            _UserId = new Random(Guid.NewGuid().GetHashCode()).Next(1000000, int.MaxValue);
            // The name is "user-" plus 12 lower-case hex characters of a Guid and a fixed domain,
            // so it is already lower case, matching the UsernameLower column.
            string name = "user-" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.test";
            // A null column makes Sql run the insert as a non-query and return an empty list.
            Sql("INSERT INTO SiteUsers (Id, UsernameLower, Password, Active, ClipArchiveId) VALUES (@Id, @Name, @Password, @Active, @ClipArchiveId)", null,
                ("Id", _UserId), ("Name", name), ("Password", _Password), ("Active", _Active), ("ClipArchiveId", Guid.NewGuid()));
            return name;
        }

        // The one column of every row the query gives (through the database stand-in the services use).
        public List<object> Sql(string _Sql, string _Column, params (string, object)[] _Parameters)
        {
            List<object> rows = new List<object>();
            using (SqlConnection connection = new SqlConnection(DBConnection))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand(_Sql, connection))
                {
                    // Each (name, value) pair becomes the parameter "@name", matching the @-names
                    // in the SQL text.
                    foreach (var p in _Parameters) command.Parameters.AddWithValue("@" + p.Item1, p.Item2);
                    // With no column the statement runs without a reader, and the list stays
                    // empty.
                    if (_Column == null) command.ExecuteNonQuery();
                    else using (SqlDataReader reader = command.ExecuteReader())
                        while (reader.Read()) rows.Add(reader[_Column]);
                }
            }
            return rows;
        }

        public void Dispose()
        {
            // The server is stopped before the folder is deleted.
            m_Server.Dispose();
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// Every test shares one CloudViewHosts, so one server and one database serve the whole class.
    /// </summary>
    public class CloudViewServiceTests : IClassFixture<CloudViewHosts>
    {
        readonly CloudViewHosts m_Hosts;

        public CloudViewServiceTests(CloudViewHosts _Hosts) { m_Hosts = _Hosts; }

        ConnectServiceCloudView Connect()
        {
            ConnectServiceCloudView cloudView = new ConnectServiceCloudView("localhost", IPAddress.Loopback, m_Hosts.NetTcpPort, 0, enumWcfConnectionType.NetTcp, 10, false, 0);
            // The first call into a new host takes Mono several seconds; the client's Connect gives up sooner.
            enumWcfConnectionStatus status = enumWcfConnectionStatus.NotConnected;
            // Up to three Connect attempts, stopping at the first Connected; the assertion fails
            // if all three miss.
            for (int attempt = 0; attempt < 3 && status != enumWcfConnectionStatus.Connected; attempt++) status = cloudView.Connect();
            Assert.Equal(enumWcfConnectionStatus.Connected, status);
            return cloudView;
        }

        // A session of a new user: logged in and attached.
        ConnectServiceCloudView LogIn(out string _UserName, out int _UserId)
        {
            int userId;
            _UserName = m_Hosts.AddUser("secret", true, out userId);
            ConnectServiceCloudView cloudView = Connect();
            int loggedIn = 0;
            // Login returns 0 and fills loggedIn with the user's id, which must equal the inserted
            // one; Attach then binds the session to that id.
            Assert.Equal(0, cloudView.Login(_UserName, "secret", ref loggedIn));
            Assert.Equal(userId, loggedIn);
            Assert.Equal(0, cloudView.Attach(userId));
            _UserId = userId;
            return cloudView;
        }

        static byte[] Command(ConnectServiceCloudView _CloudView, enumCloudViewCommands _Id, ByteArrayBase _Request)
        {
            // rc starts at -1, so a call that never sets it fails the assertion.
            int rc = -1;
            byte[] reply = _CloudView.Command((int)_Id, _Request == null ? null : _Request.ToByteArray(), ref rc);
            Assert.Equal(0, rc);
            return reply;
        }

        byte[] ShareCommand(Guid _ShareId, enumCloudViewShareCommands _Id, ByteArrayBase _Request)
        {
            // A fresh share connection is made for each command and closed once the reply is in.
            using (ConnectServiceCloudViewShare share = new ConnectServiceCloudViewShare(_ShareId, "localhost", IPAddress.Loopback, m_Hosts.NetTcpPort, 0, enumWcfConnectionType.NetTcp, 10))
            {
                Assert.Equal(enumWcfConnectionStatus.Connected, share.Connect());
                int rc = -1;
                byte[] reply = share.Command((int)_Id, _Request == null ? null : _Request.ToByteArray(), ref rc);
                Assert.Equal(0, rc);
                return reply;
            }
        }

        byte[] ArchiveCommand(Guid _ArchiveId, enumClipArchiveCommands _Id, ByteArrayBase _Request, out int _RetCode)
        {
            using (ConnectServiceClipArchive archive = new ConnectServiceClipArchive(_ArchiveId, "localhost", IPAddress.Loopback, m_Hosts.NetTcpPort, 0, enumWcfConnectionType.NetTcp, 10, false, 0))
            {
                Assert.Equal(enumWcfConnectionStatus.Connected, archive.Connect());
                int rc = -1;
                // The return code is handed back rather than asserted, so callers can treat a
                // failure as not ready yet. The request must not be null here, since ToByteArray
                // is called on it directly.
                byte[] reply = archive.Command((int)_Id, _Request.ToByteArray(), ref rc);
                _RetCode = rc;
                return reply;
            }
        }

        // The share's clips as _UserName sees them (command 29 of the share's archive).
        List<Guid> ShareClips(Guid _ArchiveId, Guid _ShareId, string _UserName)
        {
            int rc;
            byte[] reply = ArchiveCommand(_ArchiveId, enumClipArchiveCommands.ClipsGetShare, new CMND_CLIP_ARCHIVE_SHARE_REQ_ClipsGet(_ShareId, _UserName, 0, 10), out rc);
            // A failing return code gives an empty list, which the polling loops read as "no clips
            // yet".
            if (rc != 0) return new List<Guid>();
            CMND_CLIP_ARCHIVE_REPLY_ClipsGet page = new CMND_CLIP_ARCHIVE_REPLY_ClipsGet(reply);
            // Only the ids of the returned page are kept, in reply order.
            return Enumerable.Range(0, page.Count).Select(i => page.GetClipInfo(i).Id).ToList();
        }

        object Permission(Guid _ShareId, string _UserName)
        {
            // Single requires exactly one CloudShareUsers row for the share and user; none or two
            // fail the test.
            return m_Hosts.Sql("SELECT Permission FROM CloudShareUsers WHERE ShareId=@S AND UserName=@U", "Permission", ("S", _ShareId.ToString()), ("U", _UserName)).Single();
        }

        // 002's cloud view of this server, found and connected as a client program does.
        CloudView ClientView(LocalComputer _Local)
        {
            CloudView view = new CloudView(false);
            // CloudViewFindMessage fills the view for the server at this address and port; Connect
            // then opens it.
            Assert.True(_Local.CloudViewFindMessage(enumWcfConnectionType.NetTcp, "127.0.0.1", m_Hosts.NetTcpPort, 0, ref view));
            enumRetCodes rc = enumRetCodes.Failure;
            Assert.True(view.Connect(ref rc));
            return view;
        }

        [Fact]
        public void AClientLogsInUploadsSharesAndLogsOut()
        {
            int ownerId, guestId;
            string owner = m_Hosts.AddUser("secret", true, out ownerId);
            string guest = m_Hosts.AddUser("secret", true, out guestId);
            // A client program on the server's machine: its local archive is the one the server's start hosts there.
            LocalComputer local = new LocalComputer(false);
            try
            {
                Guid localClipId = Guid.NewGuid();
                // The clip is written into the archive folder the rewritten settings point at and
                // imported by id through the local computer. GetClip is then polled until the
                // import shows up.
                ClipArchiveHosts.WriteClip(Path.Combine(m_Hosts.Dir, "clips"), localClipId, "to upload", 3, 100);
                Assert.Equal(0, local.ClipImport(localClipId.ToString(), _calnoTo.Clip.enumClipType.User, 0, "", Guid.Empty, "", Guid.Empty));
                Guid key;
                Clip localClip = null;
                LocalComputerTests.WaitFor(() => (localClip = local.GetClip(localClipId, out key)) != null);

                CloudView ownerView = ClientView(local);
                // A wrong password is refused before the right one logs in on the same view.
                Assert.Equal(enumCloudViewLoginStatus.UserPasswordInvalid, ownerView.Login(owner, "wrong", true));
                Assert.Equal(enumCloudViewLoginStatus.LoggedIn, ownerView.Login(owner, "secret", true));
                Assert.Equal(0, ownerView.ClipUpload(localClip, Guid.Empty, Guid.Empty));
                // The upload completes in the background, so the owner's clip ids are polled until
                // exactly one is present.
                LocalComputerTests.WaitFor(() => ownerView.GetClipIds().Length == 1);

                // The share's users are given comma separated. The mail check then needs exactly
                // one .eml file in the mail folder that names the guest.
                CloudViewShare share = ownerView.ShareAdd("holiday", owner + "," + guest, true);
                Assert.NotNull(share);
                Assert.Contains(guest, File.ReadAllText(Assert.Single(Directory.GetFiles(m_Hosts.MailDir, "*.eml"), f => File.ReadAllText(f).Contains(guest))));
                enumRetCodes rc = enumRetCodes.Failure;
                Assert.True(share.Connect(ref rc));
                Assert.Equal(0, share.ClipUpload(localClip, Guid.Empty, Guid.Empty));
                // The share's own upload is also polled until the share holds exactly one clip.
                LocalComputerTests.WaitFor(() => share.GetClipIds().Length == 1);

                CloudView guestView = ClientView(local);
                List<enumCloudViewLoginStatus> statuses = new List<enumCloudViewLoginStatus>();
                guestView.OnLoginStatusHandler += (s, e) => { lock (statuses) statuses.Add(e.LoginStatus); };
                // The returned status is not checked; the test instead waits until the status
                // handler has reported LoggedIn.
                guestView.Login(guest, "secret", false);
                LocalComputerTests.WaitFor(() => { lock (statuses) return statuses.Contains(enumCloudViewLoginStatus.LoggedIn); });
                CloudViewShare seen = Assert.Single(guestView.SharesGet());
                // The guest sees exactly one share, and it reports the same clip ids as the
                // owner's share.
                Assert.Equal(share.GetClipIds(), seen.GetClipIds());

                Assert.Equal(enumRetCodes.Success, ownerView.ShareDelete(share.Id));
                // The deletion reaches both views in the background, so both share lists are
                // polled until they are empty.
                LocalComputerTests.WaitFor(() => guestView.SharesGet().Length == 0 && ownerView.SharesGet().Length == 0);
                Assert.Equal(enumRetCodes.Success, guestView.Logout());
                Assert.Equal(enumRetCodes.Success, ownerView.Logout());
            }
            finally
            {
                // The local computer is disposed even when an assertion fails.
                local.Dispose();
            }
        }

        [Fact]
        public void ALoginIsRefusedForAWrongPasswordAnInactiveUserAndAnUnknownName()
        {
            int userId, inactiveId, loggedIn = 0;
            string name = m_Hosts.AddUser("right", true, out userId);
            string inactive = m_Hosts.AddUser("right", false, out inactiveId);
            using (ConnectServiceCloudView cloudView = Connect())
            {
                // Each refusal has its own return code: a wrong password, an inactive account and
                // an unknown name.
                Assert.Equal((int)enumRetCodes.LoginPasswordInvalid, cloudView.Login(name, "wrong", ref loggedIn));
                Assert.Equal((int)enumRetCodes.LoginAccountInactive, cloudView.Login(inactive, "right", ref loggedIn));
                Assert.Equal((int)enumRetCodes.LoginUserNameInvalid, cloudView.Login("nobody-" + Guid.NewGuid() + "@example.test", "right", ref loggedIn));
                // An inactive user cannot be attached.
                Assert.NotEqual(0, cloudView.Attach(inactiveId));
                // The upper-cased name still logs in, so the name match ignores case.
                Assert.Equal(0, cloudView.Login(name.ToUpperInvariant(), "right", ref loggedIn));
                Assert.Equal(userId, loggedIn);
                // A successful login leaves an upload folder named after the user's id.
                Assert.True(Directory.Exists(Path.Combine(m_Hosts.Dir, "uploads", userId.ToString())));
                Assert.Equal(0, cloudView.Attach(userId));
                // The UserId command, sent with no request body, reports the attached user.
                Assert.Equal(userId, new CMND_CLOUD_VIEW_REPLY_UserId(Command(cloudView, enumCloudViewCommands.UserId, null)).UserId);
                Assert.Equal(0, cloudView.Logout(userId));
            }
        }

        [Fact]
        public void AnInvitedUserAcceptsListsTheSharesClipsAndUnsubscribes()
        {
            string owner, guest;
            int ownerId, guestId;
            using (ConnectServiceCloudView ownerView = LogIn(out owner, out ownerId))
            using (ConnectServiceCloudView guestView = LogIn(out guest, out guestId))
            {
                // The owner creates a share of their own.
                Guid shareId = new CMND_CLOUD_VIEW_REPLY_ShareCreate(Command(ownerView, enumCloudViewCommands.ShareCreate,
                    new CMND_CLOUD_VIEW_REQ_ShareCreate("holiday", owner, true))).ShareId;
                // The share row records the creating user as owner, and a folder named after the
                // share id is created under ShareDir.
                Assert.Equal("holiday", m_Hosts.Sql("SELECT Name FROM CloudShares WHERE ShareId=@S AND OwnerId=@O", "Name", ("S", shareId.ToString()), ("O", ownerId)).Single());
                Assert.True(Directory.Exists(Path.Combine(m_Hosts.ShareDir, shareId.ToString())));
                // A share of a user whose name holds the guest's is not the guest's.
                Command(ownerView, enumCloudViewCommands.ShareCreate, new CMND_CLOUD_VIEW_REQ_ShareCreate("other", owner + ",a" + guest, false));
                // The guest is in no share yet. They are not in "holiday", which so far names only
                // the owner, and not in "other", whose user list holds "a" followed by the guest's
                // name.
                Assert.Empty(new CMND_CLOUD_VIEW_REPLY_SharesInit(Command(guestView, enumCloudViewCommands.SharesInit, null)).ShareIDs);
                // The share's own connection reports the name given at creation.
                Assert.Equal("holiday", new CMND_CLOUD_VIEW_SHARE_REPLY_Name(ShareCommand(shareId, enumCloudViewShareCommands.Name, null)).Name);

                // A clip comes into the share's archive; the owner sees it.
                Guid archiveId = new CMND_CLOUD_VIEW_SHARE_REPLY_ClipArchiveId(ShareCommand(shareId, enumCloudViewShareCommands.ClipArchiveId, null)).Id;
                // The source clip is written straight into Dir and then copied into the share's
                // archive by its path.
                Guid source = Guid.NewGuid();
                ClipArchiveHosts.WriteClip(m_Hosts.Dir, source, "shared", 3, 100);
                int rc;
                ArchiveCommand(archiveId, enumClipArchiveCommands.ClipCopy, new CMND_CLIP_ARCHIVE_REQ_ClipCopy(Path.Combine(m_Hosts.Dir, source.ToString()), Guid.Empty, Guid.Empty), out rc);
                Assert.Equal(0, rc);
                List<Guid> ownerClips = new List<Guid>();
                // Polls up to 100 times, 100 ms apart (about 10 seconds), until the owner sees the
                // copied clip.
                for (int i = 0; i < 100 && ownerClips.Count == 0; i++, Thread.Sleep(100)) ownerClips = ShareClips(archiveId, shareId, owner);
                Guid clipId = Assert.Single(ownerClips);

                // The owner invites the guest: a row, an e-mail, and the share's clips for the guest.
                ShareCommand(shareId, enumCloudViewShareCommands.UsersAdd, new CMND_CLOUD_VIEW_SHARE_REQ_UsersAdd(new[] { guest }));
                // The invitation stores the guest's permission as Pending.
                Assert.Equal((int)UserPermissions.Pending, Permission(shareId, guest));
                // Exactly one mail file names the guest, and it also names the owner.
                string mail = File.ReadAllText(Directory.GetFiles(m_Hosts.MailDir).Single(f => File.ReadAllText(f).Contains(guest)));
                Assert.Contains(owner, mail);

                // The guest accepts and lists the share's clips.
                ShareCommand(shareId, enumCloudViewShareCommands.UserAccept, new CMND_CLOUD_VIEW_SHARE_REQ_UserAccept(guest));
                Assert.Equal((int)UserPermissions.Accepted, Permission(shareId, guest));
                // After accepting, the guest sees exactly the one clip already in the share.
                Assert.Equal(new[] { clipId }, ShareClips(archiveId, shareId, guest));

                // Seen clips are no longer new for the guest only.
                ArchiveCommand(archiveId, enumClipArchiveCommands.ClipNewAcknowledgeShare, new CMND_CLIP_ARCHIVE_SHARE_REQ_ClipNewAcknowledge(true, shareId, guest, new[] { clipId }), out rc);
                Assert.Equal(0, rc);
                // ORDER BY UserName=@U DESC puts the guest's row first. After the acknowledgement
                // the guest's New flag is false, while the owner's stays true.
                Assert.Equal(new object[] { false, true }, m_Hosts.Sql("SELECT New FROM CloudUserClips WHERE ShareId=@S AND ClipId=@C ORDER BY UserName=@U DESC", "New",
                    ("S", shareId.ToString()), ("C", clipId.ToString()), ("U", guest)).ToArray());

                // The guest unsubscribes: the permission is kept, the clips are gone.
                ShareCommand(shareId, enumCloudViewShareCommands.UserUnsubscribe, new CMND_CLOUD_VIEW_SHARE_REQ_UserUnsubscribe(guest));
                // Unsubscibed, as the enum member is spelled, is kept in the row while the guest's
                // clip list empties.
                Assert.Equal((int)UserPermissions.Unsubscibed, Permission(shareId, guest));
                Assert.Empty(ShareClips(archiveId, shareId, guest));
                // and a clip that comes later is not theirs either.
                ClipArchiveHosts.WriteClip(m_Hosts.Dir, source = Guid.NewGuid(), "later", 3, 100);
                ArchiveCommand(archiveId, enumClipArchiveCommands.ClipCopy, new CMND_CLIP_ARCHIVE_REQ_ClipCopy(Path.Combine(m_Hosts.Dir, source.ToString()), Guid.Empty, Guid.Empty), out rc);
                // Polls until the owner sees both clips, so the guest's empty list below is
                // checked only after the later clip has arrived.
                for (int i = 0; i < 100 && ownerClips.Count < 2; i++, Thread.Sleep(100)) ownerClips = ShareClips(archiveId, shareId, owner);
                Assert.Equal(2, ownerClips.Count);
                // The guest gets no clip that arrives after unsubscribing.
                Assert.Empty(ShareClips(archiveId, shareId, guest));

                // Both sessions log out cleanly, each with its own user id.
                Assert.Equal(0, guestView.Logout(guestId));
                Assert.Equal(0, ownerView.Logout(ownerId));
            }
        }

        [Fact]
        public void ALoggedOutSessionIsGoneAndOneWithoutAChannelIsDroppedWhenItsWatchDogRunsOut()
        {
            string name;
            int userId;
            using (ConnectServiceCloudView cloudView = LogIn(out name, out userId))
            {
                Assert.Equal(0, cloudView.Logout(userId));
                // After logout the session is gone, so Attach for that id fails.
                Assert.NotEqual(0, cloudView.Attach(userId));
            }

            // Reflection finds the non-public static WatchDogMilliseconds field of the session
            // type, in the assembly that holds WcfServiceClipArchive.ClipArchive. Because the
            // field is static, the new value applies to the shared server until the finally block
            // sets it back.
            FieldInfo watchDog = typeof(WcfServiceClipArchive.ClipArchive).Assembly.GetType("WcfServiceCloudView.CloudView")
                .GetField("WatchDogMilliseconds", BindingFlags.NonPublic | BindingFlags.Static);
            // A 2000 ms watchdog keeps the wait in this test short.
            watchDog.SetValue(null, 2000);
            try
            {
                ConnectServiceCloudView lost = LogIn(out name, out userId);
                lost.Dispose();   // the channel closes without a logout
                using (ConnectServiceCloudView cloudView = Connect())
                {
                    // 300 ms is well inside the 2000 ms watchdog, so the session whose channel
                    // closed must still be attachable.
                    Thread.Sleep(300);
                    Assert.Equal(0, cloudView.Attach(userId));   // still there inside the watchdog's time
                    Assert.Equal(0, cloudView.Logout(userId));
                }
                ConnectServiceCloudView again = LogIn(out name, out userId);
                again.Dispose();
                // 4000 ms is twice the watchdog, so the unattended session should have been
                // dropped and Attach should fail.
                Thread.Sleep(4000);
                using (ConnectServiceCloudView cloudView = Connect())
                    Assert.NotEqual(0, cloudView.Attach(userId));
            }
            finally
            {
                // Set back to 300000 ms even when an assertion fails, so later tests on the shared
                // server run with the long watchdog.
                watchDog.SetValue(null, 300000);
            }
        }
    }
}
