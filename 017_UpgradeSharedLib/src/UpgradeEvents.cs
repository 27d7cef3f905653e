/*
 * Holds the shared upgrade-event types: an event with an integer id and its own copy of a byte
 * payload, the event id enum, serializable structs for started, complete and status details, and
 * enums of size limits and result codes.
 */
using System;


namespace UpgradeSharedLib
{
  public class UpgradeEvent
  {
    public int     m_Id;
    public byte[]  m_Data;

    public int Id { get { return m_Id; } }
    /// <summary>
    /// Returns the stored array itself, so callers can change the event's bytes.
    /// </summary>
    public byte[] Data { get { return m_Data; } }


    public UpgradeEvent(int _Id, byte[] _Data)
    {
      m_Id   = _Id;
      // Copying keeps the event's bytes independent of later changes to the caller's array; a null
      // _Data throws here.
      m_Data = new byte[_Data.Length];
      Array.Copy((Array)_Data, m_Data, _Data.Length);
    }
  }

  public enum enumUpgradeEventIDs
  {
    ID_ProcessStarted    = 0,
    ID_ProcessComplete   = 1,
    ID_ProcessStatus     = 2,
    ID_CameraRebooting   = 3,
  }


  [Serializable]
  public struct UpgradeEventProcessStarted
  {
    public int     Id;
    public string  Name;
  }

  [Serializable]
  public struct UpgradeEventProcessComplete
  {
    public int Id;
    public int Status;
  }

  [Serializable]
  public struct UpgradeEventProcessStatus
  {
    public int     Id;
    public string  Step;
    public string  Status;
    public int     Progress;
  }




  public enum enumProcessComplete
  {
    Success = 0,
    Failure = 1,
  }

  public enum enumServiceUpgrade
  {
    MaxReceivedMessageSize = 400000,
    MaxArrayLength         = 350000,
  }

  public enum enumRetCodes
  {
    Success = 0,
    Failure = 1
  }
}
