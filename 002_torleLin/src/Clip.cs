using System;
using System.ServiceModel;
using System.IO;
using System.Threading;
using System.Diagnostics;
using _calnoTo;
using _calnoTo.Images;
using _calnoTo.Clip;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.Diagnostics;
using _calnoTo.ReturnCodes;
using _calnoTo.WcfConnection;
using _calnoTo.NotifierEvents;
using WcfConnectionLib.ConnectService;
using WcfConnectionLib.ConnectService.Notifier;

namespace _torleLin
{
  public class Clip : SrcConnection, ISrcImages, ISrcConnection
  {
    #region Variables

    private enum DiagProps
    {
      NUM
    }

    bool m_Shutdown = false;
    Guid m_SrcClipId;
    enumClipType m_Type;
    string m_OriginalLocation;
    long m_MarkerTime;
    string m_Comment;
    string m_GroupComment = string.Empty;
    enumClipStatus m_Status;
    int m_PercentComplete;

    enumPixelFormat m_PixelType;
    int m_WidthMax;
    int m_HeightMax;
    uint m_ImageSizeMax;

    long m_Size;
    string m_Path;
    Guid m_GroupId;
    Guid m_FolderId;
    bool m_New;
    BufferImage2020 m_DefaultImage;

    protected ConnectServiceClip m_ServiceClip = null;

    Diagnostics m_Diag = null;
    int[] m_DiagProps;
    #endregion
    #region Clip Public members

    /// <summary>
    /// Clip Events:
    ///   
    ///     OnClipPercentComplete - 
    ///     clips progress notification
    ///
    ///     OnClipComplete - 
    ///     clip file ready notification
    /// 
    ///     OnClipCommentChange -
    ///     clip comment change notification
    /// 
    /// </summary>
    public event ClipPercentCompleteEventHandler OnClipPercentCompleteHandler;
    public event ClipCompleteEventHandler OnClipCompleteHandler;
    public event ClipCommentChangeEventHandler OnClipCommentChangeHandler;
    public event ClipGroupCommentChangeEventHandler OnClipGroupCommentChangeHandler;
    public event ClipNewAcknowledgeHandler OnClipNewAcknowledgeHandler;
    /// <summary>
    /// Clip construction
    /// </summary>

    internal Clip()
    {    }

    /// <summary>
    /// Clip Public Call Functions:
    /// 
    ///   Shutdown - closes clip operations
    /// 
    ///   Dispose - free memory
    ///   
    /// </summary>
    public void Shutdown()
    {
      string s;
      try
      {
        // This only sets the flag that stops event delivery; the service connection stays open
        // until Disconnect or Dispose.
        m_Shutdown = true;
      }
      catch (Exception e)
      {
        s = String.Format("Clip::Shutdown() catch (Exception e)\n{0}", e.ToString());
        Trace.WriteLine(s);
      }
    }
    public override void Dispose()
    {
      string s;
      try
      {
        // The base class is disposed first. If m_Diag was never set through v_SrcBase_Diagnostics,
        // the call on it throws, and the exception is caught and traced, so nothing after it would
        // run.
        base.Dispose();
        if (m_ServiceClip != null) m_ServiceClip.Dispose();
        m_Diag.Dispose();
      }
      catch (Exception e)
      {
        s = String.Format("Clip::Dispose() catch (Exception e)\n{0}", e.ToString());
        Trace.WriteLine(s);
      }
    }

    /// <summary>
    /// Clip Public Properties:
    /// 
    ///   SrcClipId
    /// 
    ///   Type
    ///   Abort, Backup, HardDisk, Memory
    ///
    ///   MarkerTime
    ///   Local clock ticks at the time of clip marker image (the moment of interest)
    ///     
    ///   OriginalLocation
    ///   (HardDisk, Memory)location clip resided at time of creation
    ///
    ///   Comment
    ///   Comment attached to the clip
    /// 
    ///   Size
    ///   (HardDisk, Memory) size of clip in bytes
    /// 
    ///   Status
    ///   (HardDisk, Memory) Returns pending, complete, or corrupt.
    ///    Memory returns only pending or complete.
    /// 
    ///   StatusText 
    ///   Text description of file status
    /// 
    ///   PixelType
    ///   The maximum pixel type ( Bayer, RGB, RYB, or Mono )
    ///   
    ///   WidthMax
    ///   The maximum width of the clip
    /// 
    ///   HeightMax
    ///   The maximum height of the clip
    ///
    ///   ImageSizeMax
    ///   The maximum size in bytes of any image within the clip
    /// 
    /// </summary>
    #region Clip Public Properties
    /// <summary>
    /// Clip unique id
    /// </summary>
    public Guid SrcClipId
    {
      get { return m_SrcClipId; }
    }

    /// <summary>
    /// Type of clip (Abort, Backup, HardDisk, Memory)
    /// </summary>
    public enumClipType Type
    {
      get { return m_Type; }
    }

    public long MarkerTime
    {
      get { return m_MarkerTime; }
    }

    /// <summary>
    /// Location the clip resides at time of creation 
    /// (HardDisk, Memory)
    /// </summary>
    public string OriginalLocation
    {
      get { return m_OriginalLocation; }
    }

    /// <summary>
    /// Text description of clip
    /// </summary>
    public string Comment
    {
      get { return m_Comment; }
    }

