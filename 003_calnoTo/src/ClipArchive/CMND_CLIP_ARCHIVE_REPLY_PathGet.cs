using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.ClipArchive
{
	//*****************************************************************************
	/// <summary>
	/// Provides methods to serialize/deserialize a ClipArchive class to or from a byte array.
	/// </summary>
	public class CMND_CLIP_ARCHIVE_REPLY_PathGet: ByteArrayBase
	{
		private string m_Path = string.Empty;

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_Path">Path</param>
		public CMND_CLIP_ARCHIVE_REPLY_PathGet(string _Path) 
		{
			// Id 15 marks the path reply.
			m_ByteArrayId = 15;
			m_Path = _Path;
		}

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_Data">Serialized CMND_CLIP_ARCHIVE_REPLY_PathGet class.</param>
		public CMND_CLIP_ARCHIVE_REPLY_PathGet(byte[] _Data) 
		{
			m_ByteArrayId = 15;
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
		/// Path
		/// </summary>
		public string Path
		{
			get {		
				return m_Path;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Returns a string representation of this object
		/// </summary>
		/// <returns>String representation</returns>
		public override string ToString()
		{
			return "Clip Cmnd Reply: Path Get";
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
			v.ArrayAddField(m_Path);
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
		
				// Field 1 is the only payload; the path is read as stored, without checks.
				m_Path = (string)v.GetField(1);
				return;
			}
			else
			{
				throw new ArgumentException("Byte array is not compatible with this class");
			}
		}
	}
}
