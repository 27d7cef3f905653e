/*
 * Serves one WS-HTTP client per WCF session by polling instead of callbacks. After I_Initialize
 * picks a Notifier and I_Subscribe registers this instance, I_CallbackPostEvent appends each event
 * whose id the client listed to one Variant array. I_GetEvents returns that batch as bytes and
 * empties it. I_Unsubscribe resets the subscriber id, so the client can subscribe again under a
 * new one. A faulted channel or Dispose runs m_Close, after which the subscribe, event-list,
 * polling and posting calls do nothing.
 */
using _calnoTo;
using ManagedVariant;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Linq;

namespace WcfServiceNotifier
{
    /// <summary>
    /// PerSession keeps the collected events alive between the client's polls, since one instance
    /// serves the whole session.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServiceNotifierWsHttp : IServiceNotifierWsHttp, IServiceNotifierCommon, IDisposable
    {
        #region Data Members
        protected Guid m_Id;

        private Guid m_SubscriberId = Guid.Empty;
        private Notifier m_Notifier;

        /// <summary>
        /// Pending events, also used as their lock; never replaced, only cleared.
        /// </summary>
        private Variant m_vPostedEvents;

        private List<Int32> m_EventIDs;
        private object m_CloseSynch;
        private bool m_bClosed;
        string m_RemoteIPAddress;
        #endregion Data Members
        #region Constructors
        private ServiceNotifierWsHttp()
        {
            m_Id = Guid.NewGuid();

            m_CloseSynch = new Object();

            m_EventIDs = new List<Int32>();
            m_vPostedEvents = new Variant();

            OperationContext.Current.Channel.Faulted += new EventHandler(m_OnChannelFaulted);
            OperationContext.Current.Channel.Closed += new EventHandler(m_OnChannelClosed);

            string Msg;
            MessageProperties prop = OperationContext.Current.IncomingMessageProperties;
            // The endpoint property is read without a null check, so the constructor throws when
            // the incoming message carries none.
            RemoteEndpointMessageProperty endpoint = prop[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
            m_RemoteIPAddress = endpoint.Address;
            Msg = string.Format("ServiceNotifierWsHttp[{0}]::ServiceNotifierWsHttp() remote client {1}", m_Id.ToString(), m_RemoteIPAddress);
            Trace.WriteLine(Msg);
        }
        #endregion Constructors
        #region Public Methods
        #region IDisposable
        public void Dispose()
        {
            try
            {
                string Msg = string.Format("ServiceNotifierWsHttp[{0}]::Dispose() remote client {1} enter", m_Id.ToString(), m_RemoteIPAddress);
                Trace.WriteLine(Msg);
                m_Close();
                GC.SuppressFinalize(this);
                Msg = string.Format("ServiceNotifierWsHttp[{0}]::Dispose() remote client {1} leave", m_Id.ToString(), m_RemoteIPAddress);
                Trace.WriteLine(Msg);
            }
            catch (Exception) { }
        }
        #endregion IDisposable
        #region IServiceNotifierCommon
        /// <summary>
        /// Same selection as the net.tcp service: empty Guid for the default notifier, otherwise a
        /// registry lookup; null gives Failure.
        /// </summary>
        public Int32 I_Initialize(Guid _Id)
        {
            string Msg;
            ReturnCodes.enumRetCodes RetCode = ReturnCodes.enumRetCodes.Failure;
            try
            {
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
                    Msg = string.Format("IServiceNotifierWsHttp[{0}]::I_Initialize() SUCCESS ID = {1}", m_Id.ToString(), m_Notifier.Id.ToString());
                    Trace.WriteLine(Msg);
                    RetCode = ReturnCodes.enumRetCodes.Success;
                }
            }
            catch (Exception e)
            {
                Msg = string.Format("IServiceNotifierWsHttp[{0}]::I_Initialize() Exception = {1}", m_Id.ToString(), e.Message);
                Trace.WriteLine(Msg);
            }
            return (Int32)RetCode;
        }
        /// <summary>
        /// No worker or callback channel is needed, since events are only collected for
        /// I_GetEvents; requires a successful I_Initialize first.
        /// </summary>
        public void I_Subscribe()
        {
            if (!m_bClosed)
            {
                if (m_SubscriberId == Guid.Empty)
                {
                    m_SubscriberId = Guid.NewGuid();

                    m_Notifier.Subscribe(this, m_SubscriberId);

                    string Msg = string.Format("IServiceNotifierWsHttp[{0}]::I_Subscribe() remote client {1} has SubscribeId = {2}", m_Id.ToString(), m_RemoteIPAddress, m_SubscriberId.ToString());
                    Trace.WriteLine(Msg);
                }
            }
        }
        /// <summary>
        /// Resets m_SubscriberId whether or not the Notifier reported a removal, and traces only
        /// when it did.
        /// </summary>
        public void I_Unsubscribe()
        {
            if (!m_bClosed)
            {
                if (m_SubscriberId != Guid.Empty)
                {
                    if (m_Notifier.Unsubscribe(m_SubscriberId))
                    {
                        string Msg = string.Format("IServiceNotifierWsHttp[{0}]::I_Unsubscribe() remote client {1} has SubscribeId = {2}", m_Id.ToString(), m_RemoteIPAddress, m_SubscriberId.ToString());
                        Trace.WriteLine(Msg);
                    }
                    m_SubscriberId = Guid.Empty;
                }
            }
        }
        public void I_EventAdd(Int32 _EventId)
        {
            if (!m_bClosed)
            {
                lock (m_EventIDs)
                {
                    if (!m_EventIDs.Contains(_EventId))
                    {
                        m_EventIDs.Add(_EventId);
                        string Msg = string.Format("IServiceNotifierWsHttp[{0}]::I_EventAdd() remote client {1} Event Id = {2}", m_Id.ToString(), m_RemoteIPAddress, _EventId.ToString());
                        Trace.WriteLine(Msg);
                    }
                }
            }
        }
        public void I_EventRemove(Int32 _EventId)
        {
            if (!m_bClosed)
            {
                lock (m_EventIDs)
                {
                    if (m_EventIDs.Contains(_EventId))
                    {
                        m_EventIDs.Remove(_EventId);
                        string Msg = string.Format("IServiceNotifierWsHttp[{0}]::I_EventRemove() remote client {1} Event Id = {2}", m_Id.ToString(), m_RemoteIPAddress, _EventId.ToString());
                        Trace.WriteLine(Msg);
                    }
                }
            }
        }
        public Int32 I_ConnectionStatus()
        {
            string Msg;
            Int32 RetCode = (Int32)ReturnCodes.enumRetCodes.Failure;
            try
            {
                if (!m_bClosed)
                    RetCode = (Int32)ReturnCodes.enumRetCodes.Success;
            }
            catch (Exception e)
            {
                Msg = string.Format("IServiceNotifierWsHttp[{0}]::I_ConnectionStatus() catch(Exception) = {1}", m_Id.ToString(), e.Message);
                Trace.WriteLine(Msg);
            }
            return RetCode;
        }
        /// <summary>
        /// Returns null when closed or nothing is pending. Converting and clearing under one lock
        /// means an event posted concurrently lands in this batch or the next, never both or
        /// neither; two pending events come back serialized together as {id, payload} entries in
        /// one byte array.
        /// </summary>
        public Byte[] I_GetEvents()
        {
            Byte[] rgBytes = null;
            if (!m_bClosed)
            {
                lock (m_vPostedEvents)
                {
                    if (!m_vPostedEvents.IsEmpty())
                    {
                        rgBytes = m_vPostedEvents.ToByteArray();
                        m_vPostedEvents.Clear();
                    }
                }
            }
            return rgBytes;
        }
        #endregion IServiceNotifierCommon
        #endregion Public Methods
        #region Private Methods
        #region IServiceNotifierCommon
        /// <summary>
        /// Locks m_EventIDs then m_vPostedEvents, while I_GetEvents takes only the latter, so no
        /// opposite lock order occurs. Events for listed ids pile up until the next poll, with no
        /// size limit here.
        /// </summary>
        public void I_CallbackPostEvent(Int32 _EventId, Byte[] _Event)
        {
            if (!m_bClosed)
            {
                lock (m_EventIDs)
                {
                    if (m_EventIDs.Contains(_EventId))
                    {
                        lock (m_vPostedEvents)
                        {
                            m_vPostedEvents.ArrayAddField(new Variant(new object[] { _EventId, _Event }));
                        }
                    }
                }
            }
        } 
        #endregion IServiceNotifierCommon
        /// <summary>
        /// Closing alone does not run m_Close; only a fault or Dispose does.
        /// </summary>
        private void m_OnChannelClosed(object sender, EventArgs e)
        {
        }
        private void m_OnChannelFaulted(object sender, EventArgs e)
        {
            string Msg = string.Format("ServiceNotifierWsHttp[{0}]::m_OnChannelFaulted() remote client {1}", m_Id.ToString(), m_RemoteIPAddress);
            Trace.WriteLine(Msg);
            m_Close();
        }
        /// <summary>
        /// Does its work once under m_CloseSynch; I_Unsubscribe runs before m_bClosed is set
        /// because it returns early once closed.
        /// </summary>
        private void m_Close()
        {
            lock (m_CloseSynch)
            {
                if (!m_bClosed)
                {
                    I_Unsubscribe();

                    if (m_vPostedEvents != null)
                        m_vPostedEvents.Clear();
                    m_EventIDs.Clear();

                    m_bClosed = true;
                }
            }
        }
        #endregion Private Methods
    }
}
