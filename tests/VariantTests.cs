/*
 * Tests Variant's byte serialisation through RoundTrip, which writes a Variant to bytes and reads
 * them into a fresh one. The tests cover scalar types, nested lists and tables, empty values, VT
 * types and conversions, copying, and malformed input.
 */
using System;
using ManagedVariant;
using Xunit;

namespace Tests
{
    public class VariantTests
    {
        static Variant RoundTrip(Variant v)
        {
            Variant back = new Variant();
            back.FromByteArray(v.ToByteArray());
            return back;
        }

        [Fact]
        public void EachValueTypeRoundTripsAsItWasAdded()
        {
            // Each entry is a different CLR type, plus null and a byte array. Every one must come
            // back equal and, when not null, as exactly the same type, so -4 must stay int and 5u
            // must stay uint.
            object[] values = { (short)-2, (ushort)3, -4, 5u, -6L, 7UL, 1.5f, 2.25, "text", null, new byte[] { 1, 2, 3 } };
            Variant v = new Variant(values);
            Variant back = RoundTrip(v);
            Assert.Equal(values.Length, back.GetNumFields());
            for (int i = 0; i < values.Length; i++)
            {
                Assert.Equal(values[i], back.GetField(i));
                if (values[i] != null) Assert.IsType(values[i].GetType(), back.GetField(i));
            }
        }

        [Fact]
        public void NestedListAndTableComeBackAsVariants()
        {
            Variant inner = new Variant();
            inner.ArrayAddField(42);
            inner.ArrayAddField("in");
            Variant table = new Variant();
            // Rows are added from separate arguments and from an object array, and both give
            // two-column rows.
            table.ArrayAddRow("a", 1);
            table.ArrayAddRow(new object[] { "b", 2 });
            Variant v = new Variant();
            v.ArrayAddField(inner);
            v.ArrayAddField(table);
            v.ArrayAddField(new Variant());

            Variant back = RoundTrip(v);
            Variant innerBack = (Variant)back.GetField(0);
            Assert.Equal(42, innerBack.GetField(0));
            Assert.Equal("in", innerBack.GetField(1));
            Variant tableBack = (Variant)back.GetField(1);
            Assert.Equal(2, tableBack.GetNumRows());
            // GetField takes column then row. (0, 1) is column 0 of the second row, "b"; (1, 0) is
            // column 1 of the first row, 1.
            Assert.Equal("b", tableBack.GetField(0, 1));
            Assert.Equal(1, tableBack.GetField(1, 0));
            // A nested empty Variant comes back as a Variant and stays empty.
            Assert.True(((Variant)back.GetField(2)).IsEmpty());
        }

        [Fact]
        public void EmptyListRoundTripsEmpty()
        {
            Variant back = RoundTrip(new Variant());
            Assert.True(back.IsEmpty());
            Assert.Equal(0, back.GetNumFields());
            Assert.Equal(0, back.GetNumRows());
        }

        [Fact]
        public void ScalarKeepsItsVTAndConvertsBack()
        {
            Variant v = RoundTrip(new Variant((ushort)65535));
            Assert.Equal((ushort)enum_VARENUM.VT_UI2, v.GetTypeVT());
            // 65535 held as VT_UI2 converts to int as 65535, not -1, so the unsigned type survives
            // the trip.
            Assert.Equal(65535, (int)v);
            Assert.Equal("65535", (string)v);
            Assert.Equal((ushort)enum_VARENUM.VT_I8, new Variant(5L).GetTypeVT());
        }

        [Fact]
        public void CopyIsIndependentOfItsSource()
        {
            Variant v = new Variant();
            v.ArrayAddField(new Variant(new object[] { 1 }));
            Variant copy = new Variant(v);
            // Clearing the source after the copy must leave the copy's nested field readable.
            v.Clear();
            Assert.True(v.IsEmpty());
            Assert.Equal(1, ((Variant)copy.GetField(0)).GetField(0));
        }

        [Fact]
        public void ByteArrayThatHoldsNoVariantIsRefused()
        {
            // Any exception type is accepted; bad input only has to be refused, not read as a
            // value.
            Assert.ThrowsAny<Exception>(() => new Variant().FromByteArray(new byte[] { 0xFF, 0x7F }));
            byte[] cut = new Variant(new object[] { "long enough text" }).ToByteArray();
            // Dropping the last 4 bytes cuts off the end of a valid encoding, and reading it must
            // then fail.
            Array.Resize(ref cut, cut.Length - 4);
            Assert.ThrowsAny<Exception>(() => new Variant().FromByteArray(cut));
        }
    }
}
