/*
 * Converts image buffers and holds raw pointers to native image objects behind a disposable
 * managed class. g_ConvertImage works only on the managed arrays passed to it: it either copies
 * the input as it is or, for an uncompressed field, rebuilds the whole frame by placing the field
 * lines and averaging the rows between them. Native objects are released in two groups. Dispose
 * frees the interpolation, Bayer and white-balance objects through DestroyNativeObjectsBase, while
 * the decompressor is freed only by g_Shutdown, so both calls are needed to release all four
 * pointers. Each release nulls its field, so calling either one again does nothing more. The
 * structs at the end are fixed-size blocks matching native byte sizes, with no readable members.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using ImageConvert;
using _calnoTo.Images;


[assembly: AssemblyTrademark("")]
[assembly: AssemblyCompany("Contoso Freight")]
[assembly: AssemblyDescription("Library to convert the Hindsight proprietary image formats to other standard formats such as JPG or PNG. The Hindsight formats are JPEG2000, GPJ, JPG, DLL. Image Converter original code was created by Jan Novak from Sample Imaging Ltd. sample-imaging.example, 1997")]
[assembly: AssemblyProduct("HindsightImageConverterAPI")]
[assembly: AssemblyTitle("HindsightImageConverterAPI")]
[assembly: AssemblyVersion("1.0.*")]
#pragma warning disable 1591

namespace HindsightImageConverterAPI {
    public class HindsightImageConvert : System.IDisposable {
        
        private uint m_MaxDataSizeOut;
        
        private byte[] m_pJPEGImageDataOut;
        
        private byte[] m_pInterpolationDataOut;
        
        private byte[] m_pBayerImageDataOut;
        
        private byte[] m_pJPEG2000DataIn;
        
        /// <summary>
        /// Released only by g_Shutdown. Neither Dispose overload touches it.
        /// </summary>
        private unsafe JPEGHindsightDecompressor* m_pJpegHindsightDecompressor;
        
        /// <summary>
        /// Released and nulled by DestroyNativeObjectsBase together with m_pWhiteBalance and
        /// m_pInterpolation.
        /// </summary>
        private unsafe Bayer* m_pBayer;
        
        private unsafe WhiteBalance* m_pWhiteBalance;
        
        private ImageConvert.ImageConverter m_pJpeg2000Compressor;
        
        private unsafe Interpolation* m_pInterpolation;
        
        /// <summary>
        /// Runs on the Dispose(true) path and does exactly what DestroyNativeObjectsBase does,
        /// which the Disposing == false path calls directly.
        /// </summary>
        private void DestroyNativeObjects() {
            this.DestroyNativeObjectsBase();
        }
        
        /// <summary>
        /// Frees the interpolation object, then the Bayer object, then the white-balance object.
        /// Each non-null pointer goes to its NativeModule delete function and its field is then set
        /// to null. A second call therefore finds all three null and deletes nothing.
        /// </summary>
        private unsafe void DestroyNativeObjectsBase() {
            WhiteBalance* wbal=default(WhiteBalance*);
            Bayer* bayer=default(Bayer*);
            Interpolation* interpolation=default(Interpolation*);
            void* interpolationResult;
            void* bayerResult;
            void* whiteBalanceResult;
            if ((this.m_pInterpolation != null)) {
                interpolation = this.m_pInterpolation;
                if ((interpolation != null)) {
                    interpolationResult = NativeModule.DeleteInterpolation(interpolation, 1u);
                    // Nulling right after the delete keeps a later Dispose from passing the same
                    // freed pointer to DeleteInterpolation again.
                    this.m_pInterpolation = null;
                }
                else {
                    interpolationResult = null;
                }
            }
            if ((this.m_pBayer != null)) {
                bayer = this.m_pBayer;
                if ((bayer != null)) {
                    bayerResult = NativeModule.DeleteBayer(bayer, 1u);
                    // Same delete-then-null step as for the interpolation object.
                    this.m_pBayer = null;
                }
                else {
                    bayerResult = null;
                }
            }
            if ((this.m_pWhiteBalance != null)) {
                wbal = this.m_pWhiteBalance;
                if ((wbal != null)) {
                    whiteBalanceResult = NativeModule.DeleteWhiteBalance(wbal, 1u);
                    // Same delete-then-null step. After this, all three pointers handled here are
                    // null.
                    this.m_pWhiteBalance = null;
                }
                else {
                    whiteBalanceResult = null;
                }
            }
        }
        
        /// <summary>
        /// Frees the decompressor, which Dispose leaves alive, and nulls the field. A repeated call
        /// finds it null and only writes the ENTER and LEAVE trace lines.
        /// </summary>
        public unsafe void g_Shutdown() {
            object[] args=new object[0];
            this.m_DebugPrint("g_Shutdown ENTER", args);
            if ((this.m_pJpegHindsightDecompressor != null)) {
                NativeModule.HindsightImage_DeletePointer_JPEGHindsightDecompressor(this.m_pJpegHindsightDecompressor);
                this.m_pJpegHindsightDecompressor = null;
            }
            object[] args1=new object[0];
            this.m_DebugPrint("g_Shutdown LEAVE", args1);
        }

        /// <summary>
        /// Turns the pixels of one legacy (Hindsight) image into those of a current clip image in
        /// _DataOut and returns their size. A field (FieldInterpolate with OddLine or EvenLine: every
        /// other line of a _Height-line frame) is interpolated to the whole frame, each missing line
        /// the mean of the lines above and below it (the one neighbour at the top or bottom edge).
        /// Compressed images and whole frames are copied as they are.
        /// </summary>
        public uint g_ConvertImage(byte[] _DataIn, uint _SizeIn, uint _Width, uint _Height, uint _Flags, byte[] _DataOut) {
            enumHSImageFlags flags = (enumHSImageFlags)_Flags;
            // Both bits are masked and compared to FieldInterpolate alone, so the interpolation
            // path runs only when FieldInterpolate is set and Compressed is clear. Flags with both
            // bits set, or neither, take the copy path. OddLine and EvenLine play no part in this
            // test.
            if ((flags & (enumHSImageFlags.FieldInterpolate | enumHSImageFlags.Compressed)) != enumHSImageFlags.FieldInterpolate) {
                // _DataOut must hold at least _SizeIn bytes, or BlockCopy throws an
                // ArgumentException.
                System.Buffer.BlockCopy(_DataIn, 0, _DataOut, 0, (int)_SizeIn);
                return _SizeIn;
            }
            // A field has half the frame's lines, rounded down. A _Height of 0 or 1 gives 0 here,
            // and the next line then throws DivideByZeroException.
            uint fieldLines = _Height / 2u;
            // Line width comes from the input size. For example, _SizeIn 30 with _Height 6 gives 3
            // field lines of 10 bytes each. Any remainder from an uneven division is dropped.
            uint lineBytes = _SizeIn / fieldLines;
            // With OddLine set, field lines fill output rows 1, 3, 5 and so on. Otherwise they
            // fill rows 0, 2, 4 and so on.
            uint fieldFirstLine = (flags & enumHSImageFlags.OddLine) != 0 ? 1u : 0u;
            for (uint line = 0u; line < fieldLines; line++) {
                System.Buffer.BlockCopy(_DataIn, (int)(line * lineBytes), _DataOut, (int)((2u * line + fieldFirstLine) * lineBytes), (int)lineBytes);
            }
            // Visits the rows of the other parity, which are the rows still missing. This loop
            // must come after the copy loop because it reads the copied rows back from _DataOut.
            // The neighbours of a missing row are always field rows, so filling in place never
            // reads a row this loop has already written.
            for (uint line = 1u - fieldFirstLine; line < _Height; line += 2u) {
                for (uint b = 0u; b < lineBytes; b++) {
                    // -1 marks a missing neighbour. Pixel bytes lie in 0 to 255, so the marker
                    // cannot match a real value.
                    int above = line > 0u ? _DataOut[(line - 1u) * lineBytes + b] : -1;
                    int below = line + 1u < _Height ? _DataOut[(line + 1u) * lineBytes + b] : -1;
                    // With two neighbours, the mean rounds half up: 10 and 13 give (10 + 13 + 1) /
                    // 2 = 12. At an edge, the one neighbour is copied. With EvenLine and _Height
                    // 6, row 5 has no row 6 and takes row 4. With OddLine, row 0 takes row 1.
                    _DataOut[line * lineBytes + b] = (byte)(above < 0 ? below : below < 0 ? above : (above + below + 1) / 2);
                }
            }
            // The full frame size, 10 × 6 = 60 in the example. _DataOut must hold this many bytes,
            // or the indexing above throws IndexOutOfRangeException.
            return lineBytes * _Height;
        }
        
        /// <summary>
        /// Goes through string.Format, so braces in sFormat are treated as placeholders filled from
        /// Args. The class name is then prefixed and the result goes to the Trace listeners.
        /// </summary>
        private void m_DebugPrint(string sFormat, params object[] Args) {
            string sMsg=null;
            string s=null;
            s = string.Format(sFormat, Args);
            sMsg = string.Format("HindsightImageConvert: {0}", s);
            System.Diagnostics.Trace.WriteLine(sMsg);
        }
        
        /// <summary>
        /// Both branches end in DestroyNativeObjectsBase, so the Disposing flag changes nothing
        /// here. The decompressor stays allocated until g_Shutdown. The U1 marshalling passes the
        /// bool as one byte.
        /// </summary>
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool Disposing) {
            if (Disposing) {
				this.DestroyNativeObjects();
            }
            else {
				this.DestroyNativeObjectsBase();
            }
        }
        
        /// <summary>
        /// Frees the native objects first. SuppressFinalize then tells the garbage collector not to
        /// run a finalizer for this instance.
        /// </summary>
        public void Dispose() {
			Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}

#region Types
/// <summary>
/// Each struct below reserves a native type's byte size through StructLayout Size and has one
/// private field. Managed code can point to or copy it but not read its members. The field's type,
/// int or long, sets the alignment to 4 or 8 bytes.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=4)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct HDC__ {
    private int data;
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=4)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct HINSTANCE__ {
    private int data;
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=4)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct HWND__ {
    private int data;
}

/// <summary>
/// ImageProps reserves 20 bytes with int alignment. No member here reads them.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=20)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(64)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct ImageProps {
    private int data;
}

/// <summary>
/// Held only by pointer in m_pJpegHindsightDecompressor. Its 32 bytes are freed by native code
/// through g_Shutdown.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=32)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(64)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct JPEGHindsightDecompressor {
    private long data;
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct _EXCEPTION_POINTERS {
    private long data;
}

/// <summary>
/// 16 bytes with int alignment. UnsafeValueType marks it for the runtime's buffer-overrun checks
/// when it is a local.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct _GUID {
    private int data;
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct _SECURITY_ATTRIBUTES {
    private long data;
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=64)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct _TP_CALLBACK_ENVIRON {
    private long data;
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=48)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct _iobuf {
    private long data;
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct _ldiv_t {
    private int data;
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct UnnamedNativeType {
    private long data;
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct localeinfo_struct {
    private long data;
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=56)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct tagACTCTXW {
    private long data;
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=48)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct tagMSG {
    private long data;
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct tagPROPVARIANT {
    
    private long data;
    
    /// <summary>
    /// A nested type, not a field, so it adds nothing to tagPROPVARIANT's 24 bytes. Explicit layout
    /// lets member offsets overlap, though it declares only the nested Inner type.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=24)]
    [System.Runtime.CompilerServices.NativeCppClass()]
    [Microsoft.VisualC.MiscellaneousBits(66)]
    [Microsoft.VisualC.DebugInfoInPDB()]
    internal unsafe struct Union {
        
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
        [System.Runtime.CompilerServices.NativeCppClass()]
        [Microsoft.VisualC.MiscellaneousBits(65)]
        [Microsoft.VisualC.DebugInfoInPDB()]
        internal unsafe struct Inner {
            private long data;
        }
    }
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct tagRECT {
    private int data;
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=56)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct tagTEXTMETRICA {
    private int data;
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct tagVARIANT {
    
    private long data;
    
    /// <summary>
    /// Like the union in tagPROPVARIANT, this nested 24-byte type is not stored inside tagVARIANT
    /// and takes none of its size.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=24)]
    [System.Runtime.CompilerServices.NativeCppClass()]
    [Microsoft.VisualC.MiscellaneousBits(66)]
    [Microsoft.VisualC.DebugInfoInPDB()]
    internal unsafe struct Union {
        
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
        [System.Runtime.CompilerServices.NativeCppClass()]
        [Microsoft.VisualC.MiscellaneousBits(65)]
        [Microsoft.VisualC.DebugInfoInPDB()]
        internal unsafe struct Inner {
            
            private long data;
            
            /// <summary>
            /// A further nested 16-byte explicit-layout type, holding only the Record type
            /// declaration.
            /// </summary>
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
            [System.Runtime.CompilerServices.NativeCppClass()]
            [Microsoft.VisualC.MiscellaneousBits(66)]
            [Microsoft.VisualC.DebugInfoInPDB()]
            internal unsafe struct ValueUnion {
                
                [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
                [System.Runtime.CompilerServices.NativeCppClass()]
                [Microsoft.VisualC.MiscellaneousBits(65)]
                [Microsoft.VisualC.DebugInfoInPDB()]
                internal unsafe struct Record {
                    private long data;
                }
            }
        }
    }
}

/// <summary>
/// 36 bytes with int alignment, a multiple of 4, so no padding is needed beyond Size.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=36)]
[System.Runtime.CompilerServices.NativeCppClass()]
[Microsoft.VisualC.MiscellaneousBits(65)]
[Microsoft.VisualC.DebugInfoInPDB()]
internal unsafe struct tm {
    private int data;
}

namespace RuntimeDetails {
    /// <summary>
    /// LanguageSupport and ActivationContext reserve 8 and 24 bytes with long alignment. Like the
    /// structs above, they expose no members.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
    [System.Runtime.CompilerServices.NativeCppClass()]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [Microsoft.VisualC.DebugInfoInPDB()]
    internal unsafe struct LanguageSupport {
        private long data;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [System.Runtime.CompilerServices.NativeCppClass()]
    [Microsoft.VisualC.DebugInfoInPDB()]
    internal unsafe struct ActivationContext {
        private long data;
    }
}
#endregion

#pragma warning restore 1591
