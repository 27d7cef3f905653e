// Stand-in for the MediaFoundation .NET wrapper of Windows Media Foundation (mfplat), which is
// Windows only: the functions, media types, buffers and samples that 001 (clip to MP4) calls.
// Media types keep their attributes, buffers are unmanaged memory, samples hold buffers and
// times; the sink writer (ReadWrite.cs) hands the frames on to Debian's ffmpeg.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MediaFoundation.ReadWrite;

namespace MediaFoundation
{
    public enum MFStartup
    {
        Full = 0
    }

    public static class MFMediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
        public static readonly Guid H264 = new Guid("34363248-0000-0010-8000-00aa00389b71");
        public static readonly Guid RGB32 = new Guid("00000016-0000-0010-8000-00aa00389b71");
    }

    public static class MFAttributesClsid
    {
        public static readonly Guid MF_MT_MAJOR_TYPE = new Guid("48eba18e-f8c9-4687-bf11-0a74c9f96a8f");
        public static readonly Guid MF_MT_SUBTYPE = new Guid("f7e34c9a-42e8-4714-b74b-cb29d72c35e5");
        public static readonly Guid MF_MT_AVG_BITRATE = new Guid("20332624-fb0d-4d9e-bd0d-cbf6786c102e");
        public static readonly Guid MF_MT_INTERLACE_MODE = new Guid("e2724bb8-e676-4806-b4b2-a8d6efb44ccd");
        public static readonly Guid MF_MT_FRAME_SIZE = new Guid("1652c33d-d6b2-4012-b834-72030849a37d");
        public static readonly Guid MF_MT_FRAME_RATE = new Guid("c459a2e8-3d2c-4e44-b132-fee5156c7bb0");
        public static readonly Guid MF_MT_PIXEL_ASPECT_RATIO = new Guid("c6376a1e-8d0a-4027-be45-6d9a0ad39bb6");
        public static readonly Guid MF_MT_MPEG2_PROFILE = new Guid("ad76a80b-2d5c-4e0b-b375-64e520137036");
    }

    public interface IMFMediaType
    {
        int SetGUID(Guid guidKey, Guid guidValue);
        int SetUINT32(Guid guidKey, int unValue);
        int SetUINT64(Guid guidKey, long unValue);
    }

    public interface IMFMediaBuffer
    {
        int Lock(out IntPtr ppbBuffer, out int pcbMaxLength, out int pcbCurrentLength);
        int Unlock();
        int SetCurrentLength(int cbCurrentLength);
    }

    public interface IMFSample
    {
        int AddBuffer(IMFMediaBuffer pBuffer);
        int SetSampleTime(long hnsSampleTime);
        int SetSampleDuration(long hnsSampleDuration);
    }

    public static class MFExtern
    {
        /// <summary>
        /// Returns success without checking the version or starting anything; MFStartup in Media
        /// Foundation fails on a version it does not support.
        /// </summary>
        public static int MFStartup(int Version, MFStartup dwFlags) { return 0; }

        public static int MFShutdown() { return 0; }

        /// <summary>
        /// pByteStream and pAttributes are ignored and the file is always MP4, where Media
        /// Foundation picks the container from the URL's file extension.
        /// </summary>
        public static int MFCreateSinkWriterFromURL(string pwszOutputURL, object pByteStream, object pAttributes, out IMFSinkWriter ppSinkWriter)
        {
            ppSinkWriter = new SinkWriter(pwszOutputURL);
            return 0;
        }

        public static int MFCreateMediaType(out IMFMediaType ppMFType)
        {
            ppMFType = new MediaType();
            return 0;
        }

        public static int MFCreateMemoryBuffer(int cbMaxLength, out IMFMediaBuffer ppBuffer)
        {
            ppBuffer = new MediaBuffer(cbMaxLength);
            return 0;
        }

        public static int MFCreateSample(out IMFSample ppIMFSample)
        {
            ppIMFSample = new Sample();
            return 0;
        }

        public static int MFCopyImage(IntPtr pDest, int lDestStride, IntPtr pSrc, int lSrcStride, int dwWidthInBytes, int dwLines)
        {
            byte[] row = new byte[dwWidthInBytes];
            for (int i = 0; i < dwLines; i++)
            {
                Marshal.Copy(pSrc + i * lSrcStride, row, 0, dwWidthInBytes);
                Marshal.Copy(row, 0, pDest + i * lDestStride, dwWidthInBytes);
            }
            return 0;
        }

        /// <summary>The time of one frame in 100-nanosecond units.</summary>
        public static int MFFrameRateToAverageTimePerFrame(int unNumerator, int unDenominator, out long punAverageTimePerFrame)
        {
            punAverageTimePerFrame = 10000000L * unDenominator / unNumerator;
            return 0;
        }
    }

    internal class MediaType : IMFMediaType
    {
        internal readonly Dictionary<Guid, object> Attributes = new Dictionary<Guid, object>();

        public int SetGUID(Guid guidKey, Guid guidValue) { Attributes[guidKey] = guidValue; return 0; }
        public int SetUINT32(Guid guidKey, int unValue) { Attributes[guidKey] = unValue; return 0; }
        public int SetUINT64(Guid guidKey, long unValue) { Attributes[guidKey] = unValue; return 0; }

        /// <summary>The two 32-bit halves of a UINT64 attribute (frame size, frame rate).</summary>
        internal int High(Guid guidKey) { return (int)((long)Attributes[guidKey] >> 32); }
        internal int Low(Guid guidKey) { return (int)(long)Attributes[guidKey]; }
    }

    internal class MediaBuffer : IMFMediaBuffer
    {
        internal readonly IntPtr Memory;
        internal readonly int MaxLength;
        internal int CurrentLength;

        internal MediaBuffer(int cbMaxLength)
        {
            MaxLength = cbMaxLength;
            Memory = Marshal.AllocHGlobal(cbMaxLength);
        }

        ~MediaBuffer()
        {
            Marshal.FreeHGlobal(Memory);
        }

        public int Lock(out IntPtr ppbBuffer, out int pcbMaxLength, out int pcbCurrentLength)
        {
            ppbBuffer = Memory;
            pcbMaxLength = MaxLength;
            pcbCurrentLength = CurrentLength;
            return 0;
        }

        public int Unlock() { return 0; }

        public int SetCurrentLength(int cbCurrentLength) { CurrentLength = cbCurrentLength; return 0; }
    }

    internal class Sample : IMFSample
    {
        internal readonly List<MediaBuffer> Buffers = new List<MediaBuffer>();
        internal long Time;
        internal long Duration;

        public int AddBuffer(IMFMediaBuffer pBuffer) { Buffers.Add((MediaBuffer)pBuffer); return 0; }
        public int SetSampleTime(long hnsSampleTime) { Time = hnsSampleTime; return 0; }
        public int SetSampleDuration(long hnsSampleDuration) { Duration = hnsSampleDuration; return 0; }
    }
}
