using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ManagedVariant;
using _calnoTo.Clip;
using _calnoTo.Images;
using _calnoTo.ReturnCodes;

namespace ClipAccessApi {
	/// <summary>
	/// The clip file engine: one memory-mapped file per clip, laid out as sClipMasterHdr describes.
	/// </summary>
	public partial class ClipAccessLocal {
		// Master header version of the clips written here; version 10 is the legacy layout that
		// the reformat converts.
		private const double CLIP_VERSION = 20d;
		private const double CLIP_VERSION_LEGACY = 10d;
		private const uint XML_AREA_SIZE = 65536;
		private const int FILE_MAP_WRITE = 2;
		private const int FILE_MAP_READ = 4;

		public unsafe ClipAccessLocal() {
			m_MMPageSizeInBytes = 65536;
			m_SizeMHdr = (uint)sizeof(sClipMasterHdr);
			m_SizeIHdr = (uint)sizeof(sClipImageHdr);
			m_XmlTree = new XmlTreeLib.XmlTree();
			m_pHindsightImageConvert = new HindsightImageConverterAPI.HindsightImageConvert();
			m_RC_Init();
		}

		#region IAccessImage
		public virtual unsafe enumRetCodes IAI_SourceCreate(CLIP_Create _ClipCreate) {
			enumRetCodes retCode = enumRetCodes.Failure;
			try {
				m_FileNamesSet(_ClipCreate.FileName, _ClipCreate.FilePath);
				m_OpenFlags = (ushort)_ClipCreate.Flags;
				m_ImageCount = _ClipCreate.ImageCount;
				m_NextIndex = 0u;
				m_DataSizeInBytes = _ClipCreate.DataSize;
				m_PixelType = (int)_ClipCreate.PixelType;
				m_MaxImageWidth = (ushort)_ClipCreate.MaxWidth;
				m_MaxImageHeight = (ushort)_ClipCreate.MaxHeight;
				m_MaxImageSize = _ClipCreate.MaxImageSize;
				m_XmlAreaSizeInBytes = XML_AREA_SIZE;
				m_XmlDataSizeInBytes = 0u;
				m_SizesSet();

				m_hFile = Kernel32.CreateFile(m_sMMFile, FileMode.Create);
				m_hMMFile = Kernel32.CreateFileMapping(m_hFile, m_TotalSizeInBytes);
				sClipMasterHdr* pMHdr = m_GetMasterHdr(FILE_MAP_WRITE);
				pMHdr->Version = CLIP_VERSION;
				pMHdr->SizeMHdr = m_SizeMHdr;
				pMHdr->SizeIHdr = m_SizeIHdr;
				pMHdr->ImageCount = m_ImageCount;
				pMHdr->NextIndex = 0u;
				pMHdr->LowerIndex = 0u;
				pMHdr->PixelType = m_PixelType;
				pMHdr->DataSizeInBytes = m_DataSizeInBytes;
				pMHdr->MaxImageSize = m_MaxImageSize;
				pMHdr->MaxImageWidth = m_MaxImageWidth;
				pMHdr->MaxImageHeight = m_MaxImageHeight;
				pMHdr->XmlAreaSizeInBytes = (uint)m_XmlAreaSizeInBytes;
				pMHdr->XmlDataSizeInBytes = 0u;
				Kernel32.UnmapViewOfFile(pMHdr);

				m_XmlCreateNewData();
				retCode = enumRetCodes.Success;
			} catch (Exception ex) {
				m_DebugPrint("IAI_SourceCreate() *** EXCEPTION ***\nException = {0}", ex);
				m_FileClose();
			}
			return retCode;
		}

		/// <summary>
		/// A legacy (version 10) clip is not opened and gives NotInitialized: it needs a reformat.
		/// </summary>
		public virtual unsafe enumRetCodes IAI_SourceOpen(CLIP_Open _ClipOpen) {
			enumRetCodes retCode = enumRetCodes.Failure;
			try {
				m_FileNamesSet(_ClipOpen.FileName, _ClipOpen.FilePath);
				m_OpenFlags = (ushort)_ClipOpen.Flags;
				m_hFile = Kernel32.CreateFile(m_sMMFile, FileMode.Open);
				m_hMMFile = Kernel32.CreateFileMapping(m_hFile, 0uL);
				sClipMasterHdr* pMHdr = m_GetMasterHdr(FILE_MAP_READ);
				double version = pMHdr->Version;
				m_ImageCount = pMHdr->ImageCount;
				m_NextIndex = pMHdr->NextIndex;
				m_DataSizeInBytes = pMHdr->DataSizeInBytes;
				m_PixelType = pMHdr->PixelType;
				m_MaxImageWidth = pMHdr->MaxImageWidth;
				m_MaxImageHeight = pMHdr->MaxImageHeight;
				m_MaxImageSize = pMHdr->MaxImageSize;
				m_XmlAreaSizeInBytes = pMHdr->XmlAreaSizeInBytes;
				m_XmlDataSizeInBytes = pMHdr->XmlDataSizeInBytes;
				Kernel32.UnmapViewOfFile(pMHdr);

				if (version == CLIP_VERSION) {
					m_SizesSet();
					if (m_XmlDataSizeInBytes > 0u) {
						byte[] xmlData = new byte[m_XmlDataSizeInBytes];
						m_FileCopy(m_BOILocation + m_DataSizeInBytes, xmlData, m_XmlDataSizeInBytes, false);
						m_XmlTree.SetXmlData(xmlData);
					} else {
						m_XmlCreateNewData();
					}
					retCode = enumRetCodes.Success;
				} else {
					retCode = version == CLIP_VERSION_LEGACY ? enumRetCodes.NotInitialized : enumRetCodes.IncorrectVersion;
					m_FileClose();
				}
			} catch (Exception ex) {
				m_DebugPrint("IAI_SourceOpen() *** EXCEPTION ***\nException = {0}", ex);
				m_FileClose();
			}
			return retCode;
		}

