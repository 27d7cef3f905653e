using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Xml.Serialization;
using _calnoTo;
using _calnoTo.NetworkAdapters;
using ManagedWifi;

namespace WirelessAccess
{
    /// <summary>
    /// Event handler for the signal quality change
    /// </summary>
    public delegate void SignalQualityChangeEventHandler(Object Sender, EventArgsSignalQualityChange e);

    /// <summary>
    /// Event handler for connected
    /// </summary>
    public delegate void ConnectedEventHandler(Object Sender, EventArgsConnected e);

    /// <summary>
    /// Event handler for change channel complete
    /// </summary>
    public delegate void ChangeChannelCompleteEventHandler(Object Sender, EventArgsChangeChannelComplete e);

    /// <summary>
    /// This interface implements all wireless access to a wireless network adapter
    /// </summary>
    public interface IWirelessAccess : IDisposable
    {
        #region Events
        /// <summary>
        /// General scanning complete event for the network adapter
        /// </summary>
        event EventHandler OnScanCompleteHandler;

        /// <summary>
        /// Event to indicate the wireless adapter has disconnected
        /// </summary>
        event EventHandler OnDisconnectedHandler;

        /// <summary>
        /// Event to indicate pass or fail for the connect and authentication
        /// </summary>
        event ConnectedEventHandler OnConnectedHandler;

        /// <summary>
        /// Event to indicate the wireless signal has changed (RSSI)
        /// </summary>
        event SignalQualityChangeEventHandler OnSignalQualityChangedHandler;

        /// <summary>
        /// Event to indicate a wireless profile has changed 
        /// </summary>
        event EventHandler OnProfileChangeHandler;

        /// <summary>
        /// Event to indicate the change to a different channel has completed with a pass or a fail
        /// </summary>
        event ChangeChannelCompleteEventHandler OnChangeChannelCompleteHandler;
        #endregion

        #region Properties
        /// <summary>
        /// Get the access point information for the connected access point
        /// </summary>
        AccessPointInfo ConnectedAccessPoint { get; }

        /// <summary>
        /// Get the access point connected state (managed wifi api)
        /// </summary>
        bool IsAccessPointConnected { get; }

        /// <summary>
        /// Get a list of all access points from the adapter
        /// this updates the list of access points after the call the ScanNetworks method is complete
        /// </summary>
        IEnumerable<AccessPointInfo> AccessPoints { get; }

        /// <summary>
        /// Get a list of wireless profiles on this machine (winxp)
        /// </summary>
        IEnumerable<WirelessProfileInfo> Profiles { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Enable or disable verbose diagnostics in the solution
        /// </summary>
        /// <param name="_Enable">true to enable</param>
        /// <param name="_ParentId">the parent id to correlate client, units and xp wireless</param>
        void Diagnostics(bool _Enable, double _ParentId);

        /// <summary>
        /// Initialize the wireless adapter
        /// do not make any subscriptions until complete
        /// </summary>
        /// <param name="_Interface">the form handle</param>
        /// <param name="error">the exception if it fails</param>
        void Init(object _Interface, out Exception error);

        /// <summary>
        /// Shutdown the wireless adapter
        /// </summary>
        void Shutdown();

        /// <summary>
        /// This will perform a complete network scan
        /// </summary>
        /// <remarks>
        /// The NDIS driver will return all visible and hidden wireless access points
        /// Disconnect blip may occur so make sure you are not connected as a STA first
        /// </remarks>
        void ScanNetworks();

        /// <summary>
        /// Connect a temporary profile
        /// After a while in Windows XP it will remove this profile
        /// After the XP scan update the list of access points will be available
        /// </summary>
        /// <param name="_TemporaryProfile">the temporary profile</param>
        /// <param name="_ConnectAutomatically">true to force a connect to the access point as well</param>
        /// <returns>true if successful</returns>
        bool ConnectTemporaryProfile(TemporaryWirelessProfileInfo _TemporaryProfile, bool _ConnectAutomatically);

        /// <summary>
        /// Connect a profile using the profile name specified
        /// </summary>
        /// <param name="_ProfileName">the friendly profile name</param>
        /// <param name="_ConnectionType">the access point type</param>
        /// <returns>true if successful</returns>
        bool ConnectProfile(string _ProfileName, WirelessConnectionType _ConnectionType);

        /// <summary>
        /// Disconnect from the wireless network
        /// Blip may occur if in a domain Win2K3 validation
        /// </summary>
        /// <returns>true if successful</returns>
        bool Disconnect();

        /// <summary>
        /// Delete a wireless profile from the Windows wireless list
        /// </summary>
        /// <param name="_ProfileName">the profile name</param>
        /// <returns>true if successful</returns>
        bool DeleteProfile(string _ProfileName);

        /// <summary>
        /// Add a new temporary wireless profile to the Windows wireless list
        /// The new profile must be unique from other profiles connected
        /// </summary>
        /// <param name="_TemporaryProfile">the profile to add to the list</param>
        /// <param name="_WlanReasonCode">the reason code if not successful</param>
        /// <param name="_sWlanReasonCode">the friendly text for the reason if not successful</param>
        /// <returns>true if not error and already exists</returns>
        bool AddProfile(TemporaryWirelessProfileInfo _TemporaryProfile, ref WlanReasonCode _WlanReasonCode, ref string _sWlanReasonCode);

        /// <summary>
        /// Move a wireless profile to a new position in the Windows wireless list
        /// </summary>
        /// <param name="_ProfileName">the profile name</param>
        /// <param name="_Position">the position in the list to move to</param>
        /// <returns>true if successful</returns>
        bool PositionProfile(string _ProfileName, UInt64 _Position);

        /// <summary>
        /// Change to a new channel
        /// </summary>
        /// <param name="_Channel">the new channel</param>
        /// <param name="_RouterIPAddress">the router IP address</param>
        /// <param name="_SSID">the current SSID</param>
        /// <returns>true if successful</returns>
        /// <remarks>
        /// Your connection may momentarily drop.
        /// Be sure to subscribe to the OnChangeChannelCompleteHandler event.
        /// </remarks>
        bool ChangeChannel(UInt32 _Channel, IPAddress _RouterIPAddress, string _SSID);
        #endregion
    }
}
