/*
 * Forwards configuration-file operations from this process to a service reached over a local named
 * pipe. v_ConnectNamedPipes builds the proxy in m_ProxyConfigFile and also stores it in
 * m_ProxyBase. Each public operation follows the same steps: take m_ProxyLock, check that
 * m_WcfConnectionStatus is Connected, turn a request object into bytes, send it through I_Command
 * with a command id, and decode the reply bytes only when the return code is Success. A caller
 * first calls Open to get a Guid key, then passes that key to every later file call and finally to
 * Close. Any exception is logged and reported to m_ConnectionUpdate as UnableToConnect.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using _calnoTo;
using _calnoTo.ConfigFile;
using _calnoTo.Diagnostics;
using _calnoTo.WcfConnection;
using ManagedVariant;
using MicrosoftWorkAround;

namespace WcfConnectionLib.ConnectService
{
    /// <summary>
    /// Every operation returns an integer code from ReturnCodes.enumRetCodes, or passes it back
    /// through a ref parameter. Failure is returned without contacting the service unless the
    /// connection state is Connected.
    /// </summary>
    public class ConnectServiceConfigFile : ConnectServiceBase
    {
        /// <summary>
        /// This proxy is assigned only in v_ConnectNamedPipes and is used only while m_ProxyLock is
        /// held. Connection checks and commands therefore never overlap with the proxy being
        /// rebuilt.
        /// </summary>
        private ServiceConfigFile.ServiceConfigFileClient m_ProxyConfigFile;

        //---------------------------------------------------------------------
        // CONSTRUCTOR
        //---------------------------------------------------------------------
        public ConnectServiceConfigFile()
            : base(false, 0.0, "CS_ConfigFile")
        {
            // Wraps the name already held in m_DiagName. For example, a value of "CS_ConfigFile"
            // becomes "WCF::ConfigFile (CS_ConfigFile)", so log lines show which service they
            // belong to.
            m_DiagName = String.Format("WCF::ConfigFile ({0})", m_DiagName);
            m_ServiceNameNamedPipes = "ServiceConfigFile";
            m_DiagSendMsg(enumDiagMsgType.Info, "ConnectServiceConfigFile() called", true);
        }

        //---------------------------------------------------------------------
        // ConnectionStatus()
        //---------------------------------------------------------------------
        public int ConnectionStatus()
        {
            // Failure is the default, so it is returned when the state is not Connected and when
            // the call throws. Only a reply from the service can change it.
            int retCode = (int)ReturnCodes.enumRetCodes.Failure;
            string diagMsg;

            // Every public method uses this lock, check, call and unlock layout. The finally block
            // releases the lock on every path, including the exception path.
            try
            {
                //--------
                // Lock
                //--------
                System.Threading.Monitor.Enter(m_ProxyLock);

                //--------------------------------
                // Don't allow request until Open
                //--------------------------------
                if (m_WcfConnectionStatus == enumWcfConnectionStatus.Connected)
                    retCode = m_ProxyConfigFile.I_ConnectionStatus();
            }
            catch (Exception exc)
            {
                diagMsg = String.Format("ConnectionStatus() Exception = {0}", exc.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
                // A failed status call is taken as a lost link. The connection state is set to
                // UnableToConnect, so later requests are refused until a reconnect sets it back to
                // Connected.
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            }
            finally
            {
                // Releasing the lock in finally means an exception from the proxy never leaves
                // m_ProxyLock held, which would block every other caller.
                System.Threading.Monitor.Exit(m_ProxyLock);
            }

            //-----------
            // Return
            //-----------
            return retCode;
        }

        //---------------------------------------------------------------------
        // Open()
        //---------------------------------------------------------------------
        public int Open(string _FullFileName, ref Guid _Key)
        {
            string diagMsg;
            int retCode = (int)ReturnCodes.enumRetCodes.Failure;
            byte[] returnBytes = null;

            try
            {
                //--------
                // Lock
                //--------
                System.Threading.Monitor.Enter(m_ProxyLock);

                //--------------------------------
                // Don't allow request until Open
                //--------------------------------
                if (m_WcfConnectionStatus == enumWcfConnectionStatus.Connected)
                {
                    // The request carries only the full file path. The service answers with a Guid
                    // key that identifies this open file in later calls.
                    CMND_CONFIG_FILE_REQ_Open cmndReq = new CMND_CONFIG_FILE_REQ_Open(_FullFileName);

                    // I_Command sends the command id and request bytes, sets retCode through the
                    // ref parameter, and returns the reply payload as bytes.
                    returnBytes = m_ProxyConfigFile.I_Command((int)enumConfigFileCommands.Open, cmndReq.ToByteArray(), ref retCode);
                    // The reply is decoded only on Success. On any other code, or when not
                    // connected, _Key keeps whatever value the caller passed in, so callers must
                    // check the return code before using it.
                    if (retCode == (int)ReturnCodes.enumRetCodes.Success)
                    {
                        CMND_CONFIG_FILE_REPLY_Open cmndReply = new CMND_CONFIG_FILE_REPLY_Open(returnBytes);
                        _Key = cmndReply.Key;
                    }
                }
            }
            catch (Exception exc)
            {
                diagMsg = String.Format("OpenConfigFile() Exception = {0}", exc.Message);
                // Unlike the other operations, an exception here is logged at Info level. The
                // connection is still marked UnableToConnect.
                m_DiagSendMsg(enumDiagMsgType.Info, diagMsg, true);
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            }
            finally
            {
                System.Threading.Monitor.Exit(m_ProxyLock);
            }

            //-----------
            // Return
            //-----------
            return retCode;
        }

        //---------------------------------------------------------------------
        // Close()
        //---------------------------------------------------------------------
        public int Close(Guid _Key)
        {
            string diagMsg;
            int retCode = (int)ReturnCodes.enumRetCodes.Failure;

            try
            {
                //--------
                // Lock
                //--------
                System.Threading.Monitor.Enter(m_ProxyLock);

                //--------------------------------
                // Don't allow request until Open
                //--------------------------------
                if (m_WcfConnectionStatus == enumWcfConnectionStatus.Connected)
                {
                    // Close sends the key received from Open, so the service can release that
                    // file.
                    CMND_CONFIG_FILE_REQ_Close cmndReq = new CMND_CONFIG_FILE_REQ_Close(_Key);

                    // The reply bytes are ignored, and only retCode is passed back. Closing a key
                    // that the service does not know shows up only through the return code.
                    m_ProxyConfigFile.I_Command((int)enumConfigFileCommands.Close, cmndReq.ToByteArray(), ref retCode);
                }
            }
            catch (Exception exc)
            {
                diagMsg = String.Format("CloseConfigFile() Exception = {0}", exc.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            }
            finally
            {
                System.Threading.Monitor.Exit(m_ProxyLock);
            }

            //-----------
            // Return
            //-----------
            return retCode;
        }

        //---------------------------------------------------------------------
        // Save()
        //---------------------------------------------------------------------
        public int Save(Guid _Key, enumConfigFileSaveFlush _Flush)
        {
            string diagMsg;
            int retCode = (int)ReturnCodes.enumRetCodes.Failure;

            try
            {
                //--------
                // Lock
                //--------
                System.Threading.Monitor.Enter(m_ProxyLock);

                //--------------------------------
                // Don't allow request until Open
                //--------------------------------
                if (m_WcfConnectionStatus == enumWcfConnectionStatus.Connected)
                {
                    // _Flush travels with the key in the request. What the flush options mean is
                    // decided by the service.
                    CMND_CONFIG_FILE_REQ_Save cmndReq = new CMND_CONFIG_FILE_REQ_Save(_Key, _Flush);

                    // As with Close, only the return code matters, and any reply payload is
                    // discarded.
                    m_ProxyConfigFile.I_Command((int)enumConfigFileCommands.Save, cmndReq.ToByteArray(), ref retCode);
                }
            }
            catch (Exception exc)
            {
                diagMsg = String.Format("SaveConfigFile() Exception = {0}", exc.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            }
            finally
            {
                System.Threading.Monitor.Exit(m_ProxyLock);
            }

            //-----------
            // Return
            //-----------
            return retCode;
        }

        //---------------------------------------------------------------------
        // SetValue()
        //---------------------------------------------------------------------
        public int SetValue(Guid _Key, string _XmlPath, string _XmlTag, Variant _vValue)
        {
            string diagMsg;
            int retCode = (int)ReturnCodes.enumRetCodes.Failure;

            try
            {
                //--------
                // Lock
                //--------
                System.Threading.Monitor.Enter(m_ProxyLock);

                //--------------------------------
                // Don't allow request until Open
                //--------------------------------
                if (m_WcfConnectionStatus == enumWcfConnectionStatus.Connected)
                {
                    // The value is sent as a Variant together with an XML path and tag. Together
                    // these locate the element inside the file opened under _Key.
                    CMND_CONFIG_FILE_REQ_ValueSet cmndReq = new CMND_CONFIG_FILE_REQ_ValueSet(_Key, _XmlPath, _XmlTag, _vValue);

                    // Success means the service accepted the value. Making it persistent is a
                    // separate Save call.
                    m_ProxyConfigFile.I_Command((int)enumConfigFileCommands.ValueSet, cmndReq.ToByteArray(), ref retCode);
                }
            }
            catch (Exception exc)
            {
                diagMsg = String.Format("SetValue() Exception = {0}", exc.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            }
            finally
            {
                System.Threading.Monitor.Exit(m_ProxyLock);
            }

            //-----------
            // Return
            //-----------
            return retCode;
        }

        //---------------------------------------------------------------------
        // GetValue()
        //---------------------------------------------------------------------
        public Variant GetValue(Guid _Key, string _XmlPath, string _XmlTag, ref int _RetCode)
        {
            string diagMsg;
            int retCode = (int)ReturnCodes.enumRetCodes.Failure;
            // A freshly built Variant is the result whenever the call is not made, fails or
            // throws. Callers must read _RetCode to tell an empty value from an empty result.
            Variant vVariant = new Variant();

            try
            {
                //--------
                // Lock
                //--------
                System.Threading.Monitor.Enter(m_ProxyLock);

                //--------------------------------
                // Don't allow request until Open
                //--------------------------------
                if (m_WcfConnectionStatus == enumWcfConnectionStatus.Connected)
                {
                    byte[] returnBytes = null;
                    // The request names the element by key, path and tag, the same addressing used
                    // by SetValue.
                    CMND_CONFIG_FILE_REQ_ValueGet cmndReq = new CMND_CONFIG_FILE_REQ_ValueGet(_Key, _XmlPath, _XmlTag);

                    returnBytes = m_ProxyConfigFile.I_Command((int)enumConfigFileCommands.ValueGet, cmndReq.ToByteArray(), ref retCode);
                    // The reply bytes are decoded only when the service reports Success. A failing
                    // code leaves vVariant as the empty Variant.
                    if (retCode == (int)ReturnCodes.enumRetCodes.Success)
                    {
                        CMND_CONFIG_FILE_REPLY_ValueGet cmndReply = new CMND_CONFIG_FILE_REPLY_ValueGet(returnBytes);
                        vVariant = cmndReply.Value;
                    }
                }
            }
            catch (Exception exc)
            {
                diagMsg = String.Format("GetValue() Exception = {0}", exc.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            }
            finally
            {
                System.Threading.Monitor.Exit(m_ProxyLock);
            }

            //-----------
            // Return
            //-----------
            _RetCode = retCode;
            // _RetCode is written after the lock has been released. It carries Failure when not
            // connected or after an exception.
            return vVariant;
        }

        //---------------------------------------------------------------------
        // GetValueEx()
        //---------------------------------------------------------------------
        public Variant GetValueEx(Guid _Key, string _XmlPath, string _XmlTag, Variant _vDefaultValue, ref int _RetCode)
        {
            string diagMsg;
            int retCode = (int)ReturnCodes.enumRetCodes.Failure;
            // This local result starts empty and is not seeded with _vDefaultValue. If this method
            // fails, the caller gets an empty Variant rather than the default.
            Variant vVariant = new Variant();

            try
            {
                //--------
                // Lock
                //--------
                System.Threading.Monitor.Enter(m_ProxyLock);

                //--------------------------------
                // Don't allow request until Open
                //--------------------------------
                if (m_WcfConnectionStatus == enumWcfConnectionStatus.Connected)
                {
                    byte[] returnBytes = null;
                    // The default value travels inside the request, so any use of it happens on
                    // the service side. This is the only difference from GetValue.
                    CMND_CONFIG_FILE_REQ_ValueGetEx cmndReq = new CMND_CONFIG_FILE_REQ_ValueGetEx(_Key, _XmlPath, _XmlTag, _vDefaultValue);

                    returnBytes = m_ProxyConfigFile.I_Command((int)enumConfigFileCommands.ValueGetEx, cmndReq.ToByteArray(), ref retCode);
                    if (retCode == (int)ReturnCodes.enumRetCodes.Success)
                    {
                        // The reply is decoded only on Success. Any value it carries, default or
                        // stored, is returned as sent.
                        CMND_CONFIG_FILE_REPLY_ValueGetEx cmndReply = new CMND_CONFIG_FILE_REPLY_ValueGetEx(returnBytes);
                        vVariant = cmndReply.Value;
                    }
                }
            }
            catch (Exception exc)
            {
                diagMsg = String.Format("GetValueEx() Exception = {0}", exc.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            }
            finally
            {
                System.Threading.Monitor.Exit(m_ProxyLock);
            }

            //-----------
            // Return
            //-----------
            _RetCode = retCode;
            return vVariant;
        }

        //---------------------------------------------------------------------
        // NodeChildCount()
        //---------------------------------------------------------------------
        public int NodeChildCount(Guid _Key, string _XmlPath, out int _Count)
        {
            string diagMsg;
            int retCode = (int)ReturnCodes.enumRetCodes.Failure;
            byte[] returnBytes = null;

            // _Count is assigned before the try so the out parameter is set on every path. It
            // stays 0 unless the service replies with Success.
            _Count = 0;

            try
            {
                //--------
                // Lock
                //--------
                System.Threading.Monitor.Enter(m_ProxyLock);

                //--------------------------------
                // Don't allow request until Open
                //--------------------------------
                if (m_WcfConnectionStatus == enumWcfConnectionStatus.Connected)
                {
                    // Only the key and path are sent. The reply holds a single count of children
                    // under that path.
                    CMND_CONFIG_FILE_REQ_NodeChildCount cmndReq = new CMND_CONFIG_FILE_REQ_NodeChildCount(_Key, _XmlPath);

                    returnBytes = m_ProxyConfigFile.I_Command((int)enumConfigFileCommands.NodeChildCount, cmndReq.ToByteArray(), ref retCode);
                    if (retCode == (int)ReturnCodes.enumRetCodes.Success)
                    {
                        CMND_CONFIG_FILE_REPLY_NodeChildCount cmndReply = new CMND_CONFIG_FILE_REPLY_NodeChildCount(returnBytes);
                        // The count can be used as an upper bound for the index passed to
                        // EnumNodes. For example, a count of 3 suggests indexes 0, 1 and 2 if the
                        // service counts from zero.
                        _Count = cmndReply.Count;
                    }
                }
            }
            catch (Exception exc)
            {
                diagMsg = String.Format("GetNodeChildCount() Exception = {0}", exc.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            }
            finally
            {
                System.Threading.Monitor.Exit(m_ProxyLock);
            }

            //-----------
            // Return
            //-----------
            return retCode;
        }

        //---------------------------------------------------------------------
        // EnumNodes()
        //---------------------------------------------------------------------
        public int EnumNodes(Guid _Key, string _XmlPath, int _Index, out string _XmlTag, out int _NodeType, out int _DataType, out string _Value)
        {
            string diagMsg;
            int retCode = (int)ReturnCodes.enumRetCodes.Failure;
            byte[] returnBytes = null;

            // All four out values get neutral defaults up front: empty tag, node type None, data
            // type VT_EMPTY and empty value. They hold these whenever the call does not succeed.
            _XmlTag = "";
            _NodeType = (int)_calnoTo.Xml.enumXmlNodeType.None;
            _DataType = (int)enum_VARENUM.VT_EMPTY;
            _Value = "";

            try
            {
                //--------
                // Lock
                //--------
                System.Threading.Monitor.Enter(m_ProxyLock);

                //--------------------------------
                // Don't allow request until Open
                //--------------------------------
                if (m_WcfConnectionStatus == enumWcfConnectionStatus.Connected)
                {
                    // _Index selects one child under _XmlPath, so walking all children means
                    // calling this once per index.
                    CMND_CONFIG_FILE_REQ_EnumNodes cmndReq = new CMND_CONFIG_FILE_REQ_EnumNodes(_Key, _XmlPath, _Index);

                    returnBytes = m_ProxyConfigFile.I_Command((int)enumConfigFileCommands.EnumNodes, cmndReq.ToByteArray(), ref retCode);
                    if (retCode == (int)ReturnCodes.enumRetCodes.Success)
                    {
                        // The reply carries the child's tag, node type, data type and value as
                        // text. All four are copied out together only on Success.
                        CMND_CONFIG_FILE_REPLY_EnumNodes cmndReply = new CMND_CONFIG_FILE_REPLY_EnumNodes(returnBytes);
                        _XmlTag = cmndReply.XmlTag;
                        // NodeType and DataType come back as plain integers. Callers compare them
                        // with the enumXmlNodeType and enum_VARENUM values used in the defaults
                        // above.
                        _NodeType = cmndReply.NodeType;
                        _DataType = cmndReply.DataType;
                        _Value = cmndReply.Value;
                    }
                }
            }
            catch (Exception exc)
            {
                diagMsg = String.Format("GetNodeChildCount() Exception = {0}", exc.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            }
            finally
            {
                System.Threading.Monitor.Exit(m_ProxyLock);
            }

            //-----------
            // Return
            //-----------
            return retCode;
        }

        //---------------------------------------------------------------------
        // DeleteSubTree()
        //---------------------------------------------------------------------
        public int DeleteSubTree(Guid _Key, string _XmlPath)
        {
            string diagMsg;
            int retCode = (int)ReturnCodes.enumRetCodes.Failure;

            try
            {
                //--------
                // Lock
                //--------
                System.Threading.Monitor.Enter(m_ProxyLock);

                //--------------------------------
                // Don't allow request until Open
                //--------------------------------
                if (m_WcfConnectionStatus == enumWcfConnectionStatus.Connected)
                {
                    // The request names only a key and a path, so everything under that path in
                    // the opened file is the target of the delete.
                    CMND_CONFIG_FILE_REQ_DeleteSubTree cmndReq = new CMND_CONFIG_FILE_REQ_DeleteSubTree(_Key, _XmlPath);

                    // Only retCode is passed back. Any reply payload is ignored.
                    m_ProxyConfigFile.I_Command((int)enumConfigFileCommands.DeleteSubTree, cmndReq.ToByteArray(), ref retCode);
                }
            }
            catch (Exception exc)
            {
                diagMsg = String.Format("GetNodeChildCount() Exception = {0}", exc.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, diagMsg, true);
                m_ConnectionUpdate(enumWcfConnectionStatus.UnableToConnect);
            }
            finally
            {
                System.Threading.Monitor.Exit(m_ProxyLock);
            }

            //-----------
            // Return
            //-----------
            return retCode;
        }

        //---------------------------------------------------------------------
        // v_ConnectNetTcp()
        //---------------------------------------------------------------------
        protected override enumWcfConnectionStatus v_ConnectNetTcp(TimeSpan _ConnectionTO)
        {
            // Net.TCP is not offered for this service, so this transport always reports
            // NotConnected.
            return enumWcfConnectionStatus.NotConnected;
        }

        //---------------------------------------------------------------------
        // v_ConnectHttp()
        //---------------------------------------------------------------------
        protected override enumWcfConnectionStatus v_ConnectHttp(TimeSpan _ConnectionTO)
        {
            // HTTP is not offered either. Named pipes are the only transport that can reach
            // Connected.
            return enumWcfConnectionStatus.NotConnected;
        }

        //---------------------------------------------------------------------
        // v_ConnectNamedPipes()
        //---------------------------------------------------------------------
        protected override enumWcfConnectionStatus v_ConnectNamedPipes(TimeSpan _ConnectionTO)
        {
            string diagMsg;
            enumWcfConnectionStatus retStatus = enumWcfConnectionStatus.NotConnected;

            try
            {
                // The address is built from m_ServiceNameNamedPipes, which the constructor set. It
                // is reachable only from the local machine.
                string address = String.Format("net.pipe://localhost/{0}", m_ServiceNameNamedPipes);
                var endpoint = new EndpointAddress(address);
                NetNamedPipeBinding binding = new NetNamedPipeBinding();
                // No transport security is applied to the pipe channel.
                binding.Security.Mode = NetNamedPipeSecurityMode.None;
                // The open timeout comes from the caller, while send and close use fixed values of
                // 5 and 2 seconds. A command that takes longer than 5 seconds fails, goes to the
                // catch of that operation, and marks the connection UnableToConnect.
                binding.OpenTimeout = _ConnectionTO;
                binding.SendTimeout = TimeSpan.FromSeconds(5.0);
                binding.CloseTimeout = TimeSpan.FromSeconds(2.0);

                //--------
                // Lock
                //--------
                System.Threading.Monitor.Enter(m_ProxyLock);

                // The proxy is built under m_ProxyLock so no operation can use a half-built proxy.
                // The binding and address are passed through MonoWcfWorkaround before reaching the
                // client.
                m_ProxyConfigFile = new ServiceConfigFile.ServiceConfigFileClient(MonoWcfWorkaround.Binding(binding), MonoWcfWorkaround.Address(endpoint));
                if (m_ProxyConfigFile != null)
                {
                    // The base class also receives the proxy through m_ProxyBase, so both names
                    // refer to the same client object.
                    m_ProxyBase = m_ProxyConfigFile;
                    // Opening the channel alone is not taken as proof of a working link. A status
                    // call follows, and only if it returns without an exception is the result set
                    // to Connected.
                    m_ProxyConfigFile.Open();
                    //-------------------------------------                
                    // Make sure service is still responding
                    //-------------------------------------
                    m_ProxyConfigFile.I_ConnectionStatus();
                    // Reached only after Open and the status call have both succeeded. Any
                    // exception before this line leaves the result NotConnected.
                    retStatus = enumWcfConnectionStatus.Connected;
                }
            }
            catch (Exception exc)
            {
                // If the channel opened but the status call then threw, the channel is closed
                // again so it is not left open while the result is NotConnected.
                if (m_ProxyConfigFile.State == CommunicationState.Opened)
                    m_ProxyConfigFile.Close();

                diagMsg = String.Format("v_ConnectNamedPipes() catch (Exception) = {0}", exc.Message);
                m_DiagSendMsg(enumDiagMsgType.Info, diagMsg, true);
            }
            finally
            {
                // The finally block logs the resulting status on every attempt, successful or not,
                // before releasing the lock.
                diagMsg = String.Format("v_ConnectNamedPipes() WcfConnectionStatus = {0}", retStatus.ToString());
                m_DiagSendMsg(enumDiagMsgType.Info, diagMsg, false);
                // The lock is released here, matching the Enter inside the try.
                System.Threading.Monitor.Exit(m_ProxyLock);
            }

            //-----------
            // Return
            //-----------
            return retStatus;
        }

        //---------------------------------------------------------------------
        // v_TestConnection()
        //---------------------------------------------------------------------
        protected override int v_TestConnection()
        {
            //-------------------------------------
            // Make sure service is still responding
            //-------------------------------------
            return ConnectionStatus();
        }

        //---------------------------------------------------------------------
        // v_Connected()
        //---------------------------------------------------------------------
        protected override void v_Connected()
        {
        }
    }  // class ConnectServiceConfigFile
}  // namespace WcfConnectionLib.ConnectService
