namespace WcfConnectionLib.ServiceNotifierPostEvent
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceNotifierPostEvent.IServiceNotifierPostEvent")]
    public interface IServiceNotifierPostEvent {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceNotifierPostEvent/I_Initialize", ReplyAction="http://tempuri.org/IServiceNotifierPostEvent/I_InitializeResponse")]
        int I_Initialize(System.Guid _Id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceNotifierPostEvent/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServiceNotifierPostEvent/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceNotifierPostEvent/I_PostEvent", ReplyAction="http://tempuri.org/IServiceNotifierPostEvent/I_PostEventResponse")]
        void I_PostEvent(int EventId, byte[] EventData);
    }
}
