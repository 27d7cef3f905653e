/*
 * Declares a WCF service contract for reading images from a clip. After a Guid-keyed initialize
 * call, images can be fetched by offset, image id, timestamp, or from the upper or lower end. Each
 * image call returns a byte array and reports its status through a ref Int32 result code.
 */
using System;
using System.ServiceModel;

namespace WcfServiceClip
{
    [ServiceContract] 
    public interface IServiceClip
    {
        [OperationContract]
        Int32 I_ConnectionStatus();

        [OperationContract]
        Int32 I_Initialize(Guid _Id); // must call
        [OperationContract]
        Byte[] I_Command(Int32 _CommandId, Byte[] _CommandRequest, ref Int32 _RetCode);
        /// <summary>
        /// Returns nothing directly: the upper and lower boundaries come back as Int64 values, with
        /// a flag for whether the range has wrapped, all through ref parameters.
        /// </summary>
        [OperationContract]
        void I_BoundariesRequest(ref Int64 _BoundaryUpper, ref Int64 _BoundaryLower, ref Boolean _BoundaryWrapped, ref Int32 _RetCode);
        [OperationContract]
        Byte[] I_ImageByOffset(Int32 _Offset, Int32 _NumImages, Int64 _PrevImageId, ref Int32 _RetCode);
        [OperationContract]
        Byte[] I_ImageById(Int64 _ImageId, ref Int32 _RetCode);
        [OperationContract]
        Byte[] I_ImageByTime(Int64 _TimeStamp, Int64 _PrevImageId, ref Int32 _RetCode);
        [OperationContract]
        Byte[] I_ImageUpper(ref Int32 _RetCode);
        [OperationContract]
        Byte[] I_ImageLower(Int32 _Offset, Int32 _NumImages, ref Int32 _RetCode);
    } // public interface IServiceClip
} // namespace WcfServiceClip
