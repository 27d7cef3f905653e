/*
 * Serves one client session that builds a clip. I_Create reads an upload header, creates the clip
 * through the base class, picks an archive and sends it a Pending ClipNew command. I_WriteImage
 * passes image batches to the base writer and reports progress to that archive. I_Complete closes
 * the clip, keeps or deletes the file by status, and sends ClipComplete. I_Create must succeed
 * first, because later calls use the archive it stores. Most operations start with 1 (failed) and
 * trace exceptions rather than throwing.
 */
using System;
using System.Linq;
using System.ServiceModel;
using ClipLocalApi;
using _calnoTo.Clip;
using System.IO;
using _calnoTo.Images;

using WcfServiceClipArchive;
using BraviVik;
using System.Diagnostics;
using _calnoTo.ClipArchive;
using ManagedVariant;

namespace WcfServiceClip
{
    /// <summary>
    /// PerSession gives each client session its own instance, so the fields below carry one clip's
    /// state across that session's calls.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServiceClipCreate : ClipLocal, IServiceClipCreate, IDisposable
    {
        /// <summary>
        /// Set only by a successful I_Create; until then, calls that send archive commands fail
        /// inside their try blocks and return 1.
        /// </summary>
        private ClipArchive m_ClipArchive;
        /// <summary>
        /// Total images declared in the upload header; the denominator of the progress percentage.
        /// </summary>
        private uint m_SrcImageCnt = 0;
        private uint m_DestCurrImageCnt = 0;
        /// <summary>
        /// Last percentage sent to the archive, used to skip unchanged values.
        /// </summary>
        private int m_DestCurrPercentComplete = 0;
        /// <summary>
        /// Set once I_Complete has sent ClipComplete; the channel-closed handler checks it before
        /// finishing the clip itself.
        /// </summary>
        private bool m_bComplete = false;
        /// <summary>
        /// Default image from the upload header, passed on unchanged in ClipComplete.
        /// </summary>
        private byte[] m_DefaultImage = null;

        /// <summary>
        /// Prevent unintentional construction by other means
        /// </summary>
        private ServiceClipCreate() : base()
        {
            //
            // When using the 'per session' behavior, the client and service communicate through a dedicated channel.
            // The channel is mapped to this class instance. The code below adds event handlers for the channel so
            // service operations can be coded for when the channel transitions to closed or faulted.
            // 
            // NOTE: To prevent memory leaks, services MUST programmatically shutdown when the client closes or 
            // faults.
            // 
            OperationContext.Current.Channel.Faulted += new EventHandler(m_OnChannelFaulted);
            // The Closed handler lets a session that ends without I_Complete still close and
            // discard its clip.
            OperationContext.Current.Channel.Closed += new EventHandler(m_OnChannelClosed);
            string Msg = string.Format("ServiceClipCreate[{0}]::ServiceClipCreate() called", m_DiagId.ToString());
            System.Diagnostics.Trace.WriteLine(Msg);
        }

        /// <summary>
        /// Because the class lists IDisposable itself, calls made through that interface reach this
        /// method rather than the hidden base one; it only wraps base.Dispose with trace lines.
        /// </summary>
        public new void Dispose()
        {
            string Msg = string.Format("ServiceClipCreate[{0}]::Dispose() enter", m_DiagId.ToString());
            System.Diagnostics.Trace.WriteLine(Msg);
            base.Dispose();
            Msg = string.Format("ServiceClipCreate[{0}]::Dispose() leave", m_DiagId.ToString());
            System.Diagnostics.Trace.WriteLine(Msg);
        }

        private void m_OnChannelClosed(object sender, EventArgs e)
        {
            string Msg = string.Format("ServiceClipCreate[{0}]::OnChannelClosed()", m_DiagId.ToString());
            System.Diagnostics.Trace.WriteLine(Msg);
            // A client that disconnects before completing gets status -1. That is not 16, so the
            // clip is closed, its file deleted and ClipComplete sent with -1.
            if (!m_bComplete)
            {
                I_Complete(-1);
            }

        }

        /// <summary>
        /// Only traces; a fault does no cleanup here.
        /// </summary>
        private void m_OnChannelFaulted(object sender, EventArgs e)
        {
            string Msg = string.Format("ServiceClipCreate[{0}]::OnChannelFaulted()", m_DiagId.ToString());
            System.Diagnostics.Trace.WriteLine(Msg);
        }

        public int I_ConnectionStatus()
        {
            int retCode = 1; // failed
            string TraceMsg;
            try
            {
                // Nothing in the try can throw, so this method always returns 0.
                retCode = 0; // success
            }
            catch (Exception ex)
            {
                TraceMsg = string.Format("ServiceClip[{0}]::I_ConnectionStatus() Exception = {1}",
                    m_DiagId.ToString(), ex.Message);
                System.Diagnostics.Trace.WriteLine(TraceMsg);
            }
            return retCode;
        }

        public int I_Create(Guid _ClipArchiveId, byte[] _ByteArray)
        {
            int retCode = 1; // failed
            string TraceMsg;
            try
            {
                // The upload header is deserialised once; its fields feed both the base Create and
                // the archive's ClipNew command.
                CLIP_UploadCreate clipCreate = new CLIP_UploadCreate(_ByteArray);

                CLIP_Create clip = new CLIP_Create(clipCreate.FileName, clipCreate.FilePath, clipCreate.Flags, clipCreate.ImageCount, clipCreate.DataSize, clipCreate.PixelType, clipCreate.MaxWidth, clipCreate.MaxHeight, clipCreate.MaxImageSize);
                retCode = (int)Create(clip);
                // The archive is chosen and told about the clip only when the base Create returns
                // Success; otherwise that code is returned as is.
                if (retCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    m_SrcImageCnt = clipCreate.ImageCount;
                    m_DefaultImage = clipCreate.DefaultImage;
                    // An empty Guid selects the default archive; any other value is looked up by
                    // id.
                    m_ClipArchive = (_ClipArchiveId == Guid.Empty) ? ClipArchiveManager.Instance.ClipArchiveDefault : ClipArchiveManager.Instance.i_ClipArchiveGet(_ClipArchiveId);
                    CMND_CLIP_ARCHIVE_REQ_ClipNew cmnd_ClipNew = new
                        CMND_CLIP_ARCHIVE_REQ_ClipNew(Id,
                        FilePath,
                        FileName,
                        enumClipStatus.Pending,
                        clipCreate.Type,
                        clipCreate.MarkerTime,
                        clipCreate.OriginalLocation,
                        clipCreate.Comment,
                        0,
                        clipCreate.GroupId,
                        clipCreate.GroupComment,
                        clipCreate.FolderId,
                        clipCreate.New);

                    // i_Command writes through ref, so on this path I_Create returns the archive's
                    // result rather than Create's.
                    m_ClipArchive.i_Command(cmnd_ClipNew.CommandId, cmnd_ClipNew.ToByteArray(), ref retCode);
                }
            }
            catch (Exception ex)
            {
                TraceMsg = string.Format("ServiceClipCreate[{0}]::I_Create() Exception = {1}",
                    m_DiagId.ToString(), ex.Message);
                System.Diagnostics.Trace.WriteLine(TraceMsg);
            }
            return retCode;
        }

        public int I_WriteImage(byte[] _ByteArray)
        {
            int retCode = 1; // failed
            string TraceMsg;
            MultiBufferImage2020 multiBufferImage2020 = null;

            try
            {
                multiBufferImage2020 = new MultiBufferImage2020(_ByteArray);
                // The count is taken before WriteImages, which receives the object by ref.
                uint cnt = (uint)multiBufferImage2020.BufferImage2020s.Count();
                retCode = WriteImages(ref multiBufferImage2020);
                if (retCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    // The running total grows only on successful writes, so failed batches do not
                    // count toward progress.
                    m_DestCurrImageCnt += cnt;
                    // Truncating cast: with 250 source images, 149 written gives 59.6, reported as
                    // 59; after 150 it is exactly 60.
                    int PcntComplete = (int)(((double)m_DestCurrImageCnt / (double)m_SrcImageCnt) * 100.0);
                    // A command goes out only when the whole-number percentage changes, so many
                    // small batches within one percent send nothing.
                    if (PcntComplete != m_DestCurrPercentComplete)
                    {
                        m_DestCurrPercentComplete = PcntComplete;
                        CMND_CLIP_ARCHIVE_REQ_ClipPercentComplete cmnd_ClipPercentComplete = new CMND_CLIP_ARCHIVE_REQ_ClipPercentComplete(Id, m_DestCurrPercentComplete);
                        // The archive's result replaces WriteImages' Success code as the return
                        // value.
                        m_ClipArchive.i_Command(cmnd_ClipPercentComplete.CommandId, cmnd_ClipPercentComplete.ToByteArray(), ref retCode);
                    }
                }
            }
            catch (Exception ex)
            {
                TraceMsg = string.Format("ServiceClipCreate[{0}]::I_WriteImage() Exception = {1}",
                    m_DiagId.ToString(), ex.Message);
                System.Diagnostics.Trace.WriteLine(TraceMsg);
            }
            return retCode;
        }

        public int I_WriteXmlValue(string _Path, string _Tag, byte[] _ByteArray)
        {
            int retCode = 1; // failed
            string TraceMsg;
            try
            {
                ManagedVariant.Variant xmlValue = new Variant();
                xmlValue.FromByteArray(_ByteArray);
                // Every write is traced with its return code, path and tag, whether it succeeded
                // or not.
                retCode = WriteXmlValue(_Path, _Tag, xmlValue);
                TraceMsg = string.Format("ServiceClipCreate[{0}]::I_WriteXmlValue() RetCode {1}, _Path = {2}, _Tag = {3}",
                    m_DiagId.ToString(), retCode.ToString(), _Path, _Tag);
                System.Diagnostics.Trace.WriteLine(TraceMsg);
            }
            catch (Exception ex)
            {
                TraceMsg = string.Format("ServiceClipCreate[{0}]::I_WriteXmlValue() Exception = {1}",
                    m_DiagId.ToString(), ex.Message);
                System.Diagnostics.Trace.WriteLine(TraceMsg);
            }
            return retCode;
        }

        public int I_Complete(int _Status)
        {
            int retCode = 1; // failed
            string TraceMsg;
            Guid clipId = Guid.Empty;
            long size = 0;
            enumPixelFormat pixelType = enumPixelFormat.UNKNOWN;
            int maxWidth = 0;
            int maxHeight = 0;
            uint maxImageSize = 0;

            try
            {
                // Only status 16 keeps the file and reports its size and pixel format. Any other
                // value, including -1 from a closed channel, deletes the file.
                if (_Status != 16)
                {
                    clipId = Id;
                    Close();
                    m_DeleteClip(FilePath, FileName);
                }
                else
                {
                    // We need to keep info for send back
                    clipId = Id;
                    // Taken before Close, which ends the base-class clip these properties come
                    // from.
                    size = Size;
                    pixelType = PixelType;
                    maxWidth = MaxWidth;
                    maxHeight = MaxHeight;
                    maxImageSize = MaxImageSize;
                    Close();
                }
                TraceMsg = string.Format("ServiceClipCreate[{0}]::I_Complete() ClipId = {1}, Status = {2}",
                    m_DiagId.ToString(), clipId.ToString(), _Status.ToString());
                System.Diagnostics.Trace.WriteLine(TraceMsg);

                // Percent complete is always sent as 100. On the delete path, size, dimensions and
                // image size are 0 and the pixel type is UNKNOWN.
                CMND_CLIP_ARCHIVE_REQ_ClipComplete cmnd_ClipComplete = new CMND_CLIP_ARCHIVE_REQ_ClipComplete(clipId, (enumClipStatus)_Status, 100, size, pixelType, maxWidth, maxHeight, maxImageSize, m_DefaultImage);
                m_ClipArchive.i_Command(cmnd_ClipComplete.CommandId, cmnd_ClipComplete.ToByteArray(), ref retCode);
                // Reached only if the command does not throw; otherwise the flag stays false and a
                // later channel close calls I_Complete(-1) again.
                m_bComplete = true;
            }
            catch (Exception ex)
            {
                TraceMsg = string.Format("ServiceClipCreate[{0}]::I_Complete() Exception = {1}",
                    m_DiagId.ToString(), ex.Message);
                System.Diagnostics.Trace.WriteLine(TraceMsg);
            }

            return retCode;
        }


        /// <summary>
        /// For any command id this sets _RetCode to 3 (Not Authorized) and returns null.
        /// </summary>
        public byte[] I_Command(int _CommandId, byte[] _CmndReqByteArray, ref int _RetCode)
        {
            int retCode = 1; // failed
            string TraceMsg;
            byte[] cmndRetByteArray = null;
            _RetCode = retCode;
            try
            {
                _RetCode = 3; // Not Authorized
            }
            catch (Exception ex)
            {
                TraceMsg = string.Format("ServiceClip[{0}]::I_Command() Exception = {1}",
                    m_DiagId.ToString(), ex.Message);
                System.Diagnostics.Trace.WriteLine(TraceMsg);
            }
            return cmndRetByteArray;
        }

        private void m_DeleteClip(string _Path, string _Name)
        {
            string TraceMsg;
            try
            {
                // File.Delete does not throw for a missing file. Other failures, such as an
                // invalid path or access denied, are traced and swallowed, so I_Complete still
                // sends ClipComplete.
                string FilePathName = Path.Combine(_Path, _Name);
                TraceMsg = string.Format("m_DeleteClip() Deleting File = {0}", FilePathName);
                System.Diagnostics.Trace.WriteLine(TraceMsg);
                File.Delete(FilePathName);
            }
            catch (Exception ex)
            {
                TraceMsg = string.Format("m_DestDeleteClip() Exception = {0}",
                    ex.Message);
                System.Diagnostics.Trace.WriteLine(TraceMsg);
            }
        }

    }
}
