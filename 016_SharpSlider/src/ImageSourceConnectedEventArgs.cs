/*
 * Carries only the Guid of a connected image source, set once by the constructor and exposed
 * read-only through Id.
 */
using System;
using System.Windows;

namespace SharpSlider
{
    /// <summary>
    /// Image Source Connected Event handlers
    /// </summary>
    internal class ImageSourceConnectedEventArgs : EventArgs
    {
        private Boolean m_Available;
        private Guid m_Id = Guid.Empty;

        public ImageSourceConnectedEventArgs(Guid _Id)
        {
            m_Id = _Id;
        }
        public Guid Id
        {
            get { return m_Id; }
        }
    }
}
