/*
 * Camera reply message for the current region of interest: width, height and X and Y offsets, sent
 * as the id followed by four Int32 fields in a ManagedVariant.Variant. The value constructor
 * prepares a reply for ToByteArray. The byte constructor parses one through m_FromByteArray, which
 * accepts only data whose field 0 equals 19.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.Camera
{
    public class CMND_CAMERA_REPLY_RegionOfInterestGet : ByteArrayBase
    {
        private Int32 m_Width;
        private Int32 m_Height;
        private Int32 m_OffsetX;
        private Int32 m_OffsetY;

        public CMND_CAMERA_REPLY_RegionOfInterestGet(Int32 _Width, Int32 _Height, Int32 _OffsetX, Int32 _OffsetY)
        {
            // Id 19 (RegionOfInterestGet), written as field 0 by ToByteArray.
            m_ByteArrayId = (Int32)enumCameraCommands.RegionOfInterestGet;

            m_Width = _Width;
            m_Height = _Height;
            m_OffsetX = _OffsetX;
            m_OffsetY = _OffsetY;
        }

        public CMND_CAMERA_REPLY_RegionOfInterestGet(Byte[] _Data)
        {
            // Has to be assigned before m_FromByteArray runs, since that method tests field 0
            // against it.
            m_ByteArrayId = (Int32)enumCameraCommands.RegionOfInterestGet;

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

        public override string ToString()
        {
            return ("Camera Cmnd: Region Of Interest Get");
        }

        public override Byte[] ToByteArray()
        {
            ManagedVariant.Variant MsgContainer = new ManagedVariant.Variant();

            // Layout: 0 id, 1 width, 2 height, 3 offset X, 4 offset Y; m_FromByteArray reads
            // fields 1 to 4 in this same order.
            MsgContainer.ArrayAddField(m_ByteArrayId);
            MsgContainer.ArrayAddField(m_Width);
            MsgContainer.ArrayAddField(m_Height);
            MsgContainer.ArrayAddField(m_OffsetX);
            MsgContainer.ArrayAddField(m_OffsetY);
            return MsgContainer.ToByteArray();
        }
        protected override void m_FromByteArray(Byte[] _Data)
        {
            ManagedVariant.Variant MsgContainer = new ManagedVariant.Variant();

            MsgContainer.FromByteArray(_Data);
            // For example, data from a DimensionsGet reply carries 21 here, fails the test and
            // throws.
            Int32 Id = (Int32)MsgContainer.GetField(0);
            if (Id == m_ByteArrayId)
            {
                m_Width = (Int32)MsgContainer.GetField(1);
                m_Height = (Int32)MsgContainer.GetField(2);
                m_OffsetX = (Int32)MsgContainer.GetField(3);
                m_OffsetY = (Int32)MsgContainer.GetField(4);
            }
            else
                throw (new ArgumentException("Byte array is not compatible with this class"));
        }
    }
}
