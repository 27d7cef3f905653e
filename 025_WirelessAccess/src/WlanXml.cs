using System;
using System.Xml;

namespace WirelessAccess
{
    using _calnoTo.NetworkAdapters;

	/// <summary>
	/// Used to create a WLAN XML string and parse a WLAN XML string
	/// </summary>
	internal class WlanXml
	{
        private XmlDocument m_XmlDocument;
        private XmlElement m_Root;
        private string m_XmlProfileName;
        private string m_XmlSSID;
        private bool m_XmlNonBroadcast;
        private WirelessConnectionType m_XmlConnectionType;
        private WirelessConnectionMode m_XmlConnectionMode;
        private bool m_XmlAutoSwitch;
        private WirelessAuthentication m_XmlAuthentication;
        private WirelessEncryption m_XmlEncryption;
        private bool m_XmlUseOneX;
        private string m_XmlSecurityKey;

        /// <summary>
        /// Wlan Xml constructor
        /// </summary>
        public WlanXml()
        {
            m_XmlProfileName = "";
            m_XmlSSID = "";
            m_XmlNonBroadcast = false;
            m_XmlConnectionType = WirelessConnectionType.ESS;
            m_XmlConnectionMode = WirelessConnectionMode.manual;
            m_XmlAutoSwitch = false;
            m_XmlAuthentication = WirelessAuthentication.WPA2PSK;
            m_XmlEncryption = WirelessEncryption.AES;
            m_XmlUseOneX = false;
            m_XmlSecurityKey = "";

            // The document must exist before the empty parse below, because m_ParseXmlString skips
            // all work when it is null.
            m_XmlDocument = new XmlDocument();
            
            // Setup the empty XML document
            m_ParseXmlString("");
        }

        /// <summary>
        /// Get/Set the XML profile name
        /// </summary>
        public string ProfileName
        {
            get { return m_XmlProfileName; } 
            set { m_XmlProfileName = value; }
        }

        /// <summary>
        /// Get/Set the XML SSID
        /// </summary>
        public string SSID
        {
            get { return m_XmlSSID; } 
            set{ m_XmlSSID = value; }
        }

        /// <summary>
        /// Get/Set the XML connection type
        /// </summary>
        public WirelessConnectionType ConnectionType
        {
            get { return m_XmlConnectionType; } 
            set{ m_XmlConnectionType = value; }
        }

        /// <summary>
        /// Get/Set the XML connection hidden access point state
        /// </summary>
        public bool NonBroadcast
        {
            get { return m_XmlNonBroadcast; } 
            set{ m_XmlNonBroadcast = value; }
        }

        /// <summary>
        /// Get/Set the XML connection mode
        /// </summary>
        public WirelessConnectionMode ConnectionMode
        {
            get { return m_XmlConnectionMode; } 
            set{ m_XmlConnectionMode = value; }
        }

        /// <summary>
        /// Get/Set the XML connection authentication
        /// </summary>
        public WirelessAuthentication Authentication
        {
            get { return m_XmlAuthentication; } 
            set{ m_XmlAuthentication = value; }
        }

        /// <summary>
        /// Get.Set the XML connection encryption
        /// </summary>
        public WirelessEncryption Encryption
        {
            get { return m_XmlEncryption; } 
            set{ m_XmlEncryption = value; }
        }

        /// <summary>
        /// Get/Set the XML connection security key
        /// </summary>
        public string SecurityKey
        {
            get { return m_XmlSecurityKey; }
            set { m_XmlSecurityKey = value; }
        }

