/*
 * Implements a WPF time-slider surface for moving through buffered images from cameras or clips.
 * It combines a main time scale with a cursor and high/low latch states, six step and real-time
 * buttons, an AccuScan control, time text boxes and a make-clip dialog. i_AddCamera or i_AddClip
 * creates a single image source manager on first use. The buttons, the AccuScan and the scale
 * cursor send that manager requests by time or by signed frame offset, and its events report
 * availability, buffer boundaries, buffer fill and each displayed image. The event handlers queue
 * their UI work on the dispatcher with BeginInvoke and read the shared fields m_LastLatchState,
 * m_LastStepSize, m_LastImageTime, m_bWrapped and m_bDialogOpen to decide which buttons and
 * latches to enable. An optional COM diagnostics object is created in the constructor and released
 * by i_Shutdown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using _calnoTo;
using _torleLin;
using CameraSharpView;
using ClipSharpView;
using BraviVik;
using _calnoTo.Diagnostics;
using _calnoTo.ReturnCodes;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace SharpSlider
{
    /// <summary>
    /// Builds its child surfaces in the constructor and lays them out again in OnSizeSurface.
    /// Navigation has no effect until an image source manager exists, because the button, timer,
    /// AccuScan and cursor paths check m_ImageSourceManager for null before sending any request.
    /// </summary>
    internal class SliderBase : ChildSurface
    {
        /// <summary>
        /// COM activation entry point used by m_DiagCreateSvcs to obtain the diagnostics class
        /// factory. The caller ignores the returned HRESULT and decides success by testing the out
        /// pointer against IntPtr.Zero.
        /// </summary>
        [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CoGetClassObject(ref Guid rclsid, uint dwClsContext, IntPtr pServerInfo, ref Guid riid, out IntPtr ppv);
        /// <summary>
        /// Multicast delegate behind PropertiesChanged. e_PropertiesChanged invokes it after the
        /// make-clip dialog reports new pre- and post-clip times.
        /// </summary>
        protected PropertiesChangedHandler m_PropertiesChanged;
        /// <summary>
        /// The explicit accessors combine handlers into m_PropertiesChanged or remove them from it.
        /// Removing a handler that was never added leaves the list unchanged, and removing the last
        /// one sets the field back to null, which e_PropertiesChanged checks before invoking.
        /// </summary>
        public event PropertiesChangedHandler PropertiesChanged
        {
            add
            {
                m_PropertiesChanged = (PropertiesChangedHandler)
                Delegate.Combine(m_PropertiesChanged, value);
            }
            remove
            {
                m_PropertiesChanged = (PropertiesChangedHandler)
                Delegate.Remove(m_PropertiesChanged, value);
            }
        }
        /// <summary>
        /// Time scale holding the buffer boundary times, the cursor time and the latch state. Its
        /// MainCursorMoved event drives MainScale_MainCursorMoved, and the image handlers move its
        /// cursor to each displayed timestamp.
        /// </summary>
        protected TimeScaleMain m_MainScale;
        /// <summary>
        /// Scan control whose AccuScanChange events carry a signed StepOffset, which
        /// AccuScan_AccuScanChange forwards as repeated offset requests. The displayed-image
        /// handler feeds it the frame rate and the current invalid step size.
        /// </summary>
        protected AccuScan m_AccuScan;
        protected PushButton m_cmdSingleStepFwd;
        protected PushButton m_cmdSingleStepBack;
        protected PushButton m_cmdMultiStepFwd;
        protected PushButton m_cmdMultiStepBack;
        protected RealTimeButton m_cmdRealTimeFwd;
        protected RealTimeButton m_cmdRealTimeBkwd;
        /// <summary>
        /// Opens the make-clip dialog on mouse-up. Only one dialog exists at a time, tracked by
        /// m_bDialogOpen.
        /// </summary>
        protected PushButton m_cmdMakeClip;
        /// <summary>
        /// The begin and end boxes show the buffer boundaries as HH:mm:ss. The buffer and view
        /// boxes show the span between those boundaries.
        /// </summary>
        protected TextBoxSurface m_txtBeginTime;
        protected TextBoxSurface m_txtEndTime;
        protected TextBoxSurface m_txtBuffer;
        protected TextBoxSurface m_txtView;
        protected LinearGradientBrush m_brMainScale;
        protected Color m_clrLightBlue;
        /// <summary>
        /// Latch state as last handled by this class. It is compared before each change so that
        /// moving out of CURSOR_LATCH_HIGH stops live images before any other request is made.
        /// </summary>
        protected CursorLatchStates m_LastLatchState;
        /// <summary>
        /// Half-second timer started by a step press. If the button is still held when the timer
        /// ticks, StepTimer_Tick switches to a repeating request. A release stops the timer first,
        /// so a quick click produces only the single immediate step.
        /// </summary>
        protected DispatcherTimer m_StepTimer;
        /// <summary>
        /// Offset the step timer will request when it ticks. A press sets it and a release clears
        /// it to 0.
        /// </summary>
        protected Int32 m_nStepOffset;
        protected ImageSourceManager m_ImageSourceManager;
        /// <summary>
        /// The dialog instance and its open flag. The flag is true from the make-clip click until
        /// the dialog's Closed handler runs, and the boundary and image handlers touch the dialog
        /// only while it is true.
        /// </summary>
        protected DlgMakeClip m_dlgMakeClip;
        protected bool m_bDialogOpen;
        /// <summary>
        /// Signed size of the latest step request, for example -5, 1 or the real-time offset; a
        /// cursor move resets it to 0. The displayed-image handler uses its sign to choose which
        /// buttons to re-enable, and on a TooFarInFuture or TooFarInPast result, which buttons to
        /// disable.
        /// </summary>
        protected int m_LastStepSize;
        /// <summary>
        /// Step size reported to AccuScan as invalid after each displayed-image event. It is 0
        /// after a success, 1 after a success while latched high, and otherwise the step that
        /// failed.
        /// </summary>
        protected int m_InvalidStepSize;
        /// <summary>
        /// Timestamp of the last image displayed successfully. Requests that leave live view resume
        /// from it, and the make-clip dialog receives it as its cursor when the scale is not
        /// latched high.
        /// </summary>
        protected Int64 m_LastImageTime;
        /// <summary>
        /// Wrapped flag from the most recent boundaries event. When the dialog closes on a camera
        /// source, it decides whether the low latch comes back.
        /// </summary>
        protected bool m_bWrapped;
        /// <summary>
        /// Set and cleared by the focus handlers; OnRender uses it to pick the border thickness.
        /// </summary>
        protected bool m_bControlHasFocus;
        /// <summary>
        /// Frame rate divided by 25 and truncated to an integer. For example, 30 gives 1 and 100
        /// gives 4. Below 25 the value is 0, so a real-time press then takes the stop path of
        /// i_StepByOffsetRealTime.
        /// </summary>
        protected int m_RealTimeStepOffset;
        /// <summary>
        /// Copied into the dialog each time it opens and copied back from it through
        /// dlgMakeClip_PropertiesChanged.
        /// </summary>
        protected Int64 m_PreClipTime;
        protected Int64 m_PostClipTime;
        /// <summary>
        /// Passed to the dialog only when it opens, so changing it while a dialog is open does not
        /// reach that dialog.
        /// </summary>
        protected UInt64 m_MaxClipSize;
        
        public UInt64 MaxClipSize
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
        public Int64 PreClipTime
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
        public Int64 PostClipTime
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
        protected Boolean m_RealTimeButtonsEnable = true;
        /// <summary>
        /// The setter only shows or hides both real-time buttons together and then redraws. Their
        /// IsEnabled state is still driven by the image handlers.
        /// </summary>
        public Boolean RealTimeButtonsEnable
        {
            get
            {
                return m_RealTimeButtonsEnable;
            }
            set
            {
                m_RealTimeButtonsEnable = value;
                if (m_RealTimeButtonsEnable == true)
                {
                    m_cmdRealTimeBkwd.Visible = true;
                    m_cmdRealTimeFwd.Visible = true;
                }
                else
                {
                    m_cmdRealTimeBkwd.Visible = false;
                    m_cmdRealTimeFwd.Visible = false;

                }
                InvalidateVisual();
            }
        }

// Diagnostics definitions
        protected enum enumDiagProps
        {
            /// <summary>
            /// m_OnDiagTimerElapsed sets the property at index DP_CTR, which is 0. It relies on the
            /// counter being the property registered by m_DiagCreateProperties, which discards the
            /// index that AddObjectProperty returns.
            /// </summary>
            DP_CTR,
            NUM_DIAG_PROPS
        }
        /// <summary>
        /// Taken from the constructor argument. When it is false, m_DiagCreateSvcs creates nothing,
        /// m_DiagObject stays null and m_DiagSendMsg can only write trace output.
        /// </summary>
        protected bool m_DiagnosticsEnabled = false;
        /// <summary>
        /// Id assigned by the diagnostics factory through a ref argument. It is passed on to the
        /// image source managers as their parent id and is used to release the diagnostics object;
        /// it stays 0 when diagnostics are off.
        /// </summary>
        protected double m_DiagId;
        protected double m_DiagParentId;
        /// <summary>
        /// One-second timer created only after the diagnostics object exists. Each elapse publishes
        /// m_DiagCtr.
        /// </summary>
        protected System.Timers.Timer m_DiagTimer;
        protected DiagCollectionFactory m_DiagFactory;
        protected VelviVoDiagObject m_DiagObject;
        /// <summary>
        /// Counter published and incremented on every diagnostics timer elapse.
        /// </summary>
        protected Int32 m_DiagCtr;
// Constructor
        public SliderBase(double SurfaceWidth, double SurfaceHeight, bool _DiagEnable, double _DiagParentId) :
             base(SurfaceWidth, SurfaceHeight)
        {
            // Must be assigned before m_DiagCreateSvcs runs, because that method skips all COM
            // work and returns Failure when diagnostics are disabled.
            m_DiagnosticsEnabled = _DiagEnable;
            m_DiagParentId = _DiagParentId;
            m_DiagCreateSvcs("SharpSlider", m_DiagParentId);
            m_bControlHasFocus = false;
            m_bDialogOpen = false;
            m_LastStepSize = 0;
            m_InvalidStepSize = 0;    
            m_LastImageTime = 0;
            m_bWrapped = false;
            m_MaxClipSize = 2000000000;
            m_PreClipTime = 10000000;
            m_PostClipTime = 10000000;
            // A click anywhere on the surface takes focus, which raises GotFocus and thickens the
            // border drawn by OnRender.
            MouseDown += new MouseButtonEventHandler(SliderBase_MouseDown);
            GotFocus += new RoutedEventHandler(SliderBase_GotFocus);
            LostFocus += new RoutedEventHandler(SliderBase_LostFocus);
            
            // Used as a one-shot timer: StepTimer_Tick stops it before issuing the repeating
            // request.
            m_StepTimer = new DispatcherTimer();
            m_StepTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            m_StepTimer.Tick += new EventHandler(StepTimer_Tick);
            // The scale brush runs from light blue at the top to white at the middle, and stays
            // white below the middle.
            m_clrLightBlue = Color.FromArgb(255, 166, 202, 240);
            m_brMainScale = new LinearGradientBrush();
            m_brMainScale.StartPoint = new Point(0.5, 0);
            m_brMainScale.EndPoint = new Point(0.5, 1);
            m_brMainScale.GradientStops.Add(new GradientStop(m_clrLightBlue, 0));
            m_brMainScale.GradientStops.Add(new GradientStop(Colors.White, 0.5));
            // Width SurfaceWidth - 20 at left 10 leaves a 10-pixel margin on each side.
            // OnSizeSurface later replaces this rectangle.
            m_MainScale = new TimeScaleMain(SurfaceWidth - 20, 30, m_brMainScale, Brushes.Black);
            m_MainScale.MainCursorMoved += new MainCursorMovedHandler(MainScale_MainCursorMoved);
            m_MainScale.SetLeft(10);
            m_MainScale.SetTop((SurfaceHeight / 2));
            // Seeded from the scale so the first cursor-move comparison sees the scale's real
            // starting state.
            m_LastLatchState = m_MainScale.GetLatchState();
            Children.Add(m_MainScale);
            // The constructor places the buttons around the horizontal centre. From left to right
            // the offsets are -81, -54, -27, +2, +29 and +54 for real-time back, multi back,
            // single back, single forward, multi forward and real-time forward. Each geometry
            // builder runs after its button exists because it reads that button's width and
            // height.
            m_cmdSingleStepFwd = new PushButton(30, 30);
            m_cmdSingleStepFwd.SetLeft(SurfaceWidth / 2 + 2);
            m_cmdSingleStepFwd.SetTop(5);
            Children.Add(m_cmdSingleStepFwd);
            m_CreateStepFwdOne();
            // Press starts a one-frame step and release passes 0, which stops the timer and any
            // repeat. The other step buttons follow the same pattern.
            m_cmdSingleStepFwd.MouseDown += new MouseButtonEventHandler(cmdSingleStepFwd_MouseDown);
            m_cmdSingleStepFwd.MouseUp += new MouseButtonEventHandler(cmdSingleStepFwd_MouseUp);
            m_cmdSingleStepFwd.ToolTip = "Step forward one frame";
            m_cmdSingleStepBack = new PushButton(30, 30);
            m_cmdSingleStepBack.SetLeft(SurfaceWidth / 2 - 27);
            m_cmdSingleStepBack.SetTop(5);
            Children.Add(m_cmdSingleStepBack);
            m_CreateStepBackOne();
            m_cmdSingleStepBack.MouseDown += new MouseButtonEventHandler(cmdSingleStepBack_MouseDown);
            m_cmdSingleStepBack.MouseUp += new MouseButtonEventHandler(cmdSingleStepBack_MouseUp);
            m_cmdSingleStepBack.ToolTip = "Step backward one frame";
            m_cmdMultiStepFwd = new PushButton(30, 30);
            m_cmdMultiStepFwd.SetLeft(SurfaceWidth / 2 + 29);
            m_cmdMultiStepFwd.SetTop(5);
            Children.Add(m_cmdMultiStepFwd);
            m_CreateStepFwdMulti();
            m_cmdMultiStepFwd.MouseDown += new MouseButtonEventHandler(cmdMultiStepFwd_MouseDown);
            m_cmdMultiStepFwd.MouseUp += new MouseButtonEventHandler(cmdMultiStepFwd_MouseUp);
            m_cmdMultiStepFwd.ToolTip = "Step forward multiple frames";
            m_cmdMultiStepBack = new PushButton(30, 30);
            m_cmdMultiStepBack.SetLeft(SurfaceWidth / 2 - 54);
            m_cmdMultiStepBack.SetTop(5);
            Children.Add(m_cmdMultiStepBack);
            m_CreateStepBackMulti();
            m_cmdMultiStepBack.MouseDown += new MouseButtonEventHandler(cmdMultiStepBack_MouseDown);
            m_cmdMultiStepBack.MouseUp += new MouseButtonEventHandler(cmdMultiStepBack_MouseUp);
            m_cmdMultiStepBack.ToolTip = "Step backward multiple frames";
            m_cmdRealTimeFwd = new RealTimeButton(30, 30);
            m_cmdRealTimeFwd.SetLeft(SurfaceWidth / 2 + 54);
            m_cmdRealTimeFwd.SetTop(5);
            Children.Add(m_cmdRealTimeFwd);
            m_CreateRealTimeFwd();
            m_cmdRealTimeFwd.MouseDown += new MouseButtonEventHandler(cmdRealTimeFwd_MouseDown);
            m_cmdRealTimeFwd.MouseUp += new MouseButtonEventHandler(cmdRealTimeFwd_MouseUp);
            m_cmdRealTimeFwd.ToolTip = "Play forward in realtime";
            m_cmdRealTimeBkwd = new RealTimeButton(30, 30);
            m_cmdRealTimeBkwd.SetLeft(SurfaceWidth / 2 - 81);
            m_cmdRealTimeBkwd.SetTop(5);
            Children.Add(m_cmdRealTimeBkwd);
            m_CreateRealTimeBkwd();
            m_cmdRealTimeBkwd.MouseDown += new MouseButtonEventHandler(cmdRealTimeBkwd_MouseDown);
            m_cmdRealTimeBkwd.MouseUp += new MouseButtonEventHandler(cmdRealTimeBkwd_MouseUp);
            m_cmdRealTimeBkwd.ToolTip = "Play backward in realtime";
            // Positioned only by OnSizeSurface. It has no MouseDown handler, so the dialog opens
            // on release.
            m_cmdMakeClip = new PushButton(30, 30);
            m_cmdMakeClip.SetUriSources("pack://application:,,,/SharpSlider;component/Images/FilmStripDarkBlueGradient.png",
                    "pack://application:,,,/SharpSlider;component/Images/FilmStripLightBlueGradient.png");
            Children.Add(m_cmdMakeClip);
            m_cmdMakeClip.MouseUp += new MouseButtonEventHandler(cmdMakeClip_MouseUp);
            m_cmdMakeClip.ToolTip = "Make a Clip";
            // Places the AccuScan's right edge 4 pixels left of the multi-step-back button, so it
            // must come after that button has been positioned.
            m_AccuScan = new AccuScan(250,40);
            m_AccuScan.SetLeft(m_cmdMultiStepBack.GetLeft() - m_AccuScan.GetWidth() - 4);
            m_AccuScan.SetTop(5);
            Children.Add(m_AccuScan);
            m_AccuScan.AccuScanChange += new AccuScanChangeHandler(AccuScan_AccuScanChange);
            m_txtBeginTime = new TextBoxSurface(60, 18);
            m_txtBeginTime.SetLeft(0);
            m_txtBeginTime.SetTop(0);
            // The placeholder text is overwritten with a real time at the end of the constructor.
            m_txtBeginTime.SetText("FAH_Q");
            Children.Add(m_txtBeginTime);
            m_txtBeginTime.ToolTip = "Begin buffer time";
            m_txtEndTime = new TextBoxSurface(60, 18);
            m_txtEndTime.SetLeft(0);
            m_txtEndTime.SetTop(0);
            m_txtEndTime.SetText("FAH_Q");
            Children.Add(m_txtEndTime);
            m_txtEndTime.ToolTip = "End buffer time";
            // Brush shared by the buffer and view boxes, fading from white at the top to grey at
            // the bottom.
            LinearGradientBrush GradientBrushBuffer = new LinearGradientBrush();
            GradientBrushBuffer.StartPoint = new Point(0.5, 0);
            GradientBrushBuffer.EndPoint = new Point(0.5, 1);
            GradientBrushBuffer.GradientStops.Add(new GradientStop(Color.FromArgb(255, 255, 255, 255), 0));
            GradientBrushBuffer.GradientStops.Add(new GradientStop(Color.FromArgb(255, 180, 180, 180), 1));
            m_txtBuffer = new TextBoxSurface(140, 18);
            m_txtBuffer.SetLeft(0);
            m_txtBuffer.SetTop(0);
            m_txtBuffer.BackgroundBrush = GradientBrushBuffer;
            Children.Add(m_txtBuffer);
            m_txtBuffer.ToolTip = "Total buffer length";
            m_txtView = new TextBoxSurface(140, 18);
            m_txtView.SetLeft(0);
            m_txtView.SetTop(0);
            m_txtView.BackgroundBrush = GradientBrushBuffer;
            // The view box is built and kept up to date by the boundaries handler but starts
            // hidden.
            m_txtView.Visible = false;
            Children.Add(m_txtView);
            // Starting boundaries run from now to a fixed span later, in FILETIME units. The first
            // boundaries event from an image source replaces them.
            m_MainScale.SetBoundaryTimes(DateTime.Now.ToFileTime(), DateTime.Now.ToFileTime() + 900000000000);
            // FromFileTime turns the value back into local time, shown as HH:mm:ss to match the
            // boundaries handler.
            m_txtBeginTime.SetText(DateTime.FromFileTime(DateTime.Now.ToFileTime()).ToString("HH:mm:ss"));
            m_txtEndTime.SetText(DateTime.FromFileTime(DateTime.Now.ToFileTime() + 900000000000).ToString("HH:mm:ss"));
            // Formats the same starting span as the scale, so the texts agree with it until the
            // first boundaries event arrives.
            m_txtBuffer.SetText(string.Format("Buffer: {0}", m_FormatTimeSpan(900000000000)));
            m_txtView.SetText(string.Format("View:    {0}", m_FormatTimeSpan(900000000000)));
        }
        
        /// <summary>
        /// Runs on a thread-pool thread because no SynchronizingObject is set on the timer. It
        /// publishes the counter value and then increments it.
        /// </summary>
        void m_OnDiagTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (m_DiagObject != null)
                m_DiagObject.SetObjectProperty((int)enumDiagProps.DP_CTR, m_DiagCtr++);
        }
  
        /// <summary>
        /// Focus changes only toggle the flag and redraw, so the border thickness follows focus.
        /// </summary>
        protected void SliderBase_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            m_bControlHasFocus = true;
            this.InvalidateVisual();
        }
        protected void SliderBase_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            m_bControlHasFocus = false;
            this.InvalidateVisual();
        }
        /// <summary>
        /// Gives the surface keyboard focus on any mouse press.
        /// </summary>
        protected void SliderBase_MouseDown(object sender, MouseEventArgs e)
        {
            Focus();
        }
        protected void SliderBase_KeyDown(object sender, KeyEventArgs e)
        {
            Trace.WriteLine("OnKeyDownHandler");
        }
        /// <summary>
        /// Draws a WhiteSmoke rounded rectangle with corner radius 2 over the full actual size,
        /// with a 3-pixel black pen when focused and a 1-pixel pen otherwise.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (m_bControlHasFocus)
            {
                dc.DrawRoundedRectangle(Brushes.WhiteSmoke, new Pen(Brushes.Black, 3),
                                        new Rect(0, 0, this.ActualWidth, this.ActualHeight), 2, 2);
            }
            else
            {
                dc.DrawRoundedRectangle(Brushes.WhiteSmoke, new Pen(Brushes.Black, 1), new Rect(0, 0, this.ActualWidth, this.ActualHeight), 2, 2);

            }
        }
        /// <summary>
        /// Lays out all children from the new size. The scale sits just below the middle, and the
        /// seven buttons form a row 10 pixels above it, starting at the centre plus 10. For an 800
        /// by 100 surface the scale starts at y = 55, and the buttons start at x = 410, 444, 478,
        /// 512, 546 and 580, with the make-clip button at 648.
        /// </summary>
        protected override void OnSizeSurface(Size _Size)
        {
            Double ThumbHeight = _Size.Height / 2;
            m_MainScale.SetRectangle(new Rect(10, ((_Size.Height / 2) + 5), _Size.Width - 20, 30));
            // Each button is placed from the left of the one before it plus 34, so the order of
            // these calls matters.
            m_cmdRealTimeBkwd.SetRectangle(new Rect((_Size.Width / 2) + 10, m_MainScale.GetTop() - m_cmdRealTimeBkwd.GetHeight() - 10, 30, 30));
            m_cmdMultiStepBack.SetRectangle(new Rect(m_cmdRealTimeBkwd.GetLeft() + 34, m_MainScale.GetTop() - m_cmdMultiStepBack.GetHeight() - 10, 30, 30));
            m_cmdSingleStepBack.SetRectangle(new Rect(m_cmdMultiStepBack.GetLeft() + 34, m_MainScale.GetTop() - m_cmdSingleStepBack.GetHeight() - 10, 30, 30));
            m_cmdSingleStepFwd.SetRectangle(new Rect(m_cmdSingleStepBack.GetLeft() + 34, m_MainScale.GetTop() - m_cmdSingleStepFwd.GetHeight() - 10, 30, 30));
            m_cmdMultiStepFwd.SetRectangle(new Rect(m_cmdSingleStepFwd.GetLeft() + 34, m_MainScale.GetTop() - m_cmdMultiStepFwd.GetHeight() - 10, 30, 30));
            m_cmdRealTimeFwd.SetRectangle(new Rect(m_cmdMultiStepFwd.GetLeft() + 34, m_MainScale.GetTop() - m_cmdRealTimeFwd.GetHeight() - 10, 30, 30));
            // An offset of 68 leaves a one-button gap between real-time forward and make-clip.
            m_cmdMakeClip.SetRectangle(new Rect(m_cmdRealTimeFwd.GetLeft() + 68, m_MainScale.GetTop() - m_cmdMakeClip.GetHeight() - 10, 30, 30));
            m_txtBeginTime.SetLeft(m_MainScale.GetLeft());
            // The begin time label sits at the scale's left end, 7 pixels above the scale.
            m_txtBeginTime.SetTop(m_MainScale.GetTop() - m_txtBeginTime.GetHeight() - 7);
            m_txtBuffer.SetLeft(0);
            m_txtBuffer.SetTop(0);
            // Centres the AccuScan vertically in the space above the scale and puts it 20 pixels
            // right of the buffer box. Its width stretches to 10 pixels short of the centre: with
            // the 140-pixel buffer box at 0 on an 800-wide surface, the left is 160 and the width
            // is 230.
            m_AccuScan.SetTop(m_MainScale.GetTop()/2 - m_AccuScan.GetHeight()/2);
            m_AccuScan.SetLeft(m_txtBuffer.GetLeft() + m_txtBuffer.GetWidth() + 20);
            m_AccuScan.SetWidth((_Size.Width / 2) - 10 - m_AccuScan.GetLeft());
            // Right-aligns the end time label with the scale's right end.
            m_txtEndTime.SetLeft(m_MainScale.GetLeft() + m_MainScale.GetWidth() - m_txtEndTime.GetWidth());
            m_txtEndTime.SetTop(m_MainScale.GetTop() - m_txtEndTime.GetHeight() - 7);
            // The view box sits against the surface's right edge at the top.
            m_txtView.SetLeft(_Size.Width - m_txtView.GetWidth());
            m_txtView.SetTop(0);
        }
        /// <summary>
        /// Handles a cursor move on the scale, where the latch state tells whether the user chose a
        /// time, live view or the oldest image.
        /// </summary>
        protected void MainScale_MainCursorMoved(Object sender, MainCursorEventArgs e)
        {
            // Resetting to 0 makes both checks in the displayed-image handler pass (0 < 1 and 0 >
            // -1). After a cursor jump, the next successful image therefore re-enables buttons in
            // both directions.
            m_LastStepSize = 0;
            if (m_ImageSourceManager != null)
            {
                // Free cursor: leave live view if it was active, then request the image at the
                // cursor time.
                if (e.CursorLatch == CursorLatchStates.CURSOR_LATCH_NONE)
                {
                    // This class enables the high latch only for camera sources, which is why the
                    // camera cast is used on the high-latch paths.
                    if (m_LastLatchState == CursorLatchStates.CURSOR_LATCH_HIGH)
                    {
                        ((ImageSourceManagerCamera)m_ImageSourceManager).i_StopLiveImages();
                    }
                    // The signed cursor time is cast to UInt64 for the request.
                    m_ImageSourceManager.i_RequestByTime((UInt64)e.CursorTime);
                }
                else if (e.CursorLatch == CursorLatchStates.CURSOR_LATCH_HIGH)
                {
                    ((ImageSourceManagerCamera)m_ImageSourceManager).i_StartLiveImages();
                    // Live view already shows the newest image, so the forward buttons are
                    // disabled and the backward ones stay as they were.
                    m_cmdSingleStepFwd.IsEnabled = false;
                    m_cmdMultiStepFwd.IsEnabled = false;
                    m_cmdRealTimeFwd.IsEnabled = false;
                }
                else if (e.CursorLatch == CursorLatchStates.CURSOR_LATCH_LOW)
                {
                    // The low latch shows the oldest buffered image. A click on it can come
                    // straight from the high latch, so live images are stopped first as above.
                    if (m_LastLatchState == CursorLatchStates.CURSOR_LATCH_HIGH)
                    {
                        ((ImageSourceManagerCamera)m_ImageSourceManager).i_StopLiveImages();
                    }
                    m_ImageSourceManager.i_RequestLower();
                }
                // Recorded after the branch so the next move can tell whether it is leaving the
                // high latch.
                m_LastLatchState = e.CursorLatch;
            }
        }
        /// <summary>
        /// Reacts when the manager reports whether its images are available, resetting the buttons
        /// and latches for the source type.
        /// </summary>
        protected void m_OnImageSourceManager_ImageSourceAvailable(Object sender, ImageSourceAvailableEventArgs _Event)
        {
            string _DiagString;
            try
            {
                Debug.Print("m_OnImageSourceManager_ImageSourceAvailable() Thread = {0}", System.Threading.Thread.CurrentThread.ManagedThreadId);
                if (m_ImageSourceManager != null)
                {
                    // The try block covers only the queuing; the delegate body runs later on the
                    // dispatcher thread outside it.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (DispatcherOperationCallback)
                    delegate(object arg)
                    {
                        _DiagString = String.Format("m_OnImageSourceManager_ImageSourceAvailable() IsAvailable = {0}", _Event.Available.ToString());
                        m_DiagSendMsg(enumDiagMsgType.Info, _DiagString, false);
                        // A report of Available = false only sends the diagnostics message;
                        // buttons and latches keep their current state.
                        if (_Event.Available == true)
                        {
                            m_cmdSingleStepFwd.IsEnabled = true;
                            m_cmdMultiStepFwd.IsEnabled = true;
                            m_cmdSingleStepBack.IsEnabled = true;
                            m_cmdMultiStepBack.IsEnabled = true;
                            m_cmdRealTimeFwd.IsEnabled = true;
                            m_cmdRealTimeBkwd.IsEnabled = true;
                            // Stops any scan in progress and resets the AccuScan for the new
                            // source.
                            m_AccuScan.Stop();
                            m_AccuScan.Reset();
                            m_txtBeginTime.ToolTip = "Earliest buffer time";
                            m_txtEndTime.ToolTip = "Most recent buffer time";
                            m_txtBuffer.ToolTip = "Total buffer length";
                            // Closing the dialog raises its Closed event, handled by
                            // dlgMakeClip_Closed, which clears m_bDialogOpen and may request a
                            // clip.
                            if (m_bDialogOpen == true)
                            {
                                m_dlgMakeClip.Close();
                            }
                            // A camera starts in live view: both latches are enabled, the high
                            // latch is selected, live images start and the forward buttons are
                            // disabled.
                            if (m_ImageSourceManager.ImageSourceType == enumImageSourceType.Camera)
                            {
                                m_cmdSingleStepFwd.IsEnabled = false;
                                m_cmdMultiStepFwd.IsEnabled = false;
                                m_cmdRealTimeFwd.IsEnabled = false;
                                m_MainScale.EnableLatchHigh(true);
                                m_MainScale.EnableLatchLow(true);
                                m_LastLatchState = CursorLatchStates.CURSOR_LATCH_HIGH;
                                m_MainScale.SetLatchState(CursorLatchStates.CURSOR_LATCH_HIGH);
                                ((ImageSourceManagerCamera)m_ImageSourceManager).i_StartLiveImages();
                            }
                            else
                            {
                                // Clips have no live end, so both latches are disabled, the
                                // wrapped flag is cleared and the cursor is left free.
                                m_bWrapped = false;
                                m_MainScale.EnableLatchHigh(false);
                                m_MainScale.EnableLatchLow(false);
                                m_LastLatchState = CursorLatchStates.CURSOR_LATCH_NONE;
                                m_MainScale.SetLatchState(CursorLatchStates.CURSOR_LATCH_NONE);
                            }
                        }
                        return null;
                    }, null);
                }
            }
            catch (Exception e)
            {
                _DiagString = String.Format("m_OnImageSourceManager_ImageSourceAvailable() Exception = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, _DiagString, true);
            }
        }
        /// <summary>
        /// Applies new buffer limits to the scale, the text boxes and an open dialog.
        /// </summary>
        protected void m_OnImageSourceManager_Boundaries(object sender, EventArgsBoundaries e)
        {
            string _DiagString;
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (DispatcherOperationCallback)
                delegate(object arg)
                {
                    m_MainScale.SetBoundaryTimes(e.BoundaryLower, e.BoundaryUpper);
                    // The low latch is enabled only when the buffer has wrapped and no dialog is
                    // open. While the dialog is open the latches are kept off and restored when it
                    // closes.
                    m_MainScale.EnableLatchLow(e.BoundaryWrapped && !m_bDialogOpen);
                    m_bWrapped = e.BoundaryWrapped;
                    m_txtBeginTime.SetText(DateTime.FromFileTime(e.BoundaryLower).ToString("HH:mm:ss"));
                    m_txtEndTime.SetText(DateTime.FromFileTime(e.BoundaryUpper).ToString("HH:mm:ss"));
                    // FILETIME and TimeSpan ticks both count 100 ns, so the difference passes
                    // straight to m_FormatTimeSpan. For example, a difference of 36,000,000,000
                    // shows as "01:00:00.000".
                    m_txtBuffer.SetText(String.Format("BUFFER: {0}", m_FormatTimeSpan(e.BoundaryUpper - e.BoundaryLower)));
                    m_txtView.SetText(String.Format("VIEW:    {0}", m_FormatTimeSpan(e.BoundaryUpper - e.BoundaryLower)));
                    // Keeps an open dialog's limits in step with the buffer.
                    if (m_bDialogOpen == true)
                    {
                        m_dlgMakeClip.UpdateLimits(e.BoundaryLower, e.BoundaryUpper);
                    }
                    return null;
                }, null);
            }
            catch (Exception ex)
            {
                _DiagString = String.Format("m_OnImageSourceManager_Boundaries() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, _DiagString, true);
            }

        }
        /// <summary>
        /// Passes the buffer fill percentage to the scale on the dispatcher thread.
        /// </summary>
        void m_OnImageSourceManager_BufferPercentComplete(object sender, BufferPercentCompleteEventArgs _Event)
        {
            string _DiagString;
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (DispatcherOperationCallback)
                delegate(object arg)
                {
                    m_MainScale.BufferPercentCompleteSet(_Event.PercentComplete);
                    return null;
                }, null);
            }
            catch (Exception ex)
            {
                _DiagString = String.Format("m_OnImageSourceManager_BufferPercentComplete() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, _DiagString, true);
            }

        }
        /// <summary>
        /// Handles the result of each image request: a success moves the cursor and re-enables
        /// buttons, and an out-of-range result disables the buttons whose step would fail again.
        /// </summary>
        protected void m_OnImageSourceManager_ImageDisplayed(Object sender, ImageDisplayedEventArgs _Event)
        {
            string _DiagString;
            try
            {
                Debug.Print("m_OnImageSourceManager_ImageDisplayed() Thread = {0}", System.Threading.Thread.CurrentThread.ManagedThreadId);
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (DispatcherOperationCallback)
                delegate(object arg)
                {
                    // Checked when the delegate runs rather than when it is queued. An event
                    // queued before the last source was removed, which sets the field to null, is
                    // therefore ignored.
                    if (m_ImageSourceManager != null)
                    {

                        if (_Event.RetCode == enumRetCodes.Success)
                        {
                            m_AccuScan.SetFrameRate(_Event.FrameRate);
                            // Converts the reported frame rate into the offset used by the
                            // real-time buttons.
                            m_RealTimeStepOffset = (int)(_Event.FrameRate / 25);
                            m_MainScale.SetCursorTime((Int64)_Event.TimeStamp);
                            // Stored for resuming from live view and for seeding the dialog.
                            m_LastImageTime = (Int64)_Event.TimeStamp;
                            if (m_bDialogOpen == true)
                            {
                                // The dialog may override its defaults only when the cursor is
                                // free, and only then does it get the new cursor time, the limits,
                                // the frame rate and whether the source is a clip.
                                m_dlgMakeClip.OverrideDefaultEnabled = (m_MainScale.GetLatchState() == CursorLatchStates.CURSOR_LATCH_NONE);
                                if (m_MainScale.GetLatchState() == CursorLatchStates.CURSOR_LATCH_NONE)
                                {
                                    Int64 StartLimit;
                                    Int64 EndLimit;
                                    m_MainScale.GetBoundaryTimes(out StartLimit, out EndLimit);
                                    Boolean _IsFromClip = (m_ImageSourceManager.ImageSourceType == enumImageSourceType.Clip) ? true : false;
                                    m_dlgMakeClip.SetCursorTime((Int64)_Event.TimeStamp, StartLimit, EndLimit,
                                                                 m_AccuScan.GetFrameRate(), _IsFromClip);
                                }
                            }
                            // After a backward step or a cursor move (m_LastStepSize below 1),
                            // forward buttons are re-enabled unless the scale is latched high.
                            // After a successful +5 step, this block is skipped, so forward
                            // buttons disabled by an earlier TooFarInFuture stay disabled.
                            if (m_LastStepSize < 1)
                            {
                                if ((m_cmdSingleStepFwd.IsEnabled == false) &&
                                    (m_MainScale.GetLatchState() != CursorLatchStates.CURSOR_LATCH_HIGH))
                                {
                                    m_cmdSingleStepFwd.IsEnabled = true;
                                }
                                if ((m_cmdMultiStepFwd.IsEnabled == false) &&
                                    (m_MainScale.GetLatchState() != CursorLatchStates.CURSOR_LATCH_HIGH))
                                {
                                    m_cmdMultiStepFwd.IsEnabled = true;
                                }
                                if ((m_cmdRealTimeFwd.IsEnabled == false) &&
                                    (m_MainScale.GetLatchState() != CursorLatchStates.CURSOR_LATCH_HIGH))
                                {
                                    m_cmdRealTimeFwd.IsEnabled = true;
                                }
                            }
                            // Any step that was not backward (0 or positive) re-enables the
                            // backward buttons, because moving forward or jumping leaves older
                            // images to step back to.
                            if (m_LastStepSize > -1)
                            {
                                if (m_cmdSingleStepBack.IsEnabled == false)
                                {
                                    m_cmdSingleStepBack.IsEnabled = true;
                                }
                                if (m_cmdMultiStepBack.IsEnabled == false)
                                {
                                    m_cmdMultiStepBack.IsEnabled = true;
                                }
                                if (m_cmdRealTimeBkwd.IsEnabled == false)
                                {
                                    m_cmdRealTimeBkwd.IsEnabled = true;
                                }
                            }
                            // A success clears the invalid step, except in the high latch, where 1
                            // is reported because nothing newer than live can be reached.
                            m_InvalidStepSize = 0;
                            if (m_MainScale.GetLatchState() == CursorLatchStates.CURSOR_LATCH_HIGH)
                            {
                                m_InvalidStepSize = 1;
                            }
                        }
                        else if (_Event.RetCode == enumRetCodes.TooFarInFuture)
                        {
                            _DiagString = String.Format("ImageSource_OnImageDisplayed() RetCode = {0}", _Event.RetCode.ToString());
                            m_DiagSendMsg(enumDiagMsgType.Error, _DiagString, false);
                            // On a camera with the high latch enabled, running past the end
                            // switches to live view instead of disabling buttons. This is the same
                            // transition as the go-live handler, and nothing happens if the scale
                            // is already latched high.
                            if (m_MainScale.GetLatchHighEnable() == true)
                            {
                                if (m_LastLatchState != CursorLatchStates.CURSOR_LATCH_HIGH)
                                {
                                    m_AccuScan.Stop();
                                    m_LastLatchState = CursorLatchStates.CURSOR_LATCH_HIGH;
                                    m_MainScale.SetLatchState(CursorLatchStates.CURSOR_LATCH_HIGH);
                                    ((ImageSourceManagerCamera)m_ImageSourceManager).i_StartLiveImages();
                                    m_cmdSingleStepFwd.IsEnabled = false;
                                    m_cmdMultiStepFwd.IsEnabled = false;
                                    m_cmdRealTimeFwd.IsEnabled = false;
                                    m_InvalidStepSize = 1;
                                    m_MainScale.InvalidateVisual();
                                }
                            }
                            else
                            {
                                if (m_LastStepSize == 1)
                                {
                                    m_cmdSingleStepFwd.IsEnabled = false;
                                }
                                if (m_LastStepSize <= 5)
                                {
                                    m_cmdMultiStepFwd.IsEnabled = false;
                                }
                                if (m_LastStepSize <= m_RealTimeStepOffset)
                                {
                                    m_cmdRealTimeFwd.IsEnabled = false;
                                }
                                m_InvalidStepSize = m_LastStepSize;
                            }
                        }
                        else if (_Event.RetCode == enumRetCodes.TooFarInPast)
                        {
                            _DiagString = String.Format("ImageSource_OnImageDisplayed() RetCode = {0}", _Event.RetCode.ToString());
                            m_DiagSendMsg(enumDiagMsgType.Error, _DiagString, false);
                            if (m_LastStepSize == -1)
                            {
                                m_cmdSingleStepBack.IsEnabled = false;
                            }
                            if (m_LastStepSize >= -5)
                            {
                                m_cmdMultiStepBack.IsEnabled = false;
                            }
                            if (m_LastStepSize >= (m_RealTimeStepOffset * -1))
                            {
                                m_cmdRealTimeBkwd.IsEnabled = false;
                            }
                            m_InvalidStepSize = m_LastStepSize;
                        }
                        else
                        {
                            _DiagString = String.Format("ImageSource_OnImageDisplayed() RetCode = {0}", _Event.RetCode.ToString());
                            m_DiagSendMsg(enumDiagMsgType.Error, _DiagString, false);

                            m_InvalidStepSize = m_LastStepSize;
                        }
                        // The AccuScan receives the invalid step chosen by whichever branch ran.
                        m_AccuScan.SetInvalidStepSize(m_InvalidStepSize);
                    }
                    return null;
                }, null);
            }
            catch (Exception ex)
            {
                _DiagString = String.Format("m_OnImageSourceManager_ImageDisplayed() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, _DiagString, true);
            }
        }
        /// <summary>
        /// Switches to live view when the camera manager signals it. The latch check happens before
        /// queuing, and the queued work then performs the same transition as the TooFarInFuture
        /// branch.
        /// </summary>
        protected void m_OnImageSourceManagerCamera_GoLive(Object sender, EventArgs e)
        {
            string _DiagString;
            try
            {
                if (m_LastLatchState != CursorLatchStates.CURSOR_LATCH_HIGH)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (DispatcherOperationCallback)
                    delegate(object arg)
                    {
                        m_AccuScan.Stop();
                        m_LastLatchState = CursorLatchStates.CURSOR_LATCH_HIGH;
                        m_MainScale.SetLatchState(CursorLatchStates.CURSOR_LATCH_HIGH);
                        ((ImageSourceManagerCamera)m_ImageSourceManager).i_StartLiveImages();
                        m_cmdSingleStepFwd.IsEnabled = false;
                        m_cmdMultiStepFwd.IsEnabled = false;
                        m_cmdRealTimeFwd.IsEnabled = false;
                        m_MainScale.InvalidateVisual();
                        return null;
                    }, null);
                }
            }
            catch (Exception ex)
            {
                _DiagString = String.Format("m_OnImageSource_GoLive() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, _DiagString, true);
            }
        }
        /// <summary>
        /// Runs once, 500 ms after a step press that is still held. It repeats the same offset with
        /// the flag set to true, as AccuScan and real-time requests do, whereas the immediate press
        /// request passes false. The release path ends the sequence with i_RepeatRequestStop.
        /// </summary>
        protected void StepTimer_Tick(Object sender, EventArgs e)
        {
            m_StepTimer.Stop();
            if (m_ImageSourceManager != null)
            {
                m_ImageSourceManager.i_RequestByOffset(m_nStepOffset, true);
             }
        }
        /// <summary>
        /// Copies the dialog's new pre- and post-clip times so the next dialog opens with them,
        /// then re-raises the change to this control's subscribers. The sender must be the
        /// DlgMakeClip.
        /// </summary>
        protected void dlgMakeClip_PropertiesChanged(object sender, EventArgs e)
        {
            m_PreClipTime = ((DlgMakeClip)sender).PreClipTime;
            m_PostClipTime = ((DlgMakeClip)sender).PostClipTime;
            e_PropertiesChanged(sender, e);
        }
        /// <summary>
        /// Opens the make-clip dialog. If the scale is latched high, it first leaves live view so
        /// the dialog works on buffered images.
        /// </summary>
        protected void cmdMakeClip_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Int64 StartLimit;
            Int64 EndLimit;
            Int64 PreviousTime;
            // Clicks while a dialog is open do nothing.
            if (m_bDialogOpen == false)
            {
                m_dlgMakeClip = new DlgMakeClip();
                m_dlgMakeClip.Closed += new EventHandler(dlgMakeClip_Closed);
                m_dlgMakeClip.PropertiesChanged += new PropertiesChangedHandler(dlgMakeClip_PropertiesChanged);
                m_dlgMakeClip.Owner = System.Windows.Window.GetWindow(this);
                // Aligns the dialog's right edge with the parent's right edge and its bottom with
                // this control's top. The parent must be a Canvas or the cast throws, and
                // m_GetScreenPoint converts the point to the units Left and Top use.
                Point ScreenPoint = m_GetScreenPoint(new Point(((Canvas)this.Parent).ActualWidth - m_dlgMakeClip.Width, GetTop() - m_dlgMakeClip.Height));
                m_dlgMakeClip.Left = ScreenPoint.X;
                m_dlgMakeClip.Top = ScreenPoint.Y;
                // The stored defaults are copied in before Show.
                m_dlgMakeClip.PreClipTime = m_PreClipTime;
                m_dlgMakeClip.PostClipTime = m_PostClipTime;
                m_dlgMakeClip.MaxClipSize = m_MaxClipSize;
                m_dlgMakeClip.Show();
                m_MainScale.GetBoundaryTimes(out StartLimit, out EndLimit);
                if (m_ImageSourceManager != null)
                {
                    m_dlgMakeClip.SetImageSourceManager(m_ImageSourceManager);
                    // From live view: stop live images, keep the live cursor time as the dialog's
                    // cursor, free the latch and request the newest buffered image.
                    if (m_MainScale.GetLatchState() == CursorLatchStates.CURSOR_LATCH_HIGH)
                    {
                        ((ImageSourceManagerCamera)m_ImageSourceManager).i_StopLiveImages();
                        PreviousTime = m_MainScale.GetCursorTime();
                        m_MainScale.SetLatchState(CursorLatchStates.CURSOR_LATCH_NONE);
                        m_LastLatchState = CursorLatchStates.CURSOR_LATCH_NONE;
                        m_ImageSourceManager.i_RequestUpper();
                    }
                    else
                    {
                        // Otherwise the dialog starts at the last image displayed.
                        PreviousTime = m_LastImageTime;
                    }
                    // The last argument is true whenever the latch is free at this point,
                    // including right after leaving live view. It is false while latched low.
                    m_dlgMakeClip.SetCursorTime(PreviousTime, StartLimit, EndLimit, 
                        m_AccuScan.GetFrameRate(), (m_MainScale.GetLatchState() == CursorLatchStates.CURSOR_LATCH_NONE));
                    // Camera latches stay off while the dialog is open; dlgMakeClip_Closed turns
                    // them back on.
                    if (m_ImageSourceManager.ImageSourceType == enumImageSourceType.Camera)
                    {
                        m_MainScale.EnableLatchHigh(false);
                        m_MainScale.EnableLatchLow(false);
                    }
 
                }
                // Set even when no image source manager exists, so the dialog can still be closed
                // normally.
                m_bDialogOpen = true;
           }
        }
        /// <summary>
        /// Runs when the dialog closes, by the user or from the availability handler.
        /// </summary>
        protected void dlgMakeClip_Closed(object sender, EventArgs e)
        {
            Int64 StartClipTime;
            Int64 EndClipTime;
            Int64 CursorTime;

            // Cleared first so that later boundary and image events stop updating the closed
            // dialog.
            m_bDialogOpen = false;
            if (m_ImageSourceManager != null)
            {
                // A clip is requested only when GetResult returns true, using the start, end and
                // cursor times it returns.
                if (m_dlgMakeClip.GetResult(out StartClipTime, out EndClipTime, out CursorTime) == true)
                {
                    // The cursor time the dialog centred the clip on is the clip's marker.
                    m_ImageSourceManager.i_MakeClip(StartClipTime, EndClipTime, CursorTime);
                }
                // Restores the camera latches: the high latch unconditionally and the low latch
                // only if the buffer has wrapped, matching the rule in the boundaries handler.
                if (m_ImageSourceManager.ImageSourceType == enumImageSourceType.Camera)
                {
                    m_MainScale.EnableLatchHigh(true);
                    m_MainScale.EnableLatchLow(m_bWrapped);
                }
            }
        }
        
        protected void cmdSingleStepFwd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            i_StepByOffset(1);
        }
        protected void cmdSingleStepFwd_MouseUp(object sender, MouseButtonEventArgs e)
        {
            i_StepByOffset(0);
        }
        protected void cmdMultiStepFwd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            i_StepByOffset(5);
        }
        protected void cmdMultiStepFwd_MouseUp(object sender, MouseButtonEventArgs e)
        {
            i_StepByOffset(0);
        }
        protected void cmdSingleStepBack_MouseDown(object sender, MouseButtonEventArgs e)
        {
            i_StepByOffset(-1);
        }
        protected void cmdSingleStepBack_MouseUp(object sender, MouseButtonEventArgs e)
        {
            i_StepByOffset(0);
        }
        protected void cmdMultiStepBack_MouseDown(object sender, MouseButtonEventArgs e)
        {
            i_StepByOffset(-5);
        }
        protected void cmdMultiStepBack_MouseUp(object sender, MouseButtonEventArgs e)
        {
            i_StepByOffset(0);
        }
        /// <summary>
        /// Real-time press uses the current m_RealTimeStepOffset in the button's direction. If that
        /// offset is still 0, because no image has arrived or the frame rate is below 25, the press
        /// takes the stop path.
        /// </summary>
        protected void cmdRealTimeFwd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            i_StepByOffsetRealTime(m_RealTimeStepOffset);
        }
        protected void cmdRealTimeFwd_MouseUp(object sender, MouseButtonEventArgs e)
        {
            i_StepByOffsetRealTime(0);
        }
        protected void cmdRealTimeBkwd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            i_StepByOffsetRealTime(m_RealTimeStepOffset * -1);
        }
        protected void cmdRealTimeBkwd_MouseUp(object sender, MouseButtonEventArgs e)
        {
            i_StepByOffsetRealTime(0);
        }
        /// <summary>
        /// Forwards AccuScan movement as offset requests. While the AccuScan grip state is true,
        /// mouse-down on the main scale is disabled.
        /// </summary>
        protected void AccuScan_AccuScanChange(Object sender, AccuScanEventArgs e)
        {
            m_MainScale.DisableMouseDown = m_AccuScan.GripCursorState;
            if (m_ImageSourceManager != null)
            {
                // A backward scan from live view first stops live images, frees the latch, blocks
                // the calling thread for 50 ms and re-requests the last displayed image before the
                // offset request.
                if ((m_LastLatchState == CursorLatchStates.CURSOR_LATCH_HIGH) && (e.StepOffset < 0))
                {
                    ((ImageSourceManagerCamera)m_ImageSourceManager).i_StopLiveImages();
                    m_MainScale.SetLatchState(CursorLatchStates.CURSOR_LATCH_NONE);
                    m_LastLatchState = CursorLatchStates.CURSOR_LATCH_NONE;
                    System.Threading.Thread.Sleep(50);
                    m_ImageSourceManager.i_RequestByTime((UInt64)m_LastImageTime);
                }
                // A non-zero offset starts a repeating request and is remembered as the last step
                // size. A zero offset stops the repeat.
                if (e.StepOffset != 0)
                {
                    m_ImageSourceManager.i_RequestByOffset(e.StepOffset, true);
                    m_LastStepSize = e.StepOffset;
                }
                else
                {
                    m_ImageSourceManager.i_RepeatRequestStop();
                }

            }
        }
        /// <summary>
        /// Raises PropertiesChanged if any handler is attached.
        /// </summary>
        protected void e_PropertiesChanged(Object sender, EventArgs e)
        {
            if (m_PropertiesChanged != null)
            {
                m_PropertiesChanged(sender, e);
            }
        }
        /// <summary>
        /// Registers a camera source and creates the manager on the first call. When a manager
        /// already exists, whatever its type, it receives the source. Exceptions are reported
        /// through m_DiagSendMsg with tracing.
        /// </summary>
        internal void i_AddCamera(Engine _Engine, Guid _Id, CameraViewer _CamViewer)
        {
            try
            {
                Debug.Print("i_AddCamera()");
                if (m_ImageSourceManager == null)
                {
                    m_ImageSourceManager = new ImageSourceManagerCamera(_Engine,
                                                     m_DiagnosticsEnabled, m_DiagId);
                    ((ImageSourceManagerCamera)m_ImageSourceManager).OnImageSourceCameraGoLive +=
                           new ImageSourceCameraGoLiveEventHandler(m_OnImageSourceManagerCamera_GoLive);
                    // The scale's buffer display follows the new manager's Buffering flag.
                    m_MainScale.BufferEnableSet(m_ImageSourceManager.Buffering);
                    m_ImageSourceManager.OnImageSourceAvailable +=
                        new ImageSourceAvailableEventHandler(m_OnImageSourceManager_ImageSourceAvailable);
                    m_ImageSourceManager.OnBoundaries +=
                        new ImageSourceBoundariesEventHandler(m_OnImageSourceManager_Boundaries);
                    m_ImageSourceManager.OnImageDisplayed +=
                        new ImageSourceImageDisplayedEventHandler(m_OnImageSourceManager_ImageDisplayed);
                    m_ImageSourceManager.OnBufferPercentComplete +=
                        new ImageSourceBufferPercentCompleteEventHandler(m_OnImageSourceManager_BufferPercentComplete);
                }

                // Runs on every call, including the one that created the manager.
                m_ImageSourceManager.v_AddImageSource(_Id, _CamViewer);
            }
            catch (Exception e)
            {
                string _Msg = String.Format("i_AddCamera() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, _Msg, true);
            }

        }
        /// <summary>
        /// Removes a camera source. When the last source is gone, the manager is shut down and
        /// dropped, so the next add creates a new one. Exceptions are swallowed.
        /// </summary>
        internal void i_RemoveCamera(Guid _Id)
        {
            try
            {
                Debug.Print("i_RemoveCamera()");
                if (m_ImageSourceManager != null)
                {
                    m_ImageSourceManager.v_RemoveImageSource(_Id);
                    if (m_ImageSourceManager.ImageSourceCount == 0)
                    {
                        m_ImageSourceManager.v_Shutdown();
                        m_ImageSourceManager = null;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Like i_AddCamera, but it builds a clip manager without the go-live subscription, and
        /// exceptions are swallowed without a message.
        /// </summary>
        internal void i_AddClip(ISrcClip _SrcClip, Guid _Id, ClipViewer _ClipViewer)
        {
            try
            {
                Debug.Print("i_AddClip()");
                if (m_ImageSourceManager == null)
                {
                    m_ImageSourceManager = new ImageSourceManagerClip(_SrcClip, m_DiagnosticsEnabled, m_DiagId);
                    m_MainScale.BufferEnableSet(m_ImageSourceManager.Buffering);
                       m_ImageSourceManager.OnImageSourceAvailable +=
                        new ImageSourceAvailableEventHandler(m_OnImageSourceManager_ImageSourceAvailable);
                    m_ImageSourceManager.OnBoundaries +=
                        new ImageSourceBoundariesEventHandler(m_OnImageSourceManager_Boundaries);
                    m_ImageSourceManager.OnImageDisplayed +=
                        new ImageSourceImageDisplayedEventHandler(m_OnImageSourceManager_ImageDisplayed);
                    m_ImageSourceManager.OnBufferPercentComplete +=
                        new ImageSourceBufferPercentCompleteEventHandler(m_OnImageSourceManager_BufferPercentComplete);
                }

                m_ImageSourceManager.v_AddImageSource(_Id, _ClipViewer);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same removal and shutdown rule as i_RemoveCamera.
        /// </summary>
        internal void i_RemoveClip(Guid _Id)
        {
            try
            {
                Debug.Print("i_RemoveClip()");
                if (m_ImageSourceManager != null)
                {
                    m_ImageSourceManager.v_RemoveImageSource(_Id);
                    if (m_ImageSourceManager.ImageSourceCount == 0)
                    {
                        m_ImageSourceManager.v_Shutdown();
                        m_ImageSourceManager = null;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Removes every source from the manager, shuts it down, and then releases diagnostics
        /// whether or not a manager existed.
        /// </summary>
        internal void i_Shutdown()
        {
            if (m_ImageSourceManager != null)
            {
                foreach (Guid _Id in m_ImageSourceManager.ImageSources)
                {
                    m_ImageSourceManager.v_RemoveImageSource(_Id);
                }
                m_ImageSourceManager.v_Shutdown();
            }
            m_DiagRelease();
        }
        /// <summary>
        /// Handles a step-button press (non-zero) or release (0). For example, pressing single back
        /// while latched high stores -1, stops live images, frees the latch, pauses 50 ms and
        /// requests the last image time. If the button is still held 500 ms later, the timer starts
        /// repeating -1 requests.
        /// </summary>
        internal void i_StepByOffset(Int32 StepOffset)
        {
            Debug.Print("i_StepByOffset");
            if (m_ImageSourceManager != null)
            {
                if (StepOffset != 0)
                {
                    m_nStepOffset = StepOffset;
                    m_LastStepSize = StepOffset;
                    // A forward press while latched high sends no immediate request, but the timer
                    // below still starts.
                    if (m_LastLatchState == CursorLatchStates.CURSOR_LATCH_HIGH)
                    {
                        if (StepOffset < 0)
                        {
                            ((ImageSourceManagerCamera)m_ImageSourceManager).i_StopLiveImages();
                            m_MainScale.SetLatchState(CursorLatchStates.CURSOR_LATCH_NONE);
                            m_LastLatchState = CursorLatchStates.CURSOR_LATCH_NONE;
                            System.Threading.Thread.Sleep(50);
                            m_ImageSourceManager.i_RequestByTime((UInt64)m_LastImageTime);
                        }
                    }
                    else
                    {
                        m_ImageSourceManager.i_RequestByOffset(m_nStepOffset, false);
                    }
                    // Started for every non-zero press, so holding the button turns into a
                    // repeating request.
                    m_StepTimer.Start();
                }
                else
                {
                    // Release stops the timer before it ticks, clears the pending offset and ends
                    // any repeat already running.
                    m_StepTimer.Stop();
                    m_nStepOffset = 0;
                    m_ImageSourceManager.i_RepeatRequestStop();
                }
            }
        }
        /// <summary>
        /// Real-time playback: switches the manager to its real-time playback rate for the press
        /// and restores the normal rate on release.
        /// </summary>
        internal void i_StepByOffsetRealTime(Int32 StepOffset)
        {
            Debug.Print("i_StepByOffsetRealTime");
            if (m_ImageSourceManager != null)
            {
                if (StepOffset != 0)
                {
                    // The rate changes before the request, so the first repeated request already
                    // uses it.
                    m_ImageSourceManager.i_PlayBackRateUpdate(m_ImageSourceManager.PlaybackRateRealTime);
                    m_nStepOffset = StepOffset;
                    m_LastStepSize = StepOffset;
                    // Backward from live view resumes at the last image and lets the step timer
                    // start the repeat. A forward press while latched high only changes the rate.
                    if (m_LastLatchState == CursorLatchStates.CURSOR_LATCH_HIGH)
                    {
                        if (StepOffset < 0)
                        {
                            ((ImageSourceManagerCamera)m_ImageSourceManager).i_StopLiveImages();
                            m_MainScale.SetLatchState(CursorLatchStates.CURSOR_LATCH_NONE);
                            m_LastLatchState = CursorLatchStates.CURSOR_LATCH_NONE;
                            System.Threading.Thread.Sleep(50);
                            m_ImageSourceManager.i_RequestByTime((UInt64)m_LastImageTime);
                            m_StepTimer.Start();
                        }
                    }
                    else
                    {
                        // When not latched high, the repeating request starts at once, without the
                        // step timer.
                        m_ImageSourceManager.i_RequestByOffset(m_nStepOffset, true);
                    }
                }
                else
                {
                    // Release stops the timer and any repeat, then puts the playback rate back to
                    // normal.
                    m_StepTimer.Stop();
                    m_nStepOffset = 0;
                    m_ImageSourceManager.i_RepeatRequestStop();
                    m_ImageSourceManager.i_PlayBackRateUpdate(m_ImageSourceManager.PlaybackRateNormal);
                }
            }
        }
        /// <summary>
        /// Formats a count of 100-ns ticks as hours:minutes:seconds.milliseconds. Hours come from
        /// TotalHours, so spans past a day keep counting: 936,000,000,000 ticks gives
        /// "26:00:00.000".
        /// </summary>
        private String m_FormatTimeSpan(Int64 nDelta)
        {
            TimeSpan Span = TimeSpan.FromTicks(nDelta);
            string s = String.Format("{0:00}:{1:00}:{2:00}.{3:000}", (Int32)Span.TotalHours, Span.Minutes,
                         Span.Seconds, Span.Milliseconds);
            return s;
        }
        /// <summary>
        /// Builds the single-forward icon: a right-pointing triangle inset 6 pixels, plus a second
        /// triangle of the same shape shifted one pixel right and down. Both go to SetGeometery
        /// with eight colours.
        /// </summary>
        private void m_CreateStepFwdOne()
        {
            StreamGeometry[] U1U;
            StreamGeometry[] U1I;
            U1U = new StreamGeometry[1];
            U1U[0] = new StreamGeometry();
            StreamGeometryContext U1U0 = U1U[0].Open();
            // For a 30 by 30 button the first triangle's corners are (24,15), (6,6) and (6,24).
            U1U0.BeginFigure(new Point(m_cmdSingleStepFwd.GetWidth() - 6, m_cmdSingleStepFwd.GetHeight() / 2), true, true);
            U1U0.LineTo(new Point(6, 6), true, false);
            U1U0.LineTo(new Point(6, m_cmdSingleStepFwd.GetHeight() - 6), true, false);
            U1U0.LineTo(new Point(m_cmdSingleStepFwd.GetWidth() - 6, m_cmdSingleStepFwd.GetHeight() / 2), true, false);
            U1U0.Close();
            U1U[0].FillRule = FillRule.Nonzero;
            U1I = new StreamGeometry[1];
            U1I[0] = new StreamGeometry();
            StreamGeometryContext U1I0 = U1I[0].Open();
            // The second triangle's corners are one pixel further right and down: (25,16), (7,7)
            // and (7,25) on a 30-pixel button.
            U1I0.BeginFigure(new Point(m_cmdSingleStepFwd.GetWidth() - 5, (m_cmdSingleStepFwd.GetHeight() / 2) + 1), true, true);
            U1I0.LineTo(new Point(7, 7), true, false);
            U1I0.LineTo(new Point(7, m_cmdSingleStepFwd.GetHeight() - 5), true, false);
            U1I0.LineTo(new Point(m_cmdSingleStepFwd.GetWidth() - 5, (m_cmdSingleStepFwd.GetHeight() / 2) + 1), true, false);
            U1I0.Close();
            U1I[0].FillRule = FillRule.Nonzero;
            m_cmdSingleStepFwd.SetGeometery(U1U, U1I,
                 Color.FromArgb(255, 21, 39, 62), Color.FromArgb(255, 179, 199, 241),
                 Color.FromArgb(255, 12, 23, 38), Color.FromArgb(255, 119, 154, 217),
                 Color.FromArgb(255, 50, 105, 166), Color.FromArgb(255, 214, 225, 248),
                 Color.FromArgb(255, 62, 21, 39), Color.FromArgb(255, 241, 179, 199));
        }
        /// <summary>
        /// Builds the multi-forward icon from two overlapping right-pointing triangles 6 pixels
        /// apart, with a second set shifted one pixel right and down.
        /// </summary>
        private void m_CreateStepFwdMulti()
        {
            StreamGeometry[] M1U;
            StreamGeometry[] M1I;
            M1U = new StreamGeometry[2];
            M1U[0] = new StreamGeometry();
            StreamGeometryContext M1U0 = M1U[0].Open();
            M1U0.BeginFigure(new Point(m_cmdMultiStepFwd.GetWidth() - 9, m_cmdMultiStepFwd.GetHeight() / 2), true, true);
            M1U0.LineTo(new Point(3, 6), true, false);
            M1U0.LineTo(new Point(3, m_cmdMultiStepFwd.GetHeight() - 6), true, false);
            M1U0.LineTo(new Point(m_cmdMultiStepFwd.GetWidth() - 9, m_cmdMultiStepFwd.GetHeight() / 2), true, false);
            M1U0.Close();
            M1U[0].FillRule = FillRule.Nonzero;
            M1U[1] = new StreamGeometry();
            StreamGeometryContext M1U1 = M1U[1].Open();
            M1U1.BeginFigure(new Point(m_cmdMultiStepFwd.GetWidth() - 3, m_cmdMultiStepFwd.GetHeight() / 2), true, true);
            M1U1.LineTo(new Point(9, 6), true, false);
            M1U1.LineTo(new Point(9, m_cmdMultiStepFwd.GetHeight() - 6), true, false);
            M1U1.LineTo(new Point(m_cmdMultiStepFwd.GetWidth() - 3, m_cmdMultiStepFwd.GetHeight() / 2), true, false);
            M1U1.Close();
            M1U[1].FillRule = FillRule.Nonzero;
            M1I = new StreamGeometry[2];
            M1I[0] = new StreamGeometry();
            StreamGeometryContext M1I0 = M1I[0].Open();
            M1I0.BeginFigure(new Point(m_cmdMultiStepFwd.GetWidth() - 8, (m_cmdMultiStepFwd.GetHeight() / 2) + 1), true, true);
            M1I0.LineTo(new Point(4, 7), true, false);
            M1I0.LineTo(new Point(4, m_cmdMultiStepFwd.GetHeight() - 5), true, false);
            M1I0.LineTo(new Point(m_cmdMultiStepFwd.GetWidth() - 8, (m_cmdMultiStepFwd.GetHeight() / 2) + 1), true, false);
            M1I0.Close();
            M1I[0].FillRule = FillRule.Nonzero;
            M1I[1] = new StreamGeometry();
            StreamGeometryContext M1I1 = M1I[1].Open();
            M1I1.BeginFigure(new Point(m_cmdMultiStepFwd.GetWidth() - 2, (m_cmdMultiStepFwd.GetHeight() / 2) + 1), true, true);
            M1I1.LineTo(new Point(10, 7), true, false);
            M1I1.LineTo(new Point(10, m_cmdMultiStepFwd.GetHeight() - 5), true, false);
            M1I1.LineTo(new Point(m_cmdMultiStepFwd.GetWidth() - 2, (m_cmdMultiStepFwd.GetHeight() / 2) + 1), true, false);
            M1I1.Close();
            M1I[1].FillRule = FillRule.Nonzero;
            m_cmdMultiStepFwd.SetGeometery(M1U, M1I,
                Color.FromArgb(255, 21, 39, 62), Color.FromArgb(255, 189, 210, 251),
                Color.FromArgb(255, 12, 23, 38), Color.FromArgb(255, 119, 154, 217),
                Color.FromArgb(255, 40, 95, 156), Color.FromArgb(255, 214, 225, 250),
                Color.FromArgb(255, 62, 21, 39), Color.FromArgb(255, 241, 179, 199));
        }
        /// <summary>
        /// Mirror of the single-forward icon: a left-pointing triangle, with a second copy shifted
        /// one pixel right and down.
        /// </summary>
        private void m_CreateStepBackOne()
        {
            StreamGeometry[] BAU;
            StreamGeometry[] BAI;
            BAU = new StreamGeometry[1];
            BAU[0] = new StreamGeometry();
            StreamGeometryContext BAU0 = BAU[0].Open();
            BAU0.BeginFigure(new Point(6, m_cmdSingleStepBack.GetHeight() / 2), true, true);
            BAU0.LineTo(new Point(m_cmdSingleStepBack.GetWidth() - 6, 6), true, false);
            BAU0.LineTo(new Point(m_cmdSingleStepBack.GetWidth() - 6, m_cmdSingleStepBack.GetHeight() - 6), true, false);
            BAU0.LineTo(new Point(6, m_cmdSingleStepBack.GetHeight() / 2), true, false);
            BAU0.Close();
            BAU[0].FillRule = FillRule.Nonzero;
            BAI = new StreamGeometry[1];
            BAI[0] = new StreamGeometry();
            StreamGeometryContext BAI0 = BAI[0].Open();
            BAI0.BeginFigure(new Point(7, (m_cmdSingleStepBack.GetHeight() / 2) + 1), true, true);
            BAI0.LineTo(new Point(m_cmdSingleStepBack.GetWidth() - 5, 7), true, false);
            BAI0.LineTo(new Point(m_cmdSingleStepBack.GetWidth() - 5, m_cmdSingleStepBack.GetHeight() - 5), true, false);
            BAI0.LineTo(new Point(7, (m_cmdSingleStepBack.GetHeight() / 2) + 1), true, false);
            BAI0.Close();
            BAI[0].FillRule = FillRule.Nonzero;
            m_cmdSingleStepBack.SetGeometery(BAU, BAI,
                 Color.FromArgb(255, 21, 39, 62), Color.FromArgb(255, 179, 199, 241),
                 Color.FromArgb(255, 12, 23, 38), Color.FromArgb(255, 119, 154, 217),
                 Color.FromArgb(255, 50, 105, 166), Color.FromArgb(255, 214, 225, 248),
                 Color.FromArgb(255, 62, 21, 39), Color.FromArgb(255, 241, 179, 199));
        }
        /// <summary>
        /// Mirror of the multi-forward icon, with two left-pointing triangles 6 pixels apart.
        /// </summary>
        private void m_CreateStepBackMulti()
        {
            StreamGeometry[] MAU;
            StreamGeometry[] MAI;
            MAU = new StreamGeometry[2];
            MAU[0] = new StreamGeometry();
            StreamGeometryContext MAU0 = MAU[0].Open();
            MAU0.BeginFigure(new Point(9, m_cmdMultiStepBack.GetHeight() / 2), true, true);
            MAU0.LineTo(new Point(m_cmdMultiStepBack.GetWidth() - 3, 6), true, false);
            MAU0.LineTo(new Point(m_cmdMultiStepBack.GetWidth() - 3, m_cmdMultiStepBack.GetHeight() - 6), true, false);
            MAU0.LineTo(new Point(9, m_cmdMultiStepBack.GetHeight() / 2), true, false);
            MAU0.Close();
            MAU[0].FillRule = FillRule.Nonzero;
            MAU[1] = new StreamGeometry();
            StreamGeometryContext MAU1 = MAU[1].Open();
            MAU1.BeginFigure(new Point(3, m_cmdMultiStepBack.GetHeight() / 2), true, true);
            MAU1.LineTo(new Point(m_cmdMultiStepBack.GetWidth() - 9, 6), true, false);
            MAU1.LineTo(new Point(m_cmdMultiStepBack.GetWidth() - 9, m_cmdMultiStepBack.GetHeight() - 6), true, false);
            MAU1.LineTo(new Point(3, m_cmdMultiStepBack.GetHeight() / 2), true, false);
            MAU1.Close();
            MAU[1].FillRule = FillRule.Nonzero;
            MAI = new StreamGeometry[2];
            MAI[0] = new StreamGeometry();
            StreamGeometryContext MAI0 = MAI[0].Open();
            MAI0.BeginFigure(new Point(10, (m_cmdMultiStepBack.GetHeight() / 2) + 1), true, true);
            MAI0.LineTo(new Point(m_cmdMultiStepBack.GetWidth() - 2, 7), true, false);
            MAI0.LineTo(new Point(m_cmdMultiStepBack.GetWidth() - 2, m_cmdMultiStepBack.GetHeight() - 5), true, false);
            MAI0.LineTo(new Point(10, (m_cmdMultiStepBack.GetHeight() / 2) + 1), true, false);
            MAI0.Close();
            MAI[0].FillRule = FillRule.Nonzero;
            MAI[1] = new StreamGeometry();
            StreamGeometryContext MAI1 = MAI[1].Open();
            MAI1.BeginFigure(new Point(4, (m_cmdMultiStepBack.GetHeight() / 2) + 1), true, true);
            MAI1.LineTo(new Point(m_cmdMultiStepBack.GetWidth() - 8, 7), true, false);
            MAI1.LineTo(new Point(m_cmdMultiStepBack.GetWidth() - 8, m_cmdMultiStepBack.GetHeight() - 5), true, false);
            MAI1.LineTo(new Point(4, (m_cmdMultiStepBack.GetHeight() / 2) + 1), true, false);
            MAI1.Close();
            MAI[1].FillRule = FillRule.Nonzero;
            m_cmdMultiStepBack.SetGeometery(MAU, MAI,
                   Color.FromArgb(255, 21, 39, 62), Color.FromArgb(255, 189, 210, 251),
                   Color.FromArgb(255, 12, 23, 38), Color.FromArgb(255, 119, 154, 217),
                   Color.FromArgb(255, 40, 95, 156), Color.FromArgb(255, 214, 225, 250),
                   Color.FromArgb(255, 62, 21, 39), Color.FromArgb(255, 241, 179, 199));
        }

        /// <summary>
        /// Builds the real-time forward icon: a square outline inset 4 pixels around a
        /// right-pointing triangle inset 9. The second array repeats both shapes one pixel right
        /// and down.
        /// </summary>
        private void m_CreateRealTimeFwd()
        {
            StreamGeometry[] RTFU;
            StreamGeometry[] RTFI;
            RTFU = new StreamGeometry[2];
            RTFU[0] = new StreamGeometry();
            StreamGeometryContext RTFU0 = RTFU[0].Open();
            RTFU0.BeginFigure(new Point(4, 4), true, true);
            RTFU0.LineTo(new Point(4, m_cmdRealTimeFwd.GetHeight() - 4), true, false);
            RTFU0.LineTo(new Point(m_cmdRealTimeFwd.GetWidth() - 4, m_cmdRealTimeFwd.GetHeight() - 4), true, false);
            RTFU0.LineTo(new Point(m_cmdRealTimeFwd.GetWidth() - 4, 4), true, false);
            RTFU0.LineTo(new Point(4, 4), true, false);
            RTFU0.Close();
            RTFU[0].FillRule = FillRule.Nonzero;
            RTFU[1] = new StreamGeometry();
            StreamGeometryContext RTFU1 = RTFU[1].Open();
            RTFU1.BeginFigure(new Point(9, 9), true, true);
            RTFU1.LineTo(new Point(9, m_cmdRealTimeFwd.GetHeight() - 9), true, false);
            RTFU1.LineTo(new Point(m_cmdRealTimeFwd.GetWidth() - 9, m_cmdRealTimeFwd.GetHeight() / 2), true, false);
            RTFU1.LineTo(new Point(9, 9), true, false);
            RTFU1.Close();
            RTFU[1].FillRule = FillRule.Nonzero;
            RTFI = new StreamGeometry[2];
            RTFI[0] = new StreamGeometry();
            StreamGeometryContext RTFI0 = RTFI[0].Open();
            RTFI0.BeginFigure(new Point(5, 5), true, true);
            RTFI0.LineTo(new Point(5, m_cmdRealTimeFwd.GetHeight() - 3), true, false);
            RTFI0.LineTo(new Point(m_cmdRealTimeFwd.GetWidth() - 3, m_cmdRealTimeFwd.GetHeight() - 3), true, false);
            RTFI0.LineTo(new Point(m_cmdRealTimeFwd.GetWidth() - 3, 5), true, false);
            RTFI0.LineTo(new Point(5, 5), true, false);
            RTFI0.Close();
            RTFI[0].FillRule = FillRule.Nonzero;
            RTFI[1] = new StreamGeometry();
            StreamGeometryContext RTFI1 = RTFI[1].Open();
            RTFI1.BeginFigure(new Point(10, 10), true, true);
            RTFI1.LineTo(new Point(10, m_cmdRealTimeFwd.GetHeight() - 8), true, false);
            RTFI1.LineTo(new Point(m_cmdRealTimeFwd.GetWidth() - 8, (m_cmdRealTimeFwd.GetHeight() / 2) + 1), true, false);
            RTFI1.LineTo(new Point(10, 10), true, false);
            RTFI1.Close();
            RTFI[1].FillRule = FillRule.Nonzero;
            m_cmdRealTimeFwd.SetGeometery(RTFU, RTFI,
                Color.FromArgb(255, 21, 39, 62), Color.FromArgb(255, 189, 210, 251),
                Color.FromArgb(255, 12, 23, 38), Color.FromArgb(255, 119, 154, 217),
                Color.FromArgb(255, 40, 95, 156), Color.FromArgb(255, 214, 225, 250),
                Color.FromArgb(255, 62, 21, 39), Color.FromArgb(255, 241, 179, 199));
        }
        /// <summary>
        /// Same square as the forward icon, with a left-pointing triangle inside.
        /// </summary>
        private void m_CreateRealTimeBkwd()
        {
            StreamGeometry[] RTBU;
            StreamGeometry[] RTBI;
            RTBU = new StreamGeometry[2];
            RTBU[0] = new StreamGeometry();
            StreamGeometryContext RTBU0 = RTBU[0].Open();
            RTBU0.BeginFigure(new Point(4, 4), true, true);
            RTBU0.LineTo(new Point(4, m_cmdRealTimeBkwd.GetHeight() - 4), true, false);
            RTBU0.LineTo(new Point(m_cmdRealTimeBkwd.GetWidth() - 4, m_cmdRealTimeBkwd.GetHeight() - 4), true, false);
            RTBU0.LineTo(new Point(m_cmdRealTimeBkwd.GetWidth() - 4, 4), true, false);
            RTBU0.LineTo(new Point(4, 4), true, false);
            RTBU0.Close();
            RTBU[0].FillRule = FillRule.Nonzero;
            RTBU[1] = new StreamGeometry();
            StreamGeometryContext RTBU1 = RTBU[1].Open();
            RTBU1.BeginFigure(new Point(9, m_cmdRealTimeBkwd.GetHeight() / 2), true, true);
            RTBU1.LineTo(new Point(m_cmdRealTimeBkwd.GetWidth() - 9, m_cmdRealTimeBkwd.GetHeight() - 9), true, false);
            RTBU1.LineTo(new Point(m_cmdRealTimeBkwd.GetWidth() - 9, 9), true, false);
            RTBU1.LineTo(new Point(9, m_cmdRealTimeBkwd.GetHeight() / 2), true, false);
            RTBU1.Close();
            RTBU[1].FillRule = FillRule.Nonzero;
            RTBI = new StreamGeometry[2];
            RTBI[0] = new StreamGeometry();
            StreamGeometryContext RTBI0 = RTBI[0].Open();
            RTBI0.BeginFigure(new Point(5, 5), true, true);
            RTBI0.LineTo(new Point(5, m_cmdRealTimeBkwd.GetHeight() - 3), true, false);
            RTBI0.LineTo(new Point(m_cmdRealTimeBkwd.GetWidth() - 3, m_cmdRealTimeBkwd.GetHeight() - 3), true, false);
            RTBI0.LineTo(new Point(m_cmdRealTimeBkwd.GetWidth() - 3, 5), true, false);
            RTBI0.LineTo(new Point(5, 5), true, false);
            RTBI0.Close();
            RTBI[0].FillRule = FillRule.Nonzero;
            RTBI[1] = new StreamGeometry();
            StreamGeometryContext RTBI1 = RTBI[1].Open();
            RTBI1.BeginFigure(new Point(10, (m_cmdRealTimeBkwd.GetHeight() / 2) + 1), true, true);
            RTBI1.LineTo(new Point(m_cmdRealTimeBkwd.GetWidth() - 8, m_cmdRealTimeBkwd.GetHeight() - 8), true, false);
            RTBI1.LineTo(new Point(m_cmdRealTimeBkwd.GetWidth() - 8, 10), true, false);
            RTBI1.LineTo(new Point(10, (m_cmdRealTimeBkwd.GetHeight() / 2) + 1), true, false);
            RTBI1.Close();
            RTBI[1].FillRule = FillRule.Nonzero;
            m_cmdRealTimeBkwd.SetGeometery(RTBU, RTBI,
                Color.FromArgb(255, 21, 39, 62), Color.FromArgb(255, 189, 210, 251),
                Color.FromArgb(255, 12, 23, 38), Color.FromArgb(255, 119, 154, 217),
                Color.FromArgb(255, 40, 95, 156), Color.FromArgb(255, 214, 225, 250),
                Color.FromArgb(255, 62, 21, 39), Color.FromArgb(255, 241, 179, 199));
        }

        /// <summary>
        /// Converts a point in this control's coordinates to screen coordinates in 96-dpi units for
        /// window placement. At 144 dpi (M11 = 1.5), a screen x of 300 pixels becomes 200.
        /// </summary>
        protected Point m_GetScreenPoint(Point point)
        {
            // Requires the control to be shown in a window, because PresentationSource supplies
            // the device transform.
            PresentationSource source = PresentationSource.FromVisual(this);
            Double dpiX = 96 * source.CompositionTarget.TransformToDevice.M11;
            Double dpiY = 96 * source.CompositionTarget.TransformToDevice.M22;
            Point ScreenPoint = PointToScreen(point);
            ScreenPoint.X = ScreenPoint.X * 96 / dpiX;
            ScreenPoint.Y = ScreenPoint.Y * 96 / dpiY;
            return ScreenPoint;
        }    
        /// <summary>
        /// Creates this control's diagnostics object under the given parent id. It returns Success
        /// only when the object is created, and Failure when diagnostics are off or any step yields
        /// nothing.
        /// </summary>
        protected enumRetCodes m_DiagCreateSvcs(string DiagName, double _DiagParentId)
        {
            enumRetCodes _RetCode = enumRetCodes.Failure;
            try
            {
                if (m_DiagnosticsEnabled == true)
                {
                    Guid ClassId = typeof(DiagCollectionClass).GUID;
                    Guid InterfaceId = typeof(DiagCollectionFactory).GUID;
                    Guid ActualFactoryClass = typeof(DiagCollectionFactoryClass).GUID;
                    IntPtr objectOut = new IntPtr();
                    CoGetClassObject(ref ClassId, 4, new IntPtr(), ref InterfaceId, out objectOut); //CLSCTX_LOCAL_SERVER
                    // A zero pointer means no factory, so the method returns Failure without
                    // creating anything.
                    if (objectOut != IntPtr.Zero)
                    {
                        // The wrapper from GetObjectForIUnknown holds its own reference, so the
                        // raw pointer's reference is released straight away.
                        object unknown = Marshal.GetObjectForIUnknown(objectOut);
                        Marshal.Release(objectOut);
                        m_DiagFactory = (DiagCollectionFactory)unknown;
                        if (m_DiagFactory != null)
                        {
                            // The factory fills in both m_DiagId and m_DiagObject through the ref
                            // arguments.
                            m_DiagFactory.DiagObjectCreate(_DiagParentId, 0, DiagName, ref m_DiagId, ref m_DiagObject);
                            if (m_DiagObject != null)
                            {
                                m_DiagCreateProperties();
                                // Properties are registered before the counter timer starts
                                // updating them.
                                m_DiagTimer = new System.Timers.Timer(1000);
                                m_DiagTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_OnDiagTimerElapsed);
                                m_DiagTimer.Enabled = true;
                                _RetCode = enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // When the object was not created, this message can only go to Trace.
                String _Msg = String.Format("m_DiagCreateSvcs() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, _Msg, true);
            }
            return _RetCode;
        }
        /// <summary>
        /// Releases the diagnostics object and factory. It does nothing when no diagnostics object
        /// exists.
        /// </summary>
        protected void m_DiagRelease()
        {
            try
            {
                if (m_DiagObject != null)
                {
                    // The counter timer is disabled first, so no further elapses are scheduled
                    // against the object being released.
                    m_DiagTimer.Enabled = false;
                    m_DiagFactory.DiagObjectRelease(m_DiagId);
                    m_DiagObject.Shutdown();
                    Marshal.ReleaseComObject(m_DiagObject);
                    Marshal.ReleaseComObject(m_DiagFactory);
                    m_DiagObject = null;
                    m_DiagFactory = null;
                }
            }
            catch (Exception e)
            {
                String _Msg = String.Format("m_DiagRelease() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, _Msg, false);
            }
        }
        /// <summary>
        /// Registers the counter as the object's only property, starting from the counter's current
        /// value.
        /// </summary>
        protected void m_DiagCreateProperties()
        {
            try
            {
                if (m_DiagObject != null)
                {
                    Int32 _PropertyIndex;
                    m_DiagObject.AddObjectProperty(out _PropertyIndex, "Diag Ctr", m_DiagCtr);
                }
            }
            catch (Exception e)
            {
                String _Msg = String.Format("m_DiagCreateProperties() catch (Exception) = {0}", e.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, _Msg, false);
            }
        }
        /// <summary>
        /// Sets a diagnostics property; without a diagnostics object it does nothing.
        /// </summary>
        protected void m_DiagSetProperty(Int32 _PropertyIndex, Object _Propery)
        {
            if (m_DiagObject != null)
            {
                m_DiagObject.SetObjectProperty(_PropertyIndex, _Propery);
            }
        }
        /// <summary>
        /// Sends the message to the diagnostics object when one exists. When asked, it also writes
        /// a prefixed copy to Trace, which is the only output when diagnostics are off.
        /// </summary>
        protected void m_DiagSendMsg(enumDiagMsgType _MsgType, String _Msg, bool _bTrace)
        {
            if (m_DiagObject != null)
            {
                m_DiagObject.SendDiagMsg(0.0, (Int32)_MsgType, _Msg);
            }
            if (_bTrace == true)
            {
                string _TraceMsg = String.Format("CLIP VIEWER::{0}", _Msg);
                Trace.WriteLine(_TraceMsg);
            }
        }
    }
}
