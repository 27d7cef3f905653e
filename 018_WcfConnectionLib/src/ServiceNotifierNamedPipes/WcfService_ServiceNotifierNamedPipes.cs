namespace WcfConnectionLib.ServiceNotifierNamedPipes
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceNotifierNamedPipes.IServiceNotifierNamedPipes", CallbackContract=typeof(IServiceNotifierNamedPipesCallback))]
    public interface IServiceNotifierNamedPipes {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceNotifierNamedPipes/I_Initialize", ReplyAction="http://tempuri.org/IServiceNotifierNamedPipes/I_InitializeResponse")]
        int I_Initialize(System.Guid _Id);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceNotifierNamedPipes/I_Subscribe")]
        void I_Subscribe();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceNotifierNamedPipes/I_Unsubscribe")]
        void I_Unsubscribe();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceNotifierNamedPipes/I_EventAdd")]
        void I_EventAdd(int EventId);

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceNotifierNamedPipes/I_EventRemove")]
        void I_EventRemove(int EventId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceNotifierNamedPipes/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServiceNotifierNamedPipes/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public interface IServiceNotifierNamedPipesCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceNotifierNamedPipes/I_OnEventPosted")]
        void I_OnEventPosted(int EventId, byte[] Event);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceNotifierNamedPipes/I_OnWatchDog")]
        void I_OnWatchDog();
    }
    
}