    /// <summary>
    /// Status of file (Complete, Pending, Abort, ErrorExceededSizeLimit, ErrorGeneralFailure)
    /// (HardDisk, Memory)
    /// </summary>
    public enumClipStatus Status
    {
      get
      {
        enumClipStatus sts;

        lock (LockPublicFunction)
        {
          // A non-negative status is masked with 0xF1, so bits 1 to 3 never reach callers; a
          // negative status is returned unchanged, because the mask would drop its sign bit and
          // turn an error into a different value.
          if ((int)m_Status >= 0)
            sts = (m_Status & (enumClipStatus)0xF1);
          else
            sts = m_Status;
        }
        return sts;
      }
    }

    /// <summary>
    /// Text description of clip status 
    /// </summary>
    public string StatusText
    {
      get
      {
        string StatusText;
        // This reads the raw m_Status without the mask and without taking LockPublicFunction, so
        // any status carrying bits 1 to 3 falls to the default text even when Status reports a
        // known value.
        switch (m_Status)
        {
          case enumClipStatus.Abort:
            StatusText = "Abort";
            break;

          case enumClipStatus.ErrorExceededSizeLimit:
            StatusText = "Error: Exceeded size limit";
            break;

          case enumClipStatus.ErrorGeneral:
            StatusText = "Error: General failure";
            break;

          case enumClipStatus.Pending:
            StatusText = "Pending";
            break;

          case enumClipStatus.Complete:
            StatusText = "Complete";
            break;

          default:
            StatusText = "Invalid status";
            break;
        }
        return StatusText;
      }
    }

    /// <summary>
    /// Returns the percent complete
    /// </summary>
    public int PercentComplete
    {
      get { return m_PercentComplete; }
    }

    /// <summary>
    /// Returns the maximum pixel type
    /// </summary>
    public enumPixelFormat PixelType
    {
      get { return m_PixelType; }
    }

    /// <summary>
    /// Returns the maximum width of the clip
    /// </summary>
    public int WidthMax
    {
      get { return m_WidthMax; }
    }

    /// <summary>
    /// Returns the maximum height of the clip
    /// </summary>
    public int HeightMax
    {
      get { return m_HeightMax; }
    }

    /// <summary>
    /// Returns the maximum size in bytes of any image within the clip
    /// </summary>
    public uint ImageSizeMax
    {
      get { return m_ImageSizeMax; }
    }

    /// <summary>
    /// Size of clip in bytes 
    /// (3.5 MB = 3670016; 5.5 MB = 5767168;  8.0 MB = 8388608)
    /// (HardDisk, Memory)
    /// </summary>
    public long Size
    {
      get { return m_Size; }
    }

    /// <summary>
    /// Path to file, includes clip file name
    /// </summary>
    public string Path
    {
      get { return m_Path; }
    }

    /// <summary>
    /// Returns the clip id as a string
    /// </summary>
    public string Name
    {
      get { return this.Id.ToString(); }
    }

    /// <summary>
    /// Group id the clip belongs to
    /// </summary>
    public Guid GroupId
    {
      get { return m_GroupId; }
    }

    /// <summary>
    /// Group Comment attached to the clip
    /// </summary>
    public string GroupComment
    {
      get { return m_GroupComment; }
    }

    /// <summary>
    /// Folder id the clip is inside
    /// </summary>
    public Guid FolderId
    {
      get { return m_FolderId; }
    }

    /// <summary>
    /// Flag indicating this clip has not be viewed
    /// </summary>
    public bool New
    {
      get { return m_New; }
    }

    /// <summary>
    /// Default image is the clip marker image
    /// </summary>
    public BufferImage2020 DefaultImage
    {
      get { return m_DefaultImage; }
    }

    #endregion
    #region NotifierEvent Functions
    /// <summary>
    /// Clip change event function for clip percentage complete
    /// </summary>
    /// <param name="percentComplete">Percent of complete write to clip file</param>
    void e_ClipPercentComplete(Object _Param)
    {
      try
      {
        // Handler exceptions are swallowed so a failing subscriber cannot break the notifier
        // dispatch. After Shutdown() no further notifications are delivered to subscribers.
        if (OnClipPercentCompleteHandler != null && m_Shutdown == false)
          OnClipPercentCompleteHandler(this, (EventArgsClipPercentComplete)_Param);
      }
      catch (Exception)
      { }
    }

    /// <summary>
    /// Clip change event function for clip complete
    /// </summary>
    /// <param name="clipStatus">clip status</param>
    void e_ClipComplete(Object _Param)
    {
      try
      {
        if (OnClipCompleteHandler != null && m_Shutdown == false)
          OnClipCompleteHandler(this, (EventArgsClipComplete)_Param);
      }
      catch (Exception)
      { }
    }

    /// <summary>
    /// Clip change event function for clip comment change
    /// </summary>
    /// <param name="clipComment">clip comment</param>
    void e_ClipCommentChange(Object _Param)
    {
      try
      {
        if (OnClipCommentChangeHandler != null && m_Shutdown == false)
          OnClipCommentChangeHandler(this, (EventArgsClipCommentChange)_Param);
      }
      catch (Exception)
      { }
    }

