/*
 * WCF duplex contract for the clip archive service: a client calls I_Initialize to pick an
 * archive, then sends commands as opaque byte arrays through I_Command.
 */
using System;
using System.ServiceModel;

using _calnoTo.Diagnostics;

namespace WcfServiceClipArchive
{
    [ServiceContract(CallbackContract = typeof(ICallbackClipArchive))]
    public interface IServiceClipArchive
    {
        // COMMON support
        //---------------
        [OperationContract]
        int I_Initialize(Guid _ClipArchiveId);

        [OperationContract]
        int I_ConnectionStatus();

        // Command
        //--------
        [OperationContract]
        Byte[] I_Command(int _CommandId, Byte[] _CmndReqByteArray, ref int _RetCode);
    }
}
