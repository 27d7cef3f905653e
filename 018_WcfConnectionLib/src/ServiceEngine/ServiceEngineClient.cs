namespace WcfConnectionLib.ServiceEngine {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class ServiceEngineClient : System.ServiceModel.ClientBase<IServiceEngine>, IServiceEngine {
        
        public ServiceEngineClient() {
        }
        
        public ServiceEngineClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ServiceEngineClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceEngineClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceEngineClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public int I_ConnectionStatus() {
            return base.Channel.I_ConnectionStatus();
        }
        
        public int I_ConnectionAdd(string _ComputerName, string _IPAddress, string _Id) {
            return base.Channel.I_ConnectionAdd(_ComputerName, _IPAddress, _Id);
        }
        
        public byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode) {
            return base.Channel.I_Command(_CommandId, _CommandRequest, ref _RetCode);
        }
    }
}