    /// <summary>
    /// Clip change event function for clip group comment change
    /// </summary>
    /// <param name="clipGroupComment">clip group comment</param>
    void e_ClipGroupCommentChange(Object _Param)
    {
      try
      {
        if (OnClipGroupCommentChangeHandler != null && m_Shutdown == false)
          OnClipGroupCommentChangeHandler(this, (EventArgsClipGroupCommentChange)_Param);
      }
      catch (Exception)
      { }
    }

    /// <summary>
    /// Clip change event function for clip new acknowledge
    /// </summary>
    /// <param name="_Param">clip new acknowledge arguments</param>
    void e_ClipNewAcknowledge(Object _Param)
    {
      try
      {
        // This handler tests SrcConn_Shutdown, while the other notifier handlers test m_Shutdown,
        // so Shutdown() alone does not silence the new-acknowledge event.
        if (OnClipNewAcknowledgeHandler != null && SrcConn_Shutdown == false)
          OnClipNewAcknowledgeHandler(this, (EventArgsClipNewAcknowledge)_Param);
      }
      catch (Exception)
      { }
    }
    #endregion

    /// <summary>
    /// Clip control functions
    /// </summary>
    public override bool Connect(ref enumRetCodes _RetCode)
    {
      	string s;
        bool connect = false;
        _RetCode = enumRetCodes.Failure;

        lock (LockPublicFunction)
        {
            try
            {
                // A shut-down connection is never reopened, and access must have been accepted
                // first. In both cases the method returns false and _RetCode stays
                // RetInternalError.
                if (ConnectionStatus == enumWcfConnectionStatus.NotAllowed)
                    return false;

                if (AccessStatus != enumWcfAccessStatus.Accessible)
                    return false;

                if (m_ServiceClip.Connect() == enumWcfConnectionStatus.Connected)
                {
                    // The connection type is read back from the service before the status event
                    // fires, so listeners see the type that was actually negotiated.
                    m_UpdateWcfConnectionType();
                    i_ConnectionStatusUpdate(enumWcfConnectionStatus.Connected);
                    _RetCode = enumRetCodes.Success;
                    connect = true;
                }
                return connect;
            }
            catch (Exception e)
            {
                s = String.Format("Clip::Connect() Exception = {0}", e.Message);
                Trace.WriteLine(s);
            }
        }

		return connect;
    }

    public override void Disconnect()
    {
      string s;
      int cmndRetCode = (int)enumRetCodes.Success;

      lock (LockPublicFunction)
      {
        try
        {
          if (ConnectionStatus != enumWcfConnectionStatus.NotConnected)
          {
              // A disconnect request goes to the device only while connected; the local channel is
              // closed and the status set to disconnected in every state except already
              // disconnected.
              if (ConnectionStatus == enumWcfConnectionStatus.Connected)
                  m_ServiceClip.Command((int)enumClipCommands.Close, null, ref cmndRetCode);
            m_ServiceClip.Disconnect();
            i_ConnectionStatusUpdate(enumWcfConnectionStatus.NotConnected);
          }
        }
        catch (Exception e)
        {
          s = String.Format("Clip::Disconnect() Exception = {0}", e.Message);
          Trace.WriteLine(s);
        }
      }
    }

    public int BoundariesRequest(ref long _BoundaryUpper, ref long _BoundaryLower, ref bool _BoundaryWrapped)
    {
        string s;
        int RetCode = (int)enumRetCodes.Failure;

        lock (LockPublicFunction)
        {
            // Every device request first checks access and then connection, and throws outside the
            // try block, so these exceptions reach the caller rather than being logged. Transport
            // failures inside the try are only traced, and RetCode keeps its default of
            // RetInternalError.
            if (AccessStatus != enumWcfAccessStatus.Accessible)
                throw new InvalidOperationException("Clip is NOT accessible");

            if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                throw new InvalidOperationException("Clip is NOT connected");

            try
            {
                m_ServiceClip.BoundariesRequest(ref _BoundaryUpper, ref _BoundaryLower, ref _BoundaryWrapped, ref RetCode);
            }
            catch (Exception e)
            {
                s = String.Format("Clip::BoundariesRequest() Exception = {0}", e.Message);
                Trace.WriteLine(s);
            }

            return RetCode;
        }
    }

    /// <summary>
    /// Returns an image from the clip at the specified timestamp. Range
    /// begins at the upper boundary and works back to the corresponding
    /// lower boundary. 
    /// </summary>
    /// <param name="_TimeStamp">Specifies the timestamp of the image.</param>
    /// <param name="_PrevImageId">
    /// Specifies no redundant image data, unless SrcClipId does not 
    /// match actual clip identifier.
    /// </param>
    /// <param name="_RetCode">returns 0 if ok</param>
    /// <returns>returns a BufferImage2020</returns>
    public BufferImage2020 ImageByTime(Int64 _TimeStamp, Int64 _PrevImageId, ref int _RetCode)
    {
        string s;
        byte[] buffer = null;
        MultiBufferImage2020 mb = null;
        BufferImage2020 bf = null;
        _RetCode = (int)enumRetCodes.Failure;

        lock (LockPublicFunction)
        {
            if (AccessStatus != enumWcfAccessStatus.Accessible)
                throw new InvalidOperationException("Clip is NOT accessible");

            if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                throw new InvalidOperationException("Clip is NOT connected");

            try
            {
                // A null result means either an error code or an empty image set; on success only
                // the first image of the returned multi-image buffer is used.
                buffer = m_ServiceClip.ImageByTime(_TimeStamp, _PrevImageId, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    mb = new MultiBufferImage2020(buffer);
                    if (mb.BufferImage2020s.Length > 0)
                    {
                        bf = mb.BufferImage2020s[0];
                    }
                }
            }
            catch (Exception e)
            {
                s = String.Format("Clip::ImageByTime() Exception = {0}", e.Message);
                Trace.WriteLine(s);
            }

            return bf;
        }
    }

