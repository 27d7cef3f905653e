/*
 * Declares the shared vocabulary of the program as plain enums and data-only structs, one
 * namespace per subsystem: command ids, status and error codes, bit-flag sets, hardware register
 * addresses and service message size limits. Nothing here runs; the types only fix names, numbers
 * and field layouts. Several enums mirror each other numerically, so changing one value without
 * its twins leaves them out of step. These include the 100-106 image commands, the 4 and 5 engine
 * and config types, and the 700000 and 800000 size limits. The default of any enum is 0, which
 * names Disabled rather than Unknown in enumROIEnable, and no member at all in enums that start
 * above 0, such as enumDiscoverPorts.
 */
namespace _calnoTo.Camera
{
	using System;
	using ManagedVariant;

	#region Enumerations

	/// <summary>
	/// Values skip 2, so casting 2 gives a value that Enum.IsDefined rejects and that ToString
	/// prints as a bare number.
	/// </summary>
	public enum enumCompressionMode
	{
		Disabled = 0,
		Bayer = 1,
		Monochrome = 3
	}

	/// <summary>
	/// Integrated and Remote are 4 and 5, the same numbers as in enumGlobalRegisterFields and
	/// enumEngineTypes, so a cast between these enums keeps the number.
	/// </summary>
	public enum enumConfigType
	{
		Unknown = 0,
		Integrated = 4,
		Remote = 5
	}

	public enum enumImageSensorType
	{
		Undefined = 0,
		Micron = 1,
		LupaMono = 2,
		LupaColor = 3
	}

	/// <summary>
	/// Unknown is -1, so a new field or default(enumROIEnable) reads Disabled, not Unknown; a "not
	/// yet read" state has to be assigned explicitly.
	/// </summary>
	public enum enumROIEnable
	{
		Unknown = -1,
		Disabled = 0,
		Enabled = 1
	}

	/// <summary>
	/// Undefined is -1, so the default value 0 reads Ready.
	/// </summary>
	public enum enumRemoteLensDeviceStatus
	{
		Undefined = -1,
		Ready = 0,
		CommunicationError = 1,
		WrongVersion = 2,
		NotReady = 3,
		NumItems = 5
	}

	public enum enumRemoteLensDirection
	{
		ClockWise = 0,
		CounterClockWise = 1
	}

	public enum enumRemoteLensDump
	{
		Disabled = 0,
		Enabled = 1
	}

	/// <summary>
	/// As with enumROIEnable, the default value 0 is Disabled, not Unknown.
	/// </summary>
	public enum enumRemoteLensEnable
	{
		Unknown = -1,
		Disabled = 0,
		Enabled = 1
	}

	public enum enumRemoteLensManufacturer
	{
		Undefined = -1,
		Olympus = 0,
		Panasonic = 2
	}

	public enum enumRemoteLensMotor
	{
		Iris = 0,
		Focus = 1,
		Zoom = 2
	}

	/// <summary>
	/// Undefined is -1, so a default value reads Free.
	/// </summary>
	public enum enumRemoteLensMotorStatus
	{
		Undefined = -1,
		Free = 0,
		ClockWiseEnd = 1,
		CounterClockWiseEnd = 2,
		RunClockWise = 3,
		RunCounterClockWise = 4,
		NotAvailable = 5,
		NotAvailableManual = 6,
		Error = 7,
		ExternalSwitchInManual = 8
	}

	public enum enumRemoteLensOlympusModel
	{
		Undefined = -1,
		Zuiko_M_12_50 = 4112
	}

	public enum enumRemoteLensPanasonicModel
	{
		Undefined = -1,
		Lumix_G_Vario_45_175 = 4115,
		Lumix_G_Vario_14_42 = 4116,
		Lumix_G_Vario_35_100 = 4119,
		Lumix_DG_Asph = 4129
	}

	public enum enumRemoteLensSpeed
	{
		Stop = 0,
		Slow = 1,
		Medium = 2,
		Fast = 3
	}

	public enum enumWhiteBalanceEnable
	{
		Disabled = 0,
		Enabled = 1
	}

	#endregion
}

namespace _calnoTo.Clip
{
	using System;
	using ManagedVariant;

	#region Structures

	/// <summary>
	/// Value type holding strings and an array by reference: copying a ClipInfo copies the
	/// DefaultImage reference, so writing into one copy's array changes what the other copy sees. A
	/// default instance has null strings and a null array.
	/// </summary>
	public struct ClipInfo
	{
		public string FullFileName;
		public Guid Id;
		public enumClipType Type;
		public Int64 MarkerTime;
		public string OriginalLocation;
		public string Comment;
		public enumClipStatus Status;
		public Int32 PercentComplete;
		public _calnoTo.Images.enumPixelFormat PixelType;
		public Int32 MaxWidth;
		public Int32 MaxHeight;
		public UInt32 MaxImageSize;
		public Int64 Size;
		public Guid GroupId;
		public string GroupComment;
		public Guid FolderId;
		public bool New;
		public byte[] DefaultImage;
	}

