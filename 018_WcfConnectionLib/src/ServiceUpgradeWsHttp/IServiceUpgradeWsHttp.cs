namespace WcfConnectionLib.ServiceUpgradeWsHttp
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceUpgradeWsHttp.IServiceUpgradeWsHttp")]
    public interface IServiceUpgradeWsHttp {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeWsHttp/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServiceUpgradeWsHttp/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeWsHttp/I_Subscribe", ReplyAction="http://tempuri.org/IServiceUpgradeWsHttp/I_SubscribeResponse")]
        void I_Subscribe();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeWsHttp/I_Unsubscribe", ReplyAction="http://tempuri.org/IServiceUpgradeWsHttp/I_UnsubscribeResponse")]
        void I_Unsubscribe();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeWsHttp/I_GetEvents", ReplyAction="http://tempuri.org/IServiceUpgradeWsHttp/I_GetEventsResponse")]
        byte[] I_GetEvents();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeWsHttp/I_CreateFile", ReplyAction="http://tempuri.org/IServiceUpgradeWsHttp/I_CreateFileResponse")]
        System.Guid I_CreateFile(string _FilePath, string _FileName, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeWsHttp/I_TransferFile", ReplyAction="http://tempuri.org/IServiceUpgradeWsHttp/I_TransferFileResponse")]
        void I_TransferFile(System.Guid _Key, byte[] _FileData, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeWsHttp/I_CloseFile", ReplyAction="http://tempuri.org/IServiceUpgradeWsHttp/I_CloseFileResponse")]
        void I_CloseFile(System.Guid _Key, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeWsHttp/I_AbortFile", ReplyAction="http://tempuri.org/IServiceUpgradeWsHttp/I_AbortFileResponse")]
        void I_AbortFile(System.Guid _Key, ref int _RetCode);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeWsHttp/I_ExecuteFile", ReplyAction="http://tempuri.org/IServiceUpgradeWsHttp/I_ExecuteFileResponse")]
        int I_ExecuteFile(string _FilePath, string _FileName, string _CmndLineParam, bool _bMonitor, int _MonitorTimeout, ref int _RetCode);

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceUpgradeWsHttp/I_RebootEngine")]
        void I_RebootEngine();
    }
}
