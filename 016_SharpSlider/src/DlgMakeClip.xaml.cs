/*
 * A WPF dialog that chooses a clip's begin and end times around a cursor time, shows the clip's
 * duration and its byte size as reported by the ImageSourceManager, and records whether OK
 * accepted the clip. The caller sets MaxClipSize, PreClipTime, PostClipTime and the manager, calls
 * SetCursorTime as the cursor moves and UpdateLimits as the limits move, then reads GetResult once
 * the dialog closes. In default mode the clip spans PreClipTime before the cursor to PostClipTime
 * after it, clamped to the limits. With the override box checked, the user sets each end from the
 * current cursor time using the buttons. Times are Windows file-time ticks of 100 ns, as shown by
 * DateTime.FromFileTime and TimeSpan.FromTicks.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.ComponentModel;


namespace SharpSlider
{
    //*****************************************************************************
    // Public events


    public delegate void PropertiesChangedHandler(object Sender, EventArgs e);

    //*****************************************************************************


    internal partial class DlgMakeClip : Window
    {
        /// <summary>
        /// Starts with begin 0 and end long.MaxValue, no manager and no computed size;
        /// SetCursorTime replaces these times in default mode.
        /// </summary>
        public DlgMakeClip()
        {
            InitializeComponent();
            m_BeginTime = 0;
            m_EndTime = long.MaxValue;
            m_BeginLimit = 0;
            m_EndLimit = Int64.MaxValue;
            m_bMakeClip = false;
            m_sTimeFormat = "HH:mm:ss.FFF";
            m_ImageSourceManager = null;
            m_bSizeSet = false;

            // The manual time buttons and text boxes follow the override checkbox's state.
            m_cmdBeginTime.IsEnabled = (bool)m_cbxOverrideDefault.IsChecked;
            m_cmdEndTime.IsEnabled = (bool)m_cbxOverrideDefault.IsChecked;
            m_txtBeginTime.IsEnabled = (bool)m_cbxOverrideDefault.IsChecked;
            m_txtEndTime.IsEnabled = (bool)m_cbxOverrideDefault.IsChecked;

        }

        /// <summary>
        /// True only if begin and end lie inside the limits and begin is strictly before end; with
        /// limits 0..100, begin 40 and end 40 fails as not less, and begin -5 fails as outside.
        /// Each failure writes a trace line.
        /// </summary>
        bool m_CheckValidBenginEndTimes()
        {
            bool bValid = false;

            if (m_BeginTime >= m_BeginLimit && m_EndTime <= m_EndLimit)
            {
                if (m_BeginTime < m_EndTime)
                {
                    bValid = true;
                }
                else
                {
                    Trace.WriteLine("m_CheckValidBenginEndTimes begin not less than end");
                }
            }
            else
            {
                Trace.WriteLine("m_CheckValidBenginEndTimes not within limits");
            }

            return (bValid);
        }


        /// <summary>
        /// Closes only when the last computed clip size fits MaxClipSize; m_ClipSize is 0 until
        /// m_GetAndValidateSize succeeds. Otherwise the dialog stays open and shows both sizes.
        /// </summary>
        private void m_cmdOK_Click(object sender, RoutedEventArgs e)
        {
            if (m_ClipSize <= m_MaxClipSize)
            {
                m_bMakeClip = true;
                // Set to null to force new one to use new segment
                m_ImageSourceManager = null;
                Close();
            }
            else
            {
                // Alert user
                string sMesg = String.Format("The selected clip size {0} is greater than the maximum clip size of {1}.",
                    m_FormatSize(m_ClipSize), m_FormatSize(m_MaxClipSize));
                MessageBox.Show(sMesg, "Make Clip");
            }
        }

        private void m_cmdCancel_Click(object sender, RoutedEventArgs e)
        {                        
            // Clearing the flag makes GetResult return false.
            m_bMakeClip = false;
            // Set to null to force new one to use new segment
            m_ImageSourceManager = null;
            Close();
        }

        /// <summary>
        /// Sets begin to the current cursor time and re-validates; OK is enabled only for a valid
        /// pair, otherwise duration and size are blanked.
        /// </summary>
        private void m_cmdBeginTime_Click(object sender, RoutedEventArgs e)
        {
            
            m_BeginTime = m_CursorTime;
            m_txtBeginTime.Text = DateTime.FromFileTime(m_BeginTime).ToString(m_sTimeFormat);

            if (m_CheckValidBenginEndTimes())
            {
                m_FormatDuration();
                m_GetAndValidateSize();
                // Enable Button OK
                m_cmdOK.IsEnabled = true;
            }
            else
            {
                m_txtDuration.Text = "";
                m_txtSize.Text = "";
                m_cmdOK.IsEnabled = false;
            }
        }

        /// <summary>
        /// Mirrors the begin button for the end time.
        /// </summary>
        private void m_cmdEndTime_Click(object sender, RoutedEventArgs e)
        {
            
            m_EndTime = m_CursorTime;
           
            m_txtEndTime.Text = DateTime.FromFileTime(m_EndTime).ToString(m_sTimeFormat);

            if (m_CheckValidBenginEndTimes())
            {
                m_FormatDuration();
                m_GetAndValidateSize();
                // Enable Button OK
                m_cmdOK.IsEnabled = true;
            }
            else
            {
                m_txtDuration.Text = "";
                m_txtSize.Text = "";
                m_cmdOK.IsEnabled = false;
            }

        }

        /// <summary>
        /// Stores the cursor, frame rate and limits, picks the display precision, and, unless
        /// override is checked, rebuilds the default window around the cursor.
        /// </summary>
        public void SetCursorTime(long nTime, long BeginLimit, long EndLimit, uint nFrameRate, bool bEnforceLimits)
        {
            m_CursorTime = nTime;
            m_nFrameRate = nFrameRate;
            // Higher frame rates show more fractional digits: below 1000 shows three, below 10000
            // shows four, and 10000 or more shows five.
            if (nFrameRate < 1000)
            {
                m_sTimeFormat = "HH:mm:ss.fff";
            }
            else if (nFrameRate < 10000)
            {
                m_sTimeFormat = "HH:mm:ss.ffff";
            }
            else if (nFrameRate >= 10000)
            {
                m_sTimeFormat = "HH:mm:ss.fffff";
            }
            m_BeginLimit = BeginLimit;
            m_EndLimit = EndLimit;
            if ((bool)m_cbxOverrideDefault.IsChecked == false)
            {
                // With cursor 1000, pre 300, post 200 and begin limit 800, begin 700 is clamped up
                // to 800 and end becomes 1200.
                m_BeginTime = m_CursorTime - m_PreClipTime;
                m_EndTime = m_CursorTime + m_PostClipTime;
                m_BeginTime = (m_BeginTime < BeginLimit) ? BeginLimit : m_BeginTime;
                // With limits enforced, the end is clamped too and the size is computed at once;
                // without them, an end beyond the limit waits for UpdateLimits.
                if (bEnforceLimits == true)
                {
                    m_EndTime = (m_EndTime > EndLimit) ? EndLimit : m_EndTime;
                    m_GetAndValidateSize();
                }
                else
                {
                    if (m_EndTime <= m_EndLimit)
                    {
                        m_GetAndValidateSize();
                        m_cmdOK.IsEnabled = true;
                    }
                    else
                    {
                        // The end lies past the limit, so OK and Properties stay off and the gap
                        // is shown in whole seconds; an end 35,000,000 ticks beyond the limit
                        // shows Waiting... (3).
                        m_cmdOK.IsEnabled = false;
                        m_cmdProperties.IsEnabled = false;
                        // Clearing the flag lets UpdateLimits compute the size once the limit
                        // reaches the end.
                        m_bSizeSet = false;
                        long lOver = (m_EndTime - m_EndLimit)/10000000;
                        m_txtSize.Text = string.Format("Waiting... ({0})", lOver);
                    }
                }
                // Format times and size
                m_FormatDuration();
                m_txtBeginTime.Text = DateTime.FromFileTime(m_BeginTime).ToString(m_sTimeFormat);
                m_txtEndTime.Text = DateTime.FromFileTime(m_EndTime).ToString(m_sTimeFormat);
            }
            else
            {
                // User may override default setting
                m_cmdEndTime.IsEnabled = (nTime >= m_BeginTime) ? true : false;
                m_cmdBeginTime.IsEnabled = (nTime <= m_EndTime) ? true : false; 
            }
        }

        /// <summary>
        /// Stores the new limits. Until a size has been computed, it computes one once the end is
        /// within the end limit and, in override mode, the pair is valid. After m_bSizeSet is true,
        /// later calls only store the limits.
        /// </summary>
        public void UpdateLimits(long BeginLimit, long EndLimit)
        {
            m_BeginLimit = BeginLimit;
            m_EndLimit = EndLimit;
            if (m_bSizeSet == false)
            {                
                if (m_EndTime <= m_EndLimit &&
                    ((bool)m_cbxOverrideDefault.IsChecked == false || m_CheckValidBenginEndTimes()))
                {
                    m_GetAndValidateSize();
                    m_cmdOK.IsEnabled = true;
                    m_cmdProperties.IsEnabled = true;
                }
                else
                {
                    // In default mode, refreshes the countdown of whole seconds still missing.
                    if ((bool)m_cbxOverrideDefault.IsChecked == false)
                    {
                        long lOver = (m_EndTime - m_EndLimit) / 10000000;
                        m_txtSize.Text = string.Format("Waiting... ({0})", lOver);
                    }
                }
            }
        }

        /// <summary>
        /// The manager answers the size queries; while it is null, m_GetAndValidateSize does
        /// nothing.
        /// </summary>
        public void SetImageSourceManager(ImageSourceManager _ImageSourceManager)
        {
            m_ImageSourceManager = _ImageSourceManager;
        }

        /// <summary>
        /// Asks the manager for the byte size of the begin..end segment. On a result of 0 it shows
        /// the size, marks it set and colours it red above MaxClipSize and black otherwise. Any
        /// other result shows dashes and leaves m_bSizeSet as it was.
        /// </summary>
        private void m_GetAndValidateSize()
        {
            if (m_ImageSourceManager != null)
            {
                uint numFrames;
                int hr = (int)m_ImageSourceManager.i_GetSegmentSizeByTime(m_BeginTime, m_EndTime, out m_ClipSize, out numFrames);
                if (hr == 0)
                {
                    // Show size, but warn if greater than maximum
                    m_txtSize.Text = m_FormatSize(m_ClipSize);
                    m_bSizeSet = true;
                    if (m_ClipSize > m_MaxClipSize)
                    {
                        m_txtSize.Foreground = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                    }
                    else
                    {
                        m_txtSize.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    }
                }
                else
                {
                    m_txtSize.Text = "- - -";
                }
            }
        }

        /// <summary>
        /// Uses decimal units with two decimals: below 1,000,000 bytes as KB, below 1,000,000,000
        /// as MB, otherwise GB. For example, 2,500,000 gives 2.50 MB and 999 gives 1.00 KB.
        /// </summary>
        private string m_FormatSize(ulong DataSize)
        {
            double size;
            string units;

            if (DataSize < 1000000)
            {
                units = "KB";
                size = (double)(DataSize / 1000.0);
            }
            else if (DataSize >= 1000000 && DataSize < 1000000000)
            {
                units = "MB";
                size = (double)(DataSize / 1000000.0);
            }
            else
            {
                units = "GB";
                size = (double)(DataSize / 1000000000.0);
            }

            return string.Format("{0:N2} {1}", size, units);
        }

        /// <summary>
        /// Shows end minus begin as hours:minutes:seconds plus a fraction whose digit count matches
        /// the frame-rate precision. Hours come from TotalHours, so durations past a day keep
        /// counting hours.
        /// </summary>
        private void m_FormatDuration()
        {
            string sFmt = "";
            long lDur;
            long lMiliSec = 0;
            
            lDur = m_EndTime - m_BeginTime;
            if (m_nFrameRate < 1000)
            {
                sFmt = "{0:00}:{1:00}:{2:00}.{3:000}";
                // The fraction is the ticks below one second scaled down: 12,345,678 ticks leaves
                // 2,345,678, which gives 234 at three digits, 2345 at four and 23456 at five.
                lMiliSec = lDur % 10000000 / 10000;
            }
            else if (m_nFrameRate < 10000)
            {
                sFmt = "{0:00}:{1:00}:{2:00}.{3:0000}";
                lMiliSec = lDur % 10000000 / 1000;
            }
            else if (m_nFrameRate >= 10000)
            {
                sFmt = "{0:00}:{1:00}:{2:00}.{3:00000}";
                lMiliSec = lDur % 10000000 / 100;
            }

            m_spnDuration = TimeSpan.FromTicks(lDur);
            m_txtDuration.Text = string.Format(sFmt, (int)m_spnDuration.TotalHours, 
                m_spnDuration.Minutes, m_spnDuration.Seconds, lMiliSec);
            Trace.WriteLine(
                string.Format("Duration fmt: {0} {1} {2}", sFmt, m_BeginTime, m_EndTime));
        }

        /// <summary>
        /// The return value is true only after an accepted OK; the times are handed out either way.
        /// </summary>
        public bool GetResult(out long BeginTime, out long EndTime, out long CursorTime)
        {
            BeginTime = m_BeginTime;
            EndTime = m_EndTime;
            CursorTime = m_CursorTime;
            return (m_bMakeClip);
        }

        /// <summary>
        /// Turning override on blanks the fields and resets the range to 0..long.MaxValue. OK stays
        /// off until a button click yields a valid pair, and the owner window reacts to the mouse
        /// again.
        /// </summary>
        private void cbxOverrideChecked(object sender, RoutedEventArgs e)
        {
            m_cmdBeginTime.IsEnabled = (bool)m_cbxOverrideDefault.IsChecked;
            m_cmdEndTime.IsEnabled = (bool)m_cbxOverrideDefault.IsChecked;
            m_txtBeginTime.IsEnabled = (bool)m_cbxOverrideDefault.IsChecked;
            m_txtEndTime.IsEnabled = (bool)m_cbxOverrideDefault.IsChecked;
            m_txtDuration.Text = "";
            m_txtSize.Text = "";
            m_txtBeginTime.Text = "";
            m_txtEndTime.Text = "";
            m_BeginTime = 0;
            m_EndTime = long.MaxValue;

            m_cmdOK.IsEnabled = false;
            Owner.IsHitTestVisible = true;
        }

        /// <summary>
        /// Turning override off rebuilds the default window through SetCursorTime with limits
        /// enforced and m_bSizeSet cleared. The owner then ignores mouse input again.
        /// </summary>
        private void cbxOverrideUnChecked(object sender, RoutedEventArgs e)
        {
            m_cmdBeginTime.IsEnabled = (bool)m_cbxOverrideDefault.IsChecked;
            m_cmdEndTime.IsEnabled = (bool)m_cbxOverrideDefault.IsChecked;
            m_txtBeginTime.IsEnabled = (bool)m_cbxOverrideDefault.IsChecked;
            m_txtEndTime.IsEnabled = (bool)m_cbxOverrideDefault.IsChecked;

            m_cmdOK.IsEnabled = true;
            m_bSizeSet = false;
            // Reset Automatic backfilled dimensions
            SetCursorTime(m_CursorTime, m_BeginLimit, m_EndLimit, m_nFrameRate, true);
            Owner.IsHitTestVisible = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Owner.IsHitTestVisible = false; // Make parent window insensitive (Modal)
        }


        /// <summary>
        /// Runs on every close, OK or Cancel, so the owner never stays insensitive.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Owner.IsHitTestVisible = true; // Allow parent to see all mouse messages
        }


        /// <summary>
        /// Compared with m_ClipSize by OK and by the size colour; it is 0 until set.
        /// </summary>
        public ulong MaxClipSize
        {
            get
            {
                return m_MaxClipSize;
            }
            set
            {
                m_MaxClipSize = value;
            }
        }

        /// <summary>
        /// Pre and post times use the same tick units as the cursor and apply only in default mode.
        /// </summary>
        public long PreClipTime
        {
            get
            {
                return m_PreClipTime;
            }
            set
            {
                m_PreClipTime = value;
            }
        }

        public long PostClipTime
        {
            get
            {
                return m_PostClipTime;
            }
            set
            {
                m_PostClipTime = value;
            }
        }

        /// <summary>
        /// Disabling the checkbox also unchecks it and turns off the manual time controls; setting
        /// the current value again does nothing.
        /// </summary>
        public bool OverrideDefaultEnabled
        {
            get
            {
                return m_cbxOverrideDefault.IsEnabled;
            }
            set
            {
                if (m_cbxOverrideDefault.IsEnabled != value)
                {
                    m_cbxOverrideDefault.IsEnabled = value;
                    if (m_cbxOverrideDefault.IsEnabled == false)
                    {
                        m_cbxOverrideDefault.IsChecked = false;
                        m_cmdBeginTime.IsEnabled = (bool)m_cbxOverrideDefault.IsChecked;
                        m_cmdEndTime.IsEnabled = (bool)m_cbxOverrideDefault.IsChecked;
                        m_txtBeginTime.IsEnabled = (bool)m_cbxOverrideDefault.IsChecked;
                        m_txtEndTime.IsEnabled = (bool)m_cbxOverrideDefault.IsChecked;
                    }
                }
            }
        }

        /// <summary>
        /// Raised after every close of the properties dialog, changed or not.
        /// </summary>
        public event PropertiesChangedHandler PropertiesChanged;

        protected void e_PropertiesChanged(object sender, EventArgs e)
        {
            if (PropertiesChanged != null) PropertiesChanged(sender, e);
        }

        /// <summary>
        /// Shows DlgProperties modally with the current pre and post times and copies back what it
        /// holds after closing. In default mode it then recomputes the window, enforcing limits
        /// only when the manager's source type is Clip.
        /// </summary>
        private void cmdProperties_Click(object sender, RoutedEventArgs e)
        {
            m_dlgProperties = new DlgProperties();
            m_dlgProperties.PreClipTime = m_PreClipTime;
            m_dlgProperties.PostClipTime = m_PostClipTime;
            m_dlgProperties.Owner = Window.GetWindow(this);
            m_dlgProperties.ShowDialog();
            m_PreClipTime = m_dlgProperties.PreClipTime;
            m_PostClipTime = m_dlgProperties.PostClipTime;
            if (m_cbxOverrideDefault.IsChecked == false)
            {
                // Update based on new criteria
                m_bSizeSet = false;
                SetCursorTime(m_CursorTime, m_BeginLimit, m_EndLimit, m_nFrameRate,
                     ((ImageSourceManager)m_ImageSourceManager).ImageSourceType == enumImageSourceType.Clip);
            }
            
            e_PropertiesChanged(this, new System.EventArgs());
        }


        /// <summary>
        /// Private member declarations
        /// </summary>  
        private bool m_bMakeClip;
        /// <summary>
        /// All times below are 100 ns file-time ticks.
        /// </summary>
        private long m_CursorTime;
        private long m_BeginTime;
        private long m_EndTime;
        /// <summary>
        /// Begin and end must stay within these bounds to be valid.
        /// </summary>
        private long m_BeginLimit;
        private long m_EndLimit;
        private long m_PreClipTime;
        private long m_PostClipTime;
        /// <summary>
        /// Byte counts; the clip size comes from the manager.
        /// </summary>
        private ulong m_MaxClipSize;
        private ulong m_ClipSize;
        private uint m_nFrameRate;
        /// <summary>
        /// True once the manager has returned a size for the current window; while it is set,
        /// UpdateLimits stops recomputing.
        /// </summary>
        private bool m_bSizeSet;
        /// <summary>
        /// The format string set by SetCursorTime from the frame rate.
        /// </summary>
        private string m_sTimeFormat;
        private TimeSpan m_spnDuration;
        private ImageSourceManager m_ImageSourceManager;
        private DlgProperties m_dlgProperties;
    }
}
