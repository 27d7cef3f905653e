/*
 * Proxy that lets a client call a camera service over a duplex WCF channel while callbacks from
 * the service arrive on the object wrapped by the supplied InstanceContext. Every operation
 * forwards its arguments unchanged to base.Channel, which DuplexClientBase creates on first use,
 * so no method adds checks, retries or caching of its own. Results come back either as return
 * values or through ref parameters, which the reply overwrites in the caller's variables. One
 * instance holds one channel; once that channel faults, calls through it throw and a new client is
 * needed.
 */
namespace WcfConnectionLib.ServiceCameraNamedPipes {
    
    
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these one-line forwards instead of into
    /// them.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ServicevelvaLixeraNamedPipesClient : System.ServiceModel.DuplexClientBase<IServicevelvaLixeraNamedPipes>, IServicevelvaLixeraNamedPipes {
        
        /// <summary>
        /// With only the callback context, the endpoint for this contract is taken from the
        /// application's configuration, and construction throws if that configuration does not name
        /// exactly one such endpoint.
        /// </summary>
        public ServicevelvaLixeraNamedPipesClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public ServicevelvaLixeraNamedPipesClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        /// <summary>
        /// The address given here replaces only the address of the named configured endpoint;
        /// binding and behaviors still come from configuration.
        /// </summary>
        public ServicevelvaLixeraNamedPipesClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public ServicevelvaLixeraNamedPipesClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Builds the endpoint entirely from code, so no configuration entry is needed.
        /// </summary>
        public ServicevelvaLixeraNamedPipesClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public int I_ConnectionStatus() {
            return base.Channel.I_ConnectionStatus();
        }
        
        public int I_Initialize(System.Guid _Id) {
            return base.Channel.I_Initialize(_Id);
        }
        
        /// <summary>
        /// _RetCode is sent with the request and then replaced by the value in the reply, so after
        /// the call it holds the service's code, not what the caller passed.
        /// </summary>
        public byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode) {
            return base.Channel.I_Command(_CommandId, _CommandRequest, ref _RetCode);
        }
        
        public byte[] I_LiveImageRequest(ref int _RetCode) {
            return base.Channel.I_LiveImageRequest(ref _RetCode);
        }
        
        public void I_LiveImageStart(int _LiveFrameRate, ref int _RetCode) {
            base.Channel.I_LiveImageStart(_LiveFrameRate, ref _RetCode);
        }
        
        public void I_LiveImageStop() {
            base.Channel.I_LiveImageStop();
        }
        
        /// <summary>
        /// All four ref values are overwritten from the reply; _BoundaryWrapped arrives as its own
        /// flag and is not worked out here by comparing the two bounds.
        /// </summary>
        public void I_BoundariesRequest(ref long _BoundaryUpper, ref long _BoundaryLower, ref bool _BoundaryWrapped, ref int _RetCode) {
            base.Channel.I_BoundariesRequest(ref _BoundaryUpper, ref _BoundaryLower, ref _BoundaryWrapped, ref _RetCode);
        }
        
        public void I_BoundariesStart(ref int _RetCode) {
            base.Channel.I_BoundariesStart(ref _RetCode);
        }
        
        public void I_BoundariesStop(ref int _RetCode) {
            base.Channel.I_BoundariesStop(ref _RetCode);
        }
        
        public byte[] I_ImageByOffset(int _Offset, int _NumImages, long _PrevImageId, ref int _RetCode) {
            return base.Channel.I_ImageByOffset(_Offset, _NumImages, _PrevImageId, ref _RetCode);
        }
        
        public byte[] I_ImageByTime(long _TimeStamp, long _PrevImageId, ref int _RetCode) {
            return base.Channel.I_ImageByTime(_TimeStamp, _PrevImageId, ref _RetCode);
        }
        
        public byte[] I_ImageUpper(ref int _RetCode) {
            return base.Channel.I_ImageUpper(ref _RetCode);
        }
        
        public byte[] I_ImageLower(int _Offset, int _NumImages, ref int _RetCode) {
            return base.Channel.I_ImageLower(_Offset, _NumImages, ref _RetCode);
        }
    }
}
