/*
 * Carries an image source's Guid and its new frame rate as an unsigned integer. Both are set once
 * by the constructor and exposed through read-only properties.
 */
using System;
using System.Windows;

namespace SharpSlider
{
    /// <summary>
    /// Image Source Frame Rate Change Event handlers
    /// </summary>
    internal class ImageSourceFrameRateChangeEventArgs : EventArgs
    {
        private uint m_FrameRate;
        private Guid m_Id = Guid.Empty;

        public ImageSourceFrameRateChangeEventArgs(Guid _Id, uint _FrameRate)
        {
            m_Id = _Id;
            m_FrameRate = _FrameRate;
        }
        public Guid Id
        {
            get { return m_Id; }
        }
        public uint FrameRate
        {
            get { return m_FrameRate; }
        }
    }
}
