/*
 * A dialog for editing two clip times that are held in 100 ns units and shown in whole
 * milliseconds. The caller sets PreClipTime and PostClipTime before showing it, and Window_Loaded
 * writes them into the two code-created number boxes. OK parses both boxes and converts them back
 * before closing. Cancel closes without touching the stored values, so after either button the
 * caller reads the properties.
 */
using System;
using System.Windows;

namespace SharpSlider
{
    /// <summary>
    /// Dialog for editing the pre-clip and post-clip times (stored in 100ns units, edited in milliseconds).
    /// </summary>
    internal partial class DlgProperties : Window
    {
        private NumberTextBox m_txtPreClipTime;
        private NumberTextBox m_txtPostClipTime;
        /// <summary>
        /// In 100 ns units; changed only by the property setter or a successful OK.
        /// </summary>
        private long m_PreClipTime;
        private long m_PostClipTime;

        public DlgProperties()
        {
            InitializeComponent();

            m_txtPreClipTime = new NumberTextBox();
            m_txtPreClipTime.Height = 22;
            m_txtPreClipTime.Width = 60;
            // The boxes are placed by fixed margins within the grid, so they line up with the
            // layout beside them.
            m_txtPreClipTime.Margin = new Thickness(111, 105, 0, 0);
            m_txtPreClipTime.HorizontalAlignment = HorizontalAlignment.Left;
            m_txtPreClipTime.VerticalAlignment = VerticalAlignment.Top;
            m_Grid.Children.Add(m_txtPreClipTime);

            m_txtPostClipTime = new NumberTextBox();
            m_txtPostClipTime.Height = 22;
            m_txtPostClipTime.Width = 60;
            m_txtPostClipTime.Margin = new Thickness(111, 140, 0, 0);
            m_txtPostClipTime.HorizontalAlignment = HorizontalAlignment.Left;
            m_txtPostClipTime.VerticalAlignment = VerticalAlignment.Top;
            m_Grid.Children.Add(m_txtPostClipTime);
        }

        public long PreClipTime
        {
            get { return m_PreClipTime; }
            set { m_PreClipTime = value; }
        }

        public long PostClipTime
        {
            get { return m_PostClipTime; }
            set { m_PostClipTime = value; }
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            long PreClipTime, PostClipTime;

            // The field text is in milliseconds and stored in 100ns units, so 250 ms becomes
            // 2,500,000. On non-numeric or empty text the dialog stays open.
            if (!long.TryParse(m_txtPreClipTime.Text, out PreClipTime) || !long.TryParse(m_txtPostClipTime.Text, out PostClipTime))
                return;
            m_PreClipTime = PreClipTime * 10000;
            m_PostClipTime = PostClipTime * 10000;
            Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Integer division drops sub-millisecond parts: 2,505,000 shows as 250 and is saved
            // back as 2,500,000 if OK is pressed.
            m_txtPreClipTime.Text = Convert.ToString(m_PreClipTime / 10000);
            m_txtPostClipTime.Text = Convert.ToString(m_PostClipTime / 10000);
        }
    }
}
