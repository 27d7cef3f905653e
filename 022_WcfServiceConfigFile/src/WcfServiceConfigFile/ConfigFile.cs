/*
 * Keeps one process-wide registry of open XML configuration files and runs byte-array commands
 * against them. g_Command passes a command id and serialized request to one m_CMND_ handler. The
 * handler parses the request, finds the shared XmlFileEntry by GUID key (by path on Open), runs
 * one XmlTree operation under that entry's lock, and serializes a reply when there is one. Open
 * and Close keep a per-file reference count, so clients opening the same path share one tree and
 * key. Results are reported through an optional diagnostics object that g_Initialize sets up and
 * Dispose tears down after force-releasing all files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using _calnoTo.ConfigFile;
using _calnoTo.ReturnCodes;
using XmlTreeLib;
using System.Timers;
using _calnoTo.Diagnostics;

namespace WcfServiceConfigFile
{
    /// <summary>
    /// Bookkeeping for one opened file, shared by every client that opened the same path: the
    /// parsed tree, the lock guarding it, the path it is saved back to, and how many opens are
    /// still outstanding.
    /// </summary>
    class XmlFileEntry
    {
        public XmlTree xmlTree;
        /// <summary>
        /// Command handlers take this lock around tree reads, writes, saves and ReferenceCount
        /// changes on an entry already in the dictionary, so work on different files does not
        /// serialize.
        /// </summary>
        public Object XmlLock;
        /// <summary>
        /// Path exactly as the client passed it to Open; m_GetFileByPath matches on it with exact
        /// string equality, and Save and ValueGetEx write the tree back to it.
        /// </summary>
        public String FullFileName;
        /// <summary>
        /// Number of Opens not yet matched by a Close; set to 1 when the file is first loaded, and
        /// when Close takes it to 0 the entry is removed and its tree disposed.
        /// </summary>
        public UInt32 ReferenceCount;

        public XmlFileEntry() { }
    }
    /// <summary>
    /// The constructor is private, so Instance is the only way in and all service sessions share
    /// the one file dictionary below.
    /// </summary>
    public class ConfigFile : IDisposable
    {
        /// <summary>
        /// Marked volatile so the unlocked first check in Instance sees a fully constructed object.
        /// </summary>
        private static volatile ConfigFile m_Instance = null;
        private static object m_InstanceLock = new object();

        /// <summary>
        /// Guards m_XmlFileKeys; Open and Close take it first and then the entry's XmlLock inside
        /// it, and other handlers release it before taking XmlLock, so the two locks are always
        /// taken in that order.
        /// </summary>
        private Object m_XmlFilesLock;
        /// <summary>
        /// Open files keyed by their tree's ObjectId; that same GUID is the key Open hands back to
        /// clients and the key every later request carries.
        /// </summary>
        private Dictionary<Guid, XmlFileEntry> m_XmlFileKeys;

        //-------------
        // Diagnostics
        //-------------
        private enum enumDiagProps
        {
            /// <summary>
            /// Property slot that m_OnDiagTimerElapsed updates with the running counter.
            /// </summary>
            DP_CTR,

            /// <summary>
            /// Count of the properties above; keep it last so its value equals the number of
            /// entries before it.
            /// </summary>
            NUM_DIAG_PROPS
        }
        // Enable/disable configuration file diagnostics
        private Boolean m_DiagnosticsEnabled;

        // DIAG collection
        private double m_DiagId;
        /// <summary>
        /// Created with a 1000 ms interval once the diag object exists; each tick pushes m_DiagCtr
        /// to that object.
        /// </summary>
        private System.Timers.Timer m_DiagTimer;
        private BraviVik.DiagCollectionFactory m_DiagFactory;
        private BraviVik.VelviVoDiagObject m_DiagObject;
        /// <summary>
        /// Running tick counter; its initial value is registered as the "Diag Ctr" property, then
        /// it grows by one per tick.
        /// </summary>
        private int m_DiagCtr;

        // DIAG COM for class factory
        [DllImport("ole32.dll")]
        public static extern int CoGetClassObject(ref Guid rclsid, uint dwClsContext, IntPtr pServerInfo, ref Guid riid, out IntPtr ppv);

        //----------
        // Constructors/Destructors
        //----------
        private ConfigFile()
        {
            // The dictionary and its lock exist from construction, so file commands work whether
            // or not g_Initialize ran or diagnostics came up.
            this.m_XmlFilesLock = new object();
            this.m_XmlFileKeys = new Dictionary<Guid, XmlFileEntry>();
        }
        //----------
        // IDisposable Functions
        //----------
        public void Dispose()
        {
            // Files are released before diagnostics, so an exception while disposing trees can
            // still be sent through the diag object in the catch below.
            try
            {
                Trace.WriteLine("ConfigFile(Singleton)::Dispose() enter");
                this.m_ReleaseAllXmlFiles();
                this.m_DiagRelease();
                Trace.WriteLine("ConfigFile(Singleton)::Dispose() leave");
            }
            catch (System.Exception ex)
            {
                String DiagMsg = String.Format("ConfigFile(Singleton)::Dispose() catch (Exception) = {0}", ex.Message);
                this.m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }
        }

        //----------
        // Diagnostic Timer
        //----------
        void m_OnDiagTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread once a second; the post-increment sends the current
            // value first, so the first tick reports 0 and leaves the counter at 1. The null test
            // covers a tick arriving after m_DiagRelease.
            if (this.m_DiagObject != null)
                this.m_DiagObject.SetObjectProperty((int)(enumDiagProps.DP_CTR), this.m_DiagCtr++);
        }

        //----------
        // Static Gateway Function
        //----------
        public static ConfigFile Instance
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both saw null from each constructing one.
            get
            {
                if (m_Instance == null)
                {
                    lock (m_InstanceLock)
                    {
                        if (m_Instance == null)
                            m_Instance = new ConfigFile();
                    }
                }
                return m_Instance;
            }
        }
        //---------
        // Initialize
        //---------
        public enumRetCodes g_Initialize()
        {
            String DiagMsg;
            enumRetCodes nRetVal = enumRetCodes.Failure;
            try
            {
                Trace.WriteLine("ConfigFile(Singleton)::Initialize() called");
                // Success is returned whenever this does not throw, whatever m_DiagCreateSvcs
                // returns; the catch uses Trace because the diag object may not exist yet.
                this.m_DiagCreateSvcs("WCF Config File");

                nRetVal = enumRetCodes.Success;
            }
            catch (System.Exception ex)
            {
                DiagMsg = String.Format("ConfigFile(Singleton)::g_Initialize() Exception = {0}", ex.Message);
                Trace.WriteLine(DiagMsg);
            }

            return nRetVal;
        }

        // Command Dispatcher
        public byte[] g_Command(int _CommandId, byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String DiagMsg;
            byte[] _CmndRplByteArray = null;
            // Failure by default; each handler resets it and then overwrites it with the outcome
            // of its own steps.
            _RetCode = (int)enumRetCodes.Failure;
            try
            {
                // Each handler fills _RetCode and returns a serialized reply, or null for commands
                // without reply data (Close, Save, ValueSet, DeleteSubTree) and whenever its
                // operation fails.
                switch (_CommandId)
                {
                    case (int)enumConfigFileCommands.Open: _CmndRplByteArray = this.m_CMND_Open(_CmndReqByteArray, ref _RetCode); break;
                    case (int)enumConfigFileCommands.Close: _CmndRplByteArray = this.m_CMND_Close(_CmndReqByteArray, ref _RetCode); break;
                    case (int)enumConfigFileCommands.Save: _CmndRplByteArray = this.m_CMND_Save(_CmndReqByteArray, ref _RetCode); break;
                    case (int)enumConfigFileCommands.ValueSet: _CmndRplByteArray = this.m_CMND_ValueSet(_CmndReqByteArray, ref _RetCode); break;
                    case (int)enumConfigFileCommands.ValueGet: _CmndRplByteArray = this.m_CMND_ValueGet(_CmndReqByteArray, ref _RetCode); break;
                    case (int)enumConfigFileCommands.ValueGetEx: _CmndRplByteArray = this.m_CMND_ValueGetEx(_CmndReqByteArray, ref _RetCode); break;
                    case (int)enumConfigFileCommands.NodeChildCount: _CmndRplByteArray = this.m_CMND_NodeChildCount(_CmndReqByteArray, ref _RetCode); break;
                    case (int)enumConfigFileCommands.EnumNodes: _CmndRplByteArray = this.m_CMND_EnumNodes(_CmndReqByteArray, ref _RetCode); break;
                    case (int)enumConfigFileCommands.DeleteSubTree: _CmndRplByteArray = this.m_CMND_DeleteSubTree(_CmndReqByteArray, ref _RetCode); break;
                    // An unknown id gets InvalidCommandId and a null reply.
                    default: _RetCode = (int)enumRetCodes.InvalidCommandId; break;
                }
            }
            catch (System.Exception ex)
            {
                DiagMsg = String.Format("g_Command() Exception = {0}", ex.Message);
                this.m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }

            return _CmndRplByteArray;
        }
        //---------
        // Private functions
        //---------
        private enumRetCodes m_CreateXmlFile(String _FullFileName, out XmlFileEntry _XmlFile)
        {
            enumRetCodes nRetVal = enumRetCodes.Failure;

            _XmlFile = null;
            _XmlFile = new XmlFileEntry();
            _XmlFile.XmlLock = new Object();
            _XmlFile.FullFileName = _FullFileName;
            // The entry is built before OpenFile so its tree can be disposed on failure;
            // ReferenceCount becomes 1 only on success, counting the caller's own Open.
            _XmlFile.xmlTree = new XmlTree();

            // The int from OpenFile is read as an enumRetCodes value and passed back to the Open
            // handler unchanged.
            nRetVal = (enumRetCodes)_XmlFile.xmlTree.OpenFile(_FullFileName);
            if (nRetVal == enumRetCodes.Success)
                _XmlFile.ReferenceCount = 1;

            else
            {
                // On failure the tree is disposed and the out entry nulled, so the caller has
                // nothing to register in the dictionary.
                _XmlFile.xmlTree.Dispose();
                _XmlFile = null;
            }

            return nRetVal;
        }
        //---------------------------------------------------------
        // Get File from Dictionary by Key
        //---------------------------------------------------------
        private enumRetCodes m_GetFileByKey(Guid _Key, out XmlFileEntry _XmlFile)
        {
            enumRetCodes nRetVal = enumRetCodes.Failure;

            _XmlFile = null;
            // Callers hold m_XmlFilesLock around this lookup; an unknown key yields Failure and a
            // null entry.
            if (this.m_XmlFileKeys.ContainsKey(_Key))
            {
                _XmlFile = this.m_XmlFileKeys[_Key];
                nRetVal = enumRetCodes.Success;
            }

            return nRetVal;
        }
        //---------------------------------------------------------
        // Get File from Dictionary by FullFileName
        //---------------------------------------------------------
        private enumRetCodes m_GetFileByPath(String _FullFileName, out XmlFileEntry _XmlFile)
        {
            enumRetCodes nRetVal = enumRetCodes.Failure;

            _XmlFile = null;
            // Linear scan of all open files; the first entry whose path is string-equal (ordinal,
            // case-sensitive) wins, so two spellings of the same file end up as separate entries
            // with separate keys.
            if (this.m_XmlFileKeys.Count > 0)
            {
                Dictionary<Guid, XmlFileEntry>.Enumerator kvIter = this.m_XmlFileKeys.GetEnumerator();
                while (kvIter.MoveNext())
                {
                    KeyValuePair<Guid, XmlFileEntry> kvPair = kvIter.Current;
                    if (kvPair.Value.FullFileName == _FullFileName)
                    {
                        // Found existing XML File
                        _XmlFile = kvIter.Current.Value;
                        nRetVal = enumRetCodes.Success;
                        break;
                    }
                }
            }

            return nRetVal;
        }
        //----------
        private void m_ReleaseAllXmlFiles()
        {
            // Disposes every tree regardless of outstanding opens, zeroes the counts and empties
            // the dictionary; any key a client still holds then gets Failure from the lookup.
            if (this.m_XmlFileKeys.Count > 0)
            {
                Dictionary<Guid, XmlFileEntry>.Enumerator kvIter = this.m_XmlFileKeys.GetEnumerator();
                while (kvIter.MoveNext())
                {
                    String DiagMsg = String.Format("ConfigFileService: Force release of XML file {0}", kvIter.Current.Value.xmlTree.ObjectId);
                    Trace.WriteLine(DiagMsg);

                    KeyValuePair<Guid, XmlFileEntry> kvPair = kvIter.Current;
                    kvPair.Value.xmlTree.Dispose();
                    kvIter.Current.Value.ReferenceCount = 0;
                }
                this.m_XmlFileKeys.Clear();
            }
        }
        //=========
        // Commands
        //=========
        //---------------------------------------------------------
        //----------
        protected byte[] m_CMND_Open(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String DiagMsg;
            CMND_CONFIG_FILE_REQ_Open cmndReq = null;
            CMND_CONFIG_FILE_REPLY_Open cmndRpl = null;
            byte[] _CmndRplByteArray = null;
            Guid configFileKey = Guid.Empty;

            _RetCode = (int)(enumRetCodes.Failure);

            try
            {
                // Any exception while parsing the request lands in the catch with _RetCode still
                // Failure and a null reply.
                cmndReq = new CMND_CONFIG_FILE_REQ_Open(_CmndReqByteArray);

                XmlFileEntry xmlFile;

                // Search for existing XML File
                String FileName = cmndReq.FullFileName;
                // Lookup and insert happen within one hold of m_XmlFilesLock, so two concurrent
                // Opens of the same new path cannot both load it; the second finds the first's
                // entry and bumps its count.
                lock (this.m_XmlFilesLock)
                {
                    _RetCode = (int)this.m_GetFileByPath(FileName, out xmlFile);
                    if (_RetCode == (int)enumRetCodes.Success)
                    {
                        // Found existing XML File
                        lock (xmlFile.XmlLock)
                        {
                            // Add reference
                            ++xmlFile.ReferenceCount;
                        }
                        // Example: a second Open of an already open path raises ReferenceCount
                        // from 1 to 2 and returns the same key as the first Open did.
                        configFileKey = xmlFile.xmlTree.ObjectId;
                    }
                    else
                    {
                        // Create XML File
                        _RetCode = (int)this.m_CreateXmlFile(FileName, out xmlFile);
                        // Only a file that loaded successfully is registered, keyed by its tree's
                        // ObjectId.
                        if (_RetCode == (int)enumRetCodes.Success)
                        {
                            // Add to XML file dictionary
                            this.m_XmlFileKeys.Add(xmlFile.xmlTree.ObjectId, xmlFile);
                            configFileKey = xmlFile.xmlTree.ObjectId;
                        }
                    }
                }


                if (_RetCode == (int)enumRetCodes.Success)
                {
                    // Reply with Key object id
                    cmndRpl = new CMND_CONFIG_FILE_REPLY_Open(configFileKey);
                    _CmndRplByteArray = cmndRpl.ToByteArray();
                }

                // xmlFile is null when loading failed, so the message then shows a count of 0.
                DiagMsg = String.Format("m_CMND_Open() File = {0}, Key = {1}\rXml File Ref Count = {2}", FileName, configFileKey, xmlFile != null ? xmlFile.ReferenceCount : 0);
                this.m_DiagSendMsg(_RetCode == (int)enumRetCodes.Success ? enumDiagMsgType.Info : enumDiagMsgType.Error, DiagMsg);
            }
            catch (System.Exception ex)
            {
                DiagMsg = String.Format("m_CMND_Open() Exception = {0}", ex.Message);
                this.m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }
            
            return _CmndRplByteArray;
        }
        //---------------------------------------------------------
        //----------
        protected byte[] m_CMND_Close(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String DiagMsg;
            CMND_CONFIG_FILE_REQ_Close cmndReq = null;

            _RetCode = (int)(enumRetCodes.Failure);
            try
            {
                cmndReq = new CMND_CONFIG_FILE_REQ_Close(_CmndReqByteArray);

                XmlFileEntry xmlFile;
                // Search for existing XML File
                lock (this.m_XmlFilesLock)
                {
                    // Lookup, decrement and removal all happen while m_XmlFilesLock is held, so no
                    // Open can find the entry between its count reaching 0 and its removal.
                    _RetCode = (int)this.m_GetFileByKey(cmndReq.Key, out xmlFile);
                    if (_RetCode == (int)enumRetCodes.Success)
                    {
                        // Xml File Key exists
                        lock (xmlFile.XmlLock)
                        {
                            // Example: after two Opens, the first Close takes the count from 2 to
                            // 1 and the tree stays; the second takes it to 0, removes the entry,
                            // disposes the tree, and the key becomes unknown.
                            --xmlFile.ReferenceCount;
                            if (xmlFile.ReferenceCount == 0)
                            {
                                this.m_XmlFileKeys.Remove(xmlFile.xmlTree.ObjectId);
                                xmlFile.xmlTree.Dispose();
                            }
                            // Logged after a possible dispose, so the last Close of a file reports
                            // 0.
                            DiagMsg = String.Format("m_CMND_Close() File = {0}, Key = {1}\rXml File Ref Count = {2}", xmlFile.FullFileName, cmndReq.Key, xmlFile.ReferenceCount);
                            this.m_DiagSendMsg(enumDiagMsgType.Info, DiagMsg);
                        }
                    }
                    else
                    {
                        DiagMsg = String.Format("m_CMND_Close() Key = {0} does not exist", cmndReq.Key);
                        this.m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
                    }
                }
            }
            catch (System.Exception ex)
            {
                DiagMsg = String.Format("m_CMND_Close() Exception = {0}", ex.Message);
                this.m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }


            // Close never has reply data; its outcome travels only in _RetCode.
            return null;
        }
        //---------------------------------------------------------
        //----------
        protected byte[] m_CMND_Save(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String DiagMsg;
            CMND_CONFIG_FILE_REQ_Save cmndReq = null;

            _RetCode = (int)(enumRetCodes.Failure);
            try
            {
                cmndReq = new CMND_CONFIG_FILE_REQ_Save(_CmndReqByteArray);

                XmlFileEntry xmlFile;
                // Search for existing XML File
                lock (this.m_XmlFilesLock)
                {
                    // From here on, handlers drop m_XmlFilesLock once they hold the entry and then
                    // take only its XmlLock, so a slow operation on one file does not block
                    // lookups for the others.
                    _RetCode = (int)this.m_GetFileByKey(cmndReq.Key, out xmlFile);
                }
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    lock (xmlFile.XmlLock)
                    {
                        // Flush == Yes turns on SaveFile's backup argument; in both cases the tree
                        // is written to the path it was opened from.
                        Boolean bBackupFile = (cmndReq.Flush == enumConfigFileSaveFlush.Yes) ? true : false;
                        _RetCode = xmlFile.xmlTree.SaveFile(xmlFile.FullFileName, true, bBackupFile);
                    }
                    DiagMsg = String.Format("m_CMND_Save() File = {0}, Key = {1}, Flush = {2}", xmlFile.FullFileName, cmndReq.Key.ToString(), cmndReq.Flush.ToString());
                    this.m_DiagSendMsg(_RetCode == (int)enumRetCodes.Success ? enumDiagMsgType.Info : enumDiagMsgType.Error, DiagMsg);
                }
            }
            catch (System.Exception ex)
            {
                DiagMsg = String.Format("m_CMND_Save() Exception = {0}", ex.Message);
                this.m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }


            return null;
        }
        //---------------------------------------------------------
        //----------
        protected byte[] m_CMND_ValueSet(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String DiagMsg;
            CMND_CONFIG_FILE_REQ_ValueSet cmndReq = null;

            _RetCode = (int)(enumRetCodes.Failure);
            try
            {
                cmndReq = new CMND_CONFIG_FILE_REQ_ValueSet(_CmndReqByteArray);

                XmlFileEntry xmlFile;
                // Search for existing XML File
                lock (this.m_XmlFilesLock)
                {
                    _RetCode = (int)this.m_GetFileByKey(cmndReq.Key, out xmlFile);
                }
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    lock (xmlFile.XmlLock)
                    {
                        // Whatever SetVariant returns becomes the command's code; no save happens
                        // here, so persisting needs a Save command, unlike ValueGetEx's default
                        // path, which saves at once.
                        _RetCode = xmlFile.xmlTree.SetVariant(cmndReq.XmlPath, cmndReq.XmlTag, cmndReq.Value);
                    }
                    DiagMsg = String.Format("m_CMND_ValueSet() File = {0}, Key = {1}, XmlPath = {2}, XmlTag = {3}", xmlFile.FullFileName, cmndReq.Key.ToString(), cmndReq.XmlPath, cmndReq.XmlTag);
                    this.m_DiagSendMsg(_RetCode == (int)enumRetCodes.Success ? enumDiagMsgType.Info : enumDiagMsgType.Error, DiagMsg);
                }
            }
            catch (System.Exception ex)
            {
                DiagMsg = String.Format("m_CMND_SetValue() Exception = {0}", ex.Message);
                this.m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }


            return null;
        }
        //---------------------------------------------------------
        //----------
        protected byte[] m_CMND_ValueGet(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String DiagMsg;
            CMND_CONFIG_FILE_REQ_ValueGet cmndReq = null;
            CMND_CONFIG_FILE_REPLY_ValueGet cmndRpl = null;
            byte[] _CmndRplByteArray = null;
            ManagedVariant.Variant _Value = null;

            _RetCode = (int)(enumRetCodes.Failure);
            try
            {
                cmndReq = new CMND_CONFIG_FILE_REQ_ValueGet(_CmndReqByteArray);

                XmlFileEntry xmlFile;
                // Search for existing XML File
                lock (this.m_XmlFilesLock)
                {
                    _RetCode = (int)this.m_GetFileByKey(cmndReq.Key, out xmlFile);
                }
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    lock (xmlFile.XmlLock)
                    {
                        // On any non-success from GetVariant the reply stays null and _RetCode
                        // carries the tree's code; unlike ValueGetEx, nothing is created.
                        _RetCode = xmlFile.xmlTree.GetVariant(cmndReq.XmlPath, cmndReq.XmlTag, ref _Value);
                        if (_RetCode == (int)enumRetCodes.Success)
                        {
                            cmndRpl = new CMND_CONFIG_FILE_REPLY_ValueGet(_Value);
                            _CmndRplByteArray = cmndRpl.ToByteArray();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                DiagMsg = String.Format("m_CMND_ValueGet() Exception = {0}", ex.Message);
                this.m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg); 
            }


            return _CmndRplByteArray;
        }
        //---------------------------------------------------------
        //----------
        protected byte[] m_CMND_ValueGetEx(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String DiagMsg;
            CMND_CONFIG_FILE_REQ_ValueGetEx cmndReq = null;
            CMND_CONFIG_FILE_REPLY_ValueGetEx cmndRpl = null;
            byte[] _CmndRplByteArray = null;
            ManagedVariant.Variant _Value = null;

            _RetCode = (int)(enumRetCodes.Failure);
            try
            {
                cmndReq = new CMND_CONFIG_FILE_REQ_ValueGetEx(_CmndReqByteArray);

                XmlFileEntry xmlFile;
                // Search for existing XML File
                lock (this.m_XmlFilesLock)
                {
                    _RetCode = (int)this.m_GetFileByKey(cmndReq.Key, out xmlFile);
                }
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    lock (xmlFile.XmlLock)
                    {
                        // Get-or-create: any non-success from GetVariant, not only a missing node,
                        // sends the request into the default branch below.
                        _RetCode = xmlFile.xmlTree.GetVariant(cmndReq.XmlPath, cmndReq.XmlTag, ref _Value);
                        if (_RetCode == (int)enumRetCodes.Success)
                        {
                            cmndRpl = new CMND_CONFIG_FILE_REPLY_ValueGetEx(_Value);
                            _CmndRplByteArray = cmndRpl.ToByteArray();
                        }
                        // Configuration does not exist. Add it and write it to disk
                        else
                        {
                            // Example: reading a tag absent from the file stores DefaultValue,
                            // saves the whole file with backup on, and replies with DefaultValue;
                            // the next ValueGetEx for that tag takes the first branch.
                            _RetCode = xmlFile.xmlTree.SetVariant(cmndReq.XmlPath, cmndReq.XmlTag, cmndReq.DefaultValue);
                            if (_RetCode == (int)enumRetCodes.Success)
                            {
                                // Saved while XmlLock is still held, so no other command can
                                // change the tree between the set and the write; if either step
                                // fails the reply is null and _RetCode holds that step's code.
                                _RetCode = xmlFile.xmlTree.SaveFile(xmlFile.FullFileName, true, true);
                                if (_RetCode == (int)enumRetCodes.Success)
                                {
                                    cmndRpl = new CMND_CONFIG_FILE_REPLY_ValueGetEx(cmndReq.DefaultValue);
                                    _CmndRplByteArray = cmndRpl.ToByteArray();
                                }
                            }

                            DiagMsg = String.Format("m_CMND_ValueGetEx() value set File = {0}, Key = {1}, XmlPath = {2}, XmlTag = {3}", xmlFile.FullFileName, cmndReq.Key.ToString(), cmndReq.XmlPath, cmndReq.XmlTag);
                            this.m_DiagSendMsg(_RetCode == (int)enumRetCodes.Success ? enumDiagMsgType.Info : enumDiagMsgType.Error, DiagMsg);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                DiagMsg = String.Format("m_CMND_ValueGetEx() Exception = {0}", ex.Message);
                this.m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg); 
            }


            return _CmndRplByteArray;
        }
        //---------------------------------------------------------
        //----------
        protected byte[] m_CMND_NodeChildCount(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String DiagMsg;
            CMND_CONFIG_FILE_REQ_NodeChildCount cmndReq = null;
            CMND_CONFIG_FILE_REPLY_NodeChildCount cmndRpl = null;
            byte[] _CmndRplByteArray = null;
            int nCount = 0;

            _RetCode = (int)(enumRetCodes.Failure);
            try
            {
                cmndReq = new CMND_CONFIG_FILE_REQ_NodeChildCount(_CmndReqByteArray);

                XmlFileEntry xmlFile;
                // Search for existing XML File
                lock (this.m_XmlFilesLock)
                {
                    _RetCode = (int)this.m_GetFileByKey(cmndReq.Key, out xmlFile);
                }
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    lock (xmlFile.XmlLock)
                    {
                        // nCount is filled by ref and sent back only when the call succeeds.
                        _RetCode = xmlFile.xmlTree.NodeChildCount(cmndReq.XmlPath, ref nCount);
                        if (_RetCode == (int)enumRetCodes.Success)
                        {
                            cmndRpl = new CMND_CONFIG_FILE_REPLY_NodeChildCount(nCount);
                            _CmndRplByteArray = cmndRpl.ToByteArray();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                DiagMsg = String.Format("m_CMND_NodeChildCount() Exception = {0}", ex.Message);
                this.m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg); 
            }


            return _CmndRplByteArray;
        }
        //---------------------------------------------------------
        //----------
        protected byte[] m_CMND_EnumNodes(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String DiagMsg;
            CMND_CONFIG_FILE_REQ_EnumNodes cmndReq = null;
            CMND_CONFIG_FILE_REPLY_EnumNodes cmndRpl = null;
            byte[] _CmndRplByteArray = null;
            // These by-ref outputs start empty or zero and are serialized only when EnumNodes
            // succeeds.
            String nodeName = "";
            Int16 nodeValueType = 0;
            Int16 nodeValueLength = 0;
            String nodeValue = "";

            _RetCode = (int)(enumRetCodes.Failure);
            try
            {
                cmndReq = new CMND_CONFIG_FILE_REQ_EnumNodes(_CmndReqByteArray);

                XmlFileEntry xmlFile;
                // Search for existing XML File
                lock (this.m_XmlFilesLock)
                {
                    _RetCode = (int)this.m_GetFileByKey(cmndReq.Key, out xmlFile);
                }
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    lock (xmlFile.XmlLock)
                    {
                        // Index is converted to UInt32, so a negative signed value such as -1
                        // would arrive as 4294967295 in the default unchecked context.
                        _RetCode = xmlFile.xmlTree.EnumNodes(cmndReq.XmlPath, (UInt32)cmndReq.Index, ref nodeName, ref nodeValueType, ref nodeValueLength, ref nodeValue);
                        if (_RetCode == (int)enumRetCodes.Success)
                        {
                            cmndRpl = new CMND_CONFIG_FILE_REPLY_EnumNodes(nodeName, nodeValueType, nodeValueLength, nodeValue);
                            _CmndRplByteArray = cmndRpl.ToByteArray();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                DiagMsg = String.Format("m_CMND_EnumNodes() Exception = {0}", ex.Message);
                this.m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg); 
            }


            return _CmndRplByteArray;
        }
        //---------------------------------------------------------
        //----------
        protected byte[] m_CMND_DeleteSubTree(byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String DiagMsg;
            CMND_CONFIG_FILE_REQ_DeleteSubTree cmndReq = null;

            _RetCode = (int)(enumRetCodes.Failure);
            try
            {
                cmndReq = new CMND_CONFIG_FILE_REQ_DeleteSubTree(_CmndReqByteArray);

                XmlFileEntry xmlFile;
                // Search for existing XML File
                lock (this.m_XmlFilesLock)
                {
                    _RetCode = (int)this.m_GetFileByKey(cmndReq.Key, out xmlFile);
                }
                if (_RetCode == (int)enumRetCodes.Success)
                {
                    lock (xmlFile.XmlLock)
                    {
                        // The subtree goes from the in-memory tree only; like ValueSet, nothing is
                        // saved here.
                        _RetCode = xmlFile.xmlTree.DeleteSubTree(cmndReq.XmlPath);
                        DiagMsg = String.Format("m_CMND_DeleteSubTree() File = {0}, Key = {1}, XmlPath = {2}", xmlFile.FullFileName, cmndReq.Key.ToString(), cmndReq.XmlPath);
                        this.m_DiagSendMsg(_RetCode == (int)enumRetCodes.Success ? enumDiagMsgType.Info : enumDiagMsgType.Error, DiagMsg);
                    }
                }
            }
            catch (System.Exception ex)
            {
                DiagMsg = String.Format("m_CMND_DeleteSubTree() Exception = {0}", ex.Message);
                this.m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg); 
            }


            return null;
        }
        //---------------------------------------------------------
        // Diagnostics
        //----------
        private enumRetCodes m_DiagCreateSvcs(String DiagName)
        {
            String DiagMsg;
            enumRetCodes nRetVal = enumRetCodes.Failure;
            double DiagId = 0.0d;

            try
            {
                // Skipped unless diagnostics are enabled, leaving m_DiagObject null and returning
                // Failure.
                if (this.m_DiagnosticsEnabled == true)
                {
                    Guid thisClsid = typeof(BraviVik.DiagCollectionClass).GUID;
                    Guid thisIid = typeof(BraviVik.DiagCollectionFactory).GUID;
                    Guid thisTrace = typeof(BraviVik.DiagCollectionFactoryClass).GUID;
                    IntPtr factory;
                    // Asks COM for the class object of DiagCollectionClass through the
                    // DiagCollectionFactory interface; success is judged by the returned pointer,
                    // not by the call's result code.
                    CoGetClassObject(ref thisClsid, ((uint)4), new System.IntPtr(), ref thisIid, out factory);
                    if (factory != System.IntPtr.Zero)
                    {
                        this.m_DiagFactory = (BraviVik.DiagCollectionFactory)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(factory);
                        // GetObjectForIUnknown yields a runtime callable wrapper that holds its
                        // own reference, so the raw pointer's reference is dropped here; the
                        // wrapper itself is freed in m_DiagRelease.
                        System.Runtime.InteropServices.Marshal.Release(factory);
                        if (this.m_DiagFactory != null)
                        {
                            // Passes 0.0 as DiagId; the factory fills m_DiagId and m_DiagObject by
                            // ref, and m_DiagRelease later hands that id back.
                            this.m_DiagFactory.DiagObjectCreate(DiagId, 0, DiagName, ref this.m_DiagId, ref this.m_DiagObject);
                            if (this.m_DiagObject != null)
                            {
                                // Properties are registered before the timer starts so the first
                                // tick has a property to update.
                                this.m_DiagCreateProperties();
                                this.m_DiagTimer = new System.Timers.Timer(1000);
                                this.m_DiagTimer.Elapsed += new ElapsedEventHandler(this.m_OnDiagTimerElapsed);
                                this.m_DiagTimer.Enabled = true;
                                nRetVal = enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                DiagMsg = String.Format("EngineService::m_DiagCreateSvcs() catch (Exception) = {0}", ex.Message);
                this.m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }

            return nRetVal;
        }
        // Release diagnostic collector
        private void m_DiagRelease()
        {
            String DiagMsg;
            try
            {
                // m_DiagObject marks whether diagnostics were created; without it there is nothing
                // to release.
                if (this.m_DiagObject != null)
                {
                    // Stops new ticks before teardown; a tick already under way is covered by the
                    // null test in m_OnDiagTimerElapsed.
                    this.m_DiagTimer.Enabled = false;

                    // Release diags
                    this.m_DiagFactory.DiagObjectRelease(this.m_DiagId);
                    this.m_DiagObject.Shutdown();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_DiagObject);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_DiagFactory);
                    // Nulling both turns m_DiagSendMsg and m_DiagSetProperty into no-ops and makes
                    // a second call to this method do nothing.
                    this.m_DiagObject = null;
                    this.m_DiagFactory = null;
                }
            }
            catch (System.Exception ex)
            {
                DiagMsg = String.Format("ClipArchive::m_DiagRelease() catch (Exception) = {0}", ex.Message);
                this.m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }
        }
        // Create diagnostic properties
        private void m_DiagCreateProperties()
        {
            if (this.m_DiagObject != null)
            {
                int _DiagPropertyIndex = 0;
                // The object reports the new property's slot through _DiagPropertyIndex; the timer
                // then updates the counter through DP_CTR.
                this.m_DiagObject.AddObjectProperty(ref _DiagPropertyIndex, "Diag Ctr", this.m_DiagCtr);
            }
        }
        // Set diagnostic property
        protected void m_DiagSetProperty(int _PropertyIndex, object _Propery)
        {
            if (this.m_DiagObject != null)
            {
                this.m_DiagObject.SetObjectProperty(_PropertyIndex, _Propery);
            }
        }
        // Send diag message
        private void m_DiagSendMsg(enumDiagMsgType MsgType, String Msg)
        {
            // Messages are dropped when no diag object exists, so with diagnostics off the
            // handlers' errors show only through _RetCode.
            if (this.m_DiagObject != null)
            {
                this.m_DiagObject.SendDiagMsg(0, (int)MsgType, Msg);
            }
        }
    } // end of class ConfigFile
} // end of namespace WcfServiceConfigFile
