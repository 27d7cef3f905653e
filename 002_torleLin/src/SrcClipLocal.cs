/*
 * Sends clip archive requests (download, import, and export of clips to a zip file) to the clip
 * archive service, and passes export progress notifications back to subscribers as events. Each
 * public request checks access and connection under LockPublicFunction, builds a command object,
 * serializes it with ToByteArray and hands it to m_ServiceClipArchive.Command, which reports a
 * result through a ref error code. Incoming notifier events go to the base class first. Only those
 * it leaves unhandled are matched against five export event IDs, decoded, filtered by
 * ClipArchiveId and raised on a new thread. Errors are reported through m_Diag, which
 * v_SrcBase_Diagnostics supplies.
 */
using System;
using _calnoTo;
using _calnoTo.ClipArchive;
using WcfConnectionLib.ConnectService.Notifier;
using _calnoTo.NotifierEvents;
using System.Threading;

namespace _torleLin
{
    /// <summary>
    /// Adds the export-to-zip events and the download, import and export requests to SrcClip.
    /// Connection state, the service proxy and the shutdown flag all come from the base class.
    /// </summary>
    public class SrcClipLocal : SrcClip, ISrcClipLocal
    {

        /// <summary>
        /// The field: target puts NonSerialized on the compiler-generated delegate field, so event
        /// subscribers are left out if the object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event ExportClipsZipFileStatusHandler OnExportClipsZipFileStatusHandler;

        [field: NonSerialized]
        public event ExportClipsZipFileAddStatusHandler OnExportClipsZipFileAddStatusHandler;

        [field: NonSerialized]
        public event ExportClipsZipFileAddPercentHandler OnExportClipsZipFileAddPercentHandler;

        [field: NonSerialized]
        public event ExportClipsZipFileCopyStatusHandler OnExportClipsZipFileCopyStatusHandler;

        [field: NonSerialized]
        public event ExportClipsZipFileCopyPercentHandler OnExportClipsZipFileCopyPercentHandler;

        /// <summary>
        /// Stays null until v_SrcBase_Diagnostics assigns it, and is used only to send error
        /// messages.
        /// </summary>
        private Diagnostics m_Diag = null;


        public SrcClipLocal()
            : base()
        {

        }

        #region Event Handlers

