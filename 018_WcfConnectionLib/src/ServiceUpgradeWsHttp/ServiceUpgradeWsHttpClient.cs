namespace WcfConnectionLib.ServiceUpgradeWsHttp {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class ServiceUpgradeWsHttpClient : System.ServiceModel.ClientBase<IServiceUpgradeWsHttp>, IServiceUpgradeWsHttp {
        
        public ServiceUpgradeWsHttpClient() {
        }
        
        public ServiceUpgradeWsHttpClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ServiceUpgradeWsHttpClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceUpgradeWsHttpClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceUpgradeWsHttpClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public int I_ConnectionStatus() {
            return base.Channel.I_ConnectionStatus();
        }
        
        public void I_Subscribe() {
            base.Channel.I_Subscribe();
        }
        
        public void I_Unsubscribe() {
            base.Channel.I_Unsubscribe();
        }
        
        public byte[] I_GetEvents() {
            return base.Channel.I_GetEvents();
        }
        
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
        
        public int I_ExecuteFile(string _FilePath, string _FileName, string _CmndLineParam, bool _bMonitor, int _MonitorTimeout, ref int _RetCode) {
            return base.Channel.I_ExecuteFile(_FilePath, _FileName, _CmndLineParam, _bMonitor, _MonitorTimeout, ref _RetCode);
        }
        
        public void I_RebootEngine() {
            base.Channel.I_RebootEngine();
        }
    }
}
