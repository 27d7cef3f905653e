/*
 * Hosts a SliderBase inside a canvas and passes work through to it. Pressing Left or Right steps
 * the slider by -1 or +1, and releasing either sends 0. The slider's PropertiesChanged is
 * re-raised to this control's subscribers, and the camera, clip, clip-size, timing and shutdown
 * members forward to the matching SliderBase members.
 */
namespace SharpSlider
{
    using _torleLin;
    using _calnoTo.Diagnostics;
    using _calnoTo.ReturnCodes;
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class SliderCtrl : Canvas
    {
        /// <summary>
        /// Backing delegate for the PropertiesChanged event. The synchronized add and remove
        /// accessors lock on this instance while changing it.
        /// </summary>
        private PropertiesChangedHandler m_PropertiesChanged;
        private SliderBase m_SliderBase;
        private XmlTreeLib.XmlTree m_XmlTree;

        public event PropertiesChangedHandler PropertiesChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.m_PropertiesChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.m_PropertiesChanged -= value;
            }
        }

        /// <summary>
        /// Builds the SliderBase with NaN sizes, subscribes to its property changes and adds it as
        /// a child before wiring keyboard input. Focusable is set before Keyboard.Focus because WPF
        /// does not give keyboard focus to an element that is not focusable.
        /// </summary>
        public SliderCtrl(bool _DiagEnable, double _DiagParentId)
        {
            this.InitializeComponent();
            this.m_XmlTree = new XmlTreeLib.XmlTree();
            this.m_SliderBase = new SliderBase(double.NaN, double.NaN, _DiagEnable, _DiagParentId);
            this.m_SliderBase.PropertiesChanged += new PropertiesChangedHandler(this.SliderBase_PropertiesChanged);
            base.Children.Add(this.m_SliderBase);
            this.Focusable = true;
            Keyboard.Focus(this);
            this.KeyDown += new KeyEventHandler(this.SliderCtrl_KeyDown);
            this.KeyUp += new KeyEventHandler(this.SliderCtrl_KeyUp);
            this.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(this.SliderCtrl_GotKeyboardFocus);
            this.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.SliderCtrl_LostKeyboardFocus);
        }

        /// <summary>
        /// Every key is marked handled, not only the arrows, so later handlers see each key press
        /// as already handled.
        /// </summary>
        protected void SliderCtrl_KeyDown(object sender, KeyEventArgs e)
        {
            Trace.WriteLine(string.Format("SliderCtrl_KeyDown {0}", e.Key.ToString()));
            if (e.Key == System.Windows.Input.Key.Left)
            {
                this.m_SliderBase.i_StepByOffset(-1);
            }
            else if (e.Key == System.Windows.Input.Key.Right)
            {
                this.m_SliderBase.i_StepByOffset(1);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Releasing either arrow sends an offset of 0 to the slider; other key releases are marked
        /// handled too.
        /// </summary>
        protected void SliderCtrl_KeyUp(object sender, KeyEventArgs e)
        {
            if ((e.Key == System.Windows.Input.Key.Left) || (e.Key == System.Windows.Input.Key.Right))
            {
                this.m_SliderBase.i_StepByOffset(0);
            }
            e.Handled = true;
        }

        protected void SliderCtrl_GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
        }

        protected void SliderCtrl_LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Raises the event only when a subscriber exists, passing on the sender it was given, so
        /// subscribers see the SliderBase as the sender.
        /// </summary>
        protected void e_PropertiesChanged(object sender, EventArgs e)
        {
            if (this.m_PropertiesChanged != null)
            {
                this.m_PropertiesChanged(sender, e);
            }
        }

        protected void SliderBase_PropertiesChanged(object sender, EventArgs e)
        {
            this.e_PropertiesChanged(sender, e);
        }

        /// <summary>
        /// Gives the slider the whole arranged area from the top-left corner and reports the full
        /// size as used, so the slider fills the control.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Trace.WriteLine(string.Format("SharpSlider::ArrangeOverride Object = {0}, Width = {1}, Height = {2}", this.GetType(), arrangeSize.Width, arrangeSize.Height));
            Rect finalRect = new Rect(0.0, 0.0, arrangeSize.Width, arrangeSize.Height);
            this.m_SliderBase.Arrange(finalRect);
            return arrangeSize;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
        }

        public void AddCamera(Engine _Engine, Guid Id, CameraSharpView.CameraViewer viewer)
        {
            this.m_SliderBase.i_AddCamera(_Engine, Id, viewer);
        }

        public void RemoveCamera(Guid Id)
        {
            this.m_SliderBase.i_RemoveCamera(Id);
        }

        public void AddClip(ISrcClip _SrcClip, Guid Id, ClipSharpView.ClipViewer viewer)
        {
            this.m_SliderBase.i_AddClip(_SrcClip, Id, viewer);
        }

        public void RemoveClip(Guid Id)
        {
            this.m_SliderBase.i_RemoveClip(Id);
        }

        public ulong MaxClipSize
        {
            get
            {
                return this.m_SliderBase.MaxClipSize;
            }
            set
            {
                this.m_SliderBase.MaxClipSize = value;
            }
        }

        public long PreClipTime
        {
            get
            {
                return this.m_SliderBase.PreClipTime;
            }
            set
            {
                this.m_SliderBase.PreClipTime = value;
            }
        }

        public long PostClipTime
        {
            get
            {
                return this.m_SliderBase.PostClipTime;
            }
            set
            {
                this.m_SliderBase.PostClipTime = value;
            }
        }

        public bool RealTimeButtonsEnable
        {
            get
            {
                return this.m_SliderBase.RealTimeButtonsEnable;
            }
            set
            {
                this.m_SliderBase.RealTimeButtonsEnable = value;
            }
        }

        /// <summary>
        /// Forwards shutdown only when the slider exists.
        /// </summary>
        public void Shutdown()
        {
            if (this.m_SliderBase != null)
            {
                this.m_SliderBase.i_Shutdown();
            }
        }
    }
}
