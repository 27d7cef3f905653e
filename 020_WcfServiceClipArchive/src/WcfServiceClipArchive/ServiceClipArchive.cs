/*
 * Session-bound WCF endpoint that forwards a client's commands to one ClipArchive. Each client
 * session gets its own instance. I_Initialize binds it to the default archive or to the one
 * ClipArchiveManager holds under the given id, and I_Command then passes the request bytes and the
 * return code straight through. Until I_Initialize succeeds, I_Command returns null with
 * SericeNotAccessible. Channel close and fault only write trace lines.
 */
using System;
using System.ServiceModel;

namespace WcfServiceClipArchive
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServiceClipArchive : IServiceClipArchive, IDisposable
    {
        // Local Data
        //-------------
        private ClipArchive m_ClipArchive = null;
        /// <summary>
        /// A fresh id per instance prefixes the trace lines, so lines from one session can be told
        /// apart from those of others.
        /// </summary>
        private Guid m_DiagId = Guid.Empty;

        // Constructor / Deconstructor
        //-----------------------------
        private ServiceClipArchive()      //Has to be set up as default constructor due to MS anomoly
        {
            m_DiagId = Guid.NewGuid();
            OperationContext.Current.Channel.Faulted += new EventHandler(m_OnChannelFaulted);
            OperationContext.Current.Channel.Closed += new EventHandler(m_OnChannelClosed);

            String szDiag = String.Format("ServiceClipArchive[{0}]::ServiceClipArchive() called", m_DiagId.ToString());
            System.Diagnostics.Trace.WriteLine(szDiag);
        }
        /// <summary>
        /// Called when WCF ends the session instance; it only traces and leaves m_ClipArchive
        /// untouched.
        /// </summary>
        public void Dispose()
        {
            String szDiag = String.Format("ServiceClipArchive[{0}]::Dispose() called", m_DiagId.ToString());
            System.Diagnostics.Trace.WriteLine(szDiag);
        }

        // Event Handlers
        //-----------------
        private void m_OnChannelClosed(object sender, EventArgs e)
        {
            String szDiag = String.Format("ServiceClipArchive[{0}]::OnChannelClosed()", m_DiagId.ToString());
            System.Diagnostics.Trace.WriteLine(szDiag);
        }
        private void m_OnChannelFaulted(object sender, EventArgs e)
        {
            String szDiag = String.Format("ServiceClipArchive[{0}]::OnChannelFaulted()", m_DiagId.ToString());
            System.Diagnostics.Trace.WriteLine(szDiag);
        }

        // Member functions
        //-----------------

        // COMMON support
        //----------------
        public int I_Initialize(Guid _Id)
        {
            String szDiag;
            // Starts as failure, so both a null lookup result and an exception report
            // SericeNotAccessible; only a non-null archive turns it into Success.
            _calnoTo.ReturnCodes.enumRetCodes nRetcode = _calnoTo.ReturnCodes.enumRetCodes.SericeNotAccessible;

            try
            {
                // Guid.Empty selects the manager's default archive; any other id is looked up. A
                // lookup that yields null also sets m_ClipArchive to null, so a session that was
                // already bound loses its archive.
                if (_Id == Guid.Empty)
                {
                    m_ClipArchive = ClipArchiveManager.Instance.ClipArchiveDefault;
                }
                else
                {
                    m_ClipArchive = ClipArchiveManager.Instance.i_ClipArchiveGet(_Id);
                }

                if (m_ClipArchive != null) { nRetcode = _calnoTo.ReturnCodes.enumRetCodes.Success; }
            }
            catch (Exception eX)
            {
                szDiag = String.Format("ServiceClip[{0}]::I_Initialize() Exception = {1}",
                    m_DiagId.ToString(), eX.Message);
                System.Diagnostics.Trace.WriteLine(szDiag);
            }

            return (int)nRetcode;
        }
        /// <summary>
        /// Reports Success on every call without checking anything, so any reply at all shows the
        /// channel works.
        /// </summary>
        public int I_ConnectionStatus()     // Always connected
        {
            String szDiag;
            Int32 nRetCode = (Int32)_calnoTo.ReturnCodes.enumRetCodes.SericeNotAccessible;

            try
            {
                nRetCode = (Int32)_calnoTo.ReturnCodes.enumRetCodes.Success;
            }
            catch (Exception eX)
            {
                szDiag = String.Format("ServiceClipArchive[{0}]::I_ConnectionStatus() catch(Exception) = {1}",
                    m_DiagId.ToString(), eX.Message);
                System.Diagnostics.Trace.WriteLine(szDiag);
            }

            return nRetCode;
        }

        // Command 
        //-----------------
        public Byte[] I_Command(int _CommandId, Byte[] _CommandRequest, ref int _RetCode)
        {
            // Preset before the try, so a session with no archive, or an exception, gets null with
            // SericeNotAccessible; on the forwarding path the archive's i_Command writes the final
            // code.
            _RetCode = (Int32)_calnoTo.ReturnCodes.enumRetCodes.SericeNotAccessible;

            try
            {
                if (m_ClipArchive != null)
                {
                    return m_ClipArchive.i_Command(_CommandId, _CommandRequest, ref _RetCode);
                }
            }
            catch (Exception eX)
            {
                String szDiag = String.Format("ServiceClipArchive[{0}]::I_Command() catch(Exception) = {1}",
                    m_DiagId.ToString(), eX.Message);
                System.Diagnostics.Trace.WriteLine(szDiag);
            }

            return null;
        }
    }
}
