namespace WcfConnectionLib.ServiceClipArchive {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceClipArchive.IServiceClipArchive")]
    public interface IServiceClipArchive {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClipArchive/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServiceClipArchive/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClipArchive/I_Initialize", ReplyAction="http://tempuri.org/IServiceClipArchive/I_InitializeResponse")]
        int I_Initialize(System.Guid _Id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClipArchive/I_Command", ReplyAction="http://tempuri.org/IServiceClipArchive/I_CommandResponse")]
        byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode);
    }
}
