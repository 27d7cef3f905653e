// The native halves of HindsightImageConvert: the C++ Bayer, white-balance and interpolation objects
// (opaque here, like the other native types of this assembly) and the global functions that delete
// them. Nothing here creates one (g_ConvertImage is managed code), so the pointers stay null; a
// delete frees the unmanaged block as the native delete did.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size=8)]
internal unsafe struct Bayer {
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
internal unsafe struct WhiteBalance {
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
internal unsafe struct Interpolation {
    private long data;
}

internal static unsafe class NativeModule {
    public static void* DeleteInterpolation(Interpolation* _pInterpolation, uint _Flags) {
        Marshal.FreeHGlobal((System.IntPtr)_pInterpolation);
        return _pInterpolation;
    }

    public static void* DeleteBayer(Bayer* _pBayer, uint _Flags) {
        Marshal.FreeHGlobal((System.IntPtr)_pBayer);
        return _pBayer;
    }

    public static void* DeleteWhiteBalance(WhiteBalance* _pWhiteBalance, uint _Flags) {
        Marshal.FreeHGlobal((System.IntPtr)_pWhiteBalance);
        return _pWhiteBalance;
    }

    public static void HindsightImage_DeletePointer_JPEGHindsightDecompressor(JPEGHindsightDecompressor* _pDecompressor) {
        Marshal.FreeHGlobal((System.IntPtr)_pDecompressor);
    }
}
