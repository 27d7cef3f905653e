namespace WcfConnectionLib.ServiceDeviceWsHttp {
    using System.ServiceModel;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceDeviceWsHttp.IService2020DeviceWsHttp")]
    public interface IService2020DeviceWsHttp {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService2020DeviceWsHttp/I_ConnectionStatus", ReplyAction="http://tempuri.org/IService2020DeviceWsHttp/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService2020DeviceWsHttp/I_DataLinkTestRequest", ReplyAction="http://tempuri.org/IService2020DeviceWsHttp/I_DataLinkTestRequestResponse")]
        byte[] I_DataLinkTestRequest(int DataSizeBytes, ref int RetCode);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService2020DeviceWsHttp/I_GetCameraIds", ReplyAction="http://tempuri.org/IService2020DeviceWsHttp/I_GetCameraIdsResponse")]
        System.Guid[] I_GetCameraIds(ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService2020DeviceWsHttp/I_Command", ReplyAction="http://tempuri.org/IService2020DeviceWsHttp/I_CommandResponse")]
        byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode);
    }
}
