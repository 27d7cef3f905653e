namespace WcfConnectionLib.ServiceNotifierDynamic
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceNotifierDynamic.IServiceNotifierDynamic")]
    public interface IServiceNotifierDynamic {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceNotifierDynamic/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServiceNotifierDynamic/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceNotifierDynamic/I_Create", ReplyAction="http://tempuri.org/IServiceNotifierDynamic/I_CreateResponse")]
        int I_Create(System.Guid _Id, bool _DiagEnable, double _DiagParentId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceNotifierDynamic/I_Release", ReplyAction="http://tempuri.org/IServiceNotifierDynamic/I_ReleaseResponse")]
        int I_Release();
    }
}
