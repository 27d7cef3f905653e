using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading;  
using System.IO;         

using ClipLocalApi;
using _calnoTo;
using _calnoTo.Clip;
using _calnoTo.Images;
using _calnoTo.ReturnCodes;

using ImageConvert;

using MediaFoundation;
using MediaFoundation.ReadWrite;
using MediaFoundation.Misc;

namespace _VELVALIXClipConverter
{
  /// -----------------------------------------------------------------------------------
  /// \class ClipConverter.cs
  /// \brief Converts a local clip file into an MP4 video file
  /// -----------------------------------------------------------------------------------  
  public class ClipConverter : IDisposable
  {
    #region Events
    public event ConversionStatusEventHandler OnConversionStatusEvent;
    public event ConversionProgressEventHandler OnConversionProgressEvent;
    public event ConversionCompleteEventHandler OnConversionCompleteEvent;
    #endregion

    #region Private Members
    private const int m_VideoOutputWidth = 640;
    private const int m_VideoOutputHeight = 480;

    private ClipLocal m_ClipLocal;
    private ImageConverter m_Converter;

    private bool m_ClipOpen;
    private bool m_Prepared;

    private string m_ClipPath = "";
    private string m_ClipFileName = "";

    private int m_FrameWidth;
    private int m_FrameHeight;
    private int m_FrameStride;
    private int m_FrameBufferSize;
    private int m_FramesToSkip;

    private string m_OutputDirectory = "";
    private string m_OutputFileName = "";

    private int m_VideoFPS = 25;
    private int m_VideoBitRate = 800000;

    private bool m_RealTimePlayback;

    private Guid m_VideoEncodingFormat = MFMediaType.H264;
    private Guid m_VideoInputFormat = MFMediaType.RGB32;

    private int m_StreamIndex;
    private long m_FramesWritten;
    private byte[] m_2020ClipBuffer;
    private byte[] m_BufferRGB32;

    private IMFSinkWriter ppWriter;

    private Guid m_AVEncCommonQualityGuid = new Guid("fcbf57a3-7ea5-4b0c-9644-69b40c39c391");
    private Guid m_eAVEncCommonRateControlModeGuid = new Guid("1c0608e9-370c-4710-8a58-cb6181c42423");
    private Guid m_ICodecAPIGuid = new Guid("901db4c7-31ce-41a2-85dc-8fa0bf41b8da");

    private BackgroundWorker m_BackgroundWorkerConverter;
    private bool m_CancelPending;

    private enum enumAVEncCommonRateControlMode
    {
      eAVEncCommonRateControlMode_CBR = 0,
      eAVEncCommonRateControlMode_PeakConstrainedVBR = 1,
      eAVEncCommonRateControlMode_UnconstrainedVBR = 2,
      eAVEncCommonRateControlMode_Quality = 3,
      eAVEncCommonRateControlMode_LowDelayVBR = 4,
      eAVEncCommonRateControlMode_GlobalVBR = 5,
      eAVEncCommonRateControlMode_GlobalLowDelayVBR = 6,
    }

    private enum enumAVEncH264VLevel
    {
      eAVEncH264VLevel1 = 10,
      eAVEncH264VLevel1_b = 11,
      eAVEncH264VLevel1_1 = 11,
      eAVEncH264VLevel1_2 = 12,
      eAVEncH264VLevel1_3 = 13,
      eAVEncH264VLevel2 = 20,
      eAVEncH264VLevel2_1 = 21,
      eAVEncH264VLevel2_2 = 22,
      eAVEncH264VLevel3 = 30,
      eAVEncH264VLevel3_1 = 31,
      eAVEncH264VLevel3_2 = 32,
      eAVEncH264VLevel4 = 40,
      eAVEncH264VLevel4_1 = 41,
      eAVEncH264VLevel4_2 = 42,
      eAVEncH264VLevel5 = 50,
      eAVEncH264VLevel5_1 = 51,
    }

    private enum enumAVEncH264VProfile
    {
      eAVEncH264VProfile_unknown = 0,
      eAVEncH264VProfile_Simple = 66,
      eAVEncH264VProfile_Base = 66,
      eAVEncH264VProfile_Main = 77,
      eAVEncH264VProfile_High = 100,
      eAVEncH264VProfile_422 = 122,
      eAVEncH264VProfile_High10 = 110,
      eAVEncH264VProfile_444 = 144,
      eAVEncH264VProfile_Extended = 88,
      eAVEncH264VProfile_ScalableBase = 83,
      eAVEncH264VProfile_ScalableHigh = 86,
      eAVEncH264VProfile_MultiviewHigh = 118,
      eAVEncH264VProfile_StereoHigh = 128,
      eAVEncH264VProfile_ConstrainedBase = 256,
      eAVEncH264VProfile_UCConstrainedHigh = 257,
      eAVEncH264VProfile_UCScalableConstrainedBase = 258,
      eAVEncH264VProfile_UCScalableConstrainedHigh = 259,
    }