    /// <summary>
    /// Anchors to the upper boundary and return an image (_Offset) number of 
    /// images away. Range begins with (_NumImages) images and works back 
    /// to an offset of 0. 
    /// </summary>
    /// <param name="_Offset">Specifies an offset from the upper boundary</param>
    /// <param name="_NumImages">Specifies the number of images that can be returned</param>
    /// <param name="_PrevImageId">
    /// Specifies no redundant image data, unless SrcClipId does not 
    /// match actual clip identifier.
    /// </param>
    /// <param name="_RetCode">returns 0 if ok</param>
    public MultiBufferImage2020 ImageByOffset(int _Offset, int _NumImages, Int64 _PrevImageId, ref int _RetCode)
    {
        string s;
        byte[] buffer = null;
        MultiBufferImage2020 mb = null;
        // This and the next image methods start _RetCode at 1 instead of RetInternalError; the
        // service call overwrites it, so 1 stays only when the call throws.
        _RetCode = 1;

        lock (LockPublicFunction)
        {
            if (AccessStatus != enumWcfAccessStatus.Accessible)
                throw new InvalidOperationException("Clip is NOT accessible");

            if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                throw new InvalidOperationException("Clip is NOT connected");

            try
            {
                // Unlike the single-image methods, the whole multi-image buffer is returned,
                // holding up to _NumImages images counted back from the upper boundary.
                buffer = m_ServiceClip.ImageByOffset(_Offset, _NumImages, _PrevImageId, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    mb = new MultiBufferImage2020(buffer);
                }
            }
            catch (Exception e)
            {
                s = String.Format("Clip::ImageByOffset() Exception = {0}", e.Message);
                Trace.WriteLine(s);
            }

            return mb;
        }
    }

    /// <summary>
    /// Returns the image with the specified image id.
    /// </summary>
    /// <param name="_ImageId">Specifies the id of the image</param>
    /// <param name="_RetCode">returns 0 if ok</param>
    /// <returns>returns a BufferImage2020</returns>
    public BufferImage2020 ImageById(Int64 _ImageId, ref int _RetCode)
    {
        string s;
        byte[] buffer = null;
        MultiBufferImage2020 mb = null;
        BufferImage2020 bf = null;
        _RetCode = 1;

        lock (LockPublicFunction)
        {
            if (AccessStatus != enumWcfAccessStatus.Accessible)
                throw new InvalidOperationException("Clip is NOT accessible");

            if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                throw new InvalidOperationException("Clip is NOT connected");

            try
            {
                buffer = m_ServiceClip.ImageById(_ImageId, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    mb = new MultiBufferImage2020(buffer);
                    if (mb.BufferImage2020s.Length > 0)
                    {
                        bf = mb.BufferImage2020s[0];
                    }
                }
            }
            catch (Exception e)
            {
                s = String.Format("Clip::ImageById() Exception = {0}", e.Message);
                // This path reports through m_Diag instead of Trace, so it throws again if
                // diagnostics were never attached.
                m_Diag.SendMsg(enumDiagMsgType.Error, s);
            }

            return bf;
        }
    }

    /// <summary>
    /// Returns an BufferImage2020 at the upper boundary. 
    /// </summary>
    /// <param name="_RetCode">returns 0 if ok</param>
    /// <returns></returns>
    public BufferImage2020 ImageUpper(ref int _RetCode)
    {
        string s;
        byte[] buffer = null;
        MultiBufferImage2020 mb = null;
        BufferImage2020 bf = null;
        _RetCode = 1;

        lock (LockPublicFunction)
        {
            if (AccessStatus != enumWcfAccessStatus.Accessible)
                throw new InvalidOperationException("Clip is NOT accessible");

            if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                throw new InvalidOperationException("Clip is NOT connected");

            try
            {
                buffer = m_ServiceClip.ImageUpper(ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    mb = new MultiBufferImage2020(buffer);
                    if (mb.BufferImage2020s.Length > 0)
                    {
                        bf = mb.BufferImage2020s[0];
                    }
                }
            }
            catch (Exception e)
            {
                s = String.Format("Clip::ImageUpper() Exception = {0}", e.Message);
                Trace.WriteLine(s);
            }

            return bf;
        }
    }

