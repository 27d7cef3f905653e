using System;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.ServiceModel;
using _calnoTo;
using _calnoTo.Clip;
using _calnoTo.WcfConnection;
using _calnoTo.ClipArchive;
using _calnoTo.CommonImageSource;
using _calnoTo.ByteArrayBaseClass;
using WcfServiceClipArchive;
using ClipLocalApi;

namespace WcfServiceClip
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServiceClip : ClipLocal, IServiceClip, IDisposable
    {
        #region Facade Methods
        #region public implementation methods
        public int I_ConnectionStatus()
        {
            string DiagMsg;
            int RetCode = (int) ReturnCodes.enumRetCodes.Failure;

            try
            {
                RetCode = (int)ReturnCodes.enumRetCodes.Success;
            }
            catch(Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::I_ConnectionStatus() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return RetCode;
        }

        public int I_Initialize(Guid _Id)
        {
            string DiagMsg;
            ReturnCodes.enumRetCodes 
            RetCode = ReturnCodes.enumRetCodes.Failure;

            try
            {
                DiagMsg = string.Format("ServiceClip[{0}]::I_Initialize() ClipArchive for Clip ID = {1} ENTER", m_DiagId.ToString(), _Id.ToString());
                Trace.WriteLine(DiagMsg);

                m_ClipArchive = ClipArchiveManager.Instance.i_ClipArchiveFromClipId(_Id);
                if (m_ClipArchive != null)
                {
                    m_ComputerName = m_ClipArchive.ComputerName;

                    String filename = m_ClipArchive.i_ClipFileNameGet(_Id, ref RetCode);

                    CLIP_Open mCLIP_Open = new CLIP_Open(Path.GetFileName(filename), Path.GetDirectoryName(filename), enumClipFlags.OpenExisting);

                    RetCode = base.Open(mCLIP_Open);
                }
                else
                {
                    DiagMsg = string.Format("ServiceClip[{0}]::I_Initialize() ClipArchive for Clip ID = {1} DOES NOT EXIST", m_DiagId.ToString(), _Id.ToString());
                    Trace.WriteLine(DiagMsg);
                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::I_Initialize() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            DiagMsg = string.Format("ServiceClip[{0}]::I_Initialize() ClipArchive for Clip ID = {1} LEAVE", m_DiagId.ToString(), _Id.ToString());
            Trace.WriteLine(DiagMsg);

            return (int)RetCode;
        }

        public void I_BoundariesRequest(ref long _BoundaryUpper, ref long _BoundaryLower, ref bool _BoundaryWrapped, ref int _RetCode)
        {
            string DiagMsg;

            try
            {
                base.BoundariesRequest(ref _BoundaryUpper, ref _BoundaryLower, ref _BoundaryWrapped, ref _RetCode);
            }
            catch(Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::I_BoundariesRequest() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

        }

        public byte[] I_ImageByOffset(int _Offset, int _NumImages, long _PrevImageId, ref int _RetCode)
        {
            _RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            string DiagMsg;
            try
            {
                return base.ReadImageByOffset(_Offset, _NumImages, _PrevImageId, ref _RetCode);
            }
            catch(Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::I_BoundariesRequest() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return null;
        }

        public byte[] I_ImageById(long _ImageId, ref int _RetCode)
        {
            _RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            string DiagMsg;
            try
            {
                return base.ReadImageById(_ImageId, ref _RetCode);
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::I_ImageById() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return null;
        }

        public byte[] I_ImageByTime(long _TimeStamp, long _PrevImageId, ref int _RetCode)
        {
            _RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            string DiagMsg;
            try
            {
                return base.ReadImageByTime(_TimeStamp, _PrevImageId, ref _RetCode);
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::I_ImageByTime() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return null;
        }

        public byte[] I_ImageUpper(ref int _RetCode)
        {
            _RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            string DiagMsg;
            try
            {
                return base.ReadImageUpper(ref _RetCode);
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::I_ImageUpper() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return null;
        }

        public byte[] I_ImageLower(int _Offset, int _NumImages, ref int _RetCode)
        {
            _RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            string DiagMsg;
            try
            {
                return base.ReadImageLower(ref _RetCode);
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::I_ImageLower() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return null;
        }

        public byte[] I_Command(int _CommandId, byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string DiagMsg;
            byte[] ReplyByteArray = null;

            _RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            try
            {
                switch (_CommandId)
                {
                    case (int)_calnoTo.Clip.enumClipCommands.Close:
#if TRACE
                        Trace.WriteLine(string.Format("ServiceClip::I_Command() Command = Close"));
#endif
                        base.Close();
                        break;
                    case (int)_calnoTo.Clip.enumClipCommands.IdGet:
                        ReplyByteArray = m_CMND_IdGet(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)_calnoTo.Clip.enumClipCommands.TypeGet:
                        ReplyByteArray = m_CMND_TypeGet(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)_calnoTo.Clip.enumClipCommands.LocationGet:
                        ReplyByteArray = m_CMND_LocationGet(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)_calnoTo.Clip.enumClipCommands.MarkerTimeGet:
                        ReplyByteArray = m_CMND_MarkerTimeGet(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)_calnoTo.Clip.enumClipCommands.CommentGet:
                        ReplyByteArray = m_CMND_CommentGet(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)_calnoTo.Clip.enumClipCommands.CommentChange:
                        ReplyByteArray = m_CMND_CommentChange(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)_calnoTo.Clip.enumClipCommands.GroupCommentChange:
                        ReplyByteArray = m_CMND_GroupCommentChange(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)_calnoTo.Clip.enumClipCommands.MakeClip:
                        ReplyByteArray = m_CMND_MakeClip(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)_calnoTo.Clip.enumClipCommands.SizeGet:
                        ReplyByteArray = m_CMND_SizeGet(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)CommonImageSource.enumCommonImageSourceCommands.PixelTypeGet:
                        ReplyByteArray = m_CMND_PixelTypeGet(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)CommonImageSource.enumCommonImageSourceCommands.MaxWidthGet:
                        ReplyByteArray = m_CMND_MaxWidthGet(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)CommonImageSource.enumCommonImageSourceCommands.MaxHeightGet:
                        ReplyByteArray = m_CMND_MaxHeightGet(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)CommonImageSource.enumCommonImageSourceCommands.MaxImageSizeGet:
                        ReplyByteArray = m_CMND_MaxImageSizeGet(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)CommonImageSource.enumCommonImageSourceCommands.BufferSizeByIdGet:
                        ReplyByteArray = m_CMND_BufferSizeByIdGet(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)CommonImageSource.enumCommonImageSourceCommands.BufferSizeByTimeGet:
                        ReplyByteArray = m_CMND_BufferSizeByTimeGet(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)_calnoTo.Clip.enumClipCommands.NewAcknowledge:
                        ReplyByteArray = m_CMND_NewAcknowledge(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)_calnoTo.Clip.enumClipCommands.NewAcknowledgeShare:
                        ReplyByteArray = m_CMND_NewAcknowledgeShare(_CmndReqByteArray, ref _RetCode);
                        break;
                    case (int)CommonImageSource.enumCommonImageSourceCommands.ImageIdForTimeGet:
                        ReplyByteArray = m_CMND_ImageIdForTime(_CmndReqByteArray, ref _RetCode);
                        break;
                    default:
                        _RetCode = (int)ReturnCodes.enumRetCodes.InvalidCommandId;
                        break;
                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::I_Command() Exception = {1}", m_DiagId.ToString(), ex.Message);
#if TRACE
                Trace.WriteLine(DiagMsg);
#endif
            }

            return ReplyByteArray;
        }

        public void Dispose()
        {
            string DiagMsg = string.Format("ServiceClip[{0}]::Dispose() enter", m_DiagId.ToString());
#if TRACE
            Trace.WriteLine(DiagMsg);
#endif

            base.Dispose();
            
            DiagMsg = string.Format("ServiceClip[{0}]::Dispose() leave", m_DiagId.ToString());
#if TRACE
            Trace.WriteLine(DiagMsg);
#endif
        }
        #endregion
        #region private helper methods
        ServiceClip()
        {
            OperationContext.Current.Channel.Faulted += new EventHandler(m_OnChannelFaulted);
            OperationContext.Current.Channel.Closed += new EventHandler(m_OnChannelClosed);

            string DiagMsg = string.Format("ServiceClip[{0}]::ServiceClip() called", m_DiagId.ToString());
            Trace.WriteLine(DiagMsg);
            return;
        }

        private void m_OnChannelClosed(object sender, EventArgs e)
        {
            string DiagMsg;

            DiagMsg = string.Format("ServiceClip[{0}]::OnChannelClosed()", m_DiagId.ToString());
#if TRACE
            Trace.WriteLine(DiagMsg);
#endif
        }
        private void m_OnChannelFaulted(object sender, EventArgs e)
        {
            string DiagMsg;

            DiagMsg = string.Format("ServiceClip[{0}]::OnChannelFaulted()", m_DiagId.ToString());
#if TRACE
            Trace.WriteLine(DiagMsg);
#endif
        }
        #region protected methods
        protected byte[] m_CMND_IdGet(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string DiagMsg;

            CMND_CLIP_REPLY_IdGet CMND_CLIP_REPLY_IdGet = null;
            try
            {
                CMND_CLIP_REPLY_IdGet = new CMND_CLIP_REPLY_IdGet(m_Id);
                _RetCode = (int)ReturnCodes.enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_IdGet() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return CMND_CLIP_REPLY_IdGet.ToByteArray();
        }
        protected byte[] m_CMND_TypeGet(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string DiagMsg;

            CMND_CLIP_REPLY_TypeGet CMND_CLIP_REPLY_TypeGet = null;
            try
            {
                CMND_CLIP_REPLY_TypeGet = new CMND_CLIP_REPLY_TypeGet(m_Type);
                _RetCode = (int)ReturnCodes.enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_TypeGet() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return CMND_CLIP_REPLY_TypeGet.ToByteArray();
        }
        protected byte[] m_CMND_LocationGet(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string DiagMsg;

            CMND_CLIP_REPLY_LocationGet CMND_CLIP_REPLY_LocationGet = null;
            try
            {
                CMND_CLIP_REPLY_LocationGet = new CMND_CLIP_REPLY_LocationGet(m_OriginalLocation);
                _RetCode = (int)ReturnCodes.enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_LocationGet() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return CMND_CLIP_REPLY_LocationGet.ToByteArray();
        }
        protected byte[] m_CMND_MarkerTimeGet(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string DiagMsg;

            CMND_CLIP_REPLY_MarkerTimeGet CMND_CLIP_REPLY_MarkerTimeGet = null;
            try
            {
                CMND_CLIP_REPLY_MarkerTimeGet = new CMND_CLIP_REPLY_MarkerTimeGet (m_MarkerTime);
                _RetCode = (int)ReturnCodes.enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_MarkerTimeGet() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return CMND_CLIP_REPLY_MarkerTimeGet.ToByteArray();
        }
        protected byte[] m_CMND_CommentGet(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string DiagMsg;

            CMND_CLIP_REPLY_CommentGet CMND_CLIP_REPLY_CommentGet = null;
            try
            {
                CMND_CLIP_REPLY_CommentGet = new CMND_CLIP_REPLY_CommentGet(m_Comment);
                _RetCode = (int)ReturnCodes.enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_CommentGet() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return CMND_CLIP_REPLY_CommentGet.ToByteArray();
        }
        protected byte[] m_CMND_CommentChange(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string DiagMsg;

            try
            {
                CMND_CLIP_REQ_CommentChange CMND_CLIP_REQ_CommentChange = new CMND_CLIP_REQ_CommentChange(_CmndReqByteArray);
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_CommentChange() Comment = {1}", m_DiagId.ToString(), CMND_CLIP_REQ_CommentChange.Comment);
                Trace.WriteLine(DiagMsg);

                _RetCode = base.WriteXmlValue("\\Properties", "Comment", new ManagedVariant.Variant(CMND_CLIP_REQ_CommentChange.Comment));
                if (_RetCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    if (m_ClipArchive != null)
                    {
                        CMND_CLIP_ARCHIVE_REQ_ClipCommentChange CMND_CLIP_ARCHIVE_REQ_ClipCommentChange = new CMND_CLIP_ARCHIVE_REQ_ClipCommentChange(m_Id, CMND_CLIP_REQ_CommentChange.Comment);
                        m_ClipArchive.i_Command((int)_calnoTo.ClipArchive.enumClipArchiveCommands.ClipCommentChange, CMND_CLIP_ARCHIVE_REQ_ClipCommentChange.ToByteArray(), ref _RetCode);
                    }
                }
                else
                {
                    DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_CommentChange()WriteXmlValue() _RetCode = {1}", m_DiagId.ToString(), _RetCode.ToString());
                    Trace.WriteLine(DiagMsg);

                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_CommentChange() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return null;
        }
        protected byte[] m_CMND_GroupCommentChange(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string DiagMsg;

            try
            {
                CMND_CLIP_REQ_GroupCommentChange CMND_CLIP_REQ_GroupCommentChange = new CMND_CLIP_REQ_GroupCommentChange(_CmndReqByteArray);
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_GroupCommentChange() GroupComment = {1}", m_DiagId.ToString(), CMND_CLIP_REQ_GroupCommentChange.GroupComment);
                Trace.WriteLine(DiagMsg);

                _RetCode = base.WriteXmlValue("\\Properties", "GroupComment", new ManagedVariant.Variant(CMND_CLIP_REQ_GroupCommentChange.GroupComment));
                if (_RetCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    if (m_ClipArchive != null)
                    {
                        CMND_CLIP_ARCHIVE_REQ_ClipGroupCommentChange CMND_CLIP_ARCHIVE_REQ_ClipGroupCommentChange = new CMND_CLIP_ARCHIVE_REQ_ClipGroupCommentChange(m_Id, CMND_CLIP_REQ_GroupCommentChange.GroupComment);
                        m_ClipArchive.i_Command((int)_calnoTo.ClipArchive.enumClipArchiveCommands.ClipGroupCommentChange, CMND_CLIP_ARCHIVE_REQ_ClipGroupCommentChange.ToByteArray(), ref _RetCode);
                    }
                }
                else
                {
                    DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_GroupCommentChange()WriteXmlValue() _RetCode = {1}", m_DiagId.ToString(), _RetCode.ToString());
                    Trace.WriteLine(DiagMsg);
                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_GroupCommentChange() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }
            return null;
        }

        protected byte[] m_CMND_PixelTypeGet(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string DiagMsg;

            CMND_CLIP_REPLY_PixelTypeGet mCMND_CLIP_PixelTypeGet = null;
            try
            {
                mCMND_CLIP_PixelTypeGet = new CMND_CLIP_REPLY_PixelTypeGet(m_PixelType);
                _RetCode = (int)ReturnCodes.enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_PixelTypeGet() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return mCMND_CLIP_PixelTypeGet.ToByteArray();
        }

        protected byte[] m_CMND_MaxWidthGet(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string DiagMsg;

            CMND_CLIP_REPLY_MaxWidthGet mCMND_CLIP_MaxWidthGet = null;
            try
            {
                mCMND_CLIP_MaxWidthGet = new CMND_CLIP_REPLY_MaxWidthGet(m_MaxWidth);
                _RetCode = (int)ReturnCodes.enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_MaxWidthGet() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return mCMND_CLIP_MaxWidthGet.ToByteArray();
        }

        protected byte[] m_CMND_MaxHeightGet(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string DiagMsg;

            CMND_CLIP_REPLY_MaxHeightGet mCMND_CLIP_MaxHeightGet = null;
            try
            {
                mCMND_CLIP_MaxHeightGet = new CMND_CLIP_REPLY_MaxHeightGet(m_MaxHeight);
                _RetCode = (int)ReturnCodes.enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_MaxHeightGet() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return mCMND_CLIP_MaxHeightGet.ToByteArray();
        }

        protected byte[] m_CMND_MaxImageSizeGet(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string DiagMsg;

            CMND_CMN_IMAGE_SRC_REPLY_MaxImageSizeGet mCMN_IMG_SRC_MaxImageSizeGet = null;
            try
            {
                mCMN_IMG_SRC_MaxImageSizeGet = new CMND_CMN_IMAGE_SRC_REPLY_MaxImageSizeGet(m_MaxImageSize);
                _RetCode = (int)ReturnCodes.enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_MaxImageSizeGet() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return mCMN_IMG_SRC_MaxImageSizeGet.ToByteArray();
        }

        protected byte[] m_CMND_BufferSizeByIdGet(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            CMND_CMN_IMAGE_SRC_REPLY_BufferSizeById mCMN_IMG_SRC_BufferSizeById = null;
            string DiagMsg;

            ulong pBufferImageSize = 0;
            uint pBufferNumImages = 0;
            try
            {
                CMND_CMN_IMAGE_SRC_REQ_BufferSizeById mCMN_IMG_SRC_REQ_BufferSizeById = new CMND_CMN_IMAGE_SRC_REQ_BufferSizeById(_CmndReqByteArray);
                base.GetBufferSizeById(mCMN_IMG_SRC_REQ_BufferSizeById.BeginImageId, mCMN_IMG_SRC_REQ_BufferSizeById.EndImageId, out pBufferImageSize, out pBufferNumImages, ref _RetCode);

                if (_RetCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    mCMN_IMG_SRC_BufferSizeById = new CMND_CMN_IMAGE_SRC_REPLY_BufferSizeById(pBufferImageSize, pBufferNumImages);
                    return mCMN_IMG_SRC_BufferSizeById.ToByteArray();
                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_BufferSizeGet() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }
            return null;
        }

        protected byte[] m_CMND_BufferSizeByTimeGet(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            CMND_CMN_IMAGE_SRC_REPLY_BufferSizeByTime mCMN_IMG_SRC_BufferSizeByTime = null;
            string DiagMsg;

            ulong pBufferImageSize = 0;
            uint pBufferNumImages = 0;

            try
            {
                CMND_CMN_IMAGE_SRC_REQ_BufferSizeByTime mCMN_IMG_SRC_REQ_BufferSizeByTime = new CMND_CMN_IMAGE_SRC_REQ_BufferSizeByTime(_CmndReqByteArray);
                base.GetBufferSizeByTime(mCMN_IMG_SRC_REQ_BufferSizeByTime.BeginImageTime, mCMN_IMG_SRC_REQ_BufferSizeByTime.EndImageTime, out pBufferImageSize, out pBufferNumImages, ref _RetCode);

                if (_RetCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    mCMN_IMG_SRC_BufferSizeByTime = new CMND_CMN_IMAGE_SRC_REPLY_BufferSizeByTime(pBufferImageSize, pBufferNumImages);
                    return mCMN_IMG_SRC_BufferSizeByTime.ToByteArray();
                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_BufferSizeByTimeGet() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }
            return null;
        }

        protected byte[] m_CMND_ImageIdForTime(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            CMND_CMN_IMAGE_SRC_REPLY_ImageIdForTime mCMN_IMG_SRC_ImageIdForTime = null;
            string DiagMsg;

            long mPrevImageId = 0;

            try
            {
                CMND_CMN_IMAGE_SRC_REQ_ImageIdForTime mCMN_IMG_SRC_REQ_ImageIdForTime = new CMND_CMN_IMAGE_SRC_REQ_ImageIdForTime(_CmndReqByteArray);
 
                base.GetImageIdForTime(mCMN_IMG_SRC_REQ_ImageIdForTime.Time, mCMN_IMG_SRC_REQ_ImageIdForTime.PrevImageId, out mPrevImageId, ref _RetCode);

                if (_RetCode == (int)ReturnCodes.enumRetCodes.Success)
                {
                    mCMN_IMG_SRC_ImageIdForTime = new CMND_CMN_IMAGE_SRC_REPLY_ImageIdForTime(mPrevImageId);
                    return mCMN_IMG_SRC_ImageIdForTime.ToByteArray();
                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_ImageIdForTime() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return null;
        }
        protected byte[] m_CMND_MakeClip(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string DiagMsg;

            try
            {
                CMND_CLIP_REQ_MakeClip CMND_CLIP_REQ_MakeClip = new CMND_CLIP_REQ_MakeClip(_CmndReqByteArray);
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_MakeClip() BeginTime = {1}, EndTime = {2}, MarkerTime = {3}, GroupId = {4}", m_DiagId.ToString(), CMND_CLIP_REQ_MakeClip.BeginTime.ToString(), CMND_CLIP_REQ_MakeClip.EndTime.ToString(), CMND_CLIP_REQ_MakeClip.MarkerTime.ToString(), CMND_CLIP_REQ_MakeClip.GroupId.ToString());
                Trace.WriteLine(DiagMsg);

                _RetCode = m_MakeClip(CMND_CLIP_REQ_MakeClip.BeginTime,
                                      CMND_CLIP_REQ_MakeClip.EndTime,
                                      CMND_CLIP_REQ_MakeClip.MarkerTime,
                                      CMND_CLIP_REQ_MakeClip.GroupId,
                                      CMND_CLIP_REQ_MakeClip.FolderId);
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_MakeClip() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return null;
        }
        protected byte[] m_CMND_SizeGet(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string DiagMsg;

            CMND_CLIP_REPLY_SizeGet CMND_CLIP_REPLY_SizeGet = null;
            try
            {
                CMND_CLIP_REPLY_SizeGet = new CMND_CLIP_REPLY_SizeGet(m_Size);
                _RetCode = (int)ReturnCodes.enumRetCodes.Success;

            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_SizeGet() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }
            return CMND_CLIP_REPLY_SizeGet.ToByteArray();
        }
        protected byte[] m_CMND_NewAcknowledge(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string DiagMsg;

            Queue<Guid> ClipIdQueue = new Queue<Guid>();
            try
            {
                if (base.New)
                {
                    bool New = false;
                    _RetCode = base.WriteXmlValue("\\Properties", "New", new ManagedVariant.Variant(New.ToString()));

                    if (m_ClipArchive != null)
                    {
                        ClipIdQueue.Enqueue(m_Id);
                        CMND_CLIP_ARCHIVE_REQ_ClipNewAcknowledge mCMND_CLIP_ARCHIVE_REQ_ClipNewAcknowledge = new CMND_CLIP_ARCHIVE_REQ_ClipNewAcknowledge(false, ClipIdQueue.ToArray());

                        m_ClipArchive.i_Command(mCMND_CLIP_ARCHIVE_REQ_ClipNewAcknowledge.EventId, mCMND_CLIP_ARCHIVE_REQ_ClipNewAcknowledge.ToByteArray(), ref _RetCode);
                    }
                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_NewAcknowledge() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return null;
        }
        protected byte[] m_CMND_NewAcknowledgeShare(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string DiagMsg;

            Queue<Guid> ClipIdQueue = new Queue<Guid>();
            try
            {
                if (base.New)
                {
                    bool New = false;
                    _RetCode = base.WriteXmlValue("\\Properties", "New", new ManagedVariant.Variant(New.ToString()));
                    if (_RetCode == (int)ReturnCodes.enumRetCodes.Success)
                    {
                        if (m_ClipArchive != null)
                        {
                            CMND_CLIP_SHARE_REQ_NewAcknowledge CMND_CLIP_SHARE_REQ_NewAcknowledge = new CMND_CLIP_SHARE_REQ_NewAcknowledge(_CmndReqByteArray);

                            ClipIdQueue.Enqueue(m_Id);
                            CMND_CLIP_ARCHIVE_SHARE_REQ_ClipNewAcknowledge CMND_CLIP_ARCHIVE_SHARE_REQ_ClipNewAcknowledge = new CMND_CLIP_ARCHIVE_SHARE_REQ_ClipNewAcknowledge(false, CMND_CLIP_SHARE_REQ_NewAcknowledge.ShareId, CMND_CLIP_SHARE_REQ_NewAcknowledge.UserName, ClipIdQueue.ToArray());

                            m_ClipArchive.i_Command(CMND_CLIP_ARCHIVE_SHARE_REQ_ClipNewAcknowledge.EventId, CMND_CLIP_ARCHIVE_SHARE_REQ_ClipNewAcknowledge.ToByteArray(), ref _RetCode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_CMND_NewAcknowledge() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }
            return null;
        }
        protected int m_MakeClip(Int64 _BeginTime, Int64 _EndTime, Int64 _MarkerTime, Guid _GroupId, Guid _FolderId)
        {
            string DiagMsg;
            int RetCode = (int)ReturnCodes.enumRetCodes.Failure;

            try
            {
                CMND_CLIP_ARCHIVE_REQ_MakeClip mCMND_CLIP_ARCHIVE_REQ_MakeClip = new CMND_CLIP_ARCHIVE_REQ_MakeClip(enumClipImageSource.Clip, 
                                                                                                       m_Id, 
                                                                                                       m_ComputerName, 
                                                                                                       IPAddress.None,
                                                                                                       enumWcfConnectionType.Auto,
                                                                                                       0, 0, 0,
                                                                                                       m_Type, 
                                                                                                       _BeginTime, 
                                                                                                       _EndTime, 
                                                                                                       _MarkerTime,
                                                                                                       enumMakeClipFlags.None,
                                                                                                       m_OriginalLocation,
                                                                                                       "",
                                                                                                       _GroupId, "",
                                                                                                       _FolderId);

                if (m_ClipArchive != null)
                {
                    m_ClipArchive.i_Command((int)_calnoTo.ClipArchive.enumClipArchiveCommands.MakeClip, mCMND_CLIP_ARCHIVE_REQ_MakeClip.ToByteArray(), ref RetCode);
                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("ServiceClip[{0}]::m_MakeClip() Exception = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return RetCode;
        }
        #endregion
        #region Private member data
        ClipArchive m_ClipArchive;
        #endregion
        #region Protected member data
        protected string m_ComputerName;
        #endregion
        #endregion
        #endregion
    }
}