		public virtual unsafe enumRetCodes IAI_SourceConnectionStatus() {
			return m_hMMFile != null ? enumRetCodes.Success : enumRetCodes.Failure;
		}

		/// <summary>
		/// Writes changed XML properties into the file and closes it.
		/// </summary>
		public virtual unsafe enumRetCodes IAI_SourceClose() {
			enumRetCodes retCode = enumRetCodes.Success;
			try {
				if (m_hMMFile != null && m_bXmlChangeFlag != 0) {
					byte[] xmlData = m_XmlTree.GetXmlData();
					if ((ulong)xmlData.Length <= m_XmlAreaSizeInBytes) {
						m_FileCopy(m_BOILocation + m_DataSizeInBytes, xmlData, (uint)xmlData.Length, true);
						sClipMasterHdr* pMHdr = m_GetMasterHdr(FILE_MAP_WRITE);
						pMHdr->XmlDataSizeInBytes = m_XmlDataSizeInBytes = (uint)xmlData.Length;
						Kernel32.UnmapViewOfFile(pMHdr);
						m_bXmlChangeFlag = 0;
					} else {
						m_DebugPrint("IAI_SourceClose() XML data of {0} bytes does not fit the XML area", xmlData.Length);
						retCode = enumRetCodes.Failure;
					}
				}
			} catch (Exception ex) {
				m_DebugPrint("IAI_SourceClose() *** EXCEPTION ***\nException = {0}", ex);
				retCode = enumRetCodes.Failure;
			}
			m_FileClose();
			return retCode;
		}
		#endregion

		#region IClipXml
		public virtual enumRetCodes IXML_GetValue(string sPath, string sTag, out Variant vValue) {
			vValue = new Variant();
			return (enumRetCodes)m_XmlTree.GetVariant(sPath, sTag, ref vValue);
		}

		public virtual enumRetCodes IXML_SetValue(string sPath, string sTag, Variant vValue) {
			enumRetCodes retCode = (enumRetCodes)m_XmlTree.SetVariant(sPath, sTag, vValue);
			if (retCode == enumRetCodes.Success) {
				m_bXmlChangeFlag = 1;
			}
			return retCode;
		}
		#endregion

		#region IReadImage
		/// <summary>
		/// Lower is the time of the oldest image still in the buffer, Upper that of the newest (-1
		/// while empty): ClipMaker and the image sources read the boundaries as times. The buffer
		/// has wrapped once an image was overwritten.
		/// </summary>
		public virtual unsafe enumRetCodes IRI_BoundariesRequest(out long BoundaryLower, out long BoundaryUpper, out bool BufferWrapped) {
			enumRetCodes retCode = enumRetCodes.Failure;
			BoundaryLower = 0L;
			BoundaryUpper = -1L;
			BufferWrapped = false;
			sClipMasterHdr* pMHdr = null;
			try {
				pMHdr = m_GetMasterHdr(FILE_MAP_READ);
				if (pMHdr->LowerIndex < pMHdr->NextIndex) {
					BoundaryLower = (long)m_ImageHdrRead(pMHdr->LowerIndex).Timestamp;
					BoundaryUpper = (long)m_ImageHdrRead(pMHdr->NextIndex - 1u).Timestamp;
				}
				BufferWrapped = pMHdr->LowerIndex > 0u;
				retCode = enumRetCodes.Success;
			} catch (Exception ex) {
				m_DebugPrint("IRI_BoundariesRequest() *** EXCEPTION ***\nException = {0}", ex);
			} finally {
				m_MasterHdrRelease(pMHdr);
			}
			return retCode;
		}

		public virtual unsafe enumRetCodes IRI_GetImageIdForTime(long _Time, long _LastImageId, out long _ImageId) {
			enumRetCodes retCode = enumRetCodes.Failure;
			uint index;
			_ImageId = 0L;
			sClipMasterHdr* pMHdr = null;
			try {
				pMHdr = m_GetMasterHdr(FILE_MAP_READ);
				retCode = m_GetImageForTime(pMHdr, _Time, out index);
				if (retCode == enumRetCodes.Success) {
					_ImageId = index;
				}
			} catch (Exception ex) {
				m_DebugPrint("IRI_GetImageIdForTime() *** EXCEPTION ***\nException = {0}", ex);
			} finally {
				m_MasterHdrRelease(pMHdr);
			}
			return retCode;
		}