        /// <summary>
        /// Runs on the worker thread that m_NE_ExportClipsZipFileStatusHandler starts. The
        /// parameter is object to fit ParameterizedThreadStart, so the cast must match the args
        /// type passed to Start.
        /// </summary>
        private void e_ExportClipsZipFileStatus(object _Param)
        {
            try
            {
                // No event is raised once SrcConn_Shutdown is set. Any exception, including one
                // thrown by a subscriber, is caught and dropped so nothing escapes the worker
                // thread.
                if ((OnExportClipsZipFileStatusHandler != null) && (!SrcConn_Shutdown))
                {
                    OnExportClipsZipFileStatusHandler(this, (EventArgsExportClipsZipFileStatus)_Param);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same pattern as e_ExportClipsZipFileStatus, for per-clip add status.
        /// </summary>
        private void e_ExportClipsZipFileAddStatus(object _Param)
        {
            try
            {
                if ((OnExportClipsZipFileAddStatusHandler != null) && (!SrcConn_Shutdown))
                {
                    OnExportClipsZipFileAddStatusHandler(this, (EventArgsExportClipsZipFileAddStatus)_Param);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same pattern, for per-clip byte progress while a clip is added to the zip.
        /// </summary>
        private void e_ExportClipsZipFileAddPercent(object _Param)
        {
            try
            {
                if ((OnExportClipsZipFileAddPercentHandler != null) && (!SrcConn_Shutdown))
                {
                    OnExportClipsZipFileAddPercentHandler(this, (EventArgsExportClipsZipFileAddPercent)_Param);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same pattern, for the status of the zip file copy.
        /// </summary>
        private void e_ExportClipsZipFileCopyStatus(object _Param)
        {
            try
            {
                if ((OnExportClipsZipFileCopyStatusHandler != null) && (!SrcConn_Shutdown))
                {
                    OnExportClipsZipFileCopyStatusHandler(this, (EventArgsExportClipsZipFileCopyStatus)_Param);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same pattern, for the percentage progress of the zip file copy.
        /// </summary>
        private void e_ExportClipsZipFileCopyPercent(object _Param)
        {
            try
            {
                if ((OnExportClipsZipFileCopyPercentHandler != null) && (!SrcConn_Shutdown))
                {
                    OnExportClipsZipFileCopyPercentHandler(this, (EventArgsExportClipsZipFileCopyPercent)_Param);
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region Public Members
        /// <summary>
        /// Asks the archive to make a clip from the whole of an existing clip (EntireSource),
        /// passing that clip's connection details along with the target group and folder. The two
        /// access and connection checks sit outside the try, so their InvalidOperationException
        /// reaches the caller. Failures inside the try are only logged, and the current err is
        /// returned.
        /// </summary>
        public int ClipDownload(Clip _Clip, Guid _GroupId, Guid _FolderId)
        {
            string s;
            // Starts at 1 and keeps that value if building the request or calling Command throws
            // before Command writes it.
            Int32 err = 1;
            CMND_CLIP_ARCHIVE_REQ_MakeClip c;
            // Serializes this call with the other public requests that share LockPublicFunction,
            // so the status checks and the command are sent as one step.
            lock (LockPublicFunction)
            {
                if (AccessStatus != WcfConnection.enumWcfAccessStatus.Accessible)
                    throw new InvalidOperationException("NOT accessible");
                if (ConnectionStatus != WcfConnection.enumWcfConnectionStatus.Connected)
                    throw new InvalidOperationException("NOT connected");
                try
                {
                    c = new CMND_CLIP_ARCHIVE_REQ_MakeClip(
                        _calnoTo.Clip.enumClipImageSource.Clip,
                        _Clip.Id,
                        _Clip.ComputerName,
                        _Clip.IPAddress,
                        _Clip.CurrentWcfConnectionType,
                        _Clip.HttpPort,
                        _Clip.NetTcpPort,
                        _Clip.SendTimeout,
                        _Clip.Type,
                        0,
                        0,
                        _Clip.MarkerTime,
                        enumMakeClipFlags.EntireSource,
                        _Clip.OriginalLocation,
                        _Clip.Comment,
                        _GroupId,
                        _Clip.GroupComment,
                        _FolderId);

                    // The command ID comes from the enum here, while ClipImport takes it from the
                    // request object's CommandId.
                    m_ServiceClipArchive.Command((int)enumClipArchiveCommands.MakeClip, c.ToByteArray(), ref err);
                }
                catch (Exception e)
                {
                    s = String.Format("ClipDownLoad() Exception = {0}", e.Message);
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
                }
            }

            return err;
        }

        /// <summary>
        /// Sends an import request for a clip named _ClipName, with its type, marker time, comment,
        /// group and folder. The locking, checks, error handling and return value work as in
        /// ClipDownload.
        /// </summary>
        public int ClipImport(string _ClipName, _calnoTo.Clip.enumClipType _ClipType, long _MarkerTime, string _Comment, Guid _GroupId, string _GroupComment, Guid _FolderId)
        {
            string s;
            int err = 1;
            CMND_CLIP_ARCHIVE_REQ_ClipImport c;
            lock (LockPublicFunction)
            {
                if (AccessStatus != WcfConnection.enumWcfAccessStatus.Accessible)
                    throw new InvalidOperationException("NOT accessible");
                if (ConnectionStatus != WcfConnection.enumWcfConnectionStatus.Connected)
                    throw new InvalidOperationException("NOT connected");
                try
                {


                    c = new CMND_CLIP_ARCHIVE_REQ_ClipImport(_ClipName, _ClipType, _MarkerTime, _Comment, _GroupId, _GroupComment, _FolderId);
                    m_ServiceClipArchive.Command(c.CommandId, c.ToByteArray(), ref err);

                }
                catch (Exception ex)
                {
                    s = String.Format("ClipImport() Exception = {0}", ex.Message);
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
                }
            }
            return err;
        }

        /// <summary>
        /// Starts an export of the listed clips into a zip file at _ExportPath/_ExportFileName, and
        /// returns a fresh key to the caller through _Key.
        /// </summary>
        public int ClipsExport(string _ExportPath, string _ExportFileName, Guid[] _ClipIds, ref Guid _Key)
        {
            string s;
            Int32 err = 1;
            CMND_CLIP_ARCHIVE_REQ_ExportClips c;
            lock (LockPublicFunction)
            {
                if (AccessStatus != WcfConnection.enumWcfAccessStatus.Accessible)
                    throw new InvalidOperationException("NOT accessible");
                if (ConnectionStatus != WcfConnection.enumWcfConnectionStatus.Connected)
                    throw new InvalidOperationException("NOT connected");
                try
                {
                    // The key is created before the request is built, so the caller holds it even
                    // if Command later fails. The export notifications below carry a Key that is
                    // copied into each event's args, which lets the caller match progress to this
                    // export.
                    _Key = Guid.NewGuid();
                    c = new CMND_CLIP_ARCHIVE_REQ_ExportClips(_ExportPath, _ExportFileName, _ClipIds, _Key);
                    m_ServiceClipArchive.Command((int)enumClipArchiveCommands.ExportClips, c.ToByteArray(), ref err);
                }
                catch (Exception e)
                {
                    s = String.Format("ClipsExport() Exception = {0}", e.Message);
                    m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
                }
            }

            return err;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Runs the base handling first and then keeps the same Diagnostics object for this class's
        /// own error messages.
        /// </summary>
        internal override void v_SrcBase_Diagnostics(Diagnostics _Diagnostics)
        {
            string s;
            try
            {
                base.v_SrcBase_Diagnostics(_Diagnostics);
                m_Diag = _Diagnostics;

            }
            catch (Exception e)
            {
                s = String.Format("v_SrcBase_Diagnostics() Exception = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
            }
        }

        /// <summary>
        /// Returns true only when the base class handled the event. The five export IDs handled
        /// here leave b false, and unknown IDs are ignored.
        /// </summary>
        protected override bool v_SrcClip_NotifierEvent(ref EventArgs_NE _NotifierEvent)
        {
            string s;
            bool b = false;
            try
            {   
                // The base result is stored in b and also decides whether this class looks at the
                // event at all.
                if (!(b = base.v_SrcClip_NotifierEvent(ref _NotifierEvent)))
                {
                    if (_NotifierEvent.EventId == (int)enumNotifierEventIDs.ID_ExportClipsZipFileStatus)
                        m_NE_ExportClipsZipFileStatusHandler(ref _NotifierEvent);

                    else if (_NotifierEvent.EventId == (int)enumNotifierEventIDs.ID_ExportClipsZipFileAddStatus)
                        m_NE_ExportClipsZipFileAddStatusHandler(ref _NotifierEvent);

                    else if (_NotifierEvent.EventId == (int)enumNotifierEventIDs.ID_ExportClipsZipFileAddPercent)
                        m_NE_ExportClipsZipFileAddPercentHandler(ref _NotifierEvent);

                    else if (_NotifierEvent.EventId == (int)enumNotifierEventIDs.ID_ExportClipsZipFileCopyStatus)
                        m_NE_ExportClipsZipFileCopyStatusHandler(ref _NotifierEvent);

                    else if (_NotifierEvent.EventId == (int)enumNotifierEventIDs.ID_ExportClipsZipFileCopyPercent)
                        m_NE_ExportClipsZipFileCopyPercentHandler(ref _NotifierEvent);
                }

                return b;
            }
            catch (Exception e)
            {
                // This catch also receives decoding exceptions from the m_NE_ handlers, because
                // their payload constructors run outside their own try blocks.
                s = String.Format("SrcClip_NotifierEvent() Event ID = {0}, Exception = {1}", _NotifierEvent.EventId.ToString(), e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
            }
            return b;
        }

          /// <summary>
          /// Decodes the event payload, then ignores it unless it belongs to this source's
          /// ClipArchiveId. A matching event is raised on a new thread, so subscribers do not block
          /// notifier dispatch. Separate threads impose no order, so two quick notifications may
          /// reach subscribers in either order.
          /// </summary>
          private void m_NE_ExportClipsZipFileStatusHandler(ref EventArgs_NE e)
          {
              string s;
              NE_ExportClipsZipFileStatus o = new NE_ExportClipsZipFileStatus(e.EventData);

              try
              {
                  if (o.ClipArchiveId == ClipArchiveId)
                  {
                      Thread t = new Thread(new ParameterizedThreadStart(e_ExportClipsZipFileStatus));
                      // The args carry this object's Id so that subscribers can tell which source
                      // raised the event.
                      t.Start(new EventArgsExportClipsZipFileStatus(Id, o.Key, o.Status));
                  }
              }
              catch (Exception ExceptionRvd)
              {
                  s = String.Format("m_NE_ExportClipsZipFileStatusHandler() Exception = {0}", ExceptionRvd.Message);
                  m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
              }
          }

          /// <summary>
          /// Same flow as m_NE_ExportClipsZipFileStatusHandler. The args also carry the ClipId
          /// being added.
          /// </summary>
          private void m_NE_ExportClipsZipFileAddStatusHandler(ref EventArgs_NE e)
          {
              string s;
              NE_ExportClipsZipFileAddStatus o = new NE_ExportClipsZipFileAddStatus(e.EventData);

              try
              {
                  if (o.ClipArchiveId == ClipArchiveId)
                  {
                      Thread t = new Thread(new ParameterizedThreadStart(e_ExportClipsZipFileAddStatus));
                      // Passes ClipId and Status so each clip in the export can be tracked
                      // separately.
                      t.Start(new EventArgsExportClipsZipFileAddStatus(Id, o.Key, o.ClipId, o.Status));
                  }
              }
              catch (Exception ExceptionRvd)
              {
                  s = String.Format("m_NE_ExportClipsZipFileAddStatusHandler() Exception = {0}", ExceptionRvd.Message);
                  m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
              }
          }

          /// <summary>
          /// Same flow, for byte-level progress of one clip being added to the zip.
          /// </summary>
          private void m_NE_ExportClipsZipFileAddPercentHandler(ref EventArgs_NE e)
          {
              string s;
              NE_ExportClipsZipFileAddPercent o = new NE_ExportClipsZipFileAddPercent(e.EventData);

              try
              {
                  if (o.ClipArchiveId == ClipArchiveId)
                  {
                      Thread t = new Thread(new ParameterizedThreadStart(e_ExportClipsZipFileAddPercent));
                      // Raw byte counts are passed through and no percentage is computed here. For
                      // example, 250 of 1000 bytes would reach subscribers as 250 and 1000.
                      t.Start(new EventArgsExportClipsZipFileAddPercent(Id, o.Key, o.ClipId, o.BytesTransferred, o.TotalBytesToTransfer));
                  }
              }
              catch (Exception ExceptionRvd)
              {
                  s = String.Format("m_NE_ExportClipsZipFileAddPercentHandler() Exception = {0}", ExceptionRvd.Message);
                  m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
              }
          }

          /// <summary>
          /// Same flow, for the status of copying the finished zip file.
          /// </summary>
          private void m_NE_ExportClipsZipFileCopyStatusHandler(ref EventArgs_NE e)
          {
              string s;
              NE_ExportClipsZipFileCopyStatus o = new NE_ExportClipsZipFileCopyStatus(e.EventData);

              try
              {
                  if (o.ClipArchiveId == ClipArchiveId)
                  {
                      Thread t = new Thread(new ParameterizedThreadStart(e_ExportClipsZipFileCopyStatus));
                      t.Start(new EventArgsExportClipsZipFileCopyStatus(Id, o.Key, o.Status));
                  }
              }
              catch (Exception ExceptionRvd)
              {
                  s = String.Format("m_NE_ExportClipsZipFileCopyStatusHandler() Exception = {0}", ExceptionRvd.Message);
                  m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
              }
          }

          /// <summary>
          /// Same flow, for copy progress, which the payload already gives as a percentage.
          /// </summary>
          private void m_NE_ExportClipsZipFileCopyPercentHandler(ref EventArgs_NE e)
          {
              string s;
              NE_ExportClipsZipFileCopyPercent o = new NE_ExportClipsZipFileCopyPercent(e.EventData);

              try
              {
                  if (o.ClipArchiveId == ClipArchiveId)
                  {
                      Thread t = new Thread(new ParameterizedThreadStart(e_ExportClipsZipFileCopyPercent));
                      // Unlike the add-progress event, only the ready-made Percentage is
                      // forwarded, with no byte counts.
                      t.Start(new EventArgsExportClipsZipFileCopyPercent(Id, o.Key, o.Percentage));
                  }
              }
              catch (Exception ExceptionRvd)
              {
                  s = String.Format("m_NE_ExportClipsZipFileCopyPercentHandler() Exception = {0}", ExceptionRvd.Message);
                  m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, s);
              }
          }

        
        #endregion

    }


}
