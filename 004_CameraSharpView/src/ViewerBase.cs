using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using _calnoTo.Images;
using _calnoTo.Viewer;
using CircularProgressBar;
using ImageConvert;
using MagnifierLib;

namespace SharpView
{
    /// <summary>
    /// The view both viewers share: the frame, the viewer text, the frame rate, a status line, a
    /// busy spinner (005) while a source connects and a magnifier lens (012, right click toggles
    /// it). The slider's image sources call IViewer from their worker threads, so every call that
    /// touches an element is handed to the Dispatcher; frames are decoded on the calling thread.
    /// The elements are built in code, not XAML: WPF loads a XAML component only into a type of
    /// the assembly that holds it, and ClipViewer (008) derives from this class.
    /// </summary>
    public class ViewerBase : UserControl, IViewer
    {
        private readonly Border m_Border;
        private readonly Grid m_Grid;
        private readonly Image m_Image;
        private readonly TextBlock m_txtViewerText;
        private readonly TextBlock m_txtFrameRate;
        private readonly TextBlock m_txtStatusMessage;
        private readonly Magnifier m_Magnifier;
        private readonly Brush m_DefaultBorderBrush;
        private readonly ImageConverter m_Converter = new ImageConverter();
        private CircularBar m_Progress;
        private bool m_MagnifierAttached;
        private bool m_Selected;
        private int m_MaxWidth;
        private int m_MaxHeight;

