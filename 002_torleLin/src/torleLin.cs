/*
 * Declares the contracts for sources that a client connects to, along with the event delegate
 * types and two small enums that go with them. ISrcConnection supplies connect, disconnect, access
 * and connection status, and status events. ISrcClip builds on it for listing, checking out,
 * moving, copying, deleting and acknowledging clips and for reporting disk usage. The cloud and
 * local variants add upload or download, import and, for local only, zip export with progress
 * events. ISrcImages also extends ISrcConnection and reads buffered images by time, id or offset
 * and cuts clips from time ranges. Most methods report their outcome as an integer code instead of
 * throwing.
 */
using System;
using _calnoTo;
using _calnoTo.WcfConnection;
using _calnoTo.ClipArchive;
using _calnoTo.Clip;
using _calnoTo.ReturnCodes;
using _calnoTo.Images;
using System.ServiceModel;
using System.Xml.Serialization;
using WcfConnectionLib;
using NetworkAdapterApi;

namespace _torleLin
{
    /// <summary>
    /// Exposes only a Guid identity, so any source can be keyed or compared without knowing its
    /// concrete kind.
    /// </summary>
    public interface ISrcBase
    {
        Guid Id { get; }
    }

    /// <summary>
    /// Every delegate here pairs the sender with one specific event-args type, so a handler gets
    /// strongly typed data without casting.
    /// </summary>
    public delegate void AccessStatusEventHandler(object Sender, EventArgsAccessStatus e);
    public delegate void ApproxBufferDurationChangeEventHandler(object Sender, EventArgsApproxBufferDurationChange e);
    public delegate void BoundariesEventHandler(object Sender, EventArgsBoundaries e);
    public delegate void CaptureStateChangeEventHandler(object Sender, EventArgsCaptureStateChange e);
    public delegate void ClipCommentChangeEventHandler(object Sender, EventArgsClipCommentChange e);
    public delegate void ClipCompleteEventHandler(object Sender, EventArgsClipComplete e);
    public delegate void ClipDeleteEventHandler(object Sender, EventArgsClipDelete e);
    public delegate void ClipFoldersChangeHandler(object Sender, EventArgsClipFoldersChange e);
    public delegate void ClipGroupCommentChangeEventHandler(object Sender, EventArgsClipGroupCommentChange e);
    public delegate void ClipMoveEventHandler(object Sender, EventArgsClipMove e);
    public delegate void ClipNewAcknowledgeHandler(object Sender, EventArgsClipNewAcknowledge e);
    public delegate void ClipNewCountChangeHandler(object Sender, EventArgsClipNewCountChange e);
    public delegate void ClipNewEventHandler(object Sender, EventArgsClipNew e);
    public delegate void ClipPercentCompleteEventHandler(object Sender, EventArgsClipPercentComplete e);
    /// <summary>
    /// With no access modifier these delegate types are internal, so only code in the same assembly
    /// can declare or raise events of them; the same holds for the other unmarked delegates below.
    /// </summary>
    delegate void ClipsInitCompleteEventHandler(object Sender, EventArgsClipsInit e);
    delegate void ClipsInitPendingEventHandler(object Sender, EventArgsClipsInit e);
    public delegate void CloudViewLoginStatusEventHandler(object Sender, EventArgsCloudViewLoginStatus e);
    public delegate void CloudViewShareNewHandler(object Sender, EventArgsCloudViewShareNew e);
    public delegate void CloudViewShareRemovedHandler(object Sender, EventArgsCloudViewShareRemoved e);
    public delegate void CloudViewShareUserPermissionChangeEventHandler(object Sender, EventArgsCloudViewShareUserPermissionChange e);
    public delegate void CloudViewShareUsersAddedEventHandler(object Sender, EventArgsCloudViewShareUsersAdded e);
    public delegate void CombinedFrameRatesChangeEventHandler(object Sender, EventArgsCombinedFrameRatesChange e);
    public delegate void ConnectionCountChangedEventHandler(object Sender, EventArgsEngineConnectionCountChanged e);
    public delegate void ConnectionStatusChangedEventHandler(object Sender, EventArgsConnectionStatusChanged e);
    public delegate void DataLinkTestEventHandler(object Sender, EventArgsDataLinkTest e);
    public delegate void DataLinkTestFailureEventHandler(object Sender, EventArgsDataLinkTestFailure e);
    public delegate void DataPathStateChangeEventHandler(object Sender, EventArgsDataPathStateChange e);
    delegate void DiscoverResponseMsgEventHandler(object Sender, EventArgsDiscoverResponseMsg e);
    public delegate void DiskSpaceUsedChangedHandler(object Sender, EventArgsDiskSpaceUsedChange e);
    delegate void EngineInitializedEventHandler(object Sender, EventArgsEngineInitialized e);
    public delegate void EngineNewEventHandler(object Sender, EventArgsEngineNew e);
    public delegate void ExportClipsZipFileAddPercentHandler(object Sender, EventArgsExportClipsZipFileAddPercent e);
    public delegate void ExportClipsZipFileAddStatusHandler(object Sender, EventArgsExportClipsZipFileAddStatus e);
    public delegate void ExportClipsZipFileCopyPercentHandler(object Sender, EventArgsExportClipsZipFileCopyPercent e);
    public delegate void ExportClipsZipFileCopyStatusHandler(object Sender, EventArgsExportClipsZipFileCopyStatus e);
    public delegate void ExportClipsZipFileStatusHandler(object Sender, EventArgsExportClipsZipFileStatus e);
    public delegate void FixedFrameRateChangeEventHandler(object Sender, EventArgsFixedFrameRateChange e);
    public delegate void GPIOChangeEventHandler(object Sender, EventArgsGpioChange e);
    public delegate void GainChangeEventHandler(object Sender, EventArgsGainChange e);
    public delegate void ImageQualityChangeEventHandler(object Sender, EventArgsImageQualityChange e);
    public delegate void LiveImageEventHandler(object Sender, EventArgsLiveImage e);
    public delegate void LiveImageRateChangeEventHandler(object Sender, EventArgsLiveImageRateChange e);
    delegate void LocalAccessibleChangeEventHandler(object Sender, EventArgsNetworkAdapter e);
    public delegate void NetworkAdapterAccessStatusEventHandler(object Sender, EventArgsNetworkAdapterAccessStatus e);
    public delegate void NetworkAdapterAddedEventHandler(object Sender, EventArgsNetworkAdapterAdded e);
    public delegate void NetworkAdapterConnectedChangedEventHandler(object Sender, EventArgsNetworkAdapter e);
    public delegate void NetworkAdapterDiscoverStatusEventHandler(object Sender, EventArgsNetworkAdapterDiscoverStatus e);
    public delegate void NetworkAdapterRemovedEventHandler(object Sender, EventArgsNetworkAdapter e);
    public delegate void NetworkAvailabilityChangeEventHandler(object Sender, EventArgsNetworkAvailabilityChange e);
    public delegate void NewCameraEventHandler(object Sender, EventArgsNewCamera e);
    public delegate void ProcessCompleteEventHandler(object Sender, EventArgsProcessComplete e);
    public delegate void ProcessStartedEventHandler(object Sender, EventArgsProcessStarted e);
    public delegate void ProcessStatusEventHandler(object Sender, EventArgsProcessStatus e);
    public delegate void RegionOfInterestChangeEventHandler(object Sender, EventArgsRegionOfInterestChange e);
    public delegate void RegionOfInterestEstimateEventHandler(object Sender, EventArgsRegionOfInterestEstimate e);
    public delegate void RemoteAccessStatusChangeEventHandler(object Sender, EventArgsRemoteAccessStatusChange e);
    public delegate void RemoteLensMotorPositionEventHandler(object Sender, EventArgsRemoteLensMotorPosition e);
    public delegate void RemoteLensMotorStatusEventHandler(object Sender, EventArgsRemoteLensMotorStatus e);
    public delegate void RemoteLensStatusEventHandler(object Sender, EventArgsRemoteLensStatus e);
    public delegate void RemoveCameraEventHandler(object Sender, EventArgsRemoveCamera e);
    delegate void RemoveNetworkAdapterEventHandler(object Sender, EventArgsRemoveNetworkAdapter e);
    delegate void ServiceConnectionStatusChangedEventHandler(object Sender, EventArgsConnectionStatusChanged e);
    public delegate void ShutterRateChangeEventHandler(object Sender, EventArgsShutterRateChange e);
    public delegate void ShutterRateMinChangeEventHandler(object Sender, EventArgsShutterRateMinChange e);

