using System;
using System.Windows;
using _torleLin;

namespace SharpSlider
{
    /// <summary>
    /// Public event delegate
    /// </summary>  
    internal delegate void ImageSourceAvailableEventHandler(object sender,
      ImageSourceAvailableEventArgs e);

    //*****************************************************************************


    internal delegate void ImageSourceBoundariesEventHandler(object Sender,
       EventArgsBoundaries e);

    //*****************************************************************************


    internal delegate void ImageSourceBufferPercentCompleteEventHandler(object sender,
       BufferPercentCompleteEventArgs e);

    //*****************************************************************************


    internal delegate void ImageSourceCameraGoLiveEventHandler(object Sender, EventArgs e);

    //*****************************************************************************


    internal delegate void ImageSourceConnectedEventHandler(object sender,
      ImageSourceConnectedEventArgs e);

    //*****************************************************************************


    internal delegate void ImageSourceFrameRateChangeEventHandler(object Sender,
      ImageSourceFrameRateChangeEventArgs e);

    //*****************************************************************************


    internal delegate void ImageSourceGoLiveEventHandler(object Sender, EventArgs e);

    //*****************************************************************************


    internal delegate void ImageSourceImageDisplayedEventHandler(object sender,
      ImageDisplayedEventArgs e);

    //*****************************************************************************
}
