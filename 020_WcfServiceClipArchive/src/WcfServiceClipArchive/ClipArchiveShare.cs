/*
 * Adds two per-user commands to the base clip archive and raises events when clips arrive or go.
 * i_Command sends the two share command ids to private handlers and passes every other id to the
 * base. The overrides of v_ClipNew, v_ClipCopy and v_ClipDelete call the base first, and raise
 * their event only when it returns Success. Both share handlers open the CloudUserClips table
 * through m_DBConnection, so DBConnection must be set before a share command arrives. The list
 * handler matches the table's rows against the inherited m_Clips dictionary while holding its
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using _calnoTo;
using _calnoTo.Clip;
using _calnoTo.ClipArchive;
using _calnoTo.Diagnostics;
using _calnoTo.NotifierEvents;
using _calnoTo.ReturnCodes;

namespace WcfServiceClipArchive
{
    /// <summary>
    /// The clip archive of a cloud view share: a ClipArchive whose clips are listed and acknowledged
    /// per user (commands 29 and 30, rows of CloudUserClips), and which tells the share's users of
    /// every clip that comes into it.
    /// </summary>
    public class ClipArchiveShare : ClipArchive
    {
        /// <summary>
        /// Left empty, SqlConnection.Open throws InvalidOperationException. The handlers' catch
        /// logs that, and the command fails with return code 1.
        /// </summary>
        private string m_DBConnection = string.Empty;

        /// <summary>
        /// Both events are raised synchronously on the thread that ran the clip operation, after
        /// the base has succeeded.
        /// </summary>
        public event ClipArchiveShareClipNewEventHandler OnClipNewHandler;
        public event ClipArchiveShareClipDeleteEventHandler OnClipDeleteHandler;

        /// <summary>
        /// Write-only: the connection string is used only by the two share handlers.
        /// </summary>
        public string DBConnection { set { m_DBConnection = value; } }

        public Guid[] ClipIDs
        {
            // Copies the keys while holding the lock, so the caller gets a snapshot it can
            // enumerate while clips are added or removed.
            get { lock (m_Clips) { return m_Clips.Keys.ToArray(); } }
        }

        internal override Byte[] i_Command(Int32 _CommandId, Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            switch (_CommandId)
            {
                case (int)enumClipArchiveCommands.ClipsGetShare:
                    return m_CMND_ClipsGetShare(_CmndReqByteArray, ref _RetCode);
                case (int)enumClipArchiveCommands.ClipNewAcknowledgeShare:
                    return m_CMND_ClipNewAcknowledgeShare(_CmndReqByteArray, ref _RetCode);
                default:
                    return base.i_Command(_CommandId, _CmndReqByteArray, ref _RetCode);
            }
        }

        protected override enumRetCodes v_ClipNew(Guid _Id, string _Path, string _Name, Clip.enumClipStatus _Status, Clip.enumClipType _Type,
            long _MarkerTime, string _OriginalLocation, string _Comment, Int32 _PercentComplete,
            Guid _GroupId, string _GroupComment, Guid _FolderId, bool _New)
        {
            enumRetCodes rc = base.v_ClipNew(_Id, _Path, _Name, _Status, _Type, _MarkerTime, _OriginalLocation, _Comment,
                _PercentComplete, _GroupId, _GroupComment, _FolderId, _New);
            if (rc == enumRetCodes.Success && OnClipNewHandler != null) OnClipNewHandler(this, new EventArgsClipNew(_Id));
            return rc;
        }

        protected override enumRetCodes v_ClipCopy(CMND_CLIP_ARCHIVE_REQ_ClipCopy _CmndRequest, ref Guid _ClipId)
        {
            enumRetCodes rc = base.v_ClipCopy(_CmndRequest, ref _ClipId);
            // _ClipId is passed by ref, so the event carries whatever id the base left in it after
            // the copy.
            if (rc == enumRetCodes.Success && OnClipNewHandler != null) OnClipNewHandler(this, new EventArgsClipNew(_ClipId));
            return rc;
        }

        protected override enumRetCodes v_ClipDelete(Guid _ClipId)
        {
            enumRetCodes rc = base.v_ClipDelete(_ClipId);
            if (rc == enumRetCodes.Success && OnClipDeleteHandler != null) OnClipDeleteHandler(this, new EventArgsClipDelete(_ClipId));
            return rc;
        }

        // The share's clips as one user sees them: the user's CloudUserClips rows, paged as ClipsGet (12) does.
        private Byte[] m_CMND_ClipsGetShare(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            Byte[] CmndRepByteArray = null;
            // Stays 1 on every failure path and becomes 0 only once a reply is built; a failure
            // always returns null.
            _RetCode = 1;
            try
            {
                CMND_CLIP_ARCHIVE_SHARE_REQ_ClipsGet CmndReq = new CMND_CLIP_ARCHIVE_SHARE_REQ_ClipsGet(_CmndReqByteArray);
                List<ClipInfo> clips = new List<ClipInfo>();
                using (SqlConnection connection = new SqlConnection(m_DBConnection))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand("SELECT ClipId, New FROM CloudUserClips WHERE ShareId=@ShareId AND UserName=@UserName", connection))
                    {
                        // Ids go in as text because the table keeps them as strings; ClipId is
                        // read back below as a string.
                        cmd.Parameters.AddWithValue("@ShareId", CmndReq.ShareId.ToString());
                        cmd.Parameters.AddWithValue("@UserName", CmndReq.UserName);
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // Rows whose ClipId is not in m_Clips are dropped, so paging counts
                            // only clips that are both in the table and in the archive.
                            lock (m_Clips)
                            {
                                while (reader.Read())
                                {
                                    ClipInfo clipInfo;
                                    // A ClipId that is not a valid Guid string throws
                                    // FormatException, which the catch turns into a failure of the
                                    // whole request.
                                    if (m_Clips.TryGetValue(new Guid((string)reader["ClipId"]), out clipInfo))
                                    {
                                        clipInfo.New = (bool)reader["New"];
                                        clips.Add(clipInfo);
                                    }
                                }
                            }
                        }
                    }
                }
                // Example: 25 matching clips, PrevClipCount 20 and NumberRequested 10 give the
                // last 5, with MoreClips unset. PrevClipCount 25 fails, and so does a user with no
                // clips and PrevClipCount 0, because 0 > 0 is false.
                if (clips.Count > CmndReq.PrevClipCount)
                {
                    CMND_CLIP_ARCHIVE_REPLY_ClipsGet CmndRep = new CMND_CLIP_ARCHIVE_REPLY_ClipsGet();
                    foreach (ClipInfo clipInfo in clips.Skip(CmndReq.PrevClipCount))
                    {
                        CmndRep.AddClipInfo(clipInfo);
                        // MoreClips is set as soon as the page is full, even if that clip was the
                        // last. With 30 clips, 20 already sent and 10 requested, the reply has
                        // MoreClips 1, and the next request fails the range check. A
                        // NumberRequested of 0 still returns one clip.
                        if (CmndRep.Count >= CmndReq.NumberRequested)
                        {
                            CmndRep.MoreClips = 1;
                            break;
                        }
                    }
                    CmndRepByteArray = CmndRep.ToByteArray();
                    _RetCode = 0;
                }
                else
                {
                    m_DiagSendMsg(enumDiagMsgType.Error, string.Format("m_CMND_ClipsGetShare() requested clips = {0} out of range {1}",
                        CmndReq.PrevClipCount, clips.Count));
                }
            }
            catch (Exception exception)
            {
                m_DiagSendMsg(enumDiagMsgType.Error, string.Format("m_CMND_ClipsGetShare() Exception = {0}", exception.Message));
            }
            return CmndRepByteArray;
        }

        // One user has seen these clips of the share: their CloudUserClips rows are no longer new.
        private Byte[] m_CMND_ClipNewAcknowledgeShare(Byte[] _CmndReqByteArray, ref Int32 _RetCode)
        {
            _RetCode = 1;
            try
            {
                CMND_CLIP_ARCHIVE_SHARE_REQ_ClipNewAcknowledge CmndReq = new CMND_CLIP_ARCHIVE_SHARE_REQ_ClipNewAcknowledge(_CmndReqByteArray);
                using (SqlConnection connection = new SqlConnection(m_DBConnection))
                {
                    connection.Open();
                    // Each id gets its own UPDATE, with no transaction. If one throws, the earlier
                    // rows stay acknowledged, no event is posted and the return code stays 1. An
                    // id that matches no row changes nothing and raises no error.
                    foreach (Guid clipId in CmndReq.ClipIDs)
                    {
                        using (SqlCommand cmd = new SqlCommand("UPDATE CloudUserClips SET New = @New WHERE ShareId=@ShareId AND UserName=@UserName AND ClipId=@ClipId", connection))
                        {
                            cmd.Parameters.AddWithValue("@New", false);
                            cmd.Parameters.AddWithValue("@ShareId", CmndReq.ShareId.ToString());
                            cmd.Parameters.AddWithValue("@UserName", CmndReq.UserName);
                            cmd.Parameters.AddWithValue("@ClipId", clipId.ToString());
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                // Posted only after every update has run, with the request's full id list,
                // including ids that matched no row.
                NE_ClipNewAcknowledgeShare ne = new NE_ClipNewAcknowledgeShare(Id, CmndReq.ShareId, CmndReq.UserName, CmndReq.ClipIDs);
                m_NotifierPostEvent(ne.EventId, ne.ToByteArray());
                _RetCode = 0;
            }
            catch (Exception exception)
            {
                m_DiagSendMsg(enumDiagMsgType.Error, string.Format("m_CMND_ClipNewAcknowledgeShare() Exception = {0}", exception.Message));
            }
            // The reply has no body; the outcome is given only through _RetCode.
            return null;
        }
    }
}
