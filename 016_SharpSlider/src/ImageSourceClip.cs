/*
 * Presents a stored clip, obtained from an ISrcClip by id, as an ImageSource whose images can be
 * read ahead into a local buffer and then served by offset or by timestamp. v_Configure fetches
 * the clip and hooks its access and connection events, which, like v_Configure itself, set the
 * Connect wait object; v_Connect then connects the clip and, on success, publishes availability,
 * counts the images in the clip's boundaries and raises the connected event. Each
 * v_BufferImageRequest call fetches the next few images after m_BufferImageId, stores them in
 * m_ImageIndexLookup by image id and appends their timestamps to m_ImageTimestampLookup, while
 * m_BufferImageCntAdjust times the fetches to choose how many images to ask for per call. The
 * i_BufferRequest methods read that buffer and move m_CurrRequestedId, and both collections are
 * guarded by locking m_ImageIndexLookup. v_Release disconnects, clears the buffer and hands the
 * clip back with the key received from GetClip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _calnoTo;
using _calnoTo.Images;

using ClipSharpView;

using Diagnostics = _calnoTo.Diagnostics;
using ReturnCodes = _calnoTo.ReturnCodes;

using _torleLin;

namespace SharpSlider
{
    /// <summary>
    /// Each override wraps its body in a try/catch that reports exceptions through m_DiagSendMsg
    /// and then returns whatever its result variable held at that point.
    /// </summary>
    internal class ImageSourceClip : ImageSource
    {
        /// <summary>
        /// Diagnostic property ids for this class; they start at 5 and count up by one from
        /// DP_IMAGE_CNT = 6, and v_DiagPropsCreate adds its properties in this same order.
        /// </summary>
        internal enum DP_ImageSourceClip
        {
            /// <summary>
            /// A blank property, added first in v_DiagPropsCreate with a space as both name and
            /// value.
            /// </summary>
            DP_Blank1               = 5,
            DP_IMAGE_CNT            = 6,
            DP_BUFFERING,
            DP_BUFFER_PERCENT_COMPLETE,
            DP_ICA_IMAGECNT_REQUEST,
            DP_ICA_IMAGECNT_FOUND,
            DP_ICA_DATA_RATE,
            NUM_DIAG_PROPS					// This MUST be the LAST entry
        }

        // Private data
        private ISrcClip					m_SrcClip		= null;
        /// <summary>
        /// The clip returned by GetClip in v_Configure; it stays null when that call fails, and
        /// v_Connect and v_Release check for that, while MarkerTime and v_MakeClip read it
        /// directly.
        /// </summary>
        private Clip						m_Clip			= null;
        /// <summary>
        /// Key returned with the clip by GetClip and passed back to ReleaseClip, along with Id, in
        /// v_Release.
        /// </summary>
        private Guid						m_Key			= Guid.Empty;

        /// <summary>
        /// Set only through the Buffering property; while false, the offset requests report
        /// DoesNotExistInBuffer and v_BufferImageAdd stores nothing.
        /// </summary>
        private bool						m_Buffering		= false;
        /// <summary>
        /// Highest buffer fill percentage published so far; -1 after construction or i_BufferReset,
        /// so the first computed value, even 0, is larger and gets published. At 100,
        /// v_BufferImageRequest stops fetching.
        /// </summary>
        private int							m_BufferPercentComplete = -1;

        /// <summary>
        /// Buffered images keyed by image id. The dictionary object doubles as the lock for itself
        /// and for m_ImageTimestampLookup.
        /// </summary>
        private Dictionary<long, BufferImage2020> m_ImageIndexLookup;
        /// <summary>
        /// Timestamps of images fetched by v_BufferImageRequest, in fetch order.
        /// m_BufferIndexForTimeStamp searches it by position and expects ascending timestamps;
        /// i_BufferRequestByTime then uses the found position as a key into m_ImageIndexLookup.
        /// </summary>
        private List<UInt64>				m_ImageTimestampLookup;
        /// <summary>
        /// Id of the last image stored by v_BufferImageRequest, 0 before any; it is where the next
        /// fetch starts and the numerator of the fill percentage.
        /// </summary>
        private long						m_BufferImageId = 0;
        /// <summary>
        /// Number of images in the clip's boundaries, set by m_InitImageCount once the source
        /// becomes available, and the divisor basis of the buffer fill percentage.
        /// </summary>
        private uint						m_ImageCount = 0;


        // Combined Requests for more efficient buffering
        // First, we need to determine an optimal number of combined requests (e.g. 1 --> 250)
        // The goal is to maximize the frame transfer rate
        private int							m_ICA_RequestLimit = 15;
        /// <summary>
        /// Requests timed so far in the current round of m_BufferImageCntAdjust; it runs from 1 up
        /// to m_ICA_RequestLimit and drops back to 0 once the round is totalled.
        /// </summary>
        private int							m_ICA_RequestCnt = 0;
        /// <summary>
        /// One row per timed request in a round, column 0 for elapsed milliseconds and column 1 for
        /// bytes; its 15 rows match the request limit of 15, since the row written is the request
        /// count minus one.
        /// </summary>
        private int[,]						m_ICA_Requests = new int[15, 2];

        // These are constants that are only indices for request columns
        private int							m_ICA_Requests_DeltaMSec = 0;
        private int							m_ICA_Requests_DataSizeBytes = 1;

        /// <summary>
        /// Images-per-request value with the best measured rate so far; 0 at start, which points at
        /// the all-zero row 0 of m_ICA_Table, so any nonzero first rate counts as an improvement.
        /// </summary>
        private int							m_ICA_ImageCntPass = 0;
        /// <summary>
        /// Number of images asked for per fetch, which also selects the m_ICA_Table row a finished
        /// round is added to; it starts at 1 and rises by one per improving round up to
        /// m_ICA_ImageCntLimit.
        /// </summary>
        private int							m_ICA_ImageCntRequest = 1;
        /// <summary>
        /// Largest images-per-request value tried; reaching it with an improving rate ends the
        /// search. It has to stay below the 20 rows of m_ICA_Table.
        /// </summary>
        private int							m_ICA_ImageCntLimit = 4;

        /// <summary>
        /// True once the search has settled; later rounds still add into the chosen row and publish
        /// its rate, but no longer change the count.
        /// </summary>
        private bool						m_ICA_ImageCntFound = false;

        /// <summary>
        /// Rows indexed by images-per-request, each accumulating total bytes (column 0) and total
        /// milliseconds (column 1) over every finished round at that count; i_BufferReset zeroes
        /// it.
        /// </summary>
        private int[,]						m_ICA_Table = new int[20,2];

        // These are constant that are only indeces for table columns
        private int							m_ICA_Table_DataSize  = 0;
        private int							m_ICA_Table_DeltaMSec = 1;



        /// <summary>
        /// Registers the source clip with the viewer under the given id; the clip object itself is
        /// only fetched later, in v_Configure.
        /// </summary>
        public ImageSourceClip(ISrcClip _SrcClip, 
                    Guid _Id, 
                    ClipViewer _Viewer, 
                    bool _DiagEnable, 
                    double _DiagParentId) : base(_Id, _Viewer, _DiagEnable, _DiagParentId)
        {
            // m_ImageIndexLookup is assigned only here in this class, so every lock taken on it
            // refers to the same object.
            m_ImageIndexLookup = new Dictionary<long, BufferImage2020>();
            m_ImageTimestampLookup = new List<UInt64>();

            m_SrcClip = _SrcClip;
            ((ClipViewer)m_Viewer).AddClip(m_SrcClip, _Id, m_DiagnosticsEnabled, m_DiagId);
            m_ImageSourceType = enumImageSourceType.Clip;
            m_DiagSetProperty((int)DP_ImageSource.DP_TYPE, m_ImageSourceType.ToString());
        }

        #region Event Handlers
        /// <summary>
        /// Unless the source is being released, logs the clip's new access status and sets the
        /// Connect wait object.
        /// </summary>
        void m_OnClip_AccessStatusHandler(object Sender, _torleLin.EventArgsAccessStatus e)
        {
            try
            {
                // m_Release is set at the start of v_Release, so events arriving during or after
                // release are ignored.
                if (false == m_Release)
                {
                    string Buffer = string.Format("m_OnClip_AccessStatusHandler() Status = {0}", e.AccessStatus.ToString());
                    m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, Buffer, false);

                    m_ConnectWO[(int)enumConnectEvents.Connect].Set();
                }
            }
            catch (Exception ex)
            {
                string Buffer = string.Format("m_OnClip_AccessStatusHandler() EXCEPTION = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
        }

        /// <summary>
        /// Same steps as the access handler, for connection status changes; both feed the same
        /// Connect wait object.
        /// </summary>
        void m_OnClip_ConnectionStatusChangedHandler(object Sender, _torleLin.EventArgsConnectionStatusChanged e)
        {
            try
            {
                if (false == m_Release)
                {
                    string Buffer = string.Format("m_OnClip_ConnectionStatusChangedHandler() Status = {0}", e.ConnectionStatus.ToString());
                    m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, Buffer, false);

                    m_ConnectWO[(int)enumConnectEvents.Connect].Set();
                }
            }
            catch (Exception ex)
            {
                string Buffer = string.Format("m_OnClip_ConnectionStatusChangedHandler() EXCEPTION = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
        }
        #endregion Event Handlers

        #region Class Properties
        /// <summary>
        /// Turning buffering on or off goes through m_BufferingEnable, which also resets the
        /// per-request image count to 1 on each real change.
        /// </summary>
        public bool Buffering
        {
            get { return m_Buffering; }
            set { m_BufferingEnable(value); }
        }

        /// <summary>
        /// Read directly from the clip, so it needs a successful v_Configure first.
        /// </summary>
        public long MarkerTime
        {
            get { return m_Clip.MarkerTime; }
        }
        #endregion Class Properties

        //****************************************************************************************
        //****************************************************************************************
        //****************************************************************************************
        #region Buffering Methods

        // WARNING!!!
        // ALL the "ByOffset" methods assume that the "CurrRequestID" is the NEXT requested ID
        // The only "ByTime" method does NOT move the "CurrRequestID" forward or back

        //****************************************************************************************
        // This method works with the Buffering Image Set, a sub-group of the User Range,
        // to retrieve a BufferImage
        //****************************************************************************************
        internal BufferImage2020 i_BufferRequestByOffsetSingle(int _RequestedOffset, ref int _RetCode)
        {
            // Returns null, with DoesNotExistInBuffer, when buffering is off or id
            // m_CurrRequestedId + _RequestedOffset is not buffered; with m_CurrRequestedId 10 and
            // offset 1 it looks up id 11. The image is returned even when its own RetCode is not
            // Success, but then m_CurrRequestedId stays put.
            BufferImage2020 ReadImg = null;

            try
            {
                // Failure remains in _RetCode only if an exception interrupts the lookup.
                _RetCode = (int)ReturnCodes.enumRetCodes.Failure;
                long NextRequestedIdx = m_CurrRequestedId + _RequestedOffset;

                lock(m_ImageIndexLookup)
                {
                    // Both conditions are checked under the lock, so a fetch that also locks
                    // cannot add or remove the entry between the check and the read.
                    if ((true == m_Buffering) &&
                        (true == m_ImageIndexLookup.ContainsKey(NextRequestedIdx)))
                    {
                        ReadImg = m_ImageIndexLookup[NextRequestedIdx];
                        _RetCode = (int)ReadImg.RetCode;
                        if ((int)ReturnCodes.enumRetCodes.Success == _RetCode)
                            m_CurrRequestedId = ReadImg.ImageId;
                    }

                    else
                        _RetCode = (int)ReturnCodes.enumRetCodes.DoesNotExistInBuffer;
                }
            }
            catch (Exception ex)
            {
                string Buffer = string.Format("i_RequestByOffsetSingle() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
            return ReadImg;
        }

        //************************************************************************************
        // This method works with the Buffering Image Set, a sub-group of the User Range,
        // to retrieve a BufferImage as well as ANY Intermediate Images
        //************************************************************************************
        internal void i_BufferRequestByOffsetMulti(int _RequestedOffset, ref int _RetCode)
        {
            // Same lookup as i_BufferRequestByOffsetSingle, but the image is appended to the base
            // class's m_ImageList instead of returned; it is appended whatever its RetCode, while
            // m_CurrRequestedId advances only on Success.
            BufferImage2020		ReqBufferImage = null;

            try
            {
                _RetCode = (int)ReturnCodes.enumRetCodes.Failure;
                long NextRequestedIdx = m_CurrRequestedId + _RequestedOffset;

                lock(m_ImageIndexLookup)
                {
                    if ((true == m_Buffering) &&
                        (true == m_ImageIndexLookup.ContainsKey(NextRequestedIdx)))
                    {
                        ReqBufferImage = m_ImageIndexLookup[NextRequestedIdx];
                        // The list lock is taken inside the buffer lock; other code holding both
                        // should take them in the same order.
                        lock(m_ImageList)
                        {
                            m_ImageList.Add(ReqBufferImage);
                        }
                        _RetCode = (int)ReqBufferImage.RetCode;
                        if ((int)ReturnCodes.enumRetCodes.Success == _RetCode)
                            m_CurrRequestedId = ReqBufferImage.ImageId;
                    }

                    else
                        _RetCode = (int)ReturnCodes.enumRetCodes.DoesNotExistInBuffer;
                }
            }
            catch (Exception ex)
            {
                string Buffer = string.Format("i_RequestByOffsetMulti() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
        }

        //************************************************************************************
        // This method RETURNS the BufferImage corresponding to the User Requested TimeStamp
        //************************************************************************************
        internal BufferImage2020 i_BufferRequestByTime(UInt64 _RequestTime, ref int _RetCode)
        {
            // Finds the buffered image at or just before _RequestTime, using m_CurrRequestedId as
            // the starting position for the search; times outside the buffered range become
            // DoesNotExistInBuffer, and any other failure code from the search comes back with a
            // null image.
            UInt32 _CurrIndex = 0;
            BufferImage2020 ReadImg = null;

            try
            {
                // The search does not move m_CurrRequestedId; only an RC_OK image found below
                // does. It reads the timestamp list under the lock its writers take.
                lock(m_ImageIndexLookup)
                {
                    _RetCode = m_BufferIndexForTimeStamp(_RequestTime, (UInt32)m_CurrRequestedId, ref _CurrIndex);
                }

                // If the Available Images found use them
                if ((int)ReturnCodes.enumRetCodes.Success == _RetCode)
                {
                    lock(m_ImageIndexLookup)
                    {
                        // The list position found is used directly as the image-id key, so this
                        // lookup relies on each buffered image's id matching its position in
                        // m_ImageTimestampLookup.
                        ReadImg = m_ImageIndexLookup[(int)_CurrIndex];
                        _RetCode = (int)ReadImg.RetCode;
                        if ((int)ReturnCodes.enumRetCodes.Success == _RetCode)
                            m_CurrRequestedId = ReadImg.ImageId;
                    }
                }

                // If there are not enough available images (the search reports a time before or
                // after the buffered ones), the manager falls back to a request to the device
                else if (((int)ReturnCodes.enumRetCodes.TooFarInPast == _RetCode) || ((int)ReturnCodes.enumRetCodes.TooFarInFuture == _RetCode))
                {
                    _RetCode = (int)ReturnCodes.enumRetCodes.DoesNotExistInBuffer;
                }
            }
            catch (Exception ex)
            {
                string Buffer = string.Format("i_BufferRequestByTime() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
            return ReadImg;
        }

        //************************************************************************************
        // This method clears the Image table and
        // sets the appropriate index back to square one
        // PLUS it resets some matching diagnostic properties
        //************************************************************************************
        internal void i_BufferReset()
        {
            // Empties the buffer and restarts the images-per-request search from 1, all under the
            // buffer lock, so readers taking the same lock never see the collections half cleared.
            try
            {
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, "i_BufferReset() called", false);

                lock(m_ImageIndexLookup)
                {
                    // Each buffered image is cleared before the dictionary is emptied; see
                    // m_ImageLookupClear.
                    m_ImageLookupClear();
                    m_ImageTimestampLookup.Clear();
                    // With the id back at 0, the next fetch starts again from id 0 and the fill
                    // percentage reads 0.
                    m_BufferImageId = 0;
                    m_BufferPercentComplete = -1;
                    // m_ICA_Requests itself is not cleared: with the count at 0, all 15 of its
                    // rows are rewritten before the next round is totalled.
                    m_ICA_RequestCnt = 0;
                    m_ICA_ImageCntPass = 0;
                    m_ICA_ImageCntRequest = 1;
                    m_ICA_ImageCntFound = false;
                    // Zeroes every row, including row 0 that m_ICA_ImageCntPass now points at, so
                    // the first round after a reset compares against a rate of 0.
                    for (int i=0; i<m_ICA_Table.GetLength(0); i++)
                    {
                        m_ICA_Table[i, m_ICA_Table_DataSize] = 0;
                        m_ICA_Table[i, m_ICA_Table_DeltaMSec] = 0;
                    }

                    m_DiagSetProperty((int)DP_ImageSourceClip.DP_BUFFER_PERCENT_COMPLETE, m_BufferPercentComplete);
                    m_DiagSetProperty((int)DP_ImageSourceClip.DP_ICA_IMAGECNT_REQUEST, m_ICA_ImageCntRequest);
                    m_DiagSetProperty((int)DP_ImageSourceClip.DP_ICA_IMAGECNT_FOUND, m_ICA_ImageCntFound.ToString());
                }
            }
            catch (Exception ex)
            {
                string Buffer = string.Format("i_BufferReset() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
        }
        #endregion Buffering Methods
        //****************************************************************************************
        //****************************************************************************************
        //****************************************************************************************
        #region Virtual Methods

        // Parent HAS a Pure Virtual called by its constructor
        internal override bool v_Configure()
        {
            bool Ret = false;

            try
            {
                // GetClip returns the clip for this source's Id plus its release key; a null clip
                // leaves m_Clip null and makes this method return false without hooking any
                // events.
                m_Clip = m_SrcClip.GetClip(Id, out m_Key);
                if (null != m_Clip)
                {
                    // From here on the base class's generic m_ImageSource reference is this same
                    // clip, and the buffering, boundary and clip-making calls go through it.
                    m_ImageSource = m_Clip;

                    // Both handlers only log and set the Connect wait object.
                    m_Clip.OnAccessStatusHandler += new _torleLin.AccessStatusEventHandler(m_OnClip_AccessStatusHandler);
                    m_Clip.OnConnectionStatusChangedHandler += new _torleLin.ConnectionStatusChangedEventHandler(m_OnClip_ConnectionStatusChangedHandler);

                    // Passes the clip's maximum image dimensions to the viewer.
                    m_Viewer.SetMaxWidthHeight(m_Clip.WidthMax, m_Clip.HeightMax);

                    // Setting the Connect wait object here does not depend on either status event
                    // having arrived.
                    m_ConnectWO[(int)enumConnectEvents.Connect].Set();
                    Ret = true;
                }
            }
            catch (Exception ex)
            {
                string Buffer = string.Format("v_Configure() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
            return Ret;
        }

        internal override bool v_Connect()
        {
            // Connects only when the clip is accessible, allows connection and is not yet
            // connected, and returns true only if Connect succeeds; an already connected clip
            // returns false without changing availability, and an inaccessible one is marked
            // unavailable.
            string Buffer = "";
   
            bool						Ret = false;
            ReturnCodes.enumRetCodes	RetCode = ReturnCodes.enumRetCodes.Failure;

            // At this point we haven't received any Events that connection has been established
            // Just like Cameras we MUST wait until we get an event that indicates we are connected
            // OR we timeout
            try
            {
                // With no clip, as after a failed v_Configure, nothing is attempted and false is
                // returned.
                if (null != m_Clip)
                {
                    if (true == m_Clip.IsAccessible)
                    {
                        if ((true == m_Clip.IsConnectionAllowed) && (false == m_Clip.IsConnected))
                        {
                            Ret = m_Clip.Connect(ref RetCode);
                            if (true == Ret)
                            {
                                // Success publishes availability and, through m_IsAvailableUpdate,
                                // counts the images and raises the connected event.
                                m_IsAvailableUpdate(true);
                            }
                            else
                            {
                                Buffer = string.Format("v_Connect() Clip.Connect() Ret = {0}", Ret);
                                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, false);
                            }
                        }
                    }
                    else
                        m_IsAvailableUpdate(false);
                }
            }
            catch (Exception ex)
            {
                Buffer = string.Format("v_Connect() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
            return Ret;
        }

        // Parent HAS a Pure Virtual called by its constructor
        // MUST be called by IMAGESOURCE
        internal override void v_Release()
        {
            try
            {
                // Set first, so status events raised from here on are ignored by the handlers.
                m_Release = true;

                // m_Clip can be null after a failed v_Configure, in which case there is nothing to
                // disconnect.
                if ((null != m_Clip) && (true == m_Clip.IsAccessible) && (true == m_Clip.IsConnected))
                    m_Clip.Disconnect();

                // Release Frame Locks PRIOR to calling the Parent which actually releases the actual images
                m_ImageLookupClear();
                base.v_Release();

                // This is done BOTH for USER requested release AND system released collections
                m_SrcClip.ReleaseClip(Id, m_Key);
            }
            catch (Exception ex)
            {
                string Buffer = string.Format("v_Release() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
        }

        internal override int v_MakeClip(long BeginTime, long EndTime, long MarkerTime, Guid _GroupId)
        {
            // Makes a new clip from the given time span and marker in the same folder as this clip
            // by delegating to the underlying source; Failure is returned if that throws.
            int Ret = (int)ReturnCodes.enumRetCodes.Failure;

            try
            {
                Ret = m_ImageSource.MakeClip(BeginTime, EndTime, MarkerTime, _GroupId, m_Clip.FolderId);
            }
            catch (Exception ex)
            {
                string Buffer = string.Format("i_MakeClip() Exception = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
            return Ret;
        }

        //************************************************************************************
        //************************************************************************************
        //************************************************************************************
        internal override int v_BufferImageRequest(ref int _BufferPercentComplete)
        {
            // Fetches the next batch of images into the buffer and reports progress;
            // _BufferPercentComplete is set on every call, even when nothing is fetched, while the
            // return value is the code of the last image in the batch, the fetch's failure code,
            // or Failure when the buffer is already at 100 percent.
            string					Buffer = "";
            int						Ret = (int)ReturnCodes.enumRetCodes.Failure;
            MultiBufferImage2020	MultiBufferImage = null;
            BufferImage2020			BufferItem = null;

            try
            {
                // At 100 percent nothing more is fetched; i_BufferReset sets the value back to -1.
                if (m_BufferPercentComplete != 100)
                {
                    int i=0;
                    UInt64 StartRequestCount, StopRequestCount;

                    // Start timing how long it takes to fill this request
                    QueryPerformanceCounter(out StartRequestCount);

                    // only request the number of images that the adjuster is determining
                    MultiBufferImage = m_ImageSource.ImageByOffset(1, m_ICA_ImageCntRequest, m_BufferImageId, ref Ret);
                    // The two counter readings bracket only the ImageByOffset call, so the
                    // measured time excludes storing the images.
                    QueryPerformanceCounter(out StopRequestCount);

                    if ((int)ReturnCodes.enumRetCodes.Success == Ret)
                    {
                        // This method adjusts the number of requested images until the optimal
                        // number is found
                        m_BufferImageCntAdjust(StartRequestCount, StopRequestCount, MultiBufferImage.DataSize);

                        // Images with a failing RetCode are logged and skipped, leaving
                        // m_BufferImageId at the last good id, so the next fetch begins after that
                        // id.
                        for (i=0; i<MultiBufferImage.BufferImage2020s.Length; i++)
                        {
                            BufferItem = MultiBufferImage.BufferImage2020s[i];
                            Ret = (int)BufferItem.RetCode;
                            if ((int)ReturnCodes.enumRetCodes.Success == Ret)
                            {
                                m_BufferImageId = BufferItem.ImageId;
                                // m_ImageIndexLookup and the timestamp list are written here under
                                // the same lock that the request methods take on them.
                                lock(m_ImageIndexLookup)
                                {
                                    // Indexer assignment replaces any earlier image with the same
                                    // id, while the timestamp is appended regardless, so a
                                    // repeated id adds a second timestamp entry.
                                    m_ImageIndexLookup[m_BufferImageId] = BufferItem;
                                    m_ImageTimestampLookup.Add(BufferItem.Image.Timestamp);
                                }
                            }
                            else
                            {
                                Buffer = string.Format("v_BufferImageRequest() ImageId = {0}, RetCode = {1}", BufferItem.ImageId, Ret);
                                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, false);
                            }
                        }
                    }
                    else
                    {
                        Buffer = string.Format("v_BufferImageRequest() ImageId = {0}, RetCode = {1}", m_BufferImageId, Ret);
                        m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, false);
                    }
                }

                // With m_ImageCount 101 and m_BufferImageId 50 the percentage is 50 / 100 * 100 =
                // 50; id 100 gives 100, which stops further fetches. An id of 0 is reported as 0
                // without dividing.
                if (0 == m_BufferImageId)
                    _BufferPercentComplete = 0;
                else
                    _BufferPercentComplete = (int)(((double)m_BufferImageId / (m_ImageCount - 1u)) * 100);

                // Only an increase is stored and published, so m_BufferPercentComplete does not go
                // down until i_BufferReset.
                if (_BufferPercentComplete > m_BufferPercentComplete)
                {
                    m_BufferPercentComplete = _BufferPercentComplete;
                    m_DiagSetProperty((int)DP_ImageSourceClip.DP_BUFFER_PERCENT_COMPLETE, m_BufferPercentComplete);
                }
            }
            catch (Exception ex)
            {
                Buffer = string.Format("v_BufferImageRequest() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
            return Ret;
        }

        //************************************************************************************
        //************************************************************************************
        //************************************************************************************
        private void m_BufferImageCntAdjust(UInt64 _StartRequestCount, UInt64 _StopRequestCount, int _RequestDataSizeBytes)
        {
            // Records the time and size of each fetch and, every m_ICA_RequestLimit fetches, folds
            // the round into m_ICA_Table and climbs the images-per-request value while the rate
            // keeps improving. Example: count 1 ends a round at 500 bytes/ms against 0 for row 0,
            // so pass becomes 1 and request 2; count 2 reaches 800 against 500, so pass 2, request
            // 3; count 3 reaches 700, below 800, so the search stops and requests go back to 2.
            try
            {
                // Request limit can be set to any number
                // NOTE that the following method are reset to request = 1 on Start and Stop Request
                m_ICA_RequestCnt++;
                // Counter ticks become milliseconds through the counter frequency m_nPerfFreq:
                // 30,000 ticks at 10,000,000 ticks per second give 30,000 * 1000 / 10,000,000 = 3
                // ms, truncated.
                int	DeltaMsec = (int)((_StopRequestCount - _StartRequestCount) * 1000 / (UInt64)m_nPerfFreq);

                // this is the index for the RequestDeltaMsec table
                int TableIdx = m_ICA_RequestCnt-1;
                // The row index is the count minus one, so the 15 requests of a round fill rows 0
                // to 14.
                m_ICA_Requests[TableIdx, m_ICA_Requests_DeltaMSec] = DeltaMsec;
                m_ICA_Requests[TableIdx, m_ICA_Requests_DataSizeBytes] = _RequestDataSizeBytes;

                // A round is evaluated only after its last row has been written; until then
                // nothing else changes.
                if (m_ICA_RequestCnt == m_ICA_RequestLimit)
                {
                    string Buffer = string.Format("m_BufferImageCntAdjust() RequestImageCnt = {0}", m_ICA_ImageCntRequest);
                   
                    // TOTAL DataSize and Tical
                    int TotalDataSize = 0;
                    int TotalDeltaMSec = 0;
                    for (int i=0; i<m_ICA_RequestLimit; i++)
                    {
                        TotalDataSize += m_ICA_Requests[i, m_ICA_Requests_DataSizeBytes];
                        TotalDeltaMSec += m_ICA_Requests[i, m_ICA_Requests_DeltaMSec];
                        Buffer += string.Format("\rRequest[{0}] DeltaMSec = {1}, DataSizeBytes = {2}", 
                                    i, 
                                    m_ICA_Requests[i, m_ICA_Requests_DeltaMSec],
                                    m_ICA_Requests[i, m_ICA_Requests_DataSizeBytes]);
                    }

                    // DataRate ASSUMES DataSIze is Bytes which gives us Bytes/Msec
                    int DataRate = TotalDataSize / Math.Max(1, TotalDeltaMSec);
                    Buffer += string.Format("\rDataRate(Bytes/MSec) = {0}, DataSize(Bytes) = {1}, Delta(MSec) = {2}", DataRate, TotalDataSize, TotalDeltaMSec);

                    // The round is added to the row for the current images-per-request count,
                    // which has to be a valid row index below 20.
                    m_ICA_Table[m_ICA_ImageCntRequest, m_ICA_Table_DataSize] += TotalDataSize;
                    m_ICA_Table[m_ICA_ImageCntRequest, m_ICA_Table_DeltaMSec] += TotalDeltaMSec;
                    // The row keeps growing across rounds at the same count, so FinalDataRate is
                    // the average over all of them; Math.Max keeps a row whose times all truncated
                    // to 0 ms from dividing by zero, as in the round total above.
                    int FinalDataRate =  m_ICA_Table[m_ICA_ImageCntRequest, m_ICA_Table_DataSize] / Math.Max(1, m_ICA_Table[m_ICA_ImageCntRequest, m_ICA_Table_DeltaMSec]);
                    m_DiagSetProperty((int)DP_ImageSourceClip.DP_ICA_DATA_RATE, FinalDataRate);

                    if (false == m_ICA_ImageCntFound)
                    {
                        // Supports new "FHD Optimization"
                        int OptimalDataSize = m_ICA_Table[m_ICA_ImageCntPass, m_ICA_Table_DataSize];
                        // While no count has improved yet, m_ICA_ImageCntPass is 0 and this reads
                        // the zero row 0, giving a rate of 0.
                        int OptimalDeltaTime = m_ICA_Table[m_ICA_ImageCntPass, m_ICA_Table_DeltaMSec];
                        int OptimalDataRate = 0;
                        // A zero time total leaves the optimal rate at 0 instead of dividing by
                        // zero.
                        if (0 < OptimalDeltaTime)
                            OptimalDataRate = OptimalDataSize / OptimalDeltaTime;

                        // If the request rate is greater than the pass rate, save it and request an increased number of images
                        if (FinalDataRate > OptimalDataRate)
                        {
                            // The improving count becomes the new best; either the search ends at
                            // the limit or the next round tries one more image per request.
                            m_ICA_ImageCntPass = m_ICA_ImageCntRequest;

                            // If reached maximum number of images
                            if (m_ICA_ImageCntRequest == m_ICA_ImageCntLimit)
                                m_ICA_ImageCntFound = true;
                            else
                                m_ICA_ImageCntRequest++;

                            Buffer += string.Format("\rDataRate[Request](Bytes/MSec) = {0} (GREATER) DataRate[Pass](Bytes/MSec) = {1}\rImageCntFound = {2}\rRequestCnt = {3}\rImageCntLimit = {4}",
                                            FinalDataRate, OptimalDataRate, m_ICA_ImageCntFound, m_ICA_ImageCntRequest, m_ICA_ImageCntLimit); 
                        }
                        else
                        {
                            // No improvement: the previous best count is used for all later
                            // fetches and the search ends.
                            m_ICA_ImageCntFound = true;
                            m_ICA_ImageCntRequest = m_ICA_ImageCntPass;
                            Buffer += string.Format("\rDataRate[Request](Bytes/MSec) = {0} (LESS) DataRate[Pass](Bytes/MSec) = {1}\rImageCntFound = {2}\rRequestCnt = {3}",
                                            FinalDataRate, OptimalDataRate, m_ICA_ImageCntFound, m_ICA_ImageCntRequest);
                        }

                        m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, Buffer, false);

                        if (m_ICA_ImageCntFound)
                        {
                            Buffer = string.Format("m_BufferImageCntAdjust() ImageCntFound = TRUE, ImageCntRequest = {0}", m_ICA_ImageCntRequest);
                            m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, Buffer, false);
                        }
                        m_DiagSetProperty((int)DP_ImageSourceClip.DP_ICA_IMAGECNT_REQUEST, m_ICA_ImageCntRequest);
                        m_DiagSetProperty((int)DP_ImageSourceClip.DP_ICA_IMAGECNT_FOUND, m_ICA_ImageCntFound.ToString());
                    }
                    // Starts the next round; its rows are overwritten from row 0.
                    m_ICA_RequestCnt = 0;
                }
            }
            catch (Exception ex)
            {
                string Buffer = string.Format("m_BufferImageCntAdjust() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
        }
        //************************************************************************************
        //************************************************************************************
        //************************************************************************************

        internal override int v_BufferImageAdd(BufferImage2020 _BufferImage2020)
        {
            string Buffer = "";
            int Ret = (int)ReturnCodes.enumRetCodes.Failure;

            try
            {
                // Stores an image handed in from outside the fetch loop only while buffering and
                // only if its id is not already present, so the first image stored for an id is
                // kept. No timestamp is added for it to m_ImageTimestampLookup.
                lock(m_ImageIndexLookup)
                {
                    if ((true == m_Buffering) && (!m_ImageIndexLookup.ContainsKey(_BufferImage2020.ImageId)))
                    {
                        m_ImageIndexLookup[_BufferImage2020.ImageId] = _BufferImage2020;
                    }
                }
            }
            catch (Exception ex)
            {
                Buffer = string.Format("v_BufferImageAdd() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
            return Ret;
        }


        #endregion Virtual Methods

        //****************************************************************************************
        //****************************************************************************************
        //****************************************************************************************
        #region Diagnostics

        protected override void v_DiagPropsCreate()
        {
            string Buffer = "";

            try
            {
                if (null != m_DiagObject)
                {
                    int DiagIndex = 0;
                    // The seven properties are added in the order of DP_ImageSourceClip from
                    // DP_Blank1 to DP_ICA_DATA_RATE, with the current field values as starting
                    // values; the data-rate property starts at 0.
                    m_DiagObject.AddObjectProperty(out DiagIndex, " ", " ");
                    m_DiagObject.AddObjectProperty(out DiagIndex, "Image Count", m_ImageCount);
                    m_DiagObject.AddObjectProperty(out DiagIndex, "Buffering", m_Buffering.ToString());
                    m_DiagObject.AddObjectProperty(out DiagIndex, "Buffer Percent Complete", m_BufferPercentComplete);
                    m_DiagObject.AddObjectProperty(out DiagIndex, "IAC ImageCnt Request", m_ICA_ImageCntRequest);
                    m_DiagObject.AddObjectProperty(out DiagIndex, "IAC ImageCnt Found", m_ICA_ImageCntFound.ToString());
                    m_DiagObject.AddObjectProperty(out DiagIndex, "IAC DataRate(Bytes/Sec)", 0);
                }
            }
            catch (Exception ex)
            {
                Buffer = string.Format("v_DiagPropsCreate() Exception = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
        }

        protected override void v_DiagPropsUpdate()
        {
            string Buffer = "";

            try
            {
                // Nothing is refreshed here; this class pushes each of its values with
                // m_DiagSetProperty as it changes.
                if (null != m_DiagObject)
                {
                
                }
            }
            catch (Exception ex)
            {
                Buffer = string.Format("v_DiagPropsUpdate() Exception = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
        }
        #endregion Diagnostics

        //****************************************************************************************
        //****************************************************************************************
        //****************************************************************************************
        #region Local Methods

        private void m_BufferingEnable(bool _Buffering)
        {
            try
            {
                // Only a real change does anything, so setting the same value twice keeps the
                // current images-per-request count.
                if (_Buffering != m_Buffering)
                {
                    m_Buffering = _Buffering;
                    // Each switch restarts fetching at one image per request; m_ICA_ImageCntFound
                    // and m_ICA_Table are left as they are.
                    m_ICA_ImageCntRequest = 1;
                    m_DiagSetProperty((int)DP_ImageSourceClip.DP_BUFFERING, m_Buffering.ToString());
                }
            }
            catch (Exception ex)
            {
                string Buffer = string.Format("m_BufferingEnable() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
        }

        private bool m_IsAvailableUpdate(bool _IsAvailable)
        {
            // Acts only when availability changes: stores it, raises the available event and, when
            // it became true, computes the image count before raising the connected event.
            string Buffer = "";
            bool Ret = false;

            try
            {
                if (IsAvailable != _IsAvailable)
                {
                    IsAvailable = _IsAvailable;
                    Buffer = string.Format("m_IsAvailableUpdate() IsAvailable = {0}", IsAvailable.ToString());
                    m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, Buffer, false);
                    // Call the base class and let the USER know we are available
                    e_OnImageSourceAvailable(new ImageSourceAvailableEventArgs(Id, IsAvailable));
                    if (_IsAvailable)
                    {
                        // Calculate the image count within the boundaries
                        // The selected boundaries may be different than live boundaries
                        m_InitImageCount();

                        // Only THEN do we call the parent for the second part of the Connection interface
                        e_OnImageSourceConnected(new ImageSourceConnectedEventArgs(Id));
                    }
                }
            }
            catch (Exception ex)
            {
                Buffer = string.Format("m_IsAvailableUpdate() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
            return Ret;
        }

        private void m_InitImageCount()
        {
            string Buffer = "";
            int Ret = 0;
            Int64 FirstImageTime = 0;
            Int64 LastImageTime = 0;
            bool Recording = false;
            UInt64 Size = 0;

            try
            {
                // Asks the source for the first and last image times of its boundaries; on failure
                // m_ImageCount keeps its previous value, 0 if never set.
                Ret = m_ImageSource.BoundariesRequest(ref FirstImageTime, ref LastImageTime, ref Recording);
                if ((int)ReturnCodes.enumRetCodes.Success == Ret)
                {
                    // Converts that time span into a data size, which is not used further, and an
                    // image count written straight into m_ImageCount.
                    m_ImageSource.GetDataSizeByTime(LastImageTime, FirstImageTime, out Size, out m_ImageCount);
                    m_DiagSetProperty((int)DP_ImageSourceClip.DP_IMAGE_CNT, m_ImageCount);
                }
            }
            catch (Exception ex)
            {
                Buffer = string.Format("m_InitImageCount() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
        }

        //********************************************************************************************
        //********************************************************************************************
        //********************************************************************************************
        //********************************************************************************************
        private void m_ImageLookupClear()
        {
            string Buffer = "";

            try
            {
                // Clears each buffered image, then empties the dictionary; the timestamp list is
                // left alone, so callers that need both emptied, as i_BufferReset does, clear it
                // themselves.
                foreach (var val in m_ImageIndexLookup.Values)
                {
                    val.Clear();
                }
                m_ImageIndexLookup.Clear();
            }
            catch (Exception ex)
            {
                Buffer = string.Format("m_ImageLookupClear() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
        }

        //********************************************************************************************
        //********************************************************************************************
        //********************************************************************************************
        //********************************************************************************************
        private int m_BufferIndexForTimeStamp(UInt64 _RequestTime, UInt32 _PrevIndex, ref UInt32 _CurrIndex)
        {
            // Finds in m_ImageTimestampLookup the position of the last timestamp not later than
            // _RequestTime and writes it to _CurrIndex, keeping a bracket of positions
            // Min_r1..Max_r2 around the target, jumping by a computed increment, then walking one
            // step at a time. With timestamps 0, 10, 20, 30, request 25 and previous index 1: 20
            // is still below 25, so it moves to 2; 30 is above 25, so it stops at 2 with Success.
            int Ret = (int)ReturnCodes.enumRetCodes.Failure;
            string Buffer = "";

            UInt32 Min_r1 = 0;
            UInt64 Min_t1 = 0;
            UInt32 Max_r2 = 0;
            UInt64 Max_t2 = 0;

            UInt32 New_r = 0;
            UInt64 New_t = 0;

            UInt32 RDiff = 0;
            double dTDiff = 0;
            double TperR = 0;

            double tToBeFound = 0;

            Int32 Incr = 0;
            bool bFoundOccurance = false;
            int Loops = 0;

            try
            {
                Ret = (int)ReturnCodes.enumRetCodes.Failure;
                // An empty list is reported as TooFarInFuture, which i_BufferRequestByTime turns
                // into DoesNotExistInBuffer.
                if (0 != m_ImageTimestampLookup.Count())
                {
                    // Init the search parameters for in the first and last index
                    // of the existing BufferImages
                    Min_r1 = 0;
                    Min_t1 = m_ImageTimestampLookup[(int)Min_r1];
                    Max_r2 = (UInt32)(m_ImageTimestampLookup.Count() - 1);
                    Max_t2 = m_ImageTimestampLookup[(int)Max_r2];

                    // If the requested index is outside the Buffered images then let the calling
                    // function know it must request additional images.
                    if (_RequestTime < Min_t1)
                    {
                        Ret = (int)ReturnCodes.enumRetCodes.TooFarInPast;
                    }
                    else if (_RequestTime > Max_t2)
                    {
                        Ret = (int)ReturnCodes.enumRetCodes.TooFarInFuture;
                    }
                    else
                    {
                        // Create a starting point for the algorithm.
                        // Use the previous index unless it has never been used.
                        _CurrIndex = ((_PrevIndex <= Max_r2) ? _PrevIndex : 1);

                        // Get the tentative timestamp at the starting point.
                        New_t = m_ImageTimestampLookup[(int)_CurrIndex];

                        // NOTE that there is no concern for an infinite loop iterating here.  If one is about to happen
                        // it will be detected by the fact that both the "min" and "max" indices have converged to equal values.

                        // search iteration safe-guard counter.  ONLY used in diagnostic status
                        Loops = 0;

                        // The loop ends only with a found position, and each way of finding one
                        // follows a successful index move, so Ret is Success afterwards.
                        do
                        {
                            // count the number of iterations
                            Loops = Loops + 1;

                            // Determine the new search index
                            if (_RequestTime == Min_t1)
                            {
                                // A request equal to a bracket end jumps straight there with no
                                // increment; the checks below then see the equal timestamp and
                                // stop.
                                _CurrIndex = Min_r1;
                                Incr = 0;
                            }
                            else if (_RequestTime == Max_t2)
                            {
                                _CurrIndex = Max_r2;
                                Incr = 0;
                            }
                            else
                            {
                                // Calculate the incremental search parameters
                                if (_RequestTime < New_t)
                                {
                                    // The current position becomes the upper or lower end of the
                                    // bracket, depending on which side of the target its timestamp
                                    // lies.
                                    Max_r2 = _CurrIndex;
                                    Max_t2 = New_t;
                                }
                                else
                                {
                                    Min_r1 = _CurrIndex;
                                    Min_t1 = New_t;
                                }

                                RDiff = Max_r2 - Min_r1;
                                dTDiff = ((double)Max_t2) - ((double)Min_t1);
                                dTDiff =  dTDiff * 0.0000001;		// hns to seconds
                                TperR = dTDiff / RDiff; 

                                tToBeFound = _RequestTime - (double)New_t;
                                tToBeFound = tToBeFound * 0.0000001;		//hns to seconds
                                // Incr is the bracket's seconds per entry multiplied by the
                                // seconds still to cover, truncated toward zero; for timestamps 0,
                                // 10, 20, 30 and target 25 both passes give 0, so the one-step
                                // moves below do the walking.
                                Incr = (int) (TperR * tToBeFound);
                            }

                            // An out-of-range move returns a code without touching _CurrIndex,
                            // which is then clamped to the matching bracket end; that pass reads
                            // no new timestamp.
                            Ret = m_BufferAdjustIndex(_CurrIndex, Incr, ref _CurrIndex);
                            if ((int)ReturnCodes.enumRetCodes.TooFarInPast == Ret)
                            {
                                _CurrIndex = Min_r1;
                            }
                            else if ((int)ReturnCodes.enumRetCodes.TooFarInFuture == Ret)
                            {
                                _CurrIndex = Max_r2;
                            }
                            else
                            {						
                                New_t = m_ImageTimestampLookup[(int)_CurrIndex];
                                if (_RequestTime == New_t)
                                {
                                    bFoundOccurance = true;
                                }

                                else if (_RequestTime > New_t)
                                {
                                    // Probes the next entry into New_r, so _CurrIndex moves only
                                    // if that entry is also not later than the target.
                                    Ret = m_BufferAdjustIndex(_CurrIndex, 1, ref New_r);
                                    // If that index was possible
                                    if ((int)ReturnCodes.enumRetCodes.Success == Ret)
                                    {
                                        UInt64 uTime2 = m_ImageTimestampLookup[(int)New_r];
                                        if (_RequestTime == uTime2)
                                        {
                                            _CurrIndex = New_r;
                                            New_t = uTime2;
                                            bFoundOccurance = true;
                                        }
                                        else if (_RequestTime < uTime2)
                                        {
                                            // The next timestamp is past the target, so the
                                            // current one is the last not later than it.
                                            bFoundOccurance = true;
                                        }
                                        else
                                        {
                                            // Both are still earlier than the target: step forward
                                            // and loop again.
                                            _CurrIndex = New_r;
                                            New_t = uTime2;
                                        }
                                    }
                                }

                                else if (_RequestTime < New_t)
                                {
                                    // Steps back one and stops as soon as the timestamp there is
                                    // not later than the target.
                                    Ret = m_BufferAdjustIndex(_CurrIndex, -1, ref _CurrIndex);
                                    // If that index is possible
                                    if ((int)ReturnCodes.enumRetCodes.Success == Ret)
                                    {
                                        New_t = m_ImageTimestampLookup[(int)_CurrIndex];
                                        // this should NOT fail but it is the loop terminator
                                        if (_RequestTime >= New_t)
                                            bFoundOccurance = true;
                                    }
                                }
                            }
                        } while (false == bFoundOccurance);
                    }
                }
                else
                {
                    Ret = (int)ReturnCodes.enumRetCodes.TooFarInFuture;
                }
            }
            catch (Exception ex)
            {
                Buffer = string.Format("m_BufferIndexForTimeStamp() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Buffer, true);
            }
            return Ret;
        }

        private int m_BufferAdjustIndex(uint _CurrentIndex, Int32 _Offset, ref uint _OffsetIndex)
        {
            // Adds _Offset to _CurrentIndex and writes the result only if it lies within the
            // timestamp list, returning Success, TooFarInFuture above the last position, or
            // TooFarInPast below 0; on failure _OffsetIndex keeps its value. With 4 timestamps,
            // index 3 plus 1 gives 4, TooFarInFuture; index 0 minus 1 gives -1, TooFarInPast.
            int Ret = 0;

            uint uOverLow = 0, uOverHigh = 0;
            Int32 iOffset = 0;

            // Get border values for unsigned integer
            uOverLow = 0;
            // The only caller here checks for a non-empty list first; an empty one would make this
            // subtraction wrap to uint.MaxValue.
            uOverHigh = ((uint)m_ImageTimestampLookup.Count()) - 1;

            iOffset = (Int32)((Int32)_CurrentIndex + _Offset);
            // Comparing the int sum with uint bounds promotes both sides to long, so -1 is seen as
            // below 0 rather than as a huge unsigned value.
            if (iOffset >= uOverLow)
            {
                if (iOffset <= uOverHigh)
                {
                    _OffsetIndex = (uint) iOffset;
                    Ret = (int)ReturnCodes.enumRetCodes.Success;
                }

                else // Requested Index Too High
                {
                    Ret = (int)ReturnCodes.enumRetCodes.TooFarInFuture;
                }
            }

            else // Requested Index Too Low
            {
                Ret = (int)ReturnCodes.enumRetCodes.TooFarInPast;
            }

            return Ret;
        }

        #endregion Local Methods

    }
}
