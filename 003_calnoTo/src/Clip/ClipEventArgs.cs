/*
 * Defines EventArgs payloads for clip reformat progress, reformat completion and clip extraction
 * status, each exposing its data as public fields filled by its constructor. The two Clip-prefixed
 * classes add a Guid identifying the clip and pass every other value to their base constructor.
 */
using System;

namespace _calnoTo.Clip
{
    /// <summary>
    /// Class for defining Reformat Percent Complete event arguments
    /// </summary>
    public class ReformatPercentCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Progress is unsigned here, while the completion and extraction arguments carry it as a
        /// signed int.
        /// </summary>
        public uint m_Percentage;

        public ReformatPercentCompleteEventArgs(uint _Percentage)
        {
            m_Percentage = _Percentage;
        }
    }

    /// <summary>
    /// Class for defining Clip Reformat Percent Complete event arguments
    /// </summary>
    public class ClipReformatPercentCompleteEventArgs : ReformatPercentCompleteEventArgs
    {
        public Guid m_Id;

        /// <summary>
        /// Only the Guid is stored here, and the percentage is kept by the base class.
        /// </summary>
        public ClipReformatPercentCompleteEventArgs(Guid _Id, uint _Percentage)
            : base(_Percentage)
        {
            m_Id = _Id;
        }
    }

    /// <summary>
    /// Class definition for the Reformat Complete event
    /// </summary>
    public class ReformatCompleteEventArgs : EventArgs
    {
        public enumClipStatus m_Status;
        public int m_PercentComplete;
        /// <summary>
        /// The size is a signed 64-bit value, wider than the 32-bit unsigned m_MaxImageSize.
        /// </summary>
        public Int64 m_Size;
        public Images.enumPixelFormat m_PixelType;
        public int m_MaxWidth;
	    public int m_MaxHeight;
    	public uint m_MaxImageSize;

        public ReformatCompleteEventArgs( enumClipStatus _Status, int _PercentComplete, Int64 _Size, Images.enumPixelFormat _PixelType,
            int _MaxWidth, int _MaxHeight, uint _MaxImageSize )
        {
            m_Status = _Status;
            m_PercentComplete = _PercentComplete;
            m_Size = _Size;
            m_PixelType = _PixelType;
            m_MaxWidth = _MaxWidth;
            m_MaxHeight = _MaxHeight;
            m_MaxImageSize = _MaxImageSize;
        }
    }

    /// <summary>
    /// Class definition for the Clip Reformat Complete event
    /// </summary>
    public class ClipReformatCompleteEventArgs : ReformatCompleteEventArgs
    {
        public Guid m_Id;

        public ClipReformatCompleteEventArgs(Guid _Id, enumClipStatus _Status, int _PercentComplete, Int64 _Size, Images.enumPixelFormat _PixelType,
            int _MaxWidth, int _MaxHeight, uint _MaxImageSize)
            : base(_Status, _PercentComplete, _Size, _PixelType, _MaxWidth, _MaxHeight, _MaxImageSize)
        {
            m_Id = _Id;
        }
    }

    public class ExtractClipStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Identifies the clip by an int rather than by the Guid used in the reformat arguments.
        /// </summary>
        public int m_ClipId;
        public enumClipStatus m_Status;
        public int m_PercentComplete;

        public ExtractClipStatusEventArgs( int _ClipId, enumClipStatus _Status, int _PercentComplete)
        {
            m_ClipId = _ClipId;
            m_Status = _Status;
            m_PercentComplete = _PercentComplete;
        }
    }
}
