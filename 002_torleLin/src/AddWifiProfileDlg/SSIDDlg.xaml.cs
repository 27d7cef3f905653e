using System.Windows;

namespace AddWifiProfileDlg
{
    /// <summary>
    /// Asks for the name (SSID) of a wireless network that does not broadcast it.
    /// </summary>
    public partial class SSIDDlg : Window
    {
        public SSIDDlg()
        {
            InitializeComponent();
        }

        public string SSID
        {
            get { return m_SSID.Text; }
        }

        private void m_OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
