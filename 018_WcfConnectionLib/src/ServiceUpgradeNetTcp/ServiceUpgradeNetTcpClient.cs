/*
 * Client proxy for a duplex WCF service: each method forwards its arguments unchanged through the
 * channel that DuplexClientBase builds and returns whatever the service sends back. Calls from the
 * service to the client go to the object wrapped by the InstanceContext given to every
 * constructor. I_CreateFile returns a Guid, and I_TransferFile, I_CloseFile and I_AbortFile each
 * take a Guid key.
 */
namespace WcfConnectionLib.ServiceUpgradeNetTcp {
    /// <summary>
    /// Provides the client method invocations for <see cref="IServiceUpgradeNetTcp"/>.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ServiceUpgradeNetTcpClient : System.ServiceModel.DuplexClientBase<IServiceUpgradeNetTcp>, IServiceUpgradeNetTcp {
        /// <summary>
        /// Binds using the default endpoint from configuration for this contract.
        /// </summary>
        public ServiceUpgradeNetTcpClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public ServiceUpgradeNetTcpClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        /// <summary>
        /// The remoteAddress string overrides the address in the named endpoint configuration.
        /// </summary>
        public ServiceUpgradeNetTcpClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceUpgradeNetTcpClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Builds the endpoint in code from the given binding and address, without reading
        /// configuration.
        /// </summary>
        public ServiceUpgradeNetTcpClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }

        /// <summary>
        /// Each call goes through base.Channel. If that channel has faulted, the call throws
        /// instead of returning a value.
        /// </summary>
        public int I_ConnectionStatus() {
            return base.Channel.I_ConnectionStatus();
        }

        public void I_Subscribe() {
            base.Channel.I_Subscribe();
        }

        public void I_Unsubscribe() {
            base.Channel.I_Unsubscribe();
        }

        /// <summary>
        /// Because _RetCode is passed by ref, the service's value is written back into the caller's
        /// variable when the call returns.
        /// </summary>
        public System.Guid I_CreateFile(string _FilePath, string _FileName, ref int _RetCode) {
            return base.Channel.I_CreateFile(_FilePath, _FileName, ref _RetCode);
        }

        public void I_TransferFile(System.Guid _Key, byte[] _FileData, ref int _RetCode) {
            base.Channel.I_TransferFile(_Key, _FileData, ref _RetCode);
        }

        public void I_CloseFile(System.Guid _Key, ref int _RetCode) {
            base.Channel.I_CloseFile(_Key, ref _RetCode);
        }

        public void I_AbortFile(System.Guid _Key, ref int _RetCode) {
            base.Channel.I_AbortFile(_Key, ref _RetCode);
        }

        /// <summary>
        /// Both the returned int and _RetCode are filled in by the service.
        /// </summary>
        public int I_ExecuteFile(string _FilePath, string _FileName, string _CmndLineParam, bool _bMonitor, int _MonitorTimeout, ref int _RetCode) {
            return base.Channel.I_ExecuteFile(_FilePath, _FileName, _CmndLineParam, _bMonitor, _MonitorTimeout, ref _RetCode);
        }

        public void I_RebootEngine() {
            base.Channel.I_RebootEngine();
        }
    }
}
