/*
 * Client for a device service reached over a duplex WCF channel, exposing status, a data-link
 * test, a lookup of camera Guids and a generic byte-array command. Each method hands its arguments
 * straight to base.Channel and returns whatever the reply carries, with RetCode values overwritten
 * from that reply. Callbacks from the service are delivered to the object inside the
 * InstanceContext given to the constructor, so that object must stay usable while this client is
 * open.
 */
namespace WcfConnectionLib.ServiceDeviceNetTcp {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public class Service2020DeviceNetTcpClient : System.ServiceModel.DuplexClientBase<IService2020DeviceNetTcp>, IService2020DeviceNetTcp {
        
        /// <summary>
        /// Without an endpoint name or binding, WCF picks this contract's endpoint from
        /// configuration.
        /// </summary>
        public Service2020DeviceNetTcpClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public Service2020DeviceNetTcpClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public Service2020DeviceNetTcpClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public Service2020DeviceNetTcpClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public Service2020DeviceNetTcpClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public int I_ConnectionStatus() {
            return base.Channel.I_ConnectionStatus();
        }
        
        /// <summary>
        /// Only DataSizeBytes travels to the service; the returned bytes and RetCode both come from
        /// its reply.
        /// </summary>
        public byte[] I_DataLinkTestRequest(int DataSizeBytes, ref int RetCode) {
            return base.Channel.I_DataLinkTestRequest(DataSizeBytes, ref RetCode);
        }
        
        public void I_DataLinkTestStart(int DataSizeBytes, ref int RetCode) {
            base.Channel.I_DataLinkTestStart(DataSizeBytes, ref RetCode);
        }
        
        public void I_DataLinkTestStop() {
            base.Channel.I_DataLinkTestStop();
        }
        
        /// <summary>
        /// The array comes from the reply; its length is set by the service and is not checked
        /// here.
        /// </summary>
        public System.Guid[] I_GetCameraIds(ref int _RetCode) {
            return base.Channel.I_GetCameraIds(ref _RetCode);
        }
        
        /// <summary>
        /// _CommandRequest is passed through as is, so an empty or null array reaches the service
        /// unchanged.
        /// </summary>
        public byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode) {
            return base.Channel.I_Command(_CommandId, _CommandRequest, ref _RetCode);
        }
    }
}
