/*
 * Builds and parses a request message that carries a Guid key and an XML path string. It
 * serializes as three Variant fields: the command id, the key as a Guid string, and the path. The
 * byte-array constructor sets the expected id before parsing and throws ArgumentException when
 * field 0 differs.
 */
using ManagedVariant;	// For packaging the header in a byte array.
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.ConfigFile
{
	public class CMND_CONFIG_FILE_REQ_DeleteSubTree : ByteArrayBase
	{
		private System.Guid m_Key;
		private string m_XmlPath;
		public CMND_CONFIG_FILE_REQ_DeleteSubTree(System.Guid _Key, string _XmlPath)
		{
			m_ByteArrayId = (int)enumConfigFileCommands.DeleteSubTree;
			m_Key = _Key;
			m_XmlPath = _XmlPath;
		}
		public CMND_CONFIG_FILE_REQ_DeleteSubTree(byte[] _Data)
		{
			m_ByteArrayId = (int)enumConfigFileCommands.DeleteSubTree;
			m_FromByteArray(_Data);
		}

		public int CommandId
		{
			get { return m_ByteArrayId; }
		}
		public System.Guid Key
		{
			get { return m_Key; }
		}
		public string XmlPath
		{
			get { return m_XmlPath; }
		}
		public override string ToString()
		{
			return "Config File Cmnd Request: Delete Subtree";
		}
		public override byte[] ToByteArray()
		{
			Variant vByteArray = new Variant();
			vByteArray.ArrayAddField(m_ByteArrayId);
			vByteArray.ArrayAddField(m_Key.ToString());
			vByteArray.ArrayAddField(m_XmlPath);
			return vByteArray.ToByteArray();
		}
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vByteArray = new Variant();
			vByteArray.FromByteArray(_Data);
			int theId = (int)vByteArray.GetField(0);
			if (theId == m_ByteArrayId)
			{
				// The key must be a valid Guid string, or the Guid constructor throws
				// FormatException. Both fields are read only after the id check passes.
				m_Key = new System.Guid((string)vByteArray.GetField(1));
				m_XmlPath = (string)vByteArray.GetField(2);
			}
			else
			{
				throw new System.ArgumentException("Byte array is not compatible with this class");
			}
		}
	}
}
