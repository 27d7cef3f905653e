/*
 * Tracks network availability through one shared instance, which starts from NetworkInterface's
 * current answer and is then updated by NetworkAvailabilityChanged events.
 */
using System.Net.NetworkInformation;

namespace WcfConnectionLib
{
    public sealed class NetworkStateSingleton
    {
        private static readonly NetworkStateSingleton _Instance;

        private bool m_IsNetworkAvailable;


        /// <summary>
        /// The static constructor builds the only instance once, before Instance is first read.
        /// </summary>
        static NetworkStateSingleton()
        {
            _Instance = new NetworkStateSingleton();
        }

        private NetworkStateSingleton()
        {
            // Set default state.
            m_IsNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();

            NetworkChange.NetworkAvailabilityChanged += new
                NetworkAvailabilityChangedEventHandler(m_OnNetworkAvailabilityChanged);
        }

        private void m_OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs _Event)
        {
            // Update state.
            m_IsNetworkAvailable = _Event.IsAvailable;
        }

        public static NetworkStateSingleton Instance { get { return _Instance; } }

        /// <summary>
        /// Returns the most recent value, which the handler writes on whatever thread raises the
        /// event.
        /// </summary>
        public bool IsNetworkAvailable { get { return m_IsNetworkAvailable; } }
    }
}