    private enum enumThreadConversionEvents
    {
      Exit = 0,
      SendStatusEvent = 1,
      SendProgressEvent = 2,
      NumEvents = 3,
    }

    private Thread m_ConvertClipThread;
    private AutoResetEvent[] m_ConvertClipWO;

    private int m_LastProgressPercent;
    private enumConversionStatus m_LastConversionStatus;
    #endregion

    ///-----------------------------------------------------------------------------------
    /// \brief Constructor for the ClipConverter class.
    /// Handles initializing variables
    ///-----------------------------------------------------------------------------------
    public ClipConverter()
    {
      m_Converter = new ImageConverter();

      // Media Foundation is started once per instance. Dispose calls the matching MFShutdown.
      MFExtern.MFStartup(0x20070,
          MFStartup.Full);

      m_BackgroundWorkerConverter = new BackgroundWorker();
      m_BackgroundWorkerConverter.WorkerReportsProgress = true;
      m_BackgroundWorkerConverter.WorkerSupportsCancellation = true;
      m_BackgroundWorkerConverter.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_BackgroundWorkerConverter_RunWorkerCompleted);
      m_BackgroundWorkerConverter.ProgressChanged += new ProgressChangedEventHandler(m_BackgroundWorkerConverter_ProgressChanged);
      m_BackgroundWorkerConverter.DoWork += new DoWorkEventHandler(m_BackgroundWorkerConverter_DoWork);
    }

    #region Private Methods

    ///-----------------------------------------------------------------------------------
    /// \brief Issue the ConversionStatus event, letting the user know what the status of
    /// the conversion is
    ///-----------------------------------------------------------------------------------
    private void m_SendStatusEvent(enumConversionStatus _Status)
    {
      m_LastConversionStatus = _Status;
      // The value is latched before the event is set. AutoResetEvent merges several Sets into a
      // single wake, so the listener may report only the latest status.
      m_ConvertClipWO[((int)enumThreadConversionEvents.SendStatusEvent)].Set();
    }

    ///-----------------------------------------------------------------------------------
    /// \brief Issue the ConversionProgress event, letting the user know where we are in
    /// the conversion process
    ///-----------------------------------------------------------------------------------
    private void m_SendProgresEvent(int _Progress)
    {
      m_LastProgressPercent = _Progress;
      // The progress value is latched the same way, so intermediate percentages may be skipped
      // when updates arrive faster than the listener runs.
      m_ConvertClipWO[((int)enumThreadConversionEvents.SendProgressEvent)].Set();
    }

    ///-----------------------------------------------------------------------------------
    /// \brief Issue the ConversionComplete event, letting the user know the current
    /// status of the conversion
    ///-----------------------------------------------------------------------------------
    private void m_SendCompletedEvent(enumConversionStatus _Status)
    {
      m_LastConversionStatus = _Status;

      // The completion event is raised directly on the converting thread and does not go through
      // the listener thread.
      if (OnConversionCompleteEvent != null)
      {
        OnConversionCompleteEvent(this,
            new EventArgsVideoConversionStatus(
            m_LastConversionStatus,
            m_ClipFileName,
            Path.Combine(m_OutputDirectory, m_OutputFileName) + ".mp4"));
      }
    }

    ///-----------------------------------------------------------------------------------
    /// \brief Begin the conversion process asynchronosly. Utilizes a background worker
    /// thread to do the work.
    ///-----------------------------------------------------------------------------------
    public int BeginConversionAsync(enumConversionPlaybackRate _PlaybackRate,
        enumConversionQuality _Quality, string _OutputDirectory,
        string _OutputFileName, int _RealTimeFrameRate)
    {
      if (m_ClipOpen && !m_BackgroundWorkerConverter.IsBusy)
      {
        // These are reset on every call so a real-time setting from an earlier conversion does not
        // carry over.
        m_RealTimePlayback = false;
        m_FramesToSkip = 0;

        // The quality enum value is taken directly as the average bit rate in bits per second,
        // which becomes MF_MT_AVG_BITRATE.
        m_VideoBitRate = (int)_Quality;
        if (_PlaybackRate == enumConversionPlaybackRate.RealTime)
        {
          m_RealTimePlayback = true;
          // Real-time output always runs at 30 fps. The playback-rate value is not used as a frame
          // rate on this path.
          m_VideoFPS = 30;
          // Integer ratio of source frames to output frames, truncated. For example, 60 / 30 gives
          // 2, so every second clip frame is kept, and 45 / 30 gives 1, so every frame is kept; a clip
          // slower than 30 fps keeps every frame too.
          m_FramesToSkip = Math.Max(1, (int)((double)_RealTimeFrameRate / (double)m_VideoFPS));
        }
        else
        {
          // The playback-rate enum value is taken directly as frames per second for the encoder.
          m_VideoFPS = (int)_PlaybackRate;
        }
        m_OutputDirectory = _OutputDirectory;
        m_OutputFileName = _OutputFileName;

        if (OnConversionStatusEvent != null)
        {
          OnConversionStatusEvent(this, new EventArgsVideoConversionStatus(
              enumConversionStatus.Started, m_ClipFileName,
              Path.Combine(m_OutputDirectory, m_OutputFileName) + ".mp4"));
        }
        // On BackgroundWorker, ProgressChanged and RunWorkerCompleted are raised through the
        // synchronization context that was current when RunWorkerAsync was called. They are not
        // raised on the worker thread.
        m_BackgroundWorkerConverter.RunWorkerAsync();
        
        return (int)enumRetCodes.Success;
      }

      return (int)enumRetCodes.Failure;
    }