        public ViewerBase()
        {
            m_Image = new Image { Stretch = Stretch.Uniform };
            m_txtViewerText = new TextBlock { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(4), Foreground = Brushes.White };
            m_txtFrameRate = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(4), Padding = new Thickness(2, 0, 2, 0), Foreground = Brushes.White, Background = Brushes.Transparent };
            m_txtStatusMessage = new TextBlock { VerticalAlignment = VerticalAlignment.Bottom, Padding = new Thickness(2, 0, 2, 0),
                Foreground = Brushes.White, Background = Brushes.Transparent, Visibility = Visibility.Collapsed };
            m_Magnifier = new Magnifier { Visibility = Visibility.Collapsed };
            m_Grid = new Grid { ClipToBounds = true };
            m_Grid.Children.Add(m_Image);
            m_Grid.Children.Add(m_txtViewerText);
            m_Grid.Children.Add(m_txtFrameRate);
            m_Grid.Children.Add(m_txtStatusMessage);
            m_Grid.Children.Add(m_Magnifier);
            m_Border = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(2), Background = Brushes.Black, Child = m_Grid };
            Content = m_Border;
            m_DefaultBorderBrush = m_Border.BorderBrush;
            MouseRightButtonUp += new MouseButtonEventHandler(m_OnMouseRightButtonUp);
        }

        public void DisplayImage(Image2020 ImageToDisplay)
        {
            BitmapSource Frame = m_ToBitmap(ImageToDisplay);
            string FrameRate = string.Format("{0} FPS", ImageToDisplay.FrameRate);

            m_OnUi(() =>
            {
                m_Image.Source = Frame;
                m_txtFrameRate.Text = FrameRate;
            });
        }

        public bool GetSelected()
        {
            return m_Selected;
        }

        public void SetSelection(bool IsSelected)
        {
            m_Selected = IsSelected;
        }

        public void StartProgress()
        {
            m_OnUi(() =>
            {
                if (m_Progress == null)
                {
                    // A new spinner each time: CircularBar starts its animation when it is loaded.
                    m_Progress = new CircularBar();
                    m_Progress.Width = 40;
                    m_Progress.Height = 40;
                    m_Grid.Children.Add(m_Progress);
                }
            });
        }

        public void StopProgress()
        {
            m_OnUi(() =>
            {
                if (m_Progress != null)
                {
                    m_Progress.StopAnimationManually();
                    m_Grid.Children.Remove(m_Progress);
                    m_Progress = null;
                }
            });
        }

        public void CloseViewer()
        {
            m_OnUi(() =>
            {
                Panel Owner = Parent as Panel;
                if (Owner != null)
                    Owner.Children.Remove(this);
            });
        }

        public void CloseViewerWithAnimation()
        {
            m_OnUi(() =>
            {
                DoubleAnimation FadeOut = new DoubleAnimation(0.0, new Duration(TimeSpan.FromMilliseconds(300)));
                FadeOut.Completed += (s, e) => CloseViewer();
                BeginAnimation(OpacityProperty, FadeOut);
            });
        }

        public void SetMaxWidthHeight(int MaxWidth, int MaxHeight)
        {
            m_MaxWidth = MaxWidth;
            m_MaxHeight = MaxHeight;
        }

        public int GetMaxWidth()
        {
            return m_MaxWidth;
        }

        public int GetMaxHeight()
        {
            return m_MaxHeight;
        }

        public void SetViewerHeight(double NewHeight)
        {
            m_OnUi(() => Height = NewHeight);
        }

        public void SetViewerWidth(double NewWidth)
        {
            m_OnUi(() => Width = NewWidth);
        }

        /// <summary>
        /// Colours come as "#AARRGGBB" strings; an empty string gives back the default.
        /// </summary>
        public void SetViewerBorderColor(string NewColor)
        {
            m_OnUi(() => m_Border.BorderBrush = m_ToBrush(NewColor, m_DefaultBorderBrush));
        }

        public void SetFrameRateBackgroundColor(string NewColor)
        {
            m_OnUi(() => m_txtFrameRate.Background = m_ToBrush(NewColor, Brushes.Transparent));
        }

        public void SetStatusMessageBackgroundColor(string NewColor)
        {
            m_OnUi(() => m_txtStatusMessage.Background = m_ToBrush(NewColor, Brushes.Transparent));
        }

        /// <summary>
        /// A null or empty message hides the status line.
        /// </summary>
        public void SetStatusMessage(string NewStatusText)
        {
            m_OnUi(() =>
            {
                m_txtStatusMessage.Text = NewStatusText;
                m_txtStatusMessage.Visibility = string.IsNullOrEmpty(NewStatusText) ? Visibility.Collapsed : Visibility.Visible;
            });
        }

        public void SetViewerText(string NewText)
        {
            m_OnUi(() => m_txtViewerText.Text = NewText);
        }

        private void m_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_Magnifier.Visibility == Visibility.Visible)
            {
                m_Magnifier.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_Magnifier.Visibility = Visibility.Visible;
                // MagnifyVisual hooks the grid every time it is called, so only once.
                if (!m_MagnifierAttached)
                {
                    m_Magnifier.MagnifyVisual(m_Image, m_Grid);
                    m_MagnifierAttached = true;
                }
                else
                {
                    m_Magnifier.ResetMagnifierLocation();
                }
            }
        }

        /// <summary>
        /// Decodes the frame as 001's clip converter does (ImageConvert) and wraps the pixels:
        /// packed BGR frames as Bgr24, every other pixel type one byte per pixel as Gray8.
        /// </summary>
        private BitmapSource m_ToBitmap(Image2020 Frame)
        {
            uint DecodedSize;
            byte[] Pixels = new byte[m_Converter.g_GetRequiredSize(Frame.Width, Frame.Height, (enumPixelFormat)Frame.PixelType)];

            m_Converter.g_Decompress(ref Frame, out DecodedSize, Pixels);

            PixelFormat Format = (Frame.PixelType == (uint)enumPixelFormat.RGB8_PACKED) ? PixelFormats.Bgr24 : PixelFormats.Gray8;
            int Stride = (int)Frame.Width * Format.BitsPerPixel / 8;
            BitmapSource Bitmap = BitmapSource.Create((int)Frame.Width, (int)Frame.Height, 96, 96, Format, null, Pixels, Stride);
            Bitmap.Freeze();
            return Bitmap;
        }

        private static Brush m_ToBrush(string Color, Brush Default)
        {
            if (string.IsNullOrEmpty(Color))
                return Default;
            return (Brush)new BrushConverter().ConvertFromString(Color);
        }

        private void m_OnUi(Action Work)
        {
            Dispatcher.BeginInvoke(Work);
        }
    }
}