        /// <summary>
        /// Create the profile xml string
        /// </summary>
        public void CreateXml()
        {
            // Any failure while building is swallowed, so a caller cannot tell whether the
            // document holds a complete profile.
            try
            {
                m_CreateXmlString();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Parse an xml string
        /// </summary>
        /// <param name="_XmlString">the xml string</param>
        public void ParseXml(string _XmlString)
        {
            // A malformed string or an unknown enum name is swallowed. Fields read before the
            // failure keep their new values, and the rest keep their old ones.
            try
            {
                m_ParseXmlString(_XmlString);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Get xml on the profile
        /// </summary>
        /// <returns>the xml string</returns>
        public string GetXmlString()
        {
            try
            {
                // OuterXml is returned even when the document is empty, as it is after
                // construction or a failed parse.
                m_XmlDocument.PreserveWhitespace = false;
            }
            catch (Exception)
            {
            }

            return m_XmlDocument.OuterXml;
        }

        /// <summary>
        /// Save the XML file to disk
        /// </summary>
        /// <param name="sFilePath">the file path</param>
        /// <param name="bOverwite">overwrite an existing file</param>
        /// <param name="bFlushToDisk">true if the file subsystem flushed the contents to disk</param>
        /// <returns>true if successful</returns>
        public bool SaveFile(string sFilePath, bool bOverwite, bool bFlushToDisk)
        {
            bool bReturn = false;
            try
            {
                // Create replaces an existing file. CreateNew throws if the file exists, and that
                // is reported here as a false return.
                System.IO.FileMode eMode = bOverwite ? System.IO.FileMode.Create : System.IO.FileMode.CreateNew;
                System.IO.FileOptions eOptions = bFlushToDisk ? System.IO.FileOptions.WriteThrough : System.IO.FileOptions.None;

                System.IO.FileStream fileStream = new System.IO.FileStream(sFilePath, eMode, System.IO.FileAccess.Write, System.IO.FileShare.None, 8, eOptions);
                // ASCII writes any non-ASCII character in the name, SSID or key as '?', which
                // matches the US-ASCII declaration but loses data.
                System.IO.StreamWriter writer = new System.IO.StreamWriter(fileStream, System.Text.Encoding.ASCII);

                m_XmlDocument.PreserveWhitespace = false;
                m_XmlDocument.Save(writer);

                // The writer is flushed before the stream so that its buffered text reaches the
                // stream before the stream flushes to the file.
                writer.Flush();
                fileStream.Flush();

                writer.Close();
                fileStream.Close();

                writer.Dispose();
                fileStream.Dispose();

                bReturn = true;
            }
            catch (Exception e)
            {
                // Every failure, including an existing file when overwrite is false, ends here and
                // gives false. If the failure happens after opening, the stream is not closed.
                System.Diagnostics.Trace.WriteLine(string.Format("XmlTreeLib: SaveFile {0}", e.Message));
            }

            return bReturn;
        }

        private void m_CreateXmlString()
        {
            // The document is cleared first, so each call rebuilds the profile from the current
            // properties.
            m_XmlDocument.RemoveAll();
            XmlDeclaration declNode = m_XmlDocument.CreateXmlDeclaration("1.0", "US-ASCII", string.Empty);
            m_XmlDocument.InsertAfter(declNode, null);

            // Everything is in the <WLANProfile> schema
            m_Root = m_XmlDocument.CreateElement("WLANProfile", "http://www.microsoft.com/networking/WLAN/profile/v1");
            m_XmlDocument.InsertAfter(m_Root, declNode);

            // The profile name
            m_MakeNewValue(m_Root, "name", m_XmlProfileName);

            // The <SSIDConfig> Node
            XmlElement ssidConfigNode = m_MakeNewFolder(m_Root, "SSIDConfig");

            // The <SSID> Node
            XmlElement ssidNode = m_MakeNewFolder(ssidConfigNode, "SSID");

            // The ssid
            m_MakeNewValue(ssidNode, "name", m_XmlSSID);

            // The connection type
            m_MakeNewValue(m_Root, "connectionType", m_XmlConnectionType.ToString());

            // The connection mode
            m_MakeNewValue(m_Root, "connectionMode", m_XmlConnectionMode.ToString());

            // The autoswitch setting
            m_MakeNewValue(m_Root, "autoSwitch", m_XmlAutoSwitch.ToString().ToLower());

            // Hidden yes or no
            m_MakeNewValue(ssidConfigNode, "nonBroadcast", m_XmlNonBroadcast.ToString().ToLower());

            // The <MSM> Node
            XmlElement msmNode = m_MakeNewFolder(m_Root, "MSM");

            // The <security> Node
            XmlElement securityNode = m_MakeNewFolder(msmNode, "security");

            // The <authEncryption> Node
            XmlElement authEncryptionNode = m_MakeNewFolder(securityNode, "authEncryption");

            // The authentication
            m_MakeNewValue(authEncryptionNode, "authentication", m_XmlAuthentication.ToString());

            // The encryption
            m_MakeNewValue(authEncryptionNode, "encryption", m_XmlEncryption.ToString());

            // Using dot1x poreotocols
            m_MakeNewValue(authEncryptionNode, "useOneX", m_XmlUseOneX.ToString().ToLower());

            // The Security key
            XmlElement sharedKeyNode =  m_MakeNewFolder(securityNode, "sharedKey");
            // The key is written as a plain passphrase, with protected set to false, so
            // keyMaterial holds the key text as given.
            m_MakeNewValue(sharedKeyNode, "keyType", "passPhrase");
            m_MakeNewValue(sharedKeyNode, "protected", "false");
            m_MakeNewValue(sharedKeyNode, "keyMaterial", m_XmlSecurityKey);
        }

        private void m_ParseXmlString(string _XmlString)
        {
            try
            {
                // LoadXml replaces the whole document; a later CreateXml clears it and rebuilds
                // from the properties.
                if (m_XmlDocument != null)
                {
                    // Parse the whole XML string
                    m_XmlDocument.LoadXml(_XmlString);

                    // Get all the properties
                    m_XmlProfileName = m_GetElementByTag("WLANProfile", "name");
                    // Both the profile name and the SSID use a "name" tag, so the parent tag tells
                    // them apart.
                    m_XmlSSID = m_GetElementByTag("SSID", "name");
                    // An empty or unknown value makes Enum.Parse throw, which stops the remaining
                    // assignments. useOneX, autoSwitch, nonBroadcast and the key are never read
                    // back.
                    ConnectionType = (WirelessConnectionType)Enum.Parse(typeof(WirelessConnectionType), m_GetElementByTag("WLANProfile", "connectionType"));
                    ConnectionMode = (WirelessConnectionMode)Enum.Parse(typeof(WirelessConnectionMode), m_GetElementByTag("WLANProfile", "connectionMode"));
                    Authentication = (WirelessAuthentication)Enum.Parse(typeof(WirelessAuthentication), m_GetElementByTag("authEncryption", "authentication"));
                    Encryption = (WirelessEncryption)Enum.Parse(typeof(WirelessEncryption), m_GetElementByTag("authEncryption", "encryption"));
                }
            }
            catch (Exception)
            {
            }
        }

        private XmlElement m_MakeNewFolder(XmlElement nodeParent, string sTag)
        {
            XmlElement nodeChild;
            // Children are created in the parent's namespace, so they do not get an empty xmlns
            // that would take them out of the profile schema.
            if (nodeParent.NamespaceURI != "")
            {
                nodeChild = m_XmlDocument.CreateElement(sTag, nodeParent.NamespaceURI);
            }
            else
            {
                nodeChild = m_XmlDocument.CreateElement(sTag);
            }

            // Inserting after LastChild appends, so siblings appear in the order they are created,
            // and the schema expects that order.
            nodeParent.InsertAfter(nodeChild, nodeParent.LastChild);

            return nodeChild;
        }

        private XmlElement m_MakeNewValue(XmlElement nodeParent, string sTag, string sValue)
        {
            XmlElement nodeChild;
            if (nodeParent.NamespaceURI != "")
            {
                nodeChild = m_XmlDocument.CreateElement(sTag, nodeParent.NamespaceURI);
            }
            else
            {
                nodeChild = m_XmlDocument.CreateElement(sTag);
            }

            nodeChild.InnerText = sValue;
            nodeParent.InsertAfter(nodeChild, nodeParent.LastChild);

            return nodeChild;
        }

        private string m_GetElementByTag(string _ParentTag, string _Tag)
        {
            string sReturn = "";

            try
            {
                // Tags are matched by qualified name. Every match whose parent has the given name
                // is taken, so the last match in document order wins, and no match gives "".
                XmlNodeList nodes = m_XmlDocument.GetElementsByTagName(_Tag);
                foreach (XmlNode node in nodes)
                {
                    // Check the name of the parent node
                    if (node.ParentNode.Name.Equals(_ParentTag))
                    {
                        // InnerXml keeps entity escapes, so "&" in a name comes back as "&amp;".
                        sReturn = node.InnerXml;
                    }
                }
            }
            catch (Exception)
            {
            }

            return sReturn;
        }
	}
}