    /// <summary>
    /// Anchors to the lower boundary and return an image at
    /// the specified offset. The range is limited to a range
    /// starting at the lower boundary and working up to an
    /// offset specified with (_NumImages).
    /// </summary>
    /// <param name="_Offset">Specifies an offset from the lower boundary</param>
    /// <param name="_NumImages">Specifies the number of images that can be returned</param>
    /// <param name="_RetCode"></param>
    /// <returns></returns>
    public BufferImage2020 ImageLower(int _Offset, int _NumImages, ref int _RetCode)
    {
        string s;
        byte[] buffer = null;
        MultiBufferImage2020 mb = null;
        BufferImage2020 bf = null;
        _RetCode = 1;

        lock (LockPublicFunction)
        {
            if (AccessStatus != enumWcfAccessStatus.Accessible)
                throw new InvalidOperationException("Clip is NOT accessible");

            if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                throw new InvalidOperationException("Clip is NOT connected");

            try
            {
                buffer = m_ServiceClip.ImageLower(_Offset, _NumImages, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    mb = new MultiBufferImage2020(buffer);
                    if (mb.BufferImage2020s.Length > 0)
                    {
                        bf = mb.BufferImage2020s[0];
                    }
                }
            }
            catch (Exception e)
            {
                s = String.Format("Clip::ImageLower() Exception = {0}", e.Message);
                Trace.WriteLine(s);
            }

            return bf;
        }
    }

    /// <summary>
    ///  MakeClip - creates a clip from a (HardDisk) clip
    /// 
    ///  _BeginTime may be negative, relative to the current marker time
    ///  _EndTime may be positive, relative to the current marker time
    /// </summary>
    /// <param name="_BeginTime">Specifies the local clock tick at the beginning of the clip</param>
    /// <param name="_EndTime">Specifies the local clock tick an the ending of the clip</param>
    /// <param name="_MarkerTime">Specifies the local clock tick at the time of interest</param>
    /// <param name="_GroupId">Specifies the group the existing clip will join</param>
    /// <param name="_FolderId">Specificies the folder the existing clip will go into</param>
    /// <returns>returns 0 if ok</returns>
    public int MakeClip(long _BeginTime, long _EndTime, long _MarkerTime, Guid _GroupId, Guid _FolderId)
    {
      string s;
      int RetCode = (int)enumRetCodes.Failure;

      lock (LockPublicFunction)
      {
          if (AccessStatus != enumWcfAccessStatus.Accessible)
              throw new InvalidOperationException("Clip is NOT accessible");

          if (ConnectionStatus != enumWcfConnectionStatus.Connected)
              throw new InvalidOperationException("Clip is NOT connected");

          try
          {
              // Begin and end are relative to the marker time: a negative begin goes before the
              // marker. For example, with begin -500, end 300 and marker 10000, the span is 9500
              // to 10300. The device builds the new clip; this call returns only its result code.
              CMND_CLIP_REQ_MakeClip cmnd = new CMND_CLIP_REQ_MakeClip(_BeginTime, _EndTime, _MarkerTime, _GroupId, _FolderId);
              m_ServiceClip.Command((int)cmnd.CommandId, cmnd.ToByteArray(), ref RetCode);
          }
          catch (Exception e)
          {
              s = String.Format("Clip::MakeClip() Exception = {0}", e.Message);
              Trace.WriteLine(s);
          }

          return RetCode;
      }
    }

    /// <summary>
    /// Send command to change the comment
    /// </summary>
    /// <param name="_Comment">Specifies the comment attached to the clip</param>
    /// <returns>returns 0 if ok</returns>
    public int CommentUpdate(string _Comment)
    {
      string s;
      int RetCode = (int)enumRetCodes.Failure;

      lock (LockPublicFunction)
      {
          if (AccessStatus != enumWcfAccessStatus.Accessible)
              throw new InvalidOperationException("Clip is NOT accessible");

          if (ConnectionStatus != enumWcfConnectionStatus.Connected)
              throw new InvalidOperationException("Clip is NOT connected");

          try
          {
              CMND_CLIP_REQ_CommentChange cmnd = new CMND_CLIP_REQ_CommentChange(_Comment);
              m_ServiceClip.Command((int)cmnd.CommandId, cmnd.ToByteArray(), ref RetCode);
          }
          catch (Exception e)
          {
              s = String.Format("Clip::CommentUpdate() Exception = {0}", e.Message);
              Trace.WriteLine(s);
          }

          return RetCode;
      }
    }

    /// <summary>
    /// Send command to change the group comment
    /// </summary>
    /// <param name="_GroupComment">Specifies the comment attached to the clip group</param>
    /// <returns>returns 0 if ok</returns>
    public int GroupCommentUpdate(string _GroupComment)
    {
        string s;
        int RetCode = (int)enumRetCodes.Failure;

        lock (LockPublicFunction)
        {
            if (AccessStatus != enumWcfAccessStatus.Accessible)
                throw new InvalidOperationException("Clip is NOT accessible");

            if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                throw new InvalidOperationException("Clip is NOT connected");

            try
            {
                CMND_CLIP_REQ_GroupCommentChange cmnd = new CMND_CLIP_REQ_GroupCommentChange(_GroupComment);
                m_ServiceClip.Command((int)cmnd.CommandId, cmnd.ToByteArray(), ref RetCode);
            }
            catch (Exception e)
            {
                s = String.Format("Clip::GroupCommentUpdate() Exception = {0}", e.Message);
                Trace.WriteLine(s);
            }

            return RetCode;
        }
    }

