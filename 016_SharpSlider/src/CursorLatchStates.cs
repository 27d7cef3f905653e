/*
 * Defines the cursor latch states and the handler signatures for cursor moved and cursor released
 * events, which both carry CursorEventArgs.
 */
using System;

namespace SharpSlider
{
    /// <summary>
    /// Values are explicit, so a default-initialized field reads as CURSOR_LATCH_NONE.
    /// </summary>
    internal enum CursorLatchStates
    {
        CURSOR_LATCH_NONE = 0,
        CURSOR_LATCH_LOW = 1,
        CURSOR_LATCH_HIGH = 2
    }
   

    //*****************************************************************************
    // Public Event Delegate Declaractions


    internal delegate void CursorMovedHandler(object sender, CursorEventArgs e);

    //*****************************************************************************


    internal delegate void CursorReleasedHandler(object sender, CursorEventArgs e);

    //*****************************************************************************


   
}