		/// <summary>
		/// Both ids are counted; SizeOnDisk is the data the images take, which is what a clip made
		/// of them needs as its data size.
		/// </summary>
		public virtual unsafe enumRetCodes IRI_GetSegmentSizeById(long BeginImageId, long EndImageId, out uint NumFrames, out ulong SizeOnDisk) {
			enumRetCodes retCode = enumRetCodes.Failure;
			NumFrames = 0u;
			SizeOnDisk = 0uL;
			sClipMasterHdr* pMHdr = null;
			try {
				pMHdr = m_GetMasterHdr(FILE_MAP_READ);
				retCode = m_GetSegmentSize(pMHdr, BeginImageId, EndImageId, out NumFrames, out SizeOnDisk);
			} catch (Exception ex) {
				m_DebugPrint("IRI_GetSegmentSizeById() *** EXCEPTION ***\nException = {0}", ex);
			} finally {
				m_MasterHdrRelease(pMHdr);
			}
			return retCode;
		}

		public virtual unsafe enumRetCodes IRI_GetSegmentSizeByTime(long BeginTime, long EndTime, out uint NumFrames, out ulong SizeOnDisk) {
			enumRetCodes retCode = enumRetCodes.Failure;
			uint beginIndex;
			uint endIndex;
			NumFrames = 0u;
			SizeOnDisk = 0uL;
			sClipMasterHdr* pMHdr = null;
			try {
				pMHdr = m_GetMasterHdr(FILE_MAP_READ);
				retCode = m_GetImageForTime(pMHdr, BeginTime, out beginIndex);
				if (retCode == enumRetCodes.Success) {
					m_GetImageForTime(pMHdr, EndTime, out endIndex);
					retCode = m_GetSegmentSize(pMHdr, beginIndex, endIndex, out NumFrames, out SizeOnDisk);
				}
			} catch (Exception ex) {
				m_DebugPrint("IRI_GetSegmentSizeByTime() *** EXCEPTION ***\nException = {0}", ex);
			} finally {
				m_MasterHdrRelease(pMHdr);
			}
			return retCode;
		}

		public virtual unsafe enumRetCodes IRI_ImageRequestById(long _ImageId, byte[] _lpSRVarRequestList, out uint _lpdwBytesUsed) {
			enumRetCodes retCode = enumRetCodes.Failure;
			_lpdwBytesUsed = 0u;
			sClipMasterHdr* pMHdr = null;
			try {
				pMHdr = m_GetMasterHdr(FILE_MAP_READ);
				if (_ImageId >= 0L && m_IsImageInBuffer(pMHdr, (uint)_ImageId) == 0) {
					retCode = m_ImagesToBuffer(pMHdr, (uint)_ImageId, 1, _lpSRVarRequestList, out _lpdwBytesUsed);
				} else {
					retCode = enumRetCodes.DoesNotExistInBuffer;
				}
			} catch (Exception ex) {
				m_DebugPrint("IRI_ImageRequestById() *** EXCEPTION ***\nException = {0}", ex);
			} finally {
				m_MasterHdrRelease(pMHdr);
			}
			return retCode;
		}

		/// <summary>
		/// Up to NumImages images from LastImageId + Offset on, fewer at the newest image or when the
		/// buffer is full. Every caller passes DataFlag 1: the pixels are always sent.
		/// </summary>
		public virtual unsafe enumRetCodes IRI_ImageRequestByOffset(int Offset, int NumImages, long LastImageId, uint DataFlag, byte[] lpSRVarRequestList, out uint lpdwBytesUsed) {
			enumRetCodes retCode = enumRetCodes.Failure;
			uint firstImage = 0u;
			lpdwBytesUsed = 0u;
			sClipMasterHdr* pMHdr = null;
			try {
				pMHdr = m_GetMasterHdr(FILE_MAP_READ);
				if (m_GetOffsetImage(pMHdr, (uint)LastImageId, Offset, &firstImage) == 0) {
					retCode = m_ImagesToBuffer(pMHdr, firstImage, NumImages, lpSRVarRequestList, out lpdwBytesUsed);
				} else {
					retCode = enumRetCodes.DoesNotExistInBuffer;
				}
			} catch (Exception ex) {
				m_DebugPrint("IRI_ImageRequestByOffset() *** EXCEPTION ***\nException = {0}", ex);
			} finally {
				m_MasterHdrRelease(pMHdr);
			}
			return retCode;
		}

		public virtual unsafe enumRetCodes IRI_ImageRequestByTime(long RequestedTimestamp, long LastImageId, uint DataFlag, byte[] lpSRVarRequestList, out uint lpdwBytesUsed) {
			enumRetCodes retCode = enumRetCodes.Failure;
			uint index;
			lpdwBytesUsed = 0u;
			sClipMasterHdr* pMHdr = null;
			try {
				pMHdr = m_GetMasterHdr(FILE_MAP_READ);
				retCode = m_GetImageForTime(pMHdr, RequestedTimestamp, out index);
				if (retCode == enumRetCodes.Success) {
					retCode = m_ImagesToBuffer(pMHdr, index, 1, lpSRVarRequestList, out lpdwBytesUsed);
				}
			} catch (Exception ex) {
				m_DebugPrint("IRI_ImageRequestByTime() *** EXCEPTION ***\nException = {0}", ex);
			} finally {
				m_MasterHdrRelease(pMHdr);
			}
			return retCode;
		}