    public int GetDataSizeById(Int64 _BeginId, Int64 _EndId, out UInt64 _DataSize, out UInt32 _ImageCnt)
    {
        string s;
        int RetCode = (int)enumRetCodes.Failure;
        byte[] buffer = null;
        _DataSize = 0;
        _ImageCnt = 0;

        lock (LockPublicFunction)
        {
            if (AccessStatus != enumWcfAccessStatus.Accessible)
                throw new InvalidOperationException("Clip is NOT accessible");

            if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                throw new InvalidOperationException("Clip is NOT connected");

            try
            {
                s = String.Format("Clip:GetDataSizeById() _BeginId = {0}, _EndId = {1}", _BeginId, _EndId);
                Trace.WriteLine(s);

                CMND_CLIP_REQ_BufferSizeById ReqBufferSizeById = new CMND_CLIP_REQ_BufferSizeById(_BeginId, _EndId);
                // The reply is parsed only on RetNoError; otherwise both out values stay 0.
                buffer = m_ServiceClip.Command((int)enumClipCommands.BufferSizeByIdGet, ReqBufferSizeById.ToByteArray(), ref RetCode);
                if (RetCode == (int)enumRetCodes.Success)
                {
                    CMND_CLIP_REPLY_BufferSizeById ReplyBufferSizeById = new CMND_CLIP_REPLY_BufferSizeById(buffer);
                    _DataSize = ReplyBufferSizeById.TotalDataSize;
                    _ImageCnt = ReplyBufferSizeById.TotalImageCnt;
                }
            }
            catch (Exception e)
            {
                s = String.Format("Clip::GetDataSizeByTime() Exception = {0}", e.Message);
                Trace.WriteLine(s);
            }

            return RetCode;
        }
    }

    public int GetDataSizeByTime(Int64 _BeginTime, Int64 _EndTime, out UInt64 _DataSize, out UInt32 _ImageCnt)
    {
        string s;
        int RetCode = (int)enumRetCodes.Failure;
        byte[] buffer = null;
        _DataSize = 0;
        _ImageCnt = 0;

        lock (LockPublicFunction)
        {
            if (AccessStatus != enumWcfAccessStatus.Accessible)
                throw new InvalidOperationException("Clip is NOT accessible");

            if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                throw new InvalidOperationException("Clip is NOT connected");

            try
            {
                s = String.Format("Clip:GetDataSizeByTime() _BeginTime = {0}, _EndTime = {1}", _BeginTime, _EndTime);
                Trace.WriteLine(s);

                CMND_CLIP_REQ_BufferSizeByTime ReqBufferSizeByTime = new CMND_CLIP_REQ_BufferSizeByTime(_BeginTime, _EndTime);
                buffer = m_ServiceClip.Command((int)enumClipCommands.BufferSizeByTimeGet, ReqBufferSizeByTime.ToByteArray(), ref RetCode);
                if (RetCode == (int)enumRetCodes.Success)
                {
                    CMND_CLIP_REPLY_BufferSizeByTime ReplyBufferSizeByTime = new CMND_CLIP_REPLY_BufferSizeByTime(buffer);
                    _DataSize = ReplyBufferSizeByTime.TotalDataSize;
                    _ImageCnt = ReplyBufferSizeByTime.TotalImageCnt;
                }
            }
            catch (Exception e)
            {
                s = String.Format("Clip::GetDataSizeByTime() Exception = {0}", e.Message);
                Trace.WriteLine(s);
            }

            return RetCode;
        }
    }

    public int GetImageIdForTime(Int64 _Time, Int64 _PrevImageId, out Int64 _ImageId)
    {
        string s;
        int RetCode = (int)enumRetCodes.Failure;
        byte[] buffer = null;
        _ImageId = 0;

        lock (LockPublicFunction)
        {
            if (AccessStatus != enumWcfAccessStatus.Accessible)
                throw new InvalidOperationException("Clip is NOT accessible");

            if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                throw new InvalidOperationException("Clip is NOT connected");

            try
            {
                CMND_CLIP_REQ_ImageIdForTime ReqImageIdForTime = new CMND_CLIP_REQ_ImageIdForTime(_Time, _PrevImageId);
                // The command id comes from the request object's EventId, not from a fixed enum
                // value as in the two size requests.
                buffer = m_ServiceClip.Command(ReqImageIdForTime.EventId, ReqImageIdForTime.ToByteArray(), ref RetCode);
                if (RetCode == (int)enumRetCodes.Success)
                {
                    CMND_CLIP_REPLY_ImageIdForTime ReplyImageIdForTime = new CMND_CLIP_REPLY_ImageIdForTime(buffer);
                    _ImageId = ReplyImageIdForTime.ImageId;
                }
            }
            catch (Exception e)
            {
                s = String.Format("Clip::GetDataSizeByTime() Exception = {0}", e.Message);
                Trace.WriteLine(s);
            }

            return RetCode;
        }
    }

