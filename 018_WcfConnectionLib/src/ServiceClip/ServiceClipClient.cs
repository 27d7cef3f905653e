#pragma warning disable 1591

namespace WcfConnectionLib.ServiceClip
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class ServiceClipClient : System.ServiceModel.ClientBase<IServiceClip>, IServiceClip
    {

        public ServiceClipClient()
        {
        }

        public ServiceClipClient(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }

        public ServiceClipClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServiceClipClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServiceClipClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public int I_ConnectionStatus()
        {
            return base.Channel.I_ConnectionStatus();
        }

        public int I_Initialize(System.Guid _Id)
        {
            return base.Channel.I_Initialize(_Id);
        }

        public byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode)
        {
            return base.Channel.I_Command(_CommandId, _CommandRequest, ref _RetCode);
        }

        public void I_BoundariesRequest(ref long _BoundaryUpper, ref long _BoundaryLower, ref bool _BoundaryWrapped, ref int _RetCode)
        {
            base.Channel.I_BoundariesRequest(ref _BoundaryUpper, ref _BoundaryLower, ref _BoundaryWrapped, ref _RetCode);
        }

        public byte[] I_ImageByOffset(int _Offset, int _NumImages, long _PrevImageId, ref int _RetCode)
        {
            return base.Channel.I_ImageByOffset(_Offset, _NumImages, _PrevImageId, ref _RetCode);
        }

        public byte[] I_ImageById(long _ImageId, ref int _RetCode)
        {
            return base.Channel.I_ImageById(_ImageId, ref _RetCode);
        }

        public byte[] I_ImageByTime(long _TimeStamp, long _PrevImageId, ref int _RetCode)
        {
            return base.Channel.I_ImageByTime(_TimeStamp, _PrevImageId, ref _RetCode);
        }

        public byte[] I_ImageUpper(ref int _RetCode)
        {
            return base.Channel.I_ImageUpper(ref _RetCode);
        }

        public byte[] I_ImageLower(int _Offset, int _NumImages, ref int _RetCode)
        {
            return base.Channel.I_ImageLower(_Offset, _NumImages, ref _RetCode);
        }
    }
}
#pragma warning restore 1591
