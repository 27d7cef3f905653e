/*
 * Unpacks image messages from Variant data on three levels. Image2020 reads fields 1 to 11 as
 * header values and field 12 as raw pixel bytes. BufferImage2020 holds a return code in field 1,
 * and only when that code is Success does it read an image id from field 2 and a nested image
 * Variant from field 3. MultiBufferImage2020 treats every field after the id as a nested buffer
 * Variant and wraps each one in a BufferImage2020. Each class checks field 0 against its own id,
 * and Dispose only clears the held Variant.
 */
using System;
using System.Linq;
using ManagedVariant;
using _calnoTo.ReturnCodes;

namespace _calnoTo.Images
{
	public class Image2020 : System.IDisposable
	{
		protected int m_ByteArrayId;
		protected Variant m_vImage2020;

		uint m_SourceId;
		uint m_FrameSize;
		UInt64 m_Timestamp;
		uint m_PixelType;
		uint m_Width;
		uint m_Height;
		uint m_OffsetX;
		uint m_OffsetY;
		uint m_Flags;
		uint m_FrameRate;
		uint m_ShutterRate;
		byte[] m_Data;

		public Image2020()
		{
			m_vImage2020 = new Variant();
			m_ByteArrayId = (int)enumImageIDs.ID_Image2020;
		}
		public Image2020(byte[] _Data)
		{
			m_vImage2020 = new Variant();
			m_ByteArrayId = (int)enumImageIDs.ID_Image2020;
			this.FromByteArray(_Data);
		}
		/// <summary>
		/// This constructor does not check field 0, unlike FromByteArray; it reads fields 1 to 12
		/// straight away.
		/// </summary>
		public Image2020(Variant _vImage2020)
		{
			m_vImage2020 = _vImage2020;
			m_ByteArrayId = (int)enumImageIDs.ID_Image2020;
			m_ExtractValues();
		}
		public void Dispose()
		{
			this.Clear();
		}

		#region "Getters"
		public uint SourceId
		{
			get { return m_SourceId; }
		}
		public uint FrameSize
		{
			get { return m_FrameSize; }
		}
		public UInt64 Timestamp
		{
			get { return m_Timestamp; }
		}
		public uint PixelType
		{
			get { return m_PixelType; }
		}
		public uint Width
		{
			get { return m_Width; }
		}
		public uint Height
		{
			get { return m_Height; }
		}
		public uint OffsetX
		{
			get { return m_OffsetX; }
		}
		public uint OffsetY
		{
			get { return m_OffsetY; }
		}
		public uint Flags
		{
			get { return m_Flags; }
		}
		public uint FrameRate
		{
			get { return m_FrameRate; }
		}
		public uint ShutterRate
		{
			get { return m_ShutterRate; }
		}
		public byte[] Data
		{
			get { return m_Data; }
		}
		public bool IsEmpty
		{
			get { return m_vImage2020.IsEmpty(); }
		}
		#endregion

		#region "Methods - Public"
		public void FromByteArray(byte[] _Data)
		{
			// A null argument leaves the Variant and all extracted values unchanged and throws
			// nothing.
			if (_Data != null)
			{
				m_vImage2020.FromByteArray(_Data);
				int theId = (int)m_vImage2020.GetField(0);
				if (theId == m_ByteArrayId)
				{
					m_ExtractValues();
				}
				else
				{
					throw new System.ArgumentException("Byte array is not compatible with this class");
				}
			}
		}
		public void Clear()
		{
			// Only the Variant is emptied, so IsEmpty changes, but the extracted values and the
			// Data array keep their last contents.
			if (m_vImage2020 != null)
			{
				m_vImage2020.Clear();
			}
		}
		#endregion

		#region "Methods - private"
		/// <summary>
		/// Field index map: 1 source id, 2 frame size, 3 64-bit timestamp, 4 pixel type, 5 and 6
		/// width and height, 7 and 8 offsets, 9 flags, 10 frame rate, 11 shutter rate, 12 pixel
		/// bytes.
		/// </summary>
		private void m_ExtractValues()
		{
			if (m_vImage2020 != null)
			{
				m_SourceId = (uint)m_vImage2020.GetField(1);
				m_FrameSize = (uint)m_vImage2020.GetField(2);
				m_Timestamp = (UInt64)m_vImage2020.GetField(3);
				m_PixelType = (uint)m_vImage2020.GetField(4);
				m_Width = (uint)m_vImage2020.GetField(5);
				m_Height = (uint)m_vImage2020.GetField(6);
				m_OffsetX = (uint)m_vImage2020.GetField(7);
				m_OffsetY = (uint)m_vImage2020.GetField(8);
				m_Flags = (uint)m_vImage2020.GetField(9);
				m_FrameRate = (uint)m_vImage2020.GetField(10);
				m_ShutterRate = (uint)m_vImage2020.GetField(11);
				m_Data = (byte[])m_vImage2020.GetField(12);
			}
		}
		#endregion
	}

	public class BufferImage2020 : System.IDisposable
	{
		protected int m_ByteArrayId;
		protected Variant m_vBufferImage2020;

