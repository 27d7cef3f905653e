/*
 * Client for a notification service over a duplex WCF channel, letting the caller register a Guid,
 * subscribe or unsubscribe, and add or remove event ids of interest. Notifications arrive as calls
 * on the callback object held by the InstanceContext, over this client's own channel, so that
 * channel must stay open for them to be delivered. Each method here only forwards to base.Channel.
 */
namespace WcfConnectionLib.ServiceNotifierNetTcp {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ServiceNotifierNetTcpClient : System.ServiceModel.DuplexClientBase<IServiceNotifierNetTcp>, IServiceNotifierNetTcp {
        
        public ServiceNotifierNetTcpClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public ServiceNotifierNetTcpClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public ServiceNotifierNetTcpClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceNotifierNetTcpClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceNotifierNetTcpClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        /// <summary>
        /// Returns the service's int result as is; its meaning is decided by the service, not by
        /// this proxy.
        /// </summary>
        public int I_Initialize(System.Guid _Id) {
            return base.Channel.I_Initialize(_Id);
        }
        
        public void I_Subscribe() {
            base.Channel.I_Subscribe();
        }
        
        public void I_Unsubscribe() {
            base.Channel.I_Unsubscribe();
        }
        
        /// <summary>
        /// EventId is forwarded unvalidated, so duplicate or unknown ids reach the service
        /// unchanged.
        /// </summary>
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
