namespace WcfConnectionLib.ServiceCameraWsHttp {
    using System;


    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class ServicevelvaLixeraWsHttpClient : System.ServiceModel.ClientBase<IServicevelvaLixeraWsHttp>, IServicevelvaLixeraWsHttp {
        
        public ServicevelvaLixeraWsHttpClient() {
        }
        
        public ServicevelvaLixeraWsHttpClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ServicevelvaLixeraWsHttpClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServicevelvaLixeraWsHttpClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServicevelvaLixeraWsHttpClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public int I_ConnectionStatus() {
            return base.Channel.I_ConnectionStatus();
        }
        
        public int I_Initialize(System.Guid _Id) {
            return base.Channel.I_Initialize(_Id);
        }
        
        public byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode) {
            return base.Channel.I_Command(_CommandId, _CommandRequest, ref _RetCode);
        }
        
        public byte[] I_LiveImageRequest(ref int _RetCode) {
            return base.Channel.I_LiveImageRequest(ref _RetCode);
        }
        
        public void I_LiveImageStart(int _LiveFrameRate, ref int _RetCode) {
            base.Channel.I_LiveImageStart(_LiveFrameRate, ref _RetCode);
        }
        
        public void I_LiveImageStop() {
            base.Channel.I_LiveImageStop();
        }
        
        public void I_BoundariesRequest(ref long _BoundaryUpper, ref long _BoundaryLower, ref bool _BoundaryWrapped, ref int _RetCode) {
            base.Channel.I_BoundariesRequest(ref _BoundaryUpper, ref _BoundaryLower, ref _BoundaryWrapped, ref _RetCode);
        }
        
        public void I_BoundariesStart(ref int _RetCode) {
            base.Channel.I_BoundariesStart(ref _RetCode);
        }
        
        public void I_BoundariesStop(ref int _RetCode) {
            base.Channel.I_BoundariesStop(ref _RetCode);
        }
        
        public byte[] I_ImageByOffset(int _Offset, int _NumImages, long _PrevImageId, ref int _RetCode) {
            return base.Channel.I_ImageByOffset(_Offset, _NumImages, _PrevImageId, ref _RetCode);
        }
        
        public byte[] I_ImageByTime(long _TimeStamp, long _PrevImageId, ref int _RetCode) {
            return base.Channel.I_ImageByTime(_TimeStamp, _PrevImageId, ref _RetCode);
        }
        
        public byte[] I_ImageUpper(ref int _RetCode) {
            return base.Channel.I_ImageUpper(ref _RetCode);
        }
        
        public byte[] I_ImageLower(int _Offset, int _NumImages, ref int _RetCode) {
            return base.Channel.I_ImageLower(_Offset, _NumImages, ref _RetCode);
        }
    }
}
