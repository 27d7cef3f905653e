/*
 * Wraps one unmanaged tagVARIANT per instance: the parameterless and copy constructors allocate it
 * with OleAut32.@new and run VariantInit, and the copy constructor then fills it through
 * VariantCopy. IsEmpty, IsArray, GetTypeVT and GetTypeManaged only read its vt. Clear drops the
 * value but keeps the record for reuse. Dispose reaches ReleaseVariant in either branch, which
 * clears the record, frees it and nulls the pointer. Members that read m_pV require an instance
 * that has not been disposed.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace ManagedVariant
{
    [DebuggerDisplay("{m_Value} ({m_sType})")]
    public partial class Variant : IDisposable
    {
        // The OLE VARIANT structure. Defined in C++/CLI module.
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        unsafe private tagVARIANT* m_pV;

        /// <summary>
        /// m_sType and m_Value feed the DebuggerDisplay text on the class, while the fields
        /// themselves are hidden from the debugger's field list.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string m_sType; //Type string

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        object m_Value; //Display value

        //--- Private functions-------------------------------------------

        void m_DebugPrint(string sFormat, params object[] Args)
        {
            string sMessage = null;
            string sUser = null;

            //1. Make a custom string with parameters passed in
            sUser = string.Format(sFormat, Args);

            //2. Put under our formatting 
            sMessage = string.Format("ManagedVariant: {0}", sUser);

            // For example, m_DebugPrint("vt={0}", 8) writes "ManagedVariant: vt=8" to the trace
            // listeners; a format with more placeholders than Args throws FormatException before
            // anything is written.
            Trace.WriteLine(sMessage);
        }

        //Converts from native VARTYPE enums to System.Type

        Type  m_VTTypeToSystemType(ushort vt)
        {
            Type type = null;

            // Only the listed codes map, and any other returns null, including 0 for an empty
            // variant. The array bit 0x2000 is matched only with 0x00C and 0x011, so 0x2011 gives
            // byte[] but 0x2008 gives null.
            switch (vt)
            {
                case (0x00C| 0x2000)://VT_ARRAY | VT_VARIANT
                    type = typeof(Variant[]);
                    break;

                case (0x00C)://VT_VARIANT
                    type = typeof(Variant);
                    break;

                case (0x008)://VT_BSTR
                    type = typeof(string);
                    break;

                case(0x005):
                    type = typeof(Double);
                    break;


                case (0x004):
                    type = typeof(float);
                    break;


                case (0x015):
                    type = typeof(ulong);
                    break;

                case(0x014):
                    type = typeof(long);
                    break;

                case (0x013):
                    type = typeof(uint);
                    break;

                case (0x003):
                    type = typeof(int);
                    break;

                case (0x012):
                    type = typeof(ushort);
                    break;

                case (0x002):
                    type = typeof(short);
                    break;

                case (0x011|0x2000): //We assume binary data
                    type = typeof(Byte[]);
                    break;
            }

            return type;
        }


        //This is what C++ destructors are compiled into in C++/CLI
        void Destroy() { ReleaseVariant(); }

        // IDisposable Member    
        unsafe void ReleaseVariant()
        {
            // The null check and the reset below make a second call do nothing, so Dispose can run
            // twice.
            if (m_pV != null)
            {
                //These two wrappers in C++/CLI module are in terms
                // of the native structs
                OleAut32.VariantClear(m_pV);
                // Clearing comes before delete so the payload handle is freed while the record can
                // still be read.
                OleAut32.delete(m_pV);
                m_pV = null;
            }
        } 


     

        //----- Public functions -------------------------------------------------

        public unsafe Variant(Variant vValue)
        {
            // @new throws on failure and returns unzeroed bytes, so VariantInit must run before
            // VariantCopy, whose SetValue clears the destination's payload; vValue must be
            // non-null and not disposed, since VariantCopy reads its record.
            m_pV = (tagVARIANT*)OleAut32.@new(sizeof(tagVARIANT ));

            if (m_pV != null)
            {
                OleAut32.VariantInit(m_pV);
                OleAut32.VariantCopy(m_pV, vValue.m_pV );
                m_SetDebuggerTypeString();
            }
        }

        public unsafe  Variant()
        {
            m_pV = (tagVARIANT*)OleAut32.@new(sizeof(tagVARIANT));

            if (m_pV != null)
            {
                OleAut32.VariantInit(m_pV);
                m_SetDebuggerTypeString();
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsEmpty()
        {

            // True only for vt 0, which VariantInit and Clear set; a variant holding a nonzero vt
            // with a null payload is not empty.
            if (m_pV->vt == 0)  //VT_EMPTY
            {
                return true;
            }
            else
            {
                return false;
            }
          
           
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsArray()
        {
            // Matches 0x200C exactly, so a byte array variant with vt 0x2011 reports false.
            if (m_pV->vt == (0x00C | 0x2000)) //VT_ARRAY|VT_VARIANT
            {
                return true;
            }
            else
            {
                return false;
            }


        }

        //Returns native VT (variant type specifier)
        public unsafe ushort  GetTypeVT()
        {
            // Returns the raw code, including flags such as 0x2000, with no mapping applied.
            return m_pV->vt;
        }

        public unsafe Type GetTypeManaged()
        {
            Type t = m_VTTypeToSystemType(m_pV->vt);
            return t;
        }

        public unsafe void Clear()
        {
            // Unlike Dispose, the record stays allocated, so the variant can be filled again;
            // afterwards IsEmpty is true.
            OleAut32.VariantClear(m_pV);
            m_SetDebuggerTypeString();
        }




        //-----Conversion operators  from  managed/CLR types to COM VARIANT    ----

        public static explicit operator Variant(byte[] Values)
        {
            Variant v = null;

            // Each conversion operator returns a new instance owning unmanaged memory; the caller
            // must Dispose it to free that memory.
            v = new Variant(Values );
       
            return v;
        }


        public static explicit operator Variant(string sValue)
        {
            Variant v = null;

            v = new Variant(sValue);

            return v;
        }

        public static explicit operator Variant(double dValue)
        {
            Variant v = null;

            v = new Variant(dValue);

            return v;
        }


        public static explicit operator Variant(float fValue)
        {
            Variant v = null;

            v = new Variant(fValue);

            return v;
        }


        public static explicit operator Variant(ulong nValue)
        {
            Variant v = null;

            v = new Variant(nValue );

            return v;
        }

        public static explicit operator Variant(long nValue)
        {
            Variant v = null;

            v = new Variant(nValue);

            return v;
        }

        public static explicit operator Variant(uint nValue)
        {
            Variant v = null;

            v = new Variant(nValue);

            return v;
        }

        public static explicit operator Variant(int nValue)
        {
            Variant v = null;

            v = new Variant(nValue);

            return v;
        }

        public static explicit operator Variant(ushort nValue)
        {
            Variant v = null;

            // The value is widened to uint first, so a ushort goes to the uint constructor.
            v = new Variant((uint)nValue);

            return v;
        }

        public static explicit operator Variant(short nValue)
        {
            Variant v = null;

            v = new Variant(nValue );

            return v;
        }



        #region IDisposable Members

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches end in ReleaseVariant, directly or through Destroy; an override that
            // skips the base call leaves the record and its handle allocated.
            if (disposing)
            {
                // Non-finalizer thread  
                Destroy();
            }
            else
            {
                // Finalizer thread
                ReleaseVariant();
            }
        }


        public void Dispose()
        {
            // Generate call to Dispose(true)
            Dispose(true);

            // Supress call to Finalize(); we are already cleaning up
            System.GC.SuppressFinalize(this);
        }



        #endregion
    }


  
}
