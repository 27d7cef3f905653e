/*
 * Defines a share-user record and several command messages that serialize to and from byte arrays
 * through a Variant. Each message writes its command id as field 0, followed by its payload
 * fields. Its byte-array constructor sets the expected id first and then calls m_FromByteArray.
 * That method compares field 0 against the expected id and throws ArgumentException on a mismatch.
 * The users reply keeps a table with one row per user, and GetUser turns a row back into a
 * CloudViewShare_User.
 */
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.CloudViewShare
{
	/// <summary>
	/// Class to hold the user info for a single CloudViewShare user
	/// </summary>
	public class CloudViewShare_User
	{
		private string m_UserName = string.Empty;
		private System.Guid m_ShareId = System.Guid.Empty;
		private UserPermissions m_Permissions;
		private bool m_Owner;

		/// <summary>
		/// Lets GetUser in this assembly build an empty user and fill it through the internal
		/// setters.
		/// </summary>
		internal CloudViewShare_User()
		{

		}
		public CloudViewShare_User(string _UserName, System.Guid _ShareId, UserPermissions _Permissions, bool _Owner)
		{
			m_UserName = _UserName;
			m_ShareId = _ShareId;
			m_Permissions = _Permissions;
			m_Owner = _Owner;
		}
		public string UserName
		{
			get { return m_UserName; }
			internal set { m_UserName = value; }
		}
		public System.Guid ShareId
		{
			get { return m_ShareId; }
			internal set { m_ShareId = value; }
		}
		/// <summary>
		/// Unlike the other three properties, this setter is public, so code outside the assembly
		/// can change permissions after construction.
		/// </summary>
		public UserPermissions Permissions
		{
			get { return m_Permissions; }
			set { m_Permissions = value; }
		}
		public bool Owner
		{
			get { return m_Owner; }
			internal set { m_Owner = value; }
		}
	}

#region "Reply Classes"
	public class CMND_CLOUD_VIEW_SHARE_REPLY_Name : ByteArrayBase
	{
		private string m_Name = string.Empty;

		public CMND_CLOUD_VIEW_SHARE_REPLY_Name(string _Name)
		{
			// Stored so that ToByteArray writes it as field 0 and CommandId reports it.
			m_ByteArrayId = (int)enumCloudViewShareCommands.Name;
			m_Name = _Name;
		}
		public CMND_CLOUD_VIEW_SHARE_REPLY_Name(byte[] _Data)
		{
			// This id must be assigned before parsing, because m_FromByteArray checks field 0 of
			// the incoming data against it.
			m_ByteArrayId = (int)enumCloudViewShareCommands.Name;
			m_FromByteArray(_Data);
		}

		public int CommandId
		{
			get { return m_ByteArrayId; }
		}
		public string Name
		{
			get { return m_Name; }
		}
		public override string ToString()
		{
			return "Cloud View Share Cmnd Reply: Name Get";
		}
		public override byte[] ToByteArray()
		{
			// The layout is field 0 for the command id and field 1 for the name string.
			Variant vByteArray = new Variant();
			vByteArray.ArrayAddField(m_ByteArrayId);
			vByteArray.ArrayAddField(m_Name);
			return vByteArray.ToByteArray();
		}
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vByteArray = new Variant();
			vByteArray.FromByteArray(_Data);
			int theId = (int)vByteArray.GetField(0);
			if (theId == m_ByteArrayId)
			{
				m_Name = (string)vByteArray.GetField(1);
			}
			else
			{
				// For example, passing the bytes of a ClipArchiveId reply to this constructor ends
				// here, because its field 0 carries a different command id.
				throw new System.ArgumentException("Byte array is not compatible with this class");
			}
		}
	}

	public class CMND_CLOUD_VIEW_SHARE_REPLY_ClipArchiveId : ByteArrayBase
	{
		private System.Guid m_Id = System.Guid.Empty;

		public CMND_CLOUD_VIEW_SHARE_REPLY_ClipArchiveId(System.Guid _Id)
		{
			m_ByteArrayId = (int)enumCloudViewShareCommands.ClipArchiveId;
			m_Id = _Id;
		}
		public CMND_CLOUD_VIEW_SHARE_REPLY_ClipArchiveId(byte[] _Data)
		{
			m_ByteArrayId = (int)enumCloudViewShareCommands.ClipArchiveId;
			m_FromByteArray(_Data);
		}

		public int CommandId
		{
			get { return m_ByteArrayId; }
		}
		public System.Guid Id
		{
			get { return m_Id; }
		}
		public override string ToString()
		{
			return "Cloud View Cmnd Reply: Id Get";
		}
		public override byte[] ToByteArray()
		{
			Variant vByteArray = new Variant();
			vByteArray.ArrayAddField(m_ByteArrayId);
			// The Guid travels as its default string form, 32 hex digits with hyphens, and
			// m_FromByteArray parses it back.
			vByteArray.ArrayAddField(m_Id.ToString());
			return vByteArray.ToByteArray();
		}
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vByteArray = new Variant();
			vByteArray.FromByteArray(_Data);
			int theId = (int)vByteArray.GetField(0);
			if (theId == m_ByteArrayId)
			{
				var theString = (string)vByteArray.GetField(1);
				// The Guid string constructor throws FormatException if field 1 is not a valid
				// Guid string.
				m_Id = new System.Guid(theString);
			}
			else
			{
				throw new System.ArgumentException("Byte array is not compatible with this class");
			}
		}
	}

	public class CMND_CLOUD_VIEW_SHARE_REPLY_UsersGet : ByteArrayBase
	{
		/// <summary>
		/// Holds one row per user with four columns: name, share id string, permissions as int, and
		/// owner as text.
		/// </summary>
		private Variant m_vUsers;

		public CMND_CLOUD_VIEW_SHARE_REPLY_UsersGet()
		{
			m_ByteArrayId = (int)enumCloudViewShareCommands.ShareUsers;
			// Starts with an empty table that AddUser appends rows to.
			m_vUsers = new Variant();
		}
		public CMND_CLOUD_VIEW_SHARE_REPLY_UsersGet(byte[] _Data)
		{
			m_ByteArrayId = (int)enumCloudViewShareCommands.ShareUsers;
			m_vUsers = new Variant();
			m_FromByteArray(_Data);
		}

		public int CommandId
		{
			get { return m_ByteArrayId; }
		}
		public int Count
		{
			get { return m_vUsers.GetNumRows(); }
		}
		public void AddUser(CloudViewShare_User _User)
		{
			// Owner is stored as bool.ToString(), which gives "True" or "False", so GetUser must
			// parse it back with Convert.ToBoolean.
			m_vUsers.ArrayAddRow(_User.UserName, _User.ShareId.ToString(), (int)_User.Permissions, _User.Owner.ToString());
		}
		public CloudViewShare_User GetUser(int _Index)
		{
			CloudViewShare_User User = new CloudViewShare_User();
			// _Index selects the row, and the columns are read in the same order AddUser wrote
			// them.
			User.UserName = (string)m_vUsers.GetField(0, _Index);
			User.ShareId = new System.Guid((string)m_vUsers.GetField(1, _Index));
			// The stored int is cast back to the enum without a range check, so any number in the
			// data becomes a UserPermissions value.
			User.Permissions = (UserPermissions)(int)m_vUsers.GetField(2, _Index);
			// Convert.ToBoolean accepts "True" or "False" regardless of case, and throws
			// FormatException for other text.
			User.Owner = System.Convert.ToBoolean((string)m_vUsers.GetField(3, _Index));
			return User;
		}
		public override string ToString()
		{
			return "CloudViewShare Cmnd Reply: Users Get";
		}
		public override byte[] ToByteArray()
		{
			Variant vByteArray = new Variant();
			vByteArray.ArrayAddField(m_ByteArrayId);
			// The whole user table is nested as field 1, so a single byte array carries every row.
			vByteArray.ArrayAddField(m_vUsers);
			return vByteArray.ToByteArray();
		}
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vByteArray = new Variant();
			vByteArray.FromByteArray(_Data);
			int theId = (int)vByteArray.GetField(0);
			if (theId == m_ByteArrayId)
			{
				// Replaces the empty table made in the constructor with the table parsed from the
				// data, so earlier AddUser rows are not kept.
				m_vUsers = (Variant)vByteArray.GetField(1);
			}
			else
			{
				throw new System.ArgumentException("Byte array is not compatible with this class");
			}
		}
	}
