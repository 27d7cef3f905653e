namespace WcfConnectionLib.ServiceCloudViewShare {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceCloudViewShare.IServiceCloudViewShare")]
    public interface IServiceCloudViewShare {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceCloudViewShare/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServiceCloudViewShare/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceCloudViewShare/I_Attach", ReplyAction="http://tempuri.org/IServiceCloudViewShare/I_AttachResponse")]
        int I_Attach(System.Guid _ShareId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceCloudViewShare/I_Command", ReplyAction="http://tempuri.org/IServiceCloudViewShare/I_CommandResponse")]
        byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode);
    }
}
