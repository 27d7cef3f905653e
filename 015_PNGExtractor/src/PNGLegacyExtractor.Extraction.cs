/*
 * Maps a legacy PNG clip container read-only, finds its vDat chunk and reads the pack tables, then
 * copies one clip at a time into a file of its own. The constructor scans the PNG chunks and sets
 * pointers into the mapped container. m_CE_Init finds the clip's bytes and maps a destination file
 * of the clip's size. m_CE_TransferData copies it in 64 KiB steps, and m_CE_Complete releases the
 * mapping. The steps hand on through m_ExtractClipWO: Init and each unfinished transfer set event
 * 2, the last transfer sets event 3, and Complete sets event 0. m_eCancel is reset when an
 * extraction starts and set again in Complete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using _calnoTo.Clip;

namespace PNGExtractor
{
    public delegate void ExtractClipStatusEventHandler(object sender, ExtractClipStatusEventArgs e);

    /// <summary>
    /// One extraction request: the clip's index in the container and the file it goes to.
    /// </summary>
    public class ExtractClipInfo
    {
        /// <summary>
        /// Index into the CLIPINFO table, used as an array index and to sum the sizes of the clips
        /// before it, not compared with CLIPINFO.Id.
        /// </summary>
        public int ClipId;
        public string FullFileName;
        /// <summary>
        /// True from m_CE_Init until m_CE_Complete finishes with this request.
        /// </summary>
        public bool bExtracting;
    }

    // A legacy clip container is a PNG file (8-byte signature, then chunks of a big-endian length,
    // a 4-letter type, the data and a CRC) with the clips in its private "vDat" chunk. The chunk data
    // holds an int version, then PACKINFO; PACKINFO gives the offsets, from the start of the chunk
    // data, of FILEINFO, of the CLIPINFO table (ClipCount records) and of the packed clips, which
    // follow each other in table order, each CLIPINFO.Size bytes long. All little-endian, no padding.

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PACKINFO
    {
        public int ClipCount;
        public uint FileInfoOffset;
        public uint ClipInfoOffset;
        /// <summary>
        /// Start of the first packed clip. Like the other offsets, it counts from the start of the
        /// chunk data, 4 bytes before PACKINFO.
        /// </summary>
        public ulong ClipDataOffset;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FILEINFO
    {
        public double ClipVersion;
    }

    /// <summary>
    /// LegacyClipInfo of one packed clip; the strings are UTF-16, ended by a 0 when shorter.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct CLIPINFO
    {
        public int Id;
        /// <summary>
        /// Fixed chars are 2 bytes each, so the fields of a record take 4+128+4+256+8+8 = 408
        /// bytes, and m_pClipInfo[n] steps 408 bytes per record.
        /// </summary>
        public fixed char FileName[64];
        public int Type;
        public fixed char Comment[128];
        public ulong Size;
        public ulong Timestamp;
    }

    public partial class PNGLegacyExtractor
    {
        private FileStream m_PNGStream;
        private MemoryMappedFile m_PNGMap;
        private MemoryMappedViewAccessor m_PNGView;
        private FileStream m_ExtractClipStream;
        private MemoryMappedFile m_ExtractClipMap;
        private MemoryMappedViewAccessor m_ExtractClipView;
        /// <summary>
        /// Points into the container view at the current clip's first byte; set in m_CE_Init.
        /// </summary>
        private unsafe byte* m_pExtractClipSrc;
        /// <summary>
        /// Points into the destination view; valid only until m_CE_Complete disposes that view.
        /// </summary>
        private unsafe byte* m_pExtractClipDest;

        /// <summary>
        /// Maps the container and reads its clip table; a file without a vDat chunk holds no clips.
        /// </summary>
        public unsafe PNGLegacyExtractor(string _FileName, string _FilePath)
        {
            m_FileName = _FileName;
            m_FilePath = _FilePath;
            m_FullFileName = Path.Combine(_FilePath, _FileName);
            m_ExtractClipList = new List<ExtractClipInfo>();
            m_CancelList = new List<ExtractClipInfo>();
            m_LockExtractClip = new object();
            // Starts signalled; it is unsignalled only between m_CE_Init and m_CE_Complete.
            m_eCancel = new ManualResetEvent(true);
            // Also the size of each copy step in m_CE_TransferData.
            m_MMPageSizeInBytes = 65536;
            m_ExtractClipTransferSize = m_MMPageSizeInBytes;
            m_ExtractClipStatus = enumClipStatus.Unknown;

            m_PNGStream = new FileStream(m_FullFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            m_hPNGFile = (void*)m_PNGStream.SafeFileHandle.DangerousGetHandle();
            // leaveOpen is true, so disposing the map does not close m_PNGStream.
            m_PNGMap = MemoryMappedFile.CreateFromFile(m_PNGStream, null, 0, MemoryMappedFileAccess.Read, null, HandleInheritability.None, true);
            // A size of 0 maps from offset 0 to the end of the file.
            m_PNGView = m_PNGMap.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            byte* pFile = null;
            m_PNGView.SafeMemoryMappedViewHandle.AcquirePointer(ref pFile);
            // The acquired pointer addresses the start of the page-aligned view, so PointerOffset
            // is added to reach file offset 0.
            pFile += m_PNGView.PointerOffset;

            // Starts past the 8-byte signature. The bound keeps the length and type readable, and
            // the scan stops at the first vDat.
            for (long chunk = 8; m_pVdat == null && chunk + 8 <= m_PNGStream.Length; )
            {
                // Chunk lengths are big-endian, unlike the little-endian vDat contents.
                uint length = (uint)(pFile[chunk] << 24 | pFile[chunk + 1] << 16 | pFile[chunk + 2] << 8 | pFile[chunk + 3]);
                if (pFile[chunk + 4] == 'v' && pFile[chunk + 5] == 'D' && pFile[chunk + 6] == 'a' && pFile[chunk + 7] == 't')
                {
                    m_pVdat = pFile + chunk + 8;
                }
                // 12 covers length, type and CRC. For example, a chunk at 8 with length 13 puts
                // the next chunk at 33.
                chunk += 12 + length;
            }
            if (m_pVdat != null)
            {
                m_VdatVersion = *(int*)m_pVdat;
                m_pPackInfo = (PACKINFO*)(m_pVdat + 4);
                // FileInfoOffset and ClipInfoOffset are relative to the chunk data, not to the
                // file.
                m_pFileInfo = (FILEINFO*)(m_pVdat + m_pPackInfo->FileInfoOffset);
                m_pClipInfo = (CLIPINFO*)(m_pVdat + m_pPackInfo->ClipInfoOffset);
                m_ClipCount = m_pPackInfo->ClipCount;
                m_ClipVersion = m_pFileInfo->ClipVersion;
            }
            m_DebugPrint("PNGLegacyExtractor() vDat version = {0}, clips = {1}, clip version = {2}", m_VdatVersion, m_ClipCount, m_ClipVersion);

            // Called last, after every pointer into the container has been set.
            m_CE_ThreadCreate();
        }

        /// <summary>
        /// Creates the clip file at its full size and maps it; the clip's bytes in the container
        /// follow those of the clips before it.
        /// </summary>
        private unsafe void m_CE_Init()
        {
            try
            {
                // Reset before the cancel check, so m_CE_Complete's Set is what frees a waiting
                // cancel, even on abort.
                m_eCancel.Reset();
                if (m_bCancel)
                {
                    m_CE_CompleteError(enumClipStatus.Abort, "m_CE_Init() cancelled");
                    return;
                }
                m_ExtractClipCurr.bExtracting = true;
                ulong offset = m_pPackInfo->ClipDataOffset;
                // Clips are packed back to back. With sizes 100 and 200 and ClipId 2, the clip
                // starts at ClipDataOffset + 300.
                for (int clip = 0; clip < m_ExtractClipCurr.ClipId; clip++)
                {
                    offset += m_pClipInfo[clip].Size;
                }
                m_pExtractClipSrc = m_pVdat + offset;
                m_ExtractClipTotalSize = (long)m_pClipInfo[m_ExtractClipCurr.ClipId].Size;
                m_ExtractClipCurrSize = 0;
                m_ExtractClipPercentageComplete = 0;
                m_ExtractClipStatus = enumClipStatus.Creating;

                m_ExtractClipStream = new FileStream(m_ExtractClipCurr.FullFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                m_hExtractClip = (void*)m_ExtractClipStream.SafeFileHandle.DangerousGetHandle();
                // The file gets its full length before mapping so that the view covers the whole
                // clip.
                m_ExtractClipStream.SetLength(m_ExtractClipTotalSize);
                m_ExtractClipMap = MemoryMappedFile.CreateFromFile(m_ExtractClipStream, null, 0, MemoryMappedFileAccess.ReadWrite, null, HandleInheritability.None, true);
                m_hMMExtractClip = (void*)m_ExtractClipMap.SafeMemoryMappedFileHandle.DangerousGetHandle();
                m_ExtractClipView = m_ExtractClipMap.CreateViewAccessor(0, m_ExtractClipTotalSize);
                byte* pDest = null;
                m_ExtractClipView.SafeMemoryMappedViewHandle.AcquirePointer(ref pDest);
                m_pExtractClipDest = pDest + m_ExtractClipView.PointerOffset;

                // Reports status Creating at 0 percent before the first copy step.
                e_ExtractClipStatus(new ExtractClipStatusEventArgs(m_ExtractClipCurr.ClipId, m_ExtractClipStatus, 0));
                m_ExtractClipWO[2].Set();
            }
            catch (Exception ex)
            {
                m_DebugPrint("m_CE_Init() Exception = {0}", ex);
                m_CE_CompleteError(enumClipStatus.ErrorGeneral, "m_CE_Init()");
            }
        }

        /// <summary>
        /// Copies the next m_ExtractClipTransferSize bytes, reporting each new whole percent.
        /// </summary>
        private unsafe void m_CE_TransferData()
        {
            try
            {
                if (m_bCancel)
                {
                    m_CE_CompleteError(enumClipStatus.Abort, "m_CE_TransferData() cancelled");
                    return;
                }
                // The last step is the remainder. A 150000-byte clip copies 65536, 65536, then
                // 18928.
                long size = Math.Min(m_ExtractClipTransferSize, m_ExtractClipTotalSize - m_ExtractClipCurrSize);
                Buffer.MemoryCopy(m_pExtractClipSrc + m_ExtractClipCurrSize, m_pExtractClipDest + m_ExtractClipCurrSize, size, size);
                m_ExtractClipCurrSize += size;
                // Integer division. For that clip the steps give 43, 87 and 100.
                uint percentage = (uint)(m_ExtractClipCurrSize * 100 / m_ExtractClipTotalSize);
                // An event is raised only when the whole percent changes.
                if (percentage != m_ExtractClipPercentageComplete)
                {
                    m_ExtractClipPercentageComplete = percentage;
                    e_ExtractClipStatus(new ExtractClipStatusEventArgs(m_ExtractClipCurr.ClipId, m_ExtractClipStatus, (int)percentage));
                }
                if (m_ExtractClipCurrSize < m_ExtractClipTotalSize)
                {
                    m_ExtractClipWO[2].Set();
                }
                else
                {
                    // Set before event 3 so that m_CE_Complete keeps the file instead of deleting
                    // it.
                    m_ExtractClipStatus = enumClipStatus.Complete;
                    m_ExtractClipWO[3].Set();
                }
            }
            catch (Exception ex)
            {
                m_DebugPrint("m_CE_TransferData() Exception = {0}", ex);
                m_CE_CompleteError(enumClipStatus.ErrorGeneral, "m_CE_TransferData()");
            }
        }

        /// <summary>
        /// Closes the clip file (deleting it unless complete), frees a waiting cancel, reports the
        /// end and looks for the next request.
        /// </summary>
        private unsafe void m_CE_Complete()
        {
            // Kept locally because m_ExtractClipCurr is cleared before the final event.
            ExtractClipInfo extractClip = m_ExtractClipCurr;
            try
            {
                // Each part is checked for null, so this also cleans up after an Init that failed
                // partway. ReleasePointer matches the AcquirePointer in m_CE_Init.
                if (m_ExtractClipView != null)
                {
                    m_ExtractClipView.SafeMemoryMappedViewHandle.ReleasePointer();
                    m_ExtractClipView.Dispose();
                    m_ExtractClipView = null;
                }
                if (m_ExtractClipMap != null)
                {
                    m_ExtractClipMap.Dispose();
                    m_ExtractClipMap = null;
                }
                if (m_ExtractClipStream != null)
                {
                    m_ExtractClipStream.Dispose();
                    m_ExtractClipStream = null;
                }
                m_hExtractClip = null;
                m_hMMExtractClip = null;
                // Any status other than Complete, such as Abort or ErrorGeneral, removes the
                // partly written file.
                if (extractClip != null && m_ExtractClipStatus != enumClipStatus.Complete && File.Exists(extractClip.FullFileName))
                {
                    File.Delete(extractClip.FullFileName);
                }
            }
            catch (Exception ex)
            {
                m_DebugPrint("m_CE_Complete() Exception = {0}", ex);
                // A failure during cleanup replaces whatever status the extraction had.
                m_ExtractClipStatus = enumClipStatus.ErrorGeneral;
            }
            m_ExtractClipCurr = null;
            m_eCancel.Set();
            if (extractClip != null)
            {
                extractClip.bExtracting = false;
                m_DebugPrint("m_CE_Complete() clip {0} status = {1}", extractClip.ClipId, m_ExtractClipStatus);
                // Carries the last reported percentage, so an aborted clip shows how far it got.
                e_ExtractClipStatus(new ExtractClipStatusEventArgs(extractClip.ClipId, m_ExtractClipStatus, (int)m_ExtractClipPercentageComplete));
            }
            // Set last, after the request has been cleared and reported.
            m_ExtractClipWO[0].Set();
        }
    }
}
