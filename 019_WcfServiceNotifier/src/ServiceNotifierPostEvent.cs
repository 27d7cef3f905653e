/*
 * Per-session publisher endpoint. After I_Initialize selects a notifier, each I_PostEvent hands
 * the event to that notifier, which calls all its subscribers before the call returns. The session
 * holds no notifier reference count, and its channel handlers and Dispose only trace.
 */
using System;
using System.ServiceModel;
using _calnoTo;
using System.Diagnostics;
using ManagedVariant;

namespace WcfServiceNotifier
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServiceNotifierPostEvent : IServiceNotifierPostEvent, IDisposable
    {
        /// <summary>
        /// Random per-session id, used only in trace output.
        /// </summary>
        protected Guid m_Id = Guid.NewGuid();
        private Notifier m_Notifier = null;

        public ServiceNotifierPostEvent()
        {
            OperationContext.Current.Channel.Faulted += new EventHandler(this.m_OnChannelFaulted);
            OperationContext.Current.Channel.Closed += new EventHandler(this.m_OnChannelClosed);
            // TRACE:
            string s = string.Format("ServiceNotifierPostEvent[{0}]::ServiceNotifierPostEvent() called", m_Id.ToString());
            Trace.WriteLine(s);
        }

        public void Dispose()
        {
            try
            {
                // TRACE:
                string s = string.Format("ServiceNotifierPostEvent[{0}]::Dispose() enter", m_Id.ToString());
                Trace.WriteLine(s);
                GC.SuppressFinalize(this);
                // TRACE:
                s = string.Format("ServiceNotifierPostEvent[{0}]::Dispose() leave", m_Id.ToString());
                Trace.WriteLine(s);
            }
            catch (Exception _e)
            {
            }
        }

        private void m_OnChannelClosed(System.Object sender, EventArgs e)
        {
            // TRACE:
            string s = string.Format("ServiceNotifierPostEvent[{0}]::OnChannelClosed() local client", m_Id.ToString());
            Trace.WriteLine(s);
        }

        private void m_OnChannelFaulted(System.Object sender, EventArgs e)
        {
            // TRACE:
            string s = string.Format("ServiceNotifierPostEvent[{0}]::m_OnChannelFaulted() called", m_Id.ToString());
            Trace.WriteLine(s);
        }

        public int I_Initialize(Guid _Id)
        {
            string s;
            ReturnCodes.enumRetCodes rc = ReturnCodes.enumRetCodes.Failure;
            try
            {
                // An empty Guid selects the manager's default notifier. Any other id must already
                // be registered; otherwise Failure is returned and m_Notifier stays null.
                if (_Id == Guid.Empty)
                {
                    m_Notifier = NotifierManager.Instance.NotifierDefault;
                }
                else
                {
                    m_Notifier = NotifierManager.Instance.i_NotifierGet(_Id);
                }
                if (m_Notifier != null)
                {
                    rc = ReturnCodes.enumRetCodes.Success;
                }
            }
            catch (Exception _e)
            {
                // TRACE:
                s = string.Format("ServiceNotifierNetTcp[{0}]::I_Initialize() Exception = {1}", m_Id.ToString(), _e.Message);
                Trace.WriteLine(s);
            }
            return (int)rc;
        }

        /// <summary>
        /// Returns 0 on every call.
        /// </summary>
        public int I_ConnectionStatus()
        {
            string s;
            int csState = 1;   // CONN_STATE_IDLE;
            try
            {
                csState = 0;   // CONN_STATE_CONNECTED;
            }
            catch (Exception _e)
            {
                // TRACE:
                s = string.Format("ServiceNotifierPostEvent[{0}]::I_ConnectionStatus() Exception = {1}", m_Id.ToString(), _e.Message);
                Trace.WriteLine(s);
            }
            return csState;
        }

        public void I_PostEvent(int EventId, byte[] EventData)
        {
            // Requires a successful I_Initialize first. The call is synchronous:
            // Notifier.PostEvent calls every subscriber under its lock and drops those that throw,
            // so this call reports no delivery failures.
            m_Notifier.PostEvent(EventId, EventData);
        }
    }
}
