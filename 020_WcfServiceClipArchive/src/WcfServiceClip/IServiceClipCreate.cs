/*
 * Declares a WCF service contract for writing a clip. It covers creating against an archive Guid
 * with a request payload, writing images and tagged XML values as byte arrays, and completing with
 * a status, each returning an Int32.
 */
using System;
using System.ServiceModel;

namespace WcfServiceClip
{
    [ServiceContract] 
    public interface IServiceClipCreate
    {
        [OperationContract]
        Int32 I_ConnectionStatus();

        [OperationContract]
        Int32 I_Create(Guid _ClipArchiveId, Byte[] _CreateRequest);
        [OperationContract]
        Int32 I_WriteImage(Byte[] _ByteArray);
        [OperationContract]
        Int32 I_WriteXmlValue(String _Path, String _Tag, Byte[] _ByteArray);
        [OperationContract]
        Int32 I_Complete(Int32 _Status);
        [OperationContract]
        Byte[] I_Command(Int32 _CommandId, Byte[] _CommandRequest, ref Int32 _RetCode);
    } // public interface IServiceClipCreate
} // namespace WcfServiceClip
