/*
 * Defines the cloud view command messages. Each one pairs a numeric command id with a small
 * payload and converts itself to and from a byte array through a ManagedVariant field list. Every
 * class follows one pattern: a value constructor stores the payload, and a byte-array constructor
 * sets the same id, then calls m_FromByteArray. ToByteArray writes the id as field 0 followed by
 * the payload fields, and m_FromByteArray reads field 0 back and throws ArgumentException when it
 * differs from the class id. Guids travel as strings and booleans as text, so the reading side
 * parses them back.
 */
using System;

using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.CloudView
{
    #region Command Reply: 0

    /// <summary>
    /// Reply with command id 0 carrying one Guid. The wire form is two fields: the id, then the
    /// Guid as a string.
    /// </summary>
    public class CMND_CLOUD_VIEW_REPLY_Id : ByteArrayBase
    {
        #region private members

        private Guid m_Id = Guid.Empty;

        #endregion

        #region constructors

        public CMND_CLOUD_VIEW_REPLY_Id(Guid _Id)
        {
            m_ByteArrayId = 0;
            m_Id = _Id;
        }

        public CMND_CLOUD_VIEW_REPLY_Id(byte[] _Data)
        {
            // The id must be set first, because m_FromByteArray compares field 0 of the incoming
            // data against m_ByteArrayId and throws if they differ.
            m_ByteArrayId = 0;
            m_FromByteArray(_Data);
        }

        #endregion

        #region public properties

        public int CommandId { get { return m_ByteArrayId; } }
        public Guid Id { get { return m_Id; } }

        #endregion

        #region public methods

        public override string ToString()
        {
            return "Cloud View Cmnd Reply: Id Get";
        }

        public override byte[] ToByteArray()
        {
            Variant var = new Variant();
            var.ArrayAddField(m_ByteArrayId);
            // Guid.ToString gives the hyphenated 32-digit form, which the Guid(string) constructor
            // in m_FromByteArray parses back into the same value.
            var.ArrayAddField(m_Id.ToString());            

            return var.ToByteArray();
        }


        /// <summary>
        /// Rebuilds the payload from data laid out by ToByteArray. On an id mismatch it throws
        /// ArgumentException before touching m_Id, so the byte-array constructor fails instead of
        /// producing an object.
        /// </summary>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant var = new Variant();

            var.FromByteArray(_Data);

            int iId = (int)var.GetField(0);

            if (iId == m_ByteArrayId)
            {
                string sHardwareId = (string)var.GetField(1);
                // new Guid throws FormatException when the text is not a valid Guid, so field 1
                // holding other text fails here rather than yielding an empty id.
                m_Id = new Guid(sHardwareId);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    #endregion

    #region Command Reply: 1

    /// <summary>
    /// Reply with command id 1 carrying a computer name as plain text, written and read without any
    /// conversion.
    /// </summary>
    public class CMND_CLOUD_VIEW_REPLY_ComputerName : ByteArrayBase
    {
        #region private members

        private string m_ComputerName = string.Empty;

        #endregion

        #region constructors

        public CMND_CLOUD_VIEW_REPLY_ComputerName(string _ComputerName)
        {
            m_ByteArrayId = 1;
            m_ComputerName = _ComputerName;
        }

        public CMND_CLOUD_VIEW_REPLY_ComputerName(byte[] _Data)
        {
            m_ByteArrayId = 1;
            // m_ByteArrayId is assigned before the call so the id check inside m_FromByteArray
            // compares against 1.
            m_FromByteArray(_Data);
        }

        #endregion

        #region public properties

        public int CommandId { get { return m_ByteArrayId; } }
        public string ComputerName { get { return m_ComputerName; } }

        #endregion

        #region public methods

        public override string ToString()
        {
            return "Cloud View Cmnd Reply: ComuterName Get";
        }

        public override byte[] ToByteArray()
        {
            Variant var = new Variant();
            var.ArrayAddField(m_ByteArrayId);
            var.ArrayAddField(m_ComputerName);

            return var.ToByteArray();
        }


        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant var = new Variant();

            var.FromByteArray(_Data);

            int iId = (int)var.GetField(0);

            if (iId == m_ByteArrayId)
            {
                // Whatever text the sender put in field 1 becomes ComputerName as is; no parsing
                // or trimming happens.
                m_ComputerName = (string)var.GetField(1);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    #endregion

    #region Command Reply: 8

    /// <summary>
    /// Reply with command id 8 carrying one Guid. Its layout matches ids 0, 4 and 5, so the leading
    /// id is the only thing that tells these messages apart.
    /// </summary>
    public class CMND_CLOUD_VIEW_REPLY_ClipArchiveInit : ByteArrayBase
    {
        #region private members

        private Guid m_Id = Guid.Empty;

        #endregion

        #region constructors

        public CMND_CLOUD_VIEW_REPLY_ClipArchiveInit(Guid _Id)
        {
            m_ByteArrayId = 8;
            m_Id = _Id;
        }

        public CMND_CLOUD_VIEW_REPLY_ClipArchiveInit(byte[] _Data)
        {
            m_ByteArrayId = 8;
            // Data built by another Guid reply class carries a different id in field 0 and is
            // rejected here with ArgumentException.
            m_FromByteArray(_Data);
        }

        #endregion

        #region public properties

        public int CommandId { get { return m_ByteArrayId; } }
        public Guid Id { get { return m_Id; } }

        #endregion

        #region public methods

        public override string ToString()
        {
            return "Cloud View Cmnd Reply: Id Get";
        }

        public override byte[] ToByteArray()
        {
            Variant var = new Variant();
            var.ArrayAddField(m_ByteArrayId);
            var.ArrayAddField(m_Id.ToString());

            return var.ToByteArray();
        }


        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant var = new Variant();

            var.FromByteArray(_Data);

            int iId = (int)var.GetField(0);

            if (iId == m_ByteArrayId)
            {
                string sHardwareId = (string)var.GetField(1);
                m_Id = new Guid(sHardwareId);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    #endregion

    #region Command Reply: 4

    /// <summary>
    /// Reply with command id 4 carrying one Guid, using the same two-field layout as the id 0
    /// reply.
    /// </summary>
    public class CMND_CLOUD_VIEW_REPLY_ClipArchiveId : ByteArrayBase
    {
        #region private members

        private Guid m_Id = Guid.Empty;

        #endregion

        #region constructors

        public CMND_CLOUD_VIEW_REPLY_ClipArchiveId(Guid _Id)
        {
            m_ByteArrayId = 4;
            m_Id = _Id;
        }

        public CMND_CLOUD_VIEW_REPLY_ClipArchiveId(byte[] _Data)
        {
            m_ByteArrayId = 4;
            m_FromByteArray(_Data);
        }

        #endregion

        #region public properties

        public int CommandId { get { return m_ByteArrayId; } }
        public Guid Id { get { return m_Id; } }

        #endregion

        #region public methods

        public override string ToString()
        {
            return "Cloud View Cmnd Reply: Id Get";
        }

        public override byte[] ToByteArray()
        {
            Variant var = new Variant();
            var.ArrayAddField(m_ByteArrayId);
            var.ArrayAddField(m_Id.ToString());

            return var.ToByteArray();
        }


        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant var = new Variant();

            var.FromByteArray(_Data);

            int iId = (int)var.GetField(0);

            if (iId == m_ByteArrayId)
            {
                string sHardwareId = (string)var.GetField(1);
                // Throws FormatException if field 1 is not Guid text.
                m_Id = new Guid(sHardwareId);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    #endregion

    #region Command Reply: 5

    /// <summary>
    /// Reply with command id 5 carrying one Guid in the same two-field layout, with the Guid sent
    /// as a string.
    /// </summary>
    public class CMND_CLOUD_VIEW_REPLY_NotifierId : ByteArrayBase
    {
        #region private members

        private Guid m_Id = Guid.Empty;

        #endregion

        #region constructors

        public CMND_CLOUD_VIEW_REPLY_NotifierId(Guid _Id)
        {
            m_ByteArrayId = 5;
            m_Id = _Id;
        }

        public CMND_CLOUD_VIEW_REPLY_NotifierId(byte[] _Data)
        {
            m_ByteArrayId = 5;
            m_FromByteArray(_Data);
        }

        #endregion

        #region public properties

        public int CommandId { get { return m_ByteArrayId; } }
        public Guid Id { get { return m_Id; } }

        #endregion

        #region public methods

        public override string ToString()
        {
            return "Cloud View Cmnd Reply: Notifier Id Get";
        }

        public override byte[] ToByteArray()
        {
            Variant var = new Variant();
            var.ArrayAddField(m_ByteArrayId);
            var.ArrayAddField(m_Id.ToString());

            return var.ToByteArray();
        }


        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant var = new Variant();

            var.FromByteArray(_Data);

            int iId = (int)var.GetField(0);

            if (iId == m_ByteArrayId)
            {
                string sHardwareId = (string)var.GetField(1);
                m_Id = new Guid(sHardwareId);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    #endregion

    #region Command Reply: 2

    /// <summary>
    /// Reply with command id 2 carrying an integer user id. Unlike the Guid replies, the value is
    /// written as an integer field rather than as text.
    /// </summary>
    public class CMND_CLOUD_VIEW_REPLY_UserId : ByteArrayBase
    {
        #region private members

        private int m_UserId = -1;

        #endregion

        #region constructors

        public CMND_CLOUD_VIEW_REPLY_UserId(int _UserId)
        {
            m_ByteArrayId = 2;
            m_UserId = _UserId;
        }

        public CMND_CLOUD_VIEW_REPLY_UserId(byte[] _Data)
        {
            m_ByteArrayId = 2;
            m_FromByteArray(_Data);
        }

        #endregion

        #region public properties

        public int CommandId { get { return m_ByteArrayId; } }
        public int UserId { get { return m_UserId; } }

        #endregion

        #region public methods

        public override string ToString()
        {
            return "Cloud View Cmnd Reply: UserId Get";
        }

        public override byte[] ToByteArray()
        {
            Variant var = new Variant();
            var.ArrayAddField(m_ByteArrayId);
            var.ArrayAddField(m_UserId);

            return var.ToByteArray();
        }


        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant var = new Variant();

            var.FromByteArray(_Data);

            int iId = (int)var.GetField(0);

            if (iId == m_ByteArrayId)
            {
                // Field 1 is read back with an int cast, matching the int written by ToByteArray.
                m_UserId = (int)var.GetField(1);
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    #endregion

    #region Command Request: 6

    /// <summary>
    /// Request with command id 6 carrying a share name, a users string and a flag. The fields are
    /// written in that order after the id, and m_FromByteArray reads them in the same order.
    /// </summary>
    public class CMND_CLOUD_VIEW_REQ_ShareCreate : ByteArrayBase
    {
        #region private members

        private string m_ShareName;
        private string m_Users;
        private bool m_EmailOnCreate;

        #endregion

        #region constructors

        public CMND_CLOUD_VIEW_REQ_ShareCreate(string _ShareName, string _Users, bool _EmailOnCreate)
        {
            m_ByteArrayId = 6;
            m_ShareName = _ShareName;
            m_Users = _Users;
            m_EmailOnCreate = _EmailOnCreate;
        }

        public CMND_CLOUD_VIEW_REQ_ShareCreate(byte[] _Data)
        {
            m_ByteArrayId = 6;
            m_FromByteArray(_Data);
        }

        #endregion

        #region public properties

        public int CommandId { get { return m_ByteArrayId; } }
        public string ShareName { get { return m_ShareName; } }
        public string Users { get { return m_Users; } }
        public bool EmailOnCreate { get { return m_EmailOnCreate; } }

        #endregion

        #region public methods

        public override string ToString()
        {
            return "Cloud View Cmnd Reply: UserId Get";
        }

        public override byte[] ToByteArray()
        {
            Variant var = new Variant();
            var.ArrayAddField(m_ByteArrayId);
            var.ArrayAddField(m_ShareName);
            var.ArrayAddField(m_Users);
            // bool.ToString yields "True" or "False", which Convert.ToBoolean accepts back in
            // m_FromByteArray.
            var.ArrayAddField(m_EmailOnCreate.ToString());
            return var.ToByteArray();
        }


        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant var = new Variant();

            var.FromByteArray(_Data);

            int iId = (int)var.GetField(0);

            if (iId == m_ByteArrayId)
            {
                m_ShareName = (string)var.GetField(1);
                m_Users = (string)var.GetField(2);
                // Convert.ToBoolean parses "True" or "False" without regard to case and throws
                // FormatException on any other text.
                m_EmailOnCreate = Convert.ToBoolean((string)var.GetField(3));
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    #endregion

    #region Command Reply: 6

    /// <summary>
    /// Reply with command id 6, the same id as the ShareCreate request. The id check alone
    /// therefore cannot tell the two apart, and the receiver must know which direction it is
    /// decoding.
    /// </summary>
    public class CMND_CLOUD_VIEW_REPLY_ShareCreate : ByteArrayBase
    {
        #region private members

        private Guid m_ShareId = Guid.Empty;

        #endregion

        #region constructors

        public CMND_CLOUD_VIEW_REPLY_ShareCreate(Guid _ShareId)
        {
            m_ByteArrayId = 6;
            m_ShareId = _ShareId;
        }

        public CMND_CLOUD_VIEW_REPLY_ShareCreate(byte[] _Data)
        {
            m_ByteArrayId = 6;
            m_FromByteArray(_Data);
        }

        #endregion

        #region public properties

        public int CommandId { get { return m_ByteArrayId; } }
        public Guid ShareId { get { return m_ShareId; } }

        #endregion

        #region public methods

        public override string ToString()
        {
            return "Cloud View Cmnd Reply: UserId Get";
        }

        public override byte[] ToByteArray()
        {
            Variant var = new Variant();
            var.ArrayAddField(m_ByteArrayId);
            var.ArrayAddField(m_ShareId.ToString());

            return var.ToByteArray();
        }


        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant var = new Variant();

            var.FromByteArray(_Data);

            int iId = (int)var.GetField(0);

            if (iId == m_ByteArrayId)
            {
                // If request bytes reach this class they pass the id check, and then fail here
                // when the share name in field 1 is parsed as a Guid.
                m_ShareId = new Guid((string)var.GetField(1));
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    #endregion

    #region Command Reply: 7

    /// <summary>
    /// Reply with command id 7 carrying a variable-length list of share Guids, one string field per
    /// id after the command id.
    /// </summary>
    public class CMND_CLOUD_VIEW_REPLY_SharesInit : ByteArrayBase
    {
        #region private members

        private Guid[] m_ShareIDs;

        #endregion

        #region constructors

        public CMND_CLOUD_VIEW_REPLY_SharesInit(Guid[] _ShareIDs)
        {
            m_ByteArrayId = 7;
            // The constructor copies the caller's array, so later changes to _ShareIDs do not
            // reach this message. A null argument throws NullReferenceException at .Length.
            m_ShareIDs = new Guid[_ShareIDs.Length];
            Array.Copy(_ShareIDs, m_ShareIDs, _ShareIDs.Length);
        }

        public CMND_CLOUD_VIEW_REPLY_SharesInit(byte[] _Data)
        {
            m_ByteArrayId = 7;
            m_FromByteArray(_Data);
        }

        #endregion

        #region public properties

        public int CommandId { get { return m_ByteArrayId; } }
        public Guid[] ShareIDs { get { return m_ShareIDs; } }

        #endregion

        #region public methods

        public override string ToString()
        {
            return "Cloud View Cmnd Reply: Shares Get";
        }

        public override byte[] ToByteArray()
        {
            Variant var = new Variant();
            var.ArrayAddField(m_ByteArrayId);

            // Only the ids are written, not their count; the reader works the count out from the
            // number of fields.
            for (int i = 0; i < m_ShareIDs.Length; i++)
            {
                var.ArrayAddField(m_ShareIDs[i].ToString());
            }

            return var.ToByteArray();
        }


        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant var = new Variant();

            var.FromByteArray(_Data);

            int iId = (int)var.GetField(0);

            if (iId == m_ByteArrayId)
            {
                // Field 0 is the command id, so the id count is the field count minus one. A
                // message built from three ids has four fields and yields an array of 3, while one
                // built from an empty array yields an empty array.
                int iArrayLength = var.GetNumFields() - 1;
                m_ShareIDs = new Guid[iArrayLength];
                for (int i = 0; i < iArrayLength; i++)
                {
                    // Ids are read from index i + 1 to skip the command id, so they keep the order
                    // in which ToByteArray wrote them.
                    m_ShareIDs[i] = new Guid((string)var.GetField(i + 1));
                }


            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    #endregion

    #region Command Request: 9

    /// <summary>
    /// Request with command id 9 naming the share to delete by its Guid, sent as a string after the
    /// id.
    /// </summary>
    public class CMND_CLOUD_VIEW_REQ_ShareDelete : ByteArrayBase
    {
        #region private members

        private Guid m_ShareId;

        #endregion

        #region constructors

        public CMND_CLOUD_VIEW_REQ_ShareDelete(Guid _ShareId)
        {
            m_ByteArrayId = 9;
            m_ShareId = _ShareId;
        }

        public CMND_CLOUD_VIEW_REQ_ShareDelete(byte[] _Data)
        {
            m_ByteArrayId = 9;
            m_FromByteArray(_Data);
        }

        #endregion

        #region public properties

        public int CommandId { get { return m_ByteArrayId; } }
        public Guid ShareId { get { return m_ShareId; } }

        #endregion

        #region public methods

        public override string ToString()
        {
            return "Cloud View Cmnd Reply: UserId Get";
        }

        public override byte[] ToByteArray()
        {
            Variant var = new Variant();
            var.ArrayAddField(m_ByteArrayId);
            var.ArrayAddField(m_ShareId.ToString());

            return var.ToByteArray();
        }


        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant var = new Variant();

            var.FromByteArray(_Data);

            int iId = (int)var.GetField(0);

            if (iId == m_ByteArrayId)
            {
                // Throws FormatException if field 1 is not valid Guid text, so an unparsable
                // request never produces a ShareId.
                m_ShareId = new Guid((string)var.GetField(1));
            }
            else
            {
                throw new System.ArgumentException("Byte array is not compatible with this class");
            }
        }

        #endregion
    }

    #endregion
}
