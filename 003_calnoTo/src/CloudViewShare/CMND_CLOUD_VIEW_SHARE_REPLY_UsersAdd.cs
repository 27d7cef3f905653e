/*
 * Holds a table of users, one row per user, and sends it as a reply with id 7. AddUser flattens
 * each user into a four-field row and GetUser builds a new CloudViewShare_User from a row, so a
 * returned object is a copy and changing it does not alter the table. ToByteArray nests the whole
 * table as field 1, and m_FromByteArray replaces m_vUsers with the nested Variant it reads back.
 */
using System;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.CloudViewShare
{
    public class CMND_CLOUD_VIEW_SHARE_REPLY_UsersAdd : ByteArrayBase
    {
        // Username/CloudViewShare guid/permissions/owner
        private Variant m_vUsers;
        
        public CMND_CLOUD_VIEW_SHARE_REPLY_UsersAdd()
        {
            m_ByteArrayId = 7;
            m_vUsers = new Variant();
        }
        public CMND_CLOUD_VIEW_SHARE_REPLY_UsersAdd(Byte[] _Data)
        {
            m_ByteArrayId = 7;
            m_vUsers = new Variant();
            m_FromByteArray(_Data);
        }

        // Status to be sent back from camera (int)
        public int CommandId { get { return m_ByteArrayId; } }
        public int Count { get { return m_vUsers.GetNumRows(); } }

        public void AddUser(CloudViewShare_User _User)
        {
            // Column order is name, share Guid as a string, permissions as an int, owner as
            // bool.ToString text; GetUser reads the same columns by index 0 to 3.
            m_vUsers.ArrayAddRow(
                _User.UserName,
                _User.ShareId.ToString(), 
                (int)_User.Permissions,
                _User.Owner.ToString());
        }
        public CloudViewShare_User GetUser(int _Index)
        {
            CloudViewShare_User cViewShareUser = new CloudViewShare_User();
            cViewShareUser.UserName = (string)m_vUsers.GetField(0, _Index);
            cViewShareUser.ShareId = new Guid((string)m_vUsers.GetField(1, _Index));
            cViewShareUser.Permissions = (UserPermissions)(int)m_vUsers.GetField(2, _Index);
            // Convert.ToBoolean accepts the True or False text written by AddUser, ignoring case.
            cViewShareUser.Owner = Convert.ToBoolean((string)m_vUsers.GetField(3, _Index));
            return cViewShareUser;
        }
        public override string ToString()
        {
            return "CloudViewShare Cmnd Reply: Users Get";
        }
        public override byte[] ToByteArray()
        {
            Variant vAccessControl = new Variant();
            vAccessControl.ArrayAddField(m_ByteArrayId);
            vAccessControl.ArrayAddField(m_vUsers);

            return vAccessControl.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vAccessControl = new Variant();
            vAccessControl.FromByteArray(_Data);
            int nId = (int)vAccessControl.GetField(0);
            if (nId == m_ByteArrayId)
            {
                m_vUsers=(Variant)vAccessControl.GetField(1);
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
