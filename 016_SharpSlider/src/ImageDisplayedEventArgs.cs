/*
 * Event data bundling a return code, a 64-bit timestamp and a 32-bit frame rate; the constructor
 * sets all three, and the get-only properties let handlers read them but not change them.
 */
using System;



using _calnoTo;
using _calnoTo.ReturnCodes;

namespace SharpSlider
{
    internal class ImageDisplayedEventArgs : EventArgs
    {
        private enumRetCodes m_RetCode;
        private UInt64 m_TimeStamp;
        private UInt32 m_FrameRate;

        /// <summary>
        /// Stores each argument unchanged and without validation, so the caller that raises the
        /// event decides what zero or any other value means.
        /// </summary>
        public ImageDisplayedEventArgs(enumRetCodes _RetCode, UInt64 _TimeStamp, UInt32 _FrameRate)
        {
            m_RetCode = _RetCode;
            m_TimeStamp = _TimeStamp;
            m_FrameRate = _FrameRate;
        }
        public enumRetCodes RetCode
        {
            get
            {
                return m_RetCode;
            }
        }
        public UInt64 TimeStamp
        {
            get
            {
                return m_TimeStamp;
            }
        }
        public UInt32 FrameRate
        {
            get
            {
                return m_FrameRate;
            }
        }
    }
}
