/*
 * A client proxy for the IServiceCloudView contract, built the same way as the other clients. The
 * constructors choose the configuration, address or binding through ClientBase, and each method
 * relays one operation to the channel and returns the service's reply unchanged.
 */
namespace WcfConnectionLib.ServiceCloudView {


    /// <summary>
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class ServiceCloudViewClient : System.ServiceModel.ClientBase<WcfConnectionLib.ServiceCloudView.IServiceCloudView>, WcfConnectionLib.ServiceCloudView.IServiceCloudView {
        /// <summary>
        /// </summary>
        public ServiceCloudViewClient() {
        }
        
        /// <summary>
        /// </summary>
        public ServiceCloudViewClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <summary>
        /// </summary>
        public ServiceCloudViewClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// </summary>
        public ServiceCloudViewClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// </summary>
        public ServiceCloudViewClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// </summary>
        public int I_ConnectionStatus() {
            // The call is made as soon as it is invoked, through base.Channel, with nothing added
            // on the client side.
            return base.Channel.I_ConnectionStatus();
        }
        
        /// <summary>
        /// </summary>
        public int I_Login(string _UserName, string _UserPassword, ref int _UserId) {
            // _UserId is passed by ref, so the id the service writes back is stored in the
            // caller's variable together with the returned int.
            return base.Channel.I_Login(_UserName, _UserPassword, ref _UserId);
        }
        
        /// <summary>
        /// </summary>
        public int I_Attach(int _UserId) {
            // A user id, such as one filled in by I_Login, is sent here without any check.
            return base.Channel.I_Attach(_UserId);
        }
        
        /// <summary>
        /// </summary>
        public int I_Logout(int _UserId) {
            return base.Channel.I_Logout(_UserId);
        }
        
        /// <summary>
        /// </summary>
        public System.Byte[] I_Command(int _CommandId, System.Byte[] _CommandRequest, ref int _RetCode) {
            // As with I_Login, _RetCode comes back by ref alongside the returned byte array.
            return base.Channel.I_Command(_CommandId, _CommandRequest, ref _RetCode);
        }
    }
}
