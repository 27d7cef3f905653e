/*
 * Enums used by the camera messages: access status values, the command ids that each message
 * writes as field 0 and checks when reading, and camera types.
 */
namespace _calnoTo.Camera
{
    public enum enumCameraAccessStatus
    {
        /// <summary>
        /// The only negative member, so fields carrying this enum can hold -1.
        /// </summary>
        NotConfigured = -1,
        Unknown = 0,
        Accessible = 1,
        NotAccessible = 2
    }

    /// <summary>
    /// Values 0 to 28 name camera commands. Values 100 to 106 match the names of the image-source
    /// wrapper classes in CameraControl. Request and reply classes for the same command share one
    /// value.
    /// </summary>
    public enum enumCameraCommands
    {
        IdGet = 0,
        DisplayNameGet = 1,
        RemoteLensStatusGet = 2,
        RemoteLensInfoGet = 3,
        RemoteLensAdjustment = 4,
        RemoteLensMotorPosition = 5,
        ShutterRatesGet = 6,
        ShutterRateGet = 7,
        ShutterRateChange = 8,
        FixedFrameRatesGet = 9,
        FixedFrameRateGet = 10,
        FixedFrameRateChange = 11,
        GainGet = 12,
        GainChange = 13,
        ImageQualityGet = 14,
        ImageQualityChange = 15,
        ApproxBufferDurationGet = 16,
        MakeClip = 17,
        RegionOfInterestChange = 18,
        RegionOfInterestGet = 19,
        RegionOfInterestEstimate = 20,
        DimensionsGet = 21,
        GPIOEventGet = 22,
        GPIOEventChange = 23,
        AccessStatusGet = 24,
        FpgaPropertiesGet = 25,
        ImageSensorType = 26,
        CaptureStateGet = 27,
        DataPathStateGet = 28,
        PixelTypeGet = 100,
        MaxWidthGet = 101,
        MaxHeightGet = 102,
        MaxImageSizeGet = 103,
        BufferSizeByIdGet = 104,
        BufferSizeByTimeGet = 105,
        ImageIdForTime = 106
    }

    /// <summary>
    /// The values are sparse. A cast from Int32 can still produce unlisted numbers such as 5.
    /// </summary>
    public enum enumCameraType
    {
        Undefined = 0,
        Integrated = 4,
        DetachedUncompressed = 6,
        DetachedCompressed = 7,
        DetachedCompressedGold = 9
    }
}
