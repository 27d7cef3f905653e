/*
 * Declares the contracts for a clip image source: creating, opening, closing and checking its
 * connection, reading images and segment sizes by id, time or offset, writing image batches,
 * getting and setting XML values by path and tag, and running a reformat. Every operation except
 * the reformat status query reports its outcome as a ReturnCodes.enumRetCodes value, and data
 * comes back through out parameters.
 */
using System.Runtime.InteropServices;
using ManagedVariant;
using _calnoTo;

namespace ClipAccessApi
{
    // Delegates
    public delegate void ReformatCompleteEventHandler(object _Sender, Clip.ReformatCompleteEventArgs _Event);
    public delegate void ReformatPercentCompleteEventHandler(object _Sender, Clip.ReformatPercentCompleteEventArgs _Event);

    public interface IAccessImage
    {
        // Methods
        ReturnCodes.enumRetCodes IAI_SourceCreate(Clip.CLIP_Create _ClipCreate);
        ReturnCodes.enumRetCodes IAI_SourceOpen(Clip.CLIP_Open _ClipOpen);
        ReturnCodes.enumRetCodes IAI_SourceConnectionStatus();
        ReturnCodes.enumRetCodes IAI_SourceClose();
    }

    public interface IClipXml
    {
        // Methods
        ReturnCodes.enumRetCodes IXML_GetValue(string sPath, string sTag, out Variant vValue);
        ReturnCodes.enumRetCodes IXML_SetValue(string sPath, string sTag, Variant vValue);
    }

    public interface IReadImage
    {
        // Methods
        ReturnCodes.enumRetCodes IRI_BoundariesRequest(out long BoundaryLower, out long BoundaryUpper, out bool BufferWrapped);
        ReturnCodes.enumRetCodes IRI_GetImageIdForTime(long _Time, long _LastImageId, out long _ImageId);
        ReturnCodes.enumRetCodes IRI_GetSegmentSizeById(long BeginImageId, long EndImageId, out uint NumFrames, out ulong SizeOnDisk);
        ReturnCodes.enumRetCodes IRI_GetSegmentSizeByTime(long BeginTime, long EndTime, out uint NumFrames, out ulong SizeOnDisk);
        /// <summary>
        /// The caller supplies the request buffer as a byte array, and the number of bytes actually
        /// filled comes back through the out parameter.
        /// </summary>
        ReturnCodes.enumRetCodes IRI_ImageRequestById(long _ImageId, byte[] _lpSRVarRequestList, out uint _lpdwBytesUsed);
        ReturnCodes.enumRetCodes IRI_ImageRequestByOffset(int Offset, int NumImages, long LastImageId, uint DataFlag, byte[] lpSRVarRequestList, out uint lpdwBytesUsed);
        ReturnCodes.enumRetCodes IRI_ImageRequestByTime(long RequestedTimestamp, long LastImageId, uint DataFlag, byte[] lpSRVarRequestList, out uint lpdwBytesUsed);
        ReturnCodes.enumRetCodes IRI_ImageRequestLower(uint DataFlag, byte[] lpSRVarRequestList, out uint lpdwBytesUsed);
        ReturnCodes.enumRetCodes IRI_ImageRequestUpper(uint DataFlag, byte[] lpSRVarRequestList, out uint lpdwBytesUsed);
        ReturnCodes.enumRetCodes IRI_PropertiesGet(out Images.enumPixelFormat _PixelType, out int _MaxWidth, out int _MaxHeight, out uint MaxImageSize, out long FileSize, out uint MaxImageIndex);
    }

    public interface IReformat
    {
        // Methods
        ReturnCodes.enumRetCodes IReformat_Abort();
        ReturnCodes.enumRetCodes IReformat_ConvertTimeStamp(double _Timestamp, out ulong _ConverteTimestamp);
        ReturnCodes.enumRetCodes IReformat_Init(Clip.CLIP_Reformat _ClipReformat);
        /// <summary>
        /// U1 marshals the bool as a single byte, not the default four-byte Win32 BOOL.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool IReformat_IsReformatting();
        ReturnCodes.enumRetCodes IReformat_Start();
    }

    public interface IWriteImage
    {
        // Methods
        ReturnCodes.enumRetCodes IWI_WriteImage(Images.MultiBufferImage2020 ImageList);
    }

    /// <summary>
    /// Members are listed out of numeric order. The real events run from SrcInit = 0 to Exit = 5,
    /// so NumEvents = 6 equals their count.
    /// </summary>
    internal enum enumReformatEvents
    {
        Abort = 3,
        Complete = 4,
        DestInit = 1,
        DestTransfer = 2,
        Exit = 5,
        NumEvents = 6,
        SrcInit = 0
    }
}
