using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Timers;
using NetworkAdapterApi;
using WcfConnectionLib;
using WcfConnectionLib.ConnectService;
using WcfConnectionLib.ConnectService.Notifier;
using _calnoTo;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.Engine;
using _calnoTo.WcfConnection;
using _calnoTo.NetworkAdapters;
using _calnoTo.DiscoveryMessages;
using _calnoTo.NotifierEvents;
using _calnoTo.ReturnCodes;
using _calnoTo.Diagnostics;

namespace _torleLin
{
    /// <summary>
    /// Engine adds engine commands, camera instances and adapter tracking on top of SrcClip. Id,
    /// ComputerName, IPAddress, the ports, AccessStatus, ConnectionStatus, both connection types
    /// and the locks LockPublicFunction, LockAccessStatus and LockDisconnect come from the base
    /// chain and are shared with the base methods called here.
    /// </summary>
    public class Engine : SrcClip
    {
        /// <summary>
        /// Each member indexes m_DiagProps, whose slots hold the handles m_Diag.AddProperty
        /// returns; every SetProperty call looks its handle up by one of these names, so the order
        /// of members matters only for NUM.
        /// </summary>
        internal enum DiagProps
        {
            DISPLAY_NAME,
            ENGINE_VERSION,
            INITIALIZED,
            INITIALIZED_TIME,
            NETWORK_ADAPTER_CONNECTED,
            FPGA_BITFILE_TYPE,
            FPGA_BITFILE_VERSION,
            MAX_CONNECTION_CNT,
            CURRENT_CONNECTION_CNT,
            WAN_ENGINE,
            LICENSE_TYPE,
            LICENSE_EXPIRATION,
            LICENSE_HARDWARE_KEY,
            ACCESS_DROPPED_CTR,
            COMBINED_FRAME_RATES_LIMIT,
            COMBINED_FRAME_RATES,
            BUFFER_SIZE,
            GPIO_PRE_EVENT,
            GPIO_POST_EVENT,
            GPIO_OFFSET_EVENT,
            ENGINE_CONN_STATUS,
            NOTIFIER_CONN_STATUS,
            /// <summary>
            /// NUM has to stay last: its value equals the member count and sizes m_DiagProps, so an
            /// entry placed after it would index past the end of the array.
            /// </summary>
            NUM
        }

        /// <summary>
        /// Indexes into m_DiscoverWO. WaitHandle.WaitAny reports the lowest index among the handles
        /// that are signaled, so with Exit at 0 a pending exit wins over a pending Immediate or
        /// Delay on the same wake.
        /// </summary>
        private enum enumDiscoverEvents
        {
            Exit,
            Immediate,
            Delay,
            /// <summary>
            /// NumEvents counts the real events and sizes m_DiscoverWO, so it must remain the last
            /// member.
            /// </summary>
            NumEvents
        }

        private string m_DisplayName = "";
        private Version m_Version = new Version(0, 0, 0, 0);
        private Version m_FpgaBitFileVersion = new Version(0, 0, 0, 0);
        private _calnoTo.Engine.enumEngineTypes m_Type;
        /// <summary>
        /// Both counts start at -1, meaning the engine has not answered yet; while either is -1,
        /// Connect skips both the local limit check and the ConnectionAdd registration.
        /// </summary>
        private int m_MaxConnectionCnt = -1;
        private int m_CurrentConnectionCnt = -1;
        private _calnoTo.License.enumLicenseType m_LicenseType;
        /// <summary>
        /// Holds the construction time until m_InitLicense reads the engine's expiration;
        /// LicenseExpiration returns that construction time if the read never succeeds.
        /// </summary>
        private DateTime m_LicenseExpiration = DateTime.Now;
        /// <summary>
        /// Stays "NA" until LicenseHardwareKeyGet succeeds in m_InitLicense;
        /// LicenseValidateProductKey reports its key through its own ref parameter and does not
        /// change this field.
        /// </summary>
        private String m_LicenseHardwareKey = "NA";
        private bool m_bInitialized;
        /// <summary>
        /// The engine's start time as a Windows file time, read by InitializedTimeGet; a different
        /// value seen while m_bInitialized is true is logged as a reboot and makes
        /// m_InitializedTimeGet rebuild the camera state.
        /// </summary>
        private long m_InitializedTime;
        private bool m_bWanEngine;
        /// <summary>
        /// Manual reset, so once m_Initialize sets it every later WaitOne returns at once; nothing
        /// here resets it.
        /// </summary>
        private ManualResetEvent m_InitalizedEvent;
        private int m_CombinedFrameRates;
        private int m_CombinedFrameRatesLimit;
        private String m_BufferSize = String.Empty;
        private int m_GpioPreEvent;
        private int m_GpioPostEvent;
        private int m_GpioOffsetEvent;
        /// <summary>
        /// Starts at -1 and rises by one on each accepted change to a status other than Accessible
        /// in m_AccessStatusUpdate, so diagnostics show 0 after the first drop and 2 after the
        /// third.
        /// </summary>
        private int m_DiagAccessDroppedCtr = -1;
        /// <summary>
        /// Camera id to (key to Camera). Every successful GetCamera adds a new instance under a
        /// fresh key, so one id can hold several instances. The outer dictionary object is also the
        /// lock for m_CameraIds and for every loop over camera instances.
        /// </summary>
        private Dictionary<Guid, Dictionary<Guid, Camera>> m_Cameras;
        /// <summary>
        /// Ids the engine reports, filled by m_CamerasInit and m_NE_CameraNew with duplicate checks
        /// under lock on m_Cameras, and cleared only when m_InitializedTimeGet sees a new start
        /// time; releasing camera instances leaves it unchanged.
        /// </summary>
        private List<Guid> m_CameraIds;
        private Upgrade m_Upgrade;
        private ConnectServiceEngine m_ServiceEngine;
        private ConnectServiceNotifier m_ServiceNotifier;
        private NotifierClientEvents m_NotifierClientEvents;
        private NetworkManagerEngine m_NetworkManagerEngine;
        /// <summary>
        /// The adapter the network manager last chose for reaching the engine; compared by
        /// reference in m_AttemptDiscoverConnection and set to null when the engine is not locally
        /// accessible.
        /// </summary>
        private NetworkAdapterEngine m_EngineNetworkAdapter;
        private Thread m_DiscoverThread;
        /// <summary>
        /// Indexed by enumDiscoverEvents; created once in m_DiscoverCreate and waited on only by
        /// t_Discover.
        /// </summary>
        private AutoResetEvent[] m_DiscoverWO;
        private Diagnostics m_Diag = null;
        /// <summary>
        /// m_Diag and m_DiagProps stay null until v_SrcBase_Diagnostics runs, so that call must
        /// come before any path that logs or sets a property; a log call made earlier would itself
        /// throw.
        /// </summary>
        private int[] m_DiagProps = null;

        /// <summary>
        /// Builds the camera collections and the initialized event, starts the discover thread,
        /// then creates the network manager and wires its four events. The thread can start before
        /// m_NetworkManagerEngine exists because its first wait has no timeout and it reads the
        /// manager only after one of its events is set.
        /// </summary>
        public Engine()
        {
            m_CameraIds = new List<Guid>();
            m_Cameras = new Dictionary<Guid, Dictionary<Guid, Camera>>();
            m_InitalizedEvent = new ManualResetEvent(false);
            m_DiscoverCreate();
            m_NetworkManagerEngine = new NetworkManagerEngine();
            // Added, Removed and DiscoverStatus are re-raised to this class's subscribers on new
            // threads; AttemptConnection only wakes the discover thread.
            m_NetworkManagerEngine.OnNetworkAdapterAddedHandler += m_OnNetworkAdapterAddedHandler;
            m_NetworkManagerEngine.OnNetworkAdapterRemovedHandler += m_OnNetworkAdapterRemovedHandler;
            m_NetworkManagerEngine.OnAttemptConnectionHandler += m_OnAttemptConnnectionHandler;
            m_NetworkManagerEngine.OnNetworkAdapterDiscoverStatusHandler += m_OnNetworkAdapterDiscoverStatusHandler;
        }