    ///-----------------------------------------------------------------------------------
    /// \brief Begin the process of converting the clip file into an MP4 video file.
    ///-----------------------------------------------------------------------------------
    public int BeginConversion(enumConversionPlaybackRate _PlaybackRate,
        enumConversionQuality _Quality, string _OutputDirectory,
        string _OutputFileName)
    {
      if (m_ClipOpen)
      {
        // The synchronous path blocks the calling thread, so status and progress are delivered
        // from a separate thread, made by the first call and used by the later ones. That thread
        // ends only when Dispose signals Exit.
        if (m_ConvertClipThread == null)
          m_CreateEventThread();

        m_VideoBitRate = (int)_Quality;
        m_VideoFPS = (int)_PlaybackRate;
        m_OutputDirectory = _OutputDirectory;
        m_OutputFileName = _OutputFileName;

        m_SendStatusEvent(enumConversionStatus.Started);

        m_CreateMP4Video(false);

        return (int)enumRetCodes.Success;
      }

      return (int)enumRetCodes.Failure;
    }

    ///-----------------------------------------------------------------------------------
    /// \brief Create the monitor thread for the conversion progress events.
    ///-----------------------------------------------------------------------------------
    private void m_CreateEventThread()
    {
      m_ConvertClipWO = new AutoResetEvent[(int)enumThreadConversionEvents.NumEvents];
      m_ConvertClipWO[((int)enumThreadConversionEvents.Exit)] = new AutoResetEvent(false);
      m_ConvertClipWO[((int)enumThreadConversionEvents.SendStatusEvent)] = new AutoResetEvent(false);
      m_ConvertClipWO[((int)enumThreadConversionEvents.SendProgressEvent)] = new AutoResetEvent(false);

      m_ConvertClipThread = new Thread(new ThreadStart(t_SendEvents));
      m_ConvertClipThread.Priority = ThreadPriority.Normal;
      m_ConvertClipThread.Start();
    }

    ///-----------------------------------------------------------------------------------
    /// \brief Wait for any events to be triggered, and then send the event to the user
    ///-----------------------------------------------------------------------------------
    private void t_SendEvents()
    {
      int iResult;
      bool iExit = false;
      TimeSpan MonitorClipConversionWaitTime = TimeSpan.FromMilliseconds
          (Timeout.Infinite);

      while (!iExit)
      {
        // WaitAny returns the lowest signalled index, so Exit takes priority over pending status
        // or progress.
        iResult = WaitHandle.WaitAny(m_ConvertClipWO, MonitorClipConversionWaitTime);

        switch (iResult)
        {
          case (int)enumThreadConversionEvents.Exit:
            iExit = true;
            break;
          case (int)enumThreadConversionEvents.SendStatusEvent:
            {
              try
              {
                if (OnConversionStatusEvent != null)
                {
                  OnConversionStatusEvent(this, new EventArgsVideoConversionStatus(
                      m_LastConversionStatus, m_ClipFileName,
                      Path.Combine(m_OutputDirectory, m_OutputFileName) + ".mp4"));
                }
              }
              catch
              { }
            }
            break;
          case (int)enumThreadConversionEvents.SendProgressEvent:
            {
              try
              {
                if (OnConversionProgressEvent != null)
                {
                  OnConversionProgressEvent(this, new EventArgsVideoConversionProgress(
                      m_LastProgressPercent, m_ClipFileName));
                }
              }
              catch
              { }
            }
            break;
          default:
            break;
        }
      }
    }

    ///-----------------------------------------------------------------------------------
    /// \brief Cancel the conversion process, setting the private member variable
    /// 
    ///-----------------------------------------------------------------------------------
    public void CancelConversion()
    {
      m_CancelPending = true;
    }

    ///-----------------------------------------------------------------------------------
    /// \brief When the background worker runs, create the video file
    ///-----------------------------------------------------------------------------------
    private void m_BackgroundWorkerConverter_DoWork(object sender,
        DoWorkEventArgs e)
    {
      // The conversion runs below normal priority so it does not starve the caller's threads.
      Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;

      if (m_CreateMP4Video(true) == (int)enumRetCodes.Failure)
      {
        e.Result = (int)enumRetCodes.Failure;
      }

    }