	/// <summary>
	/// Uses an Int32 id, an Int32 type and unsigned 64-bit size and timestamp where ClipInfo uses
	/// Guid, enumClipType and Int64. Converting Size above Int64.MaxValue therefore overflows, and
	/// a Type outside 0-2 casts to an unnamed enumClipType.
	/// </summary>
	public struct LegacyClipInfo
	{
		public Int32 Id;
		public string FileName;
		public Int32 Type;
		public string Comment;
		public UInt64 Size;
		public UInt64 Timestamp;
	}

	#endregion

	#region Enumerations

	/// <summary>
	/// Ids 0-12 are clip-specific, while 100-106 repeat enumCommonImageSourceCommands number for
	/// number. ImageIdForTime here is ImageIdForTimeGet there, both 106. The two sets must stay
	/// aligned, and new clip commands must avoid 100-106.
	/// </summary>
	public enum enumClipCommands
	{
		IdGet = 0,
		TypeGet = 1,
		LocationGet = 2,
		MarkerTimeGet = 3,
		CommentGet = 4,
		CommentChange = 5,
		Delete = 6,
		MakeClip = 7,
		SizeGet = 8,
		GroupCommentChange = 9,
		NewAcknowledge = 10,
		NewAcknowledgeShare = 11,
		Close = 12,
		PixelTypeGet = 100,
		MaxWidthGet = 101,
		MaxHeightGet = 102,
		MaxImageSizeGet = 103,
		BufferSizeByIdGet = 104,
		BufferSizeByTimeGet = 105,
		ImageIdForTime = 106
	}

	/// <summary>
	/// Powers of two, so they combine without overlap: OpenExisting | OpenWrite is 3, and adding
	/// NoFlushBuffers gives 7. None is 0, so HasFlag(None) is always true.
	/// </summary>
	public enum enumClipFlags
	{
		None = 0,
		OpenExisting = 1,
		OpenWrite = 2,
		NoFlushBuffers = 4
	}

	public enum enumClipImageSource
	{
		Camera = 0,
		Clip = 1
	}

	public enum enumClipReformatStatus
	{
		Start = 0,
		Optimize = 1,
		Complete = 2,
		Error = 3
	}

	/// <summary>
	/// Negative values are the three errors and 0 is Unknown; the positive states are single bits
	/// from 1 to 32, so a status can be tested with a bitwise AND. MaskPending, 241, holds the bits
	/// of Pending (1), Complete (16) and Abort (32) plus 64 and 128, but none of Uploading,
	/// Downloading or Creating. For example, Creating &amp; MaskPending is 0, while Complete &amp;
	/// MaskPending is 16.
	/// </summary>
	public enum enumClipStatus
	{
		ErrorExceededDiskSpaceLimit = -3,
		ErrorExceededSizeLimit = -2,
		ErrorGeneral = -1,
		Unknown = 0,
		Pending = 1,
		Uploading = 2,
		Downloading = 4,
		Creating = 8,
		Complete = 16,
		Abort = 32,
		MaskPending = 241
	}

	public enum enumClipType
	{
		User = 0,
		System = 1,
		Error = 2
	}

	#endregion
}

namespace _calnoTo.ClipArchive
{
	using System;
	using System.IO;
	using System.Net;
	using ManagedVariant;
	using _calnoTo.Images;
	using _calnoTo.ReturnCodes;
	using _calnoTo.Clip;
	using _calnoTo.Diagnostics;
	using _calnoTo.NotifierEvents;

	#region Enumerations

	/// <summary>
	/// Ids run 0-32 without gaps; a new command takes 33, since reusing a number would make it read
	/// as an existing command.
	/// </summary>
	public enum enumClipArchiveCommands
	{
		IdGet = 0,
		DisplayNameGet = 1,
		ComputerNameGet = 2,
		NetTcpPortGet = 3,
		HttpPortGet = 4,
		MakeClip = 5,
		ClipCommentChange = 6,
		ClipGroupCommentChange = 7,
		ClipDelete = 8,
		UsbDevicesGet = 9,
		ExportClips = 10,
		ClipAbort = 11,
		ClipsGet = 12,
		DiskSpaceClipsGet = 13,
		ClipImport = 14,
		PathGet = 15,
		ClipUpload = 16,
		ClipNew = 17,
		ClipComplete = 18,
		ClipPercentComplete = 19,
		ClipAbortUpload = 20,
		SrcClipTypeGet = 21,
		FoldersGet = 22,
		FoldersUpdate = 23,
		ClipMove = 24,
		ClipCopy = 25,
		ClipsInitRequest = 26,
		ClipsInitComplete = 27,
		ClipNewAcknowledge = 28,
		ClipsGetShare = 29,
		ClipNewAcknowledgeShare = 30,
		DataLinkTest = 31,
		ClipFolderIdUpdate = 32
	}

	public enum enumExportClipStatus
	{
		Started = 0,
		Complete = 1,
		Failed = 2
	}

	public enum enumMakeClipFlags
	{
		None = 0,
		EntireSource = 1
	}

