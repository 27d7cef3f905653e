// Stand-in for the helpers of the MediaFoundation .NET wrapper of Windows Media Foundation
// (MediaFoundation.Misc) that 001 calls: HRESULT checks and the interlace mode.
using System.Runtime.InteropServices;

namespace MediaFoundation.Misc
{
    public enum MFVideoInterlaceMode
    {
        Progressive = 2
    }

    public static class COMBase
    {
        public static bool Succeeded(int hr) { return hr >= 0; }
    }

    public static class MFError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            throw new COMException("Media Foundation error 0x" + hr.ToString("X8"), hr);
        }
    }
}
