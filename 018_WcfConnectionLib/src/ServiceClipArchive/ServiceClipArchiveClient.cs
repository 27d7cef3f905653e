namespace WcfConnectionLib.ServiceClipArchive {
    using System;


    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class ServiceClipArchiveClient : System.ServiceModel.ClientBase<IServiceClipArchive>, IServiceClipArchive {
        
        public ServiceClipArchiveClient() {
        }
        
        public ServiceClipArchiveClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ServiceClipArchiveClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceClipArchiveClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceClipArchiveClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public int I_ConnectionStatus() {
            return base.Channel.I_ConnectionStatus();
        }
        
        public int I_Initialize(System.Guid _Id) {
            return base.Channel.I_Initialize(_Id);
        }
        
        public byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode) {
            return base.Channel.I_Command(_CommandId, _CommandRequest, ref _RetCode);
        }
    }
}
