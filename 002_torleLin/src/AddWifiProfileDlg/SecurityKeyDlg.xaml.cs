using System.Windows;

namespace AddWifiProfileDlg
{
    /// <summary>
    /// Asks for the security key of a wireless network.
    /// </summary>
    public partial class SecurityKeyDlg : Window
    {
        public SecurityKeyDlg()
        {
            InitializeComponent();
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
