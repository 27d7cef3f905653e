/*
 * Per-session subscriber endpoint that receives events from a shared Notifier and pushes back over
 * the duplex callback channel only those whose ids the client registered. The client calls
 * I_Initialize to pick the notifier, I_Subscribe to register and start a dedicated sender thread,
 * and I_EventAdd and I_EventRemove to set the id filter. The notifier calls I_CallbackPostEvent on
 * the poster's thread, which only queues and signals. t_PostEvent dequeues and sends one event per
 * signal, and sends a watchdog call after 2 s without a signal. m_Close, reached from Dispose or a
 * faulted channel, stops the thread, drains the queue and marks the session closed; after that,
 * every operation is a no-op.
 */
using System;
using System.ServiceModel;
using _calnoTo;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using ManagedVariant;
using System.Linq;

namespace WcfServiceNotifier
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServiceNotifierNamedPipes : IServiceNotifierNamedPipes, IServiceNotifierCommon, IDisposable
    {
        /// <summary>
        /// Index order matters. WaitAny returns the lowest index when several handles are set, so
        /// Exit at 0 wins over a pending Start.
        /// </summary>
        internal enum enumThreadPostEvents
        {
            Exit = 0,
            Start,
            NumEvents,
        }

        /// <summary>
        /// Per-instance id, used only in trace output.
        /// </summary>
        protected Guid m_Id;
        /// <summary>
        /// Empty until the first I_Subscribe. It is never reset, so a session subscribes at most
        /// once, even after I_Unsubscribe.
        /// </summary>
        Guid m_SubscriberId = Guid.Empty;
        Notifier m_Notifier = null;
        /// <summary>
        /// Duplex callback proxy, captured in I_Subscribe and used only by the sender thread.
        /// </summary>
        IServiceNotifierEvents m_IServiceNotifierEvents = null;
        /// <summary>
        /// Event ids this client wants; when it is empty, nothing is forwarded. It is also the lock
        /// for filtering in I_CallbackPostEvent.
        /// </summary>
        List<int> m_EventIDs = null;
        /// <summary>
        /// Events waiting for the sender thread, each a Variant holding the id and the payload.
        /// Guarded by locking the queue itself.
        /// </summary>
        Queue<Variant> m_PostedEvents = null;
        Thread m_PostEventThread = null;
        /// <summary>
        /// Indexed by enumThreadPostEvents. Exit stops the sender thread, and Start tells it that
        /// one or more events are queued.
        /// </summary>
        AutoResetEvent[] m_PostEventWO = null;
        // sync objs
        Object m_CloseSynch = null;
        /// <summary>
        /// Set once by m_Close; every public operation checks it first.
        /// </summary>
        bool m_bClosed = false;

        // *********************************************************************
        private ServiceNotifierNamedPipes()
        {
            // Must run inside a WCF operation, because it hooks the current channel through
            // OperationContext.Current. A fault on that channel then closes the session through
            // m_OnChannelFaulted.
            m_Id = System.Guid.NewGuid();
            m_CloseSynch = new object();
            // allocate lists
            m_EventIDs = new List<int>();
            m_PostedEvents = new Queue<Variant>();
            OperationContext.Current.Channel.Faulted += new EventHandler(this.m_OnChannelFaulted);
            OperationContext.Current.Channel.Closed += new EventHandler(this.m_OnChannelClosed);
            // TRACE:
            string s = string.Format("ServiceNotifierNamedPipes[{0}]::ServiceNotifierNamedPipes() local computer", m_Id.ToString());
            Trace.WriteLine(s);
        }

        // *********************************************************************
        public void Dispose()
        {
            try
            {
                // TRACE:
                string s = string.Format("ServiceNotifierNamedPipes[{0}]::Dispose() enter", m_Id.ToString());
                Trace.WriteLine(s);
                // m_Close is shared with the fault handler and does its work only once, so Dispose
                // after a fault does nothing more.
                m_Close();

                GC.SuppressFinalize(this);
                // TRACE:
                s = string.Format("ServiceNotifierNamedPipes[{0}]::Dispose() leave", m_Id.ToString());
                Trace.WriteLine(s);
            }
            catch (Exception _e)
            {
            }
        }


        // *********************************************************************
        public int I_Initialize(Guid _Id)
        {
            string s;
            ReturnCodes.enumRetCodes rc = ReturnCodes.enumRetCodes.Failure;
            try
            {
                // An empty Guid selects the manager's default notifier. Any other id must already
                // be registered, for example by ServiceNotifierDynamic.I_Create, or the call
                // returns Failure.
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
                    s = string.Format("IServiceNotifierNamedPipes[{0}]::I_Initialize() SUCCESS ID = {1}", m_Id.ToString(), m_Notifier.Id.ToString());
                    Trace.WriteLine(s);
                    rc = ReturnCodes.enumRetCodes.Success;
                }
            }
            catch (Exception _e)
            {
                s = string.Format("ServiceNotifierNetTcp[{0}]::I_Initialize() Exception = {1}", m_Id.ToString(), _e.Message);
                Trace.WriteLine(s);
            }
            return (int)rc;
        }

        // *********************************************************************
        public void I_Subscribe()
        {
            // Requires a successful I_Initialize, because it calls m_Notifier. The thread and its
            // events are created before registering with the notifier, so the first
            // I_CallbackPostEvent already finds m_PostEventWO in place.
            if (m_bClosed == false)
            {
                if (m_SubscriberId == Guid.Empty)
                {
                    m_SubscriberId = Guid.NewGuid();
                    // The callback channel must be taken here, during a client call, because
                    // OperationContext.Current exists only on the operation's thread.
                    m_IServiceNotifierEvents = OperationContext.Current.GetCallbackChannel<IServiceNotifierEvents>();
                    m_PostEventWO = new AutoResetEvent[(UInt16)enumThreadPostEvents.NumEvents];
                    m_PostEventWO[(UInt16)enumThreadPostEvents.Exit] = new AutoResetEvent(false);
                    m_PostEventWO[(UInt16)enumThreadPostEvents.Start] = new AutoResetEvent(false);
                    m_PostEventThread = new Thread(this.t_PostEvent);
                    m_PostEventThread.Start();
                    m_Notifier.Subscribe(this, m_SubscriberId);
                }
            }
        }

        // *********************************************************************
        public void I_Unsubscribe()
        {
            if (m_bClosed == false)
            {
                // Only removes the registration. The sender thread keeps running, delivers events
                // already queued and sends watchdog calls until m_Close or a send failure signals
                // Exit.
                if (m_SubscriberId != Guid.Empty)
                {
                    if (m_Notifier.Unsubscribe(m_SubscriberId) == true)
                    {
                        // TRACE:
                        string s = string.Format("ServiceNotifierNamedPipes[{0}]::I_Unsubscribe() local client has SubscribeId = {1}",
                            m_Id.ToString(), m_SubscriberId.ToString());
                        Trace.WriteLine(s);
                    }
                }
            }
        }

        // *********************************************************************
        public void I_EventAdd(int _EventId)
        {
            if (m_bClosed == false)
            {
                // Duplicates are ignored, so one I_EventRemove undoes any number of adds of the
                // same id.
                lock (m_EventIDs)
                {
                    if (m_EventIDs.Contains(_EventId) == false)
                    {
                        m_EventIDs.Add(_EventId); // add events watched for
                    }
                }
            }
        }

        // *********************************************************************
        public void I_EventRemove(int _EventId)
        {
            if (m_bClosed == false)
            {
                lock (m_EventIDs)
                {
                    // Removing an id that is not listed does nothing. Events already queued for a
                    // removed id are still delivered.
                    if (m_EventIDs.Contains(_EventId) == true)
                    {
                        m_EventIDs.Remove(_EventId); // remove watched event
                    }
                }
            }
        }


        // *********************************************************************
        public int I_ConnectionStatus()
        {
            string s;
            int ret = 0;
            try
            {
                // Returns 1 while the session is open and 0 after m_Close. This is the reverse of
                // the 0-means-connected convention in the dynamic and post-event services.
                if (m_bClosed == false)
                {
                    ret = 1;
                }
            }
            catch (Exception _e)
            {
                s = string.Format("ServicevelvaLixDevice[{0}]::I_ConnectionStatus() catch(Exception) = {1}", m_Id.ToString(), _e.Message);
                Trace.WriteLine(s);
            }
            return ret;
        }

        // *********************************************************************
        public void I_CallbackPostEvent(int _EventId, byte[] _Event)
        {
            // Called by Notifier.PostEvent on the posting thread while the notifier holds its
            // subscriber lock, so it only filters, queues and signals. The network send happens on
            // t_PostEvent, so a slow client does not hold up the poster.
            if (m_bClosed == false)
            {
                // Locks are always taken in the order m_EventIDs then m_PostedEvents; no method
                // here takes them in the reverse order.
                lock (m_EventIDs)
                {
                    if (m_EventIDs.Contains(_EventId) == true)
                    {
                        lock (m_PostedEvents)
                        {
                            m_PostedEvents.Enqueue(new Variant(new object[] { _EventId, _Event }));
                            // One AutoResetEvent Set can cover several queued events. The sender
                            // thread re-signals itself while the queue is not empty.
                            m_PostEventWO[(UInt16)enumThreadPostEvents.Start].Set();
                        }
                    }
                }
            }
        }

        // *********************************************************************
        private void m_OnChannelClosed(System.Object sender, EventArgs e)
        {
        }

        // *********************************************************************
        private void m_OnChannelFaulted(System.Object sender, EventArgs e)
        {
            // TRACE:
            string s = string.Format("ServiceNotifierNamedPipes[{0}]::m_OnChannelFaulted() local computer", m_Id.ToString());
            Trace.WriteLine(s);
            // A faulted channel can no longer carry callbacks, so the session is closed. m_Close's
            // guard keeps a later Dispose from repeating the work.
            this.m_Close();
        }

        // *********************************************************************
        private void t_PostEvent()
        {
            // Sender loop, one thread per subscribed session. Each pass waits up to 2000 ms on
            // Exit and Start, then handles exactly one outcome.
            string s;
            bool bThreadExit = false;
            int ret = 0;
            TimeSpan ms = TimeSpan.FromMilliseconds(2000);
            while (bThreadExit == false)
            {
                // ret is the index of the signalled handle, or WaitHandle.WaitTimeout.
                ret = WaitHandle.WaitAny(m_PostEventWO, ms, false);
                if (ret == (int)enumThreadPostEvents.Start)
                {
                    Variant v = null;
                    lock (m_PostedEvents)
                    {
                        // A Start signal that finds the queue empty just ends the pass.
                        if (m_PostedEvents.Count() > 0)
                        {
                            v = m_PostedEvents.Dequeue();
                        }
                    }

                    if (v != null)
                    {
                        try
                        {
                            // The send runs outside the queue lock, so I_CallbackPostEvent can
                            // keep enqueuing during a slow callback.
                            MicrosoftWorkAround.MonoWcfWorkaround.Send(() => m_IServiceNotifierEvents.I_OnEventPosted((int)v.GetField(0), (byte[])v.GetField(1)));
                            v.Clear();  // cleanup
                            // Worked case: three events queued before the thread wakes produce one
                            // Start. The thread sends the first, sees two left and sets Start
                            // again, and repeats until the queue is empty.
                            if (m_PostedEvents.Count() > 0)
                            {
                                m_PostEventWO[(UInt16)enumThreadPostEvents.Start].Set();
                            }
                        }
                        catch (Exception _e)
                        {
                            // TRACE:
                            s = string.Format("ServiceNotifierNamedPipes[{0}]::t_PostEvent() I_OnEventPosted() EXCEPTION *****************************************\r{1}"
                                , m_Id.ToString(), _e.Message);
                            Trace.WriteLine(s);
                            // A FaultException is only traced and the loop continues, and that
                            // event is lost. Any other exception unsubscribes and signals Exit, so
                            // the next wait ends the thread.
                            FaultException fe = _e as FaultException;
                            if (fe == null)
                            {
                                // TRACE:
                                s = string.Format("ServiceNotifierNamedPipes[{0}]::t_PostEvent() I_OnEventPosted() faulted SubscribeId = {1}", m_Id.ToString(), m_SubscriberId.ToString());
                                Trace.WriteLine(s);
                                this.I_Unsubscribe();
                                m_PostEventWO[(UInt16)enumThreadPostEvents.Exit].Set();
                            }
                        }
                    }
                }
                else if (ret == WaitHandle.WaitTimeout)
                {
                    // After 2000 ms without a signal, a watchdog callback is sent, so a broken
                    // channel is noticed even when no events flow. Errors are handled as they are
                    // for events.
                    try
                    {
                        MicrosoftWorkAround.MonoWcfWorkaround.Send(() => m_IServiceNotifierEvents.I_OnWatchDog());
                    }
                    catch (Exception _e)
                    {
                        FaultException fe = _e as FaultException;
                        if (fe == null)
                        {
                            // TRACE:
                            s = string.Format("ServiceNotifierNamedPipes[{0}]::t_PostEvent() I_OnWatchDog() faulted SubscribeId = {1}", m_Id.ToString(), m_SubscriberId.ToString());
                            Trace.WriteLine(s);
                            this.I_Unsubscribe();
                            m_PostEventWO[(UInt16)enumThreadPostEvents.Exit].Set();
                        }
                    }
                }
                else if (ret == (int)enumThreadPostEvents.Exit)
                {
                    bThreadExit = true;
                    // TRACE:
                    s = string.Format("ServiceNotifierNamedPipes[{0}]::t_PostEvent() exited", m_Id.ToString());
                    Trace.WriteLine(s);
                }
            }
        }

        // *********************************************************************
        private void m_Close()
        {
            // The body runs once under m_CloseSynch, so Dispose and the channel-fault handler can
            // both call this and only the first does the work.
            lock (m_CloseSynch)
            {
                if (m_bClosed == false)
                {
                    // Unsubscribing first stops the notifier from calling I_CallbackPostEvent
                    // while the queue is drained. It must run before m_bClosed is set, because it
                    // does nothing afterwards.
                    this.I_Unsubscribe();
                    if ((m_PostEventThread != null) && (m_PostEventThread.IsAlive == true))
                    {
                        m_PostEventWO[(UInt16)enumThreadPostEvents.Exit].Set();
                        // Waits at most 3000 ms; a thread stuck in a callback send is left
                        // running.
                        m_PostEventThread.Join(TimeSpan.FromMilliseconds(3000));
                    }
                    lock (m_PostedEvents)
                    {
                        // Each queued Variant is cleared before the queue is emptied, the same
                        // cleanup the sender thread does after a send.
                        foreach (Variant v in m_PostedEvents)
                        {
                            v.Clear();
                        }
                        m_PostedEvents.Clear();
                    }
                    m_EventIDs.Clear();
                    m_bClosed = true;
                }
            }
        }
    }
}