	/// <summary>
	/// Limits are stored as enum members, so they must be cast to int before use. Http allows
	/// 800000 against 700000 for NetTcp and NamedPipes, and the same six numbers repeat in the
	/// CloudView, CloudViewShare, Engine and Notifier service enums.
	/// </summary>
	public enum enumServiceClipArchive
	{
		NetTcp_MaxReceivedMessageSize = 700000,
		NetTcp_MaxArrayLength = 700000,
		Http_MaxReceivedMessageSize = 800000,
		Http_MaxArrayLength = 800000,
		NamedPipes_MaxReceivedMessageSize = 700000,
		NamedPipes_MaxArrayLength = 700000
	}

	/// <summary>
	/// Unknown is 0 and is the default, so an unset source type is never mistaken for Local.
	/// </summary>
	public enum enumSrcClipType
	{
		Unknown = 0,
		Local = 1,
		Engine = 2,
		CloudView = 3
	}

	#endregion
}

namespace _calnoTo.CloudView
{
	using System;
	using ManagedVariant;

	#region Enumerations

	public enum enumCloudViewCommands
	{
		Id = 0,
		ComputerName = 1,
		UserId = 2,
		Path = 3,
		ClipArchiveId = 4,
		NotifierId = 5,
		ShareCreate = 6,
		SharesInit = 7,
		ClipArchiveInit = 8,
		ShareDelete = 9,
		WatchDog = 10
	}

	/// <summary>
	/// Failures are negative (-8 to -1), NotLoggedIn is 0, and the positive values count up through
	/// the login steps to LoggedIn at 6. So status &lt; 0 means failure and only 6 means logged in.
	/// </summary>
	public enum enumCloudViewLoginStatus
	{
		LoginGeneralError = -8,
		RetrievingShareClipsFailed = -7,
		RetrievingSharesFailed = -6,
		RetrievingClipsFailed = -5,
		LoginAccountInactive = -4,
		LoginTimeout = -3,
		UserNameInvalid = -2,
		UserPasswordInvalid = -1,
		NotLoggedIn = 0,
		ValidatingUserCredentials = 1,
		ValidatedUserCredentials = 2,
		RetrievingClips = 3,
		RetrievingShares = 4,
		RetrievingShareClips = 5,
		LoggedIn = 6
	}

	public enum enumServiceCloudView
	{
		NetTcp_MaxReceivedMessageSize = 700000,
		NetTcp_MaxArrayLength = 700000,
		Http_MaxReceivedMessageSize = 800000,
		Http_MaxArrayLength = 800000,
		NamedPipes_MaxReceivedMessageSize = 700000,
		NamedPipes_MaxArrayLength = 700000
	}

	#endregion
}

namespace _calnoTo.CloudViewShare
{
	using System;
	using ManagedVariant;

	#region Enumerations

	/// <summary>
	/// Values are 0, 1, 2, then 4 with no 3; Unknown is -1, so default(UserPermissions) reads
	/// Pending.
	/// </summary>
	public enum UserPermissions
	{
		Unknown = -1,
		Pending = 0,
		Accepted = 1,
		Declined = 2,
		Unsubscibed = 4
	}

	public enum enumCloudViewShareCommands
	{
		Id = 0,
		Name = 1,
		ClipArchiveId = 2,
		ShareUsers = 3,
		UserAccept = 4,
		UserDecline = 5,
		UserUnsubscribe = 6,
		UsersAdd = 7
	}

	public enum enumServiceCloudViewShare
	{
		NetTcp_MaxReceivedMessageSize = 700000,
		NetTcp_MaxArrayLength = 700000,
		Http_MaxReceivedMessageSize = 800000,
		Http_MaxArrayLength = 800000,
		NamedPipes_MaxReceivedMessageSize = 700000,
		NamedPipes_MaxArrayLength = 700000
	}

	#endregion
}

namespace _calnoTo.CommonImageSource
{
	using System;
	using ManagedVariant;

	#region Interfaces

	/// <summary>
	/// Each call reports its status through the ref _RetCode argument, and a ref argument must be
	/// definitely assigned before the call. ImageByOffset and ImageByTime also take the previous
	/// image id, and BoundariesRequest returns all of its results through ref parameters.
	/// </summary>
	public interface ICommonImageSource
	{
		byte[] Command(Int32 _CommandId, byte[] _CommandRequest, ref Int32 _RetCode);
		void BoundariesRequest(ref Int64 _BoundaryUpper, ref Int64 _BoundaryLower, ref bool _BoundaryWrapped, ref Int32 _RetCode);
		byte[] ImageByOffset(Int32 _Offset, Int32 _NumImages, Int64 _PrevImageId, ref Int32 _RetCode);
		byte[] ImageByTime(Int64 _TimeStamp, Int64 _PrevImageId, ref Int32 _RetCode);
		byte[] ImageById(Int64 _ImageId, ref Int32 _RetCode);
	}

	#endregion

	#region Enumerations

