/*
 * Tests an XmlTree settings store whose values are Variants addressed by a backslash path and a
 * value name. The first test sets four values of different types, saves twice to a temporary file
 * and reads it into a fresh tree. It then checks that the values, one Variant type code and a
 * child count come back. The second test expects Failure for missing paths and names, an absent
 * file and malformed XML. It also checks that a failed load leaves the existing tree usable.
 */
using System;
using System.IO;
using _calnoTo.ReturnCodes;
using ManagedVariant;
using XmlTreeLib;
using Xunit;

namespace Tests
{
    public class XmlTreeTests
    {
        [Fact]
        public void SettingsFileIsWrittenAndReadBackFromDisk()
        {
            // A Guid-based name gives each run its own file, and the finally block removes it.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                XmlTree tree = new XmlTree();
                Assert.Equal((int)enumRetCodes.Success, tree.SetVariant(@"\Network", "NetTcpPort", new Variant(8000)));
                Assert.Equal((int)enumRetCodes.Success, tree.SetVariant(@"\Network", "Name", new Variant("eng")));
                // 5UL << 32 is 21474836480, above the uint range, so the check shows the 64-bit
                // value is not truncated.
                Assert.Equal((int)enumRetCodes.Success, tree.SetVariant(@"\ClipArchive", "FileSizeLimit", new Variant(5UL << 32)));
                Assert.Equal((int)enumRetCodes.Success, tree.SetVariant(@"\ClipArchive", "Port", new Variant((ushort)9)));
                Assert.Equal((int)enumRetCodes.Success, tree.SaveFile(file, true, true));
                // Saved twice with flush: the first save must not leave the file locked.
                Assert.Equal((int)enumRetCodes.Success, tree.SaveFile(file, true, true));

                XmlTree read = new XmlTree();
                Assert.Equal((int)enumRetCodes.Success, read.OpenFile(file));
                Assert.Equal(8000, (int)read.GetVariant(@"\Network", "NetTcpPort"));
                Assert.Equal("eng", (string)read.GetVariant(@"\Network", "Name"));
                Assert.Equal(5UL << 32, (ulong)read.GetVariant(@"\ClipArchive", "FileSizeLimit"));
                Variant port = read.GetVariant(@"\ClipArchive", "Port");
                // Only the type code is checked, showing a ushort comes back as VT_UI2 rather than
                // being widened.
                Assert.Equal((ushort)enum_VARENUM.VT_UI2, port.GetTypeVT());
                int count = 0;
                Assert.Equal((int)enumRetCodes.Success, read.NodeChildCount(@"\Network", ref count));
                // The test expects the two values set under \Network to count as its children.
                Assert.Equal(2, count);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void PathThatIsNotThereIsReported()
        {
            XmlTree tree = new XmlTree();
            tree.SetVariant(@"\Network", "NetTcpPort", new Variant(8000));
            Variant v = null;
            Assert.Equal((int)enumRetCodes.Failure, tree.GetVariant(@"\Missing", "NetTcpPort", ref v));
            // After the failed lookup, v is expected to hold an empty Variant rather than stay
            // null.
            Assert.True(v.IsEmpty());
            Assert.Equal((int)enumRetCodes.Failure, tree.GetVariant(@"\Network", "Missing", ref v));
            int count = 0;
            Assert.Equal((int)enumRetCodes.Failure, tree.NodeChildCount(@"\Missing\Deeper", ref count));
            Assert.Equal((int)enumRetCodes.Failure, tree.DeleteSubTree(@"\Missing"));
            Assert.Equal((int)enumRetCodes.Failure, new XmlTree().OpenFile("/no/such/dir/settings.xml"));
            // A file that does not load leaves the tree as it was.
            string broken = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // The elements are left unclosed, so the XML is malformed.
            File.WriteAllText(broken, "<ROOT><Network>");
            Assert.Equal((int)enumRetCodes.Failure, tree.OpenFile(broken));
            File.Delete(broken);
            Assert.Equal((int)enumRetCodes.Success, tree.SetVariant(@"\Network", "Name", new Variant("eng")));
            // The value set before the failed OpenFile still reads back.
            Assert.Equal(8000, (int)tree.GetVariant(@"\Network", "NetTcpPort"));
        }
    }
}
