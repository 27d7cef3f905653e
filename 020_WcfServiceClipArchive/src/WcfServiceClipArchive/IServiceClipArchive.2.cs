/*
 * Declares a WCF service contract for an archive session: a connection status query, an initialize
 * call taking a Guid, and a byte-array command with a ref result code.
 */
using System;
using System.ServiceModel;

namespace WcfServiceClipArchive
{
    [ServiceContract] 
    public interface IServiceClipArchive
    {
        [OperationContract]
        Int32 I_ConnectionStatus();

        [OperationContract]
        Int32 I_Initialize(Guid _Id); // must call

        [OperationContract]
        Byte[] I_Command(Int32 _CommandId, Byte[] _CommandRequest, ref Int32 _RetCode);
    } // public interface IServiceClipArchive
} // namespace WcfServiceClipArchive