    /// <summary>
    /// Values are millisecond counts, so casting gives the wait length directly:
    /// (int)enumFindTimeout.ThreeSec is 3000. Infinite is -1, the same value .NET uses for an
    /// unbounded wait.
    /// </summary>
    public enum enumFindTimeout : int
    {
        Infinite = -1,
        OneSec = 1000,
        TwoSec = 2000,
        ThreeSec = 3000,
        FourSec = 4000,
        FiveSec = 5000
    }

    /// <summary>
    /// As an int enum, any integer can be cast to it, so values other than Stop (-1) and Max (25)
    /// can still be passed even though they have no name.
    /// </summary>
    public enum enumLiveImageRequests : int
    {
        Stop = -1,
        Max = 25
    }

    public interface ISrcConnection
    {
        /// <summary>
        /// The result comes back twice: the Boolean return value and a detailed code written
        /// through the ref parameter. Because the parameter is ref, the caller must initialize the
        /// variable before the call.
        /// </summary>
        Boolean Connect(ref enumRetCodes _RetCode);
        void Disconnect();

        /// <summary>
        /// Both the access state and the connection state are available as a full enum and as a
        /// Boolean shortcut, so callers can branch on either.
        /// </summary>
        enumWcfAccessStatus AccessStatus { get; }
        Boolean IsAccessible { get; }

