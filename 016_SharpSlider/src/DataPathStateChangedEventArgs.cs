using _torleLin;

namespace SharpSlider
{
    /// <summary>
    /// Public event delegates
    /// </summary>  
    internal delegate void DataPathStateChangedEventHandler(object sender,
      DataPathStateChangedEventArgs e);
    //*****************************************************************************
   

    internal delegate void MainCursorMovedHandler(object sender, MainCursorEventArgs e);
}