    public int NewAcknowledge()
    {
      string s;
      int RetCode = (int)enumRetCodes.Failure;

      lock (LockPublicFunction)
      {
          if (AccessStatus != enumWcfAccessStatus.Accessible)
              throw new InvalidOperationException("Clip is NOT accessible");

          if (ConnectionStatus != enumWcfConnectionStatus.Connected)
              throw new InvalidOperationException("Clip is NOT connected");

          try
          {
              // The request goes through a virtual method so a derived type can replace the
              // acknowledge command; the New flag is cleared only when the matching notifier event
              // arrives.
              RetCode = v_CMND_CLIP_REQ_NewAcknowledge();
          }
          catch (Exception e)
          {
              s = String.Format("Clip::NewAcknowledge() Exception = {0}", e.Message);
              Trace.WriteLine(s);
          }

          return RetCode;
      }
    }
    #endregion
    #region Internal Functions
    /// <summary>
    /// Place source into the correct state.
    /// </summary>
    internal void i_SrcConn_Initialize(string _ComputerName, System.Net.IPAddress _IPAddress, int _NetTcpPort, int _HttpPort, enumWcfConnectionType _WcfConnectionType, int _SendTimeout)
    {
      // This stores only the endpoint settings used later when i_Initialize builds the service
      // client; it must run before i_Initialize.
      ComputerName = _ComputerName;
      IPAddress = _IPAddress;
      NetTcpPort = _NetTcpPort;
      HttpPort = _HttpPort;

      DefaultWcfConnectionType = _WcfConnectionType;
      // The current type starts equal to the default and is replaced with the negotiated type
      // after each successful Connect.
      CurrentWcfConnectionType = DefaultWcfConnectionType;

      SendTimeout = _SendTimeout;
    }

    internal bool i_Initialize(ClipInfo _ClipInfo, Guid _SrcClipId, string _Path)
    {
      bool RetCode = false;

      // set defaults
      Id = _ClipInfo.Id;
      m_Type = _ClipInfo.Type;
      m_OriginalLocation = _ClipInfo.OriginalLocation;
      m_MarkerTime = _ClipInfo.MarkerTime;
      m_Comment = _ClipInfo.Comment;
      m_Status = _ClipInfo.Status;
      m_PercentComplete = _ClipInfo.PercentComplete;
      m_PixelType = _ClipInfo.PixelType;
      m_WidthMax = _ClipInfo.MaxWidth;
      m_HeightMax = _ClipInfo.MaxHeight;
      m_ImageSizeMax = _ClipInfo.MaxImageSize;
      m_Size = _ClipInfo.Size;
      m_GroupId = _ClipInfo.GroupId;
      m_GroupComment = _ClipInfo.GroupComment;
      m_FolderId = _ClipInfo.FolderId;
      m_New = _ClipInfo.New;
      m_Path = _Path;
      m_SrcClipId = _SrcClipId;
      // The default image is parsed without throwing; a missing or malformed image leaves
      // DefaultImage null.
      m_DefaultImage = m_DefaultImageGet(_ClipInfo.DefaultImage);

      // Get Wcfconnection service
      m_ServiceClip = new ConnectServiceClip(ComputerName, IPAddress, NetTcpPort, HttpPort, DefaultWcfConnectionType, SendTimeout, Id);

      RetCode = true;

      return RetCode;
    }

    /// <summary>
    /// Any parse failure gives null; callers treat null as no default image.
    /// </summary>
    BufferImage2020 m_DefaultImageGet(byte[] _DefaultImage)
    {
      MultiBufferImage2020 mbi = null;
      BufferImage2020 bf = null;
      try
      {
        mbi = new MultiBufferImage2020(_DefaultImage);
        if (mbi.BufferImage2020s.Length > 0)
        {
          bf = mbi.BufferImage2020s[0];
        }
      }
      catch (Exception)
      {
      }

      return bf;
    }

    internal bool i_ConnectionStatusUpdate(enumWcfConnectionStatus _ConnectionStatus)
    {
      bool RetCode = false;

      // The status-changed event is raised only when the base class reports that the status was
      // updated; the handler runs on its own thread so a slow subscriber never blocks the caller,
      // which may still hold LockPublicFunction.
      if (SrcConn_ConnectionStatusUpdate(_ConnectionStatus))
      {
        Thread NewT = new Thread(e_SrcConn_ConnectionStatusChanged);
        NewT.Start(new EventArgsConnectionStatusChanged(_ConnectionStatus));
      }

      // The method always returns false, whether or not the status changed; callers cannot use the
      // return value to learn that an update happened.
      return RetCode;
    }

    internal void i_AccessStatusUpdate(enumWcfAccessStatus _AccessStatus)
    {
      // As with the connection status, the access event fires only on a reported change and runs
      // on a new thread, so handlers must not assume they run on the calling thread.
      if (SrcConn_AccessStatusUpdate(_AccessStatus))
      {
        Thread NewT = new Thread(e_SrcConn_AccessStatus);
        NewT.Start(new EventArgsAccessStatus(Id, _AccessStatus));
      }
    }

    internal void i_IPAddressUpdate(System.Net.IPAddress _IPAddress)
    {
        // The service is updated only when the address really changes. Equals is called on the
        // current address, so IPAddress must have been set before this runs.
        if (!IPAddress.Equals(_IPAddress))
        {
            IPAddress = _IPAddress;
            if (m_ServiceClip != null)
            {
                m_ServiceClip.IPAddressUpdate(IPAddress, false);
            }
        }
    }

    internal void i_ServiceSendStatusEnable(bool _SendConnectionStatus)
    {
      if (m_ServiceClip != null)
      {
        m_ServiceClip.SendConnectionStatus = _SendConnectionStatus;
      }
    }

    internal void i_ServiceDisconnect()
    {
      if (m_ServiceClip != null) m_ServiceClip.Disconnect();
    }

