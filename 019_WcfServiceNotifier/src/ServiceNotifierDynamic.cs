/*
 * Per-session WCF service that lets a client create or attach to a shared Notifier by id and hold
 * one reference to it. I_Create and I_Release run under one static lock shared by all sessions, so
 * the lookup, creation and registration in NotifierManager, and the matching release, are atomic.
 * Both return 0 for success and 1 for failure.
 */
using _calnoTo;
using System;
using System.Diagnostics;
using System.ServiceModel;

namespace WcfServiceNotifier
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServiceNotifierDynamic : IServiceNotifierDynamic, IDisposable
    {
        protected Notifier m_Notifier = null;
        protected Guid m_Id = Guid.Empty;
        /// <summary>
        /// The lock is static so that it serializes across sessions. With a per-instance lock, two
        /// sessions creating the same id could both miss the lookup and register two notifiers.
        /// </summary>
        private static readonly object s_CreateLock = new object();

        private ServiceNotifierDynamic()
        {
        }

        /// <summary>
        /// Only traces. The reference taken through I_Create is dropped only by I_Release.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // TRACE:
                string s = string.Format("ServiceNotifierDynamic[{0}]::Dispose() enter", this.m_Id.ToString());
                Trace.WriteLine(s);

                // TRACE:
                s = string.Format("ServiceNotifierDynamic[{0}]::Dispose() leave", this.m_Id.ToString());
                Trace.WriteLine(s);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns 0 on every call, which this service's comments call connected. The named-pipe
        /// service uses 1 for open instead.
        /// </summary>
        public int I_ConnectionStatus()
        {
            int csState = 1;   // CONN_STATE_IDLE;
            try
            {
                csState = 0;   // CONN_STATE_CONNECTED;
            }
            catch (Exception) { }
            return csState;
        }

        public int I_Create(Guid _Id, bool _DiagEnable, double _DiagParentId)
        {
            int ret = 1;    // failure
            try
            {
                lock (s_CreateLock)
                {
                    // An existing notifier for this id is reused. Otherwise a new one is created,
                    // with diagnostics parented to the manager's diagnostic id, and registered
                    // while the lock is still held.
                    m_Notifier = NotifierManager.Instance.i_NotifierGet(_Id);
                    if (m_Notifier == null)
                    {
                        m_Notifier = new Notifier(_Id);
                        m_Notifier.g_Diagnostics(_DiagEnable, NotifierManager.Instance.DiagId, "Notifier Dynamic: " + _Id.ToString());
                        NotifierManager.Instance.i_NotifierAdd(m_Notifier);
                    }
                    m_Notifier.g_AddRef();
                }
                ret = 0;
            }
            catch (Exception _e)
            {
            }
            return ret;
        }

        public int I_Release()
        {
            int ret = 1;    // failure
            try
            {
                lock (s_CreateLock)
                {
                    if (m_Notifier != null)
                    {
                        // Only the last holder removes the notifier from the manager and disposes
                        // it. m_Notifier is cleared either way, so a second I_Release in the same
                        // session returns 1.
                        if (m_Notifier.g_ReleaseRef() == true)
                        {
                            NotifierManager.Instance.i_NotifierRelease(m_Notifier.Id);
                            m_Notifier.Dispose();
                        }
                        m_Notifier = null;
                        ret = 0;
                    }
                }
            }
            catch (Exception _e)
            {
            }
            return ret;
        }
    }
}
