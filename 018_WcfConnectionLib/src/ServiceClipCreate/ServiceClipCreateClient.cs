/*
 * A client proxy for the IServiceClipCreate contract. Its constructors pass an endpoint
 * configuration name, an address or an explicit binding to ClientBase, and each method forwards
 * its arguments unchanged to the channel and returns what the service returns.
 */
namespace WcfConnectionLib.ServiceClipCreate {


    /// <summary>
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class ServiceClipCreateClient : System.ServiceModel.ClientBase<WcfConnectionLib.ServiceClipCreate.IServiceClipCreate>, WcfConnectionLib.ServiceClipCreate.IServiceClipCreate {
        /// <summary>
        /// </summary>
        public ServiceClipCreateClient() {
        }
        
        /// <summary>
        /// </summary>
        public ServiceClipCreateClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <summary>
        /// </summary>
        public ServiceClipCreateClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// </summary>
        public ServiceClipCreateClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// </summary>
        public ServiceClipCreateClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// </summary>
        public int I_ConnectionStatus() {
            // Every method here calls through base.Channel, so the client must be able to open a
            // channel to its endpoint; a communication failure shows up as an exception from the
            // call.
            return base.Channel.I_ConnectionStatus();
        }
        
        /// <summary>
        /// </summary>
        public int I_Create(System.Guid _ClipArchiveId, System.Byte[] _CreateRequest) {
            // The Guid and the request bytes go to the service as they are, with no check or copy
            // here.
            return base.Channel.I_Create(_ClipArchiveId, _CreateRequest);
        }
        
        /// <summary>
        /// </summary>
        public int I_WriteImage(System.Byte[] _ByteArray) {
            // The returned int is the service's own result; this class gives it no meaning.
            return base.Channel.I_WriteImage(_ByteArray);
        }
        
        /// <summary>
        /// </summary>
        public int I_WriteXmlValue(string _Path, string _Tag, System.Byte[] _ByteArray) {
            return base.Channel.I_WriteXmlValue(_Path, _Tag, _ByteArray);
        }
        
        /// <summary>
        /// </summary>
        public int I_Complete(int _Status) {
            // _Status is forwarded as is, and the service's reply is returned.
            return base.Channel.I_Complete(_Status);
        }
        
        /// <summary>
        /// </summary>
        public System.Byte[] I_Command(int _CommandId, System.Byte[] _CommandRequest, ref int _RetCode) {
            // _RetCode is passed by ref through the channel, so a value the service writes comes
            // back in the caller's variable along with the returned bytes.
            return base.Channel.I_Command(_CommandId, _CommandRequest, ref _RetCode);
        }
    }
}
