using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.ClipArchive
{
	//*****************************************************************************
	/// <summary>
	/// Provides methods to serialize/deserialize a ClipArchive class to or from a byte array.
	/// </summary>
	public class CMND_CLIP_ARCHIVE_REPLY_DiskSpaceClipsGet: ByteArrayBase
	{
		private ulong m_DiskSpaceLimit;
		private ulong m_DiskSpaceUsed;

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_DiskSpaceLimit">Disk space limit</param>
		///<param name="_DiskSpaceUsed">Disk space used</param>
		public CMND_CLIP_ARCHIVE_REPLY_DiskSpaceClipsGet(ulong _DiskSpaceLimit, ulong _DiskSpaceUsed) 
		{
			// Id 13 marks the disk space reply.
			m_ByteArrayId = 13;
			m_DiskSpaceLimit = _DiskSpaceLimit;
			m_DiskSpaceUsed = _DiskSpaceUsed;
		}

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_Data">Serialized CMND_CLIP_ARCHIVE_REPLY_DiskSpaceClipsGet class.</param>
		public CMND_CLIP_ARCHIVE_REPLY_DiskSpaceClipsGet(byte[] _Data) 
		{
			m_ByteArrayId = 13;
			m_FromByteArray(_Data);
		}

		//*****************************************************************************
		/// <summary>
		/// Disk space limit
		/// </summary>
		public ulong DiskSpaceLimit 
		{
			get {		
				return m_DiskSpaceLimit;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Disk space used
		/// </summary>
		public ulong DiskSpaceUsed
		{
			get {		
				return m_DiskSpaceUsed;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Returns a string representation of this object
		/// </summary>
		/// <returns>String representation</returns>
		public override string ToString()
		{
			return "Clip Archive Cmnd Reply: Disk Space Clips Get";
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
			// Both values go as ulong and are read with ulong casts, so their types must stay the
			// same on both sides.
			v.ArrayAddField(m_DiskSpaceLimit);
			v.ArrayAddField(m_DiskSpaceUsed);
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
				// The unboxing cast needs a ulong field; any other stored type throws.
				m_DiskSpaceLimit = (ulong)v.GetField(1);
				m_DiskSpaceUsed = (ulong)v.GetField(2);
				return;
			}
			else
			{
				throw new ArgumentException("Byte array is not compatible with this class");
			}
		}
	}
}
