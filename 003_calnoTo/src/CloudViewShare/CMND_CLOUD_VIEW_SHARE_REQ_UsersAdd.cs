/*
 * Requests that a list of user names be added, as message id 7. The names are written one per
 * Variant field after the id, so the message length grows with the list, and decoding recovers the
 * count as the number of fields minus one.
 */
using System;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;
using System.Net.NetworkInformation;

namespace _calnoTo.CloudViewShare
{
    public class CMND_CLOUD_VIEW_SHARE_REQ_UsersAdd : ByteArrayBase
    {
        private string[] m_UserNames;

        public CMND_CLOUD_VIEW_SHARE_REQ_UsersAdd(string[] _UserNames)
        {
            m_ByteArrayId = 7;
            // The names are copied into a new array, so later changes to the caller's array do not
            // reach this message; a null array throws on Length.
            m_UserNames = new string[_UserNames.Length];
            Array.Copy(_UserNames, m_UserNames, _UserNames.Length);
        }
        public CMND_CLOUD_VIEW_SHARE_REQ_UsersAdd(Byte[] _Data)
        {
            m_ByteArrayId = 7;
            m_FromByteArray(_Data);
        }

        // Status to be sent back from camera (int)
        public int CommandId { get { return m_ByteArrayId; } }
        // User names to add (string[])
        public string[] UserNames { get { return m_UserNames; } }

        public override string ToString()
        {
            return "Cloud View Share Cmnd Reply: Name Get";
        }
        public override byte[] ToByteArray()
        {
            Variant vAccessControl = new Variant();
            vAccessControl.ArrayAddField(m_ByteArrayId);
            for (int nUser = 0; nUser < m_UserNames.Length; nUser++)
            {
                vAccessControl.ArrayAddField(m_UserNames[nUser]);
            }

            return vAccessControl.ToByteArray();
        }
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant vAccessControl = new Variant();
            vAccessControl.FromByteArray(_Data);
            int nId = (int)vAccessControl.GetField(0);
            if (nId == m_ByteArrayId)
            {
                // Example: three names give four fields, so nUsers is 3 and field k+1 fills slot
                // k; an empty list gives one field and an empty array.
                int nUsers = vAccessControl.GetNumFields() - 1;
                m_UserNames = new string[nUsers];
                for(int nUserField = 0; nUserField < nUsers; nUserField++)
                {
                    m_UserNames[nUserField] = ((string)vAccessControl.GetField(nUserField + 1));
                }
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
