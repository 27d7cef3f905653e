namespace WcfConnectionLib.ServiceUpgradePostEvent
{
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceUpgradePostEvent.IServiceUpgradePostEvent")]
    public interface IServiceUpgradePostEvent {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradePostEvent/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServiceUpgradePostEvent/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradePostEvent/I_ProcessMonitor", ReplyAction="http://tempuri.org/IServiceUpgradePostEvent/I_ProcessMonitorResponse")]
        void I_ProcessMonitor(int _Id, int _TimeoutSec, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceUpgradePostEvent/I_ProcessStatus", ReplyAction="http://tempuri.org/IServiceUpgradePostEvent/I_ProcessStatusResponse")]
        void I_ProcessStatus(int _Id, string _Step, string _Status, int _Progress, ref int _RetCode);
    }
}
