/*
 * Reports a clip's progress as a completion percentage, together with the archive and clip Guids.
 * The event is packed into a four-field ManagedVariant: the event id, the two Guids as strings and
 * the percentage as an int. The values constructor stores what it is given without range checks,
 * so numbers below 0 or above 100 pass through unchanged. Decoding via the byte-array constructor
 * reads the same four positions, and throws ArgumentException if field 0 is not this class's event
 * id.
 */
using System;

namespace _calnoTo.NotifierEvents
{
    public class NE_ClipPercentComplete : ByteArrayBaseClass.ByteArrayBase
    {
        Guid m_ClipArchiveId = Guid.Empty;
        Guid m_ClipId = Guid.Empty;
        int m_ClipPercentComplete;
        public NE_ClipPercentComplete(Guid ClipArchiveId ,Guid _ClipId, int _ClipPercentComplete)        
        {
           m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipPercentComplete;

           m_ClipArchiveId = ClipArchiveId;
           m_ClipId = _ClipId;
           // No clamping here: a caller passing 150 gets 150 in the event and on the wire.
           m_ClipPercentComplete = _ClipPercentComplete;
        }

        public NE_ClipPercentComplete(byte[] _Data)
        {
            // Must be assigned before m_FromByteArray, which compares field 0 with it.
            m_ByteArrayId = (int)enumNotifierEventIDs.ID_ClipPercentComplete;
            m_FromByteArray(_Data);
        }

        public int EventId
        {
            get { return m_ByteArrayId; }
        }
        public Guid ClipArchiveId
        {
            get { return m_ClipArchiveId; }
        }
        public Guid ClipId
        {
            get { return m_ClipId; }
        }

        public int ClipPercentComplete
        {
            get { return m_ClipPercentComplete; }
        }

        public override string ToString()
        {
            string s = "NotifierEvent: Clip Percent Complete Change";
            return s;
        }

        public override byte[] ToByteArray()
        {

            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            _V.ArrayAddField(m_ByteArrayId);
            _V.ArrayAddField(m_ClipArchiveId.ToString());
            _V.ArrayAddField(m_ClipId.ToString());
            // Kept as an int in field 3, so it must be read back with an int cast.
            _V.ArrayAddField(m_ClipPercentComplete);

            return _V.ToByteArray();
        }

        protected override void m_FromByteArray(byte[] _Data)
        {
            ManagedVariant.Variant _V = new ManagedVariant.Variant();
            _V.FromByteArrayEx(_Data);
            int _Id = (int)_V.GetField(0);
            // A matching id is the only check made before the remaining fields are trusted.
            if (_Id == m_ByteArrayId)
            {
                string _ClipArchiveId = (string)_V.GetField(1);
                string _ClipId = (string)_V.GetField(2);
                m_ClipPercentComplete = (int)_V.GetField(3);

                // A malformed Guid string throws here, after m_ClipPercentComplete has already
                // been set.
                m_ClipArchiveId = new Guid(_ClipArchiveId);
                m_ClipId = new Guid(_ClipId);

            }
            else
            {
                throw new ArgumentException("Byte array is not compatible with this class");
            }
        }
    }
}
