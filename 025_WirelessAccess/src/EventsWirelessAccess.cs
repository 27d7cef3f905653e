using System;
using System.Net.NetworkInformation;

namespace WirelessAccess
{
    using _calnoTo.NetworkAdapters;

    /// <summary>
    /// Signal Quality Change event argument
    /// </summary>
    public class EventArgsSignalQualityChange : EventArgs
    {
        /// <summary>
        /// The interface describes this as RSSI in dBm, but it is stored unsigned, so negative dBm
        /// values cannot be held as they are.
        /// </summary>
        private uint m_SignalQuality;

        internal EventArgsSignalQualityChange(uint _SignalQuality)
        {
            m_SignalQuality = _SignalQuality;
        }

        /// <summary>
        /// Get the received signal strength indication. RSSI, expressed in dBm
        /// </summary>
        public uint SignalQuality
        {
            get {return m_SignalQuality;}
        }
    }

    /// <summary>
    /// Connected event argument
    /// </summary>
    public class EventArgsConnected : EventArgs
    {
        private bool m_Pass;

        /// <summary>
        /// Pass tells the OnConnectedHandler subscribers whether connecting and authenticating
        /// succeeded.
        /// </summary>
        internal EventArgsConnected(bool _Pass)
        {
            m_Pass = _Pass;
        }

        public bool Pass
        {
            get { return m_Pass; }
        }
    }

    /// <summary>
    /// Change Channel complete event argument
    /// </summary>
    public class EventArgsChangeChannelComplete : EventArgs
    {
        private bool m_Pass;
        private uint m_Channel;

        /// <summary>
        /// The channel is reported together with the result, so subscribers get it even when the
        /// change failed.
        /// </summary>
        internal EventArgsChangeChannelComplete(bool _Pass, uint _Channel)
        {
            m_Pass = _Pass;
            m_Channel = _Channel;
        }

        /// <summary>
        /// Return true if the change of channel succeeded
        /// </summary>
        public bool Pass
        {
            get { return m_Pass; }
        }

        /// <summary>
        /// Get the new channel
        /// </summary>
        public uint Channel
        {
            get { return m_Channel;}
        }
    }
}
