/*
 * Round-trips messages from each protocol area through bytes and checks named fields. Each test
 * builds a message, calls ToByteArray, and hands the bytes to the type's byte[] constructor.
 * Beyond single values the tests cover row tables and nested Variants. One image message is built
 * three levels deep from raw Variant arrays. They also check defaults for unset fields and the
 * refusal of bytes written for another type or carrying an extra field.
 */
using System;
using _calnoTo.Camera;
using _calnoTo.Clip;
using _calnoTo.ClipArchive;
using _calnoTo.CloudViewShare;
using _calnoTo.ConfigFile;
using _calnoTo.DiscoveryMessages;
using _calnoTo.Engine;
using _calnoTo.Images;
using _calnoTo.NetworkAdapters;
using _calnoTo.NotifierEvents;
using ManagedVariant;
using Xunit;

namespace Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void EngineRequestAndReply()
        {
            var info = new TemporaryWirelessProfileInfo { ProfileName = "home", SSID = "net", SecurityKey = "key", NonBroadcast = true };
            Guid adapter = Guid.NewGuid();
            // Parsed from bytes rather than only constructed, so the command id, the adapter id
            // and the nested profile info all come from what was written.
            var req = new CMND_ENGINE_REQ_WirelessProfileAdd(new CMND_ENGINE_REQ_WirelessProfileAdd(adapter, info).ToByteArray());
            Assert.Equal((int)enumEngineCommands.WirelessProfileAdd, req.CommandId);
            Assert.Equal(adapter, req.Id);
            Assert.Equal("net", req.TemporaryWirelessProfileInfo.SSID);
            Assert.True(req.TemporaryWirelessProfileInfo.NonBroadcast);
            // The reason code and its text travel as separate values, and both are checked.
            var reply = new CMND_ENGINE_REPLY_WlanReasonCode(new CMND_ENGINE_REPLY_WlanReasonCode(WlanReasonCode.UNKNOWN, "unknown").ToByteArray());
            Assert.Equal(WlanReasonCode.UNKNOWN, reply.WlanReasonCode);
            Assert.Equal("unknown", reply.WlanReasonCodeAsString);
        }

        [Fact]
        public void CameraRequestAndReply()
        {
            Assert.Equal(2.5, new CMND_CAMERA_REQ_GainChange(new CMND_CAMERA_REQ_GainChange(2.5).ToByteArray()).Gain);
            var reply = new CMND_CAMERA_REPLY_GainGet(new CMND_CAMERA_REPLY_GainGet(1, 8, 0.5, 4).ToByteArray());
            // Four doubles in constructor order: min, max, increment, current. The 0.5 shows a
            // fractional value is kept.
            Assert.Equal(new[] { 1, 8, 0.5, 4 }, new[] { reply.GainMin, reply.GainMax, reply.GainInc, reply.Gain });
        }

        [Fact]
        public void ClipRequestAndReply()
        {
            Assert.Equal("note", new CMND_CLIP_REQ_CommentChange(new CMND_CLIP_REQ_CommentChange("note").ToByteArray()).Comment);
            // 5L << 32 is 21474836480, whose low 32 bits are all zero, so a size narrowed to 32
            // bits would read back as 0.
            Assert.Equal(5L << 32, new CMND_CLIP_REPLY_SizeGet(new CMND_CLIP_REPLY_SizeGet(5L << 32).ToByteArray()).Size);
        }

        [Fact]
        public void ClipArchiveListKeepsEveryColumnOfEachRow()
        {
            // The constructor's 10 and 20 must come back as PrevClipCount and NumberRequested.
            var req = new CMND_CLIP_ARCHIVE_REQ_ClipsGet(new CMND_CLIP_ARCHIVE_REQ_ClipsGet(10, 20).ToByteArray());
            Assert.Equal(new[] { 10, 20 }, new[] { req.PrevClipCount, req.NumberRequested });
            // Size 6L << 30 is 6442450944, above int.MaxValue. Every other column is set too, so a
            // dropped or shifted column shows up in the row read back.
            var clip = new ClipInfo { Id = Guid.NewGuid(), Comment = "c", OriginalLocation = "cam", FullFileName = "f", GroupComment = "g",
                                      GroupId = Guid.NewGuid(), FolderId = Guid.NewGuid(), Size = 6L << 30, MaxImageSize = 7, New = true, DefaultImage = new byte[] { 9 } };
            var reply = new CMND_CLIP_ARCHIVE_REPLY_ClipsGet { MoreClips = 1 };
            // The same row is added twice and row 1 is read, so the reader must step over a whole
            // first row to find the second.
            reply.AddClipInfo(clip);
            reply.AddClipInfo(clip);
            var back = new CMND_CLIP_ARCHIVE_REPLY_ClipsGet(reply.ToByteArray());
            Assert.Equal(2, back.Count);
            Assert.Equal(1, back.MoreClips);
            ClipInfo read = back.GetClipInfo(1);
            Assert.Equal(clip.Id, read.Id);
            Assert.Equal(6L << 30, read.Size);
            Assert.Equal(clip.FolderId, read.FolderId);
            Assert.True(read.New);
            Assert.Equal(new byte[] { 9 }, read.DefaultImage);
            // A reply with no rows must still parse, to a Count of 0.
            Assert.Equal(0, new CMND_CLIP_ARCHIVE_REPLY_ClipsGet(new CMND_CLIP_ARCHIVE_REPLY_ClipsGet().ToByteArray()).Count);
        }

        [Fact]
        public void ConfigFileValueTravelsAsANestedVariant()
        {
            Guid key = Guid.NewGuid();
            // The value is a Variant nested inside the message; cast to int it reads 8000 again.
            var req = new CMND_CONFIG_FILE_REQ_ValueSet(new CMND_CONFIG_FILE_REQ_ValueSet(key, @"\Network", "NetTcpPort", new Variant(8000)).ToByteArray());
            Assert.Equal(8000, (int)req.Value);
            Assert.Equal(@"\Network", req.XmlPath);
            // The reply direction carries a string Variant.
            Assert.Equal("abc", (string)new CMND_CONFIG_FILE_REPLY_ValueGet(new CMND_CONFIG_FILE_REPLY_ValueGet(new Variant("abc")).ToByteArray()).Value);
        }

        [Fact]
        public void CloudViewShareRequestAndReply()
        {
            // A string array comes back whole and in order.
            Assert.Equal(new[] { "a@x", "b@x" }, new CMND_CLOUD_VIEW_SHARE_REQ_UsersAdd(new CMND_CLOUD_VIEW_SHARE_REQ_UsersAdd(new[] { "a@x", "b@x" }).ToByteArray()).UserNames);
            Guid share = Guid.NewGuid();
            var reply = new CMND_CLOUD_VIEW_SHARE_REPLY_UsersGet();
            // Name, share id and owner flag are checked on row 0 after the trip.
            reply.AddUser(new CloudViewShare_User("a@x", share, UserPermissions.Accepted, true));
            CloudViewShare_User user = new CMND_CLOUD_VIEW_SHARE_REPLY_UsersGet(reply.ToByteArray()).GetUser(0);
            Assert.Equal("a@x", user.UserName);
            Assert.Equal(share, user.ShareId);
            Assert.True(user.Owner);
        }

        [Fact]
        public void NotifierEvent()
        {
            Guid archive = Guid.NewGuid(), clip = Guid.NewGuid();
            var e = new NE_ClipCommentChange(new NE_ClipCommentChange(archive, clip, "new comment").ToByteArray());
            // The event id comes from the event type; it is not a constructor argument.
            Assert.Equal((int)enumNotifierEventIDs.ID_ClipCommentChange, e.EventId);
            Assert.Equal(archive, e.ClipArchiveId);
            Assert.Equal(clip, e.ClipId);
            Assert.Equal("new comment", e.Comment);
        }

        [Fact]
        public void DiscoveryRequestAndResponse()
        {
            var req = new DiscoverRequestMsg(new DiscoverRequestMsg(enumDiscoverType.Engine, enumDiscoverBroadcast.Enable).ToByteArray());
            Assert.Equal(enumDiscoverType.Engine, req.DiscoverType);
            Assert.Equal(enumDiscoverBroadcast.Enable, req.Broadcast);
            var resp = new DiscoverResponseMsg(enumDiscoverType.Engine) { Id = Guid.NewGuid(), DisplayName = "engine", NetTcpPort = 8000,
                NetTcpIPAddress = System.Net.IPAddress.Parse("127.0.0.2"), VerMajor = 1, VerMinor = 0, VerRevision = 2, VerBuild = 0, AdapterType = NetworkAdapterType.Wired };
            var back = new DiscoverResponseMsg(resp.ToByteArray());
            Assert.Equal(resp.Id, back.Id);
            Assert.Equal("engine", back.DisplayName);
            Assert.Equal(8000, back.NetTcpPort);
            Assert.Equal(resp.NetTcpIPAddress, back.NetTcpIPAddress);
            Assert.Equal(NetworkAdapterType.Wired, back.AdapterType);
            // A sender that left its version unset is read as an old one.
            Assert.Equal(-1, new DiscoverResponseMsg(new DiscoverResponseMsg(enumDiscoverType.Engine).ToByteArray()).VerMajor);
        }

        [Fact]
        public void Image2020InsideMultiBufferImage2020()
        {
            // Raw layout: the id, then the fields, then the pixel bytes last. As read below, the
            // 99ul at position 3 is the timestamp and the 2u at position 5 is the width.
            Variant image = new Variant(new object[] { (int)enumImageIDs.ID_Image2020, 3u, 4u, 99ul, 17u, 2u, 1u, 0u, 0u, 0u, 30u, 100u, new byte[] { 1, 2, 3, 4 } });
            // A buffer image is [id, 0, image id, image]; the 42L becomes ImageId.
            Variant buffer = new Variant(new object[] { (int)enumImageIDs.ID_BufferImage2020, 0, 42L, image });
            Variant multi = new Variant(new object[] { (int)enumImageIDs.ID_MultiBufferImage2020, buffer });
            // The whole nest is written as one Variant and parsed by the outermost type, which
            // must unpack each level.
            var m = new MultiBufferImage2020(multi.ToByteArray());
            Assert.Single(m.BufferImage2020s);
            Assert.Equal(42L, m.BufferImage2020s[0].ImageId);
            Image2020 frame = m.BufferImage2020s[0].Image;
            Assert.Equal(99ul, frame.Timestamp);
            Assert.Equal(2u, frame.Width);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, frame.Data);
        }

        [Fact]
        public void WrongIdOrFieldCountIsRefused()
        {
            byte[] gain = new CMND_CAMERA_REQ_GainChange(1).ToByteArray();
            // Bytes from a gain change carry another id, so each of these parsers must throw
            // ArgumentException rather than read them.
            Assert.Throws<ArgumentException>(() => new CMND_CLIP_REQ_CommentChange(gain));
            Assert.Throws<ArgumentException>(() => new Image2020(gain));
            Assert.Throws<ArgumentException>(() => new CMND_CLIP_ARCHIVE_REQ_ClipUpload(gain));
            // The profile table is taken only when the reply holds exactly id and table.
            var profiles = new CMND_ENGINE_REPLY_WirelessProfilesGet();
            profiles.AddWirelessProfileInfo(new WirelessProfileInfo { ProfileName = "p", SSID = "s" });
            Variant extra = new Variant();
            extra.FromByteArray(profiles.ToByteArray());
            Assert.Equal(1, new CMND_ENGINE_REPLY_WirelessProfilesGet(extra.ToByteArray()).Count);
            // A single extra field after the id and the table makes the parser take no table,
            // giving Count 0 rather than an exception.
            extra.ArrayAddField(1);
            Assert.Equal(0, new CMND_ENGINE_REPLY_WirelessProfilesGet(extra.ToByteArray()).Count);
        }
    }
}