        /// <summary>
        /// Stops the discover thread first so no pass runs while services are torn down, then
        /// disposes the network manager, then m_Release closes the services, notifier client,
        /// cameras, base and any Upgrade; m_Diag goes last because each earlier step logs through
        /// it.
        /// </summary>
        public override void Dispose()
        {
            String _Msg;

            try
            {
                m_DiscoverRelease();
                m_NetworkManagerEngineRelease();
                m_Release();
                // Disposed only after m_Release has written its final log message.
                m_Diag.Dispose();
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::Dispose() catch (Exception e)\n{0}", e.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Stops activity without releasing anything: the base shutdown runs first, status
        /// reporting is switched off on both services, then the network manager, the camera
        /// instances and any Upgrade are shut down. The e_ raisers skip raising while
        /// SrcConn_Shutdown is true. Freeing the objects is left to Dispose.
        /// </summary>
        public void Shutdown()
        {
            String _Msg;

            try
            {
                v_SrcConn_Shutdown();
                v_SrcConn_ServiceSendStatusEnable(false);
                if (m_NetworkManagerEngine != null)
                {
                    m_NetworkManagerEngine.Shutdown();
                }
                m_CamerasShutdown();
                if (m_Upgrade != null)
                {
                    m_Upgrade.Shutdown();
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::Shutdown() catch (Exception e)\n{0}", e.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Shared by both services, which subscribe in m_Initialize; Sender tells them apart so
        /// each status lands in its own diagnostics property, and both are logged with the
        /// service's DiagName.
        /// </summary>
        private void m_OnConnectionStatusHandler(object Sender, EventArgsConnectionStatus _Event)
        {
            String _Msg;

            try
            {
                if (Sender == m_ServiceNotifier)
                {
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.NOTIFIER_CONN_STATUS], _Event.WcfConnectionStatus.ToString());
                    // A notifier that cannot connect marks the current adapter NotAccessible with
                    // true as second argument, the same value m_AccessStatusNotAccessibleEx passes
                    // for a WAN engine; the engine's own AccessStatus is not changed here.
                    if ((_Event.WcfConnectionStatus == enumWcfConnectionStatus.UnableToConnect) &&
                        (m_EngineNetworkAdapter != null))
                    {
                        m_EngineNetworkAdapter.i_UpdateAccessStatus(enumWcfAccessStatus.NotAccessible, true);
                    }
                }
                else if (Sender == m_ServiceEngine)
                {
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.ENGINE_CONN_STATUS], _Event.WcfConnectionStatus.ToString());
                }
                _Msg = String.Format("Engine::OnConnectionStatusHandler() [{0}] ConnectionStatus({1}) = {2}", _Event.DiagName, _Event.WcfConnectionType, _Event.WcfConnectionStatus.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
            catch (Exception ex)
            {
                _Msg = String.Format("Engine::m_OnConnectionStatusHandler() Exception = {0}", ex.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Routes each notifier event by EventId in three groups: engine and adapter events go to
        /// the m_NE_ handlers, camera events are parsed into typed NE_ objects and handed to
        /// m_CameraNotifierEvent, and clip events go unchanged to the base v_SrcClip_NotifierEvent.
        /// Ids without a case fall to default and are dropped. Each id registered in
        /// m_NotifierClientCreate has a case here, so adding an event means changing both places.
        /// </summary>
        private void m_On_NE_EventHandler(object Sender_, EventArgs_NE _NotifierEvent)
        {
            switch (_NotifierEvent.EventId)
            {
                case (Int32)enumNotifierEventIDs.ID_EngineConnectionsChange:
                    m_NE_EngineConnectionsChange(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_NetworkAdapterSignalQuality:
                    m_NE_NetworkAdapterSignalQualityChange(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_WirelessAccessPoints:
                    m_NE_WirelessAccessPoints(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_WirelessConnectionChanged:
                    m_NE_WirelessConnectionChanged(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_NetworkAdapterIPSettingsChanged:
                    m_NE_NetworkIPSettingsChanged(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_WirelessProfiles:
                    m_NE_WirelessProfilesChanged(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_WirelessConnectStatus:
                    m_NE_WirelessConnectStatus(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_WirelessDisconnectStatus:
                    m_NE_WirelessDisconnectStatus(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_NetworkAdapterIPSettingsChangeStatus:
                    m_NE_NetworkAdapterIPSettingsChangeStatus(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_WirelessChannelChanged:
                    m_NE_WirelessChannelChanged(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_NetworkAdapterAdded:
                    m_NE_NetworkAdapterAdded(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_NetworkAdapterRemoved:
                    m_NE_NetworkAdapterRemoved(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_NetworkAdapterProfileChangeStatus:
                    m_NE_NetworkAdapterProfileChangeStatus(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_EngineCombinedFrameRatesChange:
                    m_NE_CombinedFrameRatesChange(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_EngineGPIOEventChange:
                    m_NE_GpioEventChange(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_CameraNew:
                    m_NE_CameraNew(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_ApproxBufferDurationChange:
                    // Each camera case parses EventData into its own NE_ type;
                    // m_CameraNotifierEvent takes them as the common NE_CameraEvent and routes by
                    // EngineId and CameraId only.
                    m_CameraNotifierEvent(new NE_ApproxBufferDurationChange(_NotifierEvent.EventData));
                    break;
                case (Int32)enumNotifierEventIDs.ID_FixedFrameRateChange:
                    m_CameraNotifierEvent(new NE_FixedFrameRateChange(_NotifierEvent.EventData));
                    break;
                case (Int32)enumNotifierEventIDs.ID_GainChange:
                    m_CameraNotifierEvent(new NE_GainChange(_NotifierEvent.EventData));
                    break;
                case (Int32)enumNotifierEventIDs.ID_ImageQualityChange:
                    m_CameraNotifierEvent(new NE_ImageQualityChange(_NotifierEvent.EventData));
                    break;
                case (Int32)enumNotifierEventIDs.ID_RemoteLensStatus:
                    m_CameraNotifierEvent(new NE_RemoteLensStatus(_NotifierEvent.EventData));
                    break;
                case (Int32)enumNotifierEventIDs.ID_RemoteLensMotorStatus:
                    m_CameraNotifierEvent(new NE_RemoteLensMotorStatus(_NotifierEvent.EventData));
                    break;
                case (Int32)enumNotifierEventIDs.ID_RemoteLensMotorPosition:
                    m_CameraNotifierEvent(new NE_RemoteLensMotorPosition(_NotifierEvent.EventData));
                    break;
                case (Int32)enumNotifierEventIDs.ID_ShutterRateChange:
                    m_CameraNotifierEvent(new NE_ShutterRateChange(_NotifierEvent.EventData));
                    break;
                case (Int32)enumNotifierEventIDs.ID_ShutterRateMinChange:
                    m_CameraNotifierEvent(new NE_ShutterRateMinChange(_NotifierEvent.EventData));
                    break;
                case (Int32)enumNotifierEventIDs.ID_RegionOfInterestChange:
                    m_CameraNotifierEvent(new NE_RegionOfInterestChange(_NotifierEvent.EventData));
                    break;
                case (Int32)enumNotifierEventIDs.ID_RegionOfInterestEstimate:
                    m_CameraNotifierEvent(new NE_RegionOfInterestEstimate(_NotifierEvent.EventData));
                    break;
                case (Int32)enumNotifierEventIDs.ID_CameraAccessStatusChange:
                    m_CameraNotifierEvent(new NE_CameraAccessStatusChange(_NotifierEvent.EventData));
                    break;
                case (Int32)enumNotifierEventIDs.ID_CameraCaptureStateChange:
                    m_CameraNotifierEvent(new NE_CameraCaptureStateChange(_NotifierEvent.EventData));
                    break;
                case (Int32)enumNotifierEventIDs.ID_CameraDataPathStateChange:
                    m_CameraNotifierEvent(new NE_CameraDataPathStateChange(_NotifierEvent.EventData));
                    break;
                // All eleven clip ids share one base handler, which receives the original event by
                // ref rather than a parsed type.
                case (Int32)enumNotifierEventIDs.ID_ClipNew:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_ClipPercentComplete:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_ClipComplete:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_ClipCommentChange:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_ClipDelete:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_ClipArchiveDiskSpaceChange:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_ClipArchiveFoldersChanged:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_ClipGroupCommentChange:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_ClipFolderIdChange:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_ClipArchiveClipsInitComplete:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    break;
                case (Int32)enumNotifierEventIDs.ID_ClipNewAcknowledge:
                    v_SrcClip_NotifierEvent(ref _NotifierEvent);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hands the event to e_NetworkAdapterAdded on a new thread, so the network manager's
        /// raising call returns without waiting for this class's subscribers; the Removed and
        /// DiscoverStatus handlers below follow the same pattern.
        /// </summary>
        private void m_OnNetworkAdapterAddedHandler(object sender, EventArgsNetworkAdapterAdded _Event)
        {
            String _Msg;

            try
            {
                new Thread(new ParameterizedThreadStart(e_NetworkAdapterAdded)).Start(_Event);
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_OnNetworkAdapterAddedHandler() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        private void m_OnNetworkAdapterRemovedHandler(object Sender, EventArgsNetworkAdapter _Event)
        {
            String _Msg;

            try
            {
                new Thread(new ParameterizedThreadStart(e_NetworkAdapterRemoved)).Start(_Event);
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_OnNetworkAdapterRemovedHandler() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Only sets Immediate; the pass itself runs on the discover thread. Because the event
        /// auto-resets and holds a single signal, several calls made before the thread wakes lead
        /// to one pass.
        /// </summary>
        private void m_OnAttemptConnnectionHandler(object Sender, EventArgs _Event)
        {
            String _Msg;

            try
            {
                m_Diag.SendMsg(enumDiagMsgType.Info, "Engine::m_OnAttemptConnnectionHandler() called ");
                m_DiscoverWO[(int)enumDiscoverEvents.Immediate].Set();
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_OnAttemptConnnectionHandler() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        private void m_OnNetworkAdapterDiscoverStatusHandler(object Sender, EventArgsNetworkAdapterDiscoverStatus _Event)
        {
            String _Msg;

            try
            {
                new Thread(new ParameterizedThreadStart(e_NetworkAdapterDiscoverStatus)).Start(_Event);
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_OnNetworkAdapterDiscoverStatusHandler() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Runs on a thread of its own, with the event args passed as object and cast back to the
        /// type the event expects. It raises only when there are subscribers and SrcConn_Shutdown
        /// is false, and logs a subscriber's exception instead of letting it escape, since an
        /// unhandled exception on this thread would end the process. The other e_ raisers below
        /// share this shape.
        /// </summary>
        private void e_NetworkAdapterAdded(Object _Param)
        {
            String _Msg;

            try
            {
                if ((OnNetworkAdapterAddedHandler != null) && (!SrcConn_Shutdown))
                {
                    OnNetworkAdapterAddedHandler(this, (EventArgsNetworkAdapterAdded)_Param);
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::e_NetworkAdapterAdded() EXCEPTION = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        private void e_NetworkAdapterRemoved(Object _Param)
        {
            String _Msg;

            try
            {
                if ((OnNetworkAdapterRemovedHandler != null) && (!SrcConn_Shutdown))
                {
                    OnNetworkAdapterRemovedHandler(this, (EventArgsNetworkAdapter)_Param);
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::e_NetworkAdapterRemoved() EXCEPTION = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        private void e_NetworkAdapterConnectedChanged(Object _Param)
        {
            String _Msg;

            try
            {
                if ((OnNetworkAdapterConnectedChangedHandler != null) && (!SrcConn_Shutdown))
                {
                    OnNetworkAdapterConnectedChangedHandler(this, (EventArgsNetworkAdapter)_Param);
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::e_NetworkAdapterConnectedChanged() EXCEPTION = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        private void e_ConnectionCountChanged(Object _Param)
        {
            try
            {
                if ((OnConnectionCountChangedHandler != null) && (!SrcConn_Shutdown))
                {
                    OnConnectionCountChangedHandler(this, (EventArgsEngineConnectionCountChanged)_Param);
                }
            }
            catch (Exception e)
            {
                String _Msg = String.Format("Engine::e_ConnectionCountChanged() EXCEPTION = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        private void e_NetworkAdapterDiscoverStatus(Object _Param)
        {
            String _Msg;

            try
            {
                if ((OnNetworkAdapterDiscoverStatusHandler != null) && (!SrcConn_Shutdown))
                {
                    OnNetworkAdapterDiscoverStatusHandler(this, (EventArgsNetworkAdapterDiscoverStatus)_Param);
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::e_NetworkAdapterDiscoverStatus() EXCEPTION = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Unlike the other e_ methods this runs on the caller's thread and starts the threads
        /// itself: one for the engine's base e_SrcConn_AccessStatus and one per Camera instance.
        /// Example: two camera ids with two instances each start 1 + 4 = 5 threads, each carrying
        /// its own Id.
        /// </summary>
        private void e_AccessStatus(enumWcfAccessStatus _AccessStatus)
        {
            String _Msg;

            try
            {
                _Msg = String.Format("Engine::e_AccessStatus() send async event {0}", _AccessStatus.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                new Thread(new ParameterizedThreadStart(e_SrcConn_AccessStatus)).Start(new EventArgsAccessStatus(Id, _AccessStatus));
                if (m_Cameras != null)
                {
                    // Enumerating under lock on m_Cameras keeps GetCamera and ReleaseCamera from
                    // changing the dictionaries mid-loop; only thread starts happen inside, so the
                    // lock is held briefly.
                    lock (m_Cameras)
                    {
                        foreach (Dictionary<Guid, Camera> CameraKeys in m_Cameras.Values)
                        {
                            foreach (Camera _Camera in CameraKeys.Values)
                            {
                                new Thread(new ParameterizedThreadStart(_Camera.e_SrcConn_AccessStatus)).Start(new EventArgsAccessStatus(_Camera.Id, _AccessStatus));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::e_AccessStatus() EXCEPTION = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        private void e_NewCamera(Object _Param)
        {
            String _Msg;

            try
            {
                if ((OnNewCameraHandler != null) && (!SrcConn_Shutdown))
                {
                    OnNewCameraHandler(this, (EventArgsNewCamera)_Param);
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::e_NewCamera() EXCEPTION = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        private void e_RemoveCamera(Object _Param)
        {
            String _Msg;

            try
            {
                if ((OnRemoveCameraHandler != null) && (!SrcConn_Shutdown))
                {
                    OnRemoveCameraHandler(this, (EventArgsRemoveCamera)_Param);
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::e_RemoveCamera() EXCEPTION = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        private void e_CombinedFrameRatesChange(object _Param)
        {
            String _Msg;
            try
            {
                if ((OnCombinedFrameRatesChangeHandler != null) && (!SrcConn_Shutdown))
                {
                    OnCombinedFrameRatesChangeHandler(this, (EventArgsCombinedFrameRatesChange)_Param);
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::e_NewCamera() EXCEPTION = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Internal and silent: an exception from a subscriber is swallowed without a log entry,
        /// unlike the other raisers.
        /// </summary>
        internal void e_GpioChange(Object _Param)
        {
            try
            {
                if ((OnGPIOChangeHandler != null) && (!SrcConn_Shutdown))
                {
                    OnGPIOChangeHandler(this, (EventArgsGpioChange)_Param);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raised once per successful m_Initialize, on the thread started there, carrying the Id
        /// read by m_InitId.
        /// </summary>
        private void e_EngineInitialized(Object _Param)
        {
            String _Msg;
            try
            {
                if ((OnEngineInitializedHandler != null) && (!SrcConn_Shutdown))
                {
                    OnEngineInitializedHandler(this, (EventArgsEngineInitialized)_Param);
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::e_EngineInitialized() EXCEPTION = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        public String DisplayName
        {
            get
            {
                return m_DisplayName;
            }
        }

        public Version Version
        {
            get
            {
                return m_Version;
            }
        }

        public Version FpgaBitFileVersion
        {
            get
            {
                return m_FpgaBitFileVersion;
            }
        }

        public _calnoTo.Engine.enumEngineTypes Type
        {
            get
            {
                return m_Type;
            }
        }

        /// <summary>
        /// Guid.Empty while no adapter is chosen, for example after m_AttemptDiscoverConnection
        /// finds the engine not locally accessible.
        /// </summary>
        public Guid NetworkAdapterConnected
        {
            get
            {
                if (m_EngineNetworkAdapter == null)
                {
                    return Guid.Empty;
                }
                return m_EngineNetworkAdapter.Id;
            }
        }

        /// <summary>
        /// -1 before the first read, then the last value from CurrentConnectionsGet or an
        /// EngineConnectionsChange event; forced to 0 when access drops.
        /// </summary>
        public int CurrentConnectionCnt
        {
            get
            {
                return m_CurrentConnectionCnt;
            }
        }

        public int MaxConnectionCnt
        {
            get
            {
                return m_MaxConnectionCnt;
            }
        }

        public _calnoTo.License.enumLicenseType LicenseType
        {
            get
            {
                return m_LicenseType;
            }
        }

        public DateTime LicenseExpiration
        {
            get
            {
                return (m_LicenseExpiration);
            }
        }

        public String LicenseHardwareKey
        {
            get
            {
                return (m_LicenseHardwareKey);
            }
        }

        public int CombinedFrameRates
        {
            get
            {
                return (m_CombinedFrameRates);
            }
        }

        public int CombinedFrameRatesLimit
        {
            get
            {
                return m_CombinedFrameRatesLimit;
            }
        }

        public String BufferSize
        {
            get
            {
                return m_BufferSize;
            }
        }

        public int GpioPreEvent
        {
            get
            {
                return m_GpioPreEvent;
            }
        }

        public int GpioPostEvent
        {
            get
            {
                return m_GpioPostEvent;
            }
        }

        public int GpioOffsetEvent
        {
            get
            {
                return m_GpioOffsetEvent;
            }
        }

        /// <summary>
        /// Each public event is raised from an e_ method on a thread of its own, so handlers can
        /// run at the same time as each other and as this class, and two events started close
        /// together can arrive in either order.
        /// </summary>
        public event NetworkAdapterAddedEventHandler OnNetworkAdapterAddedHandler;
        public event NetworkAdapterRemovedEventHandler OnNetworkAdapterRemovedHandler;
        public event NetworkAdapterConnectedChangedEventHandler OnNetworkAdapterConnectedChangedHandler;
        public event ConnectionCountChangedEventHandler OnConnectionCountChangedHandler;
        public event NetworkAdapterDiscoverStatusEventHandler OnNetworkAdapterDiscoverStatusHandler;
        public event NewCameraEventHandler OnNewCameraHandler;
        public event RemoveCameraEventHandler OnRemoveCameraHandler;
        public event CombinedFrameRatesChangeEventHandler OnCombinedFrameRatesChangeHandler;
        public event GPIOChangeEventHandler OnGPIOChangeHandler;
        /// <summary>
        /// Internal hooks: OnEngineInitializedHandler fires after a successful m_Initialize, and
        /// OnUpgradeAccessStatusHandler repeats m_Upgrade's access status through the lambda set in
        /// GetUpgrade.
        /// </summary>
        internal event EngineInitializedEventHandler OnEngineInitializedHandler;
        internal event AccessStatusEventHandler OnUpgradeAccessStatusHandler;

        /// <summary>
        /// Opens a client session on an Accessible engine. Under LockPublicFunction it refuses an
        /// inaccessible engine with Failure, refuses a full engine with ExceededMaxConnectionLimit,
        /// connects the command service, registers the session through ConnectionAdd when both
        /// counts are known, then defers to SrcClip_Connect; only a true result there marks the
        /// engine Connected and sends the change event. Exceptions are logged and the last _Status
        /// is returned.
        /// </summary>
        public override bool Connect(ref enumRetCodes _RetCode)
        {
            String _Msg;
            Boolean _Status = false;

            _RetCode = enumRetCodes.Failure;

            try
            {
                m_Diag.SendMsg(enumDiagMsgType.Info, "Engine:: Connect() ENTER");
                lock (LockPublicFunction)
                {
                    if (AccessStatus != enumWcfAccessStatus.Accessible)
                    {
                        m_Diag.SendMsg(enumDiagMsgType.Error, "Connect() failed AccessStatus != Accessible");
                        return false;
                    }
                    else if ((m_CurrentConnectionCnt != -1) && (m_MaxConnectionCnt != -1) && (m_CurrentConnectionCnt == m_MaxConnectionCnt))
                    {
                        // Worked case: max 4 and current 4 is refused here, current 3 goes on.
                        // When either count is still -1 this test is skipped and no limit is
                        // checked locally.
                        _RetCode = enumRetCodes.ExceededMaxConnectionLimit;
                        return false;
                    }
                    else if (m_ServiceEngine.Connect() == enumWcfConnectionStatus.Connected)
                    {
                        if ((m_CurrentConnectionCnt != -1) && (m_MaxConnectionCnt != -1))
                        {
                            // The engine's reply code becomes _RetCode directly; the arguments are
                            // this engine's own ComputerName and address, with Guid.Empty as a
                            // string last.
                            _RetCode = (enumRetCodes)m_ServiceEngine.ConnectionAdd(ComputerName, IPAddress.ToString(),
                                Guid.Empty.ToString());

                            if (_RetCode != enumRetCodes.Success)
                            {
                                // A refused registration closes the command connection opened
                                // above before returning, and _RetCode keeps the engine's refusal
                                // code for the caller.
                                m_ServiceEngine.Disconnect();
                                return false;
                            }
                        }
                        // Assigns and tests in one step so _Status carries SrcClip_Connect's
                        // result out as the return value, with _RetCode as that call leaves it. If
                        // the service connect failed, _Status stays false and _RetCode stays
                        // Failure.
                        if (_Status = SrcClip_Connect(ref _RetCode))
                        {
                            m_ConnectionStatusUpdate(enumWcfConnectionStatus.Connected, true);
                        }
                    }
                }
                m_Diag.SendMsg(enumDiagMsgType.Info, "Engine:: Connect() LEAVE");
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::Connect() Exception = {0}",e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
            return _Status;
        }

        /// <summary>
        /// Acts only while Accessible. m_Disconnect(false, true) leaves the notifier connected so
        /// events keep arriving after the session closes, and its true lets cameras and the change
        /// event hear about it.
        /// </summary>
        public override void Disconnect()
        {
            lock (LockPublicFunction)
            {
                if (AccessStatus == enumWcfAccessStatus.Accessible)
                {
                    m_Diag.SendMsg(enumDiagMsgType.Info, "Engine::Disconnect() called");
                    m_Disconnect(false, true);
                }
            }
        }

        /// <summary>
        /// Returns the list object the engine itself holds rather than a copy, so the caller sees
        /// ids that m_NE_CameraNew and m_CamerasInit add later and the clear done when a new start
        /// time is seen.
        /// </summary>
        public List<Guid> GetCameraIds()
        {
            lock (LockPublicFunction)
            {
                if (m_CameraIds != null)
                {
                    return m_CameraIds;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a new Camera for a known id on every call: it searches a snapshot of
        /// m_CameraIds, gives the instance its own diagnostics plus this engine's address, ports
        /// and default connection type, and initializes it with the camera id and engine Id. An
        /// unknown id throws inside the try, is logged, and the call returns null with _Key set to
        /// Guid.Empty.
        /// </summary>
        public Camera GetCamera(Guid _RequestedCameraId, out Guid _Key)
        {
            String _Msg;
            Camera _Camera = null;
            Dictionary<Guid, Camera> CameraKeys = null;

            lock (LockPublicFunction)
            {
                _Key = Guid.Empty;
                try
                {
                    foreach (Guid CameraId in m_CameraIdsCopy())
                    {
                        if (CameraId == _RequestedCameraId)
                        {
                            // A fresh key per call lets one camera id have several independent
                            // instances; the caller needs this key to release the instance through
                            // ReleaseCamera.
                            _Key = Guid.NewGuid();
                            _Msg = String.Format("Engine::GetCamera() Camera Id = {0}, Key Id = {1} ", CameraId.ToString(), _Key.ToString());
                            m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                            _Camera = new Camera();
                            _Camera.v_SrcBase_Diagnostics(new Diagnostics(m_Diag.Enabled, m_Diag.Id, "Camera " + CameraId.ToString()));
                            _Camera.i_SrcConn_Initialize(ComputerName, IPAddress, NetTcpPort, HttpPort, DefaultWcfConnectionType);
                            // When i_Initialize returns false the Camera is still returned with
                            // its key, but it is not stored in m_Cameras, so ReleaseCamera does
                            // not find it and notifier events do not reach it.
                            if (_Camera.i_Initialize(CameraId, Id))
                            {
                                // A stored instance starts with the engine's current access
                                // status, passing false as second argument as m_AccessStatusUpdate
                                // does when it skips a property reload.
                                _Camera.i_AccessStatusUpdate(AccessStatus, false);
                                if (m_Cameras != null)
                                {
                                    lock (m_Cameras)
                                    {
                                        // The first instance for an id creates its inner
                                        // dictionary and later ones join it. Example: two calls
                                        // for camera C leave m_Cameras[C] holding two keys.
                                        if (!m_Cameras.ContainsKey(_RequestedCameraId))
                                        {
                                            CameraKeys = new Dictionary<Guid, Camera>();
                                            CameraKeys.Add(_Key, _Camera);
                                            m_Cameras.Add(_RequestedCameraId, CameraKeys);
                                        }
                                        else
                                        {
                                            m_Cameras[_RequestedCameraId].Add(_Key, _Camera);
                                        }
                                    }
                                }
                            }
                            return _Camera;
                        }
                    }
                    throw new ArgumentException("Camera Id Invalid");
                }
                catch (Exception e)
                {
                    _Msg = String.Format("Engine::GetCamera() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
                }
            }
            return _Camera;
        }

        /// <summary>
        /// Disposes and forgets one instance named by camera id and key; an unknown pair is ignored
        /// without a message. Removing the last key also removes the id entry, so m_Cameras holds
        /// no empty inner dictionary. m_CameraIds is untouched, so the id stays available to
        /// GetCamera.
        /// </summary>
        public void ReleaseCamera(Guid _CameraId, Guid _Key)
        {
            String _Msg;
            Camera _Camera = null;
            Dictionary<Guid, Camera> CameraKeys = null;

            try
            {
                lock (LockPublicFunction)
                {
                    if (m_Cameras != null)
                    {
                        lock (m_Cameras)
                        {
                            if (m_Cameras.ContainsKey(_CameraId))
                            {
                                CameraKeys = m_Cameras[_CameraId];
                                if (CameraKeys.ContainsKey(_Key))
                                {
                                    _Camera = CameraKeys[_Key];
                                    _Msg = String.Format("Engine::ReleaseCamera() Camera Id = {0}, Key Id = {1} ", _CameraId.ToString(), _Key.ToString());
                                    m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                                    _Camera.Dispose();
                                    CameraKeys.Remove(_Key);
                                    if (CameraKeys.Count == 0)
                                    {
                                        m_Cameras.Remove(_CameraId);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::ReleaseCamera() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Hands out one shared Upgrade per engine, created on the first call made while
        /// Accessible. A failed Initialize disposes it and clears the field so the next call tries
        /// afresh; later calls while Accessible return the same object. On Failure, _Upgrade is
        /// left as the caller passed it.
        /// </summary>
        public enumRetCodes GetUpgrade(ref Upgrade _Upgrade)
        {
            string _Msg;
            enumRetCodes _RetCode = enumRetCodes.Failure;

            try
            {
                lock(LockPublicFunction)
                {
                    if (AccessStatus != enumWcfAccessStatus.Accessible)
                    {
                        return enumRetCodes.Failure;
                    }

                    if (m_Upgrade == null)
                    {
                        m_Upgrade = new Upgrade();
                        // The lambda reads OnUpgradeAccessStatusHandler when the Upgrade raises,
                        // so subscribers added after this point are still reached.
                        m_Upgrade.OnAccessStatusHandler += (Sender, e) => { if (OnUpgradeAccessStatusHandler != null) OnUpgradeAccessStatusHandler(Sender, e); };
                        m_Upgrade.Diagnostics(m_Diag.Enabled, m_Diag.Id, "Upgrade");
                        // Uses CurrentWcfConnectionType, the type the command service reported
                        // after connecting, while camera instances get DefaultWcfConnectionType.
                        if (m_Upgrade.Initialize(CurrentWcfConnectionType, ComputerName, IPAddress,
                            NetTcpPort, HttpPort))
                        {
                            _Upgrade = m_Upgrade;
                            _RetCode = enumRetCodes.Success;
                        }
                        else if (m_Upgrade != null)
                        {
                            m_Upgrade.Dispose();
                            m_Upgrade = null;
                        }
                    }
                    else
                    {
                        _Upgrade = m_Upgrade;
                        _RetCode = enumRetCodes.Success;
                    }
                }
            }
            catch (Exception e)
            {
                _Msg = string.Format("Engine::GetUpgrade() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
            return _RetCode;
        }

        /// <summary>
        /// The two access checks throw InvalidOperationException outside the try, so they reach the
        /// caller; failures inside the try are only logged. After the command, the engine is marked
        /// NotAccessible whatever _RetCode holds, so later guarded calls throw until access is set
        /// back to Accessible. Reboot, ResetBuffer, the license methods and GpioChange share this
        /// guard pattern.
        /// </summary>
        public int ChangeSystemTime(_calnoTo.Engine.SystemTimeDescription _SystemTimeDescription)
        {
            String _Msg;
            int _RetCode = (int)enumRetCodes.Failure;
            CMND_ENGINE_REQ_SystemTimeChange _Cmd;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new InvalidOperationException("Engine is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new InvalidOperationException("Engine is NOT connected");
                }
                try
                {
                    _Cmd = new CMND_ENGINE_REQ_SystemTimeChange(_SystemTimeDescription);
                    m_ServiceEngine.Command(_Cmd.CommandId, _Cmd.ToByteArray(), ref _RetCode);
                    // Doing this inside LockPublicFunction means no other public call can start
                    // between the command and the status change.
                    m_AccessStatusNotAccessibleEx();
                }
                catch (Exception e)
                {
                    _Msg = String.Format("Engine::SystemTimeChange() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
                }
            }
            return _RetCode;
        }

        /// <summary>
        /// Sends the reboot command and, like ChangeSystemTime, marks the engine NotAccessible
        /// straight away, which closes every service including the notifier and sets the connection
        /// count to 0.
        /// </summary>
        public int Reboot()
        {
            String _Msg;
            int _RetCode = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new InvalidOperationException("Engine is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new InvalidOperationException("Engine is NOT connected");
                }
                try
                {
                    // No payload is sent; the engine's reply code is overwritten with Success
                    // below once the call returns, so the returned value only says the command was
                    // sent without an exception.
                    m_ServiceEngine.Command((int)enumEngineCommands.Reboot, (byte[])null, ref _RetCode);
                    m_AccessStatusNotAccessibleEx();
                    _RetCode = (int)enumRetCodes.Success;
                }
                catch (Exception e)
                {
                    _Msg = String.Format("Engine::Reboot() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
                }
            }
            return _RetCode;
        }

        /// <summary>
        /// Same guards as Reboot; it returns Success whenever the command call returns and leaves
        /// access status and connections unchanged.
        /// </summary>
        public int ResetBuffer()
        {
            String _Msg;
            int _RetCode = (int)enumRetCodes.Failure;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new InvalidOperationException("Engine is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new InvalidOperationException("Engine is NOT connected");
                }
                try
                {
                    m_ServiceEngine.Command((int)enumEngineCommands.ResetBuffer, (byte[])null, ref _RetCode);
                    m_Diag.SendMsg(enumDiagMsgType.Info, "Engine::ResetBuffer() called");
                    _RetCode = (int)enumRetCodes.Success;
                }
                catch (Exception e)
                {
                    _Msg = String.Format("Engine::ResetBuffer() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
                }
            }
            return _RetCode;
        }

        /// <summary>
        /// No lock and no access check: the network manager's current adapter array is returned as
        /// it gives it.
        /// </summary>
        public NetworkAdapter[] GetNetworkAdapters()
        {
            return m_NetworkManagerEngine.i_NetworkAdaptersGet();
        }

        /// <summary>
        /// Only a Success reply is parsed; any other result leaves _HardwareKey at "NA" and returns
        /// the engine's code. The cached LicenseHardwareKey is not updated here.
        /// </summary>
        public int LicenseValidateProductKey(string _ProductKey, ref string _HardwareKey)
        {
            string _Msg;
            CMND_ENGINE_REQ_LicenseValidateProductKey _Cmd = null;
            CMND_ENGINE_REPLY_LicenseValidateProductKey _Return = null;
            int RetCode = (int)enumRetCodes.Failure;
            _HardwareKey = "NA";
            byte[] _ReturnBytes;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new InvalidOperationException("Engine is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new InvalidOperationException("Engine is NOT connected");
                }
                try
                {
                    _Cmd = new CMND_ENGINE_REQ_LicenseValidateProductKey(_ProductKey);
                    _ReturnBytes = m_ServiceEngine.Command(_Cmd.CommandId, _Cmd.ToByteArray(), ref RetCode);
                    if (RetCode == (int)enumRetCodes.Success)
                    {
                        _Return =
                            new CMND_ENGINE_REPLY_LicenseValidateProductKey(_ReturnBytes);
                        _HardwareKey = _Return.HardwareKey;
                    }
                }
                catch (Exception e)
                {
                    _Msg = string.Format("Engine::LicenseValidateProductKey() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
                }
            }
            return RetCode;
        }

        /// <summary>
        /// Two layers of result: the command's RetCode and the ActivationCode inside the reply.
        /// Only when both are Success is the license reread and Success returned; a Success command
        /// with another activation code logs that code and returns Failure, and a failed command
        /// returns its own code with _ActivationCode left at ActivationKeyInvalid.
        /// </summary>
        public int LicenseValidateActivationKey(string _ProductKey, string _ActivationKey, ref _calnoTo.License.enumActivationCodes _ActivationCode)
        {
            string _Msg;
            CMND_ENGINE_REQ_LicenseValidateActivationKey _Cmd = null;
            CMND_ENGINE_REPLY_LicenseValidateActivationKey _Return = null;
            int RetCode = (int)enumRetCodes.Failure;
            _ActivationCode = _calnoTo.License.enumActivationCodes.ActivationKeyInvalid;
            byte[] _ReturnBytes;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new InvalidOperationException("Engine is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new InvalidOperationException("Engine is NOT connected");
                }
                try
                {
                    _Cmd = new CMND_ENGINE_REQ_LicenseValidateActivationKey(_ProductKey, _ActivationKey);
                    _ReturnBytes = m_ServiceEngine.Command(_Cmd.CommandId, _Cmd.ToByteArray(), ref RetCode);
                    if (RetCode == (int)enumRetCodes.Success)
                    {
                        _Return =
                            new CMND_ENGINE_REPLY_LicenseValidateActivationKey(_ReturnBytes);
                        _ActivationCode = _Return.ActivationCode;
                        if (_ActivationCode == _calnoTo.License.enumActivationCodes.Success)
                        {
                            // Rereads type, expiration and hardware key, so LicenseType and
                            // LicenseExpiration reflect the activation without a reconnect.
                            m_InitLicense();
                            RetCode = (int)enumRetCodes.Success;
                        }
                        else
                        {
                            _Msg =
                            String.Format("Engine::LicenseValidateActivationKey() FAILED ActivationCode = {0}",
                                _ActivationCode.ToString());
                            m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
                            RetCode = (int)enumRetCodes.Failure;
                        }
                    }
                }
                catch (Exception e)
                {
                    _Msg = string.Format("Engine::LicenseValidateActivationKey() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
                }
            }
            return RetCode;
        }

        /// <summary>
        /// Returns the command's code; _ClientValidationCode stays ClientKeyInvalid unless a
        /// Success reply is parsed, so callers have to check both values.
        /// </summary>
        public int LicenseValidateClient(string _ClientProductKey, ref _calnoTo.License.enumClientValidationCodes _ClientValidationCode)
        {
            string _Msg;
            CMND_ENGINE_REQ_LicenseValidateClient _Cmd = null;
            CMND_ENGINE_REPLY_LicenseValidateClient _Return = null;
            int RetCode = (int)enumRetCodes.Failure;
            _ClientValidationCode = _calnoTo.License.enumClientValidationCodes.ClientKeyInvalid;
            byte[] _ReturnBytes;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new InvalidOperationException("Engine is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new InvalidOperationException("Engine is NOT connected");
                }
                try
                {
                    _Cmd = new CMND_ENGINE_REQ_LicenseValidateClient(_ClientProductKey);
                    _ReturnBytes = m_ServiceEngine.Command(_Cmd.CommandId, _Cmd.ToByteArray(), ref RetCode);
                    if (RetCode == (int)enumRetCodes.Success)
                    {
                        _Return =
                            new CMND_ENGINE_REPLY_LicenseValidateClient(_ReturnBytes);
                        _ClientValidationCode = _Return.ClientValidationCode;
                    }
                }
                catch (Exception e)
                {
                    _Msg = string.Format("Engine::LicenseValidateClient() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
                }
            }
            return RetCode;
        }

        /// <summary>
        /// Only sends the new values. The cached m_GpioPreEvent, m_GpioPostEvent and
        /// m_GpioOffsetEvent keep their old values until the engine's GPIOEventChange notifier
        /// event reaches m_NE_GpioEventChange.
        /// </summary>
        public int GpioChange(int _GpioPreEvent, int _GpioPostEvent, int _GpioOffsetEvent)
        {
            string _Msg;
            int RetCode = (int)enumRetCodes.Failure;
            CMND_ENGINE_REQ_GPIOEventChange _Cmd;

            lock (LockPublicFunction)
            {
                if (AccessStatus != enumWcfAccessStatus.Accessible)
                {
                    throw new InvalidOperationException("Engine is NOT accessible");
                }
                if (ConnectionStatus != enumWcfConnectionStatus.Connected)
                {
                    throw new InvalidOperationException("Engine is NOT connected");
                }
                try
                {
                    _Cmd = new CMND_ENGINE_REQ_GPIOEventChange(_GpioPreEvent, _GpioPostEvent, _GpioOffsetEvent);
                    m_ServiceEngine.Command(_Cmd.Id, _Cmd.ToByteArray(), ref RetCode);
                }
                catch (Exception e)
                {
                    _Msg = String.Format("Engine::GpioPChange() Exception = {0}", e.Message);
                    m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
                }
            }
            return RetCode;
        }

        /// <summary>
        /// Seeds this object from a discovery reply without connecting: it copies id, name, ports
        /// and display name, builds the version, fills diagnostics, and hands the reply to the
        /// network manager with connectivity parameters carrying IPAddress.None and no adapter,
        /// since the adapter is chosen later by m_AttemptDiscoverConnection. Returns true unless a
        /// step throws.
        /// </summary>
        internal bool i_Discover(enumWcfConnectionType _WcfConnectionType, ref DiscoverResponseMsg _DiscoverDeviceResponseMsg)
        {
            String _Msg;
            bool _Status = false;

            try
            {
                DefaultWcfConnectionType = _WcfConnectionType;
                CurrentWcfConnectionType = DefaultWcfConnectionType;
                Id = _DiscoverDeviceResponseMsg.Id;
                ComputerName = _DiscoverDeviceResponseMsg.ComputerName;
                NetTcpPort = _DiscoverDeviceResponseMsg.NetTcpPort;
                HttpPort = _DiscoverDeviceResponseMsg.HttpPort;
                m_DisplayName = _DiscoverDeviceResponseMsg.DisplayName;
                // Any negative part yields 0.0; otherwise the three-argument Version takes major,
                // minor and build. Example: 2, 1, 5 gives 2.1.5 and 2, 1, -1 gives 0.0.
                // m_InitVersion later replaces this with the engine's four-part version.
                m_Version = (_DiscoverDeviceResponseMsg.VerMajor < 0 || _DiscoverDeviceResponseMsg.VerMinor < 0 || _DiscoverDeviceResponseMsg.VerRevision < 0)
                    ? new Version(0, 0)
                    : new Version(_DiscoverDeviceResponseMsg.VerMajor, _DiscoverDeviceResponseMsg.VerMinor, _DiscoverDeviceResponseMsg.VerRevision);
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.DISPLAY_NAME], m_DisplayName);
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.ENGINE_VERSION], m_Version.ToString());
                _Msg = String.Format("Engine::i_Discover() Engine = {0}", ComputerName);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                m_NetworkManagerEngine.EngineId = Id;
                m_NetworkManagerEngine.i_SetConnectivityParameters(new ConnectivityParameters(ComputerName, IPAddress.None, DefaultWcfConnectionType, HttpPort, NetTcpPort, SendTimeout, Guid.Empty, NetworkAdapterType.Unknown));
                m_NetworkManagerEngine.i_ParseDiscoverResponseMsg(_DiscoverDeviceResponseMsg, true);
                _Status = true;
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::i_Discover() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
            return _Status;
        }

        /// <summary>
        /// WAN path, where the engine is named by address instead of discovered. It parses the name
        /// into an address, creates the command service itself and, after a connect, waits up to
        /// 7000 ms on m_InitalizedEvent, which only m_Initialize sets. A failed connect releases
        /// everything and returns false; a failed parse returns false without creating a service.
        /// </summary>
        internal bool i_Find(enumWcfConnectionType _WcfConnectionType, string _ComputerName, int _NetTcpPort, int _HttpPort)
        {
            String _Msg;
            bool _Status = false;
            IPAddress _IPAddress = null;

            try
            {
                DefaultWcfConnectionType = _WcfConnectionType;
                CurrentWcfConnectionType = DefaultWcfConnectionType;
                ComputerName = _ComputerName;
                NetTcpPort = _NetTcpPort;
                HttpPort = _HttpPort;
                // Set before the parse, so the flag stays true even when this call fails.
                m_bWanEngine = true;
                _Status = SrcConn_IPAddressParse(_ComputerName, ref _IPAddress);
                if (_Status)
                {
                    IPAddress = _IPAddress;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.WAN_ENGINE], m_bWanEngine.ToString());
                    _Msg = String.Format("Engine::Find() attempting to connect to Remote Engine = {0}", ComputerName);
                    m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                    m_NetworkManagerEngine.WanEngine = true;
                    // m_Initialize later reuses this service, because it creates one only when
                    // m_ServiceEngine is null.
                    m_ServiceEngine = new ConnectServiceEngine(ComputerName, IPAddress, NetTcpPort, HttpPort, DefaultWcfConnectionType, SendTimeout);
                    if (m_ServiceEngine.Connect() == enumWcfConnectionStatus.Connected)
                    {
                        m_UpdateWcfConnectionType();
                        m_InitNetworkAdapters();
                        // Example: if m_Initialize finishes 3 s after this point the wait returns
                        // true; if it takes longer than 7 s this returns false, while
                        // initialization can still complete afterwards.
                        _Status = m_InitalizedEvent.WaitOne(7000);
                    }
                    else
                    {
                        _Status = false;
                        m_Release();
                    }
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::Find() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
            return _Status;
        }

        /// <summary>
        /// Registers every diagnostics property and keeps its handle in m_DiagProps. With
        /// diagnostics disabled the array is still allocated but each slot stays 0, so later
        /// SetProperty calls pass handle 0. The network manager gets the same enabled flag and id.
        /// </summary>
        internal override void v_SrcBase_Diagnostics(Diagnostics _Diagnostics)
        {
            String _Msg;

            try
            {
                base.v_SrcBase_Diagnostics(_Diagnostics);
                m_Diag = _Diagnostics;
                // Allocated in both cases, so the many m_DiagProps lookups elsewhere index a real
                // array whether or not diagnostics are enabled.
                m_DiagProps = new int[(int)DiagProps.NUM];
                if (m_Diag.Enabled)
                {
                    m_DiagProps[(int)DiagProps.DISPLAY_NAME] = m_Diag.AddProperty("Engine:  Display Name", m_DisplayName);
                    m_DiagProps[(int)DiagProps.ENGINE_VERSION] = m_Diag.AddProperty("Engine:  Engine Version", m_Version.ToString());
                    m_DiagProps[(int)DiagProps.INITIALIZED] = m_Diag.AddProperty("Engine:  Initialized", m_bInitialized.ToString());
                    m_DiagProps[(int)DiagProps.INITIALIZED_TIME] = m_Diag.AddProperty("Engine:  Initialized Time", "");
                    m_DiagProps[(int)DiagProps.NETWORK_ADAPTER_CONNECTED] = m_Diag.AddProperty("Engine:  Network Adapter Connected", " ");
                    m_DiagProps[(int)DiagProps.FPGA_BITFILE_TYPE] = m_Diag.AddProperty("Engine:  FPGA Bitfile Version", m_FpgaBitFileVersion.ToString());
                    m_DiagProps[(int)DiagProps.MAX_CONNECTION_CNT] = m_Diag.AddProperty("Engine:  Max Connection Cnt", m_MaxConnectionCnt);
                    m_DiagProps[(int)DiagProps.CURRENT_CONNECTION_CNT] = m_Diag.AddProperty("Engine:  Curr Connection Cnt", m_CurrentConnectionCnt);
                    m_DiagProps[(int)DiagProps.WAN_ENGINE] = m_Diag.AddProperty("Engine:  WAN Engine", m_bWanEngine.ToString());
                    m_DiagProps[(int)DiagProps.LICENSE_TYPE] = m_Diag.AddProperty("Engine:  License Type", m_LicenseType.ToString());
                    m_DiagProps[(int)DiagProps.LICENSE_EXPIRATION] = m_Diag.AddProperty("Engine:  License Expiration", m_LicenseExpiration.ToString());
                    m_DiagProps[(int)DiagProps.LICENSE_HARDWARE_KEY] = m_Diag.AddProperty("Engine:  License Hardware Key", m_LicenseHardwareKey);
                    m_DiagProps[(int)DiagProps.ACCESS_DROPPED_CTR] = m_Diag.AddProperty("Engine:  Access Dropped Cnt", m_DiagAccessDroppedCtr);
                    m_DiagProps[(int)DiagProps.COMBINED_FRAME_RATES_LIMIT] = m_Diag.AddProperty("Engine:  Combined Frame Rates Limit", m_CombinedFrameRatesLimit);
                    m_DiagProps[(int)DiagProps.COMBINED_FRAME_RATES] = m_Diag.AddProperty("Engine:  Combined Frame Rates", m_CombinedFrameRates);
                    m_DiagProps[(int)DiagProps.BUFFER_SIZE] = m_Diag.AddProperty("Engine:  Buffer Size", m_BufferSize);
                    m_DiagProps[(int)DiagProps.GPIO_PRE_EVENT] = m_Diag.AddProperty("Engine:  GPIO Pre Event (msec)", m_GpioPreEvent);
                    m_DiagProps[(int)DiagProps.GPIO_POST_EVENT] = m_Diag.AddProperty("Engine:  GPIO Post Event (msec)", m_GpioPostEvent);
                    m_DiagProps[(int)DiagProps.GPIO_OFFSET_EVENT] = m_Diag.AddProperty("Engine:  GPIO Offset Event (msec)", m_GpioOffsetEvent);
                    m_DiagProps[(int)DiagProps.ENGINE_CONN_STATUS] = m_Diag.AddProperty("Engine:  Engine Conn Status", " ");
                    m_DiagProps[(int)DiagProps.NOTIFIER_CONN_STATUS] = m_Diag.AddProperty("Engine:  Notifier Conn Status", " ");
                }
                m_NetworkManagerEngine.i_Diagnostics(m_Diag.Enabled, m_Diag.Id);
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::CloudView::v_SrcBase_Diagnostics() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Switches connection-status reporting on both services; the base call runs first, so if
        /// either service is still null the resulting exception is only logged while the base
        /// change stays in effect.
        /// </summary>
        protected override void v_SrcConn_ServiceSendStatusEnable(bool _Enable)
        {
            String _Msg;

            try
            {
                base.v_SrcConn_ServiceSendStatusEnable(_Enable);
                m_ServiceEngine.SendConnectionStatus = _Enable;
                m_ServiceNotifier.SendConnectionStatus = _Enable;
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::v_SrcConn_ServiceSendStatusEnable() catch (Exception e)\n{0}", e.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Creates the three auto-reset events and the single discover thread; the null test keeps
        /// a second call from starting another. A thread created this way is a foreground thread
        /// and keeps the process alive until m_DiscoverRelease ends it.
        /// </summary>
        private void m_DiscoverCreate()
        {
            string _Msg;
            try
            {
                if (m_DiscoverThread == null)
                {
                    m_DiscoverWO = new AutoResetEvent[(int)enumDiscoverEvents.NumEvents];
                    m_DiscoverWO[(int)enumDiscoverEvents.Exit] = new AutoResetEvent(false);
                    m_DiscoverWO[(int)enumDiscoverEvents.Immediate] = new AutoResetEvent(false);
                    m_DiscoverWO[(int)enumDiscoverEvents.Delay] = new AutoResetEvent(false);
                    m_DiscoverThread = new Thread(t_Discover);
                    m_DiscoverThread.Start();
                }
            }
            catch (Exception e)
            {
                _Msg = string.Format("Engine::m_DiscoverCreate() catch (Exception) = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Sets Exit and joins. The thread checks its events only between passes, so Join also
        /// waits for a pass already running, which can include a whole m_Initialize.
        /// </summary>
        private void m_DiscoverRelease()
        {
            string _Msg;
            try
            {
                if ((m_DiscoverThread != null) && (m_DiscoverThread.IsAlive))
                {
                    m_DiscoverWO[(int)enumDiscoverEvents.Exit].Set();
                    m_DiscoverThread.Join();
                }
            }
            catch (Exception e)
            {
                _Msg = string.Format("Engine::m_DiscoverRelease() catch (Exception) = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        private void m_NetworkManagerEngineRelease()
        {
            if (m_NetworkManagerEngine != null)
            {
                m_NetworkManagerEngine.Dispose();
            }
        }

        /// <summary>
        /// First-time bring-up, run from the discover thread, each stage needing the one before:
        /// connect the command service, record its connection type, read Id and version, connect
        /// the notifier, run the base SrcClip_InitializeRemote, read every property, register
        /// notifier events, mark Accessible, then close session connections while keeping the
        /// notifier. Only then is m_bInitialized set, the event signaled and EngineInitialized
        /// raised. Any failure returns false, and m_AttemptDiscoverConnection answers with
        /// m_Release and a delayed retry.
        /// </summary>
        private bool m_Initialize()
        {
            string _Msg;
            bool _Status = false;

            try
            {
                _Msg = String.Format("Engine::m_Initialize() attempt to initialize {0}({1})", m_DisplayName, IPAddress.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                // A service left by i_Find is reused; after m_Release the field is null and a new
                // one is built on the next attempt.
                if (m_ServiceEngine == null)
                {
                    m_ServiceEngine = new ConnectServiceEngine(ComputerName, IPAddress, NetTcpPort, HttpPort, DefaultWcfConnectionType, SendTimeout);
                    m_ServiceEngine.SendConnectionStatus = true;
                }
                // Attached on each call; the Sender test in m_OnConnectionStatusHandler tells this
                // service apart by comparing with m_ServiceEngine.
                m_ServiceEngine.OnConnectionStatusHandler += m_OnConnectionStatusHandler;
                enumWcfConnectionStatus _WcfConnectionStatus;
                _WcfConnectionStatus = m_ServiceEngine.Connect();
                if (_WcfConnectionStatus == enumWcfConnectionStatus.Connected)
                {
                    m_UpdateWcfConnectionType();
                    // Id is replaced by the engine's own answer before the notifier exists, so
                    // each EngineId filter in the m_NE_ handlers compares against this value.
                    m_InitId();
                    m_InitVersion();
                    m_ServiceNotifier = new ConnectServiceNotifier(ComputerName, IPAddress, NetTcpPort, HttpPort, DefaultWcfConnectionType, SendTimeout);
                    m_ServiceNotifier.SendConnectionStatus = true;
                    m_ServiceNotifier.OnConnectionStatusHandler += m_OnConnectionStatusHandler;
                    _WcfConnectionStatus = m_ServiceNotifier.Connect();
                    if (_WcfConnectionStatus == enumWcfConnectionStatus.Connected)
                    {
                        // Runs only once both services are connected; a false result skips
                        // everything below and the method returns false.
                        if (SrcClip_InitializeRemote(true))
                        {
                            m_InitializeProperties();
                            // Registration follows the property reads, so the notifier events that
                            // update cached fields act on values already read.
                            m_NotifierClientCreate();
                            // false skips a second property read, since m_InitializeProperties has
                            // just run.
                            m_AccessStatusUpdate(enumWcfAccessStatus.Accessible, false);
                            // Leaves the engine Accessible but not Connected: command, clip and
                            // camera connections close, the notifier stays open, and false keeps
                            // child and change events from firing. A client opens a session later
                            // through Connect.
                            m_Disconnect(false, false);
                            m_bInitialized = true;
                            // m_bInitialized is set on the line before, so a waiter in i_Find
                            // woken here already sees it true.
                            m_InitalizedEvent.Set();
                            m_Diag.SetProperty(m_DiagProps[(int)DiagProps.INITIALIZED], m_bInitialized.ToString());
                            _Msg = String.Format("Engine::m_Initialize() {0}({1}) successful!!", m_DisplayName, IPAddress.ToString());
                            m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                            new Thread(new ParameterizedThreadStart(e_EngineInitialized)).Start(new EventArgsEngineInitialized(Id));
                            _Status = true;
                        }
                    }
                    else
                    {
                        _Msg = String.Format("Engine::m_Initialize() m_ServiceNotifier.Connect() failed RetCode = {0}\rComputer Name = {1}\rIP Address = {2}\rHTTP Port = {3}\rNETTCP Port = {4}\rConnection Type = {5}",
                        _WcfConnectionStatus.ToString(), ComputerName, IPAddress.ToString(), HttpPort.ToString(), NetTcpPort.ToString(), DefaultWcfConnectionType.ToString());
                        m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
                    }
                }
                else
                {
                    _Msg = String.Format("Engine::m_Initialize() m_ServiceEngine.Connect() failed RetCode = {0}\rComputer Name = {1}\rIP Address = {2}\rHTTP Port = {3}\rNETTCP Port = {4}\rConnection Type = {5}",
                        _WcfConnectionStatus.ToString(), ComputerName, IPAddress.ToString(), HttpPort.ToString(), NetTcpPort.ToString(), DefaultWcfConnectionType.ToString());
                    m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_Initialize() catch (Exception) = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
            return _Status;
        }

        /// <summary>
        /// Refreshes every cached property over the command service. It notes whether the service
        /// was connected beforehand, connects, runs the reads, and disconnects afterwards only if
        /// it had not been connected, so an open session stays as it was. If the connect fails,
        /// nothing is read and nothing is logged.
        /// </summary>
        private void m_InitializeProperties()
        {
            String _Msg;
            enumWcfConnectionStatus _WcfConnectionStatus = enumWcfConnectionStatus.NotConnected;

            try
            {
                _WcfConnectionStatus = m_ServiceEngine.WcfConnectionStatus;
                _Msg = String.Format("Engine::m_InitializeProperties() CurrConnectionStatus = {0}", _WcfConnectionStatus.ToString());
                if (m_ServiceEngine.Connect() == enumWcfConnectionStatus.Connected)
                {
                    m_InitDisplayName();
                    m_InitFpgaProperties();
                    m_InitNetworkAdapters();
                    m_InitMaxConnections();
                    m_InitCurrentConnections();
                    m_InitLicense();
                    m_InitCombinedFrameRates();
                    m_InitBufferSize();
                    m_InitGpioEvent();
                    // Runs last; besides reading the start time it refreshes the camera id list
                    // and reacts to an engine restart.
                    m_InitializedTimeGet();
                    if (_WcfConnectionStatus != enumWcfConnectionStatus.Connected)
                    {
                        m_ServiceEngine.Disconnect();
                    }
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_InitializeProperties() catch (Exception) = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Closes and disposes notifier, command service, notifier client, camera instances, the
        /// base and any Upgrade, nulling each field so the next m_Initialize builds fresh ones.
        /// m_bInitialized, m_CameraIds and the cached properties are kept.
        /// </summary>
        private void m_Release()
        {
            String _Msg;

            try
            {
                m_Diag.SendMsg(enumDiagMsgType.Info, "Engine::m_Release() ENTER");
                if (m_ServiceNotifier != null)
                {
                    m_ServiceNotifier.Disconnect();
                    m_ServiceNotifier.Dispose();
                    m_ServiceNotifier = null;
                }
                if (m_ServiceEngine != null)
                {
                    m_ServiceEngine.Disconnect();
                    m_ServiceEngine.Dispose();
                    m_ServiceEngine = null;
                }
                if (m_NotifierClientEvents != null)
                {
                    m_NotifierClientEvents.Dispose();
                    m_NotifierClientEvents = null;
                }
                m_CamerasRelease();
                // The base part is disposed here, between the cameras and the Upgrade;
                // Engine.Dispose reaches it only through this call.
                base.Dispose();
                if (m_Upgrade != null)
                {
                    m_Upgrade.Dispose();
                    m_Upgrade = null;
                }
                m_Diag.SendMsg(enumDiagMsgType.Info, "Engine::m_Release() LEAVE");
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_Release() Exception = {0}",e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Hands a status change to the base, and only when SrcConn_ConnectionStatusUpdate returns
        /// true goes on to the clips, the camera instances and, with _SendEvent, an async change
        /// event. That base result is the return value.
        /// </summary>
        internal bool m_ConnectionStatusUpdate(enumWcfConnectionStatus _ConnectionStatus, bool _SendEvent)
        {
            String _Msg;
            Boolean _Status = false;
            enumWcfConnectionStatus _SrcClipStatus = enumWcfConnectionStatus.NotConnected;

            try
            {
                _Msg = String.Format("Engine::m_ConnectionStatusUpdate() ConnectionStatus = {0}, SendEvent = {1}", _ConnectionStatus.ToString(), _SendEvent.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                if (_Status = SrcConn_ConnectionStatusUpdate(_ConnectionStatus))
                {
                    // Children get a derived status: an engine that is Connected makes them
                    // NotConnected, anything else makes them NotAllowed. Example: Disconnect sends
                    // NotConnected, so clips and cameras become NotAllowed; Connect sends
                    // Connected, so they become NotConnected.
                    _SrcClipStatus = (_ConnectionStatus == enumWcfConnectionStatus.Connected) ? enumWcfConnectionStatus.NotConnected : enumWcfConnectionStatus.NotAllowed;
                    SrcClip_ClipsConnectionStatusUpdate(_SrcClipStatus);
                    m_CamerasConnectionStatusUpdate(_SrcClipStatus, _SendEvent);
                    if (_SendEvent)
                    {
                        new Thread(new ParameterizedThreadStart(e_SrcConn_ConnectionStatusChanged)).Start(
                            new EventArgsConnectionStatusChanged(_ConnectionStatus));
                    }
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_ConnectionStatusUpdate() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
            return _Status;
        }

        /// <summary>
        /// Holds LockDisconnect across the status update and the service teardown so another
        /// disconnect cannot interleave between them. Monitor locks are reentrant, so the nested
        /// Enter in m_DisconnectServices on the same thread does not block.
        /// </summary>
        private void m_Disconnect(bool _DisconnectNotifier, bool _SendChildEvent)
        {
            try
            {
                Monitor.Enter(LockDisconnect);
                m_ConnectionStatusUpdate(enumWcfConnectionStatus.NotConnected, _SendChildEvent);
                m_DisconnectServices(_DisconnectNotifier);
            }
            catch (Exception e)
            {
                String _Msg = String.Format("Engine::m_Disconnect() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
            finally
            {
                Monitor.Exit(LockDisconnect);
            }
        }

        /// <summary>
        /// Closes the command service, the base clip services and every camera instance's services;
        /// the notifier closes only when asked. Disconnect and m_Initialize pass false to keep
        /// events flowing, while a drop in m_AccessStatusUpdate passes true.
        /// </summary>
        private void m_DisconnectServices(bool _DisconnectNotifier)
        {
            try
            {
                Monitor.Enter(LockDisconnect);

                if (m_ServiceEngine != null)
                {
                    m_ServiceEngine.Disconnect();
                }
                SrcClip_ServiceDisconnect();
                m_CamerasServiceDisconnect();
                if (_DisconnectNotifier && (m_ServiceNotifier != null))
                {
                    m_ServiceNotifier.Disconnect();
                }
            }
            catch (Exception e)
            {
                String _Msg = String.Format("Engine::m_DisconnectServices() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
            finally
            {
                Monitor.Exit(LockDisconnect);
            }
        }

        /// <summary>
        /// Applies an access change under LockAccessStatus, and only if the base
        /// SrcConn_AccessStatusUpdate accepts it. Accessible: optional property reload, then clips,
        /// cameras and the async access events. Any other status: connection count set to 0,
        /// children updated, connection set to NotConnected without events, the network manager's
        /// address reset to IPAddress.None, events raised, every service closed including the
        /// notifier, and the drop counter increased.
        /// </summary>
        private bool m_AccessStatusUpdate(enumWcfAccessStatus _AccessStatus, bool _InitProps)
        {
            String _Msg;
            bool _Status = false;

            try
            {
                lock (LockAccessStatus)
                {
                    _Msg = String.Format("Engine::m_AccessStatusUpdate() AccessStatus = {0}, InitProps = {1}", _AccessStatus.ToString(), _InitProps.ToString());
                    m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                    if (_Status = SrcConn_AccessStatusUpdate(_AccessStatus))
                    {
                        if (_AccessStatus == enumWcfAccessStatus.Accessible)
                        {
                            if (_InitProps)
                            {
                                m_InitializeProperties();
                            }
                            SrcClip_AccessStatusUpdate(_AccessStatus, _InitProps);
                            m_CamerasAccessStatusUpdate(_AccessStatus, _InitProps);
                            e_AccessStatus(_AccessStatus);
                        }
                        else
                        {
                            // Forcing 0 raises ConnectionCountChanged whenever the count was
                            // anything but 0, including -1.
                            m_CurrentConnectionsUpdate(0);
                            SrcClip_AccessStatusUpdate(_AccessStatus, _InitProps);
                            m_CamerasAccessStatusUpdate(_AccessStatus, _InitProps);
                            // Sent with false, so no ConnectionStatusChanged event goes out
                            // alongside the access events raised below.
                            m_ConnectionStatusUpdate(enumWcfConnectionStatus.NotConnected, false);
                            if (m_NetworkManagerEngine != null)
                            {
                                m_NetworkManagerEngine.i_SetConnectivityParameters(
                                new ConnectivityParameters(ComputerName, IPAddress.None, CurrentWcfConnectionType,
                                HttpPort, NetTcpPort, SendTimeout, Guid.Empty, NetworkAdapterType.Unknown));
                            }
                            e_AccessStatus(_AccessStatus);
                            // The notifier closes too, so m_AttemptDiscoverConnection reconnects
                            // it before it sets Accessible again.
                            m_DisconnectServices(true);
                            m_DiagAccessDroppedCtr++;
                            m_Diag.SetProperty(m_DiagProps[(int)DiagProps.ACCESS_DROPPED_CTR], m_DiagAccessDroppedCtr);
                        }
                        _Status = true;
                    }
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_AccessStatusUpdate() catch (Exception) = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
            return _Status;
        }

        /// <summary>
        /// Used after commands that take the engine away, Reboot and ChangeSystemTime. It takes
        /// LockAccessStatus, which m_AccessStatusUpdate takes again on the same thread without
        /// blocking, so the adapter update sits in the same critical section as the access change.
        /// The adapter gets false for a local engine and true for a WAN one.
        /// </summary>
        private bool m_AccessStatusNotAccessibleEx()
        {
            String _Msg;
            bool _Status = false;

            try
            {
                lock (LockAccessStatus)
                {
                    if (m_AccessStatusUpdate(enumWcfAccessStatus.NotAccessible, false))
                    {
                        if (m_EngineNetworkAdapter != null)
                        {
                            if (!m_bWanEngine)
                            {
                                m_EngineNetworkAdapter.i_UpdateAccessStatus(enumWcfAccessStatus.NotAccessible, false);
                            }
                            else
                            {
                                m_EngineNetworkAdapter.i_UpdateAccessStatus(enumWcfAccessStatus.NotAccessible, true);
                            }
                        }
                        _Status = true;
                    }
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_AccessStatusUpdateEx() catch (Exception) = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
            return _Status;
        }

        /// <summary>
        /// Stores and announces only real changes. Example: 2 to 3 stores 3, raises the event with
        /// 3 and updates diagnostics; 3 to 3 does nothing. Starting from -1, a first read of 0 also
        /// counts as a change.
        /// </summary>
        private void m_CurrentConnectionsUpdate(int _Connections)
        {
            String _Msg;
            try
            {
                if (m_CurrentConnectionCnt != _Connections)
                {
                    m_CurrentConnectionCnt = _Connections;
                    new Thread(new ParameterizedThreadStart(e_ConnectionCountChanged)).Start(
                        new EventArgsEngineConnectionCountChanged(Id, m_CurrentConnectionCnt));
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.CURRENT_CONNECTION_CNT], m_CurrentConnectionCnt.ToString());
                    _Msg = String.Format("Engine::m_CurrentConnectionsUpdate() CurrentConnectionCnt = {0}", m_CurrentConnectionCnt);
                    m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_CurrentConnectionsUpdate() catch (Exception) = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Pushes a changed address to every holder of a copy: both services, every camera
        /// instance, the base clips and any Upgrade. An equal address returns false with no calls.
        /// Exceptions are swallowed, and the result is then false even when IPAddress was already
        /// assigned.
        /// </summary>
        private bool m_IPAddressUpdate(IPAddress _IPAddress)
        {
            String _Msg;
            Boolean _Status = false;
            try
            {
                if (!IPAddress.Equals(_IPAddress))
                {
                    IPAddress = _IPAddress;
                    _Msg = String.Format("Engine::m_IPAddressUpdate() IP Address = {0}", IPAddress.ToString());
                    m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                    if (m_ServiceNotifier != null)
                    {
                        m_ServiceNotifier.IPAddressUpdate(IPAddress, false);
                    }
                    if (m_ServiceEngine != null)
                    {
                        m_ServiceEngine.IPAddressUpdate(IPAddress, false);
                    }
                    m_CamerasIPAddressUpdate(IPAddress);
                    SrcClip_IPAddressUpdate(IPAddress);
                    if (m_Upgrade != null)
                    {
                        m_Upgrade.IPAddressUpdate(IPAddress);
                    }
                    _Status = true;
                }
            }
            catch (Exception)
            {
            }
            return _Status;
        }

        /// <summary>
        /// Wraps the connected notifier in a NotifierClientEvents, attaches the dispatcher before
        /// any registration, then registers 41 event ids, each of which has a case in
        /// m_On_NE_EventHandler. Exceptions are swallowed and give false; m_Initialize does not
        /// check the result.
        /// </summary>
        internal bool m_NotifierClientCreate()
        {
            bool _Status = false;

            try
            {
                m_NotifierClientEvents = new NotifierClientEvents(m_ServiceNotifier);
                m_NotifierClientEvents.On_NE_EventHandler += m_On_NE_EventHandler;

                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ApproxBufferDurationChange);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_FixedFrameRateChange);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_EngineCombinedFrameRatesChange);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_GainChange);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ImageQualityChange);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_RemoteLensStatus);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_RemoteLensMotorStatus);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_RemoteLensMotorPosition);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ShutterRateChange);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ShutterRateMinChange);

                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_RegionOfInterestChange);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_RegionOfInterestEstimate);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_EngineGPIOEventChange);

                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_CameraAccessStatusChange);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_CameraNew);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_CameraCaptureStateChange);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_CameraDataPathStateChange);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipFolderIdChange);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipArchiveClipsInitComplete);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipNewAcknowledge);

                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipNew);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipPercentComplete);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipComplete);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipCommentChange);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipDelete);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipGroupCommentChange);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipArchiveDiskSpaceChange);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_ClipArchiveFoldersChanged);

                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_EngineConnectionsChange);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_NetworkAdapterSignalQuality);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_WirelessAccessPoints);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_WirelessConnectionChanged);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_NetworkAdapterIPSettingsChanged);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_WirelessProfiles);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_WirelessConnectStatus);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_WirelessDisconnectStatus);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_NetworkAdapterIPSettingsChangeStatus);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_WirelessChannelChanged);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_NetworkAdapterAdded);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_NetworkAdapterRemoved);
                m_NotifierClientEvents.I_EventAdd(enumNotifierEventIDs.ID_NetworkAdapterProfileChangeStatus);
                // The adds are one-way calls that the service takes in order: its reply to this call
                // comes once it holds them all, so an event of the next call is not missed.
                m_ServiceNotifier.ConnectionStatus();
                _Status = true;
            }
            catch (Exception)
            {
            }
            return _Status;
        }

        /// <summary>
        /// Replaces the Id copied from discovery with the engine's own answer; on any failure the
        /// previous Id stays.
        /// </summary>
        private void m_InitId()
        {
            String _Msg;
            int _RetCode = (int)enumRetCodes.Failure;

            try
            {
                byte[] _ReturnBytes = m_ServiceEngine.Command((int)enumEngineCommands.IdGet, (byte[])null, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    CMND_ENGINE_REPLY_IdGet _ReturnMsg =
                        new CMND_ENGINE_REPLY_IdGet(_ReturnBytes);
                    Id = _ReturnMsg.Id;
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_InitId() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Reads the engine's start time. The first read, inside m_Initialize before m_bInitialized
        /// is set, only stores it. A different value later, seen when access returns and properties
        /// reload, is taken as a reboot: each known camera id gets a RemoveCamera event, all
        /// instances are disposed and the id list is cleared. m_CamerasInit then reloads the ids
        /// and raises NewCamera for each.
        /// </summary>
        private bool m_InitializedTimeGet()
        {
            String _Msg;
            bool _Status = false;
            CMND_ENGINE_REPLY_InitializedTimeGet _Return;
            int _RetCode = (int)enumRetCodes.Failure;
            long _InitTime;
            byte[] _ReturnBytes;

            try
            {
                _ReturnBytes = m_ServiceEngine.Command((int)enumEngineCommands.InitializedTimeGet, (byte[])null,
                    ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    _Return = new CMND_ENGINE_REPLY_InitializedTimeGet(_ReturnBytes);
                    _InitTime = _Return.TimeStamp;
                    if (_InitTime != m_InitializedTime)
                    {
                        m_InitializedTime = _InitTime;
                        m_Diag.SetProperty(m_DiagProps[(int)DiagProps.INITIALIZED_TIME], DateTime.FromFileTime(m_InitializedTime).ToString());
                        if (m_bInitialized)
                        {
                            _Msg = String.Format("Engine::m_InitializedTimeGet() Reboot Occurred Initialize Time = {0}", DateTime.FromFileTime(m_InitializedTime).ToString());
                            m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                            foreach(Guid _CameraId in m_CameraIdsCopy())
                            {
                                // Called directly rather than on a new thread, so the RemoveCamera
                                // handlers have run before the instances are disposed below.
                                e_RemoveCamera(new EventArgsRemoveCamera(Id, _CameraId));
                            }
                            // m_CamerasRelease takes this same lock again, which the reentrant
                            // lock allows; holding it across both steps keeps m_NE_CameraNew from
                            // adding an id between the release and the clear.
                            lock (m_Cameras)
                            {
                                m_CamerasRelease();
                                m_CameraIds.Clear();
                            }
                        }
                    }
                    // Runs on every successful read, restart or not; it adds only ids not yet in
                    // m_CameraIds, so an unchanged engine raises no NewCamera events.
                    m_CamerasInit();
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_InitializedTimeGet Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
            return _Status;
        }

        private void m_InitVersion()
        {
            String _Msg;
            int _RetCode = (int)enumRetCodes.Failure;

            try
            {
                byte[] _ReturnBytes = m_ServiceEngine.Command((int)enumEngineCommands.VersionGet, (byte[])null, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    CMND_ENGINE_REPLY_VersionGet _ReturnMsg =
                        new CMND_ENGINE_REPLY_VersionGet(_ReturnBytes);
                    // Four parts from the engine replace the three-part version taken from
                    // discovery, for example 2.1.5 becoming 2.1.5.30.
                    m_Version = new Version(_ReturnMsg.Major, _ReturnMsg.Minor, _ReturnMsg.Build,
                        _ReturnMsg.Revsion);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.ENGINE_VERSION], m_Version.ToString());
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_InitVersion Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Kept as the string the engine sends; a failed read keeps the previous text, empty at
        /// start.
        /// </summary>
        private void m_InitBufferSize()
        {
            String _Msg;
            int _RetCode = (int)enumRetCodes.Failure;

            try
            {
                byte[] _ReturnBytes = m_ServiceEngine.Command((int)enumEngineCommands.BufferSizeGet, (byte[])null, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    CMND_ENGINE_REPLY_BufferSizeGet _ReturnMsg = new CMND_ENGINE_REPLY_BufferSizeGet(_ReturnBytes);
                    m_BufferSize = _ReturnMsg.BufferSize;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.BUFFER_SIZE], m_BufferSize);
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_InitBufferSize() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// A failed read leaves -1, which keeps Connect from checking the limit or calling
        /// ConnectionAdd.
        /// </summary>
        private void m_InitMaxConnections()
        {
            String _Msg;
            int _RetCode = (int)enumRetCodes.Failure;

            try
            {
                byte[] _ReturnBytes = m_ServiceEngine.Command((int)enumEngineCommands.MaxConnectionsGet, (byte[])null, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    CMND_ENGINE_REPLY_MaxConnectionsGet _ReturnMsg =
                        new CMND_ENGINE_REPLY_MaxConnectionsGet(_ReturnBytes);
                    m_MaxConnectionCnt = _ReturnMsg.MaxConnections;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.MAX_CONNECTION_CNT], m_MaxConnectionCnt.ToString());
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_InitMaxConnections() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Goes through m_CurrentConnectionsUpdate, so a changed count raises
        /// ConnectionCountChanged just as a notifier update does.
        /// </summary>
        private void m_InitCurrentConnections()
        {
            String _Msg;
            int _RetCode = (int)enumRetCodes.Failure;

            try
            {
                byte[] _ReturnBytes = m_ServiceEngine.Command((int)enumEngineCommands.CurrentConnectionsGet, (byte[])null,
                    ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    CMND_ENGINE_REPLY_CurrentConnectionsGet _ReturnMsg =
                        new CMND_ENGINE_REPLY_CurrentConnectionsGet(_ReturnBytes);
                    m_CurrentConnectionsUpdate(_ReturnMsg.CurrentConnections);
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_InitMaxConnections() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// The engine's answer replaces the display name that came with discovery.
        /// </summary>
        private void m_InitDisplayName()
        {
            String _Msg;
            int _RetCode = (int)enumRetCodes.Failure;

            try
            {
                byte[] _ReturnBytes = m_ServiceEngine.Command((int)enumEngineCommands.DisplayNameGet, (byte[])null, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    CMND_ENGINE_REPLY_DisplayNameGet _ReturnMsg = new CMND_ENGINE_REPLY_DisplayNameGet(_ReturnBytes);
                    m_DisplayName = _ReturnMsg.DisplayName;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.DISPLAY_NAME], m_DisplayName.ToString());
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_InitDisplayName() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Unlike the other readers, a failed reply resets the values to 0.0 and Unknown instead of
        /// keeping the previous ones.
        /// </summary>
        private void m_InitFpgaProperties()
        {
            String _Msg;
            int _RetCode = (int)enumRetCodes.Failure;
            byte[] _ReturnBytes = null;

            try
            {
                _ReturnBytes = m_ServiceEngine.Command((int)enumEngineCommands.FpgaPropertiesGet, (byte[])null, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    CMND_ENGINE_REPLY_FpgaPropertiesGet _ReturnMsg = new CMND_ENGINE_REPLY_FpgaPropertiesGet(_ReturnBytes);
                    m_FpgaBitFileVersion = new Version(_ReturnMsg.Major, _ReturnMsg.Minor);
                    m_Type = _ReturnMsg.EngineType;
                }
                else
                {
                    m_FpgaBitFileVersion = new Version(0, 0);
                    m_Type = _calnoTo.Engine.enumEngineTypes.Unknown;
                }
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.FPGA_BITFILE_TYPE], m_Type.ToString());
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.FPGA_BITFILE_VERSION], m_FpgaBitFileVersion.ToString());
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_InitFpgaProperties() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Passes the connection settings to the network manager and asks it to load adapters. When
        /// an adapter is already chosen its id and type go along; otherwise the shorter parameter
        /// form is used. Nothing happens while either the command service or the manager is null.
        /// </summary>
        private void m_InitNetworkAdapters()
        {
            String _Msg;

            try
            {
                if ((m_ServiceEngine != null) && (m_NetworkManagerEngine != null))
                {
                    if (m_EngineNetworkAdapter != null)
                    {
                        m_NetworkManagerEngine.i_SetConnectivityParameters(
                            new ConnectivityParameters(ComputerName, IPAddress, CurrentWcfConnectionType,
                            HttpPort, NetTcpPort, SendTimeout, (Guid)m_EngineNetworkAdapter.Id, m_EngineNetworkAdapter.Type));
                    }
                    else
                    {
                        m_NetworkManagerEngine.i_SetConnectivityParameters(
                            new ConnectivityParameters(ComputerName, IPAddress, CurrentWcfConnectionType,
                            HttpPort, NetTcpPort, SendTimeout));
                    }
                    m_NetworkManagerEngine.i_NetworkAdaptersInit();
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_InitNetworkAdapters() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Three separate reads share _RetCode, each overwriting it; each field changes only on its
        /// own success, and a failed first read does not stop the other two.
        /// </summary>
        private void m_InitLicense()
        {
            String _Msg;
            int _RetCode = (int)enumRetCodes.Failure;
            byte[] _ReturnBytes = null;

            try
            {
                _ReturnBytes = m_ServiceEngine.Command((int)enumEngineCommands.LicenseTypeGet, (byte[])null, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    CMND_ENGINE_REPLY_LicenseTypeGet _ReturnMsg = new CMND_ENGINE_REPLY_LicenseTypeGet(_ReturnBytes);
                    m_LicenseType = _ReturnMsg.Type;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.LICENSE_TYPE], m_LicenseType.ToString());
                }
                _ReturnBytes = m_ServiceEngine.Command((int)enumEngineCommands.LicenseExpirationGet,
                    (byte[])null, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    CMND_ENGINE_REPLY_LicenseExpirationGet _ReturnMsg = new CMND_ENGINE_REPLY_LicenseExpirationGet(_ReturnBytes);
                    m_LicenseExpiration = _ReturnMsg.Expiration;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.LICENSE_EXPIRATION], m_LicenseExpiration.ToString());
                }
                _ReturnBytes = m_ServiceEngine.Command((int)enumEngineCommands.LicenseHardwareKeyGet,
                    (byte[])null, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    CMND_ENGINE_REPLY_LicenseHardwareKeyGet _ReturnMsg = new CMND_ENGINE_REPLY_LicenseHardwareKeyGet(_ReturnBytes);
                    m_LicenseHardwareKey = _ReturnMsg.HardwareKey;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.LICENSE_HARDWARE_KEY], m_LicenseHardwareKey);
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_InitLicense() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Both numbers arrive in one reply; afterwards they change only through the
        /// CombinedFrameRatesChange notifier event.
        /// </summary>
        private void m_InitCombinedFrameRates()
        {
            String _Msg;
            int _RetCode = (int)enumRetCodes.Failure;

            try
            {
                byte[] _ReturnBytes = m_ServiceEngine.Command((int)enumEngineCommands.CombinedFrameRatesGet, (byte[])null,
                    ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    CMND_ENGINE_REPLY_CombinedFrameRatesGet _ReturnMsg = new CMND_ENGINE_REPLY_CombinedFrameRatesGet(_ReturnBytes);
                    m_CombinedFrameRates = _ReturnMsg.CombinedFrameRates;
                    m_CombinedFrameRatesLimit = _ReturnMsg.CombinedFrameRatesLimit;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.COMBINED_FRAME_RATES_LIMIT], m_CombinedFrameRatesLimit);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.COMBINED_FRAME_RATES], m_CombinedFrameRates);
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::Discovery::m_InitId() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// The three values are milliseconds, as the diagnostics labels say; afterwards they change
        /// only through m_NE_GpioEventChange.
        /// </summary>
        private void m_InitGpioEvent()
        {
            CMND_ENGINE_REPLY_GPIOEventGet _Return = null;
            String _Msg;
            int _RetCode = (int)enumRetCodes.Failure;
            byte[] _ReturnBytes = null;

            try
            {
                _ReturnBytes = m_ServiceEngine.Command((int)enumEngineCommands.GPIOEventGet, (byte[])null, ref _RetCode);
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    _Return = new CMND_ENGINE_REPLY_GPIOEventGet(_ReturnBytes);
                    m_GpioPreEvent = _Return.GpioPreEvent;
                    m_GpioPostEvent = _Return.GpioPostEvent;
                    m_GpioOffsetEvent = _Return.GpioOffsetEvent;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.GPIO_PRE_EVENT], m_GpioPreEvent);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.GPIO_POST_EVENT], m_GpioPostEvent);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.GPIO_OFFSET_EVENT], m_GpioOffsetEvent);
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_InitGpioEvent() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// One discovery pass on the discover thread; the network manager reports an access status
        /// and the adapter to use. Not locally accessible clears the adapter and applies that
        /// status. Otherwise a different adapter first drops access on the old one, then a status
        /// that differs from the current one is applied: Accessible adopts the adapter's address
        /// and runs m_Initialize the first time or reconnects the notifier later, with a delayed
        /// retry on failure; anything else becomes NotAccessible.
        /// </summary>
        private bool m_AttemptDiscoverConnection()
        {
            Boolean _Status = false;
            String _Msg;
            NetworkAdapterEngine _NetworkAdapterEngine = null;
            enumWcfAccessStatus _AccessStatus;
            try
            {
                if ((_AccessStatus = m_NetworkManagerEngine.i_GetAccessStatus(ref _NetworkAdapterEngine)) != enumWcfAccessStatus.NotLocallyAccessible)
                {
                    _Msg = String.Format("Engine::m_AttemptDiscoverConnection() NEW EngineNetworkAdapter = '{0}', AccessStatus = {1}\rCURRENT EngineNetworkAdapter = '{2}', AccessStatus = {3}",
                        _NetworkAdapterEngine != null ? _NetworkAdapterEngine.Name : "null", _AccessStatus.ToString(),
                        m_EngineNetworkAdapter != null ? m_EngineNetworkAdapter.Name : "null", AccessStatus.ToString());
                    m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                    if (m_EngineNetworkAdapter != _NetworkAdapterEngine)
                    {
                        if (m_EngineNetworkAdapter != null)
                        {
                            // Dropping first makes AccessStatus differ from an Accessible report,
                            // so the check below reconnects over the new adapter in the same pass.
                            // Example: adapter A is Accessible and the manager now reports B
                            // Accessible; access drops, B is chosen, Accessible differs from
                            // NotAccessible, B's address is taken and the notifier reconnects.
                            m_AccessStatusUpdate(enumWcfAccessStatus.NotAccessible, false);
                        }
                        m_UpdateEngineNetworkAdapter(_NetworkAdapterEngine);
                    }
                    if (_AccessStatus != AccessStatus)
                    {
                        if (_AccessStatus == enumWcfAccessStatus.Accessible)
                        {
                            // Relies on the manager pairing an Accessible report with an adapter;
                            // that adapter's address replaces IPAddress everywhere before any
                            // connect.
                            m_IPAddressUpdate(m_EngineNetworkAdapter.IPAddress);
                            if (!m_bInitialized)
                            {
                                // A failed first bring-up releases the partly built services and
                                // sets Delay, so t_Discover runs another pass after 2000 ms.
                                if (!m_Initialize())
                                {
                                    m_Release();
                                    m_DiscoverWO[(int)enumDiscoverEvents.Delay].Set();
                                }
                            }
                            else if (m_ServiceNotifier.Connect() == enumWcfConnectionStatus.Connected)
                            {
                                // true reloads every property, which through m_InitializedTimeGet
                                // also checks for an engine restart.
                                m_AccessStatusUpdate(enumWcfAccessStatus.Accessible, true);
                            }
                            else
                            {
                                m_Diag.SendMsg(enumDiagMsgType.Info, "Engine::m_AttemptDiscoverConnection() m_ServiceNotifier.Connect() FAILED");
                                // The notifier stays down; Delay schedules another pass in 2000
                                // ms.
                                m_DiscoverWO[(int)enumDiscoverEvents.Delay].Set();
                            }
                        }
                        else
                        {
                            // Every reported status other than Accessible and NotLocallyAccessible
                            // reaches here and is applied as NotAccessible.
                            m_AccessStatusUpdate(enumWcfAccessStatus.NotAccessible, false);
                        }
                    }
                }
                else
                {
                    m_Diag.SendMsg(enumDiagMsgType.Info, "Engine::m_AttemptDiscoverConnection() NOT locally accessible");
                    m_UpdateEngineNetworkAdapter(null);
                    m_AccessStatusUpdate(enumWcfAccessStatus.NotLocallyAccessible, false);
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_AttemptDiscoverConnection() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }

            return _Status;
        }

        /// <summary>
        /// Compares by reference and, on a change, stores the adapter, updates diagnostics and
        /// raises NetworkAdapterConnectedChanged on a new thread; null is announced with Guid.Empty
        /// and an empty name. Returns true only when something changed.
        /// </summary>
        private bool m_UpdateEngineNetworkAdapter(NetworkAdapterEngine _EngineNetworkAdapter)
        {
            String _Msg;
            Boolean _Status = false;
            try
            {
                if (m_EngineNetworkAdapter != _EngineNetworkAdapter)
                {
                    m_EngineNetworkAdapter = _EngineNetworkAdapter;
                    if (m_EngineNetworkAdapter != null)
                    {
                        _Msg = String.Format("Engine::m_UpdateEngineNetworkAdapter() m_NetworkAdapterEngine = {0}({1})", m_EngineNetworkAdapter.Name, m_EngineNetworkAdapter.IPAddress.ToString());
                        m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                        m_Diag.SetProperty(m_DiagProps[(int)DiagProps.NETWORK_ADAPTER_CONNECTED], m_EngineNetworkAdapter.Name);
                        new Thread(new ParameterizedThreadStart(e_NetworkAdapterConnectedChanged)).Start(
                            new EventArgsNetworkAdapter(m_EngineNetworkAdapter.Id, m_EngineNetworkAdapter.Name));
                    }
                    else
                    {
                        m_Diag.SendMsg(enumDiagMsgType.Info, "Engine::m_NetworkAdapterEngineUpdate() m_NetworkAdapterEngine = null");
                        m_Diag.SetProperty(m_DiagProps[(int)DiagProps.NETWORK_ADAPTER_CONNECTED], "null");
                        new Thread(new ParameterizedThreadStart(e_NetworkAdapterConnectedChanged)).Start(
                            new EventArgsNetworkAdapter(Guid.Empty, ""));
                    }
                    _Status = true;
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_NetworkAdapterEngineUpdate() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
            return _Status;
        }

        /// <summary>
        /// Copies the type the connected command service reports into CurrentWcfConnectionType,
        /// which later feeds the network manager and GetUpgrade; DefaultWcfConnectionType keeps the
        /// requested type and is used for new services and camera instances.
        /// </summary>
        private void m_UpdateWcfConnectionType()
        {
            String _Msg;

            try
            {
                if (m_ServiceEngine != null)
                {
                    CurrentWcfConnectionType = m_ServiceEngine.WcfConnectionType;
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_UpdateWcfConnectionType() Exception = {0}",e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// Like every m_NE_ handler, it ignores events whose EngineId differs from Id; the count
        /// goes through m_CurrentConnectionsUpdate, which raises only on a change.
        /// </summary>
        private void m_NE_EngineConnectionsChange(ref EventArgs_NE e)
        {
            string _Msg;
            NE_EngineConnectionsChange _Event = new NE_EngineConnectionsChange(e.EventData);
            try
            {
                if (_Event.EngineId == Id)
                {
                    m_CurrentConnectionsUpdate(_Event.Connections);
                }
            }
            catch (Exception e1)
            {
                _Msg = string.Format("Engine::m_NE_EngineConnectionsChange() Exception = {0}", e1.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// Looks the adapter up by id in the network manager and passes the new quality to it; an
        /// unknown adapter id is ignored. The adapter handlers below share this lookup.
        /// </summary>
        private void m_NE_NetworkAdapterSignalQualityChange(ref EventArgs_NE e)
        {
            string _Msg;
            NE_NetworkAdapterSignalQualityChange _Event = new NE_NetworkAdapterSignalQualityChange(e.EventData);
            try
            {
                if ((_Event.EngineId == Id) && (m_NetworkManagerEngine != null))
                {
                    NetworkAdapterEngine _NetworkAdapterEngine =
                        (NetworkAdapterEngine)m_NetworkManagerEngine.i_NetworkAdapterGet(_Event.NetworkAdapterId);
                    if (_NetworkAdapterEngine != null)
                    {
                        _NetworkAdapterEngine.i_UpdateSignalQuality(_Event.SignalQuality);
                    }
                }
            }
            catch (Exception e1)
            {
                _Msg = string.Format("Engine::m_NE_NetworkAdapterSignalQualityChange() Exception = {0}", e1.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// Rebuilds the access point list from the event by index 0 to Count - 1 and always calls
        /// the update. Example: Count 3 passes entries 0, 1 and 2; Count 0 passes an empty list.
        /// </summary>
        private void m_NE_WirelessAccessPoints(ref EventArgs_NE e)
        {
            string _Msg;
            List<WirelessAccessPointInfo> _AccessPoints = new List<WirelessAccessPointInfo>();
            NE_WirelessAccessPoints _Event = new NE_WirelessAccessPoints(e.EventData);
            try
            {
                if ((_Event.EngineId == Id) && (m_NetworkManagerEngine != null))
                {
                    NetworkAdapterEngine _NetworkAdapterEngine =
                        (NetworkAdapterEngine)m_NetworkManagerEngine.i_NetworkAdapterGet(_Event.NetworkAdapterId);
                    if (_NetworkAdapterEngine != null)
                    {
                        for (int loop = 0; loop < _Event.Count; loop++)
                        {
                            _AccessPoints.Add(_Event.GetWirelessAccessPointInfo(loop));
                        }
                        _NetworkAdapterEngine.i_UpdateWirelessAccessPoints(_AccessPoints);
                    }
                }
            }
            catch (Exception e1)
            {
                _Msg = string.Format("Engine::m_NE_WirelessAccessPoints() Exception = {0}", e1.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// AccessPointInfo can be null, which the log shows as "null"; it is passed to the adapter
        /// unchanged.
        /// </summary>
        private void m_NE_WirelessConnectionChanged(ref EventArgs_NE e)
        {
            string _Msg;
            NE_WirelessConnectionChanged _Event = new NE_WirelessConnectionChanged(e.EventData);
            try
            {
                if ((_Event.EngineId == Id) && (m_NetworkManagerEngine != null))
                {
                    NetworkAdapterEngine _NetworkAdapterEngine =
                        (NetworkAdapterEngine)m_NetworkManagerEngine.i_NetworkAdapterGet(_Event.NetworkAdapterId);
                    if (_NetworkAdapterEngine != null)
                    {
                        _Msg = String.Format("Engine::m_NE_WirelessConnectionChange() Wireless Connection Change = {0}\rEngine Id = {1}\rAdapter Id = {2}", (_Event.AccessPointInfo != null) ? _Event.AccessPointInfo.SSID : "null", _Event.EngineId.ToString(), _Event.NetworkAdapterId.ToString());
                        m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                        _NetworkAdapterEngine.i_WirelessConnectionChange(_Event.AccessPointInfo);
                    }
                }
            }
            catch (Exception e1)
            {
                _Msg =
                    string.Format("Engine::m_NE_WirelessConnectionChange() Exception = {0}", e1.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// Logs every field of the new settings and passes the whole settings object to the
        /// adapter.
        /// </summary>
        private void m_NE_NetworkIPSettingsChanged(ref EventArgs_NE e)
        {
            string _Msg;
            NE_NetworkAdapterIPSettingsChanged _Event = new NE_NetworkAdapterIPSettingsChanged(e.EventData);
            try
            {
                if ((_Event.EngineId == Id) && (m_NetworkManagerEngine != null))
                {
                    NetworkAdapterEngine _NetworkAdapterEngine =
                        (NetworkAdapterEngine)m_NetworkManagerEngine.i_NetworkAdapterGet(_Event.NetworkAdapterId);
                    if (_NetworkAdapterEngine != null)
                    {
                        _Msg = String.Format("Engine::m_NE_NetworkIPSettingsChanged() IP Address = {0}\rSubnet Mask = {1}\rGateways = {2}\rDhcp Enable = {3}\rOperational Status = {4}\rDNS Server(s) = {5}\rDNS Dhcp Enable = {6}\rWIN Server(s) = {7}\rWIN Dhcp Enable = {8}\r",
                            _Event.NetworkAdapterSettings.IPAddress, _Event.NetworkAdapterSettings.SubnetMask,
                            _Event.NetworkAdapterSettings.Gateways, _Event.NetworkAdapterSettings.DhcpEnable,
                            _Event.NetworkAdapterSettings.OperationalStatus, _Event.NetworkAdapterSettings.DnsServers,
                            _Event.NetworkAdapterSettings.DnsDhcpEnable, _Event.NetworkAdapterSettings.WinServers, _Event.NetworkAdapterSettings.WinDhcpEnable);
                        m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                        _NetworkAdapterEngine.i_UpdateSettings(_Event.NetworkAdapterSettings);

                    }
                }
            }
            catch (Exception e1)
            {
                _Msg =
                    string.Format("Engine::m_NE_WirelessConnectionChange() Exception = {0}", e1.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// Same index-based copy as the access point handler; a Count of 0 passes an empty profile
        /// list.
        /// </summary>
        private void m_NE_WirelessProfilesChanged(ref EventArgs_NE e)
        {
            string _Msg;
            NE_WirelessProfiles _Event = new NE_WirelessProfiles(e.EventData);
            List<WirelessProfileInfo> _Profiles = new List<WirelessProfileInfo>();
            try
            {
                if ((_Event.EngineId == Id) && (m_NetworkManagerEngine != null))
                {
                    NetworkAdapterEngine _NetworkAdapterEngine =
                        (NetworkAdapterEngine)m_NetworkManagerEngine.i_NetworkAdapterGet(_Event.NetworkAdapterId);
                    if (_NetworkAdapterEngine != null)
                    {
                        _Msg = String.Format("Engine::m_NE_WirelessProfilesChanged() Profile(s) Count = {0}\rEngine Id = {1}\rAdapter Id = {2}", _Event.Count, _Event.EngineId.ToString(), _Event.NetworkAdapterId.ToString());
                        m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                        for (int loop = 0; loop < _Event.Count; loop++)
                        {
                            _Profiles.Add(_Event.GetWirelessProfileInfo(loop));
                        }
                        _NetworkAdapterEngine.i_UpdateWirelessProfiles(_Profiles);
                    }
                }
            }
            catch (Exception e1)
            {
                _Msg =
                    string.Format("Engine::m_NE_WirelessAccessPoints() Exception = {0}", e1.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// Forwards the result of a wireless connect to the adapter; m_NE_WirelessDisconnectStatus
        /// does the same for a disconnect.
        /// </summary>
        private void m_NE_WirelessConnectStatus(ref EventArgs_NE e)
        {
            string _Msg;
            NE_WirelessConnectStatus _Event = new NE_WirelessConnectStatus(e.EventData);
            try
            {
                if ((_Event.EngineId == Id) && (m_NetworkManagerEngine != null))
                {
                    NetworkAdapterEngine _NetworkAdapterEngine =
                        (NetworkAdapterEngine)m_NetworkManagerEngine.i_NetworkAdapterGet(_Event.NetworkAdapterId);
                    if (_NetworkAdapterEngine != null)
                    {
                        _Msg = String.Format("Engine::m_NE_WirelessConnectStatus() Status = {0}", _Event.WirelessConnectStatus.ToString());
                        m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                        _NetworkAdapterEngine.i_ConnectStatus(_Event.WirelessConnectStatus);
                    }
                }
            }
            catch (Exception e1)
            {
                _Msg =
                    string.Format("Engine::m_NE_WirelessConnectStatus() Exception = {0}", e1.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        private void m_NE_WirelessDisconnectStatus(ref EventArgs_NE e)
        {
            string _Msg;
            NE_WirelessDisconnectStatus _Event = new NE_WirelessDisconnectStatus(e.EventData);
            try
            {
                if ((_Event.EngineId == Id) && (m_NetworkManagerEngine != null))
                {
                    NetworkAdapterEngine _NetworkAdapterEngine =
                        (NetworkAdapterEngine)m_NetworkManagerEngine.i_NetworkAdapterGet(_Event.NetworkAdapterId);
                    if (_NetworkAdapterEngine != null)
                    {
                        _Msg = String.Format("Engine::m_NE_WirelessDisconnectStatus() Status = {0}", _Event.WirelessDisconnectStatus.ToString());
                        m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                        _NetworkAdapterEngine.i_DisconnectStatus(_Event.WirelessDisconnectStatus);
                    }
                }
            }
            catch (Exception e1)
            {
                _Msg =
                    string.Format("Engine::m_NE_WirelessDisconnectStatus() Exception = {0}", e1.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// Reports the outcome of an IP settings change to the adapter, apart from
        /// m_NE_NetworkIPSettingsChanged, which carries the settings themselves.
        /// </summary>
        private void m_NE_NetworkAdapterIPSettingsChangeStatus(ref EventArgs_NE e)
        {
            string _Msg;
            NE_NetworkAdapterIPSettingsChangeStatus _Event = new NE_NetworkAdapterIPSettingsChangeStatus(e.EventData);
            try
            {
                if ((_Event.EngineId == Id) && (m_NetworkManagerEngine != null))
                {
                    NetworkAdapterEngine _NetworkAdapterEngine =
                        (NetworkAdapterEngine)m_NetworkManagerEngine.i_NetworkAdapterGet(_Event.NetworkAdapterId);
                    if (_NetworkAdapterEngine != null)
                    {
                        _Msg = String.Format("Engine::m_NE_NetworkAdapterIPSettingsChangeStatus() Status = {0}", _Event.IPSettingsChangeStatus.ToString());
                        m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                        _NetworkAdapterEngine.i_IPSettingsChangeStatus(_Event.IPSettingsChangeStatus);
                    }
                }
            }
            catch (Exception e1)
            {
                _Msg =
                    string.Format("Engine::m_NE_WirelessDisconnectStatus() Exception = {0}", e1.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// Passes the new channel number to the matching adapter after logging it.
        /// </summary>
        private void m_NE_WirelessChannelChanged(ref EventArgs_NE e)
        {
            string _Msg;
            NE_WirelessChannelChanged _Event = new NE_WirelessChannelChanged(e.EventData);
            try
            {
                if ((_Event.EngineId == Id) && (m_NetworkManagerEngine != null))
                {
                    NetworkAdapterEngine _NetworkAdapterEngine =
                        (NetworkAdapterEngine)m_NetworkManagerEngine.i_NetworkAdapterGet(_Event.NetworkAdapterId);
                    if (_NetworkAdapterEngine != null)
                    {
                        _Msg = String.Format("Engine::m_NE_WirelessChannelChanged() Channel = {0}", _Event.Channel.ToString());
                        m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                        _NetworkAdapterEngine.i_UpdateChannel(_Event.Channel);
                    }
                }
            }
            catch (Exception e1)
            {
                _Msg =
                    string.Format("Engine::m_NE_WirelessDisconnectStatus() Exception = {0}", e1.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// No lookup: the adapter info goes straight to the manager through i_AdapterInfoAdd with
        /// false as second argument, while discovery passed true to i_ParseDiscoverResponseMsg.
        /// </summary>
        private void m_NE_NetworkAdapterAdded(ref EventArgs_NE e)
        {
            string _Msg;
            NE_NetworkAdapterAdded _Event = new NE_NetworkAdapterAdded(e.EventData);
            try
            {
                if ((_Event.EngineId == Id) && (m_NetworkManagerEngine != null))
                {
                    m_NetworkManagerEngine.i_AdapterInfoAdd(_Event.NetworkAdapterInfo, false);
                }
            }
            catch (Exception e1)
            {
                _Msg =
                    string.Format("Engine::m_NE_NetworkAdapterAdded() Exception = {0}", e1.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// Removal goes by adapter id straight to the manager.
        /// </summary>
        private void m_NE_NetworkAdapterRemoved(ref EventArgs_NE e)
        {
            string _Msg;
            NE_NetworkAdapterRemoved _Event = new NE_NetworkAdapterRemoved(e.EventData);
            try
            {
                if ((_Event.EngineId == Id) && (m_NetworkManagerEngine != null))
                {
                    m_NetworkManagerEngine.i_RemoveAdapter(_Event.NetworkAdapterId);
                }
            }
            catch (Exception e1)
            {
                _Msg =
                    string.Format("Engine::m_NE_NetworkAdapterRemoved() Exception = {0}", e1.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// Forwards the profile change outcome to the matching adapter after logging it.
        /// </summary>
        private void m_NE_NetworkAdapterProfileChangeStatus(ref EventArgs_NE e)
        {
            string _Msg;
            NE_NetworkAdapterProfileChangeStatus _Event = new NE_NetworkAdapterProfileChangeStatus(e.EventData);
            try
            {
                if ((_Event.EngineId == Id) && (m_NetworkManagerEngine != null))
                {
                    NetworkAdapterEngine _NetworkAdapterEngine =
                        (NetworkAdapterEngine)m_NetworkManagerEngine.i_NetworkAdapterGet(_Event.NetworkAdapterId);
                    if (_NetworkAdapterEngine != null)
                    {
                        _Msg = String.Format("Engine::m_NE_NetworkAdapterProfileChangeStatus() Status = {0}", _Event.ProfileChangeStatus.ToString());
                        m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                        _NetworkAdapterEngine.i_ProfileChangeStatus(_Event.ProfileChangeStatus);
                    }
                }
            }
            catch (Exception e1)
            {
                _Msg =
                    string.Format("Engine::m_NE_WirelessDisconnectStatus() Exception = {0}", e1.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// Adds a newly reported camera id unless it is already known, and raises NewCamera once
        /// for it. Example: a CameraNew for C arriving after m_CamerasInit already listed C adds
        /// and raises nothing, so each id is announced once whichever path sees it first.
        /// </summary>
        private void m_NE_CameraNew(ref EventArgs_NE e)
        {
            string _Msg;
            Predicate<Guid> _Finder;
            NE_CameraNew _Event = new NE_CameraNew(e.EventData);
            try
            {
                if (_Event.EngineId == Id)
                {
                    _Msg = "Engine::m_NE_CameraNew() Camera ID = {0}";
                    _Msg = String.Format(_Msg, _Event.CameraId.ToString());
                    m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                    // This locks m_Cameras, the same lock m_CamerasInit holds while it changes
                    // the list.
                    lock (m_Cameras)
                    {
                        _Finder =
                            delegate(Guid element)
                            {
                                return element == _Event.CameraId;
                            };
                        if (!m_CameraIds.Exists(_Finder))
                        {
                            m_CameraIds.Add(_Event.CameraId);
                            new Thread(new ParameterizedThreadStart(e_NewCamera)).Start(new EventArgsNewCamera(
                                _Event.EngineId, _Event.CameraId));
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                _Msg =
                    string.Format("Engine::m_NE_CameraNew() Exception = {0}", e1.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// Both values come from the event, are cached and shown in diagnostics, then announced
        /// together on a new thread.
        /// </summary>
        private void m_NE_CombinedFrameRatesChange(ref EventArgs_NE e)
        {
            string _Msg;
            NE_EngineCombinedFrameRatesChange _Event = new NE_EngineCombinedFrameRatesChange(e.EventData);
            try
            {
                if (_Event.EngineId == Id)
                {
                    m_CombinedFrameRatesLimit = _Event.CombinedFrameRatesLimit;
                    m_CombinedFrameRates = _Event.CombinedFrameRates;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.COMBINED_FRAME_RATES_LIMIT], m_CombinedFrameRatesLimit);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.COMBINED_FRAME_RATES], m_CombinedFrameRates);
                    new Thread(new ParameterizedThreadStart(e_CombinedFrameRatesChange)).Start(
                        new EventArgsCombinedFrameRatesChange(Id, m_CombinedFrameRates, m_CombinedFrameRatesLimit));
                }
            }
            catch (Exception e1)
            {
                _Msg =
                    string.Format("Engine::m_NE_CombinedFrameRatesChange() Exception = {0}", e1.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// The cached GPIO fields change only here and in m_InitGpioEvent, so a GpioChange call
        /// shows up in the properties only once this event comes back.
        /// </summary>
        private void m_NE_GpioEventChange(ref EventArgs_NE e)
        {
            string _Msg;
            NE_EngineGPIOEventChange _Event = new NE_EngineGPIOEventChange(e.EventData);
            try
            {
                if (_Event.EngineId == Id)
                {
                    m_GpioPreEvent = _Event.PreEvent;
                    m_GpioPostEvent = _Event.PostEvent;
                    m_GpioOffsetEvent = _Event.OffsetEvent;
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.GPIO_PRE_EVENT], m_GpioPreEvent);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.GPIO_POST_EVENT], m_GpioPostEvent);
                    m_Diag.SetProperty(m_DiagProps[(int)DiagProps.GPIO_OFFSET_EVENT], m_GpioOffsetEvent);
                    new Thread(new ParameterizedThreadStart(e_GpioChange)).Start(
                        new EventArgsGpioChange(Id, m_GpioPreEvent, m_GpioPostEvent, m_GpioOffsetEvent));

                }
            }
            catch (Exception e1)
            {
                _Msg =
                    string.Format("Engine::m_NE_GpioEventChange() Exception = {0}", e1.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// The command call and the list update both run under lock on m_Cameras, so m_NE_CameraNew
        /// cannot add the same id in between. Only ids not yet known are added and announced, and
        /// the log lists just those; a failed command changes nothing and logs nothing.
        /// </summary>
        private void m_CamerasInit()
        {
            String _Msg;
            int _RetCode = (int)enumRetCodes.Failure;
            byte[] _ReturnBytes = null;

            try
            {
                if (m_Cameras != null)
                {
                    lock (m_Cameras)
                    {
                        _ReturnBytes = m_ServiceEngine.Command((int)enumEngineCommands.CameraIDsGet, (byte[])null,
                            ref _RetCode);
                        if (_RetCode == (int)enumRetCodes.Success)
                        {
                            CMND_ENGINE_REPLY_CameraIDsGet _Return;

                            _Return =
                                new CMND_ENGINE_REPLY_CameraIDsGet(_ReturnBytes);
                            _Msg = String.Format("Engine::m_CamerasInit() Camera count = {0}", _Return.CameraIDs.Count<Guid>());
                            foreach (Guid _CameraId in _Return.CameraIDs)
                            {
                                if (!m_CameraIds.Contains(_CameraId))
                                {
                                    _Msg += String.Format("\rCamera Id = {0}", _CameraId);
                                    m_CameraIds.Add(_CameraId);
                                    new Thread(new ParameterizedThreadStart(e_NewCamera)).Start(new EventArgsNewCamera(
                                        Id, _CameraId));
                                }
                            }
                            m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_CamerasInit() Exception = {0}", e.Message);
                m_Diag.SendMsg(enumDiagMsgType.Info, _Msg);
            }
        }

        /// <summary>
        /// Calls Shutdown on every instance but keeps them in m_Cameras; m_CamerasRelease is what
        /// disposes and removes them.
        /// </summary>
        private void m_CamerasShutdown()
        {
            String _Msg;

            try
            {
                if (m_Cameras != null)
                {
                    lock (m_Cameras)
                    {
                        foreach (Dictionary<Guid, Camera> CameraKeys in m_Cameras.Values)
                        {
                            foreach (Camera _Camera in CameraKeys.Values)
                            {
                                _Camera.Shutdown();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_CamerasShutdown() catch (Exception e)\n{0}", e.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// Disposes every instance and empties m_Cameras; m_CameraIds is left as is, so GetCamera
        /// can still create instances for the known ids.
        /// </summary>
        private void m_CamerasRelease()
        {
            String _Msg;

            try
            {
                if (m_Cameras != null)
                {
                    lock (m_Cameras)
                    {
                        foreach (Dictionary<Guid, Camera> CameraKeys in m_Cameras.Values)
                        {
                            foreach (Camera _Camera in CameraKeys.Values)
                            {
                                _Camera.Dispose();
                            }
                        }
                        m_Cameras.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                _Msg = String.Format("Engine::m_CamerasRelease() catch (Exception e)\n{0}", e.ToString());
                m_Diag.SendMsg(enumDiagMsgType.Error, _Msg);
            }
        }

        /// <summary>
        /// This and the next three methods fan one call out to every Camera instance under lock on
        /// m_Cameras, including several instances that share an id.
        /// </summary>
        private void m_CamerasConnectionStatusUpdate(enumWcfConnectionStatus _ConnectionStatus, bool _SendEvent)
        {
            if (m_Cameras != null)
            {
                lock (m_Cameras)
                {
                    foreach (Dictionary<Guid, Camera> CameraKeys in m_Cameras.Values)
                    {
                        foreach (Camera _Camera in CameraKeys.Values)
                        {
                            _Camera.i_ConnectionStatusUpdate(_ConnectionStatus, _SendEvent);
                        }
                    }
                }
            }
        }

        private void m_CamerasAccessStatusUpdate(enumWcfAccessStatus _AccessStatus, bool _InitProps)
        {
            if (m_Cameras != null)
            {
                lock (m_Cameras)
                {
                    foreach (Dictionary<Guid, Camera> CameraKeys in m_Cameras.Values)
                    {
                        foreach (Camera _Camera in CameraKeys.Values)
                        {
                            _Camera.i_AccessStatusUpdate(_AccessStatus, _InitProps);
                        }
                    }
                }
            }
        }

        private void m_CamerasIPAddressUpdate(IPAddress _IPAddress)
        {
            if (m_Cameras != null)
            {
                lock (m_Cameras)
                {
                    foreach (Dictionary<Guid, Camera> CameraKeys in m_Cameras.Values)
                    {
                        foreach (Camera _Camera in CameraKeys.Values)
                        {
                            _Camera.i_IPAddressUpdate(_IPAddress);
                        }
                    }
                }
            }
        }

        private void m_CamerasServiceDisconnect()
        {
            if (m_Cameras != null)
            {
                lock (m_Cameras)
                {
                    foreach (Dictionary<Guid, Camera> CameraKeys in m_Cameras.Values)
                    {
                        foreach (Camera _Camera in CameraKeys.Values)
                        {
                            _Camera.i_ServiceDisconnect();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Routes a camera event to every instance of that camera id; an event for another engine,
        /// or for an id with no instance, is dropped. Passing by ref hands each instance the same
        /// local variable.
        /// </summary>
        private void m_CameraNotifierEvent(NE_CameraEvent _NotifierCameraEvent)
        {
            Guid _CameraId;
            Dictionary<Guid, Camera> CameraKeys = null;

            if (_NotifierCameraEvent.EngineId == Id)
            {
                _CameraId = _NotifierCameraEvent.CameraId;
                lock (m_Cameras)
                {
                    if (m_Cameras.ContainsKey(_CameraId))
                    {
                        CameraKeys = m_Cameras[_CameraId];
                        foreach (Camera _Camera in CameraKeys.Values)
                        {
                            _Camera.i_NotifierEvent(ref _NotifierCameraEvent);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A snapshot taken under the lock, so GetCamera and the restart loop can iterate while
        /// m_NE_CameraNew adds ids.
        /// </summary>
        private List<Guid> m_CameraIdsCopy()
        {
            lock (m_Cameras)
            {
                return new List<Guid>(m_CameraIds);
            }
        }

        /// <summary>
        /// The discover loop. Example trace: a failed m_Initialize sets Delay during an Immediate
        /// pass; the pass ends with the wait infinite, the next WaitAny returns Delay at once and
        /// sets 2000 ms, and unless Immediate comes first the following wait times out and runs
        /// another pass. After each pass the wait returns to infinite, so retries happen only when
        /// a pass asks for one.
        /// </summary>
        private void t_Discover()
        {
            Boolean _Exit = false;
            int _Event = 0;
            // -1 ms is an infinite wait, so the thread does nothing until one of its events is
            // set.
            TimeSpan _Wait = TimeSpan.FromMilliseconds(-1);
            while (!_Exit)
            {
                _Event = WaitHandle.WaitAny(m_DiscoverWO, _Wait);
                // A timeout only happens after Delay set the 2000 ms wait, and it runs a pass
                // exactly as Immediate does.
                if ((_Event == (int)enumDiscoverEvents.Immediate) || (_Event == WaitHandle.WaitTimeout))
                {
                    m_AttemptDiscoverConnection();
                    _Wait = TimeSpan.FromMilliseconds(-1);

                }
                if (_Event == (int)enumDiscoverEvents.Delay)
                {
                    _Wait = TimeSpan.FromMilliseconds(2000);
                }
                else if (_Event == (int)enumDiscoverEvents.Exit)
                {
                    _Exit = true;
                }
            }
        }
    }
}
