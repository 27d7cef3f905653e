using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.ClipArchive
{
	//*****************************************************************************
	/// <summary>
	/// Provides methods to serialize/deserialize a ClipArchive class to or from a byte array.
	/// </summary>
	public class CMND_CLIP_ARCHIVE_REPLY_ClipsGet: ByteArrayBase
	{
		private int m_MoreClips;
		/// <summary>
		/// Holds one row per clip, with 18 columns in the order AddClipInfo writes them.
		/// </summary>
		private Variant m_vClipInfo;

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		public CMND_CLIP_ARCHIVE_REPLY_ClipsGet()
		{
			// Id 12 is the same as the clip list request, so one can be rebuilt from the other's
			// data whenever the fields happen to cast.
			m_ByteArrayId = 12;
			m_vClipInfo = new Variant();
		}

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_Data">Serialized CMND_CLIP_ARCHIVE_REPLY_ClipsGet class.</param>
		public CMND_CLIP_ARCHIVE_REPLY_ClipsGet(byte[] _Data) 
		{
			m_ByteArrayId = 12;
			// Created before reading so the instance has a row store even before the read replaces
			// it.
			m_vClipInfo = new Variant();
			m_FromByteArray(_Data);
		}

		//*****************************************************************************
		/// <summary>
		/// ByteArray class id
		/// </summary>
		public int CommandId
		{
			get {		
				return m_ByteArrayId;
			}
		}
		//*****************************************************************************
		/// <summary>
		/// More clips property
		/// </summary>
		public int MoreClips
		{
			set {		
				m_MoreClips = value;
			}
			get {		
				return m_MoreClips;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Number of rows in m_vClipInfo
		/// </summary>
		public int Count
		{
			get {		
				// Number of clip rows added or received, not the number of fields in the message.
				return m_vClipInfo.GetNumRows();
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Add a clip info record
		/// </summary>
		///<param name="_ClipInfo">Clip info record</param>
		public void AddClipInfo(Clip.ClipInfo _ClipInfo)
		{
			// The column order here is the contract for GetClipInfo; adding or moving a column
			// needs the same change there.
			m_vClipInfo.ArrayAddRow(new object[] {
									_ClipInfo.Id.ToString(), 
									(int)_ClipInfo.Type, 
									_ClipInfo.OriginalLocation, 
									_ClipInfo.MarkerTime, 
									_ClipInfo.Comment, 
									(int)_ClipInfo.Status, 
									_ClipInfo.FullFileName, 
									_ClipInfo.PercentComplete, 
									(int)_ClipInfo.PixelType, 
									_ClipInfo.MaxWidth,
									_ClipInfo.MaxHeight,
									_ClipInfo.MaxImageSize,
									_ClipInfo.Size,
									_ClipInfo.GroupId.ToString(),
									_ClipInfo.GroupComment,
									_ClipInfo.FolderId.ToString(),
									_ClipInfo.New.ToString(),
									_ClipInfo.DefaultImage });
		}

		//*****************************************************************************
		/// <summary>
		/// Get a clip info record
		/// </summary>
		///<param name="_Index">Row of m_vClipInfo</param>
		public Clip.ClipInfo GetClipInfo(int _Index)
		{
			Clip.ClipInfo ci = new Clip.ClipInfo();
			ci.Id = new Guid((string)m_vClipInfo.GetField(0, _Index));
			ci.Type = (Clip.enumClipType)(int)m_vClipInfo.GetField(1, _Index);
			ci.OriginalLocation = (string)m_vClipInfo.GetField(2, _Index);
			ci.MarkerTime = (long)m_vClipInfo.GetField(3, _Index);
			ci.Comment = (string)m_vClipInfo.GetField(4, _Index);
			ci.Status = (Clip.enumClipStatus)(int)m_vClipInfo.GetField(5, _Index);
			ci.FullFileName = (string)m_vClipInfo.GetField(6, _Index);
			ci.PercentComplete = (int)m_vClipInfo.GetField(7, _Index);
			ci.PixelType = (Images.enumPixelFormat)(int)m_vClipInfo.GetField(8, _Index);
			ci.MaxWidth = (int)m_vClipInfo.GetField(9, _Index);
			ci.MaxHeight = (int)m_vClipInfo.GetField(10, _Index);
			ci.MaxImageSize = (uint)m_vClipInfo.GetField(11, _Index);
			ci.Size = (long)m_vClipInfo.GetField(12, _Index);
			ci.GroupId = new Guid((string)m_vClipInfo.GetField(13, _Index));
			ci.GroupComment = (string)m_vClipInfo.GetField(14, _Index);
			ci.FolderId = new Guid((string)m_vClipInfo.GetField(15, _Index));
			// Reads the text written by bool.ToString; other text throws a FormatException.
			ci.New = Convert.ToBoolean((string)m_vClipInfo.GetField(16, _Index));
			ci.DefaultImage = (byte[])m_vClipInfo.GetField(17, _Index);
			return ci;
		}

		//*****************************************************************************
		/// <summary>
		/// Returns a string representation of this object
		/// </summary>
		/// <returns>String representation</returns>
		public override string ToString()
		{
			return "Clip Archive Cmnd Reply: Computer Name Get";
		}

		//*****************************************************************************
		/// <summary>
		/// Serializes the Clip Archive.
		/// </summary>
		/// <returns>A serialized byte array of this object's properties.</returns>
		public override byte[] ToByteArray() 
		{	
			Variant v = new Variant();
			v.ArrayAddField(m_ByteArrayId);
			v.ArrayAddField(m_MoreClips);
			// The whole row store is nested as field 2 and taken back whole on read.
			v.ArrayAddField(m_vClipInfo);
			return v.ToByteArray();
		}
		//*******************************************************************************
		/// <summary>
		/// Deserializes a Clip Archive.
		/// </summary>
		/// <param name="_Data">A serialized Clip Archive byte array.</param>
		/// <exception cref="ArgumentException">_Data is not a Clip Archive Array.</exception>
		/// <returns>A Clip Archive object.</returns>
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant v = new Variant();
			v.FromByteArray(_Data);
			int iObjectId = (int)v.GetField(0);
			if (iObjectId == m_ByteArrayId)
			{
				m_MoreClips = (int)v.GetField(1);
				m_vClipInfo = (Variant)v.GetField(2);
				return;
			}
			else
			{
				throw new ArgumentException("Byte array is not compatible with this class");
			}
		}
	}
}
