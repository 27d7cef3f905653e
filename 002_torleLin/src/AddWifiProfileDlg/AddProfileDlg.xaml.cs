/*
 * Collects the settings for a new wireless profile. The constructor fills each choice list with
 * every value of its enum and preselects a default. The read-only properties then hand the current
 * input back to the caller. Pressing OK sets DialogResult to true, which closes the window and
 * makes ShowDialog return true, so the caller reads the properties after that.
 */
using System;
using System.Windows;
using _calnoTo.NetworkAdapters;

namespace AddWifiProfileDlg
{
    /// <summary>
    /// Asks for the settings of a new wireless profile.
    /// </summary>
    public partial class AddProfileDlg : Window
    {
        public AddProfileDlg()
        {
            InitializeComponent();
            // Enum.GetValues lists every member, so a selected item is a boxed enum value that the
            // getters below can cast back. The preselected defaults are ESS, auto, WPA2PSK and
            // AES.
            m_ConnectionType.ItemsSource = Enum.GetValues(typeof(WirelessConnectionType));
            m_ConnectionType.SelectedItem = WirelessConnectionType.ESS;
            m_ConnectionMode.ItemsSource = Enum.GetValues(typeof(WirelessConnectionMode));
            m_ConnectionMode.SelectedItem = WirelessConnectionMode.auto;
            m_Authentication.ItemsSource = Enum.GetValues(typeof(WirelessAuthentication));
            m_Authentication.SelectedItem = WirelessAuthentication.WPA2PSK;
            m_Encryption.ItemsSource = Enum.GetValues(typeof(WirelessEncryption));
            m_Encryption.SelectedItem = WirelessEncryption.AES;
        }

        public string SSID
        {
            get { return m_SSID.Text; }
        }

        public bool ConnectNotBroadcasting
        {
            // IsChecked is a nullable bool, so comparing it with true turns both unchecked and the
            // indeterminate null into false.
            get { return m_ConnectNotBroadcasting.IsChecked == true; }
        }

        public WirelessConnectionType ConnectionType
        {
            get { return (WirelessConnectionType)m_ConnectionType.SelectedItem; }
        }

        public WirelessConnectionMode ConnectionMode
        {
            get { return (WirelessConnectionMode)m_ConnectionMode.SelectedItem; }
        }

        public WirelessAuthentication Authentication
        {
            get { return (WirelessAuthentication)m_Authentication.SelectedItem; }
        }

        public WirelessEncryption Encryption
        {
            get { return (WirelessEncryption)m_Encryption.SelectedItem; }
        }

        public string SecurityKey
        {
            get { return m_SecurityKey.Password; }
        }

        private void m_OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
