using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.ClipArchive
{
	//*****************************************************************************
	/// <summary>
	/// Provides methods to serialize/deserialize a ClipArchive class to or from a byte array.
	/// </summary>
	public class CMND_CLIP_ARCHIVE_REQ_ClipAbort: ByteArrayBase
	{
		private Guid m_ClipId = Guid.Empty;

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_ClipId">Id of clip</param>
		public CMND_CLIP_ARCHIVE_REQ_ClipAbort(Guid _ClipId) 
		{
			// Id 11 ties serialized data to this class; the byte array constructor checks for the
			// same value.
			m_ByteArrayId = 11;
			m_ClipId = _ClipId;
		}

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_Data">Serialized CMND_CLIP_ARCHIVE_REQ_ClipAbort class.</param>
		public CMND_CLIP_ARCHIVE_REQ_ClipAbort(byte[] _Data) 
		{
			m_ByteArrayId = 11;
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
		/// Id
		/// </summary>
		public Guid ClipId
		{
			get {		
				return m_ClipId;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Returns a string representation of this object
		/// </summary>
		/// <returns>String representation</returns>
		public override string ToString()
		{
			return "Clip Archive Cmnd Reply: Clip Abort";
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
			// The Guid travels as its string form and is parsed back in the reader, so both sides
			// must keep this layout.
			v.ArrayAddField(m_ClipId.ToString());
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
				string sClipId = (string)v.GetField(1);
				// An unparsable string throws a FormatException, so the constructor fails rather
				// than leaving an empty id.
				m_ClipId = new Guid(sClipId);
				return;
			}
			else
			{
				throw new ArgumentException("Byte array is not compatible with this class");
			}
		}
	}
}