    ///-----------------------------------------------------------------------------------
    /// \brief Handle events when the background worker's progress has changed
    ///-----------------------------------------------------------------------------------
    private void m_BackgroundWorkerConverter_ProgressChanged(object sender,
        ProgressChangedEventArgs e)
    {
      if (OnConversionProgressEvent != null)
      {
        OnConversionProgressEvent(this, new EventArgsVideoConversionProgress(
            e.ProgressPercentage, m_ClipFileName));

      }
    }

    ///-----------------------------------------------------------------------------------
    /// \brief Report the final status once the background worker has finished
    ///-----------------------------------------------------------------------------------
    private void m_BackgroundWorkerConverter_RunWorkerCompleted(object sender,
         RunWorkerCompletedEventArgs e)
    {
      // The worker sets e.Result only when conversion fails, so an Int32 result means failure.
      if (e.Result is Int32)
      {
        if (OnConversionStatusEvent != null)
        {
          OnConversionStatusEvent(this, new EventArgsVideoConversionStatus(
              enumConversionStatus.Failed, m_ClipFileName,
              Path.Combine(m_OutputDirectory, m_OutputFileName) + ".mp4"));
        }

        return;
      }              
      
      if (m_CancelPending)
      {
        if (OnConversionStatusEvent != null)
        {
          OnConversionStatusEvent(this, new EventArgsVideoConversionStatus(
              enumConversionStatus.Canceled, m_ClipFileName,
              Path.Combine(m_OutputDirectory, m_OutputFileName) + ".mp4"));
        }
      }
      else
      {
        if (OnConversionStatusEvent != null)
        {
          OnConversionStatusEvent(this, new EventArgsVideoConversionStatus(
              enumConversionStatus.Complete, m_ClipFileName,
              Path.Combine(m_OutputDirectory, m_OutputFileName) + ".mp4"));

        }
      }
    }

    /// ----------------------------------------------------------------------------------
    /// \brief A private method to catch exceptions when calling m_FlushConvertedVideo()
    ///
    /// We need to catch exceptions when we cancel the process of creating an mp4, because
    /// often times when we cancel the process we may have already finalized and closed
    /// the file. There can also be errors if the user attempts to delete the file.
    /// ----------------------------------------------------------------------------------
    private void m_CleanupCancel()
    {
      try
      {
        m_FlushConvertedVideo();
        // The delete follows finalize so the sink writer has released the file first.
        if (File.Exists(Path.Combine(m_OutputDirectory, m_OutputFileName) + ".mp4"))
          File.Delete(Path.Combine(m_OutputDirectory, m_OutputFileName) + ".mp4");
      }
      catch (Exception e)
      {
        Trace.WriteLine("ClipConverter::m_CleanupCancel() EXCEPTION: " +
            e.Message);
      }
    }

