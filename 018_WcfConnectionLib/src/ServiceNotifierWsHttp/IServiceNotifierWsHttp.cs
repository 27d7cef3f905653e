namespace WcfConnectionLib.ServiceNotifierWsHttp
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceNotifierWsHttp.IServiceNotifierWsHttp")]
    public interface IServiceNotifierWsHttp {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceNotifierWsHttp/I_Initialize", ReplyAction="http://tempuri.org/IServiceNotifierWsHttp/I_InitializeResponse")]
        int I_Initialize(System.Guid _Id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceNotifierWsHttp/I_Subscribe")]
        void I_Subscribe();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceNotifierWsHttp/I_Unsubscribe")]
        void I_Unsubscribe();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceNotifierWsHttp/I_EventAdd")]
        void I_EventAdd(int EventId);

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceNotifierWsHttp/I_EventRemove")]
        void I_EventRemove(int EventId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceNotifierWsHttp/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServiceNotifierWsHttp/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceNotifierWsHttp/I_GetEvents", ReplyAction="http://tempuri.org/IServiceNotifierWsHttp/I_GetEventsResponse")]
        byte[] I_GetEvents();
    }
    
}
