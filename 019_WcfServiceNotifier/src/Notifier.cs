/*
 * Keeps a reference-counted set of subscribers keyed by Guid and fans out each posted event to all
 * of them, dropping any subscriber whose callback throws. Session services share one instance
 * through NotifierManager: the dynamic service creates it and counts holders with g_AddRef and
 * g_ReleaseRef, subscribers register through Subscribe, and publishers call PostEvent.
 * m_Subscribers is the shared state, and its dictionary is also the lock for every access to it.
 * When g_Diagnostics enables them, a COM diagnostic object mirrors the reference count, the id and
 * a counter bumped once a second. Dispose tears that object down.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using _calnoTo;
using BraviVik;
using System.Timers;
using System.Diagnostics;
using DbgLedApi;
using System.ServiceModel;

namespace WcfServiceNotifier
{
    public class Notifier : IDisposable
    {
        /// <summary>
        /// Property indexes passed to SetObjectProperty. They follow the order of the
        /// AddObjectProperty calls in m_DiagCreateProperties, so change both together.
        /// </summary>
        private enum enumDiagProps
        {
            DP_CTR = 0,
            DP_REF_CNT,
            DP_ID,
            NUM_DIAG_PROPS,
        }

        // properties
        private Guid m_Id;
        /// <summary>
        /// Number of holders, starting at 0. Only g_AddRef and g_ReleaseRef change it, and they do
        /// not lock, so callers must serialize them; ServiceNotifierDynamic does this with its
        /// static lock.
        /// </summary>
        private int m_RefCnt = 0;
        /// <summary>
        /// Maps each subscriber id to its callback target, with at most one entry per id. The
        /// dictionary object is also the lock for Subscribe, Unsubscribe and PostEvent.
        /// </summary>
        private Dictionary<Guid, IServiceNotifierCommon> m_Subscribers = null;

        // diagnostics
        private bool m_DiagnosticsEnabled = false;
        /// <summary>
        /// Filled in by DiagObjectCreate and later passed to DiagObjectRelease to free the same
        /// object.
        /// </summary>
        private double m_DiagId = 0;
        /// <summary>
        /// Created only after the diagnostic object exists. It ticks every 1000 ms on a thread-pool
        /// thread.
        /// </summary>
        private System.Timers.Timer m_DiagTimer = null;
        private DiagCollectionFactory m_DiagFactory = null;
        /// <summary>
        /// Every diagnostic helper checks this for null, so they do nothing while diagnostics are
        /// off or creation failed.
        /// </summary>
        private VelviVoDiagObject m_DiagObject = null;
        /// <summary>
        /// Value published to DP_CTR; it is post-incremented on each timer tick.
        /// </summary>
        private Int32 m_DiagCtr = 0;

        /// <summary>
        /// Win32 COM entry point that m_DiagCreateSvcs uses to fetch the diagnostics factory's
        /// class object directly.
        /// </summary>
        [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CoGetClassObject(ref System.Guid rclsid, uint dwClsContext, IntPtr pServerInfo, ref System.Guid riid, out IntPtr ppv);
        /// <summary>
        /// Only stores the id and allocates the subscriber map. Diagnostics stay off until
        /// g_Diagnostics, so the catch's message goes nowhere because m_DiagObject is still null.
        /// </summary>
        public Notifier(Guid _Id)
        {
            string s;
            try
            {
                m_Id = _Id;
                m_Subscribers = new Dictionary<Guid, IServiceNotifierCommon>();
            }
            catch (Exception e)
            {
                s = string.Format("m_CMND_Id() Exception = {0}", e.Message);
                m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, s);
            }
        }

        /// <summary>
        /// Only tears down diagnostics; subscribers stay in the map.
        /// ServiceNotifierDynamic.I_Release calls this after the last reference is gone and the
        /// notifier has been removed from NotifierManager.
        /// </summary>
        public void Dispose()
        {
            string s;
            try
            {
                // TRACE:
                System.Diagnostics.Trace.WriteLine("Notifier::Dispose() enter");
                m_DiagRelease();
                // TRACE:
                System.Diagnostics.Trace.WriteLine("Notifier::Dispose() leave");
            }
            catch (Exception e)
            {
                s = string.Format("Notifie::Dispose() catch (Exception) = {0}", e.Message);
                System.Diagnostics.Trace.WriteLine(s);
            }
        }


        // *********************************************************************
        // timer handler
        private void m_OnDiagTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread and sets the counter only while a diagnostic object exists.
            // For example, after three ticks DP_CTR has been set to 0, 1 and 2, and m_DiagCtr
            // holds 3.
            if (m_DiagObject != null)
            {
                m_DiagObject.SetObjectProperty((Int32)enumDiagProps.DP_CTR, m_DiagCtr++);
            }
        }

        public Guid Id
        {
            get { return m_Id; }
        }

        // *********************************************************************
        // diagnostics
        public int g_Diagnostics(bool _DiagnosticsEnable, double _DiagParentId, string _DiagName)
        {
            // Stores the flag and, when it is true, creates the diagnostic object under
            // _DiagParentId labelled _DiagName. The method returns 1 whatever happens, because the
            // result of m_DiagCreateSvcs is not passed on.
            string s;
            int ret = 1;
            try
            {
                m_DiagnosticsEnabled = _DiagnosticsEnable;
                m_DiagCreateSvcs(_DiagName, _DiagParentId);
            }
            catch (Exception e)
            {
                // TRACE:
                s = string.Format("ClipArchive::g_Diagnostics() Exception = {0}", e.Message);
                Trace.WriteLine(s);
            }
            return ret;
        }

        // *********************************************************************
        public void g_AddRef()
        {
            // Adds one holder and mirrors the new count to the DP_REF_CNT property.
            ++m_RefCnt;
            this.m_DiagSetProperty((int)enumDiagProps.DP_REF_CNT, m_RefCnt);
        }

        // *********************************************************************
        public bool g_ReleaseRef()
        {
            // Removes one holder and returns true only when the count lands exactly on 0, which
            // tells the caller to unregister and dispose the notifier. With two holders, the first
            // call leaves 1 and returns false, and the second leaves 0 and returns true.
            bool bLastClient = false;
            --m_RefCnt;
            if (m_RefCnt == 0)
            {
                bLastClient = true;
            }
            this.m_DiagSetProperty((int)enumDiagProps.DP_REF_CNT, m_RefCnt);
            return bLastClient;
        }

        // *********************************************************************
        /// <summary>
        /// Adds a message subscriber to the list of subscribers.
        /// </summary>
        /// <param name="_Subscriber">The object that will handle
        /// receiving the message.</param>
        public void Subscribe(object _Subscriber, Guid _SubscriberId)
        {
            string s;
            try
            {
                IServiceNotifierCommon pSubscriber = _Subscriber as IServiceNotifierCommon;
                lock (m_Subscribers)
                {
                    // A repeated id replaces the earlier callback target, so a subscriber that
                    // registers again under the same Guid keeps a single entry and is called once
                    // per event.
                    if (m_Subscribers.ContainsKey(_SubscriberId) == false)
                    {
                        m_Subscribers.Add(_SubscriberId, pSubscriber);
                    }
                    else
                    {
                        m_Subscribers.Remove(_SubscriberId);
                        m_Subscribers.Add(_SubscriberId, pSubscriber);
                    }
                }
            }
            catch (Exception _e)
            {
                s = string.Format("Notifier(Singleton)::Subscribe() Exception = {0}", _e.Message);
                System.Diagnostics.Trace.WriteLine(s);
            }
        }

        // *********************************************************************
        /// <summary>
        /// Removes a message subscriber from the list of subscribers.
        /// </summary>
        /// <param name="_SubscriberId">The id of the subscriber to remove from the
        /// list of subscribers.</param>
        public bool Unsubscribe(Guid _SubscriberId)
        {
            bool bOk = false;
            string s;
            try
            {
                lock (m_Subscribers)
                {
                    // Returns true only if the id was present. Unknown or already removed ids
                    // return false and change nothing.
                    if (m_Subscribers.ContainsKey(_SubscriberId) == true)
                    {
                        m_Subscribers.Remove(_SubscriberId);
                        bOk = true;
                    }
                }
            }
            catch (Exception _e)
            {
                s = string.Format("Notifier(Singleton)::Unsubscribe() Exception = {0}", _e.Message);
                System.Diagnostics.Trace.WriteLine(s);
            }
            return bOk;
        }

        // *********************************************************************
        /// <summary>
        /// Sends a message to all subscribers to this message type.
        /// </summary>
        /// <param name="_EventData">Message being sent to subscribers.</param>
        public void PostEvent(int _EventId, byte[] _EventData)
        {
            string s;
            try
            {
                // loop through all recipients for supplied message
                lock (m_Subscribers)
                {
                    // Failed ids are collected and removed after the loop, because removing from a
                    // Dictionary while enumerating it makes the enumerator throw.
                    List<Guid> failedSubscribers = new List<Guid>();
                    // Each callback runs on the posting thread while the lock is held. Subscribe
                    // and Unsubscribe on other threads wait until every subscriber has been
                    // called, so one slow callback delays the whole post.
                    foreach (KeyValuePair<Guid, IServiceNotifierCommon> kvp in m_Subscribers)
                    {
                        try
                        {
                            // A subscriber that throws does not stop delivery to the others.
                            kvp.Value.I_CallbackPostEvent(_EventId, _EventData);
                        }
                        catch (Exception _e)
                        {
                            // Remove from subscribers list
                            failedSubscribers.Add(kvp.Key);
                            s = string.Format("Notifier(Singleton)::PostEvent() ****************EXCEPTION************** \nException = {0}", _e.Message);
                            Trace.WriteLine(s);
                        }
                    }
                    foreach (Guid failedId in failedSubscribers)
                    {
                        // Unsubscribe takes the same lock again. Monitor locks are reentrant for
                        // the owning thread, so this does not block.
                        this.Unsubscribe(failedId);
                    }
                }
            }
            catch (Exception _e)
            {
                s = string.Format("Notifier(Singleton)::PostEvent() Exception = {0}", _e.Message);
                System.Diagnostics.Trace.WriteLine(s);
            }
        }

        // *********************************************************************
        // debug led state call
        ReturnCodes.enumRetCodes m_LedModeSet(enumDebugLeds _LedPosition, enumLedState _RedState, enumLedState _GreenState)
        {
            // Creates a fresh LedCtrl for each call and returns its result, or Failure if
            // constructing it or the call throws.
            string s;
            ReturnCodes.enumRetCodes retCode = ReturnCodes.enumRetCodes.Failure;
            LedCtrl pLedCtrl = null;
            try
            {
                pLedCtrl = new LedCtrl();
                retCode = pLedCtrl.SetDbgLED((UInt16)_LedPosition, _RedState, _GreenState);
            }
            catch (Exception _e)
            {
                // TRACE:
                s = string.Format("m_LedModeSet() catch (Exception) = {0}", _e.Message);
                Trace.WriteLine(s);
            }
            return retCode;
        }

        /// <summary>
        /// Same pattern as m_LedModeSet, but reads the red and green states back through the ref
        /// arguments. Failure is returned if anything throws.
        /// </summary>
        ReturnCodes.enumRetCodes m_LedModeGet(enumDebugLeds _LedPosition, ref enumLedState _RedState, ref enumLedState _GreenState)
        {
            string s;
            ReturnCodes.enumRetCodes retCode = ReturnCodes.enumRetCodes.Failure;
            LedCtrl pLedCtrl = null;
            try
            {
                pLedCtrl = new LedCtrl();
                retCode = pLedCtrl.GetDbgLED((UInt16)_LedPosition, out _RedState, out _GreenState);
            }
            catch (Exception _e)
            {
                // TRACE:
                s = string.Format("m_LedModeGet() catch (Exception) = {0}", _e.Message);
                Trace.WriteLine(s);
            }
            return retCode;
        }

        // *********************************************************************
        private ReturnCodes.enumRetCodes m_DiagCreateSvcs(string DiagName, double _DiagParentId)
        {
            // Does nothing and returns Failure unless diagnostics were enabled. Success needs
            // every step: a class object pointer, a successful cast to the factory, and a created
            // diagnostic object. If any step fails, the later fields stay null and the result is
            // Failure.
            string s;
            ReturnCodes.enumRetCodes ret = ReturnCodes.enumRetCodes.Failure;
            try
            {
                // consume variDiag collection service
                if (m_DiagnosticsEnabled == true)
                {
                    Guid CLSID_DiagCollectionFactory = typeof(DiagCollectionClass).GUID;
                    Guid IID_IDiagCollectionFactory = typeof(DiagCollectionFactory).GUID; // IID_IDiagCollectionFactory
                    Guid CLSID_DiagCollectionFactoryElevated = typeof(DiagCollectionFactoryClass).GUID;
                    IntPtr pUnk = new IntPtr();
                    // The HRESULT is ignored; only a non-zero pointer counts as success.
                    CoGetClassObject(ref CLSID_DiagCollectionFactory, 4, IntPtr.Zero, ref IID_IDiagCollectionFactory, out pUnk);
                    if (pUnk != IntPtr.Zero)
                    {
                        // The runtime callable wrapper takes its own reference to the object, so
                        // the raw pointer's reference from CoGetClassObject is released right
                        // away.
                        m_DiagFactory = Marshal.GetObjectForIUnknown(pUnk) as DiagCollectionFactory;
                        Marshal.Release(pUnk);
                        if (m_DiagFactory != null)
                        {   // factory exists
                            // Fills m_DiagId and m_DiagObject through the ref arguments;
                            // DiagObjectRelease needs m_DiagId later.
                            m_DiagFactory.DiagObjectCreate(_DiagParentId, (Int16)0, DiagName, ref m_DiagId, ref m_DiagObject);
                            if (m_DiagObject != null)
                            {   // object created add properties
                                // Properties are added before the timer starts, so the first tick
                                // already has a DP_CTR to set.
                                this.m_DiagCreateProperties();
                                // start our timer
                                m_DiagTimer = new System.Timers.Timer(1000);
                                m_DiagTimer.Elapsed += this.m_OnDiagTimerElapsed;
                                m_DiagTimer.Enabled = true;
                                ret = ReturnCodes.enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (Exception _e)
            {
                s = string.Format("ClipArchive::m_DiagCreateSvcs() catch (Exception) = {0}", _e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, s);
            }
            return ret;
        }

        // *********************************************************************
        private void m_DiagRelease()
        {
            string s;
            try
            {
                // Keyed on m_DiagObject. In m_DiagCreateSvcs the factory is set before it and the
                // timer right after it. Nulling both fields at the end makes a second call a
                // no-op.
                if (m_DiagObject != null)
                {
                    // The timer stops first so that ticks stop setting properties on an object
                    // that is being shut down.
                    m_DiagTimer.Enabled = false;
                    // release this object and its properties
                    m_DiagFactory.DiagObjectRelease(m_DiagId);
                    m_DiagObject.Shutdown();
                    Marshal.ReleaseComObject(m_DiagObject);
                    Marshal.ReleaseComObject(m_DiagFactory);
                    m_DiagObject = null;
                    m_DiagFactory = null;
                }
            }
            catch (Exception _e)
            {
                s = string.Format("ClipArchive::m_DiagRelease() catch (Exception) = {0}", _e.Message);
                this.m_DiagSendMsg(Diagnostics.enumDiagMsgType.Info, s);
            }
        }

        // *********************************************************************
        private void m_DiagCreateProperties()
        {
            // Adds the three properties in enumDiagProps order with their starting values,
            // ignoring the returned ids. Any error is swallowed, which can leave diagnostics
            // partly set up.
            try
            {
                if (m_DiagObject != null)
                {
                    int propId;
                    m_DiagObject.AddObjectProperty(out propId, "Diag Ctr", 0);
                    m_DiagObject.AddObjectProperty(out propId, "Reference Cnt", m_RefCnt);
                    m_DiagObject.AddObjectProperty(out propId, "Id", m_Id.ToString());
                }
            }
            catch (Exception) { }
        }

        // *********************************************************************
        protected void m_DiagSetProperty(int _PropertyIndex, object _Propery)
        {
            // Ignored while diagnostics are off. Errors are swallowed, so bookkeeping such as
            // g_AddRef never fails because of diagnostics.
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SetObjectProperty(_PropertyIndex, _Propery);
                }
            }
            catch (Exception) { }
        }

        // *********************************************************************
        private void m_DiagSendMsg(Diagnostics.enumDiagMsgType MsgType, string Msg)
        {
            // Sends to the diagnostic object only. Unlike m_DiagSendMsgEx it never traces, so its
            // messages are lost while diagnostics are off.
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SendDiagMsg(0, (int)MsgType, Msg);
                }
            }
            catch (Exception) { }
        }

        // *********************************************************************
        private void m_DiagSendMsgEx(Diagnostics.enumDiagMsgType _MsgType, string _Msg, bool _bTrace)
        {
            // Same as m_DiagSendMsg, but when _bTrace is true it also writes a prefixed copy to
            // Trace, even if no diagnostic object exists.
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SendDiagMsg(0, (int)_MsgType, _Msg);
                }
                // also trace to debug monitor
                if (_bTrace == true)
                {
                    string s = string.Format("ClipArchive::{0}", _Msg);
                    System.Diagnostics.Trace.WriteLine(s);
                }
            }
            catch (Exception) { }
        }
    }
}