	public enum enumCommonImageSourceCommands
	{
		PixelTypeGet = 100,
		MaxWidthGet = 101,
		MaxHeightGet = 102,
		MaxImageSizeGet = 103,
		BufferSizeByIdGet = 104,
		BufferSizeByTimeGet = 105,
		ImageIdForTimeGet = 106
	}

	#endregion
}

namespace _calnoTo.ConfigFile
{
	using System;
	using ManagedVariant;

	#region Enumerations

	public enum enumConfigFileCommands
	{
		Open = 0,
		Close = 1,
		Save = 2,
		ValueSet = 3,
		ValueGet = 4,
		ValueGetEx = 5,
		NodeChildCount = 6,
		EnumNodes = 7,
		DeleteSubTree = 8
	}

	/// <summary>
	/// Yes is 0, so a default value means Yes and No must be passed explicitly.
	/// </summary>
	public enum enumConfigFileSaveFlush
	{
		Yes = 0,
		No = 1
	}

	#endregion
}

namespace _calnoTo.Diagnostics
{
	using System;
	using ManagedVariant;
	using _calnoTo.Camera;

	#region Enumerations

	/// <summary>
	/// Values 1, 2 and 4 are distinct bits that can be OR-ed into a mask, e.g. Error | Warning is
	/// 3; 0 names no type.
	/// </summary>
	public enum enumDiagMsgType
	{
		Error = 1,
		Warning = 2,
		Info = 4
	}

	#endregion
}

namespace _calnoTo.DirectDrive
{
	using System;
	using ManagedVariant;
	using _calnoTo.ReturnCodes;
	using _calnoTo.Images;
	using _calnoTo.CommonImageSource;

	#region Enumerations

	/// <summary>
	/// Field indices 0-2, with NumFields as their count, 3; a new field goes before NumFields, and
	/// NumFields must rise by one to stay equal to the count.
	/// </summary>
	public enum enumDDRequestFields
	{
		RetCode = 0,
		ImageId = 1,
		Image = 2,
		NumFields = 3
	}

	#endregion
}

namespace _calnoTo.DiscoveryMessages
{
	using System;
	using System.IO;
	using System.Net;
	using System.Security.Cryptography;
	using ManagedVariant;

	#region Enumerations

	public enum enumDiscoverBroadcast
	{
		Disable = 0,
		Enable = 1
	}

	/// <summary>
	/// Has no access modifier, so it is internal and visible only inside its assembly, unlike the
	/// public enums around it.
	/// </summary>
	enum enumDiscoverMsgIDs
	{
		ID_RequestMsg = 1,
		ID_ResponseMsg = 2,
		ID_IPCmndAdd = 3,
		ID_IPCmndIssue = 4
	}

	/// <summary>
	/// Four consecutive numbers, 2102-2105, forming a receive and a send pair each for client and
	/// service; with no 0 member, default(enumDiscoverPorts) names no port.
	/// </summary>
	public enum enumDiscoverPorts
	{
		ClientRcv = 2102,
		ClientSend = 2103,
		ServiceRcv = 2104,
		ServiceSend = 2105
	}

	public enum enumDiscoverType
	{
		None = 0,
		Engine = 1,
		Server = 2
	}

	#endregion
}

namespace _calnoTo.Engine
{
	using System;
	using System.IO;
	using System.Net;
	using ManagedVariant;
	using _calnoTo.ReturnCodes;
	using _calnoTo.Diagnostics;
	using _calnoTo.NetworkAdapters;
	using _calnoTo.NotifierEvents;
	using _calnoTo.Fpga.Pcie;

	#region Structures

	/// <summary>
	/// Eight UInt16 fields in the order and widths of the Windows SYSTEMTIME structure; reordering
	/// or retyping them changes that sequential layout.
	/// </summary>
	public struct SystemTimeDescription
	{
		public UInt16 wYear;
		public UInt16 wMonth;
		public UInt16 wDayOfWeek;
		public UInt16 wDay;
		public UInt16 wHour;
		public UInt16 wMinute;
		public UInt16 wSecond;
		public UInt16 wMilliseconds;
	}

	public struct TimeZoneDescription
	{
		public string StandardName;
		public string DisplayName;
	}

	#endregion

	#region Enumerations

	public enum enumCaptureState
	{
		Unknown = 0,
		Offline = 1,
		Online = 2,
		AwaitingReset = 3,
		Resetting = 4
	}

	/// <summary>
	/// Enable is 1 and Disable is 2, so the default value 0 is Unknown rather than Disable.
	/// </summary>
	public enum enumDayLightSavings
	{
		Unknown = 0,
		Enable = 1,
		Disable = 2
	}

