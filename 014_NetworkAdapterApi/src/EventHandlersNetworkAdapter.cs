/*
 * Delegate types for the adapter events. Each passes the raising object as Object and the event's
 * data as one argument class. A handler method's second parameter must therefore be that class,
 * or, by delegate variance, a base type of it.
 */
using System;

namespace NetworkAdapterApi
{
    // Handlers of the 22 adapter events of NetworkAdapter and NetworkAdapterWireless, one for each
    // event argument class in EventArgsNetworkAdapter.cs.
    public delegate void OperationalStatusChangeEventHandler(Object Sender, EventArgsOperationalStatusChange e);
    /// <summary>
    /// Address, mask, gateway, DNS and WINS changes each have their own delegate and argument
    /// class, so one handler serves several of them only through a shared base parameter type.
    /// </summary>
    public delegate void IPAddressChangeEventHandler(Object Sender, EventArgsIPAddressChange e);
    public delegate void SubnetMaskChangeEventHandler(Object Sender, EventArgsSubnetMaskChange e);
    public delegate void DefaultGatewayChangeEventHandler(Object Sender, EventArgsDefaultGatewayChange e);
    public delegate void GatewaysChangeEventHandler(Object Sender, EventArgsGatewaysChange e);
    public delegate void DhcpEnableChangeEventHandler(Object Sender, EventArgsDhcpEnableChange e);
    public delegate void DnsServersChangeEventHandler(Object Sender, EventArgsDnsServersChange e);
    public delegate void DnsDhcpEnableChangeEventHandler(Object Sender, EventArgsDnsDhcpEnableChange e);
    public delegate void WinServersChangeEventHandler(Object Sender, EventArgsWinServersChange e);
    public delegate void WinDhcpEnableChangeEventHandler(Object Sender, EventArgsWinDhcpEnableChange e);
    public delegate void IPSettingsChangeStatusEventHandler(Object Sender, EventArgsIPSettingsChangeStatus e);
    public delegate void IPSettingsChangedEventHandler(Object Sender, EventArgsIPSettingsChanged e);
    /// <summary>
    /// The delegate name ends in Changed while its argument class is
    /// EventArgsIPSettingsEnableChange; handlers take the class as named here.
    /// </summary>
    public delegate void IPSettingsEnableChangedEventHandler(Object Sender, EventArgsIPSettingsEnableChange e);
    public delegate void ScanAccessPointsEventHandler(Object Sender, EventArgsScanAccessPoints e);
    public delegate void ConnectionChangedEventHandler(Object Sender, EventArgsConnectionChanged e);
    /// <summary>
    /// The connect and disconnect handlers take the StatusChange argument classes, although the
    /// delegate names end in Status.
    /// </summary>
    public delegate void ConnectStatusEventHandler(Object Sender, EventArgsConnectStatusChange e);
    public delegate void DisconnectStatusEventHandler(Object Sender, EventArgsDisconnectStatusChange e);
    /// <summary>
    /// Takes EventArgsProfilesChanged, with Profiles in the plural, unlike the delegate name.
    /// </summary>
    public delegate void ProfileChangedEventHandler(Object Sender, EventArgsProfilesChanged e);
    public delegate void ProfileChangeStatusEventHandler(Object Sender, EventArgsProfileChangeStatus e);
    public delegate void AccessPointSignalQualityChangeEventHandler(Object Sender, EventArgsAccessPointSignalQualityChange e);
    public delegate void AccessPointChannelChangeEventHandler(Object Sender, EventArgsAccessPointChannelChange e);
    public delegate void AccessPointChannelChangeStatusEventHandler(Object Sender, EventArgsAccessPointChannelChangeStatus e);
}
