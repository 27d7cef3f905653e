// Stand-in for the sink writer of Windows Media Foundation (mfreadwrite, in the MediaFoundation
// .NET wrapper), which is Windows only. It hands the frames on to Debian's ffmpeg: BeginWriting
// starts ffmpeg with the stream's media types (input RGB32 frame size and rate; output H.264 frame
// size, rate, bit rate and profile), WriteSample pipes each sample's bytes to it, Finalize_ closes
// the pipe and waits for ffmpeg to finish the MP4. As Media Foundation does for RGB32 without a
// default stride, the input frames are taken as bottom-up. Frames are encoded in the order they
// are written, at the stream's frame rate.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace MediaFoundation.ReadWrite
{
    public interface IMFSinkWriter
    {
        int AddStream(IMFMediaType pTargetMediaType, out int pdwStreamIndex);
        int SetInputMediaType(int dwStreamIndex, IMFMediaType pInputMediaType, object pEncodingParameters);
        int BeginWriting();
        int WriteSample(int dwStreamIndex, IMFSample pSample);
        int Finalize_();
    }

    internal class SinkWriter : IMFSinkWriter
    {
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int MF_E_INVALIDREQUEST = unchecked((int)0xC00D36B2);

        private readonly string m_Url;
        private MediaType m_Output;
        private MediaType m_Input;
        private Process m_Ffmpeg;
        private Stream m_Pipe;
        private readonly System.Text.StringBuilder m_Errors = new System.Text.StringBuilder();

        internal SinkWriter(string _Url)
        {
            m_Url = _Url;
        }

        public int AddStream(IMFMediaType pTargetMediaType, out int pdwStreamIndex)
        {
            m_Output = (MediaType)pTargetMediaType;
            pdwStreamIndex = 0;
            return 0;
        }

        public int SetInputMediaType(int dwStreamIndex, IMFMediaType pInputMediaType, object pEncodingParameters)
        {
            m_Input = (MediaType)pInputMediaType;
            return 0;
        }

        public int BeginWriting()
        {
            if (m_Output == null || m_Input == null)
                return MF_E_INVALIDREQUEST;

            Guid frameSize = MFAttributesClsid.MF_MT_FRAME_SIZE;
            Guid frameRate = MFAttributesClsid.MF_MT_FRAME_RATE;
            object profile;
            m_Output.Attributes.TryGetValue(MFAttributesClsid.MF_MT_MPEG2_PROFILE, out profile);
            string args = string.Format(
                "-y -loglevel error -f rawvideo -pix_fmt bgr0 -video_size {0}x{1} -framerate {2}/{3} -i - " +
                "-vf vflip,scale={4}:{5},setsar=1 -r {6}/{7} -c:v libx264 {8}-b:v {9} -pix_fmt yuv420p -f mp4 \"{10}\"",
                m_Input.High(frameSize), m_Input.Low(frameSize), m_Input.High(frameRate), m_Input.Low(frameRate),
                m_Output.High(frameSize), m_Output.Low(frameSize), m_Output.High(frameRate), m_Output.Low(frameRate),
                profile == null ? "" : "-profile:v " + ((int)profile == 66 ? "baseline" : (int)profile == 77 ? "main" : "high") + " ",
                m_Output.Attributes[MFAttributesClsid.MF_MT_AVG_BITRATE], m_Url);

            ProcessStartInfo info = new ProcessStartInfo("ffmpeg", args);
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardError = true;
            m_Ffmpeg = Process.Start(info);
            m_Ffmpeg.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (m_Errors) m_Errors.AppendLine(e.Data); };
            m_Ffmpeg.BeginErrorReadLine();
            m_Pipe = m_Ffmpeg.StandardInput.BaseStream;
            return 0;
        }

        public int WriteSample(int dwStreamIndex, IMFSample pSample)
        {
            if (m_Pipe == null)
                return MF_E_INVALIDREQUEST;
            try
            {
                foreach (MediaBuffer buffer in ((Sample)pSample).Buffers)
                {
                    byte[] bytes = new byte[buffer.CurrentLength];
                    Marshal.Copy(buffer.Memory, bytes, 0, bytes.Length);
                    m_Pipe.Write(bytes, 0, bytes.Length);
                }
                return 0;
            }
            catch (IOException)
            {
                return E_FAIL;
            }
        }

        public int Finalize_()
        {
            if (m_Pipe == null)
                return MF_E_INVALIDREQUEST;
            try
            {
                m_Pipe.Close();
            }
            catch (IOException)
            {
            }
            m_Pipe = null;
            m_Ffmpeg.WaitForExit();
            int exitCode = m_Ffmpeg.ExitCode;
            m_Ffmpeg.Dispose();
            if (exitCode != 0)
            {
                lock (m_Errors)
                    Trace.WriteLine("MediaFoundation stand-in: ffmpeg ended with " + exitCode + ": " + m_Errors);
                return E_FAIL;
            }
            return 0;
        }
    }
}
