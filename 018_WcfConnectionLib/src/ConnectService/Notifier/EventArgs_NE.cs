/*
 * Event arguments that carry an event id and the event's byte payload, and do nothing on Dispose.
 */
using System;

namespace WcfConnectionLib.ConnectService.Notifier {
    public class EventArgs_NE : EventArgs, IDisposable {
        private int m_EventId;
        private byte[] m_EventData;

        public EventArgs_NE(int _EventId, byte[] _EventData) {
            try {
                m_EventId = _EventId;
                // Copies the payload so that later changes to the caller's array do not reach
                // these arguments. A null array throws here.
                m_EventData = new byte[_EventData.Length];
                Array.Copy(_EventData, m_EventData, _EventData.Length);
            } catch (Exception ex) {
                throw ex;
            }
        }

        public virtual void Dispose() {
        }

        public int EventId {
            get { return m_EventId; }
        }

        public byte[] EventData {
            get { return m_EventData; }
        }
    }
}
