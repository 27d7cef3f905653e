/*
 * Carries the metadata for uploading a new clip. It holds the same nine leading fields as
 * CLIP_Create at the same positions, followed by type, marker time, location and comment text,
 * group and folder identifiers, a new-clip flag and a default image as raw bytes. Values enter
 * either through the full constructor or by decoding a byte array in m_FromByteArray, and they
 * leave through ToByteArray as an ordered ManagedVariant Variant field list. Writer and reader
 * share positional indexes 0 to 17, so adding or reordering a field means editing both methods in
 * step.
 */
using System;
using ManagedVariant;
using _calnoTo.Images;

namespace _calnoTo.Clip
{
    public class CLIP_UploadCreate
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

        private enumClipType m_Type;
        private Int64 m_MarkerTime;
        /// <summary>
        /// These string.Empty and Guid.Empty initialisers hold only until a constructor body runs.
        /// The value constructor assigns whatever is passed, null included, and the byte-array
        /// constructor overwrites them with decoded values.
        /// </summary>
        private string m_OriginalLocation = string.Empty;
        private string m_Comment = string.Empty;
        private Guid m_GroupId = Guid.Empty;
        private string m_GroupComment = string.Empty;
        private Guid m_FolderId = Guid.Empty;
        private bool m_New;
        /// <summary>
        /// The array reference passed in is stored and returned by DefaultImage as the same
        /// instance, so later changes to that array by a caller show through here.
        /// </summary>
        private byte[] m_DefaultImage;

        public CLIP_UploadCreate(string _FileName, string _FilePath, enumClipFlags _Flags,
            uint _ImageCount, ulong _DataSize, enumPixelFormat _PixelType,
            int _MaxWidth, int _MaxHeight, uint MaxImageSize, enumClipType _Type,
            Int64 _MarkerTime, string _OriginalLocation, string _Comment,
            System.Guid _GroupId, string _GroupComment, Guid _FolderId, bool _New,
            byte[] _DefaultImage)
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
            m_Type = _Type;
            m_MarkerTime = _MarkerTime;
            m_OriginalLocation = _OriginalLocation;
            m_Comment = _Comment;
            m_GroupId = _GroupId;
            m_GroupComment = _GroupComment;
            m_FolderId = _FolderId;
            m_New = _New;
            m_DefaultImage = _DefaultImage;
        }

        /// <summary>
        /// Populates every field from _Data and expects the 18-field layout produced by
        /// ToByteArray.
        /// </summary>
        public CLIP_UploadCreate(byte[] _Data)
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

        public enumClipType Type
        {
            get
            {
                return m_Type;
            }
        }
        public Int64 MarkerTime
        {
            get
            {
                return m_MarkerTime;
            }
        }
        public string OriginalLocation
        {
            get
            {
                return m_OriginalLocation;
            }
        }
        public string Comment
        {
            get
            {
                return m_Comment;
            }
        }
        public System.Guid GroupId
        {
            get
            {
                return m_GroupId;
            }
        }
        public string GroupComment
        {
            get
            {
                return m_GroupComment;
            }
        }
        public Guid FolderId
        {
            get
            {
                return m_FolderId;
            }
        }
        public bool New
        {
            get
            {
                return m_New;
            }
        }
        public byte[] DefaultImage
        {
            get
            {
                return m_DefaultImage;
            }
        }

        /// <summary>
        /// Fields 0 to 8 repeat the CLIP_Create layout, and fields 9 to 17 hold the upload-specific
        /// values that follow.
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
            // The clip type is stored as its int value, like Flags and PixelType above.
            vArray.ArrayAddField((int)m_Type);
            vArray.ArrayAddField(m_MarkerTime);
            vArray.ArrayAddField(m_OriginalLocation);
            vArray.ArrayAddField(m_Comment);
            // Guids are written as text in Guid.ToString's default hyphenated form, which new
            // Guid(string) in m_FromByteArray parses back to the same value. The same applies to
            // m_FolderId at index 15.
            vArray.ArrayAddField(m_GroupId.ToString());
            vArray.ArrayAddField(m_GroupComment);
            vArray.ArrayAddField(m_FolderId.ToString());
            // The bool travels as text: true becomes "True", which Convert.ToBoolean turns back
            // into true when index 16 is read.
            vArray.ArrayAddField(m_New.ToString());
            // The image bytes go in as a byte array field and are read back at index 17 with a
            // byte[] cast.
            vArray.ArrayAddField(m_DefaultImage);

            return vArray.ToByteArray();
        }

        /// <summary>
        /// Reads by fixed index, so it relies on _Data holding all 18 fields that ToByteArray
        /// writes, each of the type written at its position.
        /// </summary>
        protected void m_FromByteArray(byte[] _Data)
        {
            Variant vArray = new Variant();

            vArray.FromByteArray(_Data);
            m_FileName = (string)vArray.GetField(0);
            m_FilePath = (string)vArray.GetField(1);
            m_Flags = (enumClipFlags)((int)vArray.GetField(2));
            m_ImageCount = (uint)vArray.GetField(3);
            m_DataSize = (ulong)vArray.GetField(4);
            m_PixelType = (enumPixelFormat)((int)vArray.GetField(5));
            m_MaxWidth = (int)vArray.GetField(6);
            m_MaxHeight = (int)vArray.GetField(7);
            m_MaxImageSize = (uint)vArray.GetField(8);

            m_Type = (enumClipType)((int)vArray.GetField(9));
            // Read as Int64 to match the 64-bit value that ToByteArray added at index 10.
            m_MarkerTime = (Int64)vArray.GetField(10);
            m_OriginalLocation = (string)vArray.GetField(11);
            m_Comment = (string)vArray.GetField(12);
            // new Guid throws FormatException if the text at index 13 is not a valid Guid string,
            // and the same holds for index 15 below.
            m_GroupId = new Guid((string)(vArray.GetField(13)));
            m_GroupComment = (string)vArray.GetField(14);
            m_FolderId = new Guid((string)(vArray.GetField(15)));
            // Convert.ToBoolean accepts "True" or "False" in any letter case, and any other
            // non-null text throws FormatException.
            m_New = System.Convert.ToBoolean((string)(vArray.GetField(16)));
            m_DefaultImage = (byte[])(vArray.GetField(17));

        }
    }
}