    ///-----------------------------------------------------------------------------------
    /// \brief Creates the .mp4 video file from the frames in the clip file. Either
    /// asynchronously with updates sent from the background thread, or synchronously
    /// calling the events from the calling thread.
    ///-----------------------------------------------------------------------------------
    private int m_CreateMP4Video(bool IsAsync)
    {
      int iRetCode = (int)enumRetCodes.Success;
      bool bFileExists = false;

      try
      {
        int iReadResult = (int)enumRetCodes.Success;

        m_FrameWidth = 0;
        m_FrameHeight = 0;
        m_FrameStride = 0;
        m_FrameBufferSize = 0;

        ppWriter = null;
        m_FramesWritten = 0;
        m_2020ClipBuffer = null;
        m_BufferRGB32 = null;

        // The cancel flag is cleared at the start of each conversion, so a CancelConversion call
        // made before this point has no effect.
        m_CancelPending = false;
        m_Prepared = false;

        int ClipIndex = 0;
        int FramesToSkip = 0;

        while (iReadResult == (int)enumRetCodes.Success)
        {
          // A frame is written only when the skip counter is 0 or has reached m_FramesToSkip.
          // After each write the counter is reset to 0 and then incremented along with ClipIndex.
          // With m_FramesToSkip = 2 this writes indexes 0, 2, 4 and so on. With m_FramesToSkip = 1
          // every frame is written. When real-time playback is off the counter stays at 0, so
          // every frame is written.
          if ((FramesToSkip == 0) || (FramesToSkip == m_FramesToSkip))
          {
            // Cancellation is checked only before a frame that will be written. m_CleanupCancel
            // finalizes the writer and deletes the partial file.
            if (m_CancelPending)
            {
              m_CleanupCancel();
              break;
            }

            MultiBufferImage2020 Image2020MultiBuffer;
            BufferImage2020 Image2020Buffer;

            byte[] ImageBytes = m_ClipLocal.ReadImageByOffset(ClipIndex, 1, 0, ref iReadResult);
            // Past the last image the read gives no bytes: that is the end of the clip.
            if (ImageBytes == null)
              break;
            Image2020MultiBuffer = new MultiBufferImage2020(ImageBytes);
            Image2020Buffer = Image2020MultiBuffer.BufferImage2020s[0];

            Image2020 Image2020Frame = Image2020Buffer.Image;

            if ((Image2020Frame != null) && (iReadResult == (int)enumRetCodes.Success))
            {
              uint iUncompressedSize;

              // The decompression buffer is sized for each frame from that frame's dimensions and
              // pixel type.
              m_2020ClipBuffer = new byte[m_Converter.g_GetRequiredSize(Image2020Frame.Width,
                  Image2020Frame.Height, (enumPixelFormat)Image2020Frame.PixelType)];

              m_FrameWidth = (int)Image2020Frame.Width;
              m_FrameHeight = (int)Image2020Frame.Height;
              m_FrameStride = m_FrameWidth * 4;
              m_FrameBufferSize = m_FrameStride * m_FrameHeight; //4 bytes per pixel

              m_BufferRGB32 = new byte[m_FrameBufferSize];

              m_Converter.g_Decompress(ref Image2020Frame, out iUncompressedSize, m_2020ClipBuffer);

              if (Image2020Frame.PixelType == (uint)enumPixelFormat.RGB8_PACKED)
              {
                // Packed BGR frames are flipped as 24bpp and widened to 32bpp inside
                // m_ReverseFrameInPlace, which writes the result into m_BufferRGB32. The result
                // then goes through a B/R swap there.
                m_ReverseFrameInPlace(m_FrameWidth, m_FrameHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb, m_2020ClipBuffer);
              }
              else
              {
                int TempMask = 0;
                int TempIndex = 0;

                // Expands 1-byte (grey) pixels to 4-byte pixels: each source byte is written three
                // times and followed by a 0. For example, source bytes a b become a a a 0 b b b 0.
                // The loop runs over width * height * 4 output bytes, so the source must hold at
                // least width * height bytes.
                for (int i = 0; i < m_BufferRGB32.Length; i++)
                {
                  if (TempMask == 3)
                  {
                    m_BufferRGB32[i] = 0;
                    TempMask = 0;
                    TempIndex++;
                  }
                  else
                  {
                    m_BufferRGB32[i] = m_2020ClipBuffer[TempIndex];
                    TempMask++;
                  }
                }
                // Every other pixel type reaches this point only after the manual 1-to-4 byte
                // expansion above, so it is flipped as 32bpp.
                m_ReverseFrameInPlace(m_FrameWidth, m_FrameHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb, m_BufferRGB32);
              }

              // Release the image buffers explicitly. The Image2020 dll uses finalizers to release buffers,
              // but you will get NVidia faults and bugchecks when waiting for the GC to do its job
              Image2020Frame.Dispose();
              Image2020Buffer.Dispose();
              Image2020MultiBuffer.Dispose();


              // The sink writer is created on the first decoded frame because its input frame size
              // comes from that frame's width and height.
              if (!m_Prepared)
              {
                // Any earlier file with the same name is removed before the sink writer creates a
                // new one at that path.
                if (File.Exists(Path.Combine(m_OutputDirectory, m_OutputFileName) + ".mp4"))
                {
                  try
                  {
                    File.Delete(Path.Combine(m_OutputDirectory, m_OutputFileName) + ".mp4");
                  }
                  catch (Exception)
                  {
                    // An existing output file that cannot be deleted ends the conversion as failed.
                    // Progress is reported as 100, and bFileExists stops the finalize step below
                    // from running.
                    iRetCode = (int)enumRetCodes.Failure;
                    bFileExists = true;
                    if (IsAsync)
                      m_BackgroundWorkerConverter.ReportProgress(100);
                    else
                      m_SendProgresEvent(100);

                    break;
                  }
                }
                m_PrepareSinkWriter();
                m_Prepared = true;
              }

              m_WriteFrame();

              FramesToSkip = 0;
              // Progress is the fraction of the clip index that has been reached. For example,
              // index 50 of 200 reports 25.
              if (IsAsync)
                m_BackgroundWorkerConverter.ReportProgress((int)(((double)ClipIndex /
                    m_ClipLocal.MaxImageIndex) * 100));
              else
                m_SendProgresEvent((int)(((double)ClipIndex /
                    m_ClipLocal.MaxImageIndex) * 100));
            }
            else
            {
              // A failed read or a missing image is treated as the end of the clip.
              break;
            }
          }

          ClipIndex++;

          if (m_RealTimePlayback)
            FramesToSkip++;

        } // End While

      }
      catch (Exception e)
      {
        iRetCode = (int)enumRetCodes.Failure;
        Trace.WriteLine("ClipConverter::m_CreateMP4Video() EXCEPTION: " + e.Message);
      }

      try
      {
        // The writer is finalized here only on normal completion. On cancel, m_CleanupCancel has
        // already finalized it. When the old file could not be deleted, no writer was ever
        // started.
        if (!m_CancelPending && !bFileExists)
        {
          if (IsAsync)
          {
            if (OnConversionStatusEvent != null)
              OnConversionStatusEvent(this, new EventArgsVideoConversionStatus(
                  enumConversionStatus.Finalizing, m_ClipFileName,
                  Path.Combine(m_OutputDirectory, m_OutputFileName) + ".mp4"));
          }
          else
          {
            m_SendStatusEvent(enumConversionStatus.Finalizing);
          }

          m_FlushConvertedVideo();
          CloseLocalClip();
        }
      }
      catch (Exception e)
      {
        Trace.WriteLine("ClipConverter::m_CreateMP4Video() calling m_FlushConvertedVideo()" +
            " EXCEPTION: " + e.Message);
      }

      if (IsAsync == false)
      {
        if (m_CancelPending)
          m_SendCompletedEvent(enumConversionStatus.Canceled);
        else if (iRetCode == (int)enumRetCodes.Success)
          m_SendCompletedEvent(enumConversionStatus.Complete);
        else
          m_SendCompletedEvent(enumConversionStatus.Failed);
      }

      return iRetCode;
    }

