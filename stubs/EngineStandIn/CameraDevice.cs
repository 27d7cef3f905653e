// Stands in for one camera of the camera engine device: its properties and settings, its remote
// lens, and its buffer, a ring of frames it makes itself at its frame rate (MONO8 pixels drawn
// from the frame counter, so every frame differs; FILETIME timestamps from the device's clock).
// Setting changes are reported by the notifier events the device posts; MakeClip hands the
// range to the device's own clip archive, whose ClipMaker reads the frames back from this camera.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using ManagedVariant;
using WcfConnectionLib.ConnectService;
using _calnoTo.Camera;
using _calnoTo.Clip;
using _calnoTo.ClipArchive;
using _calnoTo.Engine;
using _calnoTo.Images;
using _calnoTo.NotifierEvents;
using _calnoTo.ReturnCodes;
using _calnoTo.WcfConnection;

namespace EngineStandIn
{
    internal class CameraDevice
    {
        /// <summary>One frame in the buffer; Id is its number since the camera started.</summary>
        internal class Frame
        {
            public long Id;
            public ulong Timestamp;
            public int Width, Height, OffsetX, OffsetY, FrameRate, ShutterRate;
            public byte[] Pixels;
        }

        private const int BufferFrames = 600;
        private readonly EngineDevice m_Engine;
        private readonly object m_Lock = new object();
        private readonly LinkedList<Frame> m_Buffer = new LinkedList<Frame>();
        private long m_NextId;
        private bool m_Wrapped;
        private Thread m_Thread;
        private readonly ManualResetEvent m_Exit = new ManualResetEvent(false);
        private readonly int[] m_LensPosition = { 50, 500, 100 };

