/*
 * Holds the argument objects that event handlers in this connection library receive, the delegate
 * types those handlers are declared with, a set of connection timeout values, and the notifier
 * client interfaces. A sender builds an argument object from received values and passes it, with
 * itself as Sender, to a handler matching one of the delegates. The handler then reads the values
 * back through read-only properties. The argument classes have no setters, so values fixed at
 * construction stay fixed, though the byte arrays themselves can still be written into. Notifier
 * clients register per event id and receive posted events as an id plus raw bytes.
 */
using System;

namespace WcfConnectionLib.ConnectService
{
    // Event arguments - LiveImage

    //--------------------------------------------------------------------------

    public class EventArgsLiveImageData
    {
        //======================================================================
        //
        // private member variables...
        //

        private byte[] m_Data;

        //======================================================================
        //
        // constructors...
        //

        public EventArgsLiveImageData(byte[] _Data)
        {
            // Keeps the caller's array reference, not a copy, so later writes to that array by the
            // caller are visible through Data; a null array is stored and returned as null.
            m_Data = _Data;
        }

        //======================================================================
        //
        // public properties...
        //

        public byte[] Data { get { return m_Data; } }

    } // class

    // Event arguments - Boundaries

    //--------------------------------------------------------------------------

    public class EventArgsBoundariesData
    {
        //======================================================================
        //
        // private member variables...
        //

        private Int64 m_BoundaryUpper;
        private Int64 m_BoundaryLower;
        private bool  m_BoundaryWrapped;

        //======================================================================
        //
        // constructors...
        //

        public EventArgsBoundariesData(Int64 _BoundaryUpper,
                                       Int64 _BoundaryLower,
                                       bool  _BoundaryWrapped)
        {
            // Both boundaries are stored exactly as given, with no check on how upper and lower
            // relate to each other.
            m_BoundaryUpper = _BoundaryUpper;
            m_BoundaryLower = _BoundaryLower;
            m_BoundaryWrapped = _BoundaryWrapped;
        }

        //======================================================================
        //
        // public properties...
        //

        public Int64 BoundaryUpper { get { return m_BoundaryUpper; } }
        public Int64 BoundaryLower { get { return m_BoundaryLower; } }
        public bool  BoundaryWrapped { get { return m_BoundaryWrapped; } }

    } // class

    // Event arguments - Upgrade PostEvent

    //--------------------------------------------------------------------------

    public class EventArgsUpgradePostEvent
    {
        //======================================================================
        //
        // private member variables...
        //

        private int     m_EventId;
        private byte [] m_EventData;

        //======================================================================
        //
        // constructors...
        //

        public EventArgsUpgradePostEvent(int _EventId, byte [] _EventData)
        {
            m_EventId = _EventId;
            // Copying detaches the stored bytes from the caller's array. A null _EventData throws
            // a NullReferenceException on the Length read, and an empty one gives an empty copy.
            m_EventData = new byte[_EventData.Length];
            System.Array.Copy(_EventData, m_EventData, _EventData.Length);
        }

        //======================================================================
        //
        // public properties...
        //

        public int EventId { get { return m_EventId; } }
        /// <summary>
        /// Returns the stored copy itself, so a handler that writes into it changes the bytes every
        /// later reader of EventData sees.
        /// </summary>
        public byte[] EventData { get { return m_EventData; } }

    } // class

    /// <summary>
    /// Each delegate pairs the raising object with one argument type, so a handler is tied to
    /// exactly one kind of event.
    /// </summary>
    public delegate void BoundariesDataEventHandler(object Sender, EventArgsBoundariesData e);
    public delegate void ConnectionStatusEventHandler(object Sender, EventArgsConnectionStatus e);
    public delegate void DataLinkTestDataEventHandler(object Sender, EventArgsDataLinkTestData e);
    public delegate void LiveImageDataEventHandler(object Sender, EventArgsLiveImageData e);
    public delegate void UpgradePostEventHandler(object Sender, EventArgsUpgradePostEvent e);

    public enum enumConnectionTimeouts
    {
        /// <summary>
        /// Infinite is negative, so it cannot collide with any of the positive finite values below.
        /// </summary>
        Infinite                     = -1,
        EstablishConnection          = 3000,
        CheckConnected               = 2000,
        CheckNotConnected            = 10000,
        TimeoutConnection            = 15000,
    } // enum

} // namespace

namespace WcfConnectionLib.ConnectService.Notifier
{
    //////////////////////////////////////////////////////////////////////

    public interface INotifierClient
    {
        //==================================================================
        //
        // Manage event registration lists...
        //

        void I_EventAdd(_calnoTo.NotifierEvents.enumNotifierEventIDs _EventId);

        void I_EventRemove(_calnoTo.NotifierEvents.enumNotifierEventIDs _EventId);

        /// <summary>
        /// Unlike I_EventRemove, this takes no id and clears every registration at once.
        /// </summary>
        void I_EventRemoveAll();

    } // interface

    //////////////////////////////////////////////////////////////////////

    public interface INotifierClientEvents
    {
        //==================================================================
        //
        // event handling...
        //

        void I_EventPosted(int _EventId, byte [] _EventData);

    } // interface

    //////////////////////////////////////////////////////////////////////////

    public delegate void NE_EventHandler(object Sender, EventArgs_NE e);

} // namespace
