/*
 * Carries a share acknowledgement request made of a share Guid, a user name and a clip Guid,
 * tagged with the new-acknowledge-share command id. ToByteArray writes four Variant fields: id,
 * share id as a string, user name, and clip id as a string. m_FromByteArray checks field 0 against
 * this class's id before reading the rest, throwing an ArgumentException on a mismatch, and parses
 * both Guids back from their strings.
 */
using System;
using _calnoTo.Images;
using _calnoTo.ByteArrayBaseClass;
using ManagedVariant;

namespace _calnoTo.Clip
{
    public class CMND_CLIP_SHARE_REQ_NewAcknowledge : ByteArrayBase
    {
        /// <summary>
        /// Initializers give empty values when an object is built but not filled; both constructors
        /// overwrite them.
        /// </summary>
        private Guid m_ShareId = Guid.Empty;
        private String m_UserName = String.Empty;
        private Guid m_ClipId = Guid.Empty;

        #region [CMND_CLIP_SHARE_REQ_NewAcknowledge] Constructors

        public CMND_CLIP_SHARE_REQ_NewAcknowledge (Guid _ShareId, String _UserName, Guid _ClipId)
        {
            m_ByteArrayId = (int) enumClipCommands.NewAcknowledgeShare;

            m_ShareId = _ShareId;
            m_UserName = _UserName;
            m_ClipId = _ClipId;
        }
        public CMND_CLIP_SHARE_REQ_NewAcknowledge (byte[] _Data)
        {
            // Must be set before decoding, since m_FromByteArray compares field 0 of the input
            // with it.
            m_ByteArrayId = (int)enumClipCommands.NewAcknowledgeShare;

            m_FromByteArray (_Data);
        }
        #endregion

        public int CommandId { get { return m_ByteArrayId; } }
        public Guid ShareId { get { return m_ShareId; } }
        public String UserName { get { return m_UserName; } }
        public Guid ClipId { get { return m_ClipId; } }


        #region [CMND_CLIP_SHARE_REQ_NewAcknowledge] Base Class Overrides - ToString(), ToByteArray(), m_FromByteArray()

	    override public String ToString() 
	    {
		    return "Clip Cmnd Reply: Size Get";
	    }
	    override public byte[] ToByteArray ()
	    {
	        Variant variant = new Variant ();

	        variant.ArrayAddField ((Object) this.m_ByteArrayId);
	        // Guids are written as strings, matching the new Guid(string) parsing in
	        // m_FromByteArray.
	        variant.ArrayAddField ((Object) this.m_ShareId.ToString());
                variant.ArrayAddField((Object)this.m_UserName);
	        variant.ArrayAddField ((Object) this.m_ClipId.ToString());

	        return variant.ToByteArray ();
	    }
        /// <param name="_Data"></param>
        protected override void m_FromByteArray(byte[] _Data)
        {
            Variant variant = new Variant();

            variant.FromByteArray(_Data);

            // Field 0 must be the int id; only when it matches the id set in the constructor are
            // fields 1 to 3 read.
            Int32 myByteArrayId = (Int32)variant.GetField(0);
            if (myByteArrayId == m_ByteArrayId)
            {
                // Field order is share id, user name, clip id; a string that is not a valid Guid
                // makes the Guid constructor throw.
                m_ShareId = new Guid ((String) variant.GetField (1));
                m_UserName = (String) variant.GetField (2);
                m_ClipId = new Guid ((String) variant.GetField (3));
            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
        #endregion
    }
}