	/// <summary>
	/// Ids run 0-40 without gaps; new commands take 41 onward.
	/// </summary>
	public enum enumEngineCommands
	{
		IdGet = 0,
		DisplayNameGet = 1,
		ComputerNameGet = 2,
		NetTcpPortGet = 3,
		HttpPortGet = 4,
		AvailableTimeZonesGet = 5,
		TimeZoneGet = 6,
		TimeZoneChange = 7,
		SystemTimeChange = 8,
		Reboot = 9,
		VersionGet = 10,
		FpgaPropertiesGet = 11,
		NetworkAdaptersGet = 12,
		WirelessAccessPointConnectedGet = 13,
		WirelessScan = 14,
		MaxConnectionsGet = 15,
		CurrentConnectionsGet = 16,
		WirelessConnectTemporaryProfile = 17,
		WirelessConnectProfile = 18,
		WirelessDisconnect = 19,
		WirelessProfileAdd = 20,
		WirelessProfileDelete = 21,
		WirelessProfilePositition = 22,
		WirelessProfilesGet = 23,
		LicenseValidateProductKey = 24,
		LicenseValidateActivationKey = 25,
		LicenseTypeGet = 26,
		LicenseExpirationGet = 27,
		LicenseValidateClient = 28,
		NetworkAdapterIPCmndAdd = 29,
		NetworkAdapterIPCmndIssue = 30,
		WirelessAccessPointsGet = 31,
		LicenseHardwareKeyGet = 32,
		WlanReasonCode = 33,
		CameraIDsGet = 34,
		ResetBuffer = 35,
		CombinedFrameRatesGet = 36,
		InitializedTimeGet = 37,
		BufferSizeGet = 38,
		GPIOEventGet = 39,
		GPIOEventChange = 40
	}

	public enum enumEngineLinkTypes
	{
		Unknown = 0,
		GigE = 10,
		TenGigE = 11,
		Golden = 12
	}

	public enum enumEngineTypes
	{
		Unknown = 0,
		Integrated = 4,
		Detached = 5
	}

	public enum enumServiceEngine
	{
		NetTcp_MaxReceivedMessageSize = 700000,
		NetTcp_MaxArrayLength = 700000,
		Http_MaxReceivedMessageSize = 800000,
		Http_MaxArrayLength = 800000,
		NamedPipes_MaxReceivedMessageSize = 700000,
		NamedPipes_MaxArrayLength = 700000
	}

	#endregion
}

namespace _calnoTo.Fpga.Pcie
{
	using _calnoTo.Camera;

	#region Enumerations

	/// <summary>
	/// Absolute addresses at enumPcieRegisterBase.Xaui plus 536, 540 and 548. PacketDumpCtr is the
	/// same address as enumRemoteImageSensorRegs.PacketDumpCtr.
	/// </summary>
	public enum enumEngineXauiRegs
	{
		PacketDumpCtr = 1342177816,
		FCSErrorCtr = 1342177820,
		LinkStatusCamera1 = 1342177828
	}

	public enum enumGlobalRegisterFields
	{
		Integrated = 4,
		Remote = 5
	}

	/// <summary>
	/// EndPoint base 131072 plus 56 and 84.
	/// </summary>
	public enum enumPcieEndPointRegs
	{
		ImageCtr = 131128,
		ImageOverFlowCtr = 131156
	}
	/// <summary>
	/// Bits of one 32-bit control word: Reset 1, OutputEnable 2, EncoderBypass 4, ReloadFlash 8,
	/// EncoderBayer bit 11 (2048) and TimeStampReset bit 28 (268435456). EncoderNoBayer is 0, the
	/// same as None, so it equals having EncoderBayer clear and cannot be detected with HasFlag.
	/// </summary>
	public enum enumPcieImageSensorCtrlFields : uint
	{
		None = 0x00,
		Reset = 0x01,
		OutputEnable = 0x02,
		EncoderBypass = 0x04,
		ReloadFlash = 0x08,
		EncoderNoBayer = 0x00,
		EncoderBayer = (0x01 << 11),
		TimeStampReset = (0x01 << 28),
		/// <summary>
		/// On the uint base type, ~2 is 0xFFFFFFFD; AND-ing a control word with it clears only
		/// OutputEnable, e.g. 0x03 &amp; mask gives 0x01.
		/// </summary>
		OutputDisableMask = ~(OutputEnable)
	}

	/// <summary>
	/// Absolute addresses, each at enumPcieRegisterBase.ImageSensor (1342177280) plus a multiple of
	/// 4: FrameSize is base + 16, PixelFormat + 20, Width + 24, up to FrameStatus at + 1280.
	/// </summary>
	public enum enumPcieImageSensorRegs
	{
		FrameSize = 1342177296,
		PixelFormat = 1342177300,
		Width = 1342177304,
		Height = 1342177308,
		OffsetX = 1342177312,
		OffsetY = 1342177316,
		ImageCorruptCtr = 1342177324,
		ImageCtr = 1342177328,
		ImageOverFlowCtr = 1342177344,
		FrameRate = 1342177352,
		ShutterRate = 1342177356,
		ImageCtrlFields = 1342177360,
		ImageStatusFields = 1342177364,
		ImagePacketDumpCtr = 1342177368,
		CompressionBayer = 1342177408,
		CompressionWhiteBalance = 1342177712,
		PixelGain = 1342177776,
		LEDs = 1342178056,
		LEDsStatus = 1342178060,
		BufferCtrlFlds = 1342178304,
		FrameStatus = 1342178560
	}

