namespace WcfConnectionLib.ServiceCameraNetTcp {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceCameraNetTcp.IServicevelvaLixeraNetTcp", CallbackContract=typeof(WcfConnectionLib.ServiceCameraNetTcp.IServicevelvaLixeraNetTcpCallback))]
    public interface IServicevelvaLixeraNetTcp {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraNetTcp/I_ConnectionStatus", ReplyAction="http://tempuri.org/IServicevelvaLixeraNetTcp/I_ConnectionStatusResponse")]
        int I_ConnectionStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraNetTcp/I_Initialize", ReplyAction="http://tempuri.org/IServicevelvaLixeraNetTcp/I_InitializeResponse")]
        int I_Initialize(System.Guid _Id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraNetTcp/I_Command", ReplyAction="http://tempuri.org/IServicevelvaLixeraNetTcp/I_CommandResponse")]
        byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraNetTcp/I_LiveImageRequest", ReplyAction="http://tempuri.org/IServicevelvaLixeraNetTcp/I_LiveImageRequestResponse")]
        byte[] I_LiveImageRequest(ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraNetTcp/I_LiveImageStart", ReplyAction="http://tempuri.org/IServicevelvaLixeraNetTcp/I_LiveImageStartResponse")]
        void I_LiveImageStart(int _LiveFrameRate, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraNetTcp/I_LiveImageStop", ReplyAction="http://tempuri.org/IServicevelvaLixeraNetTcp/I_LiveImageStopResponse")]
        void I_LiveImageStop();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraNetTcp/I_BoundariesRequest", ReplyAction="http://tempuri.org/IServicevelvaLixeraNetTcp/I_BoundariesRequestResponse")]
        void I_BoundariesRequest(ref long _BoundaryUpper, ref long _BoundaryLower, ref bool _BoundaryWrapped, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraNetTcp/I_BoundariesStart", ReplyAction="http://tempuri.org/IServicevelvaLixeraNetTcp/I_BoundariesStartResponse")]
        void I_BoundariesStart(ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraNetTcp/I_BoundariesStop", ReplyAction="http://tempuri.org/IServicevelvaLixeraNetTcp/I_BoundariesStopResponse")]
        void I_BoundariesStop(ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraNetTcp/I_ImageByOffset", ReplyAction="http://tempuri.org/IServicevelvaLixeraNetTcp/I_ImageByOffsetResponse")]
        byte[] I_ImageByOffset(int _Offset, int _NumImages, long _PrevImageId, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraNetTcp/I_ImageByTime", ReplyAction="http://tempuri.org/IServicevelvaLixeraNetTcp/I_ImageByTimeResponse")]
        byte[] I_ImageByTime(long _TimeStamp, long _PrevImageId, ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraNetTcp/I_ImageUpper", ReplyAction="http://tempuri.org/IServicevelvaLixeraNetTcp/I_ImageUpperResponse")]
        byte[] I_ImageUpper(ref int _RetCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicevelvaLixeraNetTcp/I_ImageLower", ReplyAction="http://tempuri.org/IServicevelvaLixeraNetTcp/I_ImageLowerResponse")]
        byte[] I_ImageLower(int _Offset, int _NumImages, ref int _RetCode);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public interface IServicevelvaLixeraNetTcpCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServicevelvaLixeraNetTcp/I_OnEventLiveImage")]
        void I_OnEventLiveImage(byte[] _Image);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServicevelvaLixeraNetTcp/I_OnEventBoundaries")]
        void I_OnEventBoundaries(long _BoundaryUpper, long _BoundaryLower, bool _BoundaryWrapped);
    }
}
