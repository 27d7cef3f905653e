using System;

namespace WcfConnectionLib.ServiceNotifierWsHttp
{
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
	public class ServiceNotifierWsHttpClient : System.ServiceModel.ClientBase<IServiceNotifierWsHttp>, IServiceNotifierWsHttp
	{
		
		public ServiceNotifierWsHttpClient()
		{
		}
		
		public ServiceNotifierWsHttpClient(string endpointConfigurationName) : 
				base(endpointConfigurationName)
		{
		}
		
		public ServiceNotifierWsHttpClient(string endpointConfigurationName, string remoteAddress) : 
				base(endpointConfigurationName, remoteAddress)
		{
		}
		
		public ServiceNotifierWsHttpClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
				base(endpointConfigurationName, remoteAddress)
		{
		}
		
		public ServiceNotifierWsHttpClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
				base(binding, remoteAddress)
		{
		}
		
		public int I_Initialize(System.Guid _Id)
		{
			return base.Channel.I_Initialize(_Id);
		}
		
		public void I_Subscribe()
		{
			base.Channel.I_Subscribe();
		}
		
		public void I_Unsubscribe()
		{
			base.Channel.I_Unsubscribe();
		}
		
		public void I_EventAdd(int EventId)
		{
			base.Channel.I_EventAdd(EventId);
		}
		
		public void I_EventRemove(int EventId)
		{
			base.Channel.I_EventRemove(EventId);
		}
		
		public int I_ConnectionStatus()
		{
			return base.Channel.I_ConnectionStatus();
		}
		
		public byte[] I_GetEvents()
		{
			return base.Channel.I_GetEvents();
		}
	}
}


namespace WcfConnectionLib.ServiceNotifierPostEvent
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ServiceNotifierPostEventClient : System.ServiceModel.ClientBase<IServiceNotifierPostEvent>, IServiceNotifierPostEvent
    {
        
        public ServiceNotifierPostEventClient()
        {
        }
        
        public ServiceNotifierPostEventClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public ServiceNotifierPostEventClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public ServiceNotifierPostEventClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public ServiceNotifierPostEventClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        public int I_Initialize(System.Guid _Id)
        {
            return base.Channel.I_Initialize(_Id);
        }
		
        public int I_ConnectionStatus()
        {
            return base.Channel.I_ConnectionStatus();
        }
		
        public void I_PostEvent(int EventId, byte[] EventData)
        {
            base.Channel.I_PostEvent(EventId, EventData);
        }
    }
}


namespace WcfConnectionLib.ServiceDeviceWsHttp
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class Service2020DeviceWsHttpClient : System.ServiceModel.ClientBase<IService2020DeviceWsHttp>, IService2020DeviceWsHttp
    {
        
        public Service2020DeviceWsHttpClient()
        {
        }
        
        public Service2020DeviceWsHttpClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public Service2020DeviceWsHttpClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public Service2020DeviceWsHttpClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public Service2020DeviceWsHttpClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        public int I_ConnectionStatus()
        {
            return base.Channel.I_ConnectionStatus();
        }
        
        public byte[] I_DataLinkTestRequest(int DataSizeBytes, ref int RetCode)
        {
            return base.Channel.I_DataLinkTestRequest(DataSizeBytes, ref RetCode);
        }
        
        public System.Guid[] I_GetCameraIds(ref int _RetCode)
        {
            return base.Channel.I_GetCameraIds(ref _RetCode);
        }
        
        public byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode)
        {
            return base.Channel.I_Command(_CommandId, _CommandRequest, ref _RetCode);
        }
    }
}
