// Stands in for the camera engine device's camera service (the velvaLixera contracts, NetTcp,
// WsHttp and NamedPipes, as 018's clients declare them). A session is bound to one camera by
// I_Initialize; commands answer with 003's CMND_CAMERA_REPLY_* classes; live images and boundaries
// are polled, and pushed through the duplex callback while started.
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using WcfConnectionLib.ServiceCameraNamedPipes;
using WcfConnectionLib.ServiceCameraNetTcp;
using WcfConnectionLib.ServiceCameraWsHttp;
using _calnoTo.Camera;
using _calnoTo.CommonImageSource;
using _calnoTo.Engine;
using _calnoTo.Images;
using _calnoTo.ReturnCodes;

namespace EngineStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ServiceCamera : IServicevelvaLixeraNetTcp, IServicevelvaLixeraWsHttp, IServicevelvaLixeraNamedPipes
    {
        private CameraDevice m_Camera;
        private Action<byte[]> m_OnLiveImage;
        private Action<long, long, bool> m_OnBoundaries;
        private Timer m_LiveTimer;
        private Timer m_BoundariesTimer;

        public int I_ConnectionStatus()
        {
            return 0;
        }

        public int I_Initialize(Guid _Id)
        {
            m_Camera = EngineDevice.Instance.Camera(_Id);
            if (m_Camera == null)
                return (int)enumRetCodes.Failure;

            OperationContext context = OperationContext.Current;
            string contract = context.EndpointDispatcher.ContractName;
            if (contract == "IServicevelvaLixeraNetTcp")
            {
                IServicevelvaLixeraNetTcpCallback cb = context.GetCallbackChannel<IServicevelvaLixeraNetTcpCallback>();
                m_OnLiveImage = cb.I_OnEventLiveImage;
                m_OnBoundaries = cb.I_OnEventBoundaries;
            }
            else if (contract == "IServicevelvaLixeraNamedPipes")
            {
                IServicevelvaLixeraNamedPipesCallback cb = context.GetCallbackChannel<IServicevelvaLixeraNamedPipesCallback>();
                m_OnLiveImage = cb.I_OnEventLiveImage;
                m_OnBoundaries = cb.I_OnEventBoundaries;
            }
            EventHandler ended = (s, e) => m_TimersStop();
            context.Channel.Closed += ended;
            context.Channel.Faulted += ended;
            return (int)enumRetCodes.Success;
        }

        public byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode)
        {
            _RetCode = (int)enumRetCodes.Failure;
            CameraDevice c = m_Camera;
            if (c == null)
                return null;
            byte[] reply = null;
            int rc = (int)enumRetCodes.Success;
            switch ((enumCameraCommands)_CommandId)
            {
                case enumCameraCommands.IdGet: reply = new CMND_CAMERA_REPLY_IdGet(c.Id).ToByteArray(); break;
                case enumCameraCommands.DisplayNameGet: reply = new CMND_CAMERA_REPLY_DisplayNameGet(c.DisplayName).ToByteArray(); break;
                case enumCameraCommands.RemoteLensStatusGet:
                    reply = new CMND_CAMERA_REPLY_RemoteLensStatusGet(c.RemoteLensEnabled ? enumRemoteLensEnable.Enabled : enumRemoteLensEnable.Disabled,
                        c.RemoteLensEnabled ? enumRemoteLensDeviceStatus.Ready : enumRemoteLensDeviceStatus.NotReady,
                        c.LensMotorStatus(enumRemoteLensMotor.Iris), c.LensMotorStatus(enumRemoteLensMotor.Focus), c.LensMotorStatus(enumRemoteLensMotor.Zoom)).ToByteArray();
                    break;
                case enumCameraCommands.RemoteLensInfoGet:
                    reply = new CMND_CAMERA_REPLY_RemoteLensInfoGet(enumRemoteLensManufacturer.Panasonic, (int)enumRemoteLensPanasonicModel.Lumix_G_Vario_14_42,
                        "1.0", "1.0", EngineDevice.Instance.Version.ToString(), true).ToByteArray();
                    break;
                case enumCameraCommands.RemoteLensAdjustment:
                    {
                        CMND_CAMERA_REQ_RemoteLensAdjustment req = new CMND_CAMERA_REQ_RemoteLensAdjustment(_CommandRequest);
                        rc = c.LensAdjust(req.Motor, req.Speed, req.Direction);
                    }
                    break;
                case enumCameraCommands.RemoteLensMotorPosition:
                    {
                        CMND_CAMERA_REQ_RemoteLensMotorPositionGet req = new CMND_CAMERA_REQ_RemoteLensMotorPositionGet(_CommandRequest);
                        reply = new CMND_CAMERA_REPLY_RemoteLensMotorPositionGet(req.Motor, 0, CameraDevice.LensMotorMax, c.LensMotorPosition(req.Motor)).ToByteArray();
                    }
                    break;
                case enumCameraCommands.ShutterRatesGet: reply = new CMND_CAMERA_REPLY_ShutterRatesGet(c.ShutterRates).ToByteArray(); break;
                case enumCameraCommands.ShutterRateGet: reply = new CMND_CAMERA_REPLY_ShutterRateGet(c.ShutterRateMin, c.ShutterRate).ToByteArray(); break;
                case enumCameraCommands.ShutterRateChange:
                    {
                        int rate = new CMND_CAMERA_REQ_ShutterRateChange(_CommandRequest).ShutterRate;
                        if (rate < c.ShutterRateMin || rate > c.ShutterRates.Max())
                            rc = (int)enumRetCodes.Failure;
                        else
                            c.ShutterRateChange(rate);
                    }
                    break;
                case enumCameraCommands.FixedFrameRatesGet: reply = new CMND_CAMERA_REPLY_FixedFrameRatesGet(c.FixedFrameRates).ToByteArray(); break;
                case enumCameraCommands.FixedFrameRateGet: reply = new CMND_CAMERA_REPLY_FixedFrameRateGet(c.FixedFrameRate).ToByteArray(); break;
                case enumCameraCommands.FixedFrameRateChange: rc = c.FixedFrameRateChange(new CMND_CAMERA_REQ_FixedFrameRateChange(_CommandRequest).FixedFrameRate); break;
                case enumCameraCommands.GainGet: reply = new CMND_CAMERA_REPLY_GainGet(c.GainMin, c.GainMax, c.GainInc, c.Gain).ToByteArray(); break;
                case enumCameraCommands.GainChange: rc = c.GainChange(new CMND_CAMERA_REQ_GainChange(_CommandRequest).Gain); break;
                case enumCameraCommands.ImageQualityGet:
                    reply = new CMND_CAMERA_REPLY_ImageQualityGet(c.ImageQualityMin, c.ImageQualityMax, c.ImageQualityInc, c.ImageQuality).ToByteArray();
                    break;
                case enumCameraCommands.ImageQualityChange: rc = c.ImageQualityChange(new CMND_CAMERA_REQ_ImageQualityChange(_CommandRequest).ImageQuality); break;
                case enumCameraCommands.ApproxBufferDurationGet: reply = new CMND_CAMERA_REPLY_ApproxBufferDurationGet(c.ApproxBufferDuration).ToByteArray(); break;
                case enumCameraCommands.MakeClip:
                    {
                        CMND_CAMERA_REQ_MakeClip req = new CMND_CAMERA_REQ_MakeClip(_CommandRequest);
                        rc = c.MakeClip(req.BeginTime, req.EndTime, req.MarkerTime, req.GroupId, req.FolderId);
                    }
                    break;
                case enumCameraCommands.RegionOfInterestChange:
                    {
                        CMND_CAMERA_REQ_RegionOfInterestChange req = new CMND_CAMERA_REQ_RegionOfInterestChange(_CommandRequest);
                        rc = c.RegionOfInterestChange(req.Width, req.Height, req.OffsetX, req.OffsetY);
                    }
                    break;
                case enumCameraCommands.RegionOfInterestGet: reply = new CMND_CAMERA_REPLY_RegionOfInterestGet(c.Width, c.Height, c.OffsetX, c.OffsetY).ToByteArray(); break;
                case enumCameraCommands.RegionOfInterestEstimate:
                    {
                        CMND_CAMERA_REQ_RegionOfInterestEstimate req = new CMND_CAMERA_REQ_RegionOfInterestEstimate(_CommandRequest);
                        int frameRate;
                        rc = c.RegionOfInterestEstimate(req.Width, req.Height, req.OffsetX, req.OffsetY, out frameRate);
                        reply = new CMND_CAMERA_REPLY_RegionOfInterestEstimate(req.Width, req.Height, req.OffsetX, req.OffsetY, frameRate).ToByteArray();
                    }
                    break;
                case enumCameraCommands.DimensionsGet:
                    reply = new CMND_CAMERA_REPLY_DimensionsGet(c.Width, c.Height, c.OffsetX, c.OffsetY, c.WidthMax, c.HeightMax, c.WidthMin, c.HeightMin, enumROIEnable.Enabled).ToByteArray();
                    break;
                case enumCameraCommands.AccessStatusGet: reply = new CMND_CAMERA_REPLY_AccessStatusGet(enumCameraAccessStatus.Accessible).ToByteArray(); break;
                case enumCameraCommands.FpgaPropertiesGet: reply = new CMND_CAMERA_REPLY_FpgaPropertiesGet(1, 0, enumCameraType.DetachedUncompressed).ToByteArray(); break;
                case enumCameraCommands.ImageSensorType: reply = new CMND_CAMERA_REPLY_ImageSensorTypeGet(enumImageSensorType.LupaMono).ToByteArray(); break;
                case enumCameraCommands.CaptureStateGet: reply = new CMND_CAMERA_REPLY_CaptureStateGet(enumCaptureState.Online).ToByteArray(); break;
                case enumCameraCommands.DataPathStateGet: reply = new CMND_CAMERA_REPLY_DataPathStateGet(enumCameraDataPathState.Started).ToByteArray(); break;
                case enumCameraCommands.PixelTypeGet: reply = new CMND_CAMERA_REPLY_PixelTypeGet(enumPixelFormat.MONO8).ToByteArray(); break;
                case enumCameraCommands.MaxWidthGet: reply = new CMND_CAMERA_REPLY_MaxWidthGet(c.WidthMax).ToByteArray(); break;
                case enumCameraCommands.MaxHeightGet: reply = new CMND_CAMERA_REPLY_MaxHeightGet(c.HeightMax).ToByteArray(); break;
                case enumCameraCommands.MaxImageSizeGet: reply = new CMND_CAMERA_REPLY_MaxImageSizeGet(c.MaxImageSize).ToByteArray(); break;
                case enumCameraCommands.BufferSizeByIdGet:
                    {
                        CMND_CAMERA_REQ_BufferSizeById req = new CMND_CAMERA_REQ_BufferSizeById(_CommandRequest);
                        ulong bytes;
                        uint images;
                        rc = c.BufferSize(req.BeginImageId, req.EndImageId, out bytes, out images);
                        reply = new CMND_CAMERA_REPLY_BufferSizeById(bytes, images).ToByteArray();
                    }
                    break;
                case enumCameraCommands.BufferSizeByTimeGet:
                    {
                        CMND_CAMERA_REQ_BufferSizeByTime req = new CMND_CAMERA_REQ_BufferSizeByTime(_CommandRequest);
                        CameraDevice.Frame begin = c.FrameForTime(req.BeginImageTime), end = c.FrameForTime(req.EndImageTime);
                        ulong bytes = 0;
                        uint images = 0;
                        rc = begin == null ? (int)enumRetCodes.DoesNotExistInBuffer : c.BufferSize(begin.Id, end.Id, out bytes, out images);
                        reply = new CMND_CAMERA_REPLY_BufferSizeByTime(bytes, images).ToByteArray();
                    }
                    break;
                case enumCameraCommands.ImageIdForTime:
                    {
                        CMND_CAMERA_REQ_ImageIdForTime req = new CMND_CAMERA_REQ_ImageIdForTime(_CommandRequest);
                        CameraDevice.Frame frame = c.FrameForTime(req.Time);
                        rc = frame == null ? (int)enumRetCodes.DoesNotExistInBuffer : (int)enumRetCodes.Success;
                        reply = new CMND_CAMERA_REPLY_ImageIdForTime(frame == null ? 0 : frame.Id).ToByteArray();
                    }
                    break;
                default:
                    rc = (int)enumRetCodes.InvalidCommandId;
                    break;
            }
            _RetCode = rc;
            return rc == (int)enumRetCodes.Success ? reply : null;
        }

        public byte[] I_LiveImageRequest(ref int _RetCode)
        {
            CameraDevice.Frame frame = m_Camera == null ? null : m_Camera.Newest;
            _RetCode = frame == null ? (int)enumRetCodes.DoesNotExistInBuffer : (int)enumRetCodes.Success;
            return frame == null ? null : CameraDevice.Image2020(m_Camera.Id, frame).ToByteArray();
        }

        public void I_LiveImageStart(int _LiveFrameRate, ref int _RetCode)
        {
            _RetCode = (int)enumRetCodes.Failure;
            if (m_Camera == null)
                return;
            int period = 1000 / Math.Max(1, Math.Min(_LiveFrameRate, m_Camera.FixedFrameRate));
            if (m_OnLiveImage != null)
            {
                Timer old = Interlocked.Exchange(ref m_LiveTimer, new Timer(s => m_Push(() =>
                {
                    CameraDevice.Frame frame = m_Camera.Newest;
                    if (frame != null)
                        m_OnLiveImage(CameraDevice.Image2020(m_Camera.Id, frame).ToByteArray());
                }), null, 0, period));
                if (old != null) old.Dispose();
            }
            _RetCode = (int)enumRetCodes.Success;
        }

        public void I_LiveImageStop()
        {
            Timer old = Interlocked.Exchange(ref m_LiveTimer, null);
            if (old != null) old.Dispose();
        }

        public void I_BoundariesRequest(ref long _BoundaryUpper, ref long _BoundaryLower, ref bool _BoundaryWrapped, ref int _RetCode)
        {
            _RetCode = m_Camera == null ? (int)enumRetCodes.Failure : m_Camera.Boundaries(ref _BoundaryUpper, ref _BoundaryLower, ref _BoundaryWrapped);
        }

        public void I_BoundariesStart(ref int _RetCode)
        {
            _RetCode = (int)enumRetCodes.Failure;
            if (m_Camera == null)
                return;
            if (m_OnBoundaries != null)
            {
                Timer old = Interlocked.Exchange(ref m_BoundariesTimer, new Timer(s => m_Push(() =>
                {
                    long upper = 0, lower = 0;
                    bool wrapped = false;
                    if (m_Camera.Boundaries(ref upper, ref lower, ref wrapped) == (int)enumRetCodes.Success)
                        m_OnBoundaries(upper, lower, wrapped);
                }), null, 0, 1000));
                if (old != null) old.Dispose();
            }
            _RetCode = (int)enumRetCodes.Success;
        }

        public void I_BoundariesStop(ref int _RetCode)
        {
            Timer old = Interlocked.Exchange(ref m_BoundariesTimer, null);
            if (old != null) old.Dispose();
            _RetCode = (int)enumRetCodes.Success;
        }

        /// <summary>Images from frame _PrevImageId + _Offset on.</summary>
        public byte[] I_ImageByOffset(int _Offset, int _NumImages, long _PrevImageId, ref int _RetCode)
        {
            return m_Images(_PrevImageId + _Offset, _NumImages, ref _RetCode);
        }

        public byte[] I_ImageByTime(long _TimeStamp, long _PrevImageId, ref int _RetCode)
        {
            CameraDevice.Frame frame = m_Camera == null ? null : m_Camera.FrameForTime(_TimeStamp);
            return m_Images(frame == null ? -1 : frame.Id, 1, ref _RetCode);
        }

        public byte[] I_ImageUpper(ref int _RetCode)
        {
            CameraDevice.Frame frame = m_Camera == null ? null : m_Camera.Newest;
            return m_Images(frame == null ? -1 : frame.Id, 1, ref _RetCode);
        }

        /// <summary>Images from the oldest frame + _Offset on.</summary>
        public byte[] I_ImageLower(int _Offset, int _NumImages, ref int _RetCode)
        {
            long lower = m_Camera == null ? -1 : m_Camera.LowerId;
            return m_Images(lower < 0 ? -1 : lower + _Offset, _NumImages, ref _RetCode);
        }

        private byte[] m_Images(long _FirstId, int _NumImages, ref int _RetCode)
        {
            if (m_Camera == null || _FirstId < 0 || !m_Camera.Holds(_FirstId))
            {
                _RetCode = (int)enumRetCodes.DoesNotExistInBuffer;
                return null;
            }
            _RetCode = (int)enumRetCodes.Success;
            return m_Camera.MultiBufferImage(m_Camera.FramesFrom(_FirstId, Math.Max(1, _NumImages)));
        }

        /// <summary>A push that fails means the client is gone: both pushes stop.</summary>
        private void m_Push(Action _Push)
        {
            try
            {
                _Push();
            }
            catch (Exception)
            {
                m_TimersStop();
            }
        }

        private void m_TimersStop()
        {
            I_LiveImageStop();
            int rc = 0;
            I_BoundariesStop(ref rc);
        }
    }
}