		public virtual unsafe enumRetCodes IRI_ImageRequestLower(uint DataFlag, byte[] lpSRVarRequestList, out uint lpdwBytesUsed) {
			return m_ImageRequestBoundary(false, lpSRVarRequestList, out lpdwBytesUsed);
		}

		public virtual unsafe enumRetCodes IRI_ImageRequestUpper(uint DataFlag, byte[] lpSRVarRequestList, out uint lpdwBytesUsed) {
			return m_ImageRequestBoundary(true, lpSRVarRequestList, out lpdwBytesUsed);
		}

		/// <summary>
		/// FileSize is the size of the clip file; MaxImageIndex is the index of the newest image.
		/// </summary>
		public virtual unsafe enumRetCodes IRI_PropertiesGet(out Images.enumPixelFormat _PixelType, out int _MaxWidth, out int _MaxHeight, out uint MaxImageSize, out long FileSize, out uint MaxImageIndex) {
			enumRetCodes retCode = enumRetCodes.Failure;
			_PixelType = (enumPixelFormat)m_PixelType;
			_MaxWidth = m_MaxImageWidth;
			_MaxHeight = m_MaxImageHeight;
			MaxImageSize = m_MaxImageSize;
			FileSize = (long)m_TotalSizeInBytes;
			MaxImageIndex = 0u;
			sClipMasterHdr* pMHdr = null;
			try {
				pMHdr = m_GetMasterHdr(FILE_MAP_READ);
				MaxImageIndex = pMHdr->NextIndex > 0u ? pMHdr->NextIndex - 1u : 0u;
				retCode = enumRetCodes.Success;
			} catch (Exception ex) {
				m_DebugPrint("IRI_PropertiesGet() *** EXCEPTION ***\nException = {0}", ex);
			} finally {
				m_MasterHdrRelease(pMHdr);
			}
			return retCode;
		}
		#endregion

		#region IWriteImage
		public virtual unsafe enumRetCodes IWI_WriteImage(Images.MultiBufferImage2020 ImageList) {
			enumRetCodes retCode = enumRetCodes.Success;
			sClipMasterHdr* pMHdr = null;
			try {
				pMHdr = m_GetMasterHdr(FILE_MAP_WRITE);
				foreach (BufferImage2020 bufferImage in ImageList.BufferImage2020s) {
					Image2020 image = bufferImage.Image;
					if (image != null && retCode == enumRetCodes.Success) {
						retCode = m_ImageWrite(pMHdr, image);
					}
				}
			} catch (Exception ex) {
				m_DebugPrint("IWI_WriteImage() *** EXCEPTION ***\nException = {0}", ex);
				retCode = enumRetCodes.Failure;
			} finally {
				m_MasterHdrRelease(pMHdr);
			}
			return retCode;
		}
		#endregion

		#region IReformat
		/// <summary>
		/// The legacy clip _ClipReformat names is converted into a new clip under a temporary name,
		/// which replaces the legacy file once every image is over.
		/// </summary>
		public virtual enumRetCodes IReformat_Init(CLIP_Reformat _ClipReformat) {
			m_FileNamesSet(_ClipReformat.FileName, _ClipReformat.FilePath);
			m_RefFileName = m_sFileName + ".reformat";
			m_RefFilePath = m_sFilePath;
			m_MMRefFile = Path.Combine(m_RefFilePath, m_RefFileName);
			m_RefStatus = enumClipStatus.Pending;
			m_ReformatAbort = false;
			m_ReformatImageIndex = 0u;
			m_ReformatPercentageComplete = 0u;
			return enumRetCodes.Success;
		}

		public virtual enumRetCodes IReformat_Start() {
			enumRetCodes retCode = enumRetCodes.Failure;
			if (!m_Reformatting) {
				m_Reformatting = true;
				m_ReformatWO[0].Set();
				retCode = enumRetCodes.Success;
			}
			return retCode;
		}

		public virtual enumRetCodes IReformat_Abort() {
			if (m_Reformatting) {
				m_ReformatAbort = true;
				m_ReformatWO[3].Set();
			}
			return enumRetCodes.Success;
		}

		/// <summary>
		/// Legacy clips stamp images with an OLE Automation date (days since 30 December 1899, UTC);
		/// images now carry a FILETIME (100 ns ticks since 1601).
		/// </summary>
		public virtual enumRetCodes IReformat_ConvertTimeStamp(double _Timestamp, out ulong _ConverteTimestamp) {
			enumRetCodes retCode = enumRetCodes.Failure;
			_ConverteTimestamp = 0uL;
			try {
				_ConverteTimestamp = (ulong)DateTime.FromOADate(_Timestamp).ToFileTimeUtc();
				retCode = enumRetCodes.Success;
			} catch (Exception ex) {
				m_DebugPrint("IReformat_ConvertTimeStamp() *** EXCEPTION ***\nException = {0}", ex);
			}
			return retCode;
		}