#endregion

#region "Request Classes"
	public class CMND_CLOUD_VIEW_SHARE_REQ_UserAccept : ByteArrayBase
	{
		private string m_UserName = string.Empty;

		public CMND_CLOUD_VIEW_SHARE_REQ_UserAccept(string _UserName)
		{
			// Uses the same two-field layout as the other request classes, command id then user
			// name; only the id tells the messages apart.
			m_ByteArrayId = (int)enumCloudViewShareCommands.UserAccept;
			m_UserName = _UserName;
		}
		public CMND_CLOUD_VIEW_SHARE_REQ_UserAccept(byte[] _Data)
		{
			m_ByteArrayId = (int)enumCloudViewShareCommands.UserAccept;
			m_FromByteArray(_Data);
		}

		public int CommandId
		{
			get { return m_ByteArrayId; }
		}
		public string UserName
		{
			get { return m_UserName; }
		}
		public override string ToString()
		{
			return "Cloud View Share Cmnd Reply: Name Get";
		}
		public override byte[] ToByteArray()
		{
			Variant vByteArray = new Variant();
			vByteArray.ArrayAddField(m_ByteArrayId);
			vByteArray.ArrayAddField(m_UserName);
			return vByteArray.ToByteArray();
		}
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vByteArray = new Variant();
			vByteArray.FromByteArray(_Data);
			int theId = (int)vByteArray.GetField(0);
			if (theId == m_ByteArrayId)
			{
				m_UserName = (string)vByteArray.GetField(1);
			}
			else
			{
				throw new System.ArgumentException("Byte array is not compatible with this class");
			}
		}
	}

	public class CMND_CLOUD_VIEW_SHARE_REQ_UserDecline : ByteArrayBase
	{
		private string m_UserName = string.Empty;

		public CMND_CLOUD_VIEW_SHARE_REQ_UserDecline(string _UserName)
		{
			// Parsing data whose field 0 holds a UserAccept or UserUnsubscribe id into this class
			// throws in m_FromByteArray.
			m_ByteArrayId = (int)enumCloudViewShareCommands.UserDecline;
			m_UserName = _UserName;
		}
		public CMND_CLOUD_VIEW_SHARE_REQ_UserDecline(byte[] _Data)
		{
			m_ByteArrayId = (int)enumCloudViewShareCommands.UserDecline;
			m_FromByteArray(_Data);
		}

		public int CommandId
		{
			get { return m_ByteArrayId; }
		}
		public string UserName
		{
			get { return m_UserName; }
		}
		public override string ToString()
		{
			return "Cloud View Share Cmnd Reply: Name Get";
		}
		public override byte[] ToByteArray()
		{
			Variant vByteArray = new Variant();
			vByteArray.ArrayAddField(m_ByteArrayId);
			vByteArray.ArrayAddField(m_UserName);
			return vByteArray.ToByteArray();
		}
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vByteArray = new Variant();
			vByteArray.FromByteArray(_Data);
			int theId = (int)vByteArray.GetField(0);
			if (theId == m_ByteArrayId)
			{
				m_UserName = (string)vByteArray.GetField(1);
			}
			else
			{
				throw new System.ArgumentException("Byte array is not compatible with this class");
			}
		}
	}

	public class CMND_CLOUD_VIEW_SHARE_REQ_UserUnsubscribe : ByteArrayBase
	{
		private string m_UserName = string.Empty;

		public CMND_CLOUD_VIEW_SHARE_REQ_UserUnsubscribe(string _UserName)
		{
			// The id is set here and in the byte-array constructor, so ToByteArray and the parse
			// check agree on it.
			m_ByteArrayId = (int)enumCloudViewShareCommands.UserUnsubscribe;
			m_UserName = _UserName;
		}
		public CMND_CLOUD_VIEW_SHARE_REQ_UserUnsubscribe(byte[] _Data)
		{
			m_ByteArrayId = (int)enumCloudViewShareCommands.UserUnsubscribe;
			m_FromByteArray(_Data);
		}

		public int CommandId
		{
			get { return m_ByteArrayId; }
		}
		public string UserName
		{
			get { return m_UserName; }
		}
		public override string ToString()
		{
			return "Cloud View Share Cmnd Reply: Name Get";
		}
		public override byte[] ToByteArray()
		{
			Variant vByteArray = new Variant();
			vByteArray.ArrayAddField(m_ByteArrayId);
			vByteArray.ArrayAddField(m_UserName);
			return vByteArray.ToByteArray();
		}
		protected override void m_FromByteArray(byte[] _Data)
		{
			Variant vByteArray = new Variant();
			vByteArray.FromByteArray(_Data);
			int theId = (int)vByteArray.GetField(0);
			if (theId == m_ByteArrayId)
			{
				m_UserName = (string)vByteArray.GetField(1);
			}
			else
			{
				throw new System.ArgumentException("Byte array is not compatible with this class");
			}
		}
	}
#endregion
}