        enumWcfConnectionStatus ConnectionStatus { get; }
        Boolean IsConnectionAllowed { get; }
        Boolean IsConnected { get; }

        String ComputerName { get; }

        /// <summary>
        /// These status events let callers react to changes instead of polling AccessStatus and
        /// ConnectionStatus.
        /// </summary>
        event AccessStatusEventHandler OnAccessStatusHandler;
        event ConnectionStatusChangedEventHandler OnConnectionStatusChangedHandler;
    }

    public interface ISrcClip : ISrcConnection
    {
        /// <summary>
        /// GetClip returns a key through an out parameter. ReleaseClip takes a clip id together
        /// with a key of the same type.
        /// </summary>
        Guid[] GetClipIds();
        Clip GetClip(Guid _RequestedClipId, out Guid _Key);
        void ReleaseClip(Guid _ClipId, Guid _Key);

        //clips
        Int32 ClipMove(Guid _FolderId, Guid[] _ClipIDs);
        /// <summary>
        /// Unlike move and delete, which take arrays of ids, copy takes a full Clip object and
        /// works on a single clip.
        /// </summary>
        Int32 ClipCopy(Clip _Clip, Guid _FolderId, Guid _GroupId);
        Int32 ClipDelete(Guid[] _ClipIDs);
        Int32 ClipAbort(Guid _ClipId);
        Int32 ClipNewAcknowledge(Guid[] _ClipIDs);
        Int32 FoldersUpdate(Guid _ClientId, String _Folders);

        Int32 DataLinkTestStart(int _ImageSize, Boolean _FindOptimal);
        Int32 DataLinkTestStop();

        /// <summary>
        /// This has the same shape as ISrcBase.Id, but ISrcClip does not extend ISrcBase. A class
        /// implementing both interfaces can satisfy both with one public Guid Id property.
        /// </summary>
        Guid Id { get; }
        enumSrcClipType SrcClipType { get; }
        String Folders { get; }
        UInt64 DiskSpaceAvailable { get; }
        UInt64 DiskSpaceClipsUsed { get; }
        UInt64 NewClipCount { get; }

        /// <summary>
        /// These events cover the clip lifecycle (new, progress, complete, comment, move, delete)
        /// plus folder, disk-usage and data-link-test changes, so clients can mirror the source's
        /// state.
        /// </summary>
        event ClipNewEventHandler OnClipNewHandler;
        event ClipNewCountChangeHandler OnClipNewCountChangeHandler;
        event ClipPercentCompleteEventHandler OnClipPercentCompleteHandler;
        event ClipCompleteEventHandler OnClipCompleteHandler;
        event ClipCommentChangeEventHandler OnClipCommentChangeHandler;
        event ClipGroupCommentChangeEventHandler OnClipGroupCommentChangeHandler;
        event ClipMoveEventHandler OnClipMoveHandler;
        event ClipDeleteEventHandler OnClipDeleteHandler;
        event ClipFoldersChangeHandler OnClipFoldersChangeHandler;
        event DiskSpaceUsedChangedHandler OnDiskSpaceUsedHandler;
        event DataLinkTestEventHandler OnDataLinkTestHandler;
    }

