/*
 * Subscriber contract without a callback contract, so nothing can be pushed through it. The only
 * way to receive data is the request-reply I_GetEvents, which returns a byte array.
 */
using System.Net.Security;
using System.ServiceModel;
using ManagedVariant;
using System;

namespace WcfServiceNotifier
{
    [ServiceContract]
    public interface IServiceNotifierWsHttp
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

        [OperationContract]
        byte[] I_GetEvents();
    }
}
