/*
 * Declares the handler signature for AccuScan change events, carrying AccuScanEventArgs.
 */
using System.Windows;

namespace SharpSlider
{
    internal delegate void AccuScanChangeHandler(object sender, AccuScanEventArgs e);

    //*****************************************************************************


   
}
