using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.ClipArchive
{
	//*****************************************************************************
	/// <summary>
	/// Provides methods to serialize/deserialize a ClipArchive class to or from a byte array.
	/// </summary>
	public class CMND_CLIP_ARCHIVE_REQ_ExportClips: ByteArrayBase
	{
		private string m_ExportPath;
		private string m_ExportFileName;
		private Guid[] m_Clips;
		private Guid m_Key;

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_ExportPath">Export path</param>
		///<param name="_ExportFileName">Export file name</param>
		///<param name="_Clips">Array of clip guids</param>
		///<param name="_Key">Clip archive key</param>
		public CMND_CLIP_ARCHIVE_REQ_ExportClips(string _ExportPath, string _ExportFileName, Guid[] _Clips, Guid _Key) 
		{
			// Message type id written as field 0 and checked on rebuild; it must match the id used
			// by the byte array constructor.
			m_ByteArrayId = 10;
			m_ExportPath = _ExportPath;
			m_ExportFileName = _ExportFileName;
			m_Key = _Key;
			// The caller's array is copied, so changing it afterwards does not alter this request;
			// a null array throws here.
			m_Clips = new Guid[_Clips.Length];
			Array.Copy(_Clips, m_Clips, _Clips.Length);
		}

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_Data">Serialized CMND_CLIP_ARCHIVE_REQ_ExportClips class.</param>
		public CMND_CLIP_ARCHIVE_REQ_ExportClips(byte[] _Data) 
		{
			m_ByteArrayId = 10;
			m_FromByteArray(_Data);
		}

		//*****************************************************************************
		/// <summary>
		/// Byte Array class id
		/// </summary>
		public int Id
		{
			get {		
				return m_ByteArrayId;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Export path
		/// </summary>
		public string ExportPath
		{
			get {		
				return m_ExportPath;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Export file name
		/// </summary>
		public string ExportFileName
		{
			get {		
				return m_ExportFileName;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Clip archive key
		/// </summary>
		public Guid Key
		{
			get {		
				return m_Key;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Array of clip guids
		/// </summary>
		public Guid[] Clips
		{
			get {		
				return m_Clips;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Returns a string representation of this object
		/// </summary>
		/// <returns>String representation</returns>
		public override string ToString()
		{
			return "Clip Archive Cmnd Request: Export Clips";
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
			v.ArrayAddField(m_ExportPath);
			v.ArrayAddField(m_ExportFileName);
			// Field order is the wire layout: id, path, file name, key, then one field per clip.
			// Readers depend on this order.
			v.ArrayAddField(m_Key.ToString());
			// Add array of clips
			for (int i = 0; i < m_Clips.Length; i++)
			{
				v.ArrayAddField(m_Clips[i].ToString());
			}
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
				m_ExportPath = (string)v.GetField(1);
				m_ExportFileName = (string)v.GetField(2);
				m_Key = new Guid((string)v.GetField(3));

				// Example: 7 fields in total leaves 7 - 4 = 3 clips. Adding a fixed field before
				// the clips means changing this 4 and the indices below.
				int iLength = v.GetNumFields() - 4; // Reduce number of fields by object Id, path, file name, key
				m_Clips = new Guid[iLength];
				for (int i = 0; i < iLength; i++)
				{
					// Each clip was written as a Guid string, so a malformed string throws a
					// FormatException here.
					m_Clips[i] = new Guid((string)v.GetField(i + 4));
				}
				return;
			}
			else
			{
				// Data of another message type is rejected instead of being read with the wrong
				// layout.
				throw new ArgumentException("Byte array is not compatible with this class");
			}
		}
	}
}
