/*
 * Keeps a process-wide registry of Notifier objects keyed by Id, reached through the lazily
 * created Instance, plus a default Notifier used when a client initializes with an empty Guid.
 * With diagnostics enabled, construction gets a COM class factory via CoGetClassObject and creates
 * a diagnostic object under the parent id. It then adds a "Diag Ctr" property and starts a
 * one-second timer that writes a rising counter into it. Add, get and release lock the dictionary,
 * report hits as info messages and swallow exceptions. Dispose disposes each registered notifier,
 * then stops the timer and releases the diagnostic object and factory.
 */
using MicrosoftWorkAround;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Diagnostics;

using _calnoTo;

using BraviVik;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Timers;

namespace WcfServiceNotifier
{
    public class NotifierManager : IDisposable
    {
        /// <summary>
        /// Binds ole32's CoGetClassObject, which writes a class-factory interface pointer for the
        /// CLSID in rclsid to ppv and returns an HRESULT.
        /// </summary>
        [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CoGetClassObject(ref Guid rclsid, uint dwClsContext, IntPtr pServerInfo, ref Guid riid, out IntPtr ppv);

        #region Data Members
        /// <summary>
        /// Volatile so the unlocked first null test in Instance sees the reference another thread
        /// published, not a stale cached value.
        /// </summary>
        private static volatile NotifierManager m_Instance = null;
        private static object m_InstanceLock = new object();

        /// <summary>
        /// Null until the NotifierDefault setter runs; until then a session initialized with an
        /// empty Guid gets null and its I_Initialize reports Failure.
        /// </summary>
        private Notifier m_NotifierDefault = null;
        private Dictionary<Guid, Notifier> m_NotifierDictionary = null;

        /// <summary>
        /// Indices of properties exported to the diagnostics viewer: DP_CTR (0) is the index the
        /// timer passes to SetObjectProperty, and NUM_DIAG_PROPS (1) equals the number of entries
        /// before it.
        /// </summary>
        private enum enumDiagProps
        {
            DP_CTR,

            NUM_DIAG_PROPS,
        };
        /// <summary>
        /// When false, no COM work is done, m_DiagObject stays null and every diagnostic send or
        /// property write becomes a no-op.
        /// </summary>
        private Boolean m_DiagnosticsEnabled;
        private double m_DiagId;
        private double m_DiagParentId;
        private System.Timers.Timer m_DiagTimer;

        private DiagCollectionFactory m_DiagFactory;             // diagnostics object factory
        private VelviVoDiagObject m_DiagObject;                     // interface to diagnostic su
        private System.Int32 m_DiagCtr = 0;
        #endregion Data Members
        #region Constructors
        /// <summary>
        /// The return code of m_DiagCreateSvcs is ignored, so a failed COM setup still leaves a
        /// usable manager, just with diagnostics off.
        /// </summary>
        public NotifierManager(bool _Enable, double _ParentId)
        {
            m_NotifierDictionary = new Dictionary<Guid, Notifier>();
            m_DiagnosticsEnabled = _Enable;
            m_DiagParentId = _ParentId;
            m_DiagCreateSvcs("NotifierManager");
        }
        #endregion Constructors
        #region Public Methods
        #region IDisposable
        /// <summary>
        /// Exceptions are traced, not rethrown; one thrown by a notifier's Dispose jumps to the
        /// catch, so the remaining notifiers and m_DiagRelease are skipped.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Trace.WriteLine("NotifierManager(Singleton)::Dispose() enter");
                foreach (Notifier Notifier in m_NotifierDictionary.Values)
                {
                    Notifier.Dispose();
                }
                m_DiagRelease();
                Trace.WriteLine("NotifierManager(Singleton)::Dispose() leave");
            }
            catch (Exception e)
            {
                string Msg = string.Format("NotifierManager(Singleton)::Dispose() catch (Exception) = {0}", e.Message);
                Trace.WriteLine(Msg);
            }
        }
        #endregion IDisposable
        #endregion Public Methods
        #region Private Methods
        /// <summary>
        /// Runs on a thread-pool thread each second; the post-increment writes the current value
        /// before bumping it, so successive ticks report 0, 1, 2 and so on.
        /// </summary>
        private void m_OnDiagTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (m_DiagObject != null)
                m_DiagObject.SetObjectProperty((Int32)enumDiagProps.DP_CTR, m_DiagCtr++);
        }
        #endregion Private Methods
        #region Singleton
        /// <summary>
        /// Double-checked locking: the inner test stops two threads that both saw null from
        /// building two managers. The first access builds the manager with diagnostics on and
        /// parent id 0, doing the COM setup on the calling thread.
        /// </summary>
        public static NotifierManager Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    lock (m_InstanceLock)
                    {
                        if (m_Instance == null)
                            m_Instance = new NotifierManager(true, 0);
                    }
                }
                return m_Instance;
            }
        }
        #endregion Singleton
        /// <summary>
        /// The setter also registers the value in the dictionary unless that Id is already present,
        /// in which case the existing entry is kept. Assigning null stores null and then throws
        /// NullReferenceException when Id is read.
        /// </summary>
        public Notifier NotifierDefault
        {
            get
            {
                return m_NotifierDefault;
            }
            set
            {
                m_NotifierDefault = value;
                if (!m_NotifierDictionary.ContainsKey(m_NotifierDefault.Id))
                {
                    m_NotifierDictionary[m_NotifierDefault.Id] = m_NotifierDefault;
                }
            }
        }
        public Boolean DiagEnable
        {
            get { return m_DiagnosticsEnabled; }
        }
        public double DiagId
        {
            get
            {
                return m_DiagId;
            }
        }
        #region internal
        /// <summary>
        /// The first registration for an Id wins; later ones are ignored without a message, and any
        /// exception, such as from a null argument, is swallowed.
        /// </summary>
        internal void i_NotifierAdd(Notifier _Notifier)
        {
            try
            {
                string Msg;
                lock (m_NotifierDictionary)
                {
                    if (!m_NotifierDictionary.ContainsKey(_Notifier.Id))
                    {
                        m_NotifierDictionary[_Notifier.Id] = _Notifier;
                        Msg = string.Format("i_NotifierAdd() NotifierId = {0}", _Notifier.Id.ToString());
                        m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, Msg);
                    }
                }
            }
            catch (Exception e)
            { }
        }
        /// <summary>
        /// Returns null when the Id is unknown or an exception occurs; the service classes'
        /// I_Initialize turns that null into Failure.
        /// </summary>
        internal Notifier i_NotifierGet(Guid _Id)
        {
            Notifier _Notifier = null;

            try
            {
                string Msg;
                lock (m_NotifierDictionary)
                {
                    if (m_NotifierDictionary.ContainsKey(_Id))
                    {
                        _Notifier = m_NotifierDictionary[_Id];
                        Msg = string.Format("i_NotifierGet() NotifierId = {0}", _Notifier.Id.ToString());
                        m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, Msg);
                    }
                }
            }
            catch (Exception e)
            { }

            return _Notifier;
        }
        /// <summary>
        /// Removes and disposes the notifier while holding the dictionary lock, so i_NotifierGet
        /// cannot hand it out in between; an unknown Id does nothing.
        /// </summary>
        internal void i_NotifierRelease(Guid _Id)
        {
            string Msg;
            Notifier _Notifier = null;
            try
            {
                string Msg1;
                lock (m_NotifierDictionary)
                {
                    if (m_NotifierDictionary.ContainsKey(_Id))
                    {
                        _Notifier = m_NotifierDictionary[_Id];
                        m_NotifierDictionary.Remove(_Id);
                        _Notifier.Dispose();
                        Msg1 = string.Format("i_NotifierRelease() NotifierId = {0}", _Id.ToString());
                        m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, Msg1);
                    }
                }
            }
            catch (Exception e)
            { }
        }
        #endregion internal
        #region Diagnostics
        // create diagnostics services. This name will be the name that shows up AddinViewer diagnostic room and
        // the root name of files that trace data is written to.
        private ReturnCodes.enumRetCodes m_DiagCreateSvcs(string DiagName)
        {
            string Msg;
            ReturnCodes.enumRetCodes RetCode = ReturnCodes.enumRetCodes.Failure;
            try
            {
                if (m_DiagnosticsEnabled)
                {
                    IntPtr ptrFactory;
                    Guid clsid = typeof(DiagCollectionClass).GUID;
                    Guid riid = typeof(DiagCollectionFactory).GUID;
                    Guid iid = typeof(DiagCollectionFactoryClass).GUID;
                    ptrFactory = new IntPtr();

                    // The HRESULT is not examined; a non-zero ptrFactory is the only success test.
                    CoGetClassObject(ref clsid, (uint)ManagedVariant.enumCLSCTX.CLSCTX_ALL, new IntPtr(), ref iid, out ptrFactory);
                    if (ptrFactory != IntPtr.Zero)
                    {
                        // The runtime callable wrapper holds its own reference to the factory, so
                        // the reference handed out by CoGetClassObject is released right after
                        // wrapping.
                        m_DiagFactory = (DiagCollectionFactory)Marshal.GetObjectForIUnknown(ptrFactory);
                        Marshal.Release(ptrFactory);
                        if (m_DiagFactory != null)
                        {
                            // Fills m_DiagId and m_DiagObject through ref parameters; a null
                            // object leaves RetCode at Failure and starts no timer.
                            m_DiagFactory.DiagObjectCreate(m_DiagParentId, (short)0, DiagName, ref m_DiagId, ref m_DiagObject);
                            if (m_DiagObject != null)
                            {
                                m_DiagCreateProperties();
                                m_DiagTimer = new System.Timers.Timer();
                                m_DiagTimer.Interval = 1000;
                                m_DiagTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_OnDiagTimerElapsed);
                                m_DiagTimer.Enabled = true;
                                RetCode = ReturnCodes.enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Msg = string.Format("ClipArchive::m_DiagCreateSvcs() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Msg);
            }
            return RetCode;
        }

        /// <summary>
        /// Stops the timer first so no new ticks write to the object being torn down, then releases
        /// the id at the factory, shuts the object down and releases both wrappers; nulling the
        /// fields makes a second call a no-op.
        /// </summary>
        private void m_DiagRelease()
        {
            string Msg;
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagTimer.Enabled = false;
                    m_DiagFactory.DiagObjectRelease(m_DiagId);
                    m_DiagObject.Shutdown();
                    Marshal.ReleaseComObject(m_DiagObject);
                    Marshal.ReleaseComObject(m_DiagFactory);
                    m_DiagObject = null;
                    m_DiagFactory = null;
                }
            }
            catch (Exception e)
            {
                Msg = string.Format("ClipArchive::m_DiagRelease() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Error, Msg);
            }
        }

        // create properties exported for diagnostics viewer
        private void m_DiagCreateProperties()
        {
            try
            {
                if (m_DiagObject != null)
                {
                    Int32 PropId; 
                    // The returned PropId is not kept; the timer addresses this property by
                    // enumDiagProps.DP_CTR instead.
                    m_DiagObject.AddObjectProperty(out PropId, "Diag Ctr", 0);
                }
            }
            catch (Exception e)
            { }
        }
        protected void m_DiagSetProperty(Int32 _PropertyIndex, object _Propery)
        {
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SetObjectProperty(_PropertyIndex, _Propery);
                }
            }
            catch (Exception e)
            {
            }
        }
        private void m_DiagSendMsg(Diagnostics.enumDiagMsgType MsgType, string Msg)
        {
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SendDiagMsg(0, (int)MsgType, Msg);
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Like m_DiagSendMsg, but with _bTrace set it also writes to Trace, which happens even
        /// without a diagnostic object.
        /// </summary>
        private void m_DiagSendMsgEx(Diagnostics.enumDiagMsgType _MsgType, string _Msg, Boolean _bTrace)
        {
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SendDiagMsg(0, (int)_MsgType, _Msg);
                }
                if (_bTrace)
                {
                    string Msg = string.Format("ClipArchive::{0}", _Msg);
                    System.Diagnostics.Trace.WriteLine(Msg);
                }
            }
            catch (Exception ee)
            { }
        }
        #endregion Diagnostics
    }
}