    ///-----------------------------------------------------------------------------------
    /// \brief Reverse the frames so they appear right-side up when being written to the
    /// video file
    ///-----------------------------------------------------------------------------------    
    private void m_ReverseFrameInPlace(int _Width, int _Height, 
        System.Drawing.Imaging.PixelFormat _PixelFormat, byte[] _FrameBuffer)
    {
      System.Drawing.Rectangle Rect = new System.Drawing.Rectangle(0, 0, _Width, _Height);

      // Create the Bitmap
      System.Drawing.Bitmap Bitmap = new System.Drawing.Bitmap(_Width, _Height, _PixelFormat);
      System.Drawing.Imaging.BitmapData BitmapData = Bitmap.LockBits(Rect,
          System.Drawing.Imaging.ImageLockMode.ReadWrite,
          Bitmap.PixelFormat);
      IntPtr Iptr = BitmapData.Scan0;

      // Copy over the image buffer to the bitmap
      Marshal.Copy(_FrameBuffer, 0, Iptr, _FrameBuffer.Length);
      Bitmap.UnlockBits(BitmapData);

      // Rotate the bitmap
      Bitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);

      // A 24bpp bitmap is cloned to 32bpp so the copy below always yields 4 bytes per pixel. This
      // matches the RGB32 input type given to the sink writer. The lock below asks for 32bpp as
      // well: libgdiplus (Mono) keeps the source format in a clone.
      if (_PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
      {
        Bitmap = Bitmap.Clone(new System.Drawing.Rectangle(0, 0, Bitmap.Width,
            Bitmap.Height), System.Drawing.Imaging.PixelFormat.Format32bppRgb);
      }

      BitmapData = Bitmap.LockBits(Rect,
          System.Drawing.Imaging.ImageLockMode.ReadWrite,
          System.Drawing.Imaging.PixelFormat.Format32bppRgb);
      Iptr = BitmapData.Scan0;

      // Copy the rotated image into the FrameBuffer
      Marshal.Copy(Iptr, m_BufferRGB32, 0, m_BufferRGB32.Length);
      Bitmap.UnlockBits(BitmapData);

      if (_PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
      {
        m_BufferRGB32 = m_ConvertBGRAtoRGBA(m_BufferRGB32, m_FrameWidth, 
            m_FrameHeight);
      }

      Bitmap.Dispose();

    }

    ///-----------------------------------------------------------------------------------
    /// \brief Swap B and R values of each pixel for RGB32 to BGR32 (24 bpp to 32 bpp)
    ///-----------------------------------------------------------------------------------
    private byte[] m_ConvertBGRAtoRGBA(byte[] _Buffer, int _Width, int _Height)
    {
      // The stride is derived from the buffer rather than passed in. For example, a 640x480 RGB32
      // buffer of 1228800 bytes gives 2560 bytes per row.
      int Stride = _Buffer.Length / _Height;
      int TempIndex1;
      int TempIndex2;
      byte TempValue;

      for (int i = 0; i < _Height; i++)
      {
        TempIndex1 = Stride * i;
        TempIndex2 = TempIndex1 + (_Width * 4);

        for (int j = TempIndex1; j < TempIndex2; j += 4)
        {
          // Swaps byte 0 and byte 2 of each 4-byte pixel. The fourth byte stays where it is.
          TempValue = _Buffer[j + 2];
          _Buffer[j + 2] = _Buffer[j];
          _Buffer[j] = TempValue;
        }
      }

      return _Buffer;
    }

    ///-----------------------------------------------------------------------------------
    /// \brief Setup the input media types for the sinkwriter used to write the video file
    ///-----------------------------------------------------------------------------------
    private void m_PrepareSinkWriter()
    {
      IMFMediaType TempPMFMediaType = null;
      IMFMediaType TempMTypeIn = null;

      int iHResult = 0;

      iHResult = MFExtern.MFCreateSinkWriterFromURL(
          Path.Combine(m_OutputDirectory, m_OutputFileName) + ".mp4", null, null, out ppWriter);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = MFExtern.MFCreateMediaType(out TempPMFMediaType);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = TempPMFMediaType.SetGUID(MFAttributesClsid.MF_MT_MAJOR_TYPE, MFMediaType.Video);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = TempPMFMediaType.SetGUID(MFAttributesClsid.MF_MT_SUBTYPE, m_VideoEncodingFormat);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = TempPMFMediaType.SetUINT32(MFAttributesClsid.MF_MT_AVG_BITRATE, m_VideoBitRate);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = TempPMFMediaType.SetUINT32(MFAttributesClsid.MF_MT_INTERLACE_MODE, (int)MFVideoInterlaceMode.Progressive);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      // The encoded output size is fixed at 640x480, while the input type below uses the clip's
      // own frame size.
      iHResult = TempPMFMediaType.SetUINT64(MFAttributesClsid.MF_MT_FRAME_SIZE, m_MakeLong(m_VideoOutputWidth, m_VideoOutputHeight));
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = TempPMFMediaType.SetUINT64(MFAttributesClsid.MF_MT_FRAME_RATE, m_MakeLong(m_VideoFPS, 1));
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = TempPMFMediaType.SetUINT64(MFAttributesClsid.MF_MT_PIXEL_ASPECT_RATIO, m_MakeLong(1, 1));
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      // Requests the H.264 baseline profile, value 66.
      iHResult = TempPMFMediaType.SetUINT32(MFAttributesClsid.MF_MT_MPEG2_PROFILE, (int)enumAVEncH264VProfile.eAVEncH264VProfile_Base);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      // m_StreamIndex is assigned here and is used for SetInputMediaType and every WriteSample.
      iHResult = ppWriter.AddStream(TempPMFMediaType, out m_StreamIndex);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = MFExtern.MFCreateMediaType(out TempMTypeIn);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = TempMTypeIn.SetGUID(MFAttributesClsid.MF_MT_MAJOR_TYPE, MFMediaType.Video);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = TempMTypeIn.SetGUID(MFAttributesClsid.MF_MT_SUBTYPE, m_VideoInputFormat);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = TempMTypeIn.SetUINT32(MFAttributesClsid.MF_MT_INTERLACE_MODE, (int)MFVideoInterlaceMode.Progressive);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = TempMTypeIn.SetUINT64(MFAttributesClsid.MF_MT_FRAME_SIZE, m_MakeLong(m_FrameWidth, m_FrameHeight));
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = TempMTypeIn.SetUINT64(MFAttributesClsid.MF_MT_FRAME_RATE, m_MakeLong(m_VideoFPS, 1));
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = TempMTypeIn.SetUINT64(MFAttributesClsid.MF_MT_PIXEL_ASPECT_RATIO, m_MakeLong(1, 1));
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = ppWriter.SetInputMediaType(m_StreamIndex, TempMTypeIn, null);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      // BeginWriting must come after both media types are set, and before the first WriteSample.
      iHResult = ppWriter.BeginWriting();
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);
    }

