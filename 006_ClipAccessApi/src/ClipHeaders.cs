using System.Runtime.InteropServices;

namespace ClipAccessApi
{
	/// <summary>
	/// Master header at the start of a clip file, 56 bytes (the view m_GetMasterHdr maps). The file
	/// goes on with ImageCount image headers, the data area (DataSizeInBytes, a circular buffer of
	/// image pixels) and the XML property area (XmlAreaSizeInBytes, of which XmlDataSizeInBytes are
	/// used). Images are numbered from 0 in the order written; image i has header slot
	/// i % ImageCount, and LowerIndex..NextIndex-1 are the images still in the buffer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct sClipMasterHdr
	{
		public double Version;
		public uint SizeMHdr;
		public uint SizeIHdr;
		public uint ImageCount;
		public uint NextIndex;
		public uint LowerIndex;
		public int PixelType;
		public ulong DataSizeInBytes;
		public uint MaxImageSize;
		public ushort MaxImageWidth;
		public ushort MaxImageHeight;
		public uint XmlAreaSizeInBytes;
		public uint XmlDataSizeInBytes;
	}

	/// <summary>
	/// Header of one image, 64 bytes: where its pixels lie in the data area and the Image2020
	/// values that go with them.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct sClipImageHdr
	{
		public ulong Location;
		public ulong Timestamp;
		public uint Index;
		public uint Size;
		public uint SourceId;
		public uint FrameSize;
		public uint PixelType;
		public uint Width;
		public uint Height;
		public uint OffsetX;
		public uint OffsetY;
		public uint Flags;
		public uint FrameRate;
		public uint ShutterRate;
	}
}
