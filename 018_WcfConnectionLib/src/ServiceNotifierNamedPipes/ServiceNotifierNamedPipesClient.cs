namespace WcfConnectionLib.ServiceNotifierNamedPipes {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class ServiceNotifierNamedPipesClient : System.ServiceModel.DuplexClientBase<IServiceNotifierNamedPipes>, IServiceNotifierNamedPipes {
        
        public ServiceNotifierNamedPipesClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public ServiceNotifierNamedPipesClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public ServiceNotifierNamedPipesClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceNotifierNamedPipesClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceNotifierNamedPipesClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public int I_Initialize(System.Guid _Id) {
            return base.Channel.I_Initialize(_Id);
        }
        
        public void I_Subscribe() {
            base.Channel.I_Subscribe();
        }
        
        public void I_Unsubscribe() {
            base.Channel.I_Unsubscribe();
        }
        
        public void I_EventAdd(int EventId) {
            base.Channel.I_EventAdd(EventId);
        }
        
        public void I_EventRemove(int EventId) {
            base.Channel.I_EventRemove(EventId);
        }
        
        public int I_ConnectionStatus() {
            return base.Channel.I_ConnectionStatus();
        }
    }
}