		/// <summary>
		/// Opens the legacy clip and makes the access object of the new one.
		/// </summary>
		private unsafe void m_RC_SrcInit() {
			try {
				if (!m_ReformatAbort) {
					m_hFile = Kernel32.CreateFile(m_sMMFile, FileMode.Open);
					m_hMMFile = Kernel32.CreateFileMapping(m_hFile, 0uL);
					m_ReformatCtrl = new ClipAccessLocal();
					m_ReformatWO[1].Set();
				}
			} catch (Exception ex) {
				Kernel32.Beep(500u, 500u);
				m_RC_CompleteError(enumClipStatus.ErrorGeneral, string.Format("m_RC_SrcInit() *** EXCEPTION ***\nException = {0}", ex));
			}
		}

		/// <summary>
		/// Reads the legacy master header: double version, ushort master header size, ushort image
		/// header size, uint image count, ulong data size, uint largest image, int pixel type
		/// (enumPixelFormat), ushort flags (enumHSImageFlags, the same for every image), ushort
		/// width, ushort height. A field (FieldInterpolate, not Compressed) becomes a whole frame,
		/// so the new clip needs twice the data.
		/// </summary>
		private unsafe enumRetCodes m_ReformatCreateProps10_0() {
			enumRetCodes retCode = enumRetCodes.Failure;
			sbyte* pMHdr = m_ReformatGetMasterHdr(FILE_MAP_READ, 40u);
			if (pMHdr != null) {
				m_RefSizeMHdr = *(ushort*)(pMHdr + 8);
				m_RefSizeIHdr = *(ushort*)(pMHdr + 10);
				m_RefImageCount = *(uint*)(pMHdr + 12);
				m_RefDataSizeInBytes = *(ulong*)(pMHdr + 16);
				m_RefMaxImageSize = *(uint*)(pMHdr + 24);
				m_RefPixelType = (enumPixelFormat)(*(int*)(pMHdr + 28));
				m_RefFlags = *(ushort*)(pMHdr + 32);
				m_RefImageMaxWidth = *(ushort*)(pMHdr + 34);
				m_RefImageMaxHeight = *(ushort*)(pMHdr + 36);
				Kernel32.UnmapViewOfFile(pMHdr);
				if (((enumHSImageFlags)m_RefFlags & (enumHSImageFlags.FieldInterpolate | enumHSImageFlags.Compressed)) == enumHSImageFlags.FieldInterpolate) {
					m_RefDataSizeInBytes *= 2uL;
					m_RefMaxImageSize *= 2u;
				}
				retCode = enumRetCodes.Success;
			}
			return retCode;
		}

		/// <summary>
		/// Moves one image per call. A legacy image header starts with the double timestamp, the
		/// ulong location of the pixels (from the start of the data, which follows the image
		/// headers) and their uint size. 011 turns the pixels into those of a current image;
		/// compressed legacy images are JPEG2000.
		/// </summary>
		private unsafe void m_RC_DestTransfer() {
			try {
				if (!m_ReformatAbort) {
					if (m_ReformatImageIndex < m_RefImageCount) {
						void* pView;
						byte* pIHdr = m_MapLocation(m_RefSizeMHdr + (ulong)m_ReformatImageIndex * m_RefSizeIHdr, m_RefSizeIHdr, FILE_MAP_READ, out pView);
						double timestamp = *(double*)pIHdr;
						ulong location = *(ulong*)(pIHdr + 8);
						uint size = *(uint*)(pIHdr + 16);
						Kernel32.UnmapViewOfFile(pView);

						byte[] dataIn = new byte[size];
						m_FileCopy(m_RefSizeMHdr + (ulong)m_RefImageCount * m_RefSizeIHdr + location, dataIn, size, false);
						sClipImageHdr ih = new sClipImageHdr();
						ih.Size = m_pHindsightImageConvert.g_ConvertImage(dataIn, size, m_RefImageMaxWidth, m_RefImageMaxHeight, m_RefFlags, m_pReformatImageArray);
						IReformat_ConvertTimeStamp(timestamp, out ih.Timestamp);
						ih.FrameSize = ih.Size;
						ih.PixelType = (uint)m_RefPixelType;
						ih.Width = m_RefImageMaxWidth;
						ih.Height = m_RefImageMaxHeight;
						ih.Flags = (uint)(((enumHSImageFlags)m_RefFlags & enumHSImageFlags.Compressed) != 0 ? enumImageFlags.Compression_J2K : enumImageFlags.None);
						Variant vImages = m_MultiBufferImage(new List<Variant> { m_BufferImage(m_ReformatImageIndex, ih, m_pReformatImageArray.Take((int)ih.Size).ToArray()) });
						enumRetCodes retCode = m_ReformatCtrl.IWI_WriteImage(new MultiBufferImage2020(vImages.ToByteArray()));
						if (retCode != enumRetCodes.Success) {
							m_RC_CompleteError(enumClipStatus.ErrorGeneral, string.Format("m_RC_DestTransfer() IWI_WriteImage() = {0}", retCode));
							return;
						}
						m_ReformatImageIndex++;
						uint percentage = m_ReformatImageIndex * 100u / m_RefImageCount;
						if (percentage != m_ReformatPercentageComplete) {
							m_ReformatPercentageComplete = percentage;
							e_ReformatPercentComplete(new ReformatPercentCompleteEventArgs(percentage));
						}
					}
					if (m_ReformatImageIndex < m_RefImageCount) {
						m_ReformatWO[2].Set();
					} else {
						m_RefStatus = enumClipStatus.Complete;
						m_ReformatPercentageComplete = 100u;
						m_ReformatWO[4].Set();
					}
				}
			} catch (Exception ex) {
				Kernel32.Beep(500u, 500u);
				m_RC_CompleteError(enumClipStatus.ErrorGeneral, string.Format("m_RC_DestTransfer() *** EXCEPTION ***\nException = {0}", ex));
			}
		}

