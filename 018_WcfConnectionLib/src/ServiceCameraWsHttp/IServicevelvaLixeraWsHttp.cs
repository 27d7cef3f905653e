namespace WcfConnectionLib.ServiceCameraWsHttp {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceCameraWsHttp.IServicevelvaLixeraWsHttp")]
    public interface IServicevelvaLixeraWsHttp {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraWsHttp/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServicevelvaLixeraWsHttp/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraWsHttp/I_Initialize", ReplyAction="http://tempuri.org/IServicevelvaLixeraWsHttp/I_InitializeResponse")]
        int I_Initialize(System.Guid _Id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraWsHttp/I_Command", ReplyAction="http://tempuri.org/IServicevelvaLixeraWsHttp/I_CommandResponse")]
        byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraWsHttp/I_LiveImageRequest", ReplyAction="http://tempuri.org/IServicevelvaLixeraWsHttp/I_LiveImageRequestResponse")]
        byte[] I_LiveImageRequest(ref int _RetCode);
                
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraWsHttp/I_LiveImageStart", ReplyAction="http://tempuri.org/IServicevelvaLixeraWsHttp/I_LiveImageStartResponse")]
        void I_LiveImageStart(int _LiveFrameRate, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraWsHttp/I_LiveImageStop", ReplyAction="http://tempuri.org/IServicevelvaLixeraWsHttp/I_LiveImageStopResponse")]
        void I_LiveImageStop();
                
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraWsHttp/I_BoundariesRequest", ReplyAction="http://tempuri.org/IServicevelvaLixeraWsHttp/I_BoundariesRequestResponse")]
        void I_BoundariesRequest(ref long _BoundaryUpper, ref long _BoundaryLower, ref bool _BoundaryWrapped, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraWsHttp/I_BoundariesStart", ReplyAction="http://tempuri.org/IServicevelvaLixeraWsHttp/I_BoundariesStartResponse")]
        void I_BoundariesStart(ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraWsHttp/I_BoundariesStop", ReplyAction="http://tempuri.org/IServicevelvaLixeraWsHttp/I_BoundariesStopResponse")]
        void I_BoundariesStop(ref int _RetCode);
                
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraWsHttp/I_ImageByOffset", ReplyAction="http://tempuri.org/IServicevelvaLixeraWsHttp/I_ImageByOffsetResponse")]
        byte[] I_ImageByOffset(int _Offset, int _NumImages, long _PrevImageId, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraWsHttp/I_ImageByTime", ReplyAction="http://tempuri.org/IServicevelvaLixeraWsHttp/I_ImageByTimeResponse")]
        byte[] I_ImageByTime(long _TimeStamp, long _PrevImageId, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraWsHttp/I_ImageUpper", ReplyAction="http://tempuri.org/IServicevelvaLixeraWsHttp/I_ImageUpperResponse")]
        byte[] I_ImageUpper(ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraWsHttp/I_ImageLower", ReplyAction="http://tempuri.org/IServicevelvaLixeraWsHttp/I_ImageLowerResponse")]
        byte[] I_ImageLower(int _Offset, int _NumImages, ref int _RetCode);
    }
}
