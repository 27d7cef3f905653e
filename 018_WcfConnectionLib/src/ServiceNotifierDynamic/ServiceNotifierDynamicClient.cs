/*
 * WCF client proxy for the dynamic notifier contract. Each contract method forwards to the channel
 * supplied by ClientBase. The constructors choose the endpoint from configuration, from
 * configuration plus an address, or from an explicit binding and address.
 */
namespace WcfConnectionLib.ServiceNotifierDynamic {
    
    
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class ServiceNotifierDynamicClient : System.ServiceModel.ClientBase<WcfConnectionLib.ServiceNotifierDynamic.IServiceNotifierDynamic>, WcfConnectionLib.ServiceNotifierDynamic.IServiceNotifierDynamic {
        
        public ServiceNotifierDynamicClient() {
        }
        
        public ServiceNotifierDynamicClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ServiceNotifierDynamicClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceNotifierDynamicClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceNotifierDynamicClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Sends the call unchanged and returns the service's integer status code.
        /// </summary>
        public int I_ConnectionStatus() {
            return base.Channel.I_ConnectionStatus();
        }
        
        /// <summary>
        /// Passes the id and diagnostic settings to the service and returns its result code.
        /// </summary>
        public int I_Create(System.Guid _Id, bool _DiagEnable, double _DiagParentId) {
            return base.Channel.I_Create(_Id, _DiagEnable, _DiagParentId);
        }
        
        /// <summary>
        /// Forwards the release request and returns the service's code.
        /// </summary>
        public int I_Release() {
            return base.Channel.I_Release();
        }
    }
}