    public interface ISrcClipCloud : ISrcClip, ISrcConnection
    {
        /// <summary>
        /// The parameters here run group then folder, while ClipCopy takes folder then group. Both
        /// are Guids, so swapping them still compiles.
        /// </summary>
        Int32 ClipUpload(Clip _Clip, Guid _GroupId, Guid _FolderId);
        /// <summary>
        /// This signature is identical to ISrcClipLocal.ClipImport, so a class implementing both
        /// interfaces can satisfy both with one public method.
        /// </summary>
        Int32 ClipImport(String _ClipName, enumClipType _ClipType, Int64 _MarkerTime, String _Comment,
                                Guid _GroupId, String _GroupComment, Guid _FolderId);
    }

    public interface ISrcClipLocal : ISrcClip, ISrcConnection
    {
        Int32 ClipDownload(Clip _Clip, Guid _GroupId, Guid _FolderId);
        Int32 ClipImport(String _ClipName, enumClipType _ClipType, Int64 _MarkerTime, String _Comment,
                                Guid _GroupId, String _GroupComment, Guid _FolderId);
        /// <summary>
        /// The key is passed by ref, so the caller must supply an initialized Guid, and the
        /// implementation may write a new value back.
        /// </summary>
        Int32 ClipsExport(String _ExportPath, String _ExportFileName, System.Guid[] _ClipIds, ref Guid _Key);

        /// <summary>
        /// These events report the export as a whole and, separately, the adding and copying
        /// stages, each with its own status and percent notifications.
        /// </summary>
        event ExportClipsZipFileStatusHandler OnExportClipsZipFileStatusHandler;
        event ExportClipsZipFileAddStatusHandler OnExportClipsZipFileAddStatusHandler;
        event ExportClipsZipFileAddPercentHandler OnExportClipsZipFileAddPercentHandler;
        event ExportClipsZipFileCopyStatusHandler OnExportClipsZipFileCopyStatusHandler;
        event ExportClipsZipFileCopyPercentHandler OnExportClipsZipFileCopyPercentHandler;
    }

    public interface ISrcImages : ISrcConnection
    {
        /// <summary>
        /// All three results come back through ref parameters: the upper and lower boundaries and
        /// whether the range has wrapped. The Int32 return carries only the status code.
        /// </summary>
        Int32 BoundariesRequest(ref Int64 _BoundaryUpper, ref Int64 _BoundaryLower, ref Boolean _BoundaryWrapped);
        /// <summary>
        /// The previous image id goes along with the timestamp. The status code is written through
        /// the ref parameter, not returned.
        /// </summary>
        BufferImage2020 ImageByTime(Int64 _TimeStamp, Int64 _PrevImageId, ref Int32 _RetCode);
        BufferImage2020 ImageById(Int64 _ImageId, ref Int32 _RetCode);
        /// <summary>
        /// This is the only read here that returns a multi-image container; it asks for _NumImages
        /// images starting at _Offset.
        /// </summary>
        MultiBufferImage2020 ImageByOffset(Int32 _Offset, Int32 _NumImages, Int64 _PrevImageId, ref Int32 _RetCode);
        BufferImage2020 ImageUpper(ref Int32 _RetCode);
        BufferImage2020 ImageLower(Int32 _Offset, Int32 _NumImages, ref Int32 _RetCode);

        /// <summary>
        /// The clip is cut by begin and end time, with a marker time, and placed in the given group
        /// and folder. The return value is a status code.
        /// </summary>
        int MakeClip(Int64 _BeginTime, Int64 _EndTime, Int64 _MarkerTime, Guid _GroupId, Guid _FolderId);
        /// <summary>
        /// Because the size and count are out parameters, every implementation must assign both
        /// before returning, even on failure. The ById and ByTime forms differ only in how the
        /// range is given.
        /// </summary>
        int GetDataSizeById(Int64 _BeginId,Int64 _EndId,out UInt64 _DataSize, out UInt32 _ImageCnt);
        int GetDataSizeByTime(Int64 _BeginTime, Int64 _EndTime, out UInt64 _DataSize, out UInt32 _ImageCnt);
        /// <summary>
        /// This resolves a timestamp to an image id through an out parameter. It takes a previous
        /// image id as ImageByTime does.
        /// </summary>
        int GetImageIdForTime(Int64 _Time, Int64 _PrevImageId, out Int64 _ImageId);
    }
}
