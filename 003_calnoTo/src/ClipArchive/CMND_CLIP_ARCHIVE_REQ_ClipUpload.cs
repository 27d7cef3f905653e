using System;
using System.Net;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.ClipArchive
{
	//*****************************************************************************
	/// <summary>
	/// Provides methods to serialize/deserialize a ClipArchive class to or from a byte array.
	/// </summary>
	public class CMND_CLIP_ARCHIVE_REQ_ClipUpload: ByteArrayBase
	{
		private Guid m_SrcClipId;
		private string m_DestComputer;
		private IPAddress m_DestIPAddress;
		private WcfConnection.enumWcfConnectionType m_DestConnectionType;
		private int m_DestHttpPort;
		private int m_DestNetTcpPort;
		private int m_DestSendTimeout;
		private Guid m_DestClipArchiveId;
		private string m_DestClipPath;
		private Guid m_DestGroupId;
		private Guid m_DestFolderId;

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_SrcClipId">Clip id of source clip</param>
		///<param name="_DestComputer">Computer name where destination clip archive is hosted</param>
		///<param name="_DestIPAddress">IP address of computer where destination clip archive is hosted</param>
		///<param name="_DestConnectionType">Destination connection type</param>
		///<param name="_DestHttpPort">Destination http port</param>
		///<param name="_DestNetTcpPort">Destination net tcp port</param>
		///<param name="_DestSendTimeout">Destination send timeout</param>
		///<param name="_DestClipArchiveId">Destination clip archive id</param>
		///<param name="_DestClipPath">Destination clip path</param>
		///<param name="_DestGroupId">Group Id</param>
		///<param name="_DestFolderId">Folder id</param>
		public CMND_CLIP_ARCHIVE_REQ_ClipUpload(Guid _SrcClipId, string _DestComputer, IPAddress _DestIPAddress, WcfConnection.enumWcfConnectionType _DestConnectionType, int _DestHttpPort, int _DestNetTcpPort, int _DestSendTimeout, Guid _DestClipArchiveId, string _DestClipPath, Guid _DestGroupId, Guid _DestFolderId) 
		{
			// Id 16 marks the clip upload request.
			m_ByteArrayId = 16;
			m_SrcClipId = _SrcClipId;
			m_DestComputer = _DestComputer;
			m_DestIPAddress = _DestIPAddress;
			m_DestConnectionType = _DestConnectionType;
			m_DestHttpPort = _DestHttpPort;
			m_DestNetTcpPort = _DestNetTcpPort;
			m_DestSendTimeout = _DestSendTimeout;
			m_DestClipArchiveId = _DestClipArchiveId;
			m_DestClipPath = _DestClipPath;
			m_DestGroupId = _DestGroupId;
			m_DestFolderId = _DestFolderId;
		}

		//*****************************************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		///<param name="_Data">Serialized CMND_CLIP_ARCHIVE_REQ_ClipUpload class.</param>
		public CMND_CLIP_ARCHIVE_REQ_ClipUpload(byte[] _Data) 
		{
			m_ByteArrayId = 16;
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
		/// Source clip id
		/// </summary>
		public Guid SrcClipId
		{
			get {		
				return m_SrcClipId;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Destinazion computer name
		/// </summary>
		public string DestComputer
		{
			get {		
				return m_DestComputer;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Destinazion ip address
		/// </summary>
		public IPAddress DestIPAddress
		{
			get {		
				return m_DestIPAddress;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Destinazion connection type
		/// </summary>
		public WcfConnection.enumWcfConnectionType DestConnectionType
		{
			get {		
				return m_DestConnectionType;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Destinazion http port
		/// </summary>
		public int DestHttpPort
		{
			get {		
				return m_DestHttpPort;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Destinazion net tcp port
		/// </summary>
		public int DestNetTcpPort
		{
			get {		
				return m_DestNetTcpPort;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Destinazion send timeout
		/// </summary>
		public int DestSendTimeout
		{
			get {		
				return m_DestSendTimeout;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Destination clip archive id
		/// </summary>
		public Guid DestClipArchiveId
		{
			get {		
				return m_DestClipArchiveId;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Destination clip path
		/// </summary>
		public string DestClipPath
		{
			get {		
				return m_DestClipPath;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Group Id
		/// </summary>
		public Guid DestGroupId
		{
			get {		
				return m_DestGroupId;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Folder id
		/// </summary>
		public Guid DestFolderId
		{
			get {		
				return m_DestFolderId;
			}
		}

		//*****************************************************************************
		/// <summary>
		/// Returns a string representation of this object
		/// </summary>
		/// <returns>String representation</returns>
		public override string ToString()
		{
			return "Clip Archive Cmnd Request: Upload Clip";
		}

		//*****************************************************************************
		/// <summary>
		/// Serializes the Clip Archive.
		/// </summary>
		/// <returns>A serialized byte array of this object's properties.</returns>
		public override byte[] ToByteArray() 
		{	
            string s;
			Variant v = new Variant();
			try
			{
				v.ArrayAddField(m_ByteArrayId);
	            v.ArrayAddField(m_SrcClipId.ToString());
				v.ArrayAddField(m_DestComputer);
				// The address is sent as text and rebuilt with IPAddress.Parse; a null address
				// throws here.
				v.ArrayAddField(m_DestIPAddress.ToString());
				v.ArrayAddField((int)m_DestConnectionType);
				v.ArrayAddField(m_DestHttpPort);
				v.ArrayAddField(m_DestNetTcpPort);
				v.ArrayAddField(m_DestSendTimeout);
				v.ArrayAddField(m_DestClipArchiveId.ToString());
				v.ArrayAddField(m_DestClipPath);
				v.ArrayAddField(m_DestGroupId.ToString());
				v.ArrayAddField(m_DestFolderId.ToString());
			}
			catch (Exception ex)
			{
                // The trace text names another class, so searches for this class name will not
                // find these entries.
                s = string.Format("CMND_CLIP_ARCHIVE_REQ_MakeClip().ToByteArray() _EXCEPTION = {0}", ex.Message);
                System.Diagnostics.Trace.WriteLine(s);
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
            string s;
			try
			{
				Variant v = new Variant();
				v.FromByteArray(_Data);
				// The id check and all field reads sit inside the try; any failure, including the
				// wrong message type, is traced and then rethrown.
				int iObjectId = (int)v.GetField(0);
				if (iObjectId == m_ByteArrayId)
				{
	                m_SrcClipId = new Guid((string)v.GetField(1));
					m_DestComputer = (string)v.GetField(2);
					// Field 3 must be a textual address that IPAddress.Parse accepts.
					m_DestIPAddress = IPAddress.Parse((string)v.GetField(3));
					m_DestConnectionType = (WcfConnection.enumWcfConnectionType)(int)v.GetField(4);
					m_DestHttpPort = (int)v.GetField(5);
					m_DestNetTcpPort = (int)v.GetField(6);
					m_DestSendTimeout = (int)v.GetField(7);
	                m_DestClipArchiveId = new Guid((string)v.GetField(8));
					m_DestClipPath = (string)v.GetField(9);
					m_DestGroupId = new Guid((string)v.GetField(10));
                    // Positions 1 to 11 must follow the write order in ToByteArray exactly.
                    m_DestFolderId = new Guid((string)v.GetField(11));
				}
				else
				{
					throw new ArgumentException("Byte array is not compatible with this class");
				}
			}
			catch (Exception ex)
			{
                s = string.Format("CMND_CLIP_ARCHIVE_REQ_MakeClip().m_FromByteArray() _EXCEPTION = {0}", ex.Message);
                System.Diagnostics.Trace.WriteLine(s);
                throw;
			}
		}
	}
}
