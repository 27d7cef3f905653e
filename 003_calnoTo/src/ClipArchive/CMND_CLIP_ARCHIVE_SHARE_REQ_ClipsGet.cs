using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.ClipArchive
{
	//*****************************************************************************
	/// <summary>
	/// Provides methods to serialize/deserialize a ClipArchive class to or from a byte array.
	/// </summary>
	public class CMND_CLIP_ARCHIVE_SHARE_REQ_ClipsGet: ByteArrayBase
	{
		private int m_PrevClipCount;
		private int m_NumberRequested;
		private Guid m_ShareId = Guid.Empty;
		private string m_UserName = string.Empty;

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_ShareId">Id of share that this request is for</param>
		///<param name="_UserName">User name</param>
		///<param name="_PrevClipCount">Count of previous clips returned</param>
		///<param name="_NumberRequested">Number requested</param>
		public CMND_CLIP_ARCHIVE_SHARE_REQ_ClipsGet(Guid _ShareId, string _UserName, int _PrevClipCount, int _NumberRequested) 
		{
			// Id 29 separates this share request from the plain clip list request (12), whose
			// layout differs.
			m_ByteArrayId = 29;
			m_ShareId = _ShareId;
			m_UserName = _UserName;
			m_PrevClipCount = _PrevClipCount;
			m_NumberRequested = _NumberRequested;
		}

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_Data">Serialized CMND_CLIP_ARCHIVE_SHARE_REQ_ClipsGet class.</param>
		public CMND_CLIP_ARCHIVE_SHARE_REQ_ClipsGet(byte[] _Data) 
		{
			m_ByteArrayId = 29;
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
		/// Share id
		/// </summary>
		public Guid ShareId
		{
			get {		
				return m_ShareId;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// User name
		/// </summary>
		public string UserName
		{
			get {		
				return m_UserName;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Previous clips count
		/// </summary>
		public int PrevClipCount
		{
			get {		
				return m_PrevClipCount;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Number requested
		/// </summary>
		public int NumberRequested
		{
			get {		
				return m_NumberRequested;
			}
		}
		//*****************************************************************************
		/// <summary>
		/// Returns a string representation of this object
		/// </summary>
		/// <returns>String representation</returns>
		public override string ToString()
		{
			return "Clip Archive Cmnd Request: Clips Get";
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
			// Share id and user name come before the two counts, unlike the plain request where
			// the counts follow the id directly.
			v.ArrayAddField(m_ShareId.ToString());
			v.ArrayAddField(m_UserName);
			v.ArrayAddField(m_PrevClipCount);
			v.ArrayAddField(m_NumberRequested);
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
				// Positions 1 to 4 must match the write order: share id, user name, previous
				// count, number requested.
				m_ShareId = new Guid((string)v.GetField(1));
				m_UserName = (string)v.GetField(2);
				m_PrevClipCount = (int)v.GetField(3);
				m_NumberRequested = (int)v.GetField(4);
				return;
			}
			else
			{
				throw new ArgumentException("Byte array is not compatible with this class");
			}
		}
	}
}