    ///-----------------------------------------------------------------------------------
    /// \brief Make a 64 bit integer from two 32 bit integers
    ///-----------------------------------------------------------------------------------
    private Int64 m_MakeLong(Int32 _Left, Int32 _Right)
    {
      // Packs two 32-bit values into one 64-bit attribute, as Media Foundation expects for size
      // and ratio attributes. For example, 640 and 480 give (640 << 32) | 480 = 2748779069920.
      Int64 Results = (Int64)_Left;
      Results = Results << 32;
      Results = Results | (Int64)_Right;
      return Results;
    }

    ///-----------------------------------------------------------------------------------
    /// \brief Write the current RGB32 frame buffer to the video file as one sample
    ///-----------------------------------------------------------------------------------
    private void m_WriteFrame()
    {
      IMFSample TempPMFSample = null;
      IMFMediaBuffer TempPMFMediaBuffer = null;

      // Pixel format is RGB32
      int BufferStride = 4 * m_FrameWidth;

      // Length in bytes of the image data buffer
      int BufferSize = BufferStride * m_FrameHeight;

      //Pointer to the buffer to store the image data
      IntPtr pbBuffer = IntPtr.Zero;

      int iHResult;

      iHResult = MFExtern.MFCreateMemoryBuffer(BufferSize, out TempPMFMediaBuffer);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      int TempMaxBufferLength = 0;
      int TempCurrentLength = 0;

      // Lock the buffer and obtain the buffer pointer
      iHResult = TempPMFMediaBuffer.Lock(out pbBuffer, out TempMaxBufferLength,
          out TempCurrentLength);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      // Copy data from the image to the buffer
      GCHandle TempHandle = GCHandle.Alloc(m_BufferRGB32, GCHandleType.Pinned);
      IntPtr TempPtr = TempHandle.AddrOfPinnedObject();
      iHResult = MFExtern.MFCopyImage(
          pbBuffer, // Destination buffer.
          BufferStride, // Destination stride.
          TempPtr, // First row in source image.
          m_FrameStride, // Source stride.
          BufferStride, // Image width in bytes.
          m_FrameHeight // Image height in pixels.
          );
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = TempPMFMediaBuffer.Unlock();
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      // The pin is released only after the copy is done and the media buffer is unlocked.
      TempHandle.Free();

      // Set the data length of the buffer
      iHResult = TempPMFMediaBuffer.SetCurrentLength(BufferSize);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      // Create a media sample and add the buffer to the sample
      iHResult = MFExtern.MFCreateSample(out TempPMFSample);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      iHResult = TempPMFSample.AddBuffer(TempPMFMediaBuffer);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      // Set the time stamp and the duration: each frame starts where the one before it ends.
      Int64 Duration = 0;
      MFExtern.MFFrameRateToAverageTimePerFrame(m_VideoFPS, 1, out Duration);
      iHResult = TempPMFSample.SetSampleTime(m_FramesWritten++ * Duration);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      Duration = 0;
      // The duration is in 100-nanosecond units. For example, 25 fps gives 400000 and 30 fps gives
      // about 333333.
      MFExtern.MFFrameRateToAverageTimePerFrame(m_VideoFPS, 1, out Duration);
      iHResult = TempPMFSample.SetSampleDuration(Duration);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);

