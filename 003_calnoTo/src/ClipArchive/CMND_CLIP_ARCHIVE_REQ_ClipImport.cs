using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.ClipArchive
{
	//*****************************************************************************
	/// <summary>
	/// Provides methods to serialize/deserialize a ClipArchive class to or from a byte array.
	/// </summary>
	public class CMND_CLIP_ARCHIVE_REQ_ClipImport: ByteArrayBase
	{
		private string m_Name;
		private Clip.enumClipType m_Type;
		private long m_MarkerTime;
		private string m_Comment;
		private Guid m_GroupId = Guid.Empty;
		private string m_GroupComment;
		private Guid m_FolderId = Guid.Empty;

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_Name">Clip name</param>
		///<param name="_Type">Clip type</param>
		///<param name="_MarkerTime">Marker time</param>
		///<param name="_Comment">Comment</param>
		///<param name="_GroupId">Group Id</param>
		///<param name="_GroupComment">Group Comment</param>
		///<param name="_FolderId">Folder id</param>
		public CMND_CLIP_ARCHIVE_REQ_ClipImport(string _Name, Clip.enumClipType _Type, long _MarkerTime, string _Comment, Guid _GroupId, string _GroupComment, Guid _FolderId) 
		{
			// Id 14 marks a clip import request.
			m_ByteArrayId = 14;
			m_Name = _Name;
			m_Type = _Type;
			m_MarkerTime = _MarkerTime;
			m_Comment = _Comment;
			m_GroupId = _GroupId;
			m_GroupComment = _GroupComment;
			m_FolderId = _FolderId;
		}

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_Data">Serialized CMND_CLIP_ARCHIVE_REQ_ClipImport class.</param>
		public CMND_CLIP_ARCHIVE_REQ_ClipImport(byte[] _Data) 
		{
			m_ByteArrayId = 14;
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
		/// Name
		/// </summary>
		public string Name
		{
			get {		
				return m_Name;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Clip type
		/// </summary>
		public Clip.enumClipType Type
		{
			get {		
				return m_Type;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Marker time ticks
		/// </summary>
		public long MarkerTime
		{
			get {		
				return m_MarkerTime;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Comment
		/// </summary>
		public string Comment
		{
			get {		
				return m_Comment;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Group id
		/// </summary>
		public Guid GroupId
		{
			get {		
				return m_GroupId;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Group Comment
		/// </summary>
		public string GroupComment
		{
			get {		
				return m_GroupComment;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Folder id
		/// </summary>
		public Guid FolderId
		{
			get {		
				return m_FolderId;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Returns a string representation of this object
		/// </summary>
		/// <returns>String representation</returns>
		public override string ToString()
		{
			return "Clip Cmnd Request: Add Clip";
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
			v.ArrayAddField(m_Name);
			// The enum is sent as int and cast back on read, so enum values must mean the same on
			// both sides.
			v.ArrayAddField((int)m_Type);
			// Marker time is written as a long and read back with a long cast; writing another
			// numeric type would break the read.
			v.ArrayAddField(m_MarkerTime);
			v.ArrayAddField(m_Comment);
			// Group and folder ids travel as Guid strings; Guid.Empty round-trips as the all-zero
			// string.
			v.ArrayAddField(m_GroupId.ToString());
			v.ArrayAddField(m_GroupComment);
			v.ArrayAddField(m_FolderId.ToString());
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
				m_Name = (string)v.GetField(1);
				// The int is cast to the enum without a range check, so an unknown number becomes
				// an undefined enum value.
				m_Type = (Clip.enumClipType)(int)v.GetField(2);
				m_MarkerTime = (long)v.GetField(3);
				m_Comment = (string)v.GetField(4);
				// Fields 5 and 7 must hold Guid strings, otherwise a FormatException is thrown.
				m_GroupId = new Guid((string)v.GetField(5));
				m_GroupComment = (string)v.GetField(6);
				m_FolderId = new Guid((string)v.GetField(7));
				return;
			}
			else
			{
				throw new ArgumentException("Byte array is not compatible with this class");
			}
		}
	}
}
