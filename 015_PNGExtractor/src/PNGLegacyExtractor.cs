using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using _calnoTo.Clip;

namespace PNGExtractor
{
    public partial class PNGLegacyExtractor : IDisposable
    {
        #region Events
        public event ExtractClipStatusEventHandler OnExtractClipStatusHandler;

        protected void raise_OnExtractClipStatusHandler(object sender, ExtractClipStatusEventArgs e)
        {
            // The handler is copied to a local so that a listener removing itself between the null
            // check and the call cannot cause a null call.
            ExtractClipStatusEventHandler handler = OnExtractClipStatusHandler;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Takes object so it can be used as a single-argument callback. The argument must be an
        /// ExtractClipStatusEventArgs or the cast throws.
        /// </summary>
        private void e_ExtractClipStatus(object _Param)
        {
            raise_OnExtractClipStatusHandler(this, (ExtractClipStatusEventArgs)_Param);
        }
        #endregion Events

        #region Fields

        #region Public                          // These are internal classes (not for public use)
        public string m_FilePath;               // PNG file path
        public string m_FileName;               // PNG filename
        public string m_FullFileName;           // PNG full filename
        public unsafe void* m_hPNGFile;         // PNG file handle
        public uint m_MMPageSizeInBytes;        // MM page size in bytes
        public unsafe PACKINFO* m_pPackInfo;    // Pack offsets
        public unsafe FILEINFO* m_pFileInfo;    // File properties
        public unsafe CLIPINFO* m_pClipInfo;    // Clip information
        public int m_ClipCount;                 // Clip count

        public unsafe byte* m_pVdat;            // Pointer into m_pVdat chunk of PNG file's data
        public int m_VdatVersion;               // Version of the m_pVdat unstructured data
        public double m_ClipVersion;            // Clip version
        public bool m_bCancel;                  // Indicates a cancel occurred
        public ManualResetEvent m_eCancel;      // Cancel event support (wait while clip extracts)

        // For extract clip duties
        public object m_LockExtractClip;
        public ExtractClipInfo m_ExtractClipCurr;
        public readonly List<ExtractClipInfo> m_ExtractClipList;
        public readonly List<ExtractClipInfo> m_CancelList;
        public uint m_ExtractClipTransferSize;
        public unsafe void* m_hExtractClip;
        public unsafe void* m_hMMExtractClip;
        public long m_ExtractClipTotalSize;
        public long m_ExtractClipCurrSize;
        public enumClipStatus m_ExtractClipStatus;
        public uint m_ExtractClipPercentageComplete;

        // The divination of multiple threaded support here is not resolved.
        public Thread m_ExtractClipThread;
        public AutoResetEvent[] m_ExtractClipWO;
        #endregion Public

        #endregion Fields

        #region Property
        public double ClipVersion
        {
            get
            {
                double retV = m_ClipVersion;
                return retV;
            }
        }
        #endregion Property

        #region Public Methods

        public void g_PNG_Shutdown()
        {
            m_CE_ThreadRelease();
        }

        public void g_PNG_ExtractClip(int _ClipId, string _FullFileName)
        {
            ExtractClipInfo extractClip;

            // Requests are dropped without notice after a cancel, or when the clip id is not below
            // m_ClipCount.
            if (m_bCancel == true)
                return;
            else if (_ClipId >= m_ClipCount)
                return;

            extractClip = new ExtractClipInfo();
            extractClip.ClipId = _ClipId;
            extractClip.FullFileName = _FullFileName;
            extractClip.bExtracting = false;

            Monitor.Enter(m_LockExtractClip);
            m_ExtractClipList.Add(extractClip);
            Monitor.Exit(m_LockExtractClip);

            m_CancelList.Add(extractClip);

            // Event 0 is auto-reset, so several adds before the worker wakes can collapse into a
            // single signal.
            m_ExtractClipWO[0].Set();
        }

        public void g_PNG_Cancel()
        {
            // Set before taking the lock, so new requests return early and the worker's case 0
            // stops taking the lock or starting new clips.
            m_bCancel = true;

            Monitor.Enter(m_LockExtractClip);

            if (m_ExtractClipList.Count > 0)
            {
                m_ExtractClipList.Clear();
            }

            // Wait for the one that's currently in process to complete.
            bool bWaitCurr = m_ExtractClipCurr != null;

            Monitor.Exit(m_LockExtractClip);

            if (bWaitCurr)
            {
                // The list is already cleared, so no queued item can become current
                // during the wait.
                m_eCancel.WaitOne();
            }

            // Every request ever queued is in m_CancelList, including ones already finished, so
            // all of their existing output files are deleted.
            for (int nLoop = 0; nLoop < m_CancelList.Count; ++nLoop)
            {
                if (System.IO.File.Exists(m_CancelList[nLoop].FullFileName) == true)
                    System.IO.File.Delete(m_CancelList[nLoop].FullFileName);
            }
        }
        #endregion Public Methods

        #region Private Methods

        // Thread Executable. This .dll code is exported to a thread where the
        // data will be extracted.  This common code will extract *all* of
        // the data for *this* Clip.

        // This method creates threads for processing data.  We do some
        // basic logistics here and then we call each thread.
        private void m_CE_ThreadCreate()
        {
            ThreadStart threadStart;
            int nPriority = (int)ThreadPriority.BelowNormal;

            // Create the array of wait objects and fill it..
            m_ExtractClipWO = new AutoResetEvent[5];
            // Index meaning is fixed by the switch in t_ExtractClipThread: 0 new request, 1 init,
            // 2 transfer data, 3 complete, 4 thread exit. All start unsignalled.
            m_ExtractClipWO[0] = new AutoResetEvent(false);
            m_ExtractClipWO[1] = new AutoResetEvent(false);
            m_ExtractClipWO[2] = new AutoResetEvent(false);
            m_ExtractClipWO[3] = new AutoResetEvent(false);
            m_ExtractClipWO[4] = new AutoResetEvent(false);

            // Start the Thread at index.
            threadStart = new ThreadStart(t_ExtractClipThread);
            // A new Thread is a foreground thread by default, so the process keeps running until
            // m_CE_ThreadRelease signals index 4.
            m_ExtractClipThread = new Thread(threadStart);
            m_ExtractClipThread.Priority = (ThreadPriority)nPriority;
            m_ExtractClipThread.Start();
        }

        private void m_CE_ThreadRelease()
        {
            if (m_ExtractClipThread != null)
            {
                // Signal32 the thread to close and wait for it to close.
                m_ExtractClipWO[4].Set();
                // Blocks until the worker handles event 4. Does nothing if the thread was never
                // created.
                m_ExtractClipThread.Join();
            }
        }

        // We want to call this from the thread and let our C# object disposition
        // receive the error and display it on our behest.
        private void m_CE_CompleteError(enumClipStatus _RefStatus, string _ErrorString)
        {
            // The status is stored before event 3 is set, so m_CE_Complete on the worker thread
            // sees it.
            m_ExtractClipStatus = _RefStatus;
            m_ExtractClipWO[3].Set();
        }

        private void m_DebugPrint(string sFormat, params Object[] Args)
        {
            string dispString;
            string formattedString = null;
            formattedString = String.Format(sFormat, Args);
            // For example, m_FileName "a.png", sFormat "clip {0}" and Args {3} give
            // "BinderObject[a.png]: clip 3".
            dispString = String.Format("BinderObject[{0}]: {1}", m_FileName, formattedString);
            // Besides Trace, System.Diagnostics also includes a class called Debug. When you build your project in Debug mode
            // (that's the default), Trace.WriteLine and Debug.WriteLine will do the same thing. But in Release mode,
            // Debug.WriteLine calls will be eliminated. The developers designed both, Trace and Debug, so that you can use
            // either one depending on your needs.
            System.Diagnostics.Trace.WriteLine(dispString);
        }

        private void t_ExtractClipThread()
        {
            bool bThreadExit = false;
            int nEventid;

            while (bThreadExit == false)
            {
                // WaitAny returns the lowest signalled index, so a queued request (0) is handled
                // before a close request (4) that arrives at the same time, and the close is
                // picked up on the next pass.
                nEventid = WaitHandle.WaitAny(m_ExtractClipWO);

                switch (nEventid)
                {
                    // TransferClip object added to clip list
                    case 0:		// m_ExtractClipWO[0] calls t_Extract_Clip_Init
                        if (m_bCancel == false)
                        {
                            Monitor.Enter(m_LockExtractClip);

                            // Start extracting a new clip iff we aren't cancelling the operation.
                            if (m_ExtractClipList.Count > 0 && m_ExtractClipCurr == null)
                            {
                                m_ExtractClipCurr = m_ExtractClipList[0];
                                m_ExtractClipList.RemoveAt(0);
                                m_ExtractClipWO[1].Set();
                            }

                            Monitor.Exit(m_LockExtractClip);
                        }
                        break;

                    // Init
                    case 1:		// m_ExtractClipWO[1] calls t_Extract_Clip_TransferData
                        m_CE_Init();
                        break;

                    // TransferClip each entire file
                    case 2:		// m_ExtractClipWO[2] calls t_Extract_Clip_Complete
                        m_CE_TransferData();
                        break;

                    // Send complete status
                    case 3:     // m_ExtractClipWO[3]
                        m_CE_Complete();
                        break;

                    // Thread close
                    case 4:
                        bThreadExit = true;	// Thread Exit
                        break;
                }
            }
        }
        #endregion Private Methods

        #region IDisposable Members
        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both branches end in m_CE_ThreadRelease, so disposing only stops the worker thread.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                m_DisposeManaged();
            }
            else
            {
                m_DisposeUnmanaged();
            }
        }

        private void m_DisposeManaged()
        {
            m_DisposeUnmanaged();
        }

        private void m_DisposeUnmanaged()
        {
            m_CE_ThreadRelease();
        }
        #endregion IDisposable Members
    }
}
