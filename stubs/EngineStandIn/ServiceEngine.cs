// Stands in for the camera engine device's engine service (IServiceEngine as 018's client declares
// it): I_ConnectionStatus, I_ConnectionAdd and I_Command for the engine command ids, answered from
// the device's state in memory with 003's CMND_ENGINE_REPLY_* classes. Licence validation is always
// refused: the stand-in accepts no key.
using System;
using System.ServiceModel;
using WcfConnectionLib.ServiceEngine;
using _calnoTo.Engine;
using _calnoTo.License;
using _calnoTo.NetworkAdapters;
using _calnoTo.ReturnCodes;

namespace EngineStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ServiceEngine : IServiceEngine
    {
        public int I_ConnectionStatus()
        {
            return 0;
        }

        public int I_ConnectionAdd(string _ComputerName, string _IPAddress, string _Id)
        {
            return EngineDevice.Instance.ConnectionAdd(OperationContext.Current.InstanceContext, OperationContext.Current.Channel);
        }

        public byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode)
        {
            EngineDevice e = EngineDevice.Instance;
            WirelessRadio radio = e.Radio;
            byte[] reply = null;
            int rc = (int)enumRetCodes.Success;
            switch ((enumEngineCommands)_CommandId)
            {
                case enumEngineCommands.IdGet: reply = new CMND_ENGINE_REPLY_IdGet(e.Id).ToByteArray(); break;
                case enumEngineCommands.DisplayNameGet: reply = new CMND_ENGINE_REPLY_DisplayNameGet(e.DisplayName).ToByteArray(); break;
                case enumEngineCommands.ComputerNameGet: reply = new CMND_ENGINE_REPLY_ComputerNameGet(e.ComputerName).ToByteArray(); break;
                case enumEngineCommands.NetTcpPortGet: reply = new CMND_ENGINE_REPLY_NetTcpPortGet(e.NetTcpPort).ToByteArray(); break;
                case enumEngineCommands.HttpPortGet: reply = new CMND_ENGINE_REPLY_HttpPortGet(e.HttpPort).ToByteArray(); break;
                case enumEngineCommands.SystemTimeChange: e.SystemTimeChange(new CMND_ENGINE_REQ_SystemTimeChange(_CommandRequest).SystemTimeGet()); break;
                case enumEngineCommands.Reboot: e.Reboot(); break;
                case enumEngineCommands.VersionGet:
                    reply = new CMND_ENGINE_REPLY_VersionGet(e.Version.Major, e.Version.Minor, e.Version.Build, e.Version.Revision).ToByteArray();
                    break;
                case enumEngineCommands.FpgaPropertiesGet: reply = new CMND_ENGINE_REPLY_FpgaPropertiesGet(1, 0, enumEngineTypes.Detached).ToByteArray(); break;
                case enumEngineCommands.NetworkAdaptersGet:
                    {
                        CMND_ENGINE_REPLY_NetworkAdaptersGet r = new CMND_ENGINE_REPLY_NetworkAdaptersGet();
                        foreach (NetworkAdapterInfo adapter in e.Adapters)
                            r.AddNetworkAdapterInfo(adapter);
                        reply = r.ToByteArray();
                    }
                    break;
                case enumEngineCommands.MaxConnectionsGet: reply = new CMND_ENGINE_REPLY_MaxConnectionsGet(e.MaxConnections).ToByteArray(); break;
                case enumEngineCommands.CurrentConnectionsGet: reply = new CMND_ENGINE_REPLY_CurrentConnectionsGet(e.CurrentConnections).ToByteArray(); break;
                case enumEngineCommands.LicenseTypeGet: reply = new CMND_ENGINE_REPLY_LicenseTypeGet(e.LicenseType).ToByteArray(); break;
                case enumEngineCommands.LicenseExpirationGet: reply = new CMND_ENGINE_REPLY_LicenseExpirationGet(DateTime.MinValue).ToByteArray(); break;
                case enumEngineCommands.LicenseHardwareKeyGet: reply = new CMND_ENGINE_REPLY_LicenseHardwareKeyGet(e.Id.ToString("N").ToUpperInvariant()).ToByteArray(); break;
                case enumEngineCommands.LicenseValidateProductKey:
                    rc = (int)enumRetCodes.Failure;
                    break;
                case enumEngineCommands.LicenseValidateActivationKey:
                    reply = new CMND_ENGINE_REPLY_LicenseValidateActivationKey(enumActivationCodes.ActivationKeyInvalid).ToByteArray();
                    break;
                case enumEngineCommands.LicenseValidateClient:
                    reply = new CMND_ENGINE_REPLY_LicenseValidateClient(enumClientValidationCodes.ClientKeyInvalid).ToByteArray();
                    break;
                case enumEngineCommands.CameraIDsGet:
                    reply = new CMND_ENGINE_REPLY_CameraIDsGet(e.Cameras.ConvertAll(c => c.Id).ToArray()).ToByteArray();
                    break;
                case enumEngineCommands.ResetBuffer: e.ResetBuffer(); break;
                case enumEngineCommands.CombinedFrameRatesGet:
                    reply = new CMND_ENGINE_REPLY_CombinedFrameRatesGet(e.CombinedFrameRates, e.CombinedFrameRatesLimit).ToByteArray();
                    break;
                case enumEngineCommands.InitializedTimeGet: reply = new CMND_ENGINE_REPLY_InitializedTimeGet(e.InitializedTime).ToByteArray(); break;
                case enumEngineCommands.BufferSizeGet: reply = new CMND_ENGINE_REPLY_BufferSizeGet(e.BufferSize).ToByteArray(); break;
                case enumEngineCommands.GPIOEventGet: reply = new CMND_ENGINE_REPLY_GPIOEventGet(e.GpioPreEvent, e.GpioPostEvent, e.GpioOffsetEvent).ToByteArray(); break;
                case enumEngineCommands.GPIOEventChange:
                    {
                        CMND_ENGINE_REQ_GPIOEventChange req = new CMND_ENGINE_REQ_GPIOEventChange(_CommandRequest);
                        e.GpioChange(req.GpioPreEvent, req.GpioPostEvent, req.GpioOffsetEvent);
                    }
                    break;
                case enumEngineCommands.NetworkAdapterIPCmndAdd:
                    {
                        CMND_ENGINE_REQ_NetworkAdapterIPCmndAdd req = new CMND_ENGINE_REQ_NetworkAdapterIPCmndAdd(_CommandRequest);
                        e.IPCommandAdd(req.Id, req.IPCommand);
                    }
                    break;
                case enumEngineCommands.NetworkAdapterIPCmndIssue: rc = e.IPCommandIssue(new CMND_ENGINE_REQ_NetworkAdapterIPCmndIssue(_CommandRequest).Id); break;

                // The Wi-Fi commands name an adapter; only the wireless one takes them.
                case enumEngineCommands.WirelessAccessPointConnectedGet: reply = new CMND_ENGINE_REPLY_WirelessAccessPointConnectedGet(radio.ConnectedAccessPoint).ToByteArray(); break;
                case enumEngineCommands.WirelessAccessPointsGet:
                    {
                        CMND_ENGINE_REPLY_WirelessAccessPointsGet r = new CMND_ENGINE_REPLY_WirelessAccessPointsGet(radio.Adapter.Id);
                        foreach (WirelessAccessPointInfo ap in radio.AccessPoints)
                            r.AddWirelessAccessPointInfo(ap);
                        reply = r.ToByteArray();
                    }
                    break;
                case enumEngineCommands.WirelessProfilesGet:
                    {
                        CMND_ENGINE_REPLY_WirelessProfilesGet r = new CMND_ENGINE_REPLY_WirelessProfilesGet();
                        foreach (WirelessProfileInfo profile in radio.Profiles)
                            r.AddWirelessProfileInfo(profile);
                        reply = r.ToByteArray();
                    }
                    break;
                case enumEngineCommands.WirelessScan:
                    rc = m_Radio(new CMND_ENGINE_REQ_WirelessScan(_CommandRequest).Id, radio);
                    if (rc == 0) radio.Scan();
                    break;
                case enumEngineCommands.WirelessConnectTemporaryProfile:
                    {
                        CMND_ENGINE_REQ_WirelessConnectTemporaryProfile req = new CMND_ENGINE_REQ_WirelessConnectTemporaryProfile(_CommandRequest);
                        rc = m_Radio(req.Id, radio);
                        if (rc == 0) radio.ConnectTemporaryProfile(req.TemporaryWirelessProfileInfo, req.ConnectAutomatically);
                    }
                    break;
                case enumEngineCommands.WirelessConnectProfile:
                    {
                        CMND_ENGINE_REQ_WirelessConnectProfile req = new CMND_ENGINE_REQ_WirelessConnectProfile(_CommandRequest);
                        rc = m_Radio(req.Id, radio);
                        if (rc == 0) radio.ConnectProfile(req.ProfileName);
                    }
                    break;
                case enumEngineCommands.WirelessDisconnect:
                    rc = m_Radio(new CMND_ENGINE_REQ_WirelessDisconnect(_CommandRequest).Id, radio);
                    if (rc == 0) radio.Disconnect();
                    break;
                case enumEngineCommands.WirelessProfileAdd:
                    {
                        CMND_ENGINE_REQ_WirelessProfileAdd req = new CMND_ENGINE_REQ_WirelessProfileAdd(_CommandRequest);
                        rc = m_Radio(req.Id, radio);
                        if (rc == 0)
                        {
                            WlanReasonCode code = radio.ProfileAdd(req.TemporaryWirelessProfileInfo);
                            reply = new CMND_ENGINE_REPLY_WlanReasonCode(code, code.ToString()).ToByteArray();
                        }
                    }
                    break;
                case enumEngineCommands.WirelessProfileDelete:
                    {
                        CMND_ENGINE_REQ_WirelessProfileDelete req = new CMND_ENGINE_REQ_WirelessProfileDelete(_CommandRequest);
                        rc = m_Radio(req.Id, radio);
                        if (rc == 0 && !radio.ProfileDelete(req.ProfileName)) rc = (int)enumRetCodes.Failure;
                    }
                    break;
                case enumEngineCommands.WirelessProfilePositition:
                    {
                        CMND_ENGINE_REQ_WirelessProfilePosition req = new CMND_ENGINE_REQ_WirelessProfilePosition(_CommandRequest);
                        rc = m_Radio(req.Id, radio);
                        if (rc == 0 && !radio.ProfilePosition(req.ProfileName, req.Position)) rc = (int)enumRetCodes.Failure;
                    }
                    break;
                default:
                    rc = (int)enumRetCodes.InvalidCommandId;
                    break;
            }
            _RetCode = rc;
            return rc == (int)enumRetCodes.Success ? reply : null;
        }

        private static int m_Radio(Guid _AdapterId, WirelessRadio _Radio)
        {
            return _AdapterId == _Radio.Adapter.Id ? (int)enumRetCodes.Success : (int)enumRetCodes.Failure;
        }
    }
}
