/*
 * One-way callbacks the server pushes to subscribed clients: posted event data, and watchdog calls
 * when no events arrive.
 */
using _calnoTo;
using System;
using System.ServiceModel;

namespace WcfServiceNotifier
{
    [ServiceContract]
    public interface IServiceNotifierEvents
    {
        [OperationContract(IsOneWay = true)]
        void I_OnEventPosted(Int32 EventId, byte[] Event);

        [OperationContract(IsOneWay = true)]
        void I_OnWatchDog();
    }
}
