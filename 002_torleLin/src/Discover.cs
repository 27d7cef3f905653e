/*
 * Runs UDP discovery on one local adapter: it broadcasts discover requests and command messages to
 * port 2104 from a socket bound to port 2103, and listens on port 2102 on a dedicated thread,
 * raising OnDiscoverResponseMsgHandler for each response from another address. UpdateIPAddress
 * drives setup: it stores a new adapter address, tears down any running listener and enables a 500
 * ms init timer. That timer retries socket and thread creation until it succeeds, then arms a
 * discover timer that sends one request. The listener thread waits on an Exit/Start event pair,
 * and m_Release stops it by closing both sockets and signalling Exit. An optional COM diagnostics
 * object shows a counter, the broadcast mode and the address as properties and receives log
 * messages.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

using _calnoTo;
using _calnoTo.ReturnCodes;
using _calnoTo.Diagnostics;
using _calnoTo.DiscoveryMessages;

using BraviVik;
using DiagnosticCollection;

namespace _torleLin
{
   internal class Discover
   {
      #region Types
      //
      // Event Handler for DiscoverResponseMsgEventHandler
      //
      internal event DiscoverResponseMsgEventHandler OnDiscoverResponseMsgHandler;

      /// <summary>
      /// Values index m_DiscoverWO and NumEvents sizes it; WaitHandle.WaitAny reports the lowest
      /// signalled index, so Exit (0) is seen before Start (1) when both are set.
      /// </summary>
      internal enum enumDiscoverEvents : int
      {
         Exit = 0,
         Start,
         NumEvents
      }

      /// <summary>
      /// Property indices passed to SetObjectProperty; they follow the order in which
      /// m_DiagCreateProperties adds its three properties, so reordering one side breaks the other.
      /// </summary>
      internal enum enumDiagProps : int
      {
         DP_CTR = 0,
         DP_BROADCAST,
         DP_IP_ADDRESS,
         NUM_DIAG_PROPS
      }
      #endregion Types

      #region Members
      /// <summary>
      /// Carried in each discover request; changing it sends nothing by itself and only affects the
      /// next request.
      /// </summary>
      protected enumDiscoverBroadcast m_Broadcast = enumDiscoverBroadcast.Disable;
      protected IPAddress m_IPAddress = IPAddress.Parse("0.0.0.0");
      /// <summary>
      /// Fires every 500 ms while enabled, retrying m_Initialize until it succeeds; only
      /// UpdateIPAddress enables it.
      /// </summary>
      private System.Timers.Timer m_InitTimer;
      /// <summary>
      /// Sends one discover request and then disables itself; it is enabled after initialization
      /// and by DiscoverRequestMsg, so a request goes out about 500 ms after being asked for.
      /// </summary>
      private System.Timers.Timer m_DiscoverTimer;

      //
      // Member attributes
      //
      private Thread m_DiscoverThread;
      /// <summary>
      /// Wait handles for the listener thread, indexed by enumDiscoverEvents; rebuilt on every
      /// successful m_Initialize.
      /// </summary>
      private AutoResetEvent[] m_DiscoverWO;

      //
      // Discover Members
      //
      private Socket m_DiscoverSocketRecv;
      /// <summary>
      /// Also the lock object for every send, so requests and commands from timer and caller
      /// threads do not interleave on the socket.
      /// </summary>
      private Socket m_DiscoverSocketSend;
      /// <summary>
      /// Set by the listener just before each blocking receive; m_Initialize waits on it so it
      /// returns only once the thread is ready to receive.
      /// </summary>
      private ManualResetEvent m_DiscoverReadyEvent;

      //
      // Diagnostic Members
      // 
      private Boolean m_DiagnosticsEnabled;
      /// <summary>
      /// Filled in by DiagObjectCreate and later passed to DiagObjectRelease.
      /// </summary>
      private double m_DiagId;
      private System.Timers.Timer m_DiagTimer;

      BraviVik.DiagCollectionFactory m_DiagFactory;
      BraviVik.VelviVoDiagObject m_DiagObject;

      /// <summary>
      /// Heartbeat value published once a second by m_DiagTimer.
      /// </summary>
      Int32 m_DiagCtr;
      #endregion Members

      #region Construction
      //=========================================================
      public Discover()
      {
         // Neither timer is enabled here. A DiscoverRequestMsg call before initialization fires
         // the discover timer once, but it sends nothing because the send socket is still null.
         m_InitTimer = new System.Timers.Timer(500);
         m_InitTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_OnInitTimerElapsed);
         m_DiscoverTimer = new System.Timers.Timer(500);
         m_DiscoverTimer.Elapsed += m_OnDiscoverTimerElapsed;

      }//Discover()

      //=========================================================
      public virtual void Dispose()
      {
         string diagMsg;
         try
         {
            Trace.WriteLine("Discover::Dispose() enter");
            // Timers stop first so neither can restart initialization or send while the thread and
            // sockets are torn down.
            m_InitTimer.Enabled = false;
            m_DiscoverTimer.Enabled = false;
            m_Release();
            m_DiagRelease();
            Trace.WriteLine("Discover::Dispose() leave");
         }
         catch (Exception e)
         {
            // Exceptions are only traced, never rethrown to the caller.
            diagMsg = string.Format("Discover::Dispose() catch (Exception e)\n{0}", e.ToString());
            Trace.WriteLine(diagMsg);
         }
      }//Dispose

      //=========================================================
      //=========================================================
      private void m_OnDiagTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
      {
         // Post-increment: the property receives the current value and the counter then advances,
         // e.g. 0, 1, 2 on successive seconds.
         if (m_DiagObject != null)
            m_DiagObject.SetObjectProperty((int)enumDiagProps.DP_CTR, m_DiagCtr++);
      }//m_OnDiagTimerElapsed()

      //=========================================================
      private void m_OnInitTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
      {
         try
         {
            m_DiagSendMsg(enumDiagMsgType.Info, "m_OnInitTimerElapsed() called", false);
            // m_Initialize returns false while a listener thread exists or socket creation fails,
            // so the timer keeps retrying every 500 ms.
            if (m_Initialize() == true)
            {
               m_InitTimer.Enabled = false;
               m_DiscoverTimer.Enabled = true;
            }
         }
         catch (Exception)
         {
         }
      }//m_OnInitTimerElapsed()

      //=========================================================
      private void m_OnDiscoverTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
      {
         try
         {
            m_DiagSendMsg(enumDiagMsgType.Info, "m_OnDiscoverTimerElapsed() called", false);
            m_DiscoverRequestMsg();
            // Disabling after the send makes the repeating timer fire once per enable.
            m_DiscoverTimer.Enabled = false;
         }
         catch (Exception)
         {
         }
      }//m_OnDiscoverTimerElapsed()

      //=========================================================
      //                      DISCOVER
      //=========================================================
      private void e_DiscoverResponseMsg(Object _Param)
      {
         string diagMsg;
         try
         {
            // Runs on its own thread for each message; a handler exception is caught here and
            // reported as a diagnostic error.
            if (OnDiscoverResponseMsgHandler != null)
               OnDiscoverResponseMsgHandler(this, (EventArgsDiscoverResponseMsg)_Param);
         }
         catch (Exception e)
         {
            diagMsg = string.Format("e_DiscoverResponseMsg() EXCEPTION = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
         }
      }//e_DiscoverResponseMsg()

      //=========================================================
      public enumDiscoverBroadcast Broadcast
      {
         get { return m_Broadcast; }
         set
         {
            // Only stores the mode and updates the diagnostic property; the next discover request
            // carries it.
            m_Broadcast = value;
            m_DiagSetProperty((int)enumDiagProps.DP_BROADCAST, m_Broadcast.ToString());
         }//set()
      }//Broadcast

      #region Diagnostics
      //=========================================================
      public void Diagnostics(Boolean _Enable, double _ParentId)
      {
         // Acts only on a change of state. Enabling creates the diagnostic object; disabling just
         // clears the flag, so an existing object keeps receiving messages until Dispose.
         if (m_DiagnosticsEnabled != _Enable)
         {
            m_DiagnosticsEnabled = _Enable;
            m_DiagCreateSvcs("Discover", _ParentId);
         }//if()
      }//Diagnostics

      #endregion Diagnostics

      //=========================================================
      public Boolean UpdateIPAddress(IPAddress _IPAddress)
      {
         string diagMsg;
         Boolean bSuccess = false;

         try
         {
            if (_IPAddress.Equals(IPAddress.Parse("0.0.0.0")) == false)
            {
               if (m_IPAddress.Equals(_IPAddress) == false)
               {
                  m_IPAddress = _IPAddress;

                  m_DiagSetProperty((int)enumDiagProps.DP_IP_ADDRESS, m_IPAddress.ToString());
                  diagMsg = string.Format("UpdateIPAddress() IPAddress = {0}", m_IPAddress.ToString());
                  m_DiagSendMsg(enumDiagMsgType.Info, diagMsg, false);

                  // The old thread and sockets are torn down before the init timer rebinds on the
                  // new address.
                  m_Release();
                  m_InitTimer.Enabled = true;
               }//if()
            }//if()
            else
            {
               diagMsg = string.Format("UpdateIPAddress() INVALID IP Address = {0}", _IPAddress);
               m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, false);
            }
         }
         catch (Exception e)
         {
            diagMsg = string.Format("UpdateIPAddress() catch (Exception) = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
         }
         return bSuccess;
      }//UpdateIPAddress()

      //=========================================================
      public Boolean DiscoverRequestMsg()
      {
         string diagMsg;
         Boolean bSuccess = false;

         try
         {
            // Only arms the timer, so true means the timer was enabled, not that a request was
            // sent.
            m_DiscoverTimer.Enabled = true;
            bSuccess = true;
         }
         catch (Exception e)
         {
            diagMsg = string.Format("DiscoverMessage() catch (Exception) = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
         }
         return bSuccess;
      }//DiscoverRequestMsg()

      //=========================================================
      public Boolean DiscoverIPCmndAddMsg(DiscoverIPCmndAddMsg _DiscoverIPCmndAddMsg)
      {
         string diagMsg;
         Boolean bSuccess = false;

         try
         {
            // Before initialization the send socket is null, nothing is sent and false is
            // returned.
            if (m_DiscoverSocketSend != null)
            {
               lock (m_DiscoverSocketSend)
               {
                  // Commands go to the limited broadcast address on port 2104, the same
                  // destination as discover requests.
                  IPEndPoint IPEndPointSend = new IPEndPoint(IPAddress.Broadcast, 2104);

                  diagMsg = string.Format("DiscoverIPCmndAddMsg() from ({0})", m_IPAddress.ToString());
                  m_DiagSendMsg(enumDiagMsgType.Info, diagMsg, true);

                  Byte[] bytesSend = _DiscoverIPCmndAddMsg.ToByteArray();
                  // True when SendTo does not report -1; send errors arrive as exceptions and are
                  // caught below.
                  if (m_DiscoverSocketSend.SendTo(bytesSend, IPEndPointSend) != -1)
                     bSuccess = true;
               }
            }//if()
         }
         catch (Exception e)
         {
            diagMsg = string.Format("DiscoverIPCmndAddMsg() catch (Exception) = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
         }
         return bSuccess;
      }//DiscoverIPCmndAddMsg()

      //=========================================================
      public Boolean DiscoverIPCmndIssueMsg(DiscoverIPCmndIssueMsg _DiscoverIPCmndIssueMsg)
      {
         string diagMsg;
         Boolean bSuccess = false;

         try
         {
            if (m_DiscoverSocketSend != null)
            {
               lock (m_DiscoverSocketSend)
               {
                  // Same broadcast path as DiscoverIPCmndAddMsg; only the payload differs.
                  IPEndPoint IPEndPointSend = new IPEndPoint(IPAddress.Broadcast, 2104);

                  diagMsg = string.Format("DiscoverIPCmndIssueMsg() from ({0})", m_IPAddress.ToString());
                  m_DiagSendMsg(enumDiagMsgType.Info, diagMsg, true);

                  Byte[] bytesSend = _DiscoverIPCmndIssueMsg.ToByteArray();
                  if (m_DiscoverSocketSend.SendTo(bytesSend, IPEndPointSend) != -1)
                     bSuccess = true;
               }
            }//if()
         }
         catch (Exception e)
         {
            diagMsg = string.Format("DiscoverIPCmndIssueMsg() catch (Exception) = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
         }
         return bSuccess;
      }//DiscoverIPCmndIssueMsg()

      //=========================================================
      private Boolean m_Initialize()
      {
         Boolean bSuccess = false;
         string diagMsg;

         try
         {
            // Short-circuit: sockets are created only when no thread exists, so a running listener
            // is never rebound.
            if (m_DiscoverThread == null && m_SocketCreate() == true)
            {
               m_DiscoverReadyEvent = new ManualResetEvent(false);
               m_DiscoverWO = new AutoResetEvent[(int)enumDiscoverEvents.NumEvents];
               m_DiscoverWO[(int)enumDiscoverEvents.Exit] = new AutoResetEvent(false);
               // Start begins signalled, so the new thread enters its receive loop on its first
               // WaitAny without anyone setting it.
               m_DiscoverWO[(int)enumDiscoverEvents.Start] = new AutoResetEvent(true);

               m_DiscoverThread = new Thread(t_Discover);
               m_DiscoverThread.Start();
               m_DiscoverThread.Priority = ThreadPriority.AboveNormal;

               // Blocks the timer thread until the listener reaches its first receive, so the
               // discover request sent next can already get responses.
               m_DiscoverReadyEvent.WaitOne();
               bSuccess = true;
            }
         }
         catch (Exception e)
         {
            diagMsg = string.Format("m_Initialize() catch (Exception) = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
         }
         return bSuccess;
      }//m_Initialize()

      //=========================================================
      private void m_Release()
      {
         m_DiagSendMsg(enumDiagMsgType.Info, "m_Release() called", false);
         // Skips all cleanup when no live thread exists.
         if (m_DiscoverThread != null && m_DiscoverThread.IsAlive == true)
         {
            //
            // Force blocking receive on DiscoverSocket to exit
            //
            m_DiscoverSocketSend.Close();
            // Read into a local because the listener thread can close the field and set it to null
            // on its own.
            Socket socketRecv = m_DiscoverSocketRecv;
            if (socketRecv != null)
               socketRecv.Close();

            // Exit is set after the sockets close: the pending receive fails, the thread returns
            // to WaitAny and sees Exit, so Join can complete.
            m_DiscoverWO[(int)enumDiscoverEvents.Exit].Set();
            m_DiscoverThread.Join();
            m_DiscoverThread = null;
         }//if()
      }//m_Release()

      //=========================================================
      private bool m_SocketCreate()
      {
         Boolean bSuccess = false;
         string diagMsg;

         try
         {
            // Receive binds to the adapter on port 2102 and send on port 2103; with
            // ExclusiveAddressUse a bind to a port already held fails, and m_Initialize then
            // retries on the next tick.
            IPEndPoint IPEndPointRecv = new IPEndPoint(m_IPAddress, 2102);
            m_DiscoverSocketRecv = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            m_DiscoverSocketRecv.ExclusiveAddressUse = true;
            m_DiscoverSocketRecv.Bind(IPEndPointRecv);
            // With no timeout the receive blocks until a datagram arrives or the socket is closed.
            m_DiscoverSocketRecv.ReceiveTimeout = -1;

            IPEndPoint IPEndPointSend = new IPEndPoint(m_IPAddress, 2103);
            m_DiscoverSocketSend = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            m_DiscoverSocketSend.ExclusiveAddressUse = true;
            m_DiscoverSocketSend.Bind(IPEndPointSend);

            // Broadcast must be enabled on the socket for SendTo to IPAddress.Broadcast.
            m_DiscoverSocketSend.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

            bSuccess = true;
         }
         catch (Exception e)
         {
            // Partially created sockets are closed; the fields still reference them, but no thread
            // is started to read them.
            if (m_DiscoverSocketRecv != null)
               m_DiscoverSocketRecv.Close();
            if (m_DiscoverSocketSend != null)
               m_DiscoverSocketSend.Close();

            diagMsg = string.Format("Discover::m_DiscoverSocketCreate() catch (Exception) = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
         }//catch()
         return bSuccess;
      }//m_DiscoverSocketCreate()

      //=========================================================
      private void m_DiscoverResponseMsgRecv(Byte[] _RecvBytes, int _NumRecvBytes, IPAddress _IPAddressRecv)
      {
         DiscoverResponseMsg discoverResponseMsgRecv;
         string diagMsg;

         try
         {
            // Datagrams whose source is this adapter's own address are ignored.
            if (m_IPAddress.Equals(_IPAddressRecv) == false)
            {
               // Parsed from the whole 2048-byte buffer, which t_Discover zeroes before each
               // receive, so bytes past _NumRecvBytes are zero.
               discoverResponseMsgRecv = new DiscoverResponseMsg(_RecvBytes);

               diagMsg = string.Format("m_DiscoverResponseMsgRecv() Bytes Recv = {0}, from IP = {1}, local adapter IP = {2}\rId = {3}",
                  _NumRecvBytes, _IPAddressRecv.ToString(), m_IPAddress.ToString(), discoverResponseMsgRecv.Id.ToString());
               m_DiagSendMsg(enumDiagMsgType.Info, diagMsg, false);

               // A new thread per response keeps handlers from stalling the receive loop; handlers
               // for different responses can therefore run concurrently and finish out of order.
               Thread tEventHandler = new Thread(e_DiscoverResponseMsg);
               EventArgsDiscoverResponseMsg eventArgs = new EventArgsDiscoverResponseMsg(discoverResponseMsgRecv);
               tEventHandler.Start(eventArgs);
            }
         }
         catch (Exception e)
         {
            diagMsg = string.Format("Discover::m_DiscoverResponseMsgRecv() IP Address = {0}, Exception = {1}", _IPAddressRecv.ToString(), e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, false);
         }
      }//m_DiscoverResponseMsgRecv()

      //=========================================================
      private void m_DiscoverRequestMsg()
      {
         string diagMsg;
         enumDiscoverType discoverType = enumDiscoverType.None;

         try
         {
            // The type is always Engine, so the check below reduces to whether the send socket
            // exists.
            discoverType |= enumDiscoverType.Engine;
            if (discoverType != enumDiscoverType.None && m_DiscoverSocketSend != null)
            {
               lock (m_DiscoverSocketSend)
               {
                  IPEndPoint IPEndPointSend = new IPEndPoint(IPAddress.Broadcast, 2104);

                  DiscoverRequestMsg discoverRequestMsg = new DiscoverRequestMsg(discoverType, m_Broadcast);

                  diagMsg = string.Format("Discover::m_DiscoverRequestMsg() Broadcast = {0} from ({1})", discoverRequestMsg.Broadcast.ToString(), m_IPAddress.ToString());
                  m_DiagSendMsg(enumDiagMsgType.Info, diagMsg, true);

                  Byte[] bytesSend = discoverRequestMsg.ToByteArray();
                  // The byte count is ignored; failures only reach Trace through the catch below,
                  // not the diagnostic object.
                  m_DiscoverSocketSend.SendTo(bytesSend, IPEndPointSend);
               }
            }//if()
         }
         catch (Exception e)
         {
            diagMsg = string.Format("Discover::m_DiscoverRequestMsg() catch (Exception) = {0}", e.Message);
            Trace.WriteLine(diagMsg);
         }
      }//m_DiscoverRequestMsg()

      //=========================================================
      private void t_Discover(Object _Parameters)
      {
         Boolean bExitThread = false;
         int Index = -1;
         string diagMsg;
         // One buffer reused for every datagram.
         Byte[] RecvBytes = new Byte[2048];

         while (bExitThread == false)
         {
            //
            // Wait for an event to be signaled
            //
            Index = WaitHandle.WaitAny(m_DiscoverWO);

            if (Index == (int)enumDiscoverEvents.Start)
            {
               try
               {
                  // Any/2102 is only an initial value; ReceiveFrom overwrites remoteEndPointRecv
                  // with each sender's endpoint.
                  IPEndPoint IPEndPointRecv = new IPEndPoint(IPAddress.Any, 2102);
                  EndPoint remoteEndPointRecv = IPEndPointRecv;
                  while (true)
                  {
                     Array.Clear(RecvBytes, 0, RecvBytes.GetLength(0));
                     // Set before every receive; only the first Set releases m_Initialize, later
                     // ones leave the manual-reset event signalled.
                     m_DiscoverReadyEvent.Set();
                     int NumRecvBytes = m_DiscoverSocketRecv.ReceiveFrom(RecvBytes, ref remoteEndPointRecv);
                     m_DiscoverResponseMsgRecv(RecvBytes, NumRecvBytes, ((IPEndPoint)remoteEndPointRecv).Address);
                  }//while(true)
               }
               catch (SocketException e)
               {
                  diagMsg = string.Format("Discover::t_Discover() catch (Exception) = {0}", e.Message);
                  Trace.WriteLine(diagMsg);
                  if (e.SocketErrorCode == SocketError.TimedOut)
                     bExitThread = true;
                  // After a timeout the receive socket is closed and set to null; after any other
                  // socket error Start is signaled again so receiving resumes on the same socket,
                  // and a socket closed by m_Release then fails in the catch below.
                  if (bExitThread == true)
                  {
                     m_DiscoverSocketRecv.Close();
                     m_DiscoverSocketRecv = null;
                  }
                  else
                     m_DiscoverWO[(int)enumDiscoverEvents.Start].Set();
               }
               catch (Exception e)
               {
                  // Non-socket errors close and null the receive socket and return to WaitAny
                  // without setting Start again, so the thread then only leaves the loop when Exit
                  // is set.
                  m_DiscoverSocketRecv.Close();
                  m_DiscoverSocketRecv = null;
                  diagMsg = string.Format("Discover::t_Discover() catch (Exception) = {0}", e.Message);
                  Trace.WriteLine(diagMsg);
               }
            }//if()
            else if (Index == (int)enumDiscoverEvents.Exit)
            {
               bExitThread = true;
            }
         }//while()
      }//t_Discover()

      //=========================================================
      //                      DIAGNOSTICS
      //=========================================================
      //
      // Create/Open Diagnostic Collector for Device objects
      //
      private enumRetCodes m_DiagCreateSvcs(string DiagName, double _DiagParentId)
      {
         string diagMsg;
         enumRetCodes retCode = enumRetCodes.Failure;

         try
         {
            // Does nothing and returns Failure when diagnostics are disabled.
            if (m_DiagnosticsEnabled == true)
            {
               Guid DiagCollectionClassGuid = typeof(DiagCollectionClass).GUID;
               Guid DiagCollectionFactoryGuid = typeof(DiagCollectionFactory).GUID;
               Guid DiagCollectionFactoryClassGuid = typeof(DiagCollectionFactoryClass).GUID;
               IntPtr ptrUnknown;

               ptrUnknown = new IntPtr();
               // Context 4 is CLSCTX_LOCAL_SERVER, so the class object comes from an
               // out-of-process COM server and is requested through the DiagCollectionFactory
               // interface.
               CoGetClassObject(ref DiagCollectionClassGuid, 4, new IntPtr(), ref DiagCollectionFactoryGuid, out ptrUnknown);
               if (ptrUnknown != System.IntPtr.Zero)
               {
                  m_DiagFactory = (DiagCollectionFactory)Marshal.GetObjectForIUnknown(ptrUnknown);
                  // GetObjectForIUnknown holds its own reference, so the one returned by
                  // CoGetClassObject is released here.
                  Marshal.Release(ptrUnknown);
                  if (m_DiagFactory != null)
                  {
                     // Registers the object under the parent id with a timeline; the new object id
                     // is written into m_DiagId.
                     m_DiagFactory.DiagObjectCreate(_DiagParentId, (short)enumDiagObjPropTypes.DOT_USE_TIMELINE, DiagName, ref m_DiagId, ref m_DiagObject);
                     if (m_DiagObject != null)
                     {
                        m_DiagCreateProperties();

                        // Heartbeat timer that publishes m_DiagCtr every second while the object
                        // exists.
                        m_DiagTimer = new System.Timers.Timer(1000);
                        m_DiagTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_OnDiagTimerElapsed);
                        m_DiagTimer.Enabled = true;

                        retCode = enumRetCodes.Success;
                     }//if()
                  }//if()
               }//if()
            }//if()
         }//try
         catch (Exception e)
         {
            diagMsg = string.Format("m_DiagCreateSvcs() catch (Exception) = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
         }//catch()
         return retCode;
      }//m_DiagCreateSvcs()

      //=========================================================
      private void m_DiagRelease()
      {
         string diagMsg;
         try
         {
            if (m_DiagObject != null)
            {
               // The heartbeat stops first; the object is then deregistered, shut down, and both
               // COM references are released.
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
            diagMsg = string.Format("m_DiagRelease() catch (Exception) = {0}", e.Message);
            m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
         }
      }//m_DiagRelease()

      //=========================================================
      private void m_DiagCreateProperties()
      {
         if (m_DiagObject != null)
         {

            int PropertyIndex = 0;
            // The call order sets the meaning of the enumDiagProps indices: counter, broadcast,
            // then address.
            m_DiagObject.AddObjectProperty(out PropertyIndex, "Diag Ctr", m_DiagCtr);
            m_DiagObject.AddObjectProperty(out PropertyIndex, "Broadcast", m_Broadcast.ToString());
            m_DiagObject.AddObjectProperty(out PropertyIndex, "IP Address", m_IPAddress.ToString());

         }//if()
      }//m_DiagCreateProperties()

      //=========================================================
      protected void m_DiagSetProperty(int _PropertyIndex, System.Object _Propery)
      {
         // No-op while no diagnostic object exists.
         if (m_DiagObject != null)
            m_DiagObject.SetObjectProperty(_PropertyIndex, _Propery);
      }//m_DiagSetProperty()

      //=========================================================
      private void m_DiagSendMsg(enumDiagMsgType _MsgType, string _Msg, Boolean _bTrace)
      {
         // Goes to the diagnostic object whenever it exists; _bTrace also writes to Trace with a
         // Discover:: prefix, so those messages still appear when diagnostics are off.
         if (m_DiagObject != null)
            m_DiagObject.SendDiagMsg(0, (int)_MsgType, _Msg);
         if (_bTrace == true)
         {
            string diagMsg = string.Format("Discover::{0}", _Msg);
            Trace.WriteLine(diagMsg);
         }
      }//m_DiagSendMsg()

      //=========================================================
      [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
      public static extern int CoGetClassObject(ref Guid rclsid, UInt32 dwClsContext, IntPtr pServerInfo, ref Guid riid, out IntPtr ppv);

      #endregion Diagnostics
   }//class Discover
}//ns _torleLin