        public Guid Id { get; private set; }
        public string DisplayName { get; private set; }
        public int WidthMax { get; private set; }
        public int HeightMax { get; private set; }
        public int WidthMin { get; private set; }
        public int HeightMin { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int OffsetX { get; private set; }
        public int OffsetY { get; private set; }
        public int FixedFrameRate { get; private set; }
        public int[] FixedFrameRates { get; private set; }
        public int ShutterRate { get; private set; }
        public int ShutterRateMin { get; private set; }
        public int[] ShutterRates { get; private set; }
        public double GainMin { get; private set; }
        public double GainMax { get; private set; }
        public double GainInc { get; private set; }
        public double Gain { get; private set; }
        public int ImageQualityMin { get; private set; }
        public int ImageQualityMax { get; private set; }
        public int ImageQualityInc { get; private set; }
        public int ImageQuality { get; private set; }
        public bool RemoteLensEnabled { get; private set; }

        public CameraDevice(EngineDevice _Engine, Guid _Id, string _DisplayName, int _WidthMax, int _HeightMax, int _WidthMin, int _HeightMin,
            int _FixedFrameRate, double _GainMin, double _GainMax, double _GainInc, double _Gain,
            int _ImageQualityMin, int _ImageQualityMax, int _ImageQualityInc, int _ImageQuality, bool _RemoteLensEnabled)
        {
            m_Engine = _Engine;
            Id = _Id;
            DisplayName = _DisplayName;
            WidthMax = Width = _WidthMax;
            HeightMax = Height = _HeightMax;
            WidthMin = _WidthMin;
            HeightMin = _HeightMin;
            FixedFrameRate = _FixedFrameRate;
            FixedFrameRates = new[] { 1, 2, 5, 10, 15, 25 };
            ShutterRates = new[] { 30, 60, 125, 250, 500, 1000 };
            ShutterRateMin = ShutterRates[0];
            ShutterRate = 250;
            GainMin = _GainMin;
            GainMax = _GainMax;
            GainInc = _GainInc;
            Gain = _Gain;
            ImageQualityMin = _ImageQualityMin;
            ImageQualityMax = _ImageQualityMax;
            ImageQualityInc = _ImageQualityInc;
            ImageQuality = _ImageQuality;
            RemoteLensEnabled = _RemoteLensEnabled;
        }

        public void Start()
        {
            m_Thread = new Thread(t_Capture);
            m_Thread.IsBackground = true;
            m_Thread.Start();
        }

        public void Stop()
        {
            m_Exit.Set();
            if (m_Thread != null)
                m_Thread.Join();
        }

        private void t_Capture()
        {
            do
            {
                m_Capture();
            } while (!m_Exit.WaitOne(1000 / Math.Max(1, FixedFrameRate)));
        }

        private void m_Capture()
        {
            lock (m_Lock)
            {
                Frame frame = new Frame();
                frame.Id = m_NextId++;
                frame.Timestamp = (ulong)m_Engine.UtcNow.ToFileTimeUtc();
                frame.Width = Width;
                frame.Height = Height;
                frame.OffsetX = OffsetX;
                frame.OffsetY = OffsetY;
                frame.FrameRate = FixedFrameRate;
                frame.ShutterRate = ShutterRate;
                frame.Pixels = new byte[Width * Height];
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        frame.Pixels[y * Width + x] = (byte)(x + y + frame.Id);
                BitConverter.GetBytes(frame.Id).CopyTo(frame.Pixels, 0);
                m_Buffer.AddLast(frame);
                if (m_Buffer.Count > BufferFrames)
                {
                    m_Buffer.RemoveFirst();
                    m_Wrapped = true;
                }
            }
        }

        public void ResetBuffer()
        {
            lock (m_Lock)
            {
                m_Buffer.Clear();
                m_Wrapped = false;
            }
        }

        public uint ApproxBufferDuration
        {
            get { return (uint)(BufferFrames / Math.Max(1, FixedFrameRate)); }
        }

        public uint MaxImageSize
        {
            get { return (uint)(WidthMax * HeightMax); }
        }

        public ulong BufferBytes
        {
            get { return (ulong)BufferFrames * MaxImageSize; }
        }

        // ---------------- buffer reads ----------------

        public int Boundaries(ref long _Upper, ref long _Lower, ref bool _Wrapped)
        {
            lock (m_Lock)
            {
                if (m_Buffer.Count == 0)
                    return (int)enumRetCodes.DoesNotExistInBuffer;
                _Upper = (long)m_Buffer.Last.Value.Timestamp;
                _Lower = (long)m_Buffer.First.Value.Timestamp;
                _Wrapped = m_Wrapped;
                return (int)enumRetCodes.Success;
            }
        }

        public Frame Newest
        {
            get { lock (m_Lock) return m_Buffer.Count > 0 ? m_Buffer.Last.Value : null; }
        }

        /// <summary>Up to _Count frames from frame _Id on, fewer at the newest frame.</summary>
        public List<Frame> FramesFrom(long _Id, int _Count)
        {
            lock (m_Lock)
                return m_Buffer.SkipWhile(f => f.Id < _Id).TakeWhile(f => f.Id < _Id + _Count).ToList();
        }

        public long LowerId
        {
            get { lock (m_Lock) return m_Buffer.Count > 0 ? m_Buffer.First.Value.Id : -1; }
        }

        public bool Holds(long _Id)
        {
            lock (m_Lock)
                return m_Buffer.Count > 0 && _Id >= m_Buffer.First.Value.Id && _Id <= m_Buffer.Last.Value.Id;
        }

        /// <summary>The newest frame taken at or before _Time; a time before the oldest frame gives the oldest.</summary>
        public Frame FrameForTime(long _Time)
        {
            lock (m_Lock)
            {
                if (m_Buffer.Count == 0)
                    return null;
                return m_Buffer.LastOrDefault(f => (long)f.Timestamp <= _Time) ?? m_Buffer.First.Value;
            }
        }

        public static Variant Image2020(Guid _SourceId, Frame _Frame)
        {
            Variant vImage = new Variant();
            vImage.ArrayAddField((int)enumImageIDs.ID_Image2020);
            vImage.ArrayAddField((uint)_SourceId.GetHashCode());
            vImage.ArrayAddField((uint)_Frame.Pixels.Length);
            vImage.ArrayAddField(_Frame.Timestamp);
            vImage.ArrayAddField((uint)enumPixelFormat.MONO8);
            vImage.ArrayAddField((uint)_Frame.Width);
            vImage.ArrayAddField((uint)_Frame.Height);
            vImage.ArrayAddField((uint)_Frame.OffsetX);
            vImage.ArrayAddField((uint)_Frame.OffsetY);
            vImage.ArrayAddField((uint)0);
            vImage.ArrayAddField((uint)_Frame.FrameRate);
            vImage.ArrayAddField((uint)_Frame.ShutterRate);
            vImage.ArrayAddField(_Frame.Pixels);
            return vImage;
        }

        /// <summary>The frames as a MultiBufferImage2020, as the device's buffer sends them.</summary>
        public byte[] MultiBufferImage(IEnumerable<Frame> _Frames)
        {
            Variant vMulti = new Variant();
            vMulti.ArrayAddField((int)enumImageIDs.ID_MultiBufferImage2020);
            foreach (Frame frame in _Frames)
            {
                Variant vBuffer = new Variant();
                vBuffer.ArrayAddField((int)enumImageIDs.ID_BufferImage2020);
                vBuffer.ArrayAddField((int)enumRetCodes.Success);
                vBuffer.ArrayAddField(frame.Id);
                vBuffer.ArrayAddField(Image2020(Id, frame));
                vMulti.ArrayAddField(vBuffer);
            }
            return vMulti.ToByteArray();
        }

        public int BufferSize(long _BeginId, long _EndId, out ulong _Bytes, out uint _Images)
        {
            _Bytes = 0;
            _Images = 0;
            lock (m_Lock)
            {
                if (_BeginId > _EndId || !Holds(_BeginId) || !Holds(_EndId))
                    return (int)enumRetCodes.DoesNotExistInBuffer;
                foreach (Frame f in m_Buffer.Where(f => f.Id >= _BeginId && f.Id <= _EndId))
                {
                    _Bytes += (ulong)f.Pixels.Length;
                    _Images++;
                }
            }
            return (int)enumRetCodes.Success;
        }

        // ---------------- settings ----------------

        public void ShutterRateChange(int _ShutterRate)
        {
            ShutterRate = _ShutterRate;
            m_Engine.PostEvent(102, new NE_ShutterRateChange(m_Engine.Id, Id, ShutterRate).ToByteArray());
        }

        public int FixedFrameRateChange(int _FixedFrameRate)
        {
            // 0 asks for the highest rate the camera has.
            int rate = _FixedFrameRate == 0 ? FixedFrameRates.Max() : _FixedFrameRate;
            if (!FixedFrameRates.Contains(rate))
                return (int)enumRetCodes.Failure;
            FixedFrameRate = rate;
            m_Engine.PostEvent(104, new NE_FixedFrameRateChange(m_Engine.Id, Id, FixedFrameRate).ToByteArray());
            m_Engine.PostEvent(107, new NE_ApproxBufferDurationChange(m_Engine.Id, Id, ApproxBufferDuration).ToByteArray());
            m_Engine.PostEvent(142, new NE_EngineCombinedFrameRatesChange(m_Engine.Id, m_Engine.CombinedFrameRates, m_Engine.CombinedFrameRatesLimit).ToByteArray());
            return (int)enumRetCodes.Success;
        }

        public int GainChange(double _Gain)
        {
            if (_Gain < GainMin || _Gain > GainMax)
                return (int)enumRetCodes.Failure;
            Gain = _Gain;
            m_Engine.PostEvent(105, new NE_GainChange(m_Engine.Id, Id, Gain).ToByteArray());
            return (int)enumRetCodes.Success;
        }

        public int ImageQualityChange(int _ImageQuality)
        {
            if (_ImageQuality < ImageQualityMin || _ImageQuality > ImageQualityMax)
                return (int)enumRetCodes.Failure;
            ImageQuality = _ImageQuality;
            m_Engine.PostEvent(106, new NE_ImageQualityChange(m_Engine.Id, Id, ImageQuality).ToByteArray());
            return (int)enumRetCodes.Success;
        }

        private bool m_RegionValid(int _Width, int _Height, int _OffsetX, int _OffsetY)
        {
            return _Width >= WidthMin && _Height >= HeightMin && _OffsetX >= 0 && _OffsetY >= 0
                && _OffsetX + _Width <= WidthMax && _OffsetY + _Height <= HeightMax;
        }

        public int RegionOfInterestChange(int _Width, int _Height, int _OffsetX, int _OffsetY)
        {
            if (!m_RegionValid(_Width, _Height, _OffsetX, _OffsetY))
                return (int)enumRetCodes.Failure;
            lock (m_Lock)
            {
                Width = _Width;
                Height = _Height;
                OffsetX = _OffsetX;
                OffsetY = _OffsetY;
            }
            m_Engine.PostEvent(113, new NE_RegionOfInterestChange(m_Engine.Id, Id, Width, Height, OffsetX, OffsetY).ToByteArray());
            return (int)enumRetCodes.Success;
        }

        /// <summary>The frame rate a region allows: a smaller region reads out faster.</summary>
        public int RegionOfInterestEstimate(int _Width, int _Height, int _OffsetX, int _OffsetY, out int _FrameRate)
        {
            _FrameRate = 0;
            if (!m_RegionValid(_Width, _Height, _OffsetX, _OffsetY))
                return (int)enumRetCodes.Failure;
            _FrameRate = (int)Math.Min(1000, (long)FixedFrameRates.Max() * WidthMax * HeightMax / (_Width * _Height));
            m_Engine.PostEvent(137, new NE_RegionOfInterestEstimate(m_Engine.Id, Id, _Width, _Height, _OffsetX, _OffsetY, _FrameRate).ToByteArray());
            return (int)enumRetCodes.Success;
        }

        // ---------------- remote lens ----------------

        public enumRemoteLensMotorStatus LensMotorStatus(enumRemoteLensMotor _Motor)
        {
            int p = m_LensPosition[(int)_Motor];
            return p <= 0 ? enumRemoteLensMotorStatus.CounterClockWiseEnd : p >= LensMotorMax ? enumRemoteLensMotorStatus.ClockWiseEnd : enumRemoteLensMotorStatus.Free;
        }

        public const int LensMotorMax = 1000;

        public int LensMotorPosition(enumRemoteLensMotor _Motor)
        {
            return m_LensPosition[(int)_Motor];
        }

        /// <summary>Turns one lens motor a step (larger for a faster speed) and reports its status and position.</summary>
        public int LensAdjust(enumRemoteLensMotor _Motor, enumRemoteLensSpeed _Speed, enumRemoteLensDirection _Direction)
        {
            if (!RemoteLensEnabled)
                return (int)enumRetCodes.Failure;
            int m = (int)_Motor;
            m_Engine.PostEvent(101, new NE_RemoteLensMotorStatus(m_Engine.Id, Id, _Motor,
                _Direction == enumRemoteLensDirection.ClockWise ? enumRemoteLensMotorStatus.RunClockWise : enumRemoteLensMotorStatus.RunCounterClockWise).ToByteArray());
            int step = 10 * (int)_Speed * (_Direction == enumRemoteLensDirection.ClockWise ? 1 : -1);
            m_LensPosition[m] = Math.Max(0, Math.Min(LensMotorMax, m_LensPosition[m] + step));
            m_Engine.PostEvent(151, new NE_RemoteLensMotorPosition(m_Engine.Id, Id, _Motor, 0, LensMotorMax, m_LensPosition[m]).ToByteArray());
            m_Engine.PostEvent(101, new NE_RemoteLensMotorStatus(m_Engine.Id, Id, _Motor, LensMotorStatus(_Motor)).ToByteArray());
            return (int)enumRetCodes.Success;
        }

        // ---------------- clips ----------------

        /// <summary>
        /// Asks the device's clip archive to make a clip of this camera's frames between _Begin and
        /// _End; its ClipMaker reads them from this camera over the local connection.
        /// </summary>
        public int MakeClip(long _Begin, long _End, long _Marker, Guid _GroupId, Guid _FolderId)
        {
            int rc = (int)enumRetCodes.Failure;
            using (ConnectServiceClipArchive archive = new ConnectServiceClipArchive(false, 0.0))
            {
                if (archive.Connect() == enumWcfConnectionStatus.Connected)
                {
                    CMND_CLIP_ARCHIVE_REQ_MakeClip request = new CMND_CLIP_ARCHIVE_REQ_MakeClip(enumClipImageSource.Camera, Id,
                        m_Engine.ComputerName, IPAddress.Loopback, enumWcfConnectionType.NetTcp, m_Engine.HttpPort, m_Engine.NetTcpPort,
                        m_Engine.WcfTimeout, enumClipType.User, _Begin, _End, _Marker, enumMakeClipFlags.None, DisplayName, "",
                        _GroupId, "", _FolderId);
                    archive.Command(request.CommandId, request.ToByteArray(), ref rc);
                    archive.Disconnect();
                }
            }
            return rc;
        }
    }
}