		/// <summary>
		/// Closes both clips; a complete reformat replaces the legacy file with the new clip, any
		/// other end deletes the new clip.
		/// </summary>
		private unsafe void m_RC_Complete() {
			long size = 0L;
			try {
				if (m_ReformatCtrl != null) {
					if (m_RefStatus == enumClipStatus.Complete) {
						enumPixelFormat pixelType;
						int maxWidth, maxHeight;
						uint maxImageSize, maxImageIndex;
						m_ReformatCtrl.IRI_PropertiesGet(out pixelType, out maxWidth, out maxHeight, out maxImageSize, out size, out maxImageIndex);
					}
					m_ReformatCtrl.IAI_SourceClose();
					m_ReformatCtrl.Dispose();
					m_ReformatCtrl = null;
				}
				m_FileClose();
				if (m_RefStatus == enumClipStatus.Complete) {
					File.Delete(m_sMMFile);
					File.Move(m_MMRefFile, m_sMMFile);
				} else if (m_MMRefFile != null && File.Exists(m_MMRefFile)) {
					File.Delete(m_MMRefFile);
				}
			} catch (Exception ex) {
				m_DebugPrint("m_RC_Complete() *** EXCEPTION ***\nException = {0}", ex);
				m_RefStatus = enumClipStatus.ErrorGeneral;
				size = 0L;
			}
			m_RefSize = size;
			m_Reformatting = false;
			m_DebugPrint("m_RC_Complete() clip status = {0}", m_RefStatus);
			// Posted to the pool: a handler may close and dispose this object, and that joins this
			// thread.
			ThreadPool.QueueUserWorkItem(e_ReformatComplete, new ReformatCompleteEventArgs(m_RefStatus, (int)m_ReformatPercentageComplete, m_RefSize,
				m_RefPixelType, m_RefImageMaxWidth, m_RefImageMaxHeight, m_RefMaxImageSize));
		}
		#endregion

		#region Helpers
		private void m_FileNamesSet(string _FileName, string _FilePath) {
			m_sFileName = _FileName;
			m_sFilePath = _FilePath;
			m_sMMFile = Path.Combine(_FilePath, _FileName);
		}

		private void m_SizesSet() {
			m_HdrSizeInBytes = m_SizeMHdr + (ulong)m_ImageCount * m_SizeIHdr;
			m_BOILocation = m_HdrSizeInBytes;
			m_TotalSizeInBytes = m_BOILocation + m_DataSizeInBytes + m_XmlAreaSizeInBytes;
		}

		private unsafe void m_FileClose() {
			if (m_hMMFile != null) {
				Kernel32.CloseHandle(m_hMMFile);
				m_hMMFile = null;
			}
			if (m_hFile != null) {
				Kernel32.CloseHandle(m_hFile);
				m_hFile = null;
			}
		}

		private unsafe void m_MasterHdrRelease(sClipMasterHdr* pMHdr) {
			if (pMHdr != null) {
				Kernel32.UnmapViewOfFile(pMHdr);
			}
		}

		/// <summary>
		/// 0 when the image is in the buffer, 2 when it is not.
		/// </summary>
		private unsafe int m_IsImageInBuffer(sClipMasterHdr* pMHdr, uint ImageIndex) {
			return ImageIndex >= pMHdr->LowerIndex && ImageIndex < pMHdr->NextIndex ? 0 : 2;
		}

		/// <summary>
		/// Maps _Size bytes at _FileOffset and returns where they start; _pView goes to
		/// UnmapViewOfFile.
		/// </summary>
		private unsafe byte* m_MapLocation(ulong _FileOffset, uint _Size, int _DesiredAccess, out void* _pView) {
			long pageOffset;
			ushort imageOffset;
			m_GetLocationOffsets((long)_FileOffset, &pageOffset, &imageOffset);
			_pView = Kernel32.MapViewOfFile(m_hMMFile, (uint)_DesiredAccess, (uint)((ulong)pageOffset >> 32), (uint)pageOffset, imageOffset + (ulong)_Size);
			if (_pView == null) {
				throw new IOException(string.Format("{0}: no view of {1} bytes at {2}", m_sMMFile, _Size, _FileOffset));
			}
			return (byte*)_pView + imageOffset;
		}

