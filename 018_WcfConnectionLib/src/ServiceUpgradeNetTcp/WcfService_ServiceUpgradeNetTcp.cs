namespace WcfConnectionLib.ServiceUpgradeNetTcp
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceUpgradeNetTcp.IServiceUpgradeNetTcp", CallbackContract=typeof(IServiceUpgradeNetTcpCallback))]
    public interface IServiceUpgradeNetTcp {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeNetTcp/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServiceUpgradeNetTcp/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeNetTcp/I_Subscribe", ReplyAction="http://tempuri.org/IServiceUpgradeNetTcp/I_SubscribeResponse")]
        void I_Subscribe();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeNetTcp/I_Unsubscribe", ReplyAction="http://tempuri.org/IServiceUpgradeNetTcp/I_UnsubscribeResponse")]
        void I_Unsubscribe();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeNetTcp/I_CreateFile", ReplyAction="http://tempuri.org/IServiceUpgradeNetTcp/I_CreateFileResponse")]
        System.Guid I_CreateFile(string _FilePath, string _FileName, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeNetTcp/I_TransferFile", ReplyAction="http://tempuri.org/IServiceUpgradeNetTcp/I_TransferFileResponse")]
        void I_TransferFile(System.Guid _Key, byte[] _FileData, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeNetTcp/I_CloseFile", ReplyAction="http://tempuri.org/IServiceUpgradeNetTcp/I_CloseFileResponse")]
        void I_CloseFile(System.Guid _Key, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeNetTcp/I_AbortFile", ReplyAction="http://tempuri.org/IServiceUpgradeNetTcp/I_AbortFileResponse")]
        void I_AbortFile(System.Guid _Key, ref int _RetCode);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradeNetTcp/I_ExecuteFile", ReplyAction="http://tempuri.org/IServiceUpgradeNetTcp/I_ExecuteFileResponse")]
        int I_ExecuteFile(string _FilePath, string _FileName, string _CmndLineParam, bool _bMonitor, int _MonitorTimeout, ref int _RetCode);

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceUpgradeNetTcp/I_RebootEngine")]
        void I_RebootEngine();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public interface IServiceUpgradeNetTcpCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceUpgradeNetTcp/I_OnEventPosted")]
        void I_OnEventPosted(int EventId, byte[] Event);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceUpgradeNetTcp/I_OnWatchDog")]
        void I_OnWatchDog();
    }
}
