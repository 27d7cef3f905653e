/*
 * Clip source that sends clip-archive requests through ConnectServiceClipArchive connections. Both
 * public requests take LockPublicFunction and refuse to run unless the base reports the source
 * accessible and connected. Each returns only the result of sending the request; the operation's
 * own result comes back later in a service response. ClipUpload opens its own connection for each
 * call, while ClipImport reuses the inherited m_ServiceClipArchive. The diagnostics object used
 * for connection ids and error messages is supplied through v_SrcBase_Diagnostics.
 */
using System;

using _calnoTo;
using _calnoTo.ReturnCodes;
using _calnoTo.ClipArchive;
using _calnoTo.Diagnostics;
using _calnoTo.WcfConnection;


using _torleLin;

using WcfConnectionLib.ConnectService;

namespace _torleLin
{
    public class SrcClipCloud : SrcClip, ISrcClipCloud
    {
        #region Members
        /// <summary>
        /// Null until v_SrcBase_Diagnostics runs; both requests use it for the connection id or for
        /// error messages.
        /// </summary>
        private Diagnostics m_Diag = null;
        #endregion //Members

        //============================================================
        public SrcClipCloud() 
            : base()
        {
        }  //SrcClipCloud()

        //============================================================
        //
        public int ClipUpload(Clip _Clip, Guid _GroupId, Guid _FolderId)
        {
            int retCode = (int)enumRetCodes.Failure;
            ConnectServiceClipArchive connectServiceClipArchive = null;

            lock (LockPublicFunction)
            {
                // Thrown outside the try, so these reach the caller instead of becoming a Failure
                // code.
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                    throw new System.InvalidOperationException("NOT accessible");
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                    throw new System.InvalidOperationException("NOT connected");
                try
                {
                    //
                    // Actually, we send an asynchronous request
                    // The return code is really the return code to the asynchronous send
                    // The Cmnd_Resp from service will have the actually return code from ClipUpload
                    //
                    retCode = 0;
                    // A separate connection for this upload, created with the source's diagnostic
                    // id.
                    connectServiceClipArchive = new ConnectServiceClipArchive(false, m_Diag.Id);
                    enumWcfConnectionStatus wcfConnectionStatus = connectServiceClipArchive.Connect();
                    if (wcfConnectionStatus == enumWcfConnectionStatus.Connected)
                    {
                        // Bundles the clip id with this source's name, address, connection type,
                        // ports, timeout, archive id and path, plus the target group and folder.
                        CMND_CLIP_ARCHIVE_REQ_ClipUpload Cmnd_Clip_Archive_Req_ClipUpload =
                            new CMND_CLIP_ARCHIVE_REQ_ClipUpload(_Clip.Id, ComputerName, IPAddress, CurrentWcfConnectionType,
                                                                 HttpPort, NetTcpPort, SendTimeout, ClipArchiveId, Path, _GroupId, _FolderId);
                        // Command writes the send result into retCode through ref, replacing the 0
                        // set above.
                        connectServiceClipArchive.Command((int)enumClipArchiveCommands.ClipUpload,
                            Cmnd_Clip_Archive_Req_ClipUpload.ToByteArray(), ref retCode);
                        connectServiceClipArchive.Disconnect();
                    }//if()
                    else
                        retCode = (int)enumRetCodes.Failure;
                    // Disposed whether or not the connection succeeded.
                    connectServiceClipArchive.Dispose();
                }//try
                catch (Exception ex)
                {
                    retCode = (int)enumRetCodes.Failure;
                    string diagMsg = string.Format("ClipUpload() Exception = {0}", ex.Message);
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, diagMsg);
                }
            }//lock
            return retCode;
        }//ClipUpload()

        //============================================================
        //
        public int ClipImport(
            string _ClipName,
            _calnoTo.Clip.enumClipType _ClipType,
            long _MarkerTime,
            string _Comment,

            Guid _GroupId,
            string _GroupComment,

            Guid _FolderId)
        {
            string diagMsg;
            int retCode = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                    throw new System.InvalidOperationException("NOT accessible");
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                    throw new System.InvalidOperationException("NOT connected");
                try
                {
                    //
                    // Actually, we send an asynchronous request
                    // The return code is really the return code to the asynchronous send
                    // The Cmnd_Resp from service will have the actually return code from ClipImport
                    //
                    retCode = 0;
                    CMND_CLIP_ARCHIVE_REQ_ClipImport Cmnd_Clip_Archive_Req_ClipImport =
                        new CMND_CLIP_ARCHIVE_REQ_ClipImport(_ClipName, _ClipType, _MarkerTime, _Comment,
                        _GroupId, _GroupComment, _FolderId);
                    // Sent on the inherited connection instead of a new one; the command id comes
                    // from the request object itself.
                    m_ServiceClipArchive.Command(Cmnd_Clip_Archive_Req_ClipImport.CommandId, Cmnd_Clip_Archive_Req_ClipImport.ToByteArray(), ref retCode);
                }//try
                catch (Exception e)
                {
                    retCode = (int)enumRetCodes.Failure;
                    diagMsg = string.Format("ClipImport() Exception = {0}", e.Message);
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, diagMsg);
                }
            }//lock
            return retCode;
        }//ClipImport()

        //============================================================
        //
        //============================================================
        internal override void v_SrcBase_Diagnostics(Diagnostics _Diagnostics)
        {
            string diagMsg;
            try
            {
                // Base first: if it throws, m_Diag keeps its previous value and the error is
                // reported through that.
                base.v_SrcBase_Diagnostics(_Diagnostics);
                m_Diag = _Diagnostics;
            }//try()
            catch (Exception e)
            {
                diagMsg = string.Format("v_SrcBase_Diagnostics() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, diagMsg);
            }//catch()
        }//v_SrcBase_Diagnostics()

    }//class SrcClipCloud
}//namespace _torleLin
