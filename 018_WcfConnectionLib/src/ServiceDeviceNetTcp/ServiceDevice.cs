namespace WcfConnectionLib.ServiceDeviceNetTcp {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceDeviceNetTcp.IService2020DeviceNetTcp", CallbackContract=typeof(WcfConnectionLib.ServiceDeviceNetTcp.IService2020DeviceNetTcpCallback))]
    public interface IService2020DeviceNetTcp {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService2020DeviceNetTcp/I_ConnectionStatus", ReplyAction="http://tempuri.org/IService2020DeviceNetTcp/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService2020DeviceNetTcp/I_DataLinkTestRequest", ReplyAction="http://tempuri.org/IService2020DeviceNetTcp/I_DataLinkTestRequestResponse")]
        byte[] I_DataLinkTestRequest(int DataSizeBytes, ref int RetCode);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService2020DeviceNetTcp/I_DataLinkTestStart", ReplyAction="http://tempuri.org/IService2020DeviceNetTcp/I_DataLinkTestStartResponse")]
        void I_DataLinkTestStart(int DataSizeBytes, ref int RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService2020DeviceNetTcp/I_DataLinkTestStop", ReplyAction="http://tempuri.org/IService2020DeviceNetTcp/I_DataLinkTestStopResponse")]
        void I_DataLinkTestStop();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService2020DeviceNetTcp/I_GetCameraIds", ReplyAction="http://tempuri.org/IService2020DeviceNetTcp/I_GetCameraIdsResponse")]
        System.Guid[] I_GetCameraIds(ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService2020DeviceNetTcp/I_Command", ReplyAction="http://tempuri.org/IService2020DeviceNetTcp/I_CommandResponse")]
        byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public interface IService2020DeviceNetTcpCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IService2020DeviceNetTcp/I_OnEventDataLink")]
        void I_OnEventDataLink(byte[] Data);
    }
}
