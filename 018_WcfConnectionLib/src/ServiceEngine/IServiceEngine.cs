namespace WcfConnectionLib.ServiceEngine
{
    using System;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceEngine.IServiceEngine")]
    public interface IServiceEngine {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceEngine/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServiceEngine/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceEngine/I_ConnectionAdd", ReplyAction="http://tempuri.org/IServiceEngine/I_ConnectionAddResponse")]
        int I_ConnectionAdd(string _ComputerName, string _IPAddress, string _Id);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceEngine/I_Command", ReplyAction="http://tempuri.org/IServiceEngine/I_CommandResponse")]
        byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode);
    }
    
}
