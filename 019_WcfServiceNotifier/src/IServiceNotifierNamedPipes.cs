/*
 * Session contract for a subscribing client: I_Initialize binds a notifier, I_Subscribe starts
 * callbacks on IServiceNotifierEvents, and I_EventAdd and I_EventRemove choose the event ids
 * forwarded. One-way calls return nothing.
 */
using _calnoTo;
using ManagedVariant;
using System.Net.Security;
using System.ServiceModel;
using System;

namespace WcfServiceNotifier
{
    [ServiceContract(CallbackContract = typeof(IServiceNotifierEvents))]
    public interface IServiceNotifierNamedPipes
    {
        [OperationContract]
        int I_Initialize(Guid _Id);

        [OperationContract(IsOneWay = true)]
        void I_Subscribe();

        [OperationContract(IsOneWay = true)]
        void I_Unsubscribe();

        [OperationContract(IsOneWay = true)]
        void I_EventAdd(Int32 EventId);

        [OperationContract(IsOneWay = true)]
        void I_EventRemove(Int32 EventId);

        [OperationContract]
        int I_ConnectionStatus();
    }
}
