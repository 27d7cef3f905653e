namespace WcfConnectionLib.ServiceClip {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceClip.IServiceClip")]
    public interface IServiceClip {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClip/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServiceClip/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClip/I_Initialize", ReplyAction="http://tempuri.org/IServiceClip/I_InitializeResponse")]
        int I_Initialize(System.Guid _Id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClip/I_Command", ReplyAction="http://tempuri.org/IServiceClip/I_CommandResponse")]
        byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClip/I_BoundariesRequest", ReplyAction="http://tempuri.org/IServiceClip/I_BoundariesRequestResponse")]
        void I_BoundariesRequest(ref long _BoundaryUpper, ref long _BoundaryLower, ref bool _BoundaryWrapped, ref int _RetCode);        

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClip/I_ImageByOffset", ReplyAction="http://tempuri.org/IServiceClip/I_ImageByOffsetResponse")]
        byte[] I_ImageByOffset(int _Offset, int _NumImages, long _PrevImageId, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClip/I_ImageById", ReplyAction="http://tempuri.org/IServiceClip/I_ImageByIdResponse")]
        byte[] I_ImageById(long _ImageId, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClip/I_ImageByTime", ReplyAction="http://tempuri.org/IServiceClip/I_ImageByTimeResponse")]
        byte[] I_ImageByTime(long _TimeStamp, long _PrevImageId, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClip/I_ImageUpper", ReplyAction="http://tempuri.org/IServiceClip/I_ImageUpperResponse")]
        byte[] I_ImageUpper(ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceClip/I_ImageLower", ReplyAction="http://tempuri.org/IServiceClip/I_ImageLowerResponse")]
        byte[] I_ImageLower(int _Offset, int _NumImages, ref int _RetCode);
    }
}
