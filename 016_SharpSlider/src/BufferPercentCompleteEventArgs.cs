/*
 * Event data holding one integer percentage, which the constructor stores without a range check
 * and the property only reads back.
 */
using System;

namespace SharpSlider
{
    internal class BufferPercentCompleteEventArgs : EventArgs
    {
        private int m_PercentComplete;

        public BufferPercentCompleteEventArgs(int _PercentComplete)
        {
            m_PercentComplete = _PercentComplete;
        }
        public int PercentComplete
        {
            get
            {
                return m_PercentComplete;
            }
        }
    }
}
