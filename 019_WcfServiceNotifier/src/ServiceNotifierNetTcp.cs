/*
 * Serves one net.tcp client per WCF session, pushing the events it asked for over the client's
 * callback channel. I_Initialize picks a Notifier; I_Subscribe takes the callback channel, starts
 * a worker thread and registers with the Notifier; I_EventAdd and I_EventRemove maintain the
 * wanted ids. I_CallbackPostEvent queues matching events and signals the worker, which sends one
 * per wake through MonoWcfWorkaround.Send and sends a watchdog call after 2 idle seconds. A
 * non-fault send failure, a faulted channel or Dispose unsubscribes and stops the worker. After
 * m_Close the subscribe, event-list and posting calls do nothing, and I_ConnectionStatus reports
 * Failure.
 */
using _calnoTo;
using ManagedVariant;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Linq;
using System.Threading;
using System.Collections;


namespace WcfServiceNotifier
{
    /// <summary>
    /// PerSession makes WCF keep one instance per client session, so these fields hold a single
    /// client's state across calls.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServiceNotifierNetTcp : IServiceNotifierNetTcp, IServiceNotifierCommon, IDisposable
    {
        #region internal types
        /// <summary>
        /// Values double as indices into m_PostEventWO, matching what WaitHandle.WaitAny returns:
        /// Exit is 0, Start is 1 and NumEvents (2) sizes the array. When both are signalled WaitAny
        /// reports the lower index, so Exit wins over Start.
        /// </summary>
        internal enum enumThreadPostEvents
        {
            Exit,
            Start,
            NumEvents
        } 
        #endregion internal types

         #region Data Members
        protected Guid m_Id;

        /// <summary>
        /// Empty means not subscribed. Only I_Subscribe sets it and nothing in this class resets
        /// it, so after I_Unsubscribe a further I_Subscribe call does nothing.
        /// </summary>
        private Guid m_SubscriberId = Guid.Empty;
        private Notifier m_Notifier;
        IServiceNotifierEvents m_IServiceNotifierEvents;

        /// <summary>
        /// Event ids the client wants; its lock also serializes I_CallbackPostEvent, which checks
        /// it before queueing.
        /// </summary>
        private List<Int32> m_EventIDs;
        /// <summary>
        /// FIFO of two-field Variants {event id, payload} waiting for the worker, guarded by its
        /// own lock.
        /// </summary>
        private Queue<Variant> m_PostedEvents;

        private Thread m_PostEventThread;
        AutoResetEvent[] m_PostEventWO;
        private object m_CloseSynch;
        private bool m_bClosed;
        string m_RemoteIPAddress;
        #endregion Data Members

        #region Constructors
        /// <summary>
        /// Must run inside a WCF operation, since it reads OperationContext.Current to hook the
        /// channel's Faulted and Closed events and to read the caller's address.
        /// </summary>
        private ServiceNotifierNetTcp()
        {
            m_Id = Guid.NewGuid();

            m_CloseSynch = new Object();

            m_EventIDs = new List<Int32>();
            m_PostedEvents = new Queue<Variant>();

            OperationContext.Current.Channel.Faulted += new EventHandler(m_OnChannelFaulted);
            OperationContext.Current.Channel.Closed += new EventHandler(m_OnChannelClosed);

            string Msg;
            MessageProperties prop = OperationContext.Current.IncomingMessageProperties;
            // Mono's net.tcp supplies no remote endpoint property; the address is then left null.
            RemoteEndpointMessageProperty endpoint = prop.ContainsKey(RemoteEndpointMessageProperty.Name) ? prop[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty : null;
            m_RemoteIPAddress = endpoint != null ? endpoint.Address : null;
            Msg = string.Format("ServiceNotifierNetTcp[{0}]::ServiceNotifierNetTcp() remote client {1}", m_Id.ToString(), m_RemoteIPAddress);
            Trace.WriteLine(Msg);
        }
        #endregion Constructors
        #region Public Methods
        #region IDisposable
        /// <summary>
        /// m_Close does its work only once, so Dispose after a channel fault just traces;
        /// exceptions are swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                string Msg = string.Format("ServiceNotifierNetTcp[{0}]::Dispose() remote client {1} enter", m_Id.ToString(), m_RemoteIPAddress);
                Trace.WriteLine(Msg);
                m_Close();
                GC.SuppressFinalize(this);
                Msg = string.Format("ServiceNotifierNetTcp[{0}]::Dispose() remote client {1} leave", m_Id.ToString(), m_RemoteIPAddress);
                Trace.WriteLine(Msg);
            }
            catch (Exception) { }
        }
        #endregion IDisposable
        #region IServiceNotifierCommon
        /// <summary>
        /// An empty Guid selects the manager's default notifier, any other Guid a registered one;
        /// Success only when one is found. I_Subscribe dereferences m_Notifier, so this must
        /// succeed first.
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
                    RetCode = ReturnCodes.enumRetCodes.Success;
                }
            }
            catch (Exception e)
            {
                Msg = string.Format("ServiceNotifierNetTcp[{0}]::I_Initialize() Exception = {1}", m_Id.ToString(), e.Message);
                Trace.WriteLine(Msg);
            }
            return (Int32)RetCode;
        }
        /// <summary>
        /// The wait handles and worker thread exist before registering with the Notifier, since
        /// I_CallbackPostEvent signals m_PostEventWO. The callback channel has to be taken here,
        /// while OperationContext.Current belongs to this client's call.
        /// </summary>
        public void I_Subscribe()
        {
            if (!m_bClosed)
            {
                if (m_SubscriberId == Guid.Empty)
                {
                    m_SubscriberId = Guid.NewGuid();

                    m_IServiceNotifierEvents = OperationContext.Current.GetCallbackChannel<IServiceNotifierEvents>();

                    m_PostEventWO = new AutoResetEvent[(Int32)enumThreadPostEvents.NumEvents];
                    m_PostEventWO[(Int32)enumThreadPostEvents.Exit] = new AutoResetEvent(false);
                    m_PostEventWO[(Int32)enumThreadPostEvents.Start] = new AutoResetEvent(false);
                    m_PostEventThread = new Thread(new ThreadStart(t_PostEvent));
                    m_PostEventThread.Start();

                    m_Notifier.Subscribe(this, m_SubscriberId);
                }
            }
        }

        /// <summary>
        /// Leaves m_SubscriberId set and the worker running; the worker stops on Exit from m_Close
        /// or after a failed send.
        /// </summary>
        public void I_Unsubscribe()
        {
            if (!m_bClosed)
            {
                if (m_SubscriberId != Guid.Empty)
                {
                    m_Notifier.Unsubscribe(m_SubscriberId);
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
                Msg = string.Format("ServicevelvaLixDevice[{0}]::I_ConnectionStatus() catch(Exception) = {1}", m_Id.ToString(), e.Message);
                Trace.WriteLine(Msg);
            }
            return RetCode;
        }
        #endregion IServiceNotifierCommon
        #endregion Public Methods
        #region Private Methods
        #region IServiceNotifierCommon
        /// <summary>
        /// Locks m_EventIDs then m_PostedEvents, while the worker takes only m_PostedEvents, so the
        /// two never wait on each other in opposite order. Several Set calls before the worker
        /// wakes collapse into one, e.g. three posts give one wake, which is why the worker
        /// re-signals Start while the queue is non-empty.
        /// </summary>
        public void I_CallbackPostEvent(Int32 _EventId, Byte[] _Event)
        {
            if(!m_bClosed)
            {
                lock (m_EventIDs)
                {
                    if (m_EventIDs.Contains(_EventId))
                        lock (m_PostedEvents)
                        {
                            m_PostedEvents.Enqueue(new Variant(new Object[] { _EventId, _Event }));
                            m_PostEventWO[(Int32)enumThreadPostEvents.Start].Set();
                        }
                }
            }
        } 
        #endregion IServiceNotifierCommon
        private void m_OnChannelClosed(object sender, EventArgs e)
        {
            string Msg = string.Format("ServiceNotifierNetTcp[{0}]::OnChannelClosed() remote client {1}", m_Id.ToString(), m_RemoteIPAddress);
            Trace.WriteLine(Msg);
        }
        /// <summary>
        /// A faulted channel closes the session state; a plain close only traces.
        /// </summary>
        private void m_OnChannelFaulted(object sender, EventArgs e)
        {
            string Msg = string.Format("ServiceNotifierNetTcp[{0}]::m_OnChannelFaulted() remote client {1}", m_Id.ToString(), m_RemoteIPAddress);
            Trace.WriteLine(Msg);
            m_Close();
        }
        /// <summary>
        /// Waits up to 2000 ms on Exit and Start. Start sends at most one event per wake, dequeuing
        /// under the lock but calling the client outside it so posting is not held up by the
        /// network call. A timeout sends a watchdog call, so a vanished client shows up as an
        /// exception even when no events flow.
        /// </summary>
        private void t_PostEvent()
        {
            String Msg;
            Boolean Exit = false;

            Int32 WaitReason = 0;
            TimeSpan Timeout = TimeSpan.FromMilliseconds(2000);

            while (!Exit)
            {
                WaitReason = WaitHandle.WaitAny(m_PostEventWO, Timeout);
                if (WaitReason == (Int32)enumThreadPostEvents.Start)
                {
                    Variant vPostedEvent = null;
                    lock (m_PostedEvents)
                        if (m_PostedEvents.Count() > 0)
                            vPostedEvent = m_PostedEvents.Dequeue();

                    if (vPostedEvent != null)
                    {
                        try
                        {
                            // Field 0 is the event id and field 1 the payload, in the order
                            // I_CallbackPostEvent built them.
                            MicrosoftWorkAround.MonoWcfWorkaround.Send(() => m_IServiceNotifierEvents.I_OnEventPosted((Int32)vPostedEvent.GetField(0), (Byte[])vPostedEvent.GetField(1)));
                            vPostedEvent.Clear();
                            if (m_PostedEvents.Count() > 0)
                                m_PostEventWO[(Int32)enumThreadPostEvents.Start].Set();
                        }
                        catch (Exception e)
                        {
                            // A FaultException is an error reply from a client that is still
                            // reachable, so the event is dropped and the loop goes on; any other
                            // exception unsubscribes and signals Exit, which the next WaitAny
                            // returns.
                            if (!(e is FaultException))
                            {
                                Msg = string.Format("ServiceNotifierNetTcp[{0}]::t_PostEvent() I_OnEventPosted() faulted SubscribeId = {1}", m_Id.ToString(), m_SubscriberId.ToString());
                                Trace.WriteLine(Msg);
                                I_Unsubscribe();
                                m_PostEventWO[(Int32)enumThreadPostEvents.Exit].Set();
                            }
                        }
                    }
                }
                else if (WaitReason == WaitHandle.WaitTimeout)
                {
                    try
                    {
                        MicrosoftWorkAround.MonoWcfWorkaround.Send(() => m_IServiceNotifierEvents.I_OnWatchDog());
                    }
                    catch (Exception e)
                    {
                        if (!(e is FaultException))
                        {
                            Msg = string.Format("ServiceNotifierNetTcp[{0}]::t_PostEvent() I_OnWatchDog() faulted SubscribeId = {1}", m_Id.ToString(), m_SubscriberId.ToString());
                            Trace.WriteLine(Msg);
                            I_Unsubscribe();
                            m_PostEventWO[(Int32)enumThreadPostEvents.Exit].Set();
                        }
                    }
                }
                else if (WaitReason == (Int32)enumThreadPostEvents.Exit)
                {
                    Exit = true;
                    Msg = string.Format("ServiceNotifierNetTcp[{0}]::t_PostEvent() exited", m_Id.ToString());
                    Trace.WriteLine(Msg);
                }
            }
        }
        /// <summary>
        /// Does its work once under m_CloseSynch. I_Unsubscribe runs before m_bClosed is set
        /// because it does nothing once closed. The worker gets Exit and at most 1000 ms of Join;
        /// if it is still inside a send, m_Close goes on without it.
        /// </summary>
        private void m_Close()
        {
            lock (m_CloseSynch)
            {
                if (!m_bClosed)
                {
                    I_Unsubscribe();

                    if (m_PostEventThread != null)
                    {
                        if (m_PostEventThread.IsAlive)
                        {
                            m_PostEventWO[(Int32)enumThreadPostEvents.Exit].Set();
                            m_PostEventThread.Join(TimeSpan.FromMilliseconds(1000));
                        }
                    }
                    lock (m_PostedEvents)
                    {
                        foreach (Variant v in m_PostedEvents)
                            v.Clear();
                        m_PostedEvents.Clear();
                    }
                    m_EventIDs.Clear();

                    m_bClosed = true;
                }
            }
        }
        #endregion Private Methods
    }
}