	/// <summary>
	/// ImageSensor and Xaui share 1342177280, so converting that number back to a name yields only
	/// one of them.
	/// </summary>
	public enum enumPcieRegisterBase
	{
		ImageSensor = 1342177280,
		Xaui = 1342177280,
		EndPoint = 131072,
		SysMon = 1342439424,
		IEEE_1588 = 1342504960,
		Spi = 1342570496,
		Compression = 458752,
		GlobalRevision = 1343160320
	}

	/// <summary>
	/// FreeRunAlgorithm is bit 5 (32), and its mask is ~32, which is 0xFFFFFFDF on uint and clears
	/// only that bit when AND-ed.
	/// </summary>
	public enum enumRemote1588CtrlFields : uint
	{
		FreeRunAlgorithm = (0x01 << 5),
		FreeRunAlgorithmMask = ~(FreeRunAlgorithm)
	}

	/// <summary>
	/// IEEE_1588 base (1342504960) plus 4, 64 and 68.
	/// </summary>
	public enum enumRemote1588Regs
	{
		CtrlFields = 1342504964,
		FrameRatePeriod = 1342505024,
		IntegrationTime = 1342505028
	}

	/// <summary>
	/// Offsets from the ImageSensor base run from +152 (PacketSize) to +868 (mFT_FocusLimitValues),
	/// and members are listed out of address order.
	/// </summary>
	public enum enumRemoteImageSensorRegs
	{
		PacketSize = 1342177432,
		I2C = 1342177544,
		I2CStatus = 1342177548,
		FCSErrorCtr = 1342177556,
		PacketDumpCtr = 1342177816,
		mFT_Command = 1342178072,
		mFT_Status = 1342178076,
		mFT_LensId = 1342178084,
		mFT_LensVersion = 1342178088,
		mFT_FocusPosition = 1342178100,
		mFT_InteruptsEnable = 1342178116,
		mFT_IrisPosition = 1342178128,
		mFT_IrisLimitValues = 1342178132,
		mFT_ZoomPosition = 1342178100,
		mFT_ZoomLimitValues = 1342178144,
		mFT_FocusLimitValues = 1342178148,
		mFT_MicroBlazeVersion = 1342178136
	}

	#endregion
}

namespace _calnoTo.Images
{
	using System;
	using System.IO;
	using ManagedVariant;

	#region Enumerations

	/// <summary>
	/// Four field indices with NumFields 4; Id sits at index 0 here, as in enumImage2020Fields and
	/// enumMultiBufferImage2020Fields.
	/// </summary>
	public enum enumBufferImage2020Fields
	{
		Id = 0,
		RetCode = 1,
		ImageId = 2,
		Image2020 = 3,
		NumFields = 4
	}

	/// <summary>
	/// Bits 0-5 (1 to 32) that combine: Compressed | OddLine is 6, and one flag is cleared by
	/// AND-ing with its complement.
	/// </summary>
	public enum enumHSImageFlags
	{
		None = 0,
		FieldInterpolate = (1 << 0),
		Compressed = (1 << 1),
		OddLine = (1 << 2),
		EvenLine = (1 << 3),
		FrameInterpolate = (1 << 4),
		NoLive = (1 << 5)
	}

	/// <summary>
	/// Indices 0-12 in a fixed order, with NumFields 13 as the count; inserting a field mid-list
	/// renumbers every field after it.
	/// </summary>
	public enum enumImage2020Fields
	{
		Id = 0,
		SourceId = 1,
		Framesize = 2,
		Timestamp = 3,
		PixelType = 4,
		Width = 5,
		Height = 6,
		OffsetX = 7,
		OffsetY = 8,
		Flags = 9,
		FrameRate = 10,
		ShutterRate = 11,
		Data = 12,
		NumFields = 13
	}

	public enum enumImageFlags
	{
		None = 0,
		Compression_J2K = 1,
		Compression_JPEG = 2
	}

	/// <summary>
	/// Ids 200-202 pair by name with enumImage2020Fields, enumBufferImage2020Fields and
	/// enumMultiBufferImage2020Fields.
	/// </summary>
	public enum enumImageIDs
	{
		ID_Image2020 = 200,
		ID_BufferImage2020 = 201,
		ID_MultiBufferImage2020 = 202
	}

	public enum enumMultiBufferImage2020Fields
	{
		Id = 0,
		NumFields = 1
	}

	/// <summary>
	/// UNKNOWN is -1, so the default value 0 is not a defined format.
	/// </summary>
	public enum enumPixelFormat
	{
		UNKNOWN = -1,
		MONO8 = 0x01080001,
		BAYGR8 = 0x01080008,
		RGB8_PACKED = 0x02180014,
		ARGB8 = 0x02201001,
		ABGR8 = 0x02201002
	}

