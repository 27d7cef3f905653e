namespace WcfConnectionLib.ServiceClipCreate {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceClipCreate.IServiceClipCreate")]
    public interface IServiceClipCreate {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClipCreate/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServiceClipCreate/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClipCreate/I_Create", ReplyAction="http://tempuri.org/IServiceClipCreate/I_CreateResponse")]
        int I_Create(System.Guid _ClipArchiveId, byte[] _CreateRequest);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClipCreate/I_WriteImage", ReplyAction="http://tempuri.org/IServiceClipCreate/I_WriteImageResponse")]
        int I_WriteImage(byte[] _ByteArray);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClipCreate/I_WriteXmlValue", ReplyAction="http://tempuri.org/IServiceClipCreate/I_WriteXmlValueResponse")]
        int I_WriteXmlValue(string _Path, string _Tag, byte[] _ByteArray);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClipCreate/I_Complete", ReplyAction="http://tempuri.org/IServiceClipCreate/I_CompleteResponse")]
        int I_Complete(int _Status);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClipCreate/I_Command", ReplyAction="http://tempuri.org/IServiceClipCreate/I_CommandResponse")]
        byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode);
    }
}
