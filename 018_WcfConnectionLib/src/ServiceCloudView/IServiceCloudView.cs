namespace WcfConnectionLib.ServiceCloudView {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceCloudView.IServiceCloudView")]
    public interface IServiceCloudView {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceCloudView/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServiceCloudView/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceCloudView/I_Login", ReplyAction="http://tempuri.org/IServiceCloudView/I_LoginResponse")]
        int I_Login(string _UserName, string _UserPassword, ref int _UserId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceCloudView/I_Attach", ReplyAction="http://tempuri.org/IServiceCloudView/I_AttachResponse")]
        int I_Attach(int _UserId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceCloudView/I_Logout", ReplyAction="http://tempuri.org/IServiceCloudView/I_LogoutResponse")]
        int I_Logout(int _UserId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceCloudView/I_Command", ReplyAction="http://tempuri.org/IServiceCloudView/I_CommandResponse")]
        byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode);
    }
}
