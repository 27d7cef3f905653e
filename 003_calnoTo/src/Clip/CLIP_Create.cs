/*
 * Carries the metadata for creating a clip (file name and path, flags, image count, data size,
 * pixel format and maximum image dimensions) and converts it to and from a byte array through a
 * ManagedVariant Variant field list. One constructor takes the values directly, and the other
 * rebuilds them by calling m_FromByteArray. ToByteArray appends nine fields in a fixed order, and
 * m_FromByteArray reads them back by position 0 to 8, so the two methods must change together.
 */
using System;
using ManagedVariant;
using _calnoTo.Images;

namespace _calnoTo.Clip
{
    public class CLIP_Create
    {
        private string m_FileName;
        private string m_FilePath;
        private enumClipFlags m_Flags;
        private uint m_ImageCount;
        private ulong m_DataSize;
        private enumPixelFormat m_PixelType;
        private int m_MaxWidth;
        private int m_MaxHeight;
        private uint m_MaxImageSize;

        public CLIP_Create(string _FileName, string _FilePath, enumClipFlags _Flags,
            uint _ImageCount, ulong _DataSize, enumPixelFormat _PixelType,
            int _MaxWidth, int _MaxHeight, uint MaxImageSize)
        {
            m_FileName = _FileName;
            m_FilePath = _FilePath;
            m_Flags = _Flags;
            m_ImageCount = _ImageCount;
            m_DataSize = _DataSize;
            m_PixelType = _PixelType;
            m_MaxWidth = _MaxWidth;
            m_MaxHeight = _MaxHeight;
            m_MaxImageSize = MaxImageSize;
        }

        /// <summary>
        /// Relies on _Data having been produced by ToByteArray, since every field is read back by
        /// position.
        /// </summary>
        public CLIP_Create(byte[] _Data)
        {
            this.m_FromByteArray(_Data);
        }

        public string FileName
        {
            get
            {
                return m_FileName;
            }
        }

        public string FilePath
        {
            get
            {
                return m_FilePath;
            }
        }

        public enumClipFlags Flags
        {
            get
            {
                return m_Flags;
            }
        }

        public uint ImageCount
        {
            get
            {
                return m_ImageCount;
            }
        }

        public ulong DataSize
        {
            get
            {
                return m_DataSize;
            }
        }

        public enumPixelFormat PixelType
        {
            get
            {
                return m_PixelType;
            }
        }

        public int MaxWidth
        {
            get
            {
                return m_MaxWidth;
            }
        }

        public int MaxHeight
        {
            get
            {
                return m_MaxHeight;
            }
        }

        public uint MaxImageSize
        {
            get
            {
                return m_MaxImageSize;
            }
        }

        /// <summary>
        /// The field order here defines the byte layout, running from FileName at index 0 to
        /// MaxImageSize at index 8. Both enums are written as int values.
        /// </summary>
        public byte[] ToByteArray()
        {
            Variant vArray = new Variant();

            vArray.ArrayAddField(m_FileName);
            vArray.ArrayAddField(m_FilePath);
            vArray.ArrayAddField((int)m_Flags);
            vArray.ArrayAddField(m_ImageCount);
            vArray.ArrayAddField(m_DataSize);
            vArray.ArrayAddField((int)m_PixelType);
            vArray.ArrayAddField(m_MaxWidth);
            vArray.ArrayAddField(m_MaxHeight);
            vArray.ArrayAddField(m_MaxImageSize);

            return vArray.ToByteArray();
        }

        /// <summary>
        /// Reads fields by index in the same order ToByteArray wrote them, and each cast must match
        /// the type written at that index. For example, index 3 is read as uint because
        /// m_ImageCount was added as a uint.
        /// </summary>
        protected void m_FromByteArray(byte[] _Data)
        {
            Variant vArray = new Variant();

            vArray.FromByteArray(_Data);
            m_FileName = (string)vArray.GetField(0);
            m_FilePath = (string)vArray.GetField(1);
            // The stored int is cast back to the enum, and the cast accepts values that match no
            // defined member without complaint.
            m_Flags = (enumClipFlags)((int)vArray.GetField(2));
            m_ImageCount = (uint)vArray.GetField(3);
            m_DataSize = (ulong)vArray.GetField(4);
            m_PixelType = (enumPixelFormat)((int)vArray.GetField(5));
            m_MaxWidth = (int)vArray.GetField(6);
            m_MaxHeight = (int)vArray.GetField(7);
            m_MaxImageSize = (uint)vArray.GetField(8);
        }
    }
}
