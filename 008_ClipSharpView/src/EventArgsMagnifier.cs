/*
 * Event data holding one enumMagnifier status, assigned only by the internal constructor and read
 * back through a getter with no setter.
 */
using CameraSharpView;
using SharpView;
using System;
using System.Windows;
namespace ClipSharpView
{
    public class EventArgsMagnifier : EventArgs
    {
        private enumMagnifier m_MagnifierStatus;
        internal EventArgsMagnifier(enumMagnifier MagnifierStatus)
        {
            m_MagnifierStatus = MagnifierStatus;            
        }
        public enumMagnifier MagnifierStatus
        {
            get { return m_MagnifierStatus; }
        }        
    }
}
