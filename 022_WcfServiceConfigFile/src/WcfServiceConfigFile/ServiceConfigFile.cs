/*
 * WCF service endpoint that forwards each command to the shared ConfigFile singleton and traces
 * its own lifetime. Every instance tags its trace lines with a fresh GUID, and the channel Faulted
 * and Closed handlers it hooks only write trace lines.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using _calnoTo.ConfigFile;
using _calnoTo.ReturnCodes;
using XmlTreeLib;
using System.Timers;
using _calnoTo.Diagnostics;
using _calnoTo.WcfConnection;
using System.ServiceModel;

namespace WcfServiceConfigFile
{
    public class ServiceConfigFile : IServiceConfigFile
    {
        //-------------
        // Private Fields
        //-------------
        private Guid m_DiagId = Guid.Empty;

        //----------
        // Constructors/Destructors
        //----------
        private ServiceConfigFile()
        {
            // The event hooks below read OperationContext.Current, so construction must happen
            // while a WCF call is being dispatched, where that is non-null.
            this.m_DiagId = Guid.NewGuid();

            // Subscribe to the Faulted and Closed events
            OperationContext.Current.Channel.Faulted += new EventHandler(this.m_OnChannelFaulted);
            OperationContext.Current.Channel.Closed += new EventHandler(this.m_OnChannelClosed);

            String DiagMsg = String.Format("ServiceConfigFile[{0}]::ServiceConfigFile() called", this.m_DiagId.ToString());
            Trace.WriteLine(DiagMsg);
        }
        //----------
        // IDisposable Functions
        //----------
        public void Dispose()
        {
            // Only traces; this class holds no files or diag objects of its own to free.
            String DiagMsg = String.Format("ServiceConfigFile[{0}]::Dispose() called", this.m_DiagId.ToString());
            Trace.WriteLine(DiagMsg);
        }

        private void m_OnChannelClosed(object sender, EventArgs e)
        {
            String DiagMsg = String.Format("ServiceConfigFile[{0}]::OnChannelClosed()", this.m_DiagId.ToString());
            Trace.WriteLine(DiagMsg);
        }

        private void m_OnChannelFaulted(object sender, EventArgs e)
        {
            String DiagMsg = String.Format("ServiceConfigFile[{0}]::OnChannelFaulted()", this.m_DiagId.ToString());
            Trace.WriteLine(DiagMsg);
        }

        //----------
        // Public Functions
        //----------
        public int I_ConnectionStatus()
        {
            String DiagMsg;
            int nRetVal = (int)enumWcfConnectionStatus.NotConnected;
            try
            {
                // Returns Connected whenever the call reaches this service, so getting an answer
                // at all is the status.
                nRetVal = (int)enumWcfConnectionStatus.Connected;
            }
            catch(Exception e)
            {
                DiagMsg = String.Format("ServiceConfigFile[{0}]::I_ConnectionStatus() catch(Exception) = {1}", this.m_DiagId.ToString(), e.Message);
                Trace.WriteLine(DiagMsg);
            }   
            return nRetVal;
        }
        public byte[] I_Command(int _CommandId, byte[] _CommandRequest, ref int _RetCode)
        {
            _RetCode = (int)(enumRetCodes.Failure);
            String DiagMsg;
            try
            {
                // Every connection shares the one ConfigFile, so a key returned by Open on one
                // channel is valid on any other.
                return ConfigFile.Instance.g_Command(_CommandId, _CommandRequest, ref _RetCode);
            }
            catch (Exception e)
            {
                DiagMsg = String.Format("ServiceConfigFile[{0}]::I_Command() catch(Exception) = {1}", this.m_DiagId.ToString(), e.Message);
                Trace.WriteLine(DiagMsg);
            }
            // Reached only when an exception escaped; the reply is then null.
            return null;
        }
    } // end of class ServiceConfigFile
} // end of namespace WcfServiceConfigFile
