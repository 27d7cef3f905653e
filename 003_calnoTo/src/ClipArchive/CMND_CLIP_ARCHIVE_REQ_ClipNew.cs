using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.ClipArchive
{
	//*****************************************************************************
	/// <summary>
	/// Provides methods to serialize/deserialize a ClipArchive class to or from a byte array.
	/// </summary>
	public class CMND_CLIP_ARCHIVE_REQ_ClipNew: ByteArrayBase
	{
		private Guid m_Id = Guid.Empty;
		private string m_Path = string.Empty;
		private string m_Name = string.Empty;
		private Clip.enumClipStatus m_Status;
		private Clip.enumClipType m_Type;
		private long m_MarkerTime;
		private string m_OriginalLocation = string.Empty;
		private string m_Comment = string.Empty;
		private int m_PercentComplete;
		private Guid m_GroupId = Guid.Empty;
		private string m_GroupComment = string.Empty;
		private Guid m_FolderId = Guid.Empty;
		private bool m_New;

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_Id">Id</param>
		///<param name="_Path">Clip path</param>
		///<param name="_Name">Name</param>
		///<param name="_Status">Status</param>
		///<param name="_Type">Clip type</param>
		///<param name="_MarkerTime">Marker time</param>
		///<param name="_OriginalLocation">Original location</param>
		///<param name="_Comment">Comment</param>
		///<param name="_PercentComplete">Percent complete</param>
		///<param name="_GroupId">Group Id</param>
		///<param name="_GroupComment">Group Comment</param>
		///<param name="_FolderId">Folder id</param>
		///<param name="_New">New flag</param>
		public CMND_CLIP_ARCHIVE_REQ_ClipNew(Guid _Id, string _Path, string _Name, Clip.enumClipStatus _Status, Clip.enumClipType _Type, long _MarkerTime, string _OriginalLocation, string _Comment, int _PercentComplete, Guid _GroupId, string _GroupComment, Guid _FolderId, bool _New) 
		{
			// Id 17 marks the new clip request.
			m_ByteArrayId = 17;
			m_Id = _Id;
			m_Path = _Path;
			m_Name = _Name;
			m_Status = _Status;
			m_Type = _Type;
			m_MarkerTime = _MarkerTime;
			m_OriginalLocation = _OriginalLocation;
			m_Comment = _Comment;
			m_PercentComplete = _PercentComplete;
			m_GroupId = _GroupId;
			m_GroupComment = _GroupComment;
			m_FolderId = _FolderId;
			m_New = _New;
		}

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_Data">Serialized CMND_CLIP_ARCHIVE_REQ_ClipNew class.</param>
		public CMND_CLIP_ARCHIVE_REQ_ClipNew(byte[] _Data) 
		{
			m_ByteArrayId = 17;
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
		/// Clip id
		/// </summary>
		public Guid Id
		{
			get {		
				return m_Id;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Clip path
		/// </summary>
		public string Path
		{
			get {		
				return m_Path;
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
		/// Status
		/// </summary>
		public Clip.enumClipStatus Status
		{
			get {		
				return m_Status;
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
		/// Original location
		/// </summary>
		public string OriginalLocation
		{
			get {		
				return m_OriginalLocation;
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
		/// Percent complete
		/// </summary>
		public int PercentComplete
		{
			get {		
				return m_PercentComplete;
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
		/// New flag
		/// </summary>
		public bool New
		{
			get {		
				return m_New;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Returns a string representation of this object
		/// </summary>
		/// <returns>String representation</returns>
		public override string ToString()
		{
			return "Clip Cmnd Request: Clip New";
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
			v.ArrayAddField(m_Id.ToString());
			v.ArrayAddField(m_Path);
			v.ArrayAddField(m_Name);
			// Status and type are sent as ints and cast back to their enums without a range check.
			v.ArrayAddField((int)m_Status);
			v.ArrayAddField((int)m_Type);
			v.ArrayAddField(m_MarkerTime);
			v.ArrayAddField(m_OriginalLocation);
			v.ArrayAddField(m_Comment);
			v.ArrayAddField(m_PercentComplete);
			v.ArrayAddField(m_GroupId.ToString());
			v.ArrayAddField(m_GroupComment);
			v.ArrayAddField(m_FolderId.ToString());
			// The flag is sent as text and parsed back by Convert.ToBoolean.
			v.ArrayAddField(m_New.ToString());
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
				// Reads fields 1 to 13 in the write order; a mismatch throws a cast or format
				// error.
				m_Id = new Guid((string)v.GetField(1));
				m_Path = (string)v.GetField(2);
				m_Name = (string)v.GetField(3);
				m_Status = (Clip.enumClipStatus)(int)v.GetField(4);
				m_Type = (Clip.enumClipType)(int)v.GetField(5);
				m_MarkerTime = (long)v.GetField(6);
				m_OriginalLocation = (string)v.GetField(7);
				m_Comment = (string)v.GetField(8);
				m_PercentComplete = (int)v.GetField(9);
				m_GroupId = new Guid((string)v.GetField(10));
				m_GroupComment = (string)v.GetField(11);
				m_FolderId = new Guid((string)v.GetField(12));
				m_New = Convert.ToBoolean((string)v.GetField(13));
				return;
			}
			else
			{
				throw new ArgumentException("Byte array is not compatible with this class");
			}
		}
	}
}
