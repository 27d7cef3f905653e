/*
 * Abstract base for messages kept as a field list whose field 0 is the integer in m_ByteArrayId,
 * which subclass constructors set. The base ToByteArray returns null and m_FromByteArray does
 * nothing, so subclasses override both. m_FromVariant only tests field 0 against that id.
 */
using System;
namespace _calnoTo
{
    namespace ByteArrayBaseClass
    {
        public abstract class ByteArrayBase
        {
            protected int m_ByteArrayId;
            public int EventId
            {
                get
                {
                    return (m_ByteArrayId);
                }
            }
            protected virtual bool m_FromVariant(ref ManagedVariant.Variant _vArray)
            {
                bool bReturn = false;

                int id = (int)_vArray.GetField(0);
                if (id == m_ByteArrayId)
                    bReturn = true;

                return (bReturn);
            }
            protected virtual void m_ToVariant(ref ManagedVariant.Variant _vArray)
            {
                _vArray.ArrayAddField(m_ByteArrayId);
            }
            public virtual Byte[] ToByteArray()
            {
                return (null);
            }
            protected virtual void m_FromByteArray(Byte[] Data)
            {
                
            }
        }

    }
}