		/// <summary>
		/// Starts as Failure, so ImageId returns -1 and Image returns null until a Success code has
		/// been parsed.
		/// </summary>
		private enumRetCodes m_RetCode = enumRetCodes.Failure;

		public BufferImage2020()
		{
			m_vBufferImage2020 = new Variant();
			m_ByteArrayId = (int)enumImageIDs.ID_BufferImage2020;
		}
		public BufferImage2020(byte[] _Data)
		{
			m_vBufferImage2020 = new Variant();
			m_ByteArrayId = (int)enumImageIDs.ID_BufferImage2020;
			this.FromByteArray(_Data);
		}
		public BufferImage2020(Variant _vBufferImage2020)
		{
			m_vBufferImage2020 = _vBufferImage2020;
			m_ByteArrayId = (int)enumImageIDs.ID_BufferImage2020;

			// The id check runs against the passed Variant, because the multi-buffer parser hands
			// each nested field to this constructor.
			int theId = (int)m_vBufferImage2020.GetField(0);
			if (theId == m_ByteArrayId)
			{
				m_RetCode = (enumRetCodes)(int)m_vBufferImage2020.GetField(1);
			}
			else
			{
				throw new System.ArgumentException("Byte array is not compatible with this class");
			}
		}
		public void Dispose()
		{
			this.Clear();
		}

		#region "Getters"
		public enumRetCodes RetCode
		{
			get { return m_RetCode; }
		}
		public Int64 ImageId
		{
			get
			{
				Int64 theImageId = -1;
				if (m_RetCode == enumRetCodes.Success)
				{
					// This value is read on every access rather than cached, so it reflects the
					// Variant's current state, including after Clear.
					theImageId = (Int64)m_vBufferImage2020.GetField(2);
				}
				return theImageId;
			}
		}
		public Image2020 Image
		{
			get
			{
				Image2020 theImage = null;
				if (m_RetCode == enumRetCodes.Success)
				{
					// Each access builds a new Image2020 from field 3, so callers should keep the
					// result instead of reading the property repeatedly.
					theImage = new Image2020((Variant)m_vBufferImage2020.GetField(3));
				}
				return theImage;
			}
		}
		#endregion

		#region "Methods - Public"
		public void FromByteArray(byte[] _Data)
		{
			if (_Data != null)
			{
				m_vBufferImage2020.FromByteArray(_Data);
				int theId = (int)m_vBufferImage2020.GetField(0);
				if (theId == m_ByteArrayId)
				{
					m_RetCode = (enumRetCodes)(int)m_vBufferImage2020.GetField(1);
				}
				else
				{
					throw new System.ArgumentException("Byte array is not compatible with this class");
				}
			}
		}
		public void Clear()
		{
			if (m_vBufferImage2020 != null)
			{
				m_vBufferImage2020.Clear();
			}
		}
		#endregion
	}

	public class MultiBufferImage2020 : System.IDisposable
	{
		protected int m_ByteArrayId;
		protected Variant m_vMultiBufferImage2020;

		protected BufferImage2020[] m_BufferImage2020s;

		protected int m_DataSize;

		public MultiBufferImage2020()
		{
			m_vMultiBufferImage2020 = new Variant();
			m_ByteArrayId = (int)enumImageIDs.ID_MultiBufferImage2020;
		}
		public MultiBufferImage2020(byte[] _Data)
		{
			// DataSize records the raw input length in bytes; with a null argument, the LINQ
			// Count() call throws ArgumentNullException before FromByteArray's null check is
			// reached.
			m_DataSize = _Data.Count();
			m_vMultiBufferImage2020 = new Variant();
			m_ByteArrayId = (int)enumImageIDs.ID_MultiBufferImage2020;
			this.FromByteArray(_Data);
		}
		public void Dispose()
		{
			this.Clear();
		}

		#region "Getters"
		public BufferImage2020[] BufferImage2020s
		{
			get { return m_BufferImage2020s; }
		}
		public int DataSize
		{
			get { return m_DataSize; }
		}
		#endregion

		#region "Methods - Public"
		public void FromByteArray(byte[] _Data)
		{
			if (_Data != null)
			{
				m_vMultiBufferImage2020.FromByteArray(_Data);
				int theId = (int)m_vMultiBufferImage2020.GetField(0);
				m_vMultiBufferImage2020.GetField(1);
				if (theId == m_ByteArrayId)
				{
					// Field 0 is the id, so the count excludes it. For example, 4 fields produce 3
					// buffers, taken from fields 1, 2 and 3.
					int theNumFields = m_vMultiBufferImage2020.GetNumFields() - 1;
					m_BufferImage2020s = new BufferImage2020[theNumFields];
					for (int i = 0; i < theNumFields; i++)
					{
						// Each nested Variant must carry the BufferImage2020 id in its own field
						// 0, or that constructor throws and the whole parse fails.
						m_BufferImage2020s[i] = new BufferImage2020((Variant)m_vMultiBufferImage2020.GetField(i + 1));
					}
				}
				else
				{
					throw new System.ArgumentException("Byte array is not compatible with this class");
				}
			}
		}
		public void Clear()
		{
			if (m_vMultiBufferImage2020 != null)
			{
				m_vMultiBufferImage2020.Clear();
			}
		}
		#endregion
	}
}
