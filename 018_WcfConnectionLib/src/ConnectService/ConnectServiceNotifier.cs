/*
 * Client side of a notifier service reached over WCF by NetTcp, WsHttp or named pipes: it
 * registers interest in numbered events and hands each event's id and byte payload to every local
 * subscriber registered for that id. ClientEventAdd and ClientEventRemove keep a map from event id
 * to subscribers and tell the service only when an id gains its first subscriber or loses its
 * last, while v_Connected replays every mapped id after a connection is made. NetTcp and
 * named-pipe connections receive events pushed through the duplex callback I_OnEventPosted,
 * whereas a WsHttp connection starts a background thread that polls GetEvents every 250 ms. Both
 * routes end in m_EventPosted. Proxy calls are serialized on m_ProxyLock, and wherever both locks
 * are held, m_EventIds is taken before m_ProxyLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using MicrosoftWorkAround;

namespace WcfConnectionLib.ConnectService
{
    #region Supporting Classes

    /// <summary>
    /// Carries a private copy of a byte payload together with its length.
    /// </summary>
    public class EventArgsDataLinkTestData
    {
        #region Ctor
        /// <summary>
        /// Copies the caller's array, so later changes to _Data do not reach this object; a null
        /// _Data fails on .Length before anything is stored.
        /// </summary>
        public EventArgsDataLinkTestData(Byte[] _Data)
        {
            m_DataSize = _Data.Length;

            m_Data = new Byte[m_DataSize];

            Array.Copy(_Data, m_Data, m_DataSize);
        }
        #endregion

        #region Private Member data

        Byte[] m_Data;

        int m_DataSize;
        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the internal copy itself, so a caller that writes into it changes what every
        /// other reader of this object sees.
        /// </summary>
        public Byte[] Data { get { return m_Data; } }

        public int DataSize { get { return m_DataSize; } }
        #endregion
    }

    #endregion

    public class ConnectServiceNotifier : ConnectServiceBase,
        WcfConnectionLib.ServiceNotifierNetTcp.IServiceNotifierNetTcpCallback,
        WcfConnectionLib.ServiceNotifierNamedPipes.IServiceNotifierNamedPipesCallback
    {
        #region WsHttp Events Thread Stuff

        /// <summary>
        /// Each value doubles as an index into m_WsHttpEventsWO and is compared with the index
        /// returned by WaitHandle.WaitAny, so the values must stay 0..NumEvents-1. WaitAny reports
        /// the lowest signalled index, so Exit at 0 wins when Exit is signalled together with Start
        /// or Stop.
        /// </summary>
        internal enum enumThreadWsHttpEvents
        {
            Exit = 0,
            Start = 1,
            Stop = 2,
            /// <summary>
            /// Not an event; it sizes the wait-handle array, so it must stay last.
            /// </summary>
            NumEvents = 3
        };


        #endregion

        #region Private Member data

        /// <summary>
        /// One proxy per transport. Only the proxy matching m_WcfConnectionType is used by the
        /// public calls, and each connect method also stores its proxy in m_ProxyBase.
        /// </summary>
        private WcfConnectionLib.ServiceNotifierNetTcp.ServiceNotifierNetTcpClient m_ProxyNotifierNetTcp;
        private WcfConnectionLib.ServiceNotifierWsHttp.ServiceNotifierWsHttpClient m_ProxyNotifierWsHttp;
        private WcfConnectionLib.ServiceNotifierNamedPipes.ServiceNotifierNamedPipesClient m_ProxyNotifierNamedPipes;

        /// <summary>
        /// Created on the first successful WsHttp connection only and reused by later reconnects;
        /// it stays null for the other transports.
        /// </summary>
        private System.Threading.Thread m_WsHttpEventsThread;
        /// <summary>
        /// Exit, Start and Stop signals for the polling thread, indexed by enumThreadWsHttpEvents;
        /// allocated together with the thread.
        /// </summary>
        private AutoResetEvent[] m_WsHttpEventsWO;

        /// <summary>
        /// Maps an event id to its local subscribers, and also serves as the lock guarding that map
        /// and every delivery from m_EventPosted.
        /// </summary>
        private Dictionary<int, List<WcfConnectionLib.ConnectService.Notifier.INotifierClientEvents>> m_EventIds;

        /// <summary>
        /// Sent to the service in I_Initialize; it stays Guid.Empty unless the constructor that
        /// takes _Id is used.
        /// </summary>
        private Guid m_Id = Guid.Empty;

        #endregion

        #region Ctor

        public ConnectServiceNotifier()
            : base(false, 0.0, "CS_Notifier")
        {
            // Wraps the diagnostic name set by the base constructor, giving for example
            // "WCF::Notifier (<name>)".
            m_DiagName = string.Format("WCF::Notifier ({0})", m_DiagName);

            // These names become the last path segment of the endpoint URL built by each v_Connect
            // method.
            m_ServiceNameNetTcp = "ServiceNotifierNetTcp";
            m_ServiceNameWsHttp = "ServiceNotifierWsHttp";
            m_ServiceNameNamedPipes = "ServiceNotifierNamedPipes";

            m_EventIds = new Dictionary<int, List<WcfConnectionLib.ConnectService.Notifier.INotifierClientEvents>>();
        }

        public ConnectServiceNotifier(
            string _ComputerName,
            IPAddress _DeviceIPAddress,
            int _NetTcpPort,
            int _HttpPort,
            _calnoTo.WcfConnection.enumWcfConnectionType _WcfConnectionType,
            int _SendTimeout)
            : base(_ComputerName, _DeviceIPAddress, _NetTcpPort, _HttpPort, _WcfConnectionType, _SendTimeout, false, 0.0, "CS_Notifier")
        {
            m_DiagName = string.Format("WCF::Notifier ({0})", m_DiagName);

            m_ServiceNameNetTcp = "ServiceNotifierNetTcp";
            m_ServiceNameWsHttp = "ServiceNotifierWsHttp";
            m_ServiceNameNamedPipes = "ServiceNotifierNamedPipes";

            m_EventIds = new Dictionary<int, List<WcfConnectionLib.ConnectService.Notifier.INotifierClientEvents>>();
        }

        public ConnectServiceNotifier(
            Guid _Id,
            string _ComputerName,
            IPAddress _DeviceIPAddress,
            int _NetTcpPort,
            int _HttpPort,
            _calnoTo.WcfConnection.enumWcfConnectionType _WcfConnectionType,
            int _SendTimeout)
            : base(_ComputerName, _DeviceIPAddress, _NetTcpPort, _HttpPort, _WcfConnectionType, _SendTimeout, false, 0.0, "CS_Notifier")
        {
            m_DiagName = string.Format("WCF::Notifier ({0})", m_DiagName);

            m_ServiceNameNetTcp = "ServiceNotifierNetTcp";
            m_ServiceNameWsHttp = "ServiceNotifierWsHttp";
            m_ServiceNameNamedPipes = "ServiceNotifierNamedPipes";

            m_Id = _Id;

            m_EventIds = new Dictionary<int, List<WcfConnectionLib.ConnectService.Notifier.INotifierClientEvents>>();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Unsubscribe throws InvalidOperationException when not connected; that case is swallowed
        /// so disposal still stops the thread and disposes the base.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                try
                {
                    Unsubscribe();
                }
                catch (System.InvalidOperationException)
                {

                }

                // If the WsHttpThreadEvents thread exists and it is still running, then shut it down...
                if ((m_WsHttpEventsThread != null) &&
                    (m_WsHttpEventsThread.IsAlive == true))
                {
                    // Tell the thread to exit and then wait for it to do so.
                    m_WsHttpEventsWO[(int)enumThreadWsHttpEvents.Exit].Set();

                    // Join has no timeout, so Dispose blocks until the thread finishes any poll it
                    // is running and sees Exit; the thread is stopped before base.Dispose runs.
                    m_WsHttpEventsThread.Join();
                }

                base.Dispose();
            }
            catch (Exception e)
            {
                // Any other failure is only traced, so Dispose itself never throws.
                string sMsg = string.Format("ConnectServiceBase::Dispose() catch (Exception e)\n{0}", e.ToString());

                Trace.WriteLine(sMsg);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Asks the service for its status through the proxy of the current transport. It throws
        /// when not connected; a failing proxy call is logged, marks the connection NotConnected
        /// and returns the default 1 instead of rethrowing.
        /// </summary>
        public int ConnectionStatus()
        {
            string sIfErrMsg;
            // Also the value returned when m_WcfConnectionType matches none of the three branches.
            int iRetCode = 1;

            if (m_WcfConnectionStatus != _calnoTo.WcfConnection.enumWcfConnectionStatus.Connected)
            {
                throw new InvalidOperationException("Not connected to service");
            }

            try
            {
                Monitor.Enter(m_ProxyLock);

                if (m_WcfConnectionType == _calnoTo.WcfConnection.enumWcfConnectionType.NetTcp)
                {
                    iRetCode = m_ProxyNotifierNetTcp.I_ConnectionStatus();
                }
                else if (m_WcfConnectionType == _calnoTo.WcfConnection.enumWcfConnectionType.Http)
                {
                    iRetCode = m_ProxyNotifierWsHttp.I_ConnectionStatus();
                }
                else if (m_WcfConnectionType == _calnoTo.WcfConnection.enumWcfConnectionType.NamedPipes)
                {
                    iRetCode = m_ProxyNotifierNamedPipes.I_ConnectionStatus();
                }
            }
            catch (Exception e)
            {
                sIfErrMsg = string.Format("ConnectionStatus() Exception = {0}", e.Message);
                m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, sIfErrMsg, true);

                m_ConnectionUpdate(_calnoTo.WcfConnection.enumWcfConnectionStatus.NotConnected);
            }
            finally
            {
                Monitor.Exit(m_ProxyLock);
            }

            return iRetCode;
        }

        /// <summary>
        /// Follows the same pattern as ConnectionStatus: the only exception a caller sees is
        /// InvalidOperationException for a missing connection, and proxy failures end as a
        /// NotConnected update.
        /// </summary>
        public void Unsubscribe()
        {
            string sIfErrMsg;

            if (m_WcfConnectionStatus != _calnoTo.WcfConnection.enumWcfConnectionStatus.Connected)
            {
                throw new InvalidOperationException("Not connected to service");
            }

            try
            {
                Monitor.Enter(m_ProxyLock);

                if (m_WcfConnectionType == _calnoTo.WcfConnection.enumWcfConnectionType.NetTcp)
                {
                    m_ProxyNotifierNetTcp.I_Unsubscribe();
                }
                else if (m_WcfConnectionType == _calnoTo.WcfConnection.enumWcfConnectionType.Http)
                {
                    m_ProxyNotifierWsHttp.I_Unsubscribe();
                }
                else if (m_WcfConnectionType == _calnoTo.WcfConnection.enumWcfConnectionType.NamedPipes)
                {
                    m_ProxyNotifierNamedPipes.I_Unsubscribe();
                }
            }
            catch (Exception e)
            {
                sIfErrMsg = string.Format("Unsubscribe() Exception = {0}", e.Message);
                m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, sIfErrMsg, true);

                m_ConnectionUpdate(_calnoTo.WcfConnection.enumWcfConnectionStatus.NotConnected);
            }
            finally
            {
                Monitor.Exit(m_ProxyLock);
            }
        }

        /// <summary>
        /// Registers one event id with the service. ClientEventAdd calls it while holding
        /// m_EventIds, so this lock order must be kept to avoid a deadlock with other callers.
        /// </summary>
        public void EventAdd(int EventId)
        {
            string sIfErrMsg;

            if (m_WcfConnectionStatus != _calnoTo.WcfConnection.enumWcfConnectionStatus.Connected)
            {
                throw new InvalidOperationException("Not connected to service");
            }

            try
            {
                Monitor.Enter(m_ProxyLock);

                if (m_WcfConnectionType == _calnoTo.WcfConnection.enumWcfConnectionType.NetTcp)
                {
                    m_ProxyNotifierNetTcp.I_EventAdd(EventId);
                }
                else if (m_WcfConnectionType == _calnoTo.WcfConnection.enumWcfConnectionType.Http)
                {
                    m_ProxyNotifierWsHttp.I_EventAdd(EventId);
                }
                else if (m_WcfConnectionType == _calnoTo.WcfConnection.enumWcfConnectionType.NamedPipes)
                {
                    m_ProxyNotifierNamedPipes.I_EventAdd(EventId);
                }
            }
            catch (Exception e)
            {
                sIfErrMsg = string.Format("EventAdd() Exception = {0}", e.Message);
                m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, sIfErrMsg, true);

                m_ConnectionUpdate(_calnoTo.WcfConnection.enumWcfConnectionStatus.NotConnected);
            }
            finally
            {
                Monitor.Exit(m_ProxyLock);
            }
        }

        /// <summary>
        /// Counterpart of EventAdd, called from ClientEventRemove once an id has no subscribers
        /// left.
        /// </summary>
        public void EventRemove(int EventId)
        {
            string sIfErrMsg;

            if (m_WcfConnectionStatus != _calnoTo.WcfConnection.enumWcfConnectionStatus.Connected)
            {
                throw new InvalidOperationException("Not connected to service");
            }

            try
            {
                Monitor.Enter(m_ProxyLock);

                if (m_WcfConnectionType == _calnoTo.WcfConnection.enumWcfConnectionType.NetTcp)
                {
                    m_ProxyNotifierNetTcp.I_EventRemove(EventId);
                }
                else if (m_WcfConnectionType == _calnoTo.WcfConnection.enumWcfConnectionType.Http)
                {
                    m_ProxyNotifierWsHttp.I_EventRemove(EventId);
                }
                else if (m_WcfConnectionType == _calnoTo.WcfConnection.enumWcfConnectionType.NamedPipes)
                {
                    m_ProxyNotifierNamedPipes.I_EventRemove(EventId);
                }
            }
            catch (Exception e)
            {
                sIfErrMsg = string.Format("EventRemove() Exception = {0}", e.Message);
                m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, sIfErrMsg, true);

                m_ConnectionUpdate(_calnoTo.WcfConnection.enumWcfConnectionStatus.NotConnected);
            }
            finally
            {
                Monitor.Exit(m_ProxyLock);
            }
        }

        /// <summary>
        /// Unlike the other proxy calls, this one does not throw when disconnected; it returns null
        /// unless the status is Connected and the transport is Http. A non-null result is a
        /// serialized Variant that t_WsHttpEventsThread unpacks.
        /// </summary>
        public byte[] GetEvents()
        {
            string sIfErrMsg;
            byte[] iRetVal = null;

            try
            {
                Monitor.Enter(m_ProxyLock);

                if ((WcfConnectionStatus == _calnoTo.WcfConnection.enumWcfConnectionStatus.Connected) &&
                    (m_WcfConnectionType == _calnoTo.WcfConnection.enumWcfConnectionType.Http))
                {
                    iRetVal = m_ProxyNotifierWsHttp.I_GetEvents();
                }
            }
            catch (Exception e)
            {
                sIfErrMsg = string.Format("GetEvents() Exception = {0}", e.Message);
                m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, sIfErrMsg, true);

                m_ConnectionUpdate(_calnoTo.WcfConnection.enumWcfConnectionStatus.NotConnected);
            }
            finally
            {
                Monitor.Exit(m_ProxyLock);
            }

            return iRetVal;
        }

        /// <summary>
        /// The first subscriber for an id creates its list and triggers EventAdd; later subscribers
        /// are only appended. The same object added twice appears twice in the list and is called
        /// twice for each event.
        /// </summary>
        public void ClientEventAdd(WcfConnectionLib.ConnectService.Notifier.INotifierClientEvents _INotifierClientEvents, int EventId)
        {
            string sIfErrMsg;
            List<WcfConnectionLib.ConnectService.Notifier.INotifierClientEvents> lst = null;

            lock (m_EventIds)
            {
                if (!m_EventIds.ContainsKey(EventId))
                {
                    // Add new Entry

                    lst = new List<WcfConnectionLib.ConnectService.Notifier.INotifierClientEvents>();
                    lst.Add(_INotifierClientEvents);

                    // The entry is stored before EventAdd, so if the service cannot be told now,
                    // the id still exists and m_EventAdd reapplies it on the next connection.
                    m_EventIds[EventId] = lst;

                    try
                    {
                        EventAdd(EventId);
                    }
                    catch (InvalidOperationException e)
                    {
                        // Only the not-connected case reaches this handler; EventAdd already
                        // catches and logs proxy failures itself.
                        sIfErrMsg = string.Format("ClientEventAdd() Exception = {0}", e.Message);
                        m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, sIfErrMsg, true);
                    }
                }
                else
                {
                    m_EventIds[EventId].Add(_INotifierClientEvents);
                }
            }
        }

        /// <summary>
        /// Removes one occurrence of the subscriber. The service is told to drop the id only when
        /// the list becomes empty, and unknown ids are ignored.
        /// </summary>
        public void ClientEventRemove(WcfConnectionLib.ConnectService.Notifier.INotifierClientEvents _INotifierClientEvents, int EventId)
        {
            List<WcfConnectionLib.ConnectService.Notifier.INotifierClientEvents> lst = null;

            lock (m_EventIds)
            {
                if (m_EventIds.ContainsKey(EventId))
                {
                    lst = m_EventIds[EventId];

                    lst.Remove(_INotifierClientEvents);

                    if (lst.Count() == 0)
                    {
                        // The map entry is removed even when EventRemove cannot reach the service;
                        // a later reconnect therefore does not reapply this id.
                        m_EventIds.Remove(EventId);

                        try
                        {
                            EventRemove(EventId);
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                }
            }
        }

        // Events called by the service in NetTcp 1-way methods
        #region Events called by the service in NetTcp 1-way methods

        // IServiceNotifierNetTcpCallback
        public void I_OnEventPosted(int EventId, Byte[] EventData)
        {
            string sIfErrMsg;

            try
            {
                m_EventPosted(EventId, EventData);
            }
            catch (Exception e)
            {
                sIfErrMsg = string.Format("I_OnEventPosted() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, sIfErrMsg, true);
            }
        }

        /// <summary>
        /// Part of the callback contracts implemented here; it does nothing when the service calls
        /// it.
        /// </summary>
        public void I_OnWatchDog()
        {

        }
        #endregion

        /// <summary>
        /// Lets the base apply the new address first, then rebuilds the diagnostic name from it,
        /// using "?" when the base left m_IPAddress null.
        /// </summary>
        public override void IPAddressUpdate(IPAddress _IPAddress, bool _TestImmediately)
        {
            string sIfErrMsg;

            try
            {
                base.IPAddressUpdate(_IPAddress, _TestImmediately);

                m_DiagName = string.Format("WCF::Notifier ({0}({1}))", m_ComputerName, m_IPAddress != null ? m_IPAddress.ToString() : "?");
            }
            catch (Exception oEx)
            {
                sIfErrMsg = string.Format("IPAddressUpdate() catch (Exception e)\n{0}", oEx.ToString());
                m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, sIfErrMsg, true);
            }
        }
        #endregion

        #region Virtual Private Methods Overrides

        /// <summary>
        /// Builds a duplex NetTcp proxy and runs the handshake Open, I_ConnectionStatus,
        /// I_Initialize(m_Id) and, only when the last returns 0, I_Subscribe. It returns Connected
        /// on success, UnableToConnect when I_Initialize returns non-zero, and Unknown when any
        /// step throws.
        /// </summary>
        protected override _calnoTo.WcfConnection.enumWcfConnectionStatus v_ConnectNetTcp(TimeSpan _ConnectionTO)
        {
            string sIfErrMsg;
            int iRetCode;
            _calnoTo.WcfConnection.enumWcfConnectionStatus eRetVal = _calnoTo.WcfConnection.enumWcfConnectionStatus.Unknown;

            try
            {
                string sURL;

                if (m_IPAddress != null)
                {
                    lock (m_IPAddress)
                    {
                        sURL = string.Format("net.tcp://{0}:{1}/{2}", m_IPAddress.ToString(), m_NetTcpPort, m_ServiceNameNetTcp);
                    }    
                }
                else
                {
                    sURL = string.Format("net.tcp://{0}:{1}/{2}", m_ComputerName, m_NetTcpPort, m_ServiceNameNetTcp);
                }

                EndpointAddress myEndpoint = new EndpointAddress(sURL);

                // The second argument turns on reliable sessions. The send timeout is
                // m_WcfSendTimeout seconds, and 700000 bytes caps both a message and a byte array,
                // which bounds the size of one event payload.
                NetTcpBinding myBinding = new NetTcpBinding(SecurityMode.None, true);
                myBinding.Security.Mode = SecurityMode.None;
                myBinding.OpenTimeout = _ConnectionTO;
                myBinding.SendTimeout = TimeSpan.FromSeconds(m_WcfSendTimeout);
                myBinding.CloseTimeout = TimeSpan.FromSeconds(2);

                myBinding.MaxReceivedMessageSize = 700000;
                myBinding.ReaderQuotas.MaxArrayLength = 700000;

                // Passing this as the callback instance routes the service's pushes to
                // I_OnEventPosted and I_OnWatchDog.
                InstanceContext instanceContext = new InstanceContext(this);

                Monitor.Enter(m_ProxyLock);

                m_ProxyNotifierNetTcp = new WcfConnectionLib.ServiceNotifierNetTcp.ServiceNotifierNetTcpClient(instanceContext, MonoWcfWorkaround.Binding(myBinding), MonoWcfWorkaround.Address(myEndpoint));

                if (m_ProxyNotifierNetTcp != null)
                {
                    // m_ProxyBase is set before Open, so it already points at this proxy if a
                    // later handshake step fails.
                    m_ProxyBase = m_ProxyNotifierNetTcp;
                    m_ProxyNotifierNetTcp.Open();

                    // Call connection status to test if connection successful...
                    m_ProxyNotifierNetTcp.I_ConnectionStatus();

                    // Call I_Initialize()
                    iRetCode = m_ProxyNotifierNetTcp.I_Initialize(m_Id);

                    // Any non-zero value from I_Initialize is treated as a refusal; the proxy is
                    // closed without subscribing.
                    if (iRetCode == 0)
                    {
                        // Subscribe to events
                        m_ProxyNotifierNetTcp.I_Subscribe();

                        eRetVal = _calnoTo.WcfConnection.enumWcfConnectionStatus.Connected;
                    }
                    else
                    {
                        MicrosoftWorkAround.MonoWcfWorkaround.Close(m_ProxyBase);

                        eRetVal = _calnoTo.WcfConnection.enumWcfConnectionStatus.UnableToConnect;
                    }
                }
            }
            catch (Exception e)
            {
                // Dump Proxy
                if (m_ProxyNotifierNetTcp.State == CommunicationState.Opened)
                {
                    MicrosoftWorkAround.MonoWcfWorkaround.Close(m_ProxyNotifierNetTcp);
                }

                sIfErrMsg = string.Format("v_ConnectNetTcp() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, sIfErrMsg, true);
            }
            finally
            {
                Monitor.Exit(m_ProxyLock);
            }
            return eRetVal;
        }

        /// <summary>
        /// Same handshake as v_ConnectNetTcp, but over WSHttpBinding without a callback channel, so
        /// events are fetched by the polling thread instead of being pushed.
        /// </summary>
        protected override _calnoTo.WcfConnection.enumWcfConnectionStatus v_ConnectHttp(TimeSpan _ConnectionTO)
        {
            string sIfErrMsg;
            int iRetCode;
            _calnoTo.WcfConnection.enumWcfConnectionStatus eRetVal = _calnoTo.WcfConnection.enumWcfConnectionStatus.Unknown;
            // Set by Monitor.Enter, so the finally block releases the lock only if it was actually
            // taken.
            bool LockTaken = false;

            try
            {
                string sURL;

                if (m_IPAddress != null)
                {
                    lock (m_IPAddress)
                    {
                        sURL = string.Format("http://{0}:{1}/{2}", m_IPAddress.ToString(), m_HttpPort, m_ServiceNameWsHttp);
                    }    
                }
                else
                {
                    sURL = string.Format("http://{0}:{1}/{2}", m_ComputerName, m_HttpPort, m_ServiceNameWsHttp);
                }

                EndpointAddress myEndpoint = new EndpointAddress(sURL);

                WSHttpBinding myBinding = new WSHttpBinding();
                myBinding.Security.Mode = SecurityMode.None;
                // ReliableSession is checked for null before use. UseDefaultWebProxy false keeps
                // requests off the system's default web proxy, and the 800000-byte limits are
                // larger than the other transports'.
                if (myBinding.ReliableSession != null) myBinding.ReliableSession.Enabled = true;
                myBinding.UseDefaultWebProxy = false;
                myBinding.OpenTimeout = _ConnectionTO;
                myBinding.SendTimeout = TimeSpan.FromSeconds(m_WcfSendTimeout);
                myBinding.CloseTimeout = TimeSpan.FromSeconds(2);

                myBinding.MaxReceivedMessageSize = 800000;
                myBinding.ReaderQuotas.MaxArrayLength = 800000;

                Monitor.Enter(m_ProxyLock, ref LockTaken);

                m_ProxyNotifierWsHttp = new WcfConnectionLib.ServiceNotifierWsHttp.ServiceNotifierWsHttpClient(MonoWcfWorkaround.Binding(myBinding), MonoWcfWorkaround.Address(myEndpoint));

                if (m_ProxyNotifierWsHttp != null)
                {
                    m_ProxyBase = m_ProxyNotifierWsHttp;
                    m_ProxyNotifierWsHttp.Open();

                    // Call connection status to test if connection successful...
                    m_ProxyNotifierWsHttp.I_ConnectionStatus();

                    // Call I_Initialize()
                    iRetCode = m_ProxyNotifierWsHttp.I_Initialize(m_Id);

                    if (iRetCode == 0)
                    {
                        // Subscribe to events
                        m_ProxyNotifierWsHttp.I_Subscribe();

                        // The thread and its wait handles are built only once; after a reconnect,
                        // signalling Start is enough to resume polling.
                        if (m_WsHttpEventsThread == null)
                        {
                            // Init Events
                            m_WsHttpEventsWO = new AutoResetEvent[(int)enumThreadWsHttpEvents.NumEvents];
                            m_WsHttpEventsWO[(int)enumThreadWsHttpEvents.Exit] = new AutoResetEvent(false);
                            m_WsHttpEventsWO[(int)enumThreadWsHttpEvents.Start] = new AutoResetEvent(false);
                            m_WsHttpEventsWO[(int)enumThreadWsHttpEvents.Stop] = new AutoResetEvent(false);

                            // Spin the thread..
                            m_WsHttpEventsThread = new System.Threading.Thread(new System.Threading.ThreadStart(t_WsHttpEventsThread));
                            m_WsHttpEventsThread.Start();
                        }

                        // Start polling
                        m_WsHttpEventsWO[(int)enumThreadWsHttpEvents.Start].Set();

                        eRetVal = _calnoTo.WcfConnection.enumWcfConnectionStatus.Connected;
                    }
                    else
                    {
                        MicrosoftWorkAround.MonoWcfWorkaround.Close(m_ProxyBase);

                        eRetVal = _calnoTo.WcfConnection.enumWcfConnectionStatus.UnableToConnect;
                    }
                }
            }
            catch (Exception e)
            {
                // Dump Proxy
                if (m_ProxyNotifierWsHttp != null && m_ProxyNotifierWsHttp.State == CommunicationState.Opened)
                {
                    m_ProxyNotifierWsHttp.Close();
                }

                sIfErrMsg = string.Format("v_ConnectHttp() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, sIfErrMsg, true);
            }
            finally
            {
                if (LockTaken) Monitor.Exit(m_ProxyLock);
            }
            return eRetVal;
        }

        /// <summary>
        /// Same handshake over a named pipe on the local machine only, so the computer name, IP
        /// address and ports play no part. The send timeout is fixed at 5 seconds instead of
        /// m_WcfSendTimeout.
        /// </summary>
        protected override _calnoTo.WcfConnection.enumWcfConnectionStatus v_ConnectNamedPipes(TimeSpan _ConnectionTO)
        {
            string sIfErrMsg;
            int iRetCode;
            _calnoTo.WcfConnection.enumWcfConnectionStatus eRetVal = _calnoTo.WcfConnection.enumWcfConnectionStatus.Unknown;

            try
            {
                string sURL = string.Format("net.pipe://localhost/{0}", m_ServiceNameNamedPipes);

                EndpointAddress myEndpoint = new EndpointAddress(sURL);

                NetNamedPipeBinding myBinding = new NetNamedPipeBinding();
                myBinding.Security.Mode = NetNamedPipeSecurityMode.None;
                myBinding.OpenTimeout = _ConnectionTO;
                myBinding.SendTimeout = TimeSpan.FromSeconds(5);
                myBinding.CloseTimeout = TimeSpan.FromSeconds(2);

                myBinding.MaxReceivedMessageSize = 700000;
                myBinding.ReaderQuotas.MaxArrayLength = 700000;

                InstanceContext instanceContext = new InstanceContext(this);

                Monitor.Enter(m_ProxyLock);

                m_ProxyNotifierNamedPipes = new WcfConnectionLib.ServiceNotifierNamedPipes.ServiceNotifierNamedPipesClient(instanceContext, MonoWcfWorkaround.Binding(myBinding), MonoWcfWorkaround.Address(myEndpoint));

                if (m_ProxyNotifierNamedPipes != null)
                {
                    m_ProxyBase = m_ProxyNotifierNamedPipes;
                    m_ProxyNotifierNamedPipes.Open();

                    // Call connection status to test if connection successful...
                    m_ProxyNotifierNamedPipes.I_ConnectionStatus();

                    // Call I_Initialize()
                    iRetCode = m_ProxyNotifierNamedPipes.I_Initialize(m_Id);

                    if (iRetCode == 0)
                    {
                        // Subscribe to events
                        m_ProxyNotifierNamedPipes.I_Subscribe();

                        eRetVal = _calnoTo.WcfConnection.enumWcfConnectionStatus.Connected;
                    }
                    else
                    {
                        MicrosoftWorkAround.MonoWcfWorkaround.Close(m_ProxyBase);

                        eRetVal = _calnoTo.WcfConnection.enumWcfConnectionStatus.UnableToConnect;
                    }
                }
            }
            catch (Exception e)
            {
                // Dump Proxy
                if (m_ProxyNotifierNamedPipes.State == CommunicationState.Opened)
                {
                    MicrosoftWorkAround.MonoWcfWorkaround.Close(m_ProxyNotifierNamedPipes);
                }

                sIfErrMsg = string.Format("v_ConnectNamedPipes() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, sIfErrMsg, true);
            }
            finally
            {
                Monitor.Exit(m_ProxyLock);
            }
            return eRetVal;
        }

        /// <summary>
        /// The probe result is ConnectionStatus's value, including its fallback of 1 when the proxy
        /// call fails.
        /// </summary>
        protected override int v_TestConnection()
        {
            return ConnectionStatus();
        }

        /// <summary>
        /// Every id already in m_EventIds is registered again with the service after each
        /// connection, since the new session starts with none.
        /// </summary>
        protected override void v_Connected()
        {
            m_EventAdd();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Body of the WsHttp polling thread. It waits indefinitely until Start is signalled, then
        /// polls after each 250 ms timeout while m_ProxyBase stays Opened. Stop returns it to
        /// indefinite waiting, and Exit ends the loop.
        /// </summary>
        private void t_WsHttpEventsThread()
        {
            string sIfErrMsg;
            // The loop ends when this flag becomes true, which happens only on Exit.
            bool bThreadRunning = false;
            int iRetCode = 0;

            // A TimeSpan of -1 ms is treated as an infinite wait, so the thread idles until one of
            // the handles is signalled.
            TimeSpan WaitTime = TimeSpan.FromMilliseconds(Timeout.Infinite);

            while (bThreadRunning == false)
            {
                // WaitAny returns the index of the signalled handle, which matches
                // enumThreadWsHttpEvents, or WaitTimeout once WaitTime has elapsed.
                iRetCode = System.Threading.WaitHandle.WaitAny(m_WsHttpEventsWO, WaitTime);

                if ((iRetCode == (int)enumThreadWsHttpEvents.Start) ||
                    (iRetCode == System.Threading.WaitHandle.WaitTimeout))
                {
                    try
                    {
                        if (m_ProxyBase.State == CommunicationState.Opened)
                        {
                            byte[] EventsData = null;

                            // GetEvents takes m_ProxyLock and releases it before m_EventPosted
                            // takes m_EventIds, so this thread never holds both locks.
                            EventsData = GetEvents();

                            if (EventsData != null)
                            {
                                ManagedVariant.Variant oEvents = new ManagedVariant.Variant();
                                oEvents.FromByteArray(EventsData);

                                // Each top-level field is itself a Variant whose field 0 is the
                                // event id and field 1 its byte payload; a field of another shape
                                // throws on the cast and lands in the catch below.
                                int iNumEvents = oEvents.GetNumFields();

                                for (int iEvent = 0; iEvent < iNumEvents; iEvent++)
                                {
                                    ManagedVariant.Variant oEvent = null;
                                    byte[] EventData = null;

                                    oEvent = (ManagedVariant.Variant)oEvents.GetField(iEvent);

                                    int EventId = (int)oEvent.GetField(0);
                                    EventData = (byte[])oEvent.GetField(1);

                                    m_EventPosted(EventId, EventData);
                                }
                            }

                            // Keep polling
                            WaitTime = TimeSpan.FromMilliseconds(250);
                        }
                        else
                        {
                            // Stop polling
                            m_WsHttpEventsWO[(int)enumThreadWsHttpEvents.Stop].Set();
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed poll is only logged; WaitTime keeps its last value, so polling
                        // continues at the same rate.
                        sIfErrMsg = string.Format("t_WsHttpEventsThread() catch (Exception) = {0}", e.Message);
                        m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, sIfErrMsg, true);
                    }
                }
                else if (iRetCode == (int)enumThreadWsHttpEvents.Stop)
                {
                    WaitTime = TimeSpan.FromMilliseconds(Timeout.Infinite);
                }
                else if (iRetCode == (int)enumThreadWsHttpEvents.Exit)
                {
                    bThreadRunning = true;
                }
            }
        }


        #endregion

        #region Event Handlers
        /// <summary>
        /// Shared dispatcher for pushed and polled events. Subscribers are called one after another
        /// while m_EventIds is held, so ClientEventAdd and ClientEventRemove on other threads wait
        /// until delivery ends. Events for ids with no entry are dropped.
        /// </summary>
        void m_EventPosted(int EventId, byte[] EventData)
        {
            string sIfErrMsg;
            List<WcfConnectionLib.ConnectService.Notifier.INotifierClientEvents> lst = null;

            // Waits for a resubscribe or ClientEventAdd holding the list, so no event is dropped
            if (Monitor.TryEnter(m_EventIds, Timeout.Infinite))
            {
                try
                {
                    if (m_EventIds.ContainsKey(EventId))
                    {
                        lst = m_EventIds[EventId];

                        foreach (WcfConnectionLib.ConnectService.Notifier.INotifierClientEvents eNotifier in lst)
                        {
                            eNotifier.I_EventPosted(EventId, EventData);
                        }
                    }
                }
                catch (Exception e)
                {
                    // The catch is outside the loop, so an exception from one subscriber is logged
                    // and the subscribers after it in the list do not receive this event.
                    sIfErrMsg = string.Format("m_EventPosted() catch (Exception) = {0}", e.Message);
                    m_DiagSendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, sIfErrMsg, true);
                }
                finally
                {
                    Monitor.Exit(m_EventIds);
                }
            }
        }

        /// <summary>
        /// Called from v_Connected. The lock keeps the key set unchanged while it is enumerated,
        /// and EventAdd's not-connected exception is not caught here.
        /// </summary>
        void m_EventAdd()
        {
            lock (m_EventIds)
            {
                foreach (int EventId in m_EventIds.Keys)
                {
                    // Reapply existing event subscription
                    EventAdd(EventId);
                }
            }
        }

        #endregion
    }
}
