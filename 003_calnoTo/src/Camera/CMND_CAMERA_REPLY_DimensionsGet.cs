/*
 * Camera reply message carrying the current image width, height and offsets, the maximum and
 * minimum width and height, and an ROI enable flag, converted to and from bytes through a
 * ManagedVariant.Variant. One constructor takes the values for sending, and ToByteArray writes the
 * id followed by nine Int32 fields. The other constructor takes received bytes and hands them to
 * m_FromByteArray, which reads the same fields back by index. It throws when the first field is
 * not 21, the DimensionsGet id.
 */
using System;
using ManagedVariant;
using _calnoTo.ByteArrayBaseClass;

namespace _calnoTo.Camera
{
    public class CMND_CAMERA_REPLY_DimensionsGet : ByteArrayBase
    {
        private Int32 m_Width;
        private Int32 m_Height;
        private Int32 m_OffsetX;
        private Int32 m_OffsetY;
        private Int32 m_WidthMax;
        private Int32 m_HeightMax;
        private Int32 m_WidthMin;
        private Int32 m_HeightMin;
        /// <summary>
        /// Kept as an enum but sent as an Int32 in field 9; the cast back from Int32 does not check
        /// that the number is a defined member.
        /// </summary>
        private enumROIEnable m_ROIEnable;

        public CMND_CAMERA_REPLY_DimensionsGet(Int32 _Width, Int32 _Height, Int32 _OffsetX, Int32 _OffsetY,
                                            Int32 _WidthMax, Int32 _HeightMax,
                                            Int32 _WidthMin, Int32 _HeightMin,
                                            enumROIEnable _ROIEnable)
        {
            // ToByteArray writes the inherited id as field 0, so it is set here even though no
            // field is parsed.
            m_ByteArrayId = (Int32)enumCameraCommands.DimensionsGet;

            m_Width = _Width;
            m_Height = _Height;
            m_OffsetX = _OffsetX;
            m_OffsetY = _OffsetY;
            m_WidthMax = _WidthMax;
            m_HeightMax = _HeightMax;
            m_WidthMin = _WidthMin;
            m_HeightMin = _HeightMin;
            m_ROIEnable = _ROIEnable;
        }

        public CMND_CAMERA_REPLY_DimensionsGet(Byte[] _Data)
        {
            // Must come before the call below, because m_FromByteArray compares field 0 of the
            // data with this value; if that method throws, the constructor throws and no object is
            // produced.
            m_ByteArrayId = (Int32)enumCameraCommands.DimensionsGet;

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

        public Int32 WidthMax
        {
            get { return (m_WidthMax); }
        }

        public Int32 HeightMax
        {
            get { return (m_HeightMax); }
        }

        public Int32 WidthMin
        {
            get { return (m_WidthMin); }
        }

        public Int32 HeightMin
        {
            get { return (m_HeightMin); }
        }

        public enumROIEnable ROIEnable
        {
            get { return (m_ROIEnable); }
        }

        public override string ToString()
        {
            return ("Camera Cmnd: Region Of Interest Get");
        }

        public override Byte[] ToByteArray()
        {
            ManagedVariant.Variant MsgContainer = new ManagedVariant.Variant();

            // Field order is the wire layout: 0 id, 1 width, 2 height, 3 offset X, 4 offset Y, 5
            // width max, 6 height max, 7 width min, 8 height min, 9 ROI enable. m_FromByteArray
            // reads these same indexes, so adding or reordering a field means changing both
            // methods.
            MsgContainer.ArrayAddField(m_ByteArrayId);
            MsgContainer.ArrayAddField(m_Width);
            MsgContainer.ArrayAddField(m_Height);
            MsgContainer.ArrayAddField(m_OffsetX);
            MsgContainer.ArrayAddField(m_OffsetY);
            MsgContainer.ArrayAddField(m_WidthMax);
            MsgContainer.ArrayAddField(m_HeightMax);
            MsgContainer.ArrayAddField(m_WidthMin);
            MsgContainer.ArrayAddField(m_HeightMin);
            MsgContainer.ArrayAddField((Int32)m_ROIEnable);
            return MsgContainer.ToByteArray();
        }
        protected override void m_FromByteArray(Byte[] _Data)
        {
            ManagedVariant.Variant MsgContainer = new ManagedVariant.Variant();

            MsgContainer.FromByteArray(_Data);
            // Field 0 holds the message id. For example, bytes built by a RegionOfInterestGet
            // reply start with 19, fail this test against 21 and reach the ArgumentException
            // below.
            Int32 Id = (Int32)MsgContainer.GetField(0);
            if (Id == m_ByteArrayId)
            {
                m_Width = (Int32)MsgContainer.GetField(1);
                m_Height = (Int32)MsgContainer.GetField(2);
                m_OffsetX = (Int32)MsgContainer.GetField(3);
                m_OffsetY = (Int32)MsgContainer.GetField(4);
                m_WidthMax = (Int32)MsgContainer.GetField(5);
                m_HeightMax = (Int32)MsgContainer.GetField(6);
                m_WidthMin = (Int32)MsgContainer.GetField(7);
                m_HeightMin = (Int32)MsgContainer.GetField(8);
                // The field is first cast to Int32 and then to the enum, matching the Int32
                // written by ToByteArray.
                m_ROIEnable = (enumROIEnable)(Int32)MsgContainer.GetField(9);
            }
            else
                throw (new ArgumentException("Byte array is not compatible with this class"));
        }
    }
}
