/*
 * Process-wide registry of per-user CloudView objects, with an optional COM-based diagnostics
 * channel. Instance lazily builds one shared manager with diagnostics enabled. The services use
 * i_CloudViewAdd, i_CloudViewGet and i_CloudViewRelease to share one CloudView per user id. The
 * manager hooks each added view's watchdog event, so an expired view is removed and disposed. At
 * construction, if diagnostics are enabled, it loads a factory through CoGetClassObject, creates a
 * diagnostics object with two counter properties, and starts a one-second timer; m_DiagSendMsg and
 * m_DiagSetProperty do nothing while that object is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using _calnoTo.Diagnostics;
using _calnoTo.ReturnCodes;

using BraviVik;

using System.Runtime.InteropServices;
using WcfServiceClipArchive;
using System.Diagnostics;

namespace WcfServiceCloudView
{
    public class CloudViewManager : IDisposable
    {
        /// <summary>
        /// volatile, so a thread that sees a non-null reference outside the lock also sees a fully
        /// constructed manager.
        /// </summary>
        private static volatile CloudViewManager m_Instance = null;
        private static object m_InstanceLock = new object();

        /// <summary>
        /// Keyed by CloudView.UserId, with at most one view per user.
        /// </summary>
        private Dictionary<int, CloudView> m_CloudViewDictionary = null;
        private int m_WatchDogExpiredCtr = 0;

        // Diagnostic Support
        private bool m_DiagnosticsEnabled = false;

        /// <summary>
        /// Filled in by DiagObjectCreate; it stays 0.0 when diagnostics are disabled or their
        /// creation fails.
        /// </summary>
        private Double m_DiagId = 0.0;
        private Double m_DiagParentId = 0.0;    // from Cloud

        System.Timers.Timer m_DiagTimer = null;

        BraviVik.DiagCollectionFactory m_DiagFactory = null;
        BraviVik.VelviVoDiagObject m_DiagObject = null;

        private int m_DiagCtr = 0;

        /// <summary>
        /// The values double as property indexes: DP_CTR is 0 and DP_WATCHDOG_EXPIRED_CTR is 1,
        /// matching the order in which m_DiagCreateProperties adds them; NUM_DIAG_PROPS counts
        /// them.
        /// </summary>
        private enum enumDiagProps
        {
            DP_CTR,
            DP_WATCHDOG_EXPIRED_CTR,
            NUM_DIAG_PROPS
        };
        /// <summary>
        /// Returns an HRESULT, which m_DiagCreateSvcs ignores; it checks the output pointer
        /// instead.
        /// </summary>
        [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CoGetClassObject(ref Guid rclsid, UInt32 dwClsContext, IntPtr pServerInfo,
            ref Guid riid, out IntPtr ppv);

        // CONSTRUCTOR / DESTRUCTOR
        //------------------------
        public CloudViewManager(bool _Enable, Double _ParentId)
        {
            m_CloudViewDictionary = new Dictionary<int, CloudView>();

            m_DiagnosticsEnabled = _Enable;
            m_DiagParentId = _ParentId;

            m_DiagCreateSvcs("CloudViewManager");
        }
        public void Dispose()
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("CloudViewManager(Singleton)::Dispose() enter");

                // Release all CloudView instances
                foreach(CloudView pCloudView in m_CloudViewDictionary.Values)
                {
                    pCloudView.Dispose();
                }

                m_DiagRelease();

                System.Diagnostics.Trace.WriteLine("CloudViewManager(Singleton)::Dispose() leave");
            }
            catch (Exception eX)
            {
                String szDiag = String.Format("CloudViewManager(Singleton)::Dispose() catch (Exception) = {0}", eX.Message);
                System.Diagnostics.Trace.WriteLine(szDiag);
            }
        }

        // Event Handlers
        //-----------------
        private void m_OnDiagTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (m_DiagObject != null)
            {
                m_DiagObject.SetObjectProperty((int)enumDiagProps.DP_CTR, m_DiagCtr++);
            }
        }
        /// <summary>
        /// Reached only for views added through i_CloudViewAdd, since this handler is private. It
        /// logs a warning, bumps and publishes the expiry counter, then removes and disposes the
        /// view; every exception is swallowed, so none escapes into the view that raised the event.
        /// </summary>
        private void m_OnCloudView_CloudViewWatchDogExpiredHandler(Object Sender, EventArgsCloudViewWatchDogExpired _Event)
        {
            try
            {
                String diagMsg = String.Format("m_OnCloudView_CloudViewWatchDogExpiredHandler() UserName = {0}({1})", _Event.UserName, _Event.UserId);
                m_DiagSendMsg(enumDiagMsgType.Warning, diagMsg);

                m_WatchDogExpiredCtr++;
                m_DiagSetProperty((int)enumDiagProps.DP_WATCHDOG_EXPIRED_CTR, m_WatchDogExpiredCtr);

                i_CloudViewRelease(_Event.UserId);
            }
            catch (Exception)
            {

            }
        }

        // PROPERTIES
        //-------------
        public static CloudViewManager Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check keeps
                // two threads that both saw null from building two managers.
                if (m_Instance == null)
                {
                    lock (m_InstanceLock)           // Not thread safe until lock is obtained
                    {
                        if (m_Instance == null)
                        {
                            m_Instance = new CloudViewManager(true, (Double)0.0);
                        }
                    }
                }
                return m_Instance;
            }
        }
        public bool DiagEnable { get { return m_DiagnosticsEnabled; } }

        /// <summary>Connection string of the cloud database (setting \CloudView DBConnection).</summary>
        public String DBConnection { get; set; }

        /// <summary>Folder of the users' upload folders (setting \CloudView UploadPath).</summary>
        public String UploadPath { get; set; }

        public Double DiagId {  get { return m_DiagId; } }

        // INTERNAL FUNCTIONS
        //--------------------
        internal void i_CloudViewAdd(CloudView _CloudView)
        {
            try
            {
                if (!m_CloudViewDictionary.ContainsKey(_CloudView.UserId))
                {
                    m_CloudViewDictionary[_CloudView.UserId] = _CloudView;

                    _CloudView.OnCloudViewWatchDogExpiredHandler += new CloudViewWatchDogExpired(m_OnCloudView_CloudViewWatchDogExpiredHandler);

                    String diagMsg = String.Format("i_CloudViewAdd() UserName = {0}({1})", _CloudView.UserName, _CloudView.UserId);
                    m_DiagSendMsg(enumDiagMsgType.Info, diagMsg);
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Returns the registered view, or null for an unknown id; only a found view is logged.
        /// </summary>
        internal CloudView i_CloudViewGet(int _UserId)
        {
            String diag;
            CloudView cloudView = null;

            try
            {
                if (m_CloudViewDictionary.ContainsKey(_UserId))
                {
                    cloudView = m_CloudViewDictionary[_UserId];

                    diag = String.Format("i_CloudViewGet() UserName = {0}({1})", cloudView.UserName, cloudView.UserId);
                    m_DiagSendMsg(enumDiagMsgType.Info, diag);
                }
            }
            catch (Exception)
            { }

            return cloudView;
        }
        /// <summary>
        /// Linear scan with an ordinal, case-insensitive name comparison that returns the first
        /// match or null, e.g. "Alice" finds a view named "alice".
        /// </summary>
        internal CloudView i_CloudViewGetByUserName(String _UserName)
        {
            try
            {
                foreach (CloudView cloudView in m_CloudViewDictionary.Values)
                {
                    if (cloudView.UserName.Equals(_UserName, StringComparison.OrdinalIgnoreCase))
                    {
                        return cloudView;
                    }
                }
            }
            catch (Exception)
            { }

            return null;
        }
        /// <summary>
        /// Removes the entry before disposing the view, so a later lookup cannot return a disposed
        /// view; an unknown id does nothing.
        /// </summary>
        internal void i_CloudViewRelease(int _UserId)
        {
            String diag;
            CloudView pCloudView = null;

            try
            {
                if (m_CloudViewDictionary.ContainsKey(_UserId))
                {
                    pCloudView = m_CloudViewDictionary[_UserId];

                    diag = String.Format("i_CloudViewRelease() UserName = {0}({1})", pCloudView.UserName, pCloudView.UserId);
                    m_DiagSendMsg(enumDiagMsgType.Info, diag);

                    m_CloudViewDictionary.Remove(_UserId);
                    pCloudView.Dispose();
                }
            }
            catch (Exception)
            { }
        }

        // Diagnostic Support
        //--------------------
        internal void i_DiagMsg(enumDiagMsgType _DiagMsgType, String _DiagString)
        {
            try
            {
                m_DiagSendMsg(_DiagMsgType, _DiagString);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Returns Success only when the factory, the diagnostics object, its properties and the
        /// timer are all set up; with diagnostics disabled it returns Failure and does nothing
        /// else.
        /// </summary>
        private enumRetCodes m_DiagCreateSvcs(String DiagName)
        {
            String szDiag;
            Guid sUidFactoryClass = new Guid();
            Guid sUidDiagInterface = new Guid();
            Guid sUidConnPoint = new Guid();
            IntPtr pUnk = new IntPtr();

            enumRetCodes nRetCode = enumRetCodes.Failure;

            try
            {
                if (m_DiagnosticsEnabled)
                {
                    // Get Diag Collection Factory
                    sUidFactoryClass = typeof(DiagCollectionClass).GUID;
                    // The requested interface id comes from the DiagCollectionFactory interop
                    // type; it is paired with the class id taken from DiagCollectionClass just
                    // above.
                    sUidDiagInterface = typeof(DiagCollectionFactory).GUID;
                    sUidConnPoint = typeof(DiagCollectionFactoryClass).GUID;

                    pUnk = IntPtr.Zero;
                    // CLSCTX_INPROC_SERVER asks for a server loaded as a DLL in this process; a
                    // null pointer, not the HRESULT, is what signals failure.
                    UInt32 CLSCTX_INPROC_SERVER = 0x1;
                    CoGetClassObject(ref sUidFactoryClass, CLSCTX_INPROC_SERVER, IntPtr.Zero,
                        ref sUidDiagInterface, out pUnk);
                    if (pUnk != IntPtr.Zero)
                    {
                        m_DiagFactory = (DiagCollectionFactory)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(pUnk);
                        // The runtime callable wrapper holds its own reference, so the reference
                        // that CoGetClassObject handed out is released at once to keep the count
                        // balanced.
                        System.Runtime.InteropServices.Marshal.Release(pUnk);
                        if (m_DiagFactory != null)
                        {
                            // Creates the object under m_DiagParentId (0.0 for the singleton) and
                            // writes its id and the object back through the ref arguments.
                            m_DiagFactory.DiagObjectCreate((Double)m_DiagParentId,
                                (short)0,
                                DiagName, ref m_DiagId, ref m_DiagObject);

                            if (m_DiagObject != null)
                            {
                                m_DiagCreateProperties();

                                // Start Diag Timer
                                m_DiagTimer = new System.Timers.Timer(1000);
                                m_DiagTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_OnDiagTimerElapsed);
                                m_DiagTimer.Enabled = true;

                                nRetCode = enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (Exception eX)
            {
                // m_DiagSendMsg drops this message when m_DiagObject is still null, so a failure
                // before the object exists leaves no diagnostics record.
                szDiag = String.Format("m_DiagCreateSvcs() catch (Exception) = {0}", eX.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, szDiag);
            }

            return nRetCode;
        }
        /// <summary>
        /// Does nothing unless the diagnostics object exists. The timer is stopped first, then the
        /// object is released at the factory by id and shut down, and both COM wrappers are freed
        /// and nulled so that later diag calls do nothing.
        /// </summary>
        private void m_DiagRelease()
        {
            String szDiag;

            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagTimer.Enabled = false;

                    m_DiagFactory.DiagObjectRelease(m_DiagId);
                    m_DiagObject.Shutdown();

                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_DiagObject);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_DiagFactory);

                    m_DiagObject = null;
                    m_DiagFactory = null;
                }
            }
            catch (Exception eX)
            {
                szDiag = String.Format("m_DiagRelease() catch (Exception) = {0}", eX.Message);
                m_DiagSendMsg(enumDiagMsgType.Warning, szDiag);
            }
        }
        /// <summary>
        /// nPropIdx is discarded; callers address properties by enumDiagProps value, so these calls
        /// must stay in the enum's order and a new property needs an entry in both places.
        /// </summary>
        private void m_DiagCreateProperties()       // SEE enumDiagProps !
        {
            int nPropIdx;

            try
            {
                if (m_DiagObject != null)
                {
                    // Diag Ctr
                    m_DiagObject.AddObjectProperty(out nPropIdx, "Diag Ctr", m_DiagCtr);

                    // WatchDog Expired Ctr
                    m_DiagObject.AddObjectProperty(out nPropIdx, "WatchDog Expired Ctr", m_WatchDogExpiredCtr);
                }
            }
            catch (Exception) { }
        }
        protected void m_DiagSetProperty(int _PropertyIndex, Object _Propery)
        {
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SetObjectProperty(_PropertyIndex, _Propery);
                }
            }
            catch (Exception) { }
        }
        private void m_DiagSendMsg(enumDiagMsgType MsgType, String Msg)
        {
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SendDiagMsg((Double)0.0, (int)MsgType, Msg);
                }
            }
            catch (Exception) { }
        }
        private void m_DiagSendMsgEx(enumDiagMsgType _MsgType, String _Msg, bool _bTrace)
        {
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SendDiagMsg((Double)0.0, (int)_MsgType, _Msg);
                }

                if (_bTrace)
                {
                    String szDiag = String.Format("ClipArchive::{0}", _Msg);
                    System.Diagnostics.Trace.WriteLine(szDiag);
                }
            }
            catch (Exception) { }
        }
    }
}
