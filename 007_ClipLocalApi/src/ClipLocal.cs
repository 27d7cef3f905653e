/*
 * Wraps one ClipAccessLocal object so that a clip stored on disk can be created, opened, read
 * image by image, written to and reformatted. Open is the main entry point: it reads the clip's
 * properties from XML tags, fetches the format and size figures from the access object, and
 * allocates the one image buffer that every ReadImage* call fills and then copies from. Reformat
 * progress and completion events from the access object are raised again carrying this clip's id.
 * Methods report failure through return codes and catch and trace exceptions instead of throwing
 * them. Close disposes the access object and sets it to null, so calls made afterwards return
 * their failure value.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

using ManagedVariant;
using _calnoTo.Clip;
using _calnoTo.ReturnCodes;
using _calnoTo.Images;
using ClipAccessApi;

namespace ClipLocalApi
{
	/// <summary>
	/// Instances hold one clip at a time, and the access object in m_ClipAccessCtrl is the state
	/// that nearly every member checks or uses.
	/// </summary>
	public class ClipLocal
	{
		/// <summary>
		/// IClipLocal.OnClipReformatPercentCompleteHandler
		/// </summary>
		public event ClipReformatPercentCompleteEventHandler OnClipReformatPercentCompleteHandler;

		/// <summary>
		/// IClipLocal.OnClipReformatCompleteHandler
		/// </summary>
		public event ClipReformatCompleteEventHandler OnClipReformatCompleteHandler;

		protected string m_FileName;
		protected string m_FilePath;
		/// <summary>
		/// Created in the constructor and used only to tag trace messages, so output from several
		/// instances can be told apart; it is separate from the clip id in m_Id.
		/// </summary>
		protected Guid m_DiagId;
		/// <summary>
		/// Parsed from the file name by Create, Open and ReformatInit, and placed in every reformat
		/// event this class raises.
		/// </summary>
		protected Guid m_Id;
		protected enumClipType m_Type;
		protected string m_OriginalLocation = "";
		protected long m_MarkerTime;
		protected string m_Comment = "";
		protected Guid m_GroupId = Guid.Empty;
		protected string m_GroupComment = "";
		protected Guid m_FolderId = Guid.Empty;
		/// <summary>
		/// Stays Unknown until an Open succeeds, which sets it to Complete.
		/// </summary>
		protected enumClipStatus m_Status = enumClipStatus.Unknown;
		protected bool m_New;
		/// <summary>
		/// These six fields are a cache that IRI_PropertiesGet fills, in Open and again in each
		/// format or size property getter.
		/// </summary>
		protected enumPixelFormat m_PixelType = enumPixelFormat.UNKNOWN;
		protected int m_MaxWidth;
		protected int m_MaxHeight;
		protected uint m_MaxImageSize;
		protected long m_Size;
		protected uint m_MaxImageIndex;

		/// <summary>
		/// Null until Create, Open, ReformatInit or ReformatTimestamp runs, and null again after
		/// Close; most methods check it before use.
		/// </summary>
		protected ClipAccessLocal m_ClipAccessCtrl;

		/// <summary>
		/// Each read returns a copy of the bytes taken from this buffer, so an array the caller
		/// already holds does not change on the next read.
		/// </summary>
		protected byte[] m_ImageBuffer;
		protected int m_ImageBufferSize;

		public ClipLocal()
		{
			m_DiagId = Guid.NewGuid();
		}

		/// <summary>
		/// IDisposable_Dispose()
		/// </summary>
		public void Dispose()
		{
			// Close does nothing once the access object is null, so calling Dispose and Close
			// together, or either one twice, does no further work.
			this.Close();
		}

		/// <summary>
		/// IClipLocal_OnClipReformatPercentCompleteHandler()
		/// </summary>
		private void m_OnClipReformatPercentCompleteHandler(object _Sender, _calnoTo.Clip.ReformatPercentCompleteEventArgs _Event)
		{
			// Exceptions thrown by subscribers are swallowed here, so they never travel back into
			// the access object that raised the event.
			try
			{
				if (OnClipReformatPercentCompleteHandler != null)
				{
					// Only the percentage is taken from the source event; the sender passed to
					// subscribers is this wrapper, not the access object.
					ClipReformatPercentCompleteEventArgs evntArgs = new ClipReformatPercentCompleteEventArgs(m_Id, _Event.m_Percentage);
					OnClipReformatPercentCompleteHandler(this, evntArgs);
				}
			}
			catch (System.Exception ex)
			{
			}
		}

		/// <summary>
		/// IClipLocal_OnClipReformatCompleteHandler()
		/// </summary>
		private void m_OnClipReformatCompleteHandler(object _Sender, _calnoTo.Clip.ReformatCompleteEventArgs _Event)
		{
			try
			{
				if (OnClipReformatCompleteHandler != null)
				{
					// The figures in the completion event are forwarded but not stored; the cached
					// fields change only when a property getter or Open calls IRI_PropertiesGet
					// again.
					ClipReformatCompleteEventArgs evntArgs = new ClipReformatCompleteEventArgs(m_Id, _Event.m_Status, _Event.m_PercentComplete, _Event.m_Size, _Event.m_PixelType, _Event.m_MaxWidth, _Event.m_MaxHeight, _Event.m_MaxImageSize);
					OnClipReformatCompleteHandler(this, evntArgs);
				}
			}
			catch (System.Exception ex)
			{
			}
		}

#region IReadClip
		public Guid Id
		{
			get
			{
				return m_Id;
			}
		}

		public string FileName
		{
			get
			{
				return m_FileName;
			}
		}

		public string FilePath
		{
			get
			{
				return m_FilePath;
			}
		}

		public enumClipType Type
		{
			get
			{
				return m_Type;
			}
		}

		public string OriginalLocation
		{
			get
			{
				return m_OriginalLocation;
			}
		}

		public long MarkerTime
		{
			get
			{
				return m_MarkerTime;
			}
		}

		public string Comment
		{
			get
			{
				return m_Comment;
			}
		}

		public Guid GroupId
		{
			get
			{
				return m_GroupId;
			}
		}

		public string GroupComment
		{
			get
			{
				return m_GroupComment;
			}
		}

		public Guid FolderId
		{
			get
			{
				return m_FolderId;
			}
		}

		public enumClipStatus Status
		{
			get
			{
				return m_Status;
			}
		}

		public bool New
		{
			get
			{
				return m_New;
			}
		}

		public enumPixelFormat PixelType
		{
			get
			{
				// Each of these getters refreshes all six cached fields, not only the one it
				// returns, and calls the access object without a null check, so it needs an open
				// access object.
				m_ClipAccessCtrl.IRI_PropertiesGet(out m_PixelType, out m_MaxWidth, out m_MaxHeight, out m_MaxImageSize, out m_Size, out m_MaxImageIndex);
				return m_PixelType;
			}
		}

		public int MaxWidth
		{
			get
			{
				m_ClipAccessCtrl.IRI_PropertiesGet(out m_PixelType, out m_MaxWidth, out m_MaxHeight, out m_MaxImageSize, out m_Size, out m_MaxImageIndex);
				return m_MaxWidth;
			}
		}

		public int MaxHeight
		{
			get
			{
				m_ClipAccessCtrl.IRI_PropertiesGet(out m_PixelType, out m_MaxWidth, out m_MaxHeight, out m_MaxImageSize, out m_Size, out m_MaxImageIndex);
				return m_MaxHeight;
			}
		}

		public uint MaxImageSize
		{
			get
			{
				m_ClipAccessCtrl.IRI_PropertiesGet(out m_PixelType, out m_MaxWidth, out m_MaxHeight, out m_MaxImageSize, out m_Size, out m_MaxImageIndex);
				return m_MaxImageSize;
			}
		}

		public uint MaxImageIndex
		{
			get
			{
				m_ClipAccessCtrl.IRI_PropertiesGet(out m_PixelType, out m_MaxWidth, out m_MaxHeight, out m_MaxImageSize, out m_Size, out m_MaxImageIndex);
				return m_MaxImageIndex;
			}
		}

		public long Size
		{
			get
			{
				m_ClipAccessCtrl.IRI_PropertiesGet(out m_PixelType, out m_MaxWidth, out m_MaxHeight, out m_MaxImageSize, out m_Size, out m_MaxImageIndex);
				return m_Size;
			}
		}

		/// <summary>
		/// Unlike the format and size getters, this property checks for the access object and
		/// returns false when there is none.
		/// </summary>
		public bool IsReformatting
		{
			get
			{
				bool bIsReformatting = false;

				if (m_ClipAccessCtrl != null)
				{
					bIsReformatting = m_ClipAccessCtrl.IReformat_IsReformatting();
				}

				return bIsReformatting;
			}
		}
#endregion IReadClip

		/// <summary>
		/// IClipLocal_Create()
		/// </summary>
		public enumRetCodes Create(CLIP_Create _ClipCreate)
		{
			string sDiag;
			// Stays Failure if an exception is thrown, including the one raised for a file name
			// that is not a GUID.
			enumRetCodes enumRet = enumRetCodes.Failure;

			try
			{
				m_FileName = _ClipCreate.FileName;
				m_FilePath = _ClipCreate.FilePath;

				// The file name must be a GUID string, because it becomes the clip id. Any other
				// name throws here, is traced, and Create returns Failure before the access object is
				// made.
				m_Id = new Guid(m_FileName);

				// Create makes a fresh access object even if one already exists, whereas Open and
				// ReformatInit reuse an existing one.
				m_ClipAccessCtrl = new ClipAccessLocal();

				// Returns the access object's code unchanged; no properties are read here, so the
				// cached fields keep their defaults until a getter or Open refreshes them.
				enumRet = m_ClipAccessCtrl.IAI_SourceCreate(_ClipCreate);
			}
			catch (System.Exception  ex)
			{
				sDiag = string.Format("ClipLocal[{0}]::Create() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
			}

			return enumRet;
		}

		/// <summary>
		/// IClipLocal_Open()
		/// </summary>
		public enumRetCodes Open(CLIP_Open _ClipOpen)
		{
			string sDiag;
			Variant vValue = new Variant();
			enumRetCodes enumRet = enumRetCodes.Failure;

			try
			{
				m_FileName = _ClipOpen.FileName;
				m_FilePath = _ClipOpen.FilePath;

				// The file name must parse as a GUID. If it does not, Open returns Failure and the
				// access object is not created or opened.
				m_Id = new Guid(m_FileName);

				// Reuses an access object that ReformatInit or ReformatTimestamp already made for
				// this instance.
				if (m_ClipAccessCtrl == null)
				{
					m_ClipAccessCtrl = new ClipAccessLocal();
				}

				enumRet = m_ClipAccessCtrl.IAI_SourceOpen(_ClipOpen);
				// Properties are read only after a successful open. Each missing tag keeps its
				// field default: an empty string or Guid.Empty. A clip that opens is complete.
				if (enumRet == enumRetCodes.Success)
				{
					m_Status = enumClipStatus.Complete;
					vValue.Clear();
					if (m_ClipAccessCtrl.IXML_GetValue(@"\Properties", "Type", out vValue) == enumRetCodes.Success)
					{
						// Type is stored as an integer and cast to the enum without a range check.
						m_Type = (enumClipType)(int)vValue;
					}

					vValue.Clear();
					if (m_ClipAccessCtrl.IXML_GetValue(@"\Properties", "Location", out vValue) == enumRetCodes.Success)
					{
						m_OriginalLocation = (string)vValue;
					}

					vValue.Clear();
					if (m_ClipAccessCtrl.IXML_GetValue(@"\Properties", "TimeStamp", out vValue) == enumRetCodes.Success)
					{
						m_MarkerTime = (long)vValue;
					}

					vValue.Clear();
					if (m_ClipAccessCtrl.IXML_GetValue(@"\Properties", "Comment", out vValue) == enumRetCodes.Success)
					{
						m_Comment = (string)vValue;
					}

					vValue.Clear();
					if (m_ClipAccessCtrl.IXML_GetValue(@"\Properties", "GroupId", out vValue) == enumRetCodes.Success)
					{
						// A GroupId tag that is present must hold GUID text; otherwise the
						// constructor throws, and Open returns Failure and closes.
						m_GroupId = new Guid((string)vValue);
					}
					else
					{
						// A missing GroupId gets a new GUID that is written back to the tag, so
						// the value read on the next Open stays the same; enumRet now holds the
						// write's result, which becomes Open's return code.
						m_GroupId = Guid.NewGuid();
						enumRet = m_ClipAccessCtrl.IXML_SetValue(@"\Properties", "GroupId", new Variant(m_GroupId.ToString()));
					}

					vValue.Clear();
					if (m_ClipAccessCtrl.IXML_GetValue(@"\Properties", "GroupComment", out vValue) == enumRetCodes.Success)
					{
						m_GroupComment = (string)vValue;
					}

					vValue.Clear();
					if (m_ClipAccessCtrl.IXML_GetValue(@"\Properties", "FolderId", out vValue) == enumRetCodes.Success)
					{
						// A missing FolderId keeps Guid.Empty and, unlike GroupId and New, is not
						// written back.
						m_FolderId = new Guid((string)vValue);
					}

					vValue.Clear();
					if (m_ClipAccessCtrl.IXML_GetValue(@"\Properties", "New", out vValue) == enumRetCodes.Success)
					{
						// New is stored as text, so it must read "True" or "False". Any other
						// value throws, the rest of the properties are skipped and Open fails.
						m_New = Convert.ToBoolean((string)vValue);
					}
					else
					{
						m_New = false;
						// Writes "False" back for a missing tag, and Open then returns the result
						// of this write.
						enumRet = m_ClipAccessCtrl.IXML_SetValue(@"\Properties", "New", new Variant(m_New.ToString()));
					}

					// Must run before m_ImageCreate, which sizes the buffer from m_MaxImageSize.
					m_ClipAccessCtrl.IRI_PropertiesGet(out m_PixelType, out m_MaxWidth, out m_MaxHeight, out m_MaxImageSize, out m_Size, out m_MaxImageIndex);

					m_ImageCreate();
				}
			}
			catch (System.Exception ex)
			{
				// Set even when SourceOpen succeeded, because an exception raised while reading
				// the properties also counts as a failed Open.
				enumRet = enumRetCodes.Failure;
				sDiag = string.Format("ClipLocal[{0}]::Open() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
				// A failed Open leaves the clip closed, as callers close only what opened.
				Close();
			}

			return enumRet;
		}

		/// <summary>
		/// IClipLocal_Close()
		/// </summary>
		public void Close()
		{
			string sDiag;

			try
			{
				// SourceClose runs before Dispose. Setting the field to null turns later calls
				// into no-ops, and the reformat handlers attached to the old object go with it.
				if (m_ClipAccessCtrl != null)
				{
					m_ClipAccessCtrl.IAI_SourceClose();

					m_ClipAccessCtrl.Dispose();
					m_ClipAccessCtrl = null;
				}
			}
			catch (System.Exception ex)
			{
				sDiag = string.Format("ClipLocal[{0}]::Close() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
			}
		}

		/// <summary>
		/// IClipLocal_ReformatInit()
		/// </summary>
		public enumRetCodes ReformatInit(CLIP_Reformat _ClipReformat)
		{
			string sDiag;
			enumRetCodes enumRet = enumRetCodes.Failure;

			try
			{
				m_FileName = _ClipReformat.FileName;
				m_FilePath = _ClipReformat.FilePath;

				// A file name that is not a GUID throws before the handlers are attached or
				// IReformat_Init is called, and the method returns Failure.
				m_Id = new Guid(m_FileName);

				if (m_ClipAccessCtrl == null)
				{
					m_ClipAccessCtrl = new ClipAccessLocal();
				}

				// Handlers are added on every call, so a second ReformatInit on the same access
				// object delivers each event twice.
				m_ClipAccessCtrl.OnReformatPercentCompleteHandler += new ReformatPercentCompleteEventHandler(m_OnClipReformatPercentCompleteHandler);
				m_ClipAccessCtrl.OnReformatCompleteHandler += new ReformatCompleteEventHandler(m_OnClipReformatCompleteHandler);

				enumRet = m_ClipAccessCtrl.IReformat_Init(_ClipReformat);

			}
			catch (System.Exception ex)
			{
				sDiag = string.Format("ClipLocal[{0}]::Reformat() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
			}

			return enumRet;
		}

		/// <summary>
		/// IClipLocal_ReformatStart()
		/// </summary>
		public enumRetCodes ReformatStart()
		{
			string sDiag;
			enumRetCodes enumRet = enumRetCodes.Failure;

			try
			{
				// Requires an access object, normally made by ReformatInit; without one the method
				// returns Failure.
				if (m_ClipAccessCtrl != null)
				{
					enumRet = m_ClipAccessCtrl.IReformat_Start();
				}
			}
			catch (System.Exception ex)
			{
				sDiag = string.Format("ClipLocal[{0}]::Reformat() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
			}

			return enumRet;
		}

		/// <summary>
		/// IClipLocal_ReformatAbort()
		/// </summary>
		public enumRetCodes ReformatAbort()
		{
			// This method has no try/catch, so an exception from IReformat_Abort reaches the
			// caller, unlike the other methods.
			enumRetCodes enumRet = enumRetCodes.Failure;

			if (m_ClipAccessCtrl != null)
			{
				enumRet = m_ClipAccessCtrl.IReformat_Abort();
			}

			return enumRet;
		}

		/// <summary>
		/// IClipLocal_ReformatTimestamp()
		/// </summary>
		public enumRetCodes ReformatTimestamp(double _Timestamp, out UInt64 _TimestampConverted)
		{
			string sDiag;
			enumRetCodes enumRet = enumRetCodes.Failure;
			_TimestampConverted = 0;

			try
			{
				// Creates the access object if it is missing, so a conversion can run without an
				// open clip; that object then stays in place until Close.
				if (m_ClipAccessCtrl == null)
				{
					m_ClipAccessCtrl = new ClipAccessLocal();
				}

				enumRet = m_ClipAccessCtrl.IReformat_ConvertTimeStamp(_Timestamp, out _TimestampConverted);

			}
			catch (System.Exception ex)
			{
				sDiag = string.Format("ClipLocal[{0}]::ReformatTimestamp() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
			}

			return enumRet;
		}

#region IReadClip
		/// <summary>
		/// IReadClip_GetBufferSizeById()
		/// </summary>
		public void GetBufferSizeById(Int64 _BeginImageId, Int64 _EndImageId, out UInt64 _TotalDataSize, out UInt32 _TotalImageCnt, ref int _RetCode)
		{
			// A code of 1 means failure and 0 means success, which is the value the ReadImage*
			// methods test for. The outputs start at zero, so they read 0 when there is no access
			// object or an exception is thrown.
			_RetCode = 1;
			_TotalDataSize = 0;
			_TotalImageCnt = 0;

			string sDiag;

			try
			{
				if (m_ClipAccessCtrl != null)
				{
					// The access call takes the count before the size, the reverse of this
					// method's out parameters.
					_RetCode = (int)m_ClipAccessCtrl.IRI_GetSegmentSizeById(_BeginImageId, _EndImageId, out _TotalImageCnt, out _TotalDataSize);
				}
			}
			catch (System.Exception ex)
			{
				sDiag = string.Format("ClipLocal[{0}]::GetBufferSizeById() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
			}
		}

		/// <summary>
		/// IReadClip_GetBufferSizeByTime()
		/// </summary>
		public void GetBufferSizeByTime(Int64 _BeginImageTime, Int64 _EndImageTime, out UInt64 _TotalDataSize, out UInt32 _TotalImageCnt, ref int _RetCode)
		{
			// Same contract as GetBufferSizeById, but the range is given by time stamps instead of
			// image ids.
			_RetCode = 1;
			_TotalDataSize = 0;
			_TotalImageCnt = 0;

			string sDiag;

			try
			{
				if (m_ClipAccessCtrl != null)
				{
					_RetCode = (int)m_ClipAccessCtrl.IRI_GetSegmentSizeByTime(_BeginImageTime, _EndImageTime, out _TotalImageCnt, out _TotalDataSize);
				}
			}
			catch (System.Exception ex)
			{
				sDiag = string.Format("ClipLocal[{0}]::GetBufferSizeByTime() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
			}
		}

		/// <summary>
		/// IReadClip_GetImageIdForTime()
		/// </summary>
		public void GetImageIdForTime(Int64 _TimeStamp, Int64 _PrevImageId, out Int64 _ImageId, ref int _RetCode)
		{
			// _ImageId stays 0 unless the access call runs.
			_RetCode = 1;
			_ImageId = 0;

			string sDiag;

			try
			{
				if (m_ClipAccessCtrl != null)
				{
					_RetCode = (int)m_ClipAccessCtrl.IRI_GetImageIdForTime(_TimeStamp, _PrevImageId, out _ImageId);
				}
			}
			catch (System.Exception ex)
			{
				sDiag = string.Format("ClipLocal[{0}]::GetImageIdForTime() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
			}
		}

		/// <summary>
		/// IReadClip_RequestBoundaries()
		/// </summary>
		public void BoundariesRequest(ref Int64 _BoundaryUpper, ref Int64 _BoundaryLower, ref bool _BoundaryWrapped, ref int _RetCode)
		{
			// The boundary arguments are not reset, so when there is no access object they keep
			// the values the caller passed in.
			_RetCode = 1;

			string sDiag;

			try
			{
				if (m_ClipAccessCtrl != null)
				{
					// Lower is passed before upper, the opposite of this method's parameter order.
					_RetCode = (int)m_ClipAccessCtrl.IRI_BoundariesRequest(out _BoundaryLower, out _BoundaryUpper, out _BoundaryWrapped);
				}
			}
			catch (System.Exception ex)
			{
				sDiag = string.Format("ClipLocal[{0}]::BoundariesRequest() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
			}
		}

		/// <summary>
		/// IReadClip_ReadImageByOffset()
		/// </summary>
		public byte[] ReadImageByOffset(int _Offset, int _NumImages, Int64 _PrevImageId, ref int _RetCode)
		{
			string sDiag;
			uint uiOutRetBytes = 0;

			_RetCode = 1;
			try
			{
				if (m_ClipAccessCtrl != null)
				{
					// The result is a copy of the first uiOutRetBytes bytes of the shared buffer.
					// For example, a 5000-byte image read into a 700000-byte buffer returns a
					// 5000-element array. Any non-zero code, any exception or a missing access
					// object gives null.
					_RetCode = (int)m_ClipAccessCtrl.IRI_ImageRequestByOffset(_Offset, _NumImages, _PrevImageId, 1, m_ImageBuffer, out uiOutRetBytes);
					if (_RetCode == 0)
					{
						return m_ImageBuffer.Take((int)uiOutRetBytes).ToArray();
					}
				}
			}
			catch (System.Exception ex)
			{
				sDiag = string.Format("ClipLocal[{0}]::ReadImageByOffset() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
			}
			return null;
		}

		/// <summary>
		/// IReadClip_ReadImageById()
		/// </summary>
		public byte[] ReadImageById(Int64 _ImageId, ref int _RetCode)
		{
			string sDiag;
			uint uiOutRetBytes = 0;

			_RetCode = 1;
			try
			{
				if (m_ClipAccessCtrl != null)
				{
					// Same buffer handling as ReadImageByOffset, with the image chosen by its id
					// alone.
					_RetCode = (int)m_ClipAccessCtrl.IRI_ImageRequestById(_ImageId, m_ImageBuffer, out uiOutRetBytes);
					if (_RetCode == 0)
					{
						return m_ImageBuffer.Take((int)uiOutRetBytes).ToArray();
					}
				}
			}
			catch (System.Exception ex)
			{
				sDiag = string.Format("ClipLocal[{0}]::ReadImageById() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
			}
			return null;
		}

		/// <summary>
		/// IReadClip_ReadImageByTime()
		/// </summary>
		public byte[] ReadImageByTime(Int64 _TimeStamp, Int64 _PrevImageId, ref int _RetCode)
		{
			string sDiag;
			uint uiOutRetBytes = 0;

			_RetCode = 1;
			try
			{
				if (m_ClipAccessCtrl != null)
				{
					// Same as ReadImageByOffset, except the image is found by time stamp, starting
					// from _PrevImageId.
					_RetCode = (int)m_ClipAccessCtrl.IRI_ImageRequestByTime(_TimeStamp, _PrevImageId, 1, m_ImageBuffer, out uiOutRetBytes);
					if (_RetCode == 0)
					{
						return m_ImageBuffer.Take((int)uiOutRetBytes).ToArray();
					}
				}
			}
			catch (System.Exception ex)
			{
				sDiag = string.Format("ClipLocal[{0}]::ReadImageByTime() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
			}
			return null;
		}

		/// <summary>
		/// IReadClip_ReadImageUpper()
		/// </summary>
		public byte[] ReadImageUpper(ref int _RetCode)
		{
			string sDiag;
			uint uiOutRetBytes = 0;

			_RetCode = 1;
			try
			{
				if (m_ClipAccessCtrl != null)
				{
					// Reads the image at the upper boundary reported by BoundariesRequest into the
					// shared buffer.
					_RetCode = (int)m_ClipAccessCtrl.IRI_ImageRequestUpper(1, m_ImageBuffer, out uiOutRetBytes);
					if (_RetCode == 0)
					{
						return m_ImageBuffer.Take((int)uiOutRetBytes).ToArray();
					}
				}
			}
			catch (System.Exception ex)
			{
				sDiag = string.Format("ClipLocal[{0}]::ReadImageUpper() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
			}
			return null;
		}

		/// <summary>
		/// IReadClip_ReadImageLower()
		/// </summary>
		public byte[] ReadImageLower(ref int _RetCode)
		{
			string sDiag;
			uint uiOutRetBytes = 0;

			_RetCode = 1;
			try
			{
				if (m_ClipAccessCtrl != null)
				{
					// Counterpart of ReadImageUpper for the lower boundary.
					_RetCode = (int)m_ClipAccessCtrl.IRI_ImageRequestLower(1, m_ImageBuffer, out uiOutRetBytes);
					if (_RetCode == 0)
					{
						return m_ImageBuffer.Take((int)uiOutRetBytes).ToArray();
					}
				}
			}
			catch (System.Exception ex)
			{
				sDiag = string.Format("ClipLocal[{0}]::ReadImageLower() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
			}
			return null;
		}
#endregion IReadClip

#region IWriteClip
		/// <summary>
		/// IWriteClip_WriteImages()
		/// </summary>
		public int WriteImages(ref MultiBufferImage2020 _MultiBufferImage2020)
		{
			string sDiag;
			// Returns 1 when there is no access object or an exception is thrown; otherwise it
			// returns the access object's code cast to int.
			int iRet = 1;

			try
			{
				if (m_ClipAccessCtrl != null)
				{
					// The ref argument is passed on without being reassigned, so the caller's
					// variable is not replaced here.
					iRet = (int)m_ClipAccessCtrl.IWI_WriteImage(_MultiBufferImage2020);
				}
			}
			catch (System.Exception ex)
			{
				sDiag = string.Format("ClipLocal[{0}]::WriteImages() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
			}

			return iRet;
		}

		/// <summary>
		/// IWriteClip_WriteXmlValue()
		/// </summary>
		public int WriteXmlValue(string _Path, string _Tag, Variant _vValue)
		{
			string sDiag;
			int iRet = 1;

			try
			{
				if (m_ClipAccessCtrl != null)
				{
					// Uses the same setter that Open uses to write default GroupId and New tags;
					// the path and tag are passed through without checks.
					iRet = (int)m_ClipAccessCtrl.IXML_SetValue(_Path, _Tag, _vValue);
				}
			}
			catch (System.Exception ex)
			{
				sDiag = string.Format("ClipLocal[{0}]::WriteXmlValue() Exception = {1}", m_DiagId.ToString(), ex.Message);
				System.Diagnostics.Trace.WriteLine(sDiag);
			}

			return iRet;
		}
#endregion IWriteClip

		/// <summary>
		/// Local_m_ImageCreate()
		/// </summary>
		private void m_ImageCreate()
		{
			// Open allocates this buffer once, at least 700000 bytes or the clip's maximum image
			// size and room for the image record's header if larger, and every ReadImage* call
			// reuses it as the destination. Reads made before a successful Open have no buffer to
			// fill.
			m_ImageBufferSize = (int)Math.Max(700000u, m_MaxImageSize + 4096u);
			// For example, a maximum image size of 1000000 gives 1004096 bytes, while 500000 gives
			// 504096, which is below the floor, so 700000 is used. The sum is computed as uint and
			// then cast to int.
			m_ImageBuffer = new byte[m_ImageBufferSize];
		}
	}
}