	/// <summary>
	/// Member names match enumPixelFormat, so map a format to its size by name. Several sizes share
	/// the value 8 or 32, so converting a size back to a name yields only one of them.
	/// </summary>
	public enum enumPixelFormatSize
	{
		UNKNOWN = -1,
		MONO8 = 8,
		BAYGR8 = 8,
		RGB8_PACKED = 24,
		ARGB8 = 32,
		ABGR8 = 32
	}

	#endregion
}

namespace _calnoTo.LEDs
{
	using System;
	using ManagedVariant;

	#region Enumerations

	public enum enumLedColors
	{
		None = 0,
		Green = 1,
		Amber = 2,
		Red = 3
	}

	/// <summary>
	/// Both is its own value, 2, not DetachedEngine | RemoteCamera, which is 1, so it cannot be
	/// built by OR-ing the other two.
	/// </summary>
	public enum enumLedLocation
	{
		DetachedEngine = 0,
		RemoteCamera = 1,
		Both = 2
	}
	public enum enumLedRegisters
	{
		LED_REG_LS0 = 5, 
		LED_REG_LS1 = 6 
	}

	/// <summary>
	/// On is 0, so a default value means On rather than Off.
	/// </summary>
	public enum enumLedState
	{
		On = 0,
		Off = 1,
		BlinkSlow = 2,
		BlinkFast = 3
	}

	#endregion
}

namespace _calnoTo.License
{
	using System;
	using ManagedVariant;

	#region Enumerations

	/// <summary>
	/// Success is 0 and each failure is non-zero, ending with Unknown at 4;
	/// enumClientValidationCodes below follows the same pattern.
	/// </summary>
	public enum enumActivationCodes
	{
		Success = 0,
		Expired = 1,
		HardwareIdMismatch = 2,
		ActivationKeyInvalid = 3,
		Unknown = 4
	}

	public enum enumClientValidationCodes
	{
		Success = 0,
		EngineExpired = 1,
		TypeMismatch = 2,
		ClientKeyInvalid = 3,
		Unknown = 4
	}

	/// <summary>
	/// Values 0, 1, 2 and 4 with no 3, so each non-zero type is its own bit; NoLicense is 0 and is
	/// the default.
	/// </summary>
	public enum enumLicenseType
	{
		NoLicense = 0,
		System = 1,
		Networkable = 2,
		Trial = 4
	}

	#endregion
}

namespace _calnoTo.NetworkAdapters
{
	using System;
	using ManagedVariant;

	#region Enumerations

	/// <summary>
	/// Reason codes of the Native Wi-Fi API (WLAN_REASON_CODE).
	/// </summary>
	public enum WlanReasonCode : uint
	{
		/// <summary>
		/// Success and WLAN_REASON_CODE_SUCCESS are one value, as are UNKNOWN and UnKnown; parsing
		/// either name gives the same number, and ToString returns only one name.
		/// </summary>
		Success = 0,
		WLAN_REASON_CODE_SUCCESS = Success,
		UNKNOWN = 0x10001,
		UnKnown = UNKNOWN,
		AP_Not_Available = 0x28001,
	}

	public enum NetworkAdapterDiscoverStatus
	{
		Started = 0,
		Complete = 1
	}

	public enum NetworkAdapterIPSettingsChangeStatus
	{
		Started = 0,
		Complete = 1,
		Failed = 2
	}

	public enum NetworkAdapterProfileChangeStatus
	{
		Started = 0,
		Complete = 1,
		Failed = 2
	}

	public enum NetworkAdapterType
	{
		Unknown = 0,
		Wired = 1,
		Wireless = 2
	}

	/// <summary>
	/// Starts at 1 with no 0 member, so a default value names no authentication.
	/// </summary>
	public enum WirelessAuthentication
	{
		open = 1,
		shared = 2,
		WPA = 3,
		WPAPSK = 4,
		WPA_NONE = 5,
		WPA2 = 6,
		WPA2PSK = 7
	}

	public enum WirelessChannelChangeStatus
	{
		Started = 0,
		Complete = 1,
		Failed = 2
	}

	public enum WirelessConnectStatus
	{
		Started = 0,
		Complete = 1,
		Failed = 2
	}

	public enum WirelessConnectionMode
	{
		manual = 0,
		auto = 1
	}

	public enum WirelessConnectionType
	{
		ESS = 1,
		IBSS = 2
	}

	public enum WirelessDisconnectStatus
	{
		Started = 0,
		Complete = 1
	}

	/// <summary>
	/// Listed out of numeric order; none is 0 and thus the default.
	/// </summary>
	public enum WirelessEncryption
	{
		none = 0,
		TKIP = 2,
		AES = 4,
		WEP = 257,
		WEP104 = 5,
		WEP40 = 1
	}

	/// <summary>
	/// UNKNOWN is 0 and is the default; the commands run 1-10.
	/// </summary>
	public enum enumIPCommands
	{
		UNKNOWN = 0,
		IP_DHCP_ENABLE = 1,
		IP_STATIC_SETTINGS = 2,
		GATEWAY_ADD = 3,
		GATEWAY_REMOVE_ALL = 4,
		DNS_SOURCE = 5,
		DNS_ADD = 6,
		DNS_REMOVE_ALL = 7,
		WIN_SOURCE = 8,
		WIN_ADD = 9,
		WIN_REMOVE_ALL = 10
	}

