/*
 * Per-session WCF endpoint that logs users in against a SQL Server user table and routes their
 * commands to a shared per-user CloudView. The expected order is I_Login, which checks the
 * credentials and makes sure CloudViewManager holds a view for the user, then I_Attach, which
 * binds this session to that view and adds a reference. Then come any number of I_Command calls,
 * and finally I_Logout. A session that closes, faults or ends without logging out drops its
 * reference through m_OnChannelClosed or m_OnChannelFaulted.
 */
using System;

using System.ServiceModel;

using System.Data.SqlClient;

namespace WcfServiceCloudView
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServiceCloudView : IServiceCloudView, IDisposable
    {
        // Local Data
        //-------------
        private CloudView m_CloudView = null;
        private Guid m_DiagId = Guid.Empty;
        private String m_DBConnectionString = String.Empty;

        // Constructor / Deconstructor
        //-----------------------------
        private ServiceCloudView()      //Has to be set up as default constructor due to MS anomoly
        {
            // With no current OperationContext the exception is swallowed and the session has no
            // close or fault hooks; Dispose still lets the view go.
            try
            {
                OperationContext.Current.Channel.Faulted += new EventHandler(m_OnChannelFaulted);
                OperationContext.Current.Channel.Closed += new EventHandler(m_OnChannelClosed);
            }
            catch (Exception)
            { }
        }
        public void Dispose()
        {
            // The session has ended. Mono never raises the channel's Closed event, so a session
            // left without a logout is let go here (on Windows m_OnChannelClosed has run already).
            m_OnChannelClosed(this, EventArgs.Empty);
        }

        // Event Handlers
        //-----------------
        private void m_OnChannelClosed(object sender, EventArgs e)
        {
            // m_CloudView holds a view only after a successful I_Attach and is cleared on logout,
            // so these handlers act only for a session that attached and did not log out.
            if (m_CloudView != null)
            {
                String diagMsg = String.Format("ServiceCloudView::m_OnChannelClosed() UserName = {0}({1}) NOT logged out...decrement ref count",
                    m_CloudView.UserName, m_CloudView.UserId);

                CloudViewManager.Instance.i_DiagMsg(_calnoTo.Diagnostics.enumDiagMsgType.Warning, diagMsg);

                // Whatever i_ReleaseRef returns, the view is not removed from CloudViewManager
                // here, unlike in I_Logout.
                m_CloudView.i_ReleaseRef();
                // Clearing the field turns any later call of either handler, or of Dispose, into a
                // no-op, so a session drops its reference once even when both Closed and Dispose
                // run.
                m_CloudView = null;
            }
        }
        private void m_OnChannelFaulted(object sender, EventArgs e)
        {
            if (m_CloudView != null)
            {
                String diagMsg = String.Format("ServiceCloudView::m_OnChannelFaulted() UserName = {0}({1}) NOT logged out...decrement ref count",
                    m_CloudView.UserName, m_CloudView.UserId);

                CloudViewManager.Instance.i_DiagMsg(_calnoTo.Diagnostics.enumDiagMsgType.Warning, diagMsg);

                m_CloudView.i_ReleaseRef();
                m_CloudView = null;
            }
        }

        // Member functions
        //-----------------

        // COMMON support
        //----------------
        public int I_ConnectionStatus()     // Always connected
        {
            String sDiag;
            Int32 nRetCode = (Int32)_calnoTo.ReturnCodes.enumRetCodes.SericeNotAccessible;

            try
            {
                nRetCode = (Int32)_calnoTo.ReturnCodes.enumRetCodes.Success;
            }
            catch (Exception eX)
            {
                sDiag = String.Format("ServiceCloudView[{0}]::I_ConnectionStatus() catch(Exception) = {1}",
                    m_DiagId.ToString(), eX.Message);
                System.Diagnostics.Trace.WriteLine(sDiag);
            }

            return nRetCode;
        }

        // NEW Login / Logout
        public int I_Login(String _UserName, String _UserPassword, ref int _UserId)
        {
            String sDiag;
            int nRetCode;

            String dbConnection = String.Empty;
            String userPath = String.Empty;
            CloudView cloudView = null;

            nRetCode = (Int32)_calnoTo.ReturnCodes.enumRetCodes.SericeNotAccessible;

            try
            {
                dbConnection = CloudViewManager.Instance.DBConnection;
                // _UserId comes back from the user row even when the login fails, e.g. after a
                // wrong password it still holds the found id.
                nRetCode = m_IsLoginValid(dbConnection, _UserName, _UserPassword, ref _UserId, ref userPath);

                if (nRetCode == 0)      // Valid Login
                {
                    sDiag = String.Format("ServiceCloudView::I_Login() UserName = {0}({1})", _UserName, _UserId);
                    CloudViewManager.Instance.i_DiagMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, sDiag);

                    cloudView = CloudViewManager.Instance.i_CloudViewGet(_UserId);
                    if (cloudView == null)
                    {
                        cloudView = new CloudView(dbConnection, _UserName, _UserPassword, _UserId, userPath, Guid.NewGuid());
                        CloudViewManager.Instance.i_CloudViewAdd(cloudView);
                    }
                }
                else
                {
                    sDiag = String.Format("ServiceCloudView[{0}]::I_Login() FAILED UserName = {1}", m_DiagId.ToString(), _UserName);
                    System.Diagnostics.Trace.WriteLine(sDiag);
                }
            }
            catch (Exception eX)
            {
                sDiag = String.Format("ServiceCloudView[{0}]::I_Login() catch(Exception) = {1}",
                    m_DiagId.ToString(), eX.Message);
                System.Diagnostics.Trace.WriteLine(sDiag);
            }

            return nRetCode;
        }
        /// <summary>
        /// Binds the session to the user's registered view and counts one reference. An unknown id
        /// sets m_CloudView to null, which also clears any earlier binding, and returns
        /// SericeNotAccessible.
        /// </summary>
        public int I_Attach(int _UserId)
        {
            String sDiag;
            int nRetCode = (Int32)_calnoTo.ReturnCodes.enumRetCodes.SericeNotAccessible;

            try
            {
                sDiag = String.Format("ServiceCloudView::I_Attach() UserId = {0}", _UserId);
                CloudViewManager.Instance.i_DiagMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, sDiag);

                m_CloudView = CloudViewManager.Instance.i_CloudViewGet(_UserId);
                if (m_CloudView != null)
                {
                    m_CloudView.i_AddRef();
                    nRetCode = (Int32)_calnoTo.ReturnCodes.enumRetCodes.Success;
                }
            }
            catch (Exception eX)
            {
                sDiag = String.Format("ServiceCloudView[{0}]::I_Attach() catch(Exception) = {1}", m_DiagId.ToString(), eX.Message);
                System.Diagnostics.Trace.WriteLine(sDiag);
            }

            return nRetCode;
        }
        /// <summary>
        /// Drops this session's reference; when i_ReleaseRef returns true, the manager removes and
        /// disposes the view keyed by _UserId. Without a prior attach it returns
        /// SericeNotAccessible and changes nothing.
        /// </summary>
        public int I_Logout(int _UserId)
        {
            String sDiag;
            int nRetCode = (Int32)_calnoTo.ReturnCodes.enumRetCodes.SericeNotAccessible;

            try
            {
                if (m_CloudView != null)
                {
                    sDiag = String.Format("ServiceCloudView::I_Logout() UserName = {0}({1})", m_CloudView.UserName, m_CloudView.UserId);
                    CloudViewManager.Instance.i_DiagMsg(_calnoTo.Diagnostics.enumDiagMsgType.Info, sDiag);

                    if (m_CloudView.i_ReleaseRef()) { CloudViewManager.Instance.i_CloudViewRelease(_UserId); }
                    m_CloudView = null;
                    nRetCode = (Int32)_calnoTo.ReturnCodes.enumRetCodes.Success;
                }
            }
            catch (Exception eX)
            {
                sDiag = String.Format("ServiceCloudView[{0}]::I_Logout() catch(Exception) = {1}",
                    m_DiagId.ToString(), eX.Message);
                System.Diagnostics.Trace.WriteLine(sDiag);
            }

            return nRetCode;
        }

        // Command 
        //-----------------
        public Byte[] I_Command(int _CommandId, Byte[] _CmndReqByteArray, ref int _RetCode)
        {
            String sDiag;
            Byte[] cmndRetByteArray = null;

            // Preset so that an unattached session, or an exception, yields null with
            // SericeNotAccessible.
            _RetCode = (Int32)_calnoTo.ReturnCodes.enumRetCodes.SericeNotAccessible;

            try
            {
                if (m_CloudView != null)
                {
                    cmndRetByteArray = m_CloudView.i_Command(_CommandId, _CmndReqByteArray, ref _RetCode);
                }
            }
            catch (Exception eX)
            {
                sDiag = String.Format("ServiceCloudView[{0}]::I_Command() catch(Exception) = {1}",
                    m_DiagId.ToString(), eX.Message);
                System.Diagnostics.Trace.WriteLine(sDiag);
            }

            return cmndRetByteArray;
        }

        // Private Functions
        //-------------------
        private int m_IsLoginValid(String _DBConnection, String _UserName, String _Password, ref int _UserId, ref String _UserPath)
        {
            int loginRetCode = (Int32)_calnoTo.ReturnCodes.enumRetCodes.SericeNotAccessible;
            String diag;

            bool userActive = false;
            String userPassword = "";
    
            // Reset first, so an unknown user or an early exception hands back 0 and an empty
            // path.
            _UserId = 0;
            _UserPath = String.Empty;

            try
            {
                using (SqlConnection dbConnection = new SqlConnection(_DBConnection))
                {
                    dbConnection.Open();

                    using (SqlCommand dbCommand = new SqlCommand("Select * FROM SiteUsers WHERE UsernameLower=@UsernameLower", dbConnection))
                    {
                        // The name is lowered here with the current culture and matched against
                        // UsernameLower, so "Alice" and "ALICE" both look up "alice"; it is passed
                        // as a parameter, not spliced into the SQL text.
                        dbCommand.Parameters.AddWithValue("@UsernameLower", _UserName.ToLower());

                        using (SqlDataReader reader = dbCommand.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                // Only the first matching row is read.
                                if (reader.Read())
                                {
                                    userPassword = (String)reader["Password"];
                                    userActive = (bool)reader["Active"];
                                    
                                    _UserId = (int)reader["Id"];
                                    // The folder is named by the numeric id, e.g. id 42 gives
                                    // UploadPath joined with "42".
                                    _UserPath = System.IO.Path.Combine(CloudViewManager.Instance.UploadPath, _UserId.ToString());
                                }

                                // Exact, case-sensitive comparison with the value read from the
                                // Password column.
                                if (userPassword == _Password)
                                {
                                    if (userActive)
                                    {
                                        // CreateDirectory also creates any missing parent folders;
                                        // the Exists check only skips the call when the folder is
                                        // already there.
                                        if (!System.IO.Directory.Exists(_UserPath))
                                        {
                                            // Create Directory
                                            System.IO.Directory.CreateDirectory(_UserPath);
                                        }

                                        loginRetCode = (Int32)_calnoTo.ReturnCodes.enumRetCodes.Success;
                                    }
                                    else
                                    {
                                        loginRetCode = (Int32)_calnoTo.ReturnCodes.enumRetCodes.LoginAccountInactive;
                                    }
                                }
                                else
                                {
                                    loginRetCode = (Int32)_calnoTo.ReturnCodes.enumRetCodes.LoginPasswordInvalid;
                                }
                            }
                            else
                            {
                                loginRetCode = (Int32)_calnoTo.ReturnCodes.enumRetCodes.LoginUserNameInvalid;
                            }
                        }
                    }
               }
            }
            catch (Exception eX)
            {
                diag = String.Format("ServiceCloudView[{0}]::m_IsLoginValid() catch(Exception) = {1}",
                    m_DiagId.ToString(), eX.Message);
                System.Diagnostics.Trace.WriteLine(diag);
            }

            return loginRetCode;
        }
    }
}
