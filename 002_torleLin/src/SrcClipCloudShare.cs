/*
 * A clip-cloud source for a shared view that tags every archive request and every new clip with
 * this source's Id and a user name. Archive requests are sent as share-specific commands through
 * m_ServiceClipArchive.Command. Notifier events go to the base handler first; only share
 * acknowledgements for this Id and user name are rewrapped as plain acknowledgements and passed to
 * the base acknowledgement handler. The error reporting in each catch uses m_Diag, which is
 * assigned only in v_SrcBase_Diagnostics.
 */
using System;
using _calnoTo;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.ClipArchive;
using _calnoTo.NotifierEvents;
using WcfConnectionLib.ConnectService.Notifier;

namespace _torleLin
{
    public class SrcClipCloudShare: SrcClipCloud
    {
        private Diagnostics m_Diag;
        /// <summary>
        /// Starts empty, so requests and the acknowledgement filter use an empty user name until
        /// SrcClipCloudShare_UserName is set.
        /// </summary>
        private string m_UserName = String.Empty;

        public SrcClipCloudShare()
        {
            // Empty constructor
        }

        internal string SrcClipCloudShare_UserName {
            set { m_UserName = value; }
            get { return m_UserName; }
        }

        internal override void v_SrcBase_Diagnostics(Diagnostics _Diagnostics)
        {
            String Msg;
            try {
                base.v_SrcBase_Diagnostics(_Diagnostics);
                m_Diag = _Diagnostics;
                bool En = m_Diag.Enabled;
            } catch (Exception eX) {
                Msg = String.Format("SrcClipCloudShare::v_SrcBase_Diagnostics() Exception = {0}", eX.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, Msg);
            }
        }

        protected override int v_CMND_CLIP_ARCHIVE_REQ_ClipsGet(int _ClipCtr, int _NumberRequested, ref Byte[] _CmndReplyByteArray)
        {
            String Msg;
            // Starts as Failure, so an exception returns Failure; otherwise the service writes the
            // real status through the ref argument.
            int Status = (int)_calnoTo.ReturnCodes.enumRetCodes.Failure;
            try {
                CMND_CLIP_ARCHIVE_SHARE_REQ_ClipsGet CMND = new CMND_CLIP_ARCHIVE_SHARE_REQ_ClipsGet(Id, m_UserName, _ClipCtr, _NumberRequested);
                // On an exception the caller's reply array is left as it was passed in.
                _CmndReplyByteArray = m_ServiceClipArchive.Command(CMND.EventId, CMND.ToByteArray(), ref Status);
            } catch (Exception eX) {
                Msg = String.Format("SrcClipCloudShare::v_CMND_CLIP_ARCHIVE_REQ_ClipsGet() Exception = {0}", eX.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, Msg);
            }
            return Status;
        }

        protected override int v_CMND_CLIP_ARCHIVE_REQ_NewAcknowledge(Guid[] _ClipIDs)
        {
            String Msg;
            int Status = (int)_calnoTo.ReturnCodes.enumRetCodes.Failure;
            try {
                CMND_CLIP_ARCHIVE_SHARE_REQ_ClipNewAcknowledge CMND = new CMND_CLIP_ARCHIVE_SHARE_REQ_ClipNewAcknowledge(true, Id, m_UserName, _ClipIDs);
                // The reply bytes are discarded; only the status written back by the service is
                // returned.
                m_ServiceClipArchive.Command(CMND.EventId, CMND.ToByteArray(), ref Status);
            } catch (Exception eX) {
                Msg = String.Format("SrcClipCloudShare::v_CMND_CLIP_REQ_NewAcknowledge() Exception = {0}", eX.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, Msg);
            }
            return Status;
        }

        protected override Clip v_SrcClip_ClipNew()
        {
            // Create and set local properties
            String Msg;
            // Stays null if construction or property setting throws, so callers can receive null.
            CloudViewShareClip Clip=null;
            try {
                Clip = new CloudViewShareClip();
                Clip.ShareId = this.Id;
                Clip.UserName = m_UserName;
            } catch (Exception eX) {
                Msg = String.Format("SrcClipCloudShare::v_SrcClip_ClipNew() Exception = {0}", eX.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, Msg);
            }
            return Clip;
        }

        protected override bool v_SrcClip_NotifierEvent(ref EventArgs_NE _NotifierEvent)
        {
            String Msg;
            bool Handled = false;
            try {
                // The base class gets the first chance; this class only looks at events the base
                // did not handle.
                Handled = base.v_SrcClip_NotifierEvent(ref _NotifierEvent);
                if (!Handled) {
                    switch (_NotifierEvent.EventId) {
                        case (int)enumNotifierEventIDs.ID_ClipNewAcknowledgeShare:
                            Handled = m_NE_ClipNewAcknowledgeShare(ref _NotifierEvent);
                            break;
                    }
                }
            } catch (Exception eX) {
                Msg = String.Format("SrcClipCloudShare::v_SrcClip_NotifierEvent() Event ID = {0}, Exception = {1}", 
                    _NotifierEvent.EventId.ToString(), eX.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, Msg);
            }
            return Handled;
        }

        private bool m_NE_ClipNewAcknowledgeShare(ref EventArgs_NE e)
        {
            String Msg;
            bool Handled = false;
            // Built outside the try, so a parse failure is caught and reported by
            // v_SrcClip_NotifierEvent rather than here.
            NE_ClipNewAcknowledgeShare NE = new NE_ClipNewAcknowledgeShare(e.EventData);
            try {
                // Both must match; an acknowledgement for the same share but another user is
                // ignored.
                if ((NE.ShareId == this.Id) && (NE.UserName == m_UserName)) {
                    // Rewrapped as an ordinary acknowledgement so the base handler processes it
                    // like one for a non-shared source.
                    NE_ClipNewAcknowledge NE_CNA = new NE_ClipNewAcknowledge(NE.ClipArchiveId, NE.ClipIDs);
                    EventArgs_NE NE_Ev = new EventArgs_NE(NE_CNA.EventId, NE_CNA.ToByteArray());
                    m_NE_ClipNewAcknowledgeHandler(ref NE_Ev);
                }
            } catch (Exception eX) {
                Msg = String.Format("SrcClipCloudShare::m_NE_ClipNewAcknowledgeShare() Exception = {0}", eX.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, Msg);
            }
            // Stays false even when the event was forwarded, so v_SrcClip_NotifierEvent reports
            // this event as unhandled.
            return Handled;
        }
    }
}