		private unsafe void m_FileCopy(ulong _FileOffset, byte[] _Data, uint _Size, bool _Write) {
			void* pView;
			byte* pLocation = m_MapLocation(_FileOffset, _Size, _Write ? FILE_MAP_WRITE : FILE_MAP_READ, out pView);
			if (_Write) {
				Marshal.Copy(_Data, 0, (IntPtr)pLocation, (int)_Size);
			} else {
				Marshal.Copy((IntPtr)pLocation, _Data, 0, (int)_Size);
			}
			Kernel32.UnmapViewOfFile(pView);
		}

		private unsafe sClipImageHdr m_ImageHdrRead(uint _ImageIndex) {
			void* pView;
			sClipImageHdr ih = *(sClipImageHdr*)m_MapLocation(m_SizeMHdr + (ulong)(_ImageIndex % m_ImageCount) * m_SizeIHdr, m_SizeIHdr, FILE_MAP_READ, out pView);
			Kernel32.UnmapViewOfFile(pView);
			return ih;
		}

		private unsafe void m_ImageHdrWrite(sClipImageHdr _ImageHdr) {
			void* pView;
			*(sClipImageHdr*)m_MapLocation(m_SizeMHdr + (ulong)(_ImageHdr.Index % m_ImageCount) * m_SizeIHdr, m_SizeIHdr, FILE_MAP_WRITE, out pView) = _ImageHdr;
			Kernel32.UnmapViewOfFile(pView);
		}

		/// <summary>
		/// The image has the next index and goes right after the newest image's pixels, or at the
		/// start of the data area when it does not fit before the end. The oldest images leave
		/// the buffer while they are overwritten: those past the old end when the write wraps,
		/// those under the new pixels, and the one whose header slot the image takes.
		/// </summary>
		private unsafe enumRetCodes m_ImageWrite(sClipMasterHdr* pMHdr, Image2020 _Image) {
			uint index = pMHdr->NextIndex;
			uint size = (uint)_Image.Data.Length;
			ulong location = 0uL;
			if (size > m_DataSizeInBytes) {
				m_DebugPrint("m_ImageWrite() image of {0} bytes is larger than the data area", size);
				return enumRetCodes.Failure;
			}
			if (index > 0u) {
				sClipImageHdr newest = m_ImageHdrRead(index - 1u);
				location = newest.Location + newest.Size;
			}
			ulong end = location;
			bool wrap = location + size > m_DataSizeInBytes;
			if (wrap) {
				location = 0uL;
			}
			while (pMHdr->LowerIndex < index) {
				sClipImageHdr oldest = m_ImageHdrRead(pMHdr->LowerIndex);
				if (index - pMHdr->LowerIndex >= m_ImageCount || (wrap && oldest.Location >= end)
					|| (oldest.Location < location + size && location < oldest.Location + oldest.Size)) {
					pMHdr->LowerIndex++;
				} else {
					break;
				}
			}
			m_FileCopy(m_BOILocation + location, _Image.Data, size, true);
			sClipImageHdr ih = new sClipImageHdr();
			ih.Location = location;
			ih.Timestamp = _Image.Timestamp;
			ih.Index = index;
			ih.Size = size;
			ih.SourceId = _Image.SourceId;
			ih.FrameSize = _Image.FrameSize;
			ih.PixelType = _Image.PixelType;
			ih.Width = _Image.Width;
			ih.Height = _Image.Height;
			ih.OffsetX = _Image.OffsetX;
			ih.OffsetY = _Image.OffsetY;
			ih.Flags = _Image.Flags;
			ih.FrameRate = _Image.FrameRate;
			ih.ShutterRate = _Image.ShutterRate;
			m_ImageHdrWrite(ih);
			pMHdr->NextIndex = m_NextIndex = index + 1u;
			return enumRetCodes.Success;
		}

		/// <summary>
		/// The BufferImage2020 record of one image: [201, retcode, image id, Image2020], the image
		/// being [200, source id, frame size, timestamp, pixel type, width, height, offset x,
		/// offset y, flags, frame rate, shutter rate, pixels].
		/// </summary>
		private static Variant m_BufferImage(long _ImageId, sClipImageHdr _ImageHdr, byte[] _Data) {
			Variant vImage = new Variant();
			vImage.ArrayAddField((int)enumImageIDs.ID_Image2020);
			vImage.ArrayAddField(_ImageHdr.SourceId);
			vImage.ArrayAddField(_ImageHdr.FrameSize);
			vImage.ArrayAddField(_ImageHdr.Timestamp);
			vImage.ArrayAddField(_ImageHdr.PixelType);
			vImage.ArrayAddField(_ImageHdr.Width);
			vImage.ArrayAddField(_ImageHdr.Height);
			vImage.ArrayAddField(_ImageHdr.OffsetX);
			vImage.ArrayAddField(_ImageHdr.OffsetY);
			vImage.ArrayAddField(_ImageHdr.Flags);
			vImage.ArrayAddField(_ImageHdr.FrameRate);
			vImage.ArrayAddField(_ImageHdr.ShutterRate);
			vImage.ArrayAddField(_Data);
			Variant vBufferImage = new Variant();
			vBufferImage.ArrayAddField((int)enumImageIDs.ID_BufferImage2020);
			vBufferImage.ArrayAddField((int)enumRetCodes.Success);
			vBufferImage.ArrayAddField(_ImageId);
			vBufferImage.ArrayAddField(vImage);
			return vBufferImage;
		}

