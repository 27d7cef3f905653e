/*
 * Declares two WCF service contracts. In the user contract, login by name and password returns a
 * status and fills a ref Int32 user id, and attach and logout are keyed by an Int32 user id. The
 * share contract attaches by Guid. Both also offer a connection status query and a byte-array
 * command call.
 */
using System;
using System.ServiceModel;

namespace WcfServiceCloudView
{
    [ServiceContract] 
    public interface IServiceCloudView
    {
        [OperationContract]
        Int32 I_ConnectionStatus();

        [OperationContract]
        Int32 I_Login(String _UserName, String _UserPassword, ref Int32 _UserId);
        [OperationContract]
        Int32 I_Attach(Int32 _UserId);
        [OperationContract]
        Int32 I_Logout(Int32 _UserId);
        [OperationContract]
        Byte[] I_Command(Int32 _CommandId, Byte[] _CommandRequest, ref Int32 _RetCode);
    } // public interface IServiceCloudView

    [ServiceContract] 
    public interface IServiceCloudViewShare
    {
        [OperationContract]
        Int32 I_ConnectionStatus();

        [OperationContract]
        Int32 I_Attach(Guid _ShareId);
        [OperationContract]
        Byte[] I_Command(Int32 _CommandId, Byte[] _CommandRequest, ref Int32 _RetCode);
    } // public interface IServiceCloudViewShare
} // namespace WcfServiceCloudView
