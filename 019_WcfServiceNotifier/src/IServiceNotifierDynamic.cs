/*
 * Request-reply contract for a notifier's lifetime: I_Create looks up or creates a notifier by id
 * and references it, and I_Release drops that reference.
 */
using _calnoTo;
using ManagedVariant;
using System;
using System.Net.Security;
using System.ServiceModel;

namespace WcfServiceNotifier
{
    [ServiceContract]
    public interface IServiceNotifierDynamic
    {
        [OperationContract]
        int I_ConnectionStatus();

        // Notifier
        [OperationContract]
        int I_Create(Guid _Id, bool _DiagEnable, double _DiagParentId);

        [OperationContract]
        int I_Release();
    }
}