		private static Variant m_MultiBufferImage(List<Variant> _BufferImages) {
			Variant vMultiBufferImage = new Variant();
			vMultiBufferImage.ArrayAddField((int)enumImageIDs.ID_MultiBufferImage2020);
			foreach (Variant vBufferImage in _BufferImages) {
				vMultiBufferImage.ArrayAddField(vBufferImage);
			}
			return vMultiBufferImage;
		}

		/// <summary>
		/// Puts up to _NumImages images from _FirstImage on into _Buffer as a MultiBufferImage2020;
		/// images that do not fit are left for the next request.
		/// </summary>
		private unsafe enumRetCodes m_ImagesToBuffer(sClipMasterHdr* pMHdr, uint _FirstImage, int _NumImages, byte[] _Buffer, out uint _BytesUsed) {
			List<Variant> bufferImages = new List<Variant>();
			_BytesUsed = 0u;
			for (uint index = _FirstImage; bufferImages.Count < _NumImages && m_IsImageInBuffer(pMHdr, index) == 0; index++) {
				sClipImageHdr ih = m_ImageHdrRead(index);
				byte[] data = new byte[ih.Size];
				m_FileCopy(m_BOILocation + ih.Location, data, ih.Size, false);
				bufferImages.Add(m_BufferImage(index, ih, data));
			}
			byte[] bytes = m_MultiBufferImage(bufferImages).ToByteArray();
			while (bytes.Length > _Buffer.Length && bufferImages.Count > 1) {
				bufferImages.RemoveAt(bufferImages.Count - 1);
				bytes = m_MultiBufferImage(bufferImages).ToByteArray();
			}
			if (bufferImages.Count == 0 || bytes.Length > _Buffer.Length) {
				return enumRetCodes.Failure;
			}
			Buffer.BlockCopy(bytes, 0, _Buffer, 0, bytes.Length);
			_BytesUsed = (uint)bytes.Length;
			return enumRetCodes.Success;
		}

		private unsafe enumRetCodes m_ImageRequestBoundary(bool _Upper, byte[] _Buffer, out uint _BytesUsed) {
			enumRetCodes retCode = enumRetCodes.Failure;
			_BytesUsed = 0u;
			sClipMasterHdr* pMHdr = null;
			try {
				pMHdr = m_GetMasterHdr(FILE_MAP_READ);
				if (pMHdr->LowerIndex < pMHdr->NextIndex) {
					retCode = m_ImagesToBuffer(pMHdr, _Upper ? pMHdr->NextIndex - 1u : pMHdr->LowerIndex, 1, _Buffer, out _BytesUsed);
				} else {
					retCode = enumRetCodes.DoesNotExistInBuffer;
				}
			} catch (Exception ex) {
				m_DebugPrint("m_ImageRequestBoundary() *** EXCEPTION ***\nException = {0}", ex);
			} finally {
				m_MasterHdrRelease(pMHdr);
			}
			return retCode;
		}

		/// <summary>
		/// The newest image taken at or before _Time; a time before the oldest image gives the
		/// oldest. Timestamps rise with the index.
		/// </summary>
		private unsafe enumRetCodes m_GetImageForTime(sClipMasterHdr* pMHdr, long _Time, out uint _ImageIndex) {
			uint lower = pMHdr->LowerIndex;
			uint upper = pMHdr->NextIndex;
			_ImageIndex = 0u;
			if (lower >= upper) {
				return enumRetCodes.DoesNotExistInBuffer;
			}
			while (upper - lower > 1u) {
				uint middle = lower + (upper - lower) / 2u;
				if ((long)m_ImageHdrRead(middle).Timestamp <= _Time) {
					lower = middle;
				} else {
					upper = middle;
				}
			}
			_ImageIndex = lower;
			return enumRetCodes.Success;
		}

		private unsafe enumRetCodes m_GetSegmentSize(sClipMasterHdr* pMHdr, long _BeginIndex, long _EndIndex, out uint _NumFrames, out ulong _SizeOnDisk) {
			_NumFrames = 0u;
			_SizeOnDisk = 0uL;
			if (_BeginIndex < 0L || _BeginIndex > _EndIndex || m_IsImageInBuffer(pMHdr, (uint)_BeginIndex) != 0 || m_IsImageInBuffer(pMHdr, (uint)_EndIndex) != 0) {
				return enumRetCodes.DoesNotExistInBuffer;
			}
			for (uint index = (uint)_BeginIndex; index <= (uint)_EndIndex; index++) {
				_SizeOnDisk += m_ImageHdrRead(index).Size;
			}
			_NumFrames = (uint)(_EndIndex - _BeginIndex + 1L);
			return enumRetCodes.Success;
		}
		#endregion
	}
}
