/*
 * Defines notifier events for engine GPIO event changes, cloud view share creation, removal and
 * user changes, and clip-new acknowledgements, each a ByteArrayBase subclass keyed by an
 * enumNotifierEventIDs value in m_ByteArrayId. All but NE_CloudViewShareUsersAdded frame their
 * bytes through the base class: ToByteArray calls m_ToVariant first and then appends payload
 * fields. Their m_FromByteArray decodes with FromByteArrayEx, lets m_FromVariant accept or reject
 * the data, and reads the payload from index 1 onward. Guids travel as strings and enums as ints.
 * NE_CloudViewShareUsersAdded instead writes its event ID as field 0 and checks it directly.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;
using _calnoTo.CloudViewShare;
using _calnoTo.ClipArchive;

namespace _calnoTo.NotifierEvents
{
    /// <summary>
    /// GPIO Event Change from Engine
    /// </summary>
    public class NE_EngineGPIOEventChange : ByteArrayBase
    {
        private Guid m_EngineId = Guid.Empty;
        private int m_PreEvent = 0;
        private int m_PostEvent = 0;
        private int m_OffsetEvent = 0;

        public NE_EngineGPIOEventChange(Guid _EngineId, int _PreEvent, int _PostEvent, int _OffsetEvent)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_EngineGPIOEventChange;

            m_EngineId = _EngineId;
            m_PreEvent = _PreEvent;
            m_PostEvent = _PostEvent;
            m_OffsetEvent = _OffsetEvent;
        }

        public NE_EngineGPIOEventChange(byte[] _Data)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_EngineGPIOEventChange;
            // Decoding either fills all four payload fields or throws ArgumentException, so no
            // instance is built from bytes that m_FromVariant rejects.
            m_FromByteArray(_Data);
        }

        public Guid EngineId { get { return m_EngineId; } }
        public int PreEvent { get { return m_PreEvent; } }
        public int PostEvent { get { return m_PostEvent; } }
        public int OffsetEvent { get { return m_OffsetEvent; } }

        public override string ToString()
        {
            return "NotifierEvent: GPIO Event Change";
        }

        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            // m_ToVariant must run before any payload field is added, since the reader takes the
            // engine ID from index 1 and the three ints from indices 2 to 4.
            m_ToVariant(ref vMessage);
            vMessage.ArrayAddField(m_EngineId.ToString());
            vMessage.ArrayAddField(m_PreEvent);
            vMessage.ArrayAddField(m_PostEvent);
            vMessage.ArrayAddField(m_OffsetEvent);

            return vMessage.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            // Decoded with FromByteArrayEx, as in every class in this file that writes through
            // m_ToVariant.
            vMessage.FromByteArrayEx(_Data);

            if (m_FromVariant(ref vMessage) == true)
            {
                // Guid fields are parsed from their string form; a malformed string makes new Guid
                // throw FormatException instead of ArgumentException.
                m_EngineId = new Guid((string)vMessage.GetField(1));
                m_PreEvent = (int)vMessage.GetField(2);
                m_PostEvent = (int)vMessage.GetField(3);
                m_OffsetEvent = (int)vMessage.GetField(4);
            }
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }

    /// <summary>
    /// CloudViewShare New
    /// </summary>
    public class NE_CloudViewShareNew : ByteArrayBase
    {
        private Guid m_CloudViewId = Guid.Empty;
        private Guid m_CloudViewShareId = Guid.Empty;

        public NE_CloudViewShareNew(Guid _CloudViewId, Guid _CloudViewShareId)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_CloudViewShareNew;

            m_CloudViewId = _CloudViewId;
            m_CloudViewShareId = _CloudViewShareId;
        }

        public NE_CloudViewShareNew(byte[] _Data)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_CloudViewShareNew;
            m_FromByteArray(_Data);
        }

        public Guid CloudViewId { get { return m_CloudViewId; } }
        public Guid CloudViewShareId { get { return m_CloudViewShareId; } }

        public override string ToString()
        {
            return "NotifierEvent: Engine Combined Frame Rates Change";
        }

        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            m_ToVariant(ref vMessage);
            // Layout after the framing field is [CloudViewId, CloudViewShareId], both as Guid
            // strings. Reordering these lines without reordering the reads would silently swap the
            // two IDs.
            vMessage.ArrayAddField(m_CloudViewId.ToString());
            vMessage.ArrayAddField(m_CloudViewShareId.ToString());

            return vMessage.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArrayEx(_Data);

            if (m_FromVariant(ref vMessage) == true)
            {
                m_CloudViewId = new Guid((string)vMessage.GetField(1));
                m_CloudViewShareId = new Guid((string)vMessage.GetField(2));
            }
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }

    /// <summary>
    /// CloudViewShare User Permission Change
    /// </summary>
    public class NE_CloudViewShareUserPermissionChange : ByteArrayBase
    {
        private Guid m_CloudViewShareId = Guid.Empty;
        private string m_UserName = string.Empty;
        /// <summary>
        /// Defaults to UserPermissions.Unknown; on decode it is rebuilt from an int with a plain
        /// enum cast, which accepts values that are not defined members.
        /// </summary>
        private UserPermissions m_Permission = UserPermissions.Unknown;

        public NE_CloudViewShareUserPermissionChange(Guid _CloudViewShareId, string _UserName, UserPermissions _Permission)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_CloudViewShareUserPermissionChange;
            m_CloudViewShareId = _CloudViewShareId;
            m_UserName = _UserName;
            m_Permission = _Permission;
        }

        public NE_CloudViewShareUserPermissionChange(byte[] _Data)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_CloudViewShareUserPermissionChange;
            m_FromByteArray(_Data);
        }

        public Guid CloudViewShareId { get { return m_CloudViewShareId; } }
        public string UserName { get { return m_UserName; } }
        public UserPermissions Permission { get { return m_Permission; } }

        public override string ToString()
        {
            return "NotifierEvent: Engine Combined Frame Rates Change";
        }

        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            m_ToVariant(ref vMessage);
            vMessage.ArrayAddField(m_CloudViewShareId.ToString());
            vMessage.ArrayAddField(m_UserName);
            // The permission is written as its int value and read back from index 3, after the
            // share ID at 1 and the user name at 2.
            vMessage.ArrayAddField((int)m_Permission);

            return vMessage.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArrayEx(_Data);

            if (m_FromVariant(ref vMessage) == true)
            {
                m_CloudViewShareId = new Guid((string)vMessage.GetField(1));
                m_UserName = (string)vMessage.GetField(2);
                m_Permission = (UserPermissions)((int)vMessage.GetField(3));
            }
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }

    /// <summary>
    /// CloudViewShare Share Removed
    /// </summary>
    public class NE_CloudViewShareRemoved : ByteArrayBase
    {
        private Guid m_CloudViewShareId = Guid.Empty;

        public NE_CloudViewShareRemoved(Guid _CloudViewShareId)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_CloudViewShareRemoved;
            m_CloudViewShareId = _CloudViewShareId;
        }

        public NE_CloudViewShareRemoved(byte[] _Data)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_CloudViewShareRemoved;
            m_FromByteArray(_Data);
        }

        public Guid CloudViewShareId { get { return m_CloudViewShareId; } }

        public override string ToString()
        {
            return "NotifierEvent: Engine Combined Frame Rates Change";
        }

        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            m_ToVariant(ref vMessage);
            // Only the share ID follows the framing field, so a decoded message holds it at index
            // 1.
            vMessage.ArrayAddField(m_CloudViewShareId.ToString());

            return vMessage.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArrayEx(_Data);

            if (m_FromVariant(ref vMessage) == true)
                m_CloudViewShareId = new Guid((string)vMessage.GetField(1));
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }
    /// <summary>
    /// ClipArchive - Clip New Acknowledged
    /// </summary>
    public class NE_ClipNewAcknowledge : ByteArrayBase
    {
        private Guid[] m_ClipIDs = { };
        private Guid m_ClipArchiveId = Guid.Empty;

        public NE_ClipNewAcknowledge(Guid _ClipArchiveId, Guid[] _ClipIDs)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipNewAcknowledge;
            m_ClipArchiveId = _ClipArchiveId;

            // Copies the caller's array so later changes to it do not alter the event; a null
            // _ClipIDs throws NullReferenceException at .Length. The ClipIDs property returns this
            // stored array itself.
            m_ClipIDs = new Guid[_ClipIDs.Length];
            Array.Copy(_ClipIDs, m_ClipIDs, _ClipIDs.Length);
        }

        public NE_ClipNewAcknowledge(byte[] _Data)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipNewAcknowledge;
            m_FromByteArray(_Data);
        }

        public Guid ClipArchiveId { get { return m_ClipArchiveId; } }
        public Guid[] ClipIDs { get { return m_ClipIDs; } }

        public override string ToString()
        {
            return "NotifierEvent: Engine Combined Frame Rates Change";
        }


        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            m_ToVariant(ref vMessage);
            vMessage.ArrayAddField(m_ClipArchiveId.ToString());
            // Each clip ID becomes its own top-level field after the archive ID, so the clip count
            // is written nowhere and is recovered from the field count when decoding.
            for (int nIndex = 0; nIndex < m_ClipIDs.Length; nIndex++)
                vMessage.ArrayAddField(m_ClipIDs[nIndex].ToString());

            return vMessage.ToByteArray();

        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArrayEx(_Data);

            if (m_FromVariant(ref vMessage) == true)
            {
                m_ClipArchiveId = new Guid((string)vMessage.GetField(1));

                // Subtracts the two fields before the clips: the field at index 0 that precedes
                // the payload, and the archive ID at index 1. Example: three clips give 5 fields,
                // and 5 - 2 = 3 IDs read from indices 2 to 4.
                int nClipCount = vMessage.GetNumFields() - 2;
                m_ClipIDs = new Guid[nClipCount];
                for (int nIndex = 0; nIndex < nClipCount; nIndex++ )
                    m_ClipIDs[nIndex] = new Guid((string)vMessage.GetField(nIndex+2));
            }
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }
    /// <summary>
    /// ClipArchive Share - Clip New Acknowledged
    /// </summary>
    public class NE_ClipNewAcknowledgeShare : ByteArrayBase
    {
        private Guid[] m_ClipIDs = { };
        private Guid m_ClipArchiveId = Guid.Empty;
        private Guid m_ShareId = Guid.Empty;
        private string m_UserName = string.Empty;

        public NE_ClipNewAcknowledgeShare(Guid _ClipArchiveId, Guid _ShareId, string _UserName, Guid[] _ClipIDs)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipNewAcknowledgeShare;

            m_ClipArchiveId = _ClipArchiveId;
            m_ShareId = _ShareId;
            m_UserName = _UserName;

            // Copied for the same reason as in NE_ClipNewAcknowledge, while the ClipIDs property
            // still hands out the stored array.
            m_ClipIDs = new Guid[_ClipIDs.Length];
            Array.Copy(_ClipIDs, m_ClipIDs, _ClipIDs.Length);
        }

        public NE_ClipNewAcknowledgeShare(byte[] _Data)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipNewAcknowledgeShare;
            m_FromByteArray(_Data);
        }

        public Guid ClipArchiveId { get { return m_ClipArchiveId; } }
        public Guid ShareId { get { return m_ShareId; } }
        public string UserName { get { return m_UserName; } }
        public Guid[] ClipIDs { get { return m_ClipIDs; } }

        public override string ToString()
        {
            return "NotifierEvent: Engine Combined Frame Rates Change";
        }

        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            m_ToVariant(ref vMessage);
            vMessage.ArrayAddField(m_ClipArchiveId.ToString());
            vMessage.ArrayAddField(m_ShareId.ToString());
            vMessage.ArrayAddField(m_UserName);
            // Clip IDs follow the three fixed payload fields, so their count again comes only from
            // the total field count.
            for (int nIndex = 0; nIndex < m_ClipIDs.Length; nIndex++)
                vMessage.ArrayAddField(m_ClipIDs[nIndex].ToString());

            return vMessage.ToByteArray();

        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArrayEx(_Data);

            if (m_FromVariant(ref vMessage) == true)
            {
                m_ClipArchiveId = new Guid((string)vMessage.GetField(1));
                m_ShareId = new Guid((string)vMessage.GetField(2));
                m_UserName = (string)vMessage.GetField(3);

                // Four fields precede the clips here: index 0 before the payload, then the archive
                // ID, share ID and user name. Example: two clips give 6 fields, and 6 - 4 = 2 IDs
                // read from indices 4 and 5.
                int nClipCount = vMessage.GetNumFields() - 4;
                m_ClipIDs = new Guid[nClipCount];
                for (int nIndex = 0; nIndex < nClipCount; nIndex++)
                    m_ClipIDs[nIndex] = new Guid((string)vMessage.GetField(nIndex + 4));
            }
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }
    /// <summary>
    /// CloudViewShare Users Added
    /// </summary>
    public class NE_CloudViewShareUsersAdded : ByteArrayBase
    {
        /// <summary>
        /// Holds one row per user as [UserName, ShareId string, Permissions as int, Owner as
        /// string]; the whole Variant travels as one nested field.
        /// </summary>
        private Variant m_vUsers = null;
        private Guid m_CloudViewShareId = Guid.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public NE_CloudViewShareUsersAdded(Guid _ShareId)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_CloudViewShareUsersAdded;

            m_vUsers = new Variant();
            m_CloudViewShareId = _ShareId;
        }

        /// <summary>
        /// Constructor with byte array
        /// </summary>
        /// <param name="_Data"></param>
        public NE_CloudViewShareUsersAdded(byte[] _Data)
        {
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_CloudViewShareUsersAdded;
            // Created before decoding; a matching message replaces it with the nested Variant from
            // field 2.
            m_vUsers = new Variant();

            m_FromByteArray(_Data);
        }

        public int CommandId { get { return m_ByteArrayId; } }
        public Guid CloudViewShareId { get { return m_CloudViewShareId; } }
        /// <summary>
        /// Valid indexes for GetUser run from 0 to Count - 1.
        /// </summary>
        public int Count { get { return m_vUsers.GetNumRows(); } }
        /// <summary>
        /// Row positions here must match GetUser's positions 0 to 3; Owner is stored through
        /// bool.ToString, giving "True" or "False".
        /// </summary>
        public void AddUser(CloudViewShare_User _User) { m_vUsers.ArrayAddRow(_User.UserName, _User.ShareId.ToString(), (int)_User.Permissions, _User.Owner.ToString()); }
        public CloudViewShare_User GetUser(int _Index)
        {
            CloudViewShare_User User = new CloudViewShare_User();
            User.UserName = (string)m_vUsers.GetField(0, _Index);
            User.ShareId = new Guid((string)m_vUsers.GetField(1, _Index));
            User.Permissions = (UserPermissions)(int)m_vUsers.GetField(2, _Index);
            // Convert.ToBoolean(string) parses "True" or "False" regardless of case, matching the
            // text AddUser wrote; any other text throws FormatException.
            User.Owner = Convert.ToBoolean((string)m_vUsers.GetField(3, _Index));
            return User;
        }

        /// <summary>
        /// Get output string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "CloudViewShare Cmnd Reply: Users Get";
        }

        /// <summary>
        /// Get byte array.
        /// </summary>
        public override byte[] ToByteArray()
        {
            Variant vMessage = new Variant();
            // Unlike the other events in this file, the event ID is written directly as field 0
            // instead of through m_ToVariant, and m_FromByteArray decodes with FromByteArray and
            // compares that ID itself, so both sides must keep this framing.
            vMessage.ArrayAddField(m_ByteArrayId);
            vMessage.ArrayAddField(m_CloudViewShareId.ToString());
            // Layout is [event ID, share ID string, user list]; the list is a single nested field
            // however many users it holds.
            vMessage.ArrayAddField(m_vUsers);

            return vMessage.ToByteArray();
        }

        /// <summary>
        /// Set perameters from a byte array.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vMessage = new Variant();
            vMessage.FromByteArray(_Data);
            int nMsgId = (int)vMessage.GetField(0);

            // A matching ID lets the share ID and the user list be read from fields 1 and 2;
            // otherwise the constructor throws ArgumentException.
            if (nMsgId == m_ByteArrayId)
            {
                m_CloudViewShareId = new Guid((string)vMessage.GetField(1));
                m_vUsers = (Variant)vMessage.GetField(2);
            }
            else
                throw new System.ArgumentException("Byte array is not compatible with this class");
        }
    }
}
