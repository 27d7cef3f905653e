namespace WcfConnectionLib.ServiceNotifierNetTcp
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceNotifierNetTcp.IServiceNotifierNetTcp", CallbackContract=typeof(IServiceNotifierNetTcpCallback))]
    public interface IServiceNotifierNetTcp {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceNotifierNetTcp/I_Initialize", ReplyAction="http://tempuri.org/IServiceNotifierNetTcp/I_InitializeResponse")]
        int I_Initialize(System.Guid _Id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceNotifierNetTcp/I_Subscribe")]
        void I_Subscribe();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceNotifierNetTcp/I_Unsubscribe")]
        void I_Unsubscribe();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceNotifierNetTcp/I_EventAdd")]
        void I_EventAdd(int EventId);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceNotifierNetTcp/I_EventRemove")]
        void I_EventRemove(int EventId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceNotifierNetTcp/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServiceNotifierNetTcp/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public interface IServiceNotifierNetTcpCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceNotifierNetTcp/I_OnEventPosted")]
        void I_OnEventPosted(int EventId, byte[] Event);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceNotifierNetTcp/I_OnWatchDog")]
        void I_OnWatchDog();
    }
    
}
