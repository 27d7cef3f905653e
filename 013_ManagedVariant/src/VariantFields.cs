/*
 * Extends a Variant wrapper with field lists and a binary form. Every value change goes through
 * m_Set, which stores the value under a VT code through OleAut32 and refreshes the debugger
 * strings; m_Get reads the value back. A field list is a List<object> stored under
 * VT_ARRAY|VT_VARIANT and created by m_Fields when the first field is added. ToByteArray and
 * FromByteArray walk values recursively through m_Write and m_Read, which switch on the same VT
 * codes. The conversion operators and IConvertible members hand m_Get's value to System.Convert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ManagedVariant
{
    /// <summary>
    /// OLE VARTYPE codes. XmlTree stores these numbers in its files.
    /// </summary>
    public enum enum_VARENUM : ushort
    {
        /// <summary>
        /// m_Write, m_Read and m_VTOf switch on these numbers as literals, so a value changed here
        /// no longer matches them or data already written.
        /// </summary>
        VT_EMPTY = 0,
        VT_I2 = 2,
        VT_I4 = 3,
        VT_R4 = 4,
        VT_R8 = 5,
        VT_DATE = 7,
        VT_BSTR = 8,
        VT_BOOL = 11,
        VT_VARIANT = 12,
        VT_I1 = 16,
        VT_UI1 = 17,
        VT_UI2 = 18,
        VT_UI4 = 19,
        VT_I8 = 20,
        VT_UI8 = 21,
        /// <summary>
        /// VT_ARRAY is a flag OR-ed onto an element type, as in VT_FIELDS and VT_BYTES below.
        /// </summary>
        VT_ARRAY = 0x2000,
    }

    public enum enumCLSCTX : uint
    {
        CLSCTX_INPROC_SERVER = 1,
        CLSCTX_INPROC_HANDLER = 2,
        CLSCTX_LOCAL_SERVER = 4,
        CLSCTX_REMOTE_SERVER = 16,
        /// <summary>
        /// CLSCTX_ALL is the OR of the four flags above: 1 | 2 | 4 | 16 = 23.
        /// </summary>
        CLSCTX_ALL = 23,
    }

    /// <summary>
    /// The field list half of Variant. A field list is VT_ARRAY|VT_VARIANT: fields added as a
    /// Variant come back from GetField as a Variant, all others as the boxed value they were
    /// added as. A table is a field list whose fields are rows.
    ///
    /// ToByteArray writes, little-endian and recursively: [ushort vt][value]. Numbers in their own
    /// size, BSTR as int32 character count (-1 for null) and UTF-16, VT_ARRAY|VT_UI1 as int32
    /// length and bytes, VT_ARRAY|VT_VARIANT as int32 count and the fields, VT_VARIANT as the
    /// nested variant, VT_EMPTY as nothing.
    /// </summary>
    public partial class Variant : IConvertible
    {
        /// <summary>
        /// 0x2000 | 12 gives 0x200C for field lists, and 0x2000 | 17 gives 0x2011 for byte arrays.
        /// </summary>
        const ushort VT_FIELDS = (ushort)enum_VARENUM.VT_ARRAY | (ushort)enum_VARENUM.VT_VARIANT;
        const ushort VT_BYTES = (ushort)enum_VARENUM.VT_ARRAY | (ushort)enum_VARENUM.VT_UI1;

        /// <summary>
        /// Each constructor passes the VT literal for its type, for example 18 (VT_UI2) for ushort
        /// and 21 (VT_UI8) for ulong.
        /// </summary>
        public Variant(short nValue) : this() { m_Set(2, nValue); }
        public Variant(ushort nValue) : this() { m_Set(18, nValue); }
        public Variant(int nValue) : this() { m_Set(3, nValue); }
        public Variant(uint nValue) : this() { m_Set(19, nValue); }
        public Variant(long nValue) : this() { m_Set(20, nValue); }
        public Variant(ulong nValue) : this() { m_Set(21, nValue); }
        public Variant(float fValue) : this() { m_Set(4, fValue); }
        public Variant(double dValue) : this() { m_Set(5, dValue); }
        public Variant(string sValue) : this() { m_Set(8, sValue); }
        public Variant(byte[] Values) : this() { m_Set(VT_BYTES, Values); }

        /// <summary>
        /// Each element passes through ArrayAddField, so enums are stored as numbers and nested
        /// arrays as nested Variants. An unsupported element throws after the earlier elements were
        /// already added. An empty array adds nothing and leaves the variant as this() set it.
        /// </summary>
        public Variant(object[] Fields) : this()
        {
            foreach (object o in Fields)
            {
                ArrayAddField(o);
            }
        }

        ~Variant()
        {
            Dispose(false);
        }

        unsafe object m_Get()
        {
            return OleAut32.GetValue(m_pV);
        }

        unsafe void m_Set(ushort vt, object value)
        {
            OleAut32.SetValue(m_pV, vt, value);
            m_SetDebuggerTypeString();
        }

        /// <summary>
        /// m_sType and m_Value only mirror the current value for the debugger; a null from
        /// GetTypeManaged shows as "Empty".
        /// </summary>
        void m_SetDebuggerTypeString()
        {
            Type t = GetTypeManaged();
            m_sType = t == null ? "Empty" : t.Name;
            m_Value = m_Get();
        }

        // Fields of a list, created on first use; a variant that held a value becomes a list.
        unsafe List<object> m_Fields()
        {
            // A list is reused only when the stored vt is VT_FIELDS; otherwise the current value
            // is replaced by an empty list, so Variant(5) followed by ArrayAddField("a") holds
            // just "a".
            List<object> fields = m_Get() as List<object>;
            if (fields == null || m_pV->vt != VT_FIELDS)
            {
                fields = new List<object>();
                m_Set(VT_FIELDS, fields);
            }
            return fields;
        }

        /// <summary>
        /// string and byte[] are tested before the switch because their TypeCodes, String and
        /// Object, have no case; decimal, char and every other type reach the throw.
        /// </summary>
        static ushort m_VTOf(object o)
        {
            if (o == null) return 0;
            if (o is Variant) return 12;
            if (o is string) return 8;
            if (o is byte[]) return VT_BYTES;
            switch (Type.GetTypeCode(o.GetType()))
            {
                case TypeCode.Int16: return 2;
                case TypeCode.Int32: return 3;
                case TypeCode.Single: return 4;
                case TypeCode.Double: return 5;
                case TypeCode.DateTime: return 7;
                case TypeCode.Boolean: return 11;
                case TypeCode.SByte: return 16;
                case TypeCode.Byte: return 17;
                case TypeCode.UInt16: return 18;
                case TypeCode.UInt32: return 19;
                case TypeCode.Int64: return 20;
                case TypeCode.UInt64: return 21;
            }
            throw new ArgumentException("Variant cannot hold a " + o.GetType().Name);
        }

        public void ArrayAddField(object Value)
        {
            // The list receives a new Variant built from the argument, not the caller's own
            // object.
            if (Value is Variant)
            {
                Value = new Variant((Variant)Value);
            }
            else if (Value is Enum)
            {
                // An enum is stored as its underlying integral value, so an int-based enum value 3
                // is kept as the int 3 and serializes as VT_I4.
                Value = Convert.ChangeType(Value, Enum.GetUnderlyingType(Value.GetType()));
            }
            else if (Value is object[])
            {
                Value = new Variant((object[])Value);
            }
            // Called only for its check: an unsupported value throws before m_Fields runs, so
            // neither the list nor a scalar value held so far is touched.
            m_VTOf(Value);
            m_Fields().Add(Value);
            // Add changes the list without going through m_Set, so the debugger strings are
            // refreshed here.
            m_SetDebuggerTypeString();
        }

        /// <summary>
        /// Each row is a Variant field list of its columns, which is what GetField(Column, Row)
        /// casts to; a call with no arguments adds an empty row.
        /// </summary>
        public void ArrayAddRow(params object[] Columns)
        {
            m_Fields().Add(new Variant(Columns));
            m_SetDebuggerTypeString();
        }

        public object GetField(int Index)
        {
            // A Variant field is handed out as a new Variant built from it. An index out of range
            // throws from List. A variant holding no list throws InvalidCastException, or
            // NullReferenceException when m_Get returns null.
            object o = ((List<object>)m_Get())[Index];
            return o is Variant ? new Variant((Variant)o) : o;
        }

        public object GetField(int Column, int Row)
        {
            // Row is looked up first, then Column within it; a row that is not a Variant throws
            // InvalidCastException.
            return ((Variant)((List<object>)m_Get())[Row]).GetField(Column);
        }

        public int GetNumFields()
        {
            // Any value other than a field list counts as 0 fields.
            List<object> fields = m_Get() as List<object>;
            return fields == null ? 0 : fields.Count;
        }

        public int GetNumRows()
        {
            // Rows are the table's fields, so the two counts are the same.
            return GetNumFields();
        }

        public unsafe byte[] ToByteArray()
        {
            MemoryStream ms = new MemoryStream();
            // BinaryWriter writes numbers little-endian, and the Unicode encoding makes each char
            // two bytes, matching a BSTR length that counts characters.
            BinaryWriter w = new BinaryWriter(ms, Encoding.Unicode);
            // The top-level vt comes from the VARIANT itself; Variant(7) gives 6 bytes: 03 00 then
            // 07 00 00 00.
            m_Write(w, m_pV->vt, m_Get());
            w.Flush();
            return ms.ToArray();
        }

        public void FromByteArray(byte[] Data)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(Data), Encoding.Unicode);
            // Data too short for the vt or the value throws EndOfStreamException; bytes after the
            // value are ignored.
            ushort vt = r.ReadUInt16();
            // m_Set runs only after the whole value has been read, so data that fails anywhere
            // leaves this variant unchanged.
            m_Set(vt, m_Read(r, vt));
        }

        // Reads what ToByteArray wrote, as FromByteArray does.
        public void FromByteArrayEx(byte[] Data)
        {
            FromByteArray(Data);
        }

        static void m_Write(BinaryWriter w, ushort vt, object o)
        {
            w.Write(vt);
            switch (vt)
            {
                case 0: break;
                case 2: w.Write((short)o); break;
                case 3: w.Write((int)o); break;
                case 4: w.Write((float)o); break;
                case 5: w.Write((double)o); break;
                // DateTime is stored as an OLE Automation date double, and FromOADate reads it
                // back only to millisecond precision.
                case 7: w.Write(((DateTime)o).ToOADate()); break;
                case 8:
                    // A null string writes -1 and no characters; an empty string writes 0 and
                    // reads back as "", not null.
                    w.Write(o == null ? -1 : ((string)o).Length);
                    if (o != null) w.Write(((string)o).ToCharArray());
                    break;
                // Booleans use -1 for true and 0 for false; m_Read treats any non-zero value as
                // true.
                case 11: w.Write((bool)o ? (short)-1 : (short)0); break;
                // A nested variant writes its own vt and value after the 12, so a field holding
                // Variant(5) becomes 0C 00 03 00 05 00 00 00.
                case 12: ((Variant)o).m_WriteSelf(w); break;
                case 16: w.Write((sbyte)o); break;
                case 17: w.Write((byte)o); break;
                case 18: w.Write((ushort)o); break;
                case 19: w.Write((uint)o); break;
                case 20: w.Write((long)o); break;
                case 21: w.Write((ulong)o); break;
                case VT_BYTES:
                    w.Write(((byte[])o).Length);
                    w.Write((byte[])o);
                    break;
                // Field vts come from m_VTOf on each stored object, so ["a", 1] writes 0C 20, 02
                // 00 00 00, 08 00, 01 00 00 00, 61 00, 03 00, 01 00 00 00: 20 bytes in all.
                case VT_FIELDS:
                    List<object> fields = (List<object>)o;
                    w.Write(fields.Count);
                    foreach (object f in fields)
                    {
                        m_Write(w, m_VTOf(f), f);
                    }
                    break;
                default:
                    throw new NotSupportedException("VT " + vt);
            }
        }

        /// <summary>
        /// Lets the static m_Write reach a nested variant's own vt and value.
        /// </summary>
        unsafe void m_WriteSelf(BinaryWriter w)
        {
            m_Write(w, m_pV->vt, m_Get());
        }

        static object m_Read(BinaryReader r, ushort vt)
        {
            switch (vt)
            {
                case 0: return null;
                case 2: return r.ReadInt16();
                case 3: return r.ReadInt32();
                case 4: return r.ReadSingle();
                case 5: return r.ReadDouble();
                case 7: return DateTime.FromOADate(r.ReadDouble());
                case 8:
                    int nChars = r.ReadInt32();
                    if (nChars < 0) return null;
                    // ReadChars returns fewer than nChars only when the stream runs out, and that
                    // case becomes EndOfStreamException.
                    char[] c = r.ReadChars(nChars);
                    if (c.Length != nChars) throw new EndOfStreamException();
                    return new string(c);
                case 11: return r.ReadInt16() != 0;
                case 12:
                    Variant v = new Variant();
                    ushort vtNested = r.ReadUInt16();
                    v.m_Set(vtNested, m_Read(r, vtNested));
                    return v;
                case 16: return r.ReadSByte();
                case 17: return r.ReadByte();
                case 18: return r.ReadUInt16();
                case 19: return r.ReadUInt32();
                case 20: return r.ReadInt64();
                case 21: return r.ReadUInt64();
                case VT_BYTES:
                    // A negative length makes ReadBytes throw ArgumentOutOfRangeException.
                    int nBytes = r.ReadInt32();
                    byte[] b = r.ReadBytes(nBytes);
                    if (b.Length != nBytes) throw new EndOfStreamException();
                    return b;
                case VT_FIELDS:
                    // A negative count runs the loop zero times and yields an empty list.
                    int nFields = r.ReadInt32();
                    List<object> fields = new List<object>();
                    for (int i = 0; i < nFields; i++)
                    {
                        // Each field carries its own vt, so fields come back as plain values, and
                        // VT_VARIANT fields come back as Variant objects.
                        fields.Add(m_Read(r, r.ReadUInt16()));
                    }
                    return fields;
                default:
                    throw new ArgumentException("Byte array holds no Variant (VT " + vt + ")");
            }
        }

        //-----Conversion operators from COM VARIANT to managed/CLR types ----

        public static explicit operator short(Variant v) { return Convert.ToInt16(v.m_Get()); }
        /// <summary>
        /// Casts go through Convert, which rounds halves to even (a VT_R8 2.5 cast to int gives 2)
        /// and throws OverflowException when the value does not fit; a null from m_Get converts to
        /// 0.
        /// </summary>
        public static explicit operator ushort(Variant v) { return Convert.ToUInt16(v.m_Get()); }
        public static explicit operator int(Variant v) { return Convert.ToInt32(v.m_Get()); }
        public static explicit operator uint(Variant v) { return Convert.ToUInt32(v.m_Get()); }
        public static explicit operator long(Variant v) { return Convert.ToInt64(v.m_Get()); }
        public static explicit operator ulong(Variant v) { return Convert.ToUInt64(v.m_Get()); }
        public static explicit operator float(Variant v) { return Convert.ToSingle(v.m_Get()); }
        public static explicit operator double(Variant v) { return Convert.ToDouble(v.m_Get()); }
        /// <summary>
        /// Convert.ToString turns a null value into "" rather than null.
        /// </summary>
        public static explicit operator string(Variant v) { return Convert.ToString(v.m_Get()); }

        #region IConvertible Members

        /// <summary>
        /// A null from GetTypeManaged gives TypeCode.Empty.
        /// </summary>
        public TypeCode GetTypeCode() { return Type.GetTypeCode(GetTypeManaged()); }
        /// <summary>
        /// Each member hands the stored value and provider to Convert, so a VT_I4 of 300 makes
        /// ToByte throw OverflowException.
        /// </summary>
        public bool ToBoolean(IFormatProvider p) { return Convert.ToBoolean(m_Get(), p); }
        public byte ToByte(IFormatProvider p) { return Convert.ToByte(m_Get(), p); }
        public char ToChar(IFormatProvider p) { return Convert.ToChar(m_Get(), p); }
        public DateTime ToDateTime(IFormatProvider p) { return Convert.ToDateTime(m_Get(), p); }
        public decimal ToDecimal(IFormatProvider p) { return Convert.ToDecimal(m_Get(), p); }
        public double ToDouble(IFormatProvider p) { return Convert.ToDouble(m_Get(), p); }
        public short ToInt16(IFormatProvider p) { return Convert.ToInt16(m_Get(), p); }
        public int ToInt32(IFormatProvider p) { return Convert.ToInt32(m_Get(), p); }
        public long ToInt64(IFormatProvider p) { return Convert.ToInt64(m_Get(), p); }
        public sbyte ToSByte(IFormatProvider p) { return Convert.ToSByte(m_Get(), p); }
        public float ToSingle(IFormatProvider p) { return Convert.ToSingle(m_Get(), p); }
        public string ToString(IFormatProvider p) { return Convert.ToString(m_Get(), p); }
        /// <summary>
        /// ChangeType throws InvalidCastException when the stored value does not implement
        /// IConvertible, as a field list's List does, and the target is not the value's own type.
        /// </summary>
        public object ToType(Type t, IFormatProvider p) { return Convert.ChangeType(m_Get(), t, p); }
        public ushort ToUInt16(IFormatProvider p) { return Convert.ToUInt16(m_Get(), p); }
        public uint ToUInt32(IFormatProvider p) { return Convert.ToUInt32(m_Get(), p); }
        public ulong ToUInt64(IFormatProvider p) { return Convert.ToUInt64(m_Get(), p); }

        #endregion
    }
}