      // Send the sample to the sink writer
      iHResult = ppWriter.WriteSample(m_StreamIndex, TempPMFSample);
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);
    }

    #endregion

    ///-----------------------------------------------------------------------------------
    /// \brief Finalize writing to the video file
    ///-----------------------------------------------------------------------------------
    public void m_FlushConvertedVideo()
    {
      // Finalize_ completes the MP4 container. A file that has not gone through this step is not a
      // complete MP4.
      int iHResult = ppWriter.Finalize_();
      if (!COMBase.Succeeded(iHResult))
        MFError.ThrowExceptionForHR(iHResult);
    }

    ///-----------------------------------------------------------------------------------
    /// \brief Open a local .CLIP file
    ///-----------------------------------------------------------------------------------
    public int OpenLocalClip(string ClipFileName, string ClipFilePath)
    {
      if (!File.Exists(Path.Combine(ClipFilePath, ClipFileName)))
      {
        Trace.WriteLine("ClipConverter::OpenLocalClip: File name and/or path is incorrect or" +
            " not valid, file does not exist at given name and path");
        return (int)enumRetCodes.Failure;
      }

      m_ClipFileName = ClipFileName;
      m_ClipPath = ClipFilePath;

      // Any clip already open is closed before the new one is opened, and the ClipLocal instance
      // is reused.
      CloseLocalClip();

      if (m_ClipLocal == null)
      {
        m_ClipLocal = new ClipLocal();
      }

      CLIP_Open TempCLIP_Open_Struct = new CLIP_Open(m_ClipFileName, m_ClipPath,
          enumClipFlags.OpenExisting);

      try
      {
        enumRetCodes RetCode = m_ClipLocal.Open(TempCLIP_Open_Struct);

        if (RetCode == enumRetCodes.Success)
        {
          // Every Begin method requires m_ClipOpen. Without an open clip they return FAILED and do
          // nothing.
          m_ClipOpen = true;
          Trace.WriteLine("ClipConverter::OpenLocalClip: Clip opened successfully");
          return (int)enumRetCodes.Success;
        }

        Trace.WriteLine("ClipConverter::OpenLocalClip: Clip failed to open - RetCode=" +
            RetCode);

        return (int)enumRetCodes.Failure;
      }
      catch (Exception e)
      {
        Trace.WriteLine("ClipConverter::OpenLocalClip Exception: " + e.Message);
        return (int)enumRetCodes.Failure;
      }
    }

    ///-----------------------------------------------------------------------------------
    /// \brief Close clp clip - free allocated memory, cleanup.
    ///-----------------------------------------------------------------------------------
    public int CloseLocalClip()
    {
      try
      {
        if (m_ClipOpen)
        {
          m_ClipLocal.Close();
          m_ClipOpen = false;
          Trace.WriteLine("ClipConverter::CloseLocalClip: Clip Closed Successfully");
          return (int)enumRetCodes.Success;
        }

        Trace.WriteLine("ClipConverter::CloseLocalClip: Clip Not Open");
        return (int)enumRetCodes.Success;
      }
      catch (Exception e)
      {
        Trace.WriteLine("ClipConverter::CloseLocalClip Exception: " + e.Message);
        return (int)enumRetCodes.Failure;
      }
    }

    #region IDisposable Members

    ///-----------------------------------------------------------------------------------
    /// \brief Free unused resources.
    ///-----------------------------------------------------------------------------------
    public void Dispose()
    {
      string strDebugMessage;
      try
      {
        CloseLocalClip();
        MFExtern.MFShutdown();

        // Signals the listener thread to leave its loop. This applies only when the synchronous
        // path created that thread.
        if (m_ConvertClipThread != null)
          m_ConvertClipWO[((int)enumThreadConversionEvents.Exit)].Set();
      }
      catch (Exception e)
      {
        strDebugMessage = String.Format("ClipConverter::Dispose() catch" +
            " (Exception e)\n{0}", e.ToString());
        Trace.WriteLine(strDebugMessage);
      }
    }

    #endregion
  }
}
