/*
 * Publisher contract: I_Initialize binds a notifier, then I_PostEvent hands it an event id and
 * payload. Every operation is request-reply.
 */
using _calnoTo;
using ManagedVariant;
using System;
using System.Net.Security;
using System.ServiceModel;

namespace WcfServiceNotifier
{
    [ServiceContract]
    public interface IServiceNotifierPostEvent
    {
        [OperationContract]
        int I_Initialize(Guid _Id);

        [OperationContract]
        int I_ConnectionStatus();

        [OperationContract]
        void I_PostEvent(Int32 EventId, byte[] EventData);
    }
}