    internal void i_NotifierEvent(ref EventArgs_NE _NotifierEvent)
    {
      // Notifier events update the cached fields before the event is raised, so a handler that
      // reads this clip's properties sees the new values. Unknown event ids are ignored.
      switch (_NotifierEvent.EventId)
      {
        case (int)enumNotifierEventIDs.ID_ClipPercentComplete:
          {
            NE_ClipPercentComplete ne = new NE_ClipPercentComplete(_NotifierEvent.EventData);
            m_PercentComplete = ne.ClipPercentComplete;
            // Percent-complete and clip-complete handlers run synchronously on the notifier's
            // thread, while the comment and group-comment handlers below each get a new thread. A
            // slow handler here delays the notifier event that follows it.
            e_ClipPercentComplete(new EventArgsClipPercentComplete(m_SrcClipId, ne.ClipId, ne.ClipPercentComplete));
            break;
          }

        case (int)enumNotifierEventIDs.ID_ClipComplete:
          {
            NE_ClipComplete ne = new NE_ClipComplete(_NotifierEvent.EventData);
            m_Status = ne.ClipStatus;
            m_Size = ne.ClipSize;
            m_WidthMax = ne.ClipWidthMax;
            m_HeightMax = ne.ClipHeightMax;
            // If the default image bytes cannot be parsed, DefaultImage becomes null instead of
            // keeping the earlier image.
            m_DefaultImage = m_DefaultImageGet(ne.ClipDefaultImage);
            e_ClipComplete(new EventArgsClipComplete(m_SrcClipId, ne.ClipId, ne.ClipStatus));
            break;
          }

        case (int)enumNotifierEventIDs.ID_ClipCommentChange:
          {
            NE_ClipCommentChange ne = new NE_ClipCommentChange(_NotifierEvent.EventData);
            m_Comment = ne.Comment;
            // Each comment change starts its own thread, so two quick changes may reach handlers
            // in either order; the cached m_Comment always holds the last one received.
            Thread NewT = new Thread(e_ClipCommentChange);
            NewT.Start(new EventArgsClipCommentChange(m_SrcClipId, ne.ClipId, ne.Comment));
            break;
          }

        case (int)enumNotifierEventIDs.ID_ClipGroupCommentChange:
          {
            NE_ClipGroupCommentChange ne = new NE_ClipGroupCommentChange(_NotifierEvent.EventData);
            m_GroupComment = ne.ClipGroupComment;
            Thread NewT = new Thread(e_ClipGroupCommentChange);
            NewT.Start(new EventArgsClipGroupCommentChange(m_SrcClipId, ne.ClipId, ne.ClipGroupComment));
            break;
          }

        // A folder change updates FolderId but raises no event, so subscribers are not told of it.
        case (int)enumNotifierEventIDs.ID_ClipFolderIdChange:
          {
            NE_ClipFolderIdChange ne = new NE_ClipFolderIdChange(_NotifierEvent.EventData);
            m_FolderId = ne.ClipFolderId;
            break;
          }

        case (int)enumNotifierEventIDs.ID_ClipNewAcknowledge:
        	{
        		NE_ClipNewAcknowledge ne = new NE_ClipNewAcknowledge(_NotifierEvent.EventData);
            // The payload is parsed but not used; the event arguments carry Id instead of a clip
            // id taken from the notifier data.
            m_New = false;
            e_ClipNewAcknowledge(new EventArgsClipNewAcknowledge(m_SrcClipId, Id));
            break;
          }

        default: break;
      }
    }

    internal override void v_SrcBase_Diagnostics(Diagnostics _Diagnostics)
    {
      string s;
      try
      {
        base.v_SrcBase_Diagnostics(_Diagnostics);

        m_Diag = _Diagnostics;
        // The array is sized by the enum's NUM member, which is currently zero.
        m_DiagProps = new int[(int)DiagProps.NUM];
        bool diagEnabled = m_Diag.Enabled;
      }
      catch (Exception e)
      {
        s = String.Format("Clip::v_SrcBase_Diagnostics() Exception = {0}", e.Message);
        // If the failure happened before m_Diag was assigned, this call throws out of the catch
        // block.
        m_Diag.SendMsg(enumDiagMsgType.Error, s);
      }
    }

    protected virtual int v_CMND_CLIP_REQ_NewAcknowledge()
    {
      string s;
      int RetCode = (int)enumRetCodes.Failure;

      try
      {
          m_ServiceClip.Command((int)enumClipCommands.NewAcknowledge, null, ref RetCode);
      }
      catch (Exception e)
      {
        s = String.Format("SrcClip::v_CMND_CLIP_REQ_NewAcknowledge() Exception = {0}", e.Message);
        // A failure is reported through diagnostics and RetInternalError is returned; the caller's
        // catch block only sees exceptions thrown by the diagnostics call itself.
        m_Diag.SendMsg(enumDiagMsgType.Error, s);
      }

      return RetCode;
    }

    private void m_UpdateWcfConnectionType()
    {
      try
      {
        if (m_ServiceClip != null)
        {
          CurrentWcfConnectionType = m_ServiceClip.WcfConnectionType;
        }
      }
      catch (Exception)
      {
      }
    }

    #endregion
  }
}
