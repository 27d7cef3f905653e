/*
 * Keeps a hierarchical key/value store in an XmlDocument under a ROOT element: folder elements
 * nest, and value elements hold text plus a numeric data-type code, both marked by attributes.
 * Paths are backslash-separated strings such as \A\B. m_CountParameters and m_GetParameter split
 * them, m_ResolvePath walks folders that already exist, and m_MakeNewPath creates missing ones.
 * The public methods return enumRetCodes values cast to Int32, and the Variant methods convert
 * between VARENUM-tagged Variants and the stored text. The whole tree can be loaded from, or
 * written to, a file or a byte array; loading replaces the document and its root together.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;
using ManagedVariant;

using _calnoTo;
using _calnoTo.ReturnCodes;
using _calnoTo.Xml;

namespace XmlTreeLib
{
    public class XmlTree : IDisposable
    {
        /// <summary>
        /// Attribute holding the enumXmlNodeType number (Folder or Value) as decimal text; ROOT is
        /// the only element read without it.
        /// </summary>
        protected const string XML_ATTRIBUTE_NODETYPE = "NodeType";
        /// <summary>
        /// Attribute on value elements only, holding the caller's data-type code as decimal text;
        /// for Variants this is the VT code.
        /// </summary>
        protected const string XML_ATTRIBUTE_DATATYPE = "DataType";
        /// <summary>
        /// Path separator; paths are expected to start with it, because segment 0 (before the first
        /// backslash) is skipped when walking.
        /// </summary>
        protected const string DELIM_XML_PATH = @"\";

        /// <summary>
        /// m_Root must belong to this document, because new elements are created by m_XmlDocument
        /// and then inserted under m_Root; OpenFile and SetXmlData replace both together.
        /// </summary>
        protected XmlDocument m_XmlDocument;
        protected XmlElement m_Root;
        protected Guid m_ObjectId;

        public XmlTree()
        {
            // Identifies this instance in trace output and through ObjectId.
            m_ObjectId = Guid.NewGuid();
            m_CreateDocument();
        }

        public void Dispose()
        {
            Trace.WriteLine(string.Format("XmlTree: Dispose ObjectId {0}",m_ObjectId));
            Clear();
        }

        protected void m_CreateDocument()
        {
            m_XmlDocument = new XmlDocument();
            // An empty standalone argument leaves the standalone attribute out of the declaration.
            XmlDeclaration xmldecl = m_XmlDocument.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
            // With a null reference node, InsertAfter places the declaration at the start of the
            // empty document, and ROOT then goes after it.
            m_XmlDocument.InsertAfter(xmldecl, null);
            m_Root = m_XmlDocument.CreateElement("ROOT");
            m_XmlDocument.InsertAfter(m_Root, xmldecl);
        }

        /// <summary>
        /// Returns the number of delimiter occurrences plus one, or 0 for an empty line. For
        /// example, "\A\B" gives 3 (an empty leading segment, then A and B), and "\" gives 2.
        /// </summary>
        protected int m_CountParameters(string sLine, string sDelimeter)
        {
            int nCount = 0;
            int nIndex = 0;
            if (sLine.Length > 0)
            {
                do
                {
                    nCount++;
                    nIndex = sLine.IndexOf(sDelimeter, nIndex);
                    // Moving past the whole delimiter makes the next search begin after it; -1 is
                    // kept so the loop ends.
                    nIndex = nIndex > -1 ? nIndex + sDelimeter.Length : nIndex;
                }
                while (nIndex != -1);
            }
            return nCount;
        }

        /// <summary>
        /// Returns the zero-based nParam-th segment: skips nParam delimiters, then takes text up to
        /// the next delimiter or the end. For "\A\B", segment 0 is "", segment 1 is "A" and segment
        /// 2 is "B".
        /// </summary>
        protected string m_GetParameter(int nParam, string sLine, string sDelimeter)
        {
            int nStartIndex = 0;
            for (int i = 0; i < nParam; i++)
            {
                nStartIndex = sLine.IndexOf(sDelimeter, nStartIndex);
                nStartIndex += sDelimeter.Length;
            }
            int nEndIndex = sLine.IndexOf(sDelimeter, nStartIndex);
            if (nEndIndex == -1)
            {
                nEndIndex = sLine.Length;
            }
            return sLine.Substring(nStartIndex, nEndIndex - nStartIndex);
        }

        /// <summary>
        /// Appends a folder element as the last child of nodeParent.
        /// </summary>
        protected XmlElement m_MakeNewFolder(XmlElement nodeParent, string sTag)
        {
            XmlElement nodeFolder = m_XmlDocument.CreateElement(sTag);
            nodeFolder.SetAttribute(XML_ATTRIBUTE_NODETYPE, Convert.ToString((int)enumXmlNodeType.Folder));
            // When nodeParent has no children, LastChild is null and InsertAfter puts the node
            // first, which is still the end.
            nodeParent.InsertAfter(nodeFolder, nodeParent.LastChild);
            return nodeFolder;
        }

        /// <summary>
        /// Walks segments 1 to nParams-1, reusing the first child element whose name matches and
        /// creating a folder otherwise, then returns the deepest element. For "\A\B" with only A
        /// present, it reuses A, creates B under it and returns B. An empty path returns nodeParent
        /// itself. Existing nodes are reused without checking their node type.
        /// </summary>
        protected XmlElement m_MakeNewPath(XmlElement nodeParent, string sPath)
        {
            XmlElement tempParent = nodeParent;
            int nParams = m_CountParameters(sPath, DELIM_XML_PATH);
            if (nParams > 0)
            {
                int i = 1;
                do
                {
                    string sTag = m_GetParameter(i, sPath, DELIM_XML_PATH);
                    XmlElement node = tempParent[sTag];
                    if (node == null)
                    {
                        tempParent = m_MakeNewFolder(tempParent, sTag);
                    }
                    else
                    {
                        tempParent = node;
                    }
                    i++;
                }
                while (i < nParams);
            }
            return tempParent;
        }

        /// <summary>
        /// Appends a value element with NodeType Value, the given data type, and sValue as its text
        /// content.
        /// </summary>
        protected XmlElement m_MakeNewValue(XmlElement nodeParent, string sTag, ushort DataType, string sValue)
        {
            XmlElement nodeFolder = m_XmlDocument.CreateElement(sTag);
            nodeFolder.SetAttribute(XML_ATTRIBUTE_NODETYPE, Convert.ToString((int)enumXmlNodeType.Value));
            nodeFolder.SetAttribute(XML_ATTRIBUTE_DATATYPE, Convert.ToString((int)DataType));
            nodeFolder.InnerText = sValue;
            nodeParent.InsertAfter(nodeFolder, nodeParent.LastChild);
            return nodeFolder;
        }

        /// <summary>
        /// Reads the NodeType attribute as an enumXmlNodeType. ROOT without the attribute counts as
        /// a folder; for any other element, a missing attribute gives "", which Convert.ToInt32
        /// rejects with a FormatException.
        /// </summary>
        protected enumXmlNodeType m_GetNodeType(XmlElement node)
        {
            string sNodeType = node.GetAttribute(XML_ATTRIBUTE_NODETYPE);
            if (sNodeType == "" && node.Name == "ROOT")
            {
                sNodeType = Convert.ToString((int)enumXmlNodeType.Folder);
            }
            return (enumXmlNodeType)Convert.ToInt32(sNodeType);
        }

        /// <summary>
        /// Only meaningful on value elements, since folders have no DataType attribute and "" does
        /// not convert.
        /// </summary>
        protected ushort m_GetDataType(XmlElement node)
        {
            string sDataType = node.GetAttribute(XML_ATTRIBUTE_DATATYPE);
            return Convert.ToUInt16(sDataType);
        }

        /// <summary>
        /// Finds the element for an existing path without creating anything. An empty path gives
        /// null, and "\" gives m_Root, because segment 1 is "" and no child has that name. If every
        /// segment matches, the last element is returned.
        /// </summary>
        protected XmlElement m_ResolvePath(XmlElement nodeRoot, string sPath)
        {
            int nParams = 0;
            int i = 1;
            XmlElement parent = nodeRoot;
            nParams = m_CountParameters(sPath, DELIM_XML_PATH);
            if (nParams > 0)
            {
                do
                {
                    // nodeRoot may have zero count
                    // path may have no params
                    if (m_GetNodeType(parent) == enumXmlNodeType.Folder)
                    {
                        XmlElement node = parent[m_GetParameter(i, sPath, DELIM_XML_PATH)];
                        if (node == null)
                        {
                            // A missing segment fails the lookup, except for the bare "\" path,
                            // which is taken as the root.
                            parent = (sPath==DELIM_XML_PATH)?m_Root : null;
                            break;
                        }
                        parent = node;
                        i++;
                    }
                    else // not a folder
                    {
                        // Reaching a value element is accepted only when exactly one segment is
                        // left unread; that value element is then returned. For "\A\B" with A a
                        // value, i is 2 and nParams-1 is 2, so A comes back.
                        if (i != nParams - 1) // not the second last parameter
                        {
                            parent = null;
                            break;
                        }
                        break;
                    }
                }
                while (i < nParams);
            }
            else
            {
                parent = null;
            }
            return parent;
        }

        /// <summary>
        /// Removes every descendant of the node but keeps the node itself and its attributes.
        /// Walking from the last index down keeps the indices of unvisited children valid while
        /// children are removed. Descendants, including the text nodes of value elements, are
        /// removed before their parent.
        /// </summary>
        protected void m_DeleteSubTree(XmlNode _nodeSubTree)
        {
            for (int i = _nodeSubTree.ChildNodes.Count - 1; i >= 0; i--)
            {
                XmlNode node = _nodeSubTree.ChildNodes[i];
                if (node.ChildNodes.Count > 0)
                {
                    m_DeleteSubTree(node);
                }
                _nodeSubTree.RemoveChild(node);
            }
        }

        /// <summary>
        /// Creates any missing folders along sFolder; folders that already exist are reused, so
        /// repeating the call is harmless. m_MakeNewPath always returns an element, so a non-null
        /// m_Root means Success.
        /// </summary>
        public Int32 CreateFolder(string sFolder)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            if (m_Root != null)
            {
                if (m_MakeNewPath(m_Root, sFolder) != null)
                {
                    retCode = enumRetCodes.Success;
                }
            }
            return (Int32)retCode;
        }

        /// <summary>
        /// Overwrites an existing value element's text and type, or appends a new value element
        /// under an existing path. If the path does not resolve, the missing folders are built
        /// first. A child named sTag that is a folder makes the call fail with nothing changed.
        /// </summary>
        public Int32 SetValue(string sPath, string sTag, ushort DataType, string sValue)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            if (m_Root != null)
            {
                XmlElement node;
                XmlElement nodePath = node = m_ResolvePath(m_Root, sPath);
                if (nodePath != null)
                {
                    node = nodePath[sTag];
                    if (node != null)
                    {
                        if (m_GetNodeType(node) == enumXmlNodeType.Value)
                        {
                            node.InnerText = sValue;
                            node.SetAttribute(XML_ATTRIBUTE_DATATYPE, Convert.ToString((int)DataType));
                            retCode = enumRetCodes.Success;
                        }
                    }
                    else
                    {
                        if (m_MakeNewValue(nodePath, sTag, DataType, sValue) != null)
                        {
                            retCode = enumRetCodes.Success;
                        }
                    }
                }
                else
                {
                    // Covers paths that m_ResolvePath rejects, including the empty path, which
                    // m_MakeNewPath maps to ROOT.
                    node = m_MakeNewPath(m_Root, sPath);
                    if (node != null)
                    {
                        if (m_MakeNewValue(node, sTag, DataType, sValue) != null)
                        {
                            retCode = enumRetCodes.Success;
                        }
                    }
                }
            }
            return (Int32)retCode;
        }

        /// <summary>
        /// The outputs are reset before any check, so on failure the caller sees type 0 and an
        /// empty string. Failure covers an unresolved path, a missing tag, and a tag that names a
        /// folder.
        /// </summary>
        public Int32 GetValue(string sPath, string sTag, out ushort DataType, out string sValue)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            DataType = 0;
            sValue = "";
            if (m_Root != null)
            {
                XmlElement node;
                XmlElement nodePath = node = m_ResolvePath(m_Root, sPath);
                if (nodePath != null)
                {
                    node = nodePath[sTag];
                    if (node != null)
                    {
                        if (m_GetNodeType(node) == enumXmlNodeType.Value)
                        {
                            sValue = node.InnerText;
                            DataType = m_GetDataType(node);
                            retCode = enumRetCodes.Success;
                        }
                    }
                }
            }
            return (Int32)retCode;
        }

        /// <summary>
        /// Empties ROOT but keeps the ROOT element, so the tree stays usable afterwards.
        /// </summary>
        public Int32 Clear()
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            if (m_Root != null)
            {
                m_DeleteSubTree(m_Root);
                retCode = enumRetCodes.Success;
            }
            return (Int32)retCode;
        }

        /// <summary>
        /// Empties the resolved element but leaves the element in place; "\" resolves to ROOT and
        /// behaves like Clear.
        /// </summary>
        public Int32 DeleteSubTree(string sPath)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            if (m_Root != null)
            {
                XmlElement node = m_ResolvePath(m_Root, sPath);
                if (node != null)
                {
                    m_DeleteSubTree(node);
                    retCode = enumRetCodes.Success;
                }
            }
            return (Int32)retCode;
        }

        /// <summary>
        /// Counts all child nodes, not only elements, so a value element with text reports 1, for
        /// its text node. Exceptions, such as one from a missing NodeType attribute during
        /// resolution, are traced and reported as Failure.
        /// </summary>
        public Int32 NodeChildCount(string sPath, ref Int32 _Count)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            _Count = 0;
            try
            {
                if (m_Root != null)
                {
                    XmlElement node = m_ResolvePath(m_Root, sPath);
                    if (node != null)
                    {
                        _Count = node.ChildNodes.Count;
                        retCode = enumRetCodes.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("XmlTreeLib: NodeChildCount {0}", ex.Message));
            }
            return (Int32)retCode;
        }

        /// <summary>
        /// Returns the child at a zero-based Index under the path; callers can step Index from 0 to
        /// the count given by NodeChildCount. Children of a folder are elements, which the cast
        /// relies on. Value and data type are filled only for value children, and the data type is
        /// narrowed to Int16.
        /// </summary>
        public Int32 EnumNodes(string sPath, uint Index, ref string sTag, ref Int16 NodeType, ref Int16 DataType, ref string sValue)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            NodeType = 0;
            DataType = 0;
            sTag = "";
            sValue = "";
            if (m_Root != null)
            {
                XmlElement nodePath;
                nodePath = m_ResolvePath(m_Root, sPath);
                if (nodePath != null)
                {
                    if (Index < nodePath.ChildNodes.Count)
                    {
                        XmlElement node = (XmlElement)nodePath.ChildNodes[(Int32)Index];
                        sTag = node.Name;
                        NodeType = (Int16)m_GetNodeType(node);
                        if (NodeType == (Int16)enumXmlNodeType.Value)
                        {
                            sValue = node.InnerText;
                            DataType = (Int16)m_GetDataType(node);
                        }
                        retCode = enumRetCodes.Success;
                    }
                }
            }
            return (Int32)retCode;
        }

        /// <summary>
        /// Reads the stored text through GetValue and parses it according to the stored VT code. A
        /// VT code outside the listed cases leaves an empty Variant and returns Failure, even
        /// though GetValue succeeded.
        /// </summary>
        public Int32 GetVariant(string sPath, string sTag, ref Variant vValue)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            vValue = new Variant();

            ushort uDataType;
            string sValue;
            if (GetValue(sPath, sTag, out uDataType, out sValue) == (Int32)enumRetCodes.Success)
            {
                switch ((enum_VARENUM)uDataType)
                {
                    case enum_VARENUM.VT_I2:
                        vValue = new Variant(Convert.ToInt16(sValue));
                        retCode = enumRetCodes.Success;
                        break;
                    case enum_VARENUM.VT_UI2:
                        vValue = new Variant(Convert.ToUInt16(sValue));
                        retCode = enumRetCodes.Success;
                        break;
                    case enum_VARENUM.VT_I4:
                        vValue = new Variant(Convert.ToInt32(sValue));
                        retCode = enumRetCodes.Success;
                        break;
                    case enum_VARENUM.VT_UI4:
                        vValue = new Variant(Convert.ToUInt32(sValue));
                        retCode = enumRetCodes.Success;
                        break;
                    case enum_VARENUM.VT_R4:
                        vValue = new Variant(Convert.ToSingle(sValue));
                        retCode = enumRetCodes.Success;
                        break;
                    case enum_VARENUM.VT_R8:
                        vValue = new Variant(Convert.ToDouble(sValue));
                        retCode = enumRetCodes.Success;
                        break;
                    case enum_VARENUM.VT_I8:
                        vValue = new Variant(Convert.ToInt64(sValue));
                        retCode = enumRetCodes.Success;
                        break;
                    case enum_VARENUM.VT_UI8:
                        vValue = new Variant(Convert.ToUInt64(sValue));
                        retCode = enumRetCodes.Success;
                        break;
                    case enum_VARENUM.VT_BSTR:
                        vValue = new Variant(sValue);
                        retCode = enumRetCodes.Success;
                        break;
                }
            }
            return (Int32)retCode;
        }
        
        //! Convenience function, returns an empty Variant on any failure
        public Variant GetVariant(string sPath, string sTag)
        {
            // Unassigned outputs are not possible because the ref overload sets an empty Variant
            // before any check.
            Variant v = null;
            GetVariant(sPath, sTag, ref v);
            return v;
        }

        /// <summary>
        /// Formats the Variant as text for its VT type, then stores it with that VT code as the
        /// data type through SetValue. Unlisted VT types fail before anything is written.
        /// </summary>
        public Int32 SetVariant(string sPath, string sTag, Variant vValue)
        {
            enumRetCodes retCode = enumRetCodes.Success;
            string str = "";
            switch ((enum_VARENUM)vValue.GetTypeVT())
            {
                case enum_VARENUM.VT_I2:
                    str = Convert.ToString((Int16)vValue);
                    break;
                case enum_VARENUM.VT_UI2:
                    str = Convert.ToString((UInt16)vValue);
                    break;
                case enum_VARENUM.VT_I4:
                    str = Convert.ToString((Int32)vValue);
                    break;
                case enum_VARENUM.VT_UI4:
                    str = Convert.ToString((UInt32)vValue);
                    break;
                case enum_VARENUM.VT_R4:
                    // Convert.ToString formats floats with the current culture, so a stored value
                    // such as 1.5 reads back correctly only under a culture with the same decimal
                    // separator.
                    str = Convert.ToString((float)vValue);
                    break;
                case enum_VARENUM.VT_R8:
                    str = Convert.ToString((double)vValue);
                    break;
                case enum_VARENUM.VT_I8:
                    str = Convert.ToString((Int64)vValue);
                    break;
                case enum_VARENUM.VT_UI8:
                    str = Convert.ToString((UInt64)vValue);
                    break;
                case enum_VARENUM.VT_BSTR:
                    str = (string)vValue;
                    break;
                default:
                    retCode = enumRetCodes.Failure;
                    break;
            }
            if (retCode == enumRetCodes.Success)
            {
                // SetValue returns an enumRetCodes value cast to Int32, so casting it back keeps
                // the code unchanged.
                retCode = (enumRetCodes)SetValue(sPath, sTag, (ushort)vValue.GetTypeVT(), str);
            }
            return (Int32)retCode;
        }

        /// <summary>
        /// Loads an XML file in place of the current tree. The new document is adopted only after
        /// loading and the root cast both succeed, so on any failure the old tree stays in place.
        /// </summary>
        public Int32 OpenFile(string sFilePath)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(sFilePath);
                XmlDocument doc = new XmlDocument();
                // Without a resolver, DTDs and external entities referenced by the file are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(sr);
                // The document's last top-level node is taken as the root; if it is not an
                // element, such as a trailing comment, the cast throws and the call fails.
                m_Root = (XmlElement)doc.LastChild;
                m_XmlDocument = doc;
                retCode = enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("XmlTreeLib: OpenFile {0}", ex.Message));
            }
            // The reader is closed whether or not loading succeeded.
            if (sr != null)
            {
                sr.Close();
                sr.Dispose();
            }
            return (Int32)retCode;
        }
       
        /// <summary>
        /// bOverwite chooses between truncating an existing file (Create) and failing when it
        /// exists (CreateNew, which throws an IOException that is caught here). bFlushToDisk opens
        /// the file write-through and adds a final flush to disk.
        /// </summary>
        public Int32 SaveFile(string sFilePath, bool bOverwite, bool bFlushToDisk)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            try
            {
                FileMode fm = bOverwite?FileMode.Create : FileMode.CreateNew ;
                FileOptions fo = bFlushToDisk?FileOptions.WriteThrough : FileOptions.None ;
                // The 8-byte FileStream buffer means the StreamWriter's own buffer does most of
                // the buffering.
                FileStream fs = new FileStream(sFilePath,fm,FileAccess.Write,FileShare.None,8,fo); // size of filestream buffer
                // Encoding.UTF8 writes a byte order mark at the start of the file.
                StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
                m_XmlDocument.PreserveWhitespace = false;
                m_XmlDocument.Save(sw);
                // The writer is flushed before the FileStream so its buffered text reaches the
                // stream first.
                sw.Flush(); // writer buffer
                fs.Flush(); // filestream buffer
                if (bFlushToDisk)
                {
                    // Flushed after both managed flushes, so the kernel buffers hold all the data
                    // when they are committed to disk.
                    fs.Flush(true);
                }
                sw.Close();
                fs.Close();
                sw.Dispose();
                fs.Dispose();

                retCode = enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("XmlTreeLib: SaveFile {0}", ex.Message));
            }
            return (Int32)retCode;
        }

        /// <summary>
        /// Serialises the tree as UTF-8 without the byte order mark. If serialising throws, the
        /// result is the initial one-element array holding a single zero byte, not an empty array.
        /// </summary>
        public byte[] GetXmlData()
        {
            byte[] b = new byte[1];
            try
            {
                MemoryStream ms = new MemoryStream();
                StreamWriter sw = new StreamWriter(ms, Encoding.UTF8);
                m_XmlDocument.PreserveWhitespace = false;
                m_XmlDocument.Save(sw);
                // Encoding.UTF8 writes a 3-byte preamble first, so the first 3 bytes are skipped
                // and the array is 3 bytes shorter than the stream.
                b = new byte[ms.Length-3]; // exclude BOM
                Array.Copy(ms.ToArray(),3,b,0,ms.Length-3);
                sw.Close();
                ms.Close();
                sw.Dispose();
                ms.Dispose();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("XmlTreeLib: GetXmlData {0}", ex.Message));
            }
            return b;
        }

        /*! NOTE: Will accept data fron configParser, with or without BOM */
        public Int32 SetXmlData(Byte[] ByteArray)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            try
            {
                MemoryStream ms = new MemoryStream(ByteArray,true); // always writable, 
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                // XmlDocument.Load on a stream detects a byte order mark when one is present and
                // otherwise reads the declared or default encoding.
                doc.Load(ms);
                m_Root = (XmlElement)doc.LastChild;
                m_XmlDocument = doc;
                ms.Close();
                ms.Dispose();
                retCode = enumRetCodes.Success;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("XmlTreeLib: SetXmlData {0}", ex.Message));
            }
            return (Int32)retCode;
        }

        /// <summary>
        /// Exposes the identifier created in the constructor; assignments are ignored, so the value
        /// never changes.
        /// </summary>
        public Guid ObjectId
        {
            get
            {
                return m_ObjectId;
            }
            set
            {
            }
        }
    }
}
