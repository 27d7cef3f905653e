/*
 * Subscriber contract with the same operations as the named-pipe one, with callbacks through
 * IServiceNotifierEvents. Its one-way operations give no result, so only I_Initialize and
 * I_ConnectionStatus report status.
 */
using System.Net.Security;
using System.ServiceModel;
using ManagedVariant;
using System;

namespace WcfServiceNotifier
{
    [ServiceContract(CallbackContract = typeof(IServiceNotifierEvents))]
    public interface IServiceNotifierNetTcp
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
