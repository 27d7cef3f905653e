/*
 * Camera reply message for a region-of-interest estimate, holding width, height, X and Y offsets
 * and a frame rate. It is converted to and from bytes through a ManagedVariant.Variant:
 * ToByteArray writes the id and then the five values, and m_FromByteArray reads them back by index
 * after checking that field 0 is 20.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.Camera
{
    public class CMND_CAMERA_REPLY_RegionOfInterestEstimate : ByteArrayBase
    {
        private Int32 m_Width;
        private Int32 m_Height;
        private Int32 m_OffsetX;
        private Int32 m_OffsetY;
        /// <summary>
        /// Sent as a plain Int32 in field 5, the last field of this message.
        /// </summary>
        private Int32 m_FrameRate;

        public CMND_CAMERA_REPLY_RegionOfInterestEstimate(Int32 _Width, Int32 _Height, Int32 _OffsetX, Int32 _OffsetY,
            Int32 _FrameRate)
        {
            // Id 20 is also used by CMND_CAMERA_REQ_RegionOfInterestEstimate, so the id check in
            // m_FromByteArray accepts bytes built by the request class too.
            m_ByteArrayId = (Int32)enumCameraCommands.RegionOfInterestEstimate;

            m_Width = _Width;
            m_Height = _Height;
            m_OffsetX = _OffsetX;
            m_OffsetY = _OffsetY;
            m_FrameRate = _FrameRate;
        }

        public CMND_CAMERA_REPLY_RegionOfInterestEstimate(Byte[] _Data)
        {
            // Set before parsing because m_FromByteArray compares field 0 against this value.
            m_ByteArrayId = (Int32)enumCameraCommands.RegionOfInterestEstimate;

            m_FromByteArray(_Data);
        }

        public Int32 Id
        {
            get { return (m_ByteArrayId); }
        }

        public Int32 Width
        {
            get { return (m_Width); }
        }

        public Int32 Height
        {
            get { return (m_Height); }
        }

        public Int32 OffsetX
        {
            get { return (m_OffsetX); }
        }

        public Int32 OffsetY
        {
            get { return (m_OffsetY); }
        }

        public Int32 FrameRate
        {
            get { return (m_FrameRate); }
        }

        public override string ToString()
        {
            return ("Camera Cmnd: Region Of Interest Get");
        }

        public override Byte[] ToByteArray()
        {
            ManagedVariant.Variant MsgContainer = new ManagedVariant.Variant();

            // Layout: 0 id, 1 width, 2 height, 3 offset X, 4 offset Y, 5 frame rate; the indexes
            // in m_FromByteArray must follow this order.
            MsgContainer.ArrayAddField(m_ByteArrayId);
            MsgContainer.ArrayAddField(m_Width);
            MsgContainer.ArrayAddField(m_Height);
            MsgContainer.ArrayAddField(m_OffsetX);
            MsgContainer.ArrayAddField(m_OffsetY);
            MsgContainer.ArrayAddField(m_FrameRate);

            return MsgContainer.ToByteArray();
        }
        protected override void m_FromByteArray(Byte[] _Data)
        {
            ManagedVariant.Variant MsgContainer = new ManagedVariant.Variant();

            MsgContainer.FromByteArray(_Data);
            // A first field other than 20 sends control to the ArgumentException below, and then
            // no values are assigned.
            Int32 Id = (Int32)MsgContainer.GetField(0);
            if (Id == m_ByteArrayId)
            {
                m_Width = (Int32)MsgContainer.GetField(1);
                m_Height = (Int32)MsgContainer.GetField(2);
                m_OffsetX = (Int32)MsgContainer.GetField(3);
                m_OffsetY = (Int32)MsgContainer.GetField(4);
                m_FrameRate = (Int32)MsgContainer.GetField(5);
            }
            else
                throw (new ArgumentException("Byte array is not compatible with this class"));
        }
    }
}
