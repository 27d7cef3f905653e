/*
 * Carries an image source's Guid and whether it is available. Both are set once by the constructor
 * and exposed only through read-only properties.
 */
using System;
using System.Windows;

namespace SharpSlider
{
    /// <summary>
    /// Image Source Available Event handlers
    /// </summary>
    internal class ImageSourceAvailableEventArgs : EventArgs
    {
        private Boolean m_Available;
        private Guid m_Id = Guid.Empty;

        public ImageSourceAvailableEventArgs(Guid _Id, Boolean _Available)
        {
            m_Id = _Id;
            m_Available = _Available;
        }
        public Guid Id
        {
            get { return m_Id; }
        }
        public bool Available
        {
            get { return m_Available; }
        }
    }
}
