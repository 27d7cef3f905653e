using System;

namespace _VELVALIXClipConverter
{
  /// -----------------------------------------------------------------------------------
  /// \brief The events, their arguments and the settings of a clip to MP4 conversion
  /// -----------------------------------------------------------------------------------
  public delegate void ConversionStatusEventHandler(object sender, EventArgsVideoConversionStatus e);
  public delegate void ConversionProgressEventHandler(object sender, EventArgsVideoConversionProgress e);
  public delegate void ConversionCompleteEventHandler(object sender, EventArgsVideoConversionStatus e);

  public enum enumConversionStatus
  {
    Started = 0,
    Finalizing = 1,
    Complete = 2,
    Canceled = 3,
    Failed = 4
  }

  /// <summary>
  /// The value of each member is the frame rate of the video; RealTime plays the clip at the
  /// speed it was recorded (30 fps, frames skipped by the recorded rate).
  /// </summary>
  public enum enumConversionPlaybackRate
  {
    RealTime = 0,
    Fps15 = 15,
    Fps25 = 25,
    Fps30 = 30
  }

  /// <summary>
  /// The value of each member is the average bit rate of the video in bits per second.
  /// </summary>
  public enum enumConversionQuality
  {
    Low = 400000,
    Medium = 800000,
    High = 1500000
  }

  public class EventArgsVideoConversionStatus : EventArgs
  {
    public enumConversionStatus m_Status;
    public string m_ClipFileName;
    public string m_OutputFullPath;

    public EventArgsVideoConversionStatus(enumConversionStatus _Status, string _ClipFileName, string _OutputFullPath)
    {
      m_Status = _Status;
      m_ClipFileName = _ClipFileName;
      m_OutputFullPath = _OutputFullPath;
    }
  }

  public class EventArgsVideoConversionProgress : EventArgs
  {
    public int m_Percent;
    public string m_ClipFileName;

    public EventArgsVideoConversionProgress(int _Percent, string _ClipFileName)
    {
      m_Percent = _Percent;
      m_ClipFileName = _ClipFileName;
    }
  }
}
