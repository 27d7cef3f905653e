/*
 * Declares what an image viewer must offer: showing an Image2020, a selected flag with getter and
 * setter, starting and stopping progress, closing with or without animation, and setting size
 * limits, dimensions, colors and text. Colors are passed as strings.
 */
#region Using Directives

using _calnoTo.Images;

#endregion

namespace _calnoTo.Viewer
{
    public interface IViewer
    {
        void DisplayImage(Image2020 ImageToDisplay);

        bool GetSelected();

        void SetSelection(bool IsSelected);

        void StartProgress();

        void StopProgress();

        void CloseViewer();

        void CloseViewerWithAnimation();

        void SetMaxWidthHeight(int MaxWidth, int MaxHeight);

        int GetMaxWidth();

        int GetMaxHeight();

        void SetViewerHeight(double NewHeight);

        void SetViewerWidth(double NewWidth);

        void SetViewerBorderColor(string NewColor);

        void SetFrameRateBackgroundColor(string NewColor);

        void SetStatusMessageBackgroundColor(string NewColor);

        void SetStatusMessage(string NewStatusText);

        void SetViewerText(string NewText);
    }
}
