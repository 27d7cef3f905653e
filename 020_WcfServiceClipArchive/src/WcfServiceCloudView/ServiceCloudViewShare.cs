using System;
using System.ServiceModel;
using System.Diagnostics;


namespace WcfServiceCloudView
{
    /// <summary>
    /// This service class is specific to the CloudView application (not a general service for other apps to use).
    /// One instance is created per client session. Once a client attaches to a share, this object keeps that
    /// share and forwards the client's commands to it for the lifetime of the session.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServiceCloudViewShare : IServiceCloudViewShare, IDisposable
    {
        #region Class Level Attributes
        /// <summary>
        /// Per-instance id that tags every trace line, so the log entries of one client session can
        /// be told apart from those of other concurrent sessions.
        /// </summary>
        private Guid m_DiagId = Guid.NewGuid();
        private CloudViewShare m_CloudViewShare;

        /// <summary>
        /// ServiceCloudViewShare Class Constructor.
        /// Mainly it sets-up Faulted and Closed event handlers.
        /// </summary>
        private ServiceCloudViewShare()
        {
            try
            {
                // OperationContext.Current is only set while WCF builds the instance for an
                // incoming call; if it is null, the exception is swallowed and the session simply
                // runs without fault/close logging.
                OperationContext.Current.Channel.Faulted += new EventHandler(m_OnChannelFaulted);
                OperationContext.Current.Channel.Closed += new EventHandler(m_OnChannelClosed);
            }
            catch (Exception ) { }
        }
        /// <summary>
        /// Disposer - nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
        /// <summary>
        /// Hanlder for when the WCF cliet application closes the channel. Only logs the event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_OnChannelClosed(object sender, EventArgs e)
        {
            // Logging only; session state such as the held share is not released here.
            string strDiag = string.Format("ServiceCloudViewShare[{0}]::OnChannelClosed()", m_DiagId.ToString());
            Trace.WriteLine(strDiag);

        }

        /// <summary>
        /// Hanlder for when the WCF cliet application Fault's the channel, as a result of, but not limited to
        /// a timeout operation performed on a send or read operation performed on the channel.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_OnChannelFaulted(object sender, EventArgs e)
        {
            string strDiag = string.Format("ServiceCloudViewShare[{0}]::OnChannelFaulted()", m_DiagId.ToString());
            Trace.WriteLine(strDiag);
        }




        #endregion








        #region IServiceCloudViewShare Members
        /// <summary>
        /// A Poor Mans Heatbeat call from the Host service to see if the connection is active.
        /// </summary>
        /// <returns>returns zero if OK. Non-Zero if some kind of Fault is deteceted.</returns>
        public int I_ConnectionStatus()
        {
            string strDiag;
            // Default of 1 is only returned if the assignment inside the try is somehow skipped.
            int iRet = 1;
            try
            {
                // There is no real probe here; any call that reaches this line is treated as a
                // live connection, so this only ever returns 0.
                iRet = 0;//if we get here all is OK.
            }
            catch (Exception ex)
            {
                strDiag = string.Format("ServiceCloudViewShare[{0}]::I_ConnectionStatus() catch(Exception) = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(strDiag);
            }
            return iRet;
        }
        /// <summary>
        /// Once a client has connected via WCF and the Host WCF Service is running, the client can attach to a 'share' by
        /// over the ShareId Guid. 
        /// An attached CloudShare object can respond to Command_Id's for specific data endpoints.
        /// </summary>
        /// <param name="_ShareId">The input, unique guid of the share object.</param>
        /// <returns> Returns a zero or non-zero.</returns>
        public int I_Attach(Guid _ShareId)
        {
            int iRet = 1;
            string strDiag;
            try
            {
                // Re-attaching replaces the held share, and a failed lookup also clears it, so a
                // bad id after a good one detaches the session.
                m_CloudViewShare = CloudViewShareManager.Instance.i_ShareGet(_ShareId);
                if (m_CloudViewShare != null)//NB can return a null
                {
                    strDiag = string.Format("ServiceCloudViewShare[{0}]::I_Attach({1}) FOUND Share", m_DiagId.ToString(), _ShareId.ToString());
                    Trace.WriteLine(strDiag);
                    iRet = 0;
                }
                else
                {
                    strDiag = string.Format("ServiceCloudViewShare[{0}]::I_Attach({1}) NO Share", m_DiagId.ToString(), _ShareId.ToString());
                    Trace.WriteLine(strDiag);
                }
            }
            catch (Exception ex)
            {
                // Lookup exceptions are logged and swallowed; the client only sees the non-zero
                // return, not the reason.
                strDiag = string.Format("ServiceCloudViewShare[{0}]::I_Attach() catch(Exception) = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(strDiag);
            }
            return iRet;
        }

        /// <summary>
        ///  The input byte array from the com client - must be exactly the sizeof(struct object[Cmnd_Id]).
        ///  The Command Id also indicates the structure conversion/marshalling of the byte array to the expected 
        ///  structure.
        ///  It is assumed - or mandated, that the incoming marshalled structure is 'STYPE' at position [0] of the 
        ///  structure. That's it.
        /// </summary>
        /// <param name="_CommandId"> The com client code. Determins what struct is created/occupied when requests&replies come in.</param>
        /// <param name="_CmndReqByteArray">The incoming command buffer (command input request structure)</param>
        /// <param name="_RetCode">Returns non-zero if exception/error. Zero if OK.</param>
        /// <returns>returns the outgoing buffer&rtn code/no data etc. always the output structure associated with the _CommandId.</returns>
        public byte[] I_Command(int _CommandId,  byte[] _CmndReqByteArray, ref int _RetCode)
        {
            string strDiag;
            byte[] byteArray = null;
            // Set before the try so every exit path other than a successful share call reports
            // failure to the caller.
            _RetCode = 1;//assume the worst.
            try
            {
                // If I_Attach never succeeded, no command is forwarded: the reply is null and
                // _RetCode stays 1.
                if (m_CloudViewShare != null)//NB can return a null
                {
                    // The share sets _RetCode itself, so the 1 set above only survives when the
                    // share is missing or it throws before assigning.
                    byteArray = m_CloudViewShare.i_Command(_CommandId, _CmndReqByteArray, ref _RetCode);

                }
            }
            catch (Exception ex)
            {
                // Exceptions from the share are logged and not rethrown, so the client receives a
                // null reply rather than a WCF fault.
                strDiag = string.Format("ServiceCloudViewShare[{0}]::I_Command() catch(Exception) = {1}", m_DiagId.ToString(), ex.Message);
                Trace.WriteLine(strDiag);
            }
            return byteArray;
        }
        #endregion
    }
}
