/*
 * Carries one connection status change as event data: the status, the transport type and the
 * diagnostic name of the connection. All three are set once by the constructor and exposed through
 * read-only properties.
 */
using System;
using System.ServiceModel;

using _calnoTo.Diagnostics;
using _calnoTo.WcfConnection;

namespace WcfConnectionLib.ConnectService
  {
  public class EventArgsConnectionStatus: EventArgs
    {
    /// <summary>
    /// The NotConnected default is always overwritten, since the only constructor assigns this
    /// field.
    /// </summary>
    private enumWcfConnectionStatus m_WcfConnectionStatus = enumWcfConnectionStatus.NotConnected;
    private enumWcfConnectionType m_WcfConnectionType;
    private string m_DiagName;


    public EventArgsConnectionStatus(enumWcfConnectionStatus _WcfConnectionStatus, enumWcfConnectionType _WcfConnectionType, string _DiagName)
      {
      m_WcfConnectionStatus = _WcfConnectionStatus;
      m_WcfConnectionType = _WcfConnectionType;
      m_DiagName = _DiagName;
      }


    public enumWcfConnectionStatus WcfConnectionStatus
      {
      get
        {
        return m_WcfConnectionStatus;
        }
      }


    public enumWcfConnectionType WcfConnectionType
      {
      get
        {
        return m_WcfConnectionType;
        }
      }


    public string DiagName
      {
      get
        {
        return m_DiagName;
        }
      }
    }
  }