	#endregion
}

namespace _calnoTo.NotifierEvents
{
	using _calnoTo.Camera;
	using _calnoTo.Clip;
	using _calnoTo.ClipArchive;
	using _calnoTo.CloudView;
	using _calnoTo.CloudViewShare;
	using _calnoTo.Engine;
	using _calnoTo.NetworkAdapters;
	using _calnoTo.License;
	using _calnoTo.ReturnCodes;
	using System.Net;
	using System.IO;
	using System;
	using System.Security.Cryptography;
	using ManagedVariant;

	#region Enumerations

	/// <summary>
	/// Ids run 100-151 with no gaps, so a new event takes 152.
	/// </summary>
	public enum enumNotifierEventIDs {

		ID_Test						= (100),

		ID_RemoteLensMotorStatus	= (101),

		//Engine Events
		ID_ShutterRateChange		= (102),
		ID_ShutterRateMinChange		= (103),
		ID_FixedFrameRateChange		= (104),
		ID_GainChange				= (105),
		ID_ImageQualityChange		= (106),
		ID_ApproxBufferDurationChange	= (107),
		ID_ClipNew                      = (108),
		ID_ClipPercentComplete          = (109),
		ID_ClipComplete                 = (110),
		ID_ClipCommentChange            = (111),
		ID_ClipDelete					= (112),
		ID_RegionOfInterestChange		= (113),
		ID_ExportClipsZipFileStatus		= (114),
		ID_ExportClipsZipFileAddStatus	= (115),
		ID_ExportClipsZipFileCopyStatus	= (116),
		ID_ExportClipsZipFileCopyPercent= (117),
		ID_EngineGPIOEventChange        = (118),
		ID_ClipArchiveDiskSpaceChange   = (119),
		ID_CameraAccessStatusChange		= (120),
		ID_EngineConnectionsChange		= (121),
		ID_NetworkAdapterSignalQuality	= (122),
		ID_WirelessAccessPoints			= (123),
		ID_WirelessConnectionChanged	= (124),
		ID_NetworkAdapterIPSettingsChanged = (125),
		ID_WirelessProfiles				= (126),
		ID_WirelessConnectStatus		= (127),
		ID_WirelessDisconnectStatus		= (128),
		ID_NetworkAdapterIPSettingsChangeStatus	= (129),
		ID_WirelessChannelChanged				= (130),
		ID_NetworkAdapterRemoved				= (131),
		ID_NetworkAdapterAdded					= (132),
		ID_NetworkAdapterProfileChangeStatus	= (133),
		ID_ExportClipsZipFileAddPercent         = (134),
		ID_CameraNew                            = (135),
		ID_CameraCaptureStateChange				= (136),
		ID_RegionOfInterestEstimate				= (137),
		ID_ClipArchiveFoldersChanged			= (138),
		ID_ClipGroupCommentChange				= (139),
		ID_CameraDataPathStateChange			= (140),
		ID_ClipFolderIdChange					= (141),
		ID_EngineCombinedFrameRatesChange		= (142),
		ID_ClipArchiveClipsInitComplete			= (143),
		ID_CloudViewShareNew					= (144),
		ID_CloudViewShareUserPermissionChange	= (145),
		ID_CloudViewShareRemoved				= (146),
		ID_ClipNewAcknowledge					= (147),
		ID_ClipNewAcknowledgeShare				= (148),
		ID_CloudViewShareUsersAdded				= (149),
		ID_RemoteLensStatus						= (150),
		ID_RemoteLensMotorPosition				= (151)
	}

	public enum enumServiceNotifier
	{
		NetTcp_MaxReceivedMessageSize = 700000,
		NetTcp_MaxArrayLength = 700000,
		Http_MaxReceivedMessageSize = 800000,
		Http_MaxArrayLength = 800000,
		NamedPipes_MaxReceivedMessageSize = 700000,
		NamedPipes_MaxArrayLength = 700000
	}

	#endregion
}

namespace _calnoTo.ReturnCodes
{
	using System;
	using ManagedVariant;

	#region Enumerations

	/// <summary>
	/// Success is 0 and every other code is non-zero, so a check against 0 separates success from
	/// failure; codes run 0-15 without gaps.
	/// </summary>
	public enum enumRetCodes
	{
		Success = 0,
		Failure = 1,
		InvalidPropertyId = 2,
		InvalidCommandId = 3,
		SericeNotAccessible = 4,
		TooFarInFuture = 5,
		TooFarInPast = 6,
		ExceededMaxConnectionLimit = 7,
		IncorrectVersion = 8,
		LoginUserNameInvalid = 9,
		LoginPasswordInvalid = 10,
		LoginAccountInactive = 11,
		LoginTimeout = 12,
		DoesNotExistInBuffer = 13,
		ServiceNotConnected = 14,
		NotInitialized = 15
	}

	#endregion
}
