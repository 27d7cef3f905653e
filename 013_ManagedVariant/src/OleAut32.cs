/*
 * Defines fixed-size opaque structs, the tagVARIANT record that Variant points at, and static
 * helpers that allocate, fill, read, copy and clear such records. A tagVARIANT keeps its value
 * outside the record: payload is a GCHandle turned into an IntPtr, or zero for none. Memory from
 * @new is not zeroed, so VariantInit must set vt and payload before any helper reads payload.
 * VariantClear must also run before delete, or the handle outlives the record.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace ManagedVariant
{
    /// <summary>
    /// Each struct through __s_GUID declares one field at its start and a Size at least that large;
    /// NativeRecord's int covers 4 of its 12 bytes, and the rest has no name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [DebugInfoInPDB]
    [MiscellaneousBits(65)]
    [NativeCppClass]
    internal struct NativeRecord
    {
        // Fields
        private int data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    [MiscellaneousBits(64)]
    [DebugInfoInPDB]
    internal struct CSRVariant
    {
        // Fields
        private long data;
    }

    /// <summary>
    /// EHParameters is only nested by name; the outer struct has no field of that type, so its 64
    /// bytes come from Size alone.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    [MiscellaneousBits(65)]
    [NativeCppClass]
    [DebugInfoInPDB]
    internal struct EHExceptionRecord
    {
        // Fields
        private long data;

        // Nested Types
        [StructLayout(LayoutKind.Sequential, Size = 32)]
        [NativeCppClass]
        [DebugInfoInPDB]
        [CLSCompliant(false)]
        [MiscellaneousBits(65)]
        public struct EHParameters
        {
            // Fields
            private long data;
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [MiscellaneousBits(65)]
    [DebugInfoInPDB]
    [NativeCppClass]
    internal struct HDC__
    {
        // Fields
        private int unused;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [MiscellaneousBits(65)]
    [NativeCppClass]
    [DebugInfoInPDB]
    internal struct HINSTANCE__
    {
        // Fields
        private int unused;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [MiscellaneousBits(65)]
    [DebugInfoInPDB]
    [NativeCppClass]
    internal struct HWND__
    {
        // Fields
        private int unused;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [MiscellaneousBits(65)]
    [DebugInfoInPDB]
    [NativeCppClass]
    internal struct IDispatch
    {
        // Fields
        private long data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [MiscellaneousBits(65)]
    [DebugInfoInPDB]
    [NativeCppClass]
    internal struct IErrorInfo
    {
        // Fields
        private long data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    [MiscellaneousBits(65)]
    [DebugInfoInPDB]
    internal struct IUnknown
    {
        // Fields
        private long data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [DebugInfoInPDB]
    [MiscellaneousBits(65)]
    [NativeCppClass]
    internal struct _EXCEPTION_POINTERS
    {
        // Fields
        private long data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [UnsafeValueType]
    [NativeCppClass]
    [DebugInfoInPDB]
    [MiscellaneousBits(65)]
    internal struct _GUID
    {
        // Fields
        private int Data1;
    }

    [StructLayout(LayoutKind.Sequential, Size = 36)]
    [DebugInfoInPDB]
    [MiscellaneousBits(65)]
    [NativeCppClass]
    internal struct _s__RTTIBaseClassDescriptor2
    {
        // Fields
        private int pTypeDescriptor;
    }

    [StructLayout(LayoutKind.Sequential, Size = 20)]
    [NativeCppClass]
    [DebugInfoInPDB]
    [MiscellaneousBits(65)]
    internal struct _s__RTTIClassHierarchyDescriptor
    {
        // Fields
        private int signature;
    }

    [StructLayout(LayoutKind.Sequential, Size = 36)]
    [MiscellaneousBits(65)]
    [DebugInfoInPDB]
    [NativeCppClass]
    internal struct _s__RTTICompleteObjectLocator2
    {
        // Fields
        private int signature;
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [MiscellaneousBits(65)]
    [NativeCppClass]
    [DebugInfoInPDB]
    internal struct _SECURITY_ATTRIBUTES
    {
        // Fields
        private long nLength;
    }

    [StructLayout(LayoutKind.Sequential, Size = 64)]
    [DebugInfoInPDB]
    [MiscellaneousBits(65)]
    [NativeCppClass]
    internal struct _TP_CALLBACK_ENVIRON
    {
        // Fields
        private long Version;
    }

    /// <summary>
    /// As with EHParameters, Data_t's 24 bytes are not part of _bstr_t, whose 8 bytes are just
    /// m_Data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [DebugInfoInPDB]
    [NativeCppClass]
    [MiscellaneousBits(64)]
    internal struct _bstr_t
    {
        // Fields
        private long m_Data;

        // Nested Types
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        [DebugInfoInPDB]
        [NativeCppClass]
        [MiscellaneousBits(64)]
        internal struct Data_t
        {
            // Fields
            private long RefCount;
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    [MiscellaneousBits(64)]
    [DebugInfoInPDB]
    internal struct _com_error
    {
        // Fields
        private long m_hresult;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    [DebugInfoInPDB]
    [MiscellaneousBits(65)]
    internal struct _ldiv_t
    {
        // Fields
        private int quot;
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [MiscellaneousBits(65)]
    [DebugInfoInPDB]
    [UnsafeValueType]
    [NativeCppClass]
    internal struct __s_GUID
    {
        // Fields
        private int Data1;
    }

    /// <summary>
    /// The OLE VARIANT that Variant points at. The value itself lives on the managed heap and the
    /// variant keeps a GCHandle to it, so OleAut32 below does the work of oleaut32 in managed code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct tagVARIANT
    {
        public ushort vt;
        public ushort wReserved1;
        public ushort wReserved2;
        public ushort wReserved3;
        /// <summary>
        /// Holds zero or an IntPtr from GCHandle.ToIntPtr; after the four ushorts it sits at offset
        /// 8, so the struct is 16 bytes in a 64-bit process and 12 in a 32-bit one.
        /// </summary>
        public IntPtr payload;
    }

    /// <summary>
    /// The global functions of the C++/CLI module: operator new and delete, and the VARIANT
    /// functions of oleaut32 over tagVARIANT.
    /// </summary>
    internal static unsafe class OleAut32
    {
        public static void* @new(int size)
        {
            // AllocHGlobal returns uninitialized bytes and throws OutOfMemoryException on failure
            // rather than returning null.
            return (void*)Marshal.AllocHGlobal(size);
        }

        public static void delete(void* p)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }

        public static void VariantInit(tagVARIANT* pV)
        {
            // Only vt and payload are reset; on a record that still holds a handle this loses the
            // handle unfreed, which is why VariantClear frees before it reinitializes.
            pV->vt = 0;
            pV->payload = IntPtr.Zero;
        }

        public static int VariantClear(tagVARIANT* pV)
        {
            // A zero payload means no value, so clearing an empty or already cleared record does
            // nothing.
            if (pV->payload != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(pV->payload).Free();
            }
            VariantInit(pV);
            return 0;
        }

        public static object GetValue(tagVARIANT* pV)
        {
            // The caller gets the object itself, not a copy, so a change to a mutable value such
            // as an array is seen through the variant.
            return pV->payload == IntPtr.Zero ? null : GCHandle.FromIntPtr(pV->payload).Target;
        }

        public static void SetValue(tagVARIANT* pV, ushort vt, object value)
        {
            // Frees the previous handle; without this the old value would stay rooted by a handle
            // nothing can reach.
            VariantClear(pV);
            // vt is kept even for a null value: SetValue(p, 0x008, null) leaves vt 0x008 and
            // payload zero, and GetValue then returns null.
            pV->vt = vt;
            if (value != null)
            {
                pV->payload = GCHandle.ToIntPtr(GCHandle.Alloc(value));
            }
        }

        /// <summary>
        /// Copies the value; a field list is copied with every nested variant, so the two
        /// variants share nothing that either can change.
        /// </summary>
        public static int VariantCopy(tagVARIANT* pDest, tagVARIANT* pSrc)
        {
            // The value is read before SetValue clears pDest, so this local keeps it alive even
            // when pDest and pSrc are the same record.
            object value = GetValue(pSrc);
            System.Collections.Generic.List<object> fields = value as System.Collections.Generic.List<object>;
            if (fields != null)
            {
                // ConvertAll builds a new list; each Variant element goes through the copy
                // constructor, which allocates its own record and calls VariantCopy again, so
                // lists held by nested Variants are copied at any depth, while other elements are
                // shared.
                value = fields.ConvertAll(f => f is Variant ? new Variant((Variant)f) : f);
            }
            // Any other value, such as a boxed number, string or byte array, gets a new handle to
            // the same object.
            SetValue(pDest, pSrc->vt, value);
            return 0;
        }
    }
}
