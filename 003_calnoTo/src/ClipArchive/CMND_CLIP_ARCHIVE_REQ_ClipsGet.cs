using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.ClipArchive
{
	//*****************************************************************************
	/// <summary>
	/// Provides methods to serialize/deserialize a ClipArchive class to or from a byte array.
	/// </summary>
	public class CMND_CLIP_ARCHIVE_REQ_ClipsGet: ByteArrayBase
	{
		private int m_PrevClipCount;
		private int m_NumberRequested;

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_PrevClipCount">Count of previous clips returned</param>
		///<param name="_NumberRequested">Number requested</param>
		public CMND_CLIP_ARCHIVE_REQ_ClipsGet(int _PrevClipCount, int _NumberRequested) 
		{
			// Id 12 is shared with the clip list reply, so the id check alone cannot tell a
			// request of this kind from that reply.
			m_ByteArrayId = 12;
			m_PrevClipCount = _PrevClipCount;
			m_NumberRequested = _NumberRequested;
		}

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_Data">Serialized CMND_CLIP_ARCHIVE_REQ_ClipsGet class.</param>
		public CMND_CLIP_ARCHIVE_REQ_ClipsGet(byte[] _Data) 
		{
			m_ByteArrayId = 12;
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
			// Fields are id, previous count, number requested; the reader takes them by position
			// in this order.
			v.ArrayAddField(m_ByteArrayId);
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
				// The casts expect int fields; a field of another type throws an
				// InvalidCastException.
				m_PrevClipCount = (int)v.GetField(1);
				m_NumberRequested = (int)v.GetField(2);
				return;
			}
			else
			{
				throw new ArgumentException("Byte array is not compatible with this class");
			}
		}
	}
}
