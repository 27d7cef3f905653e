namespace WcfConnectionLib.ServiceConfigFile {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceConfigFile.IServiceConfigFile")]
    public interface IServiceConfigFile {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceConfigFile/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServiceConfigFile/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceConfigFile/I_Command", ReplyAction="http://tempuri.org/IServiceConfigFile/I_CommandResponse")]
        byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode);
    }
}
