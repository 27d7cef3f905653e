/*
 * Keeps one user's membership in one clip share in step with the SQL Server tables CloudShareUsers
 * and CloudUserClips. A caller may first enable diagnostics, then calls i_Initialize, which loads
 * the user's stored permission and owner flag and, only if that row exists, subscribes to the
 * share's new-clip event. After that, i_Accept, i_Decline, i_Unsubscribe, i_Delete and i_AddClips
 * change the stored row and the user's clip rows. Each new clip the share raises gets a
 * CloudUserClips row unless the user has declined or unsubscribed. Every public step catches its
 * own exceptions, returns an enumRetCodes value and reports errors through an optional COM
 * diagnostics object that Dispose releases.
 */
using System;
using System.Data.SqlClient;
using Ionic.Zip;
using System.Diagnostics;
using _calnoTo;
using _calnoTo.Clip;
using _calnoTo.CloudViewShare;
using _calnoTo.Diagnostics;
using _calnoTo.ReturnCodes;

using System.Runtime.InteropServices;
using System.Timers;
using BraviVik;
using WcfServiceClip;
using WcfServiceClipArchive;
using enumDiagMsgType = _calnoTo.Diagnostics.enumDiagMsgType;

namespace WcfServiceCloudView
{
    /// <summary>
    /// Holds one user's state for one share and the event subscription that adds clip rows for that
    /// user; Dispose must be called to remove the subscription from the ClipArchiveShare.
    /// </summary>
    class CloudViewShareUsers : IDisposable
    {
        // --------------------------------
        // Diagnostics
        // --------------------------------
        private bool m_DiagnosticsEnabled = false;
        /// <summary>
        /// Id of this object's diagnostics entry, filled by reference in DiagObjectCreate and later
        /// passed to DiagObjectRelease.
        /// </summary>
        private double m_DiagId = 0;
        /// <summary>
        /// Parent diagnostics id given to i_DiagnosticsEnable, so this entry is created under its
        /// owner's entry.
        /// </summary>
        private double m_DiagParentId = 0;
        /// <summary>
        /// One-second heartbeat timer, created only when a diagnostics object was obtained.
        /// </summary>
        private System.Timers.Timer m_DiagTimer = null;
        private DiagCollectionFactory m_DiagFactory = null;
        private VelviVoDiagObject m_DiagObject = null;
        /// <summary>
        /// Property indices used with SetObjectProperty; the order must match the order of
        /// AddObjectProperty calls in m_DiagCreateProperties, because the enum values are passed as
        /// the indices.
        /// </summary>
        enum enumDiagProps
        {
            DP_CTR,
            DP_USER_NAME,
            DP_SHARE_ID,
            DP_PERMISSIONS,
            DP_OWNER,
            NUM_DIAG_PROPS
        };
        /// <summary>
        /// Heartbeat count, raised by one on each timer tick and shown as the "Diag Ctr" property.
        /// </summary>
        private int m_DiagCtr = 0;
        /// <summary>
        /// Win32 COM call used by m_DiagCreateSvcs to get a class object from a local server
        /// process.
        /// </summary>
        [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CoGetClassObject(ref Guid rclsid, uint dwClsContext,
            IntPtr pServerInfo, ref Guid riid, out IntPtr ppv);
        // ------------------------------------------------------------
        //  Member Data
        // ------------------------------------------------------------
        private string m_UserName = String.Empty;
        /// <summary>
        /// Connection string for every database method; each call opens and closes its own
        /// connection with it.
        /// </summary>
        private string m_DBConnection = String.Empty;
        /// <summary>
        /// Share key; most queries pass it as a string, while m_DB_InsertCloudUserClip passes the
        /// Guid itself.
        /// </summary>
        private Guid m_ShareId;
        /// <summary>
        /// Filled from the Permission column by m_DB_GetShareUser and replaced by i_Accept,
        /// i_Decline and i_Unsubscribe; the new-clip handler reads it.
        /// </summary>
        private UserPermissions m_Permission;
        private bool m_Owner;
        /// <summary>
        /// Share whose new-clip event this object subscribes to and whose ClipIDs i_AddClips copies
        /// into CloudUserClips.
        /// </summary>
        private ClipArchiveShare m_ClipArchiveShare;


        /// <summary>
        /// CloudViewShareUsers Constructor
        /// </summary>
        public CloudViewShareUsers()
        {
        }

        internal string UserName
        {
            get { return m_UserName; }
        }
        internal Guid ShareId
        {
            get { return m_ShareId; }
        }
        internal UserPermissions Permission
        {
            get { return m_Permission; }
        }
        internal bool Owner
        {
            get { return m_Owner; }
        }
        /// <summary>
        /// Dispose any resources
        /// </summary>
        public void Dispose()
        {
            // The handler is removed before diagnostics are released, so an event raised during
            // shutdown would not try to log through a released object; errors are reported, not
            // thrown.
            string DiagMsg;

            try
            {
                if (m_ClipArchiveShare != null) m_ClipArchiveShare.OnClipNewHandler -= m_OnClipArchiveShare_ClipNewHandler;
                m_DiagRelease();
            }
            catch (Exception ex)
            {
                /*********************************************/
                DiagMsg = String.Format("Dispose() catch(Exception) = {1}", m_DiagId.ToString(), ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
                /*********************************************/
            }
        }

        /// <summary>
        /// Runs on a timer thread every 1000 ms while diagnostics are active and publishes the
        /// raised counter as a liveness signal.
        /// </summary>
        private void m_OnDiagTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Diag Heartebeat
            if (m_DiagObject != null)
            {
                m_DiagObject.SetObjectProperty((int)enumDiagProps.DP_CTR, m_DiagCtr++);
            }
        }


        /// <summary>
        /// Subscribed by i_Initialize only after the user's row was found; each clip the share
        /// reports becomes one CloudUserClips row for this user, and any error is logged instead of
        /// passed back to the event source.
        /// </summary>
        private void m_OnClipArchiveShare_ClipNewHandler(object Sender, EventArgsClipNew _Event)
        {
            string DiagMsg;

            try
            {
                DiagMsg = string.Format("m_OnClipArchiveShare_ClipNewHandler() ClipId = {0}", _Event.ClipId);
                m_DiagSendMsg(enumDiagMsgType.Info, DiagMsg);
                // A user who declined or unsubscribed has no clips of the share.
                if (m_Permission != UserPermissions.Declined && m_Permission != UserPermissions.Unsubscibed)
                    m_DB_InsertCloudUserClip(m_ShareId, m_UserName, _Event.ClipId);
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("m_OnClipArchiveShare_ClipNewHandler() catch(Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }
        }
        /// <summary>
        /// Must run before the diagnostic calls can have effect: with _Enable false no diagnostics
        /// object is created and every m_Diag helper does nothing; the Success or Failure from
        /// m_DiagCreateSvcs is ignored.
        /// </summary>
        internal void i_DiagnosticsEnable(bool _Enable, double _ParentId, string _DiagName)
        {
            m_DiagnosticsEnabled = _Enable;
            m_DiagParentId = _ParentId;
            m_DiagCreateSvcs(_DiagName);
        }

        /// <summary>
        /// Stores the user, share, connection string and share object, then loads the user's row.
        /// Returns Failure if no row matches or an exception occurs, and then no clip events are
        /// handled. If diagnostics were enabled earlier, the two property updates replace the empty
        /// values added at creation.
        /// </summary>
        internal enumRetCodes i_Initialize(string _UserName, Guid _ShareId, string _DBConnection, ClipArchiveShare _ClipArchiveShare)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            string DiagMsg;

            try
            {
                m_UserName = _UserName;
                m_ShareId = _ShareId;
                m_DBConnection = _DBConnection;
                m_ClipArchiveShare = _ClipArchiveShare;
                m_DiagSetProperty((int)enumDiagProps.DP_USER_NAME, m_UserName);
                m_DiagSetProperty((int)enumDiagProps.DP_SHARE_ID, m_ShareId.ToString());
                retCode = m_DB_GetShareUser(m_UserName, m_ShareId);
                if (retCode == enumRetCodes.Success)
                {
                    // Attached only after the row lookup succeeded, so clip rows are only added
                    // for users known to the share.
                    m_ClipArchiveShare.OnClipNewHandler += new ClipArchiveShareClipNewEventHandler(m_OnClipArchiveShare_ClipNewHandler);

                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("i_Initialize() catch(Exception) = {1}", m_DiagId.ToString(), ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }


            return retCode;
        }

        /// <summary>
        /// Sets the permission field and its diagnostics property before the database write, so on
        /// a Failure return the field shows Accepted while the stored row may not.
        /// </summary>
        internal enumRetCodes i_Accept()
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            string DiagMsg;

            try
            {
                m_Permission = UserPermissions.Accepted;
                m_DiagSetProperty((int)enumDiagProps.DP_PERMISSIONS, m_Permission.ToString());
                retCode = m_DB_PermissionUpdate(m_Permission);
            }
            catch (Exception ex)
            {
                DiagMsg = String.Format("i_Accept() catch(Exception) = {1}", m_DiagId.ToString(), ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }

            return retCode;
        }

        /// <summary>
        /// The user's clip rows are removed only if the permission update succeeded. Because the
        /// new-clip handler skips Declined users, no rows are added afterwards either.
        /// </summary>
        internal enumRetCodes i_Decline()
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            string DiagMsg;

            try
            {
                m_Permission = UserPermissions.Declined;
                m_DiagSetProperty((int)enumDiagProps.DP_PERMISSIONS, m_Permission.ToString());
                retCode = m_DB_PermissionUpdate(m_Permission);
                if (retCode == enumRetCodes.Success)
                    retCode = m_DB_DeleteCloudUserClips(m_ShareId, m_UserName);
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("i_Decline() catch(Exception) = {1}", m_DiagId.ToString(), ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }

            return retCode;
        }

        /// <summary>
        /// Same sequence as i_Decline with the Unsubscibed value; the handler skips this permission
        /// too, so the user's clip list stays empty.
        /// </summary>
        internal enumRetCodes i_Unsubscribe()
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            string DiagMsg;

            try
            {
                m_Permission = UserPermissions.Unsubscibed;
                m_DiagSetProperty((int)enumDiagProps.DP_PERMISSIONS, m_Permission.ToString());
                retCode = m_DB_PermissionUpdate(m_Permission);
                if (retCode == enumRetCodes.Success)
                    retCode = m_DB_DeleteCloudUserClips(m_ShareId, m_UserName);
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("i_Unsubsribe() catch(Exception) = {1}", m_DiagId.ToString(), ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }

            return retCode;
        }

        /// <summary>
        /// Removes the user's CloudShareUsers row and then, only if that succeeded, the user's
        /// CloudUserClips rows. The permission field and the event subscription are left as they
        /// are.
        /// </summary>
        internal enumRetCodes i_Delete()
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            string DiagMsg;

            try
            {
                retCode = m_DB_Delete();
                if (retCode == enumRetCodes.Success)
                    retCode = m_DB_DeleteCloudUserClips(m_ShareId, m_UserName);
            }
            catch (Exception ex)
            {
                DiagMsg = String.Format("i_Delete() catch(Exception) = {1}", m_DiagId.ToString(), ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }

            return retCode;
        }

        /// <summary>
        /// Inserts one row per clip currently in the share; an empty ClipIDs yields Success with
        /// nothing inserted.
        /// </summary>
        internal enumRetCodes i_AddClips()
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            string DiagMsg;

            try
            {
                // The non-short-circuit &= keeps trying later clips after a failure. Example with
                // three clips where the second fails: true, false, false gives Failure, while rows
                // for clips one and three remain inserted.
                bool inserted = true;
                foreach (Guid clipId in m_ClipArchiveShare.ClipIDs)
                {
                    inserted &= (m_DB_InsertCloudUserClip(this.ShareId, this.UserName, clipId) == enumRetCodes.Success);
                }
                retCode = inserted ? enumRetCodes.Success : enumRetCodes.Failure;
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("i_AddClips() catch(Exception) = {1}", m_DiagId.ToString(), ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);

            }
            return retCode;
        }

        /// <summary>
        /// Reads only the first matching row. A null user name is sent as DBNull, and "UserName =
        /// NULL" matches no row in SQL, so the result is Failure. If Permission is not an int
        /// column or Owner is not a bit column, the cast throws and the result is also Failure.
        /// </summary>
        private enumRetCodes m_DB_GetShareUser(string _UserName, Guid _ShareId)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            string DiagMsg;

            try
            {
                string sqlSelect;
                using (SqlConnection conn = new SqlConnection(m_DBConnection))
                {
                    conn.Open();
                    sqlSelect = "SELECT * FROM CloudShareUsers WHERE ShareId=@ShareId and " +
                        "UserName=@UserName";
                    using (SqlCommand cmd = new SqlCommand(sqlSelect, conn))
                    {
                        cmd.Parameters.AddWithValue("@ShareId", _ShareId.ToString());
                        cmd.Parameters.AddWithValue("@UserName", (object)_UserName ?? DBNull.Value);
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // The stored integer is cast straight to the enum, so the table's
                                // values must match UserPermissions' numbering.
                                m_Permission = (UserPermissions)(int)reader["Permission"];
                                m_Owner = (bool)reader["Owner"];
                                m_DiagSetProperty((int)enumDiagProps.DP_PERMISSIONS, m_Permission.ToString());
                                m_DiagSetProperty((int)enumDiagProps.DP_OWNER, m_Owner.ToString());
                                retCode = enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("m_DB_GetShareUser() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }
            return retCode;
        }

        /// <summary>
        /// Writes the permission as its integer value for this user and share. Success means only
        /// that the command ran: the affected-row count is ignored, so an update that matched no
        /// row still returns Success.
        /// </summary>
        private enumRetCodes m_DB_PermissionUpdate(UserPermissions _Permission)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            string DiagMsg;

            try
            {
                string sqlInsert;
                using (SqlConnection conn = new SqlConnection(m_DBConnection))
                {
                    conn.Open();
                    sqlInsert = "UPDATE CloudShareUsers SET Permission = @Permission WHERE UserName=@UserName AND ShareId=@ShareId";
                    using (SqlCommand cmd = new SqlCommand(sqlInsert, conn))
                    {
                        cmd.Parameters.AddWithValue("@Permission", (int)_Permission);
                        cmd.Parameters.AddWithValue("@UserName", (object)m_UserName ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@ShareId", m_ShareId.ToString());
                        cmd.ExecuteNonQuery();
                        retCode = enumRetCodes.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("m_DB_PermissionUpdate() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }
            return retCode;
        }

        /// <summary>
        /// Success likewise means only that the DELETE ran; zero rows removed still counts as
        /// Success.
        /// </summary>
        private enumRetCodes m_DB_Delete()
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            string DiagMsg;

            try
            {
                string sqlDelete;
                using (SqlConnection conn = new SqlConnection(m_DBConnection))
                {
                    conn.Open();
                    sqlDelete = "DELETE FROM CloudShareUsers WHERE UserName=@UserName AND ShareId=@ShareId";
                    using (SqlCommand cmd = new SqlCommand(sqlDelete, conn))
                    {
                        cmd.Parameters.AddWithValue("@UserName", (object)m_UserName ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@ShareId", m_ShareId.ToString());
                        cmd.ExecuteNonQuery();
                        retCode = enumRetCodes.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("m_DB_Delete() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }
            return retCode;
        }

        /// <summary>
        /// Adds one clip row with New set to true. Each call opens its own connection, so
        /// i_AddClips opens one connection per clip. Any SQL error, such as a rejected insert, is
        /// logged and returned as Failure.
        /// </summary>
        private enumRetCodes m_DB_InsertCloudUserClip(Guid _ShareId, string _UserName, Guid _ClipId)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            string DiagMsg;

            try
            {

                using (SqlConnection conn = new SqlConnection(m_DBConnection))
                {
                    conn.Open();

                    string sqlInsert = "INSERT INTO CloudUserClips (ShareId, ClipId, UserName, New) VALUES (@ShareId, @ClipId, @UserName, @New);";
                    using (SqlCommand cmd = new SqlCommand(sqlInsert, conn))
                    {
                        // The Guids are passed as Guid values, unlike the string form used by the
                        // other queries on ShareId.
                        cmd.Parameters.AddWithValue("@ShareId", _ShareId);
                        cmd.Parameters.AddWithValue("@ClipId", _ClipId);
                        cmd.Parameters.AddWithValue("@UserName", _UserName);
                        cmd.Parameters.AddWithValue("@New", true);
                        cmd.ExecuteNonQuery();
                        retCode = enumRetCodes.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("m_DB_InsertCloudUserClip() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }
            return retCode;
        }

        /// <summary>
        /// Removes every clip row for the user in the share; having none to remove is still
        /// Success.
        /// </summary>
        private enumRetCodes m_DB_DeleteCloudUserClips(Guid _ShareId, string _UserName)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            string DiagMsg;

            try
            {
                string sqlDelete;
                using (SqlConnection conn = new SqlConnection(m_DBConnection))
                {
                    conn.Open();
                    sqlDelete = "DELETE FROM CloudUserClips WHERE UserName=@UserName AND ShareId=@ShareId";
                    using (SqlCommand cmd = new SqlCommand(sqlDelete, conn))
                    {
                        cmd.Parameters.AddWithValue("@UserName", (object)_UserName ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@ShareId", _ShareId.ToString());
                        cmd.ExecuteNonQuery();
                        retCode = enumRetCodes.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("m_DB_DeleteCloudUserClips() Exception = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }
            return retCode;
        }

        /// <summary>
        /// Does nothing and returns Failure unless diagnostics were enabled. Otherwise it asks the
        /// local COM server for the factory, creates this object's diagnostics entry, adds its
        /// properties and starts the heartbeat. Each step runs only if the previous one produced a
        /// non-null object.
        /// </summary>
        private enumRetCodes m_DiagCreateSvcs(string DiagName)
        {
            enumRetCodes retCode = enumRetCodes.Failure;
            string DiagMsg;

            try
            {
                if (m_DiagnosticsEnabled)
                {
                    Guid CLSID_DiagCollection = typeof(DiagCollectionClass).GUID;
                    Guid IID_IDiagCollection = typeof(DiagCollectionFactory).GUID;
                    Guid CLSID_DiagCollectionFactory = typeof(DiagCollectionFactoryClass).GUID;
                    IntPtr pUnk = new IntPtr();
                    // The HRESULT is not checked; the later test of pUnk against IntPtr.Zero
                    // decides whether a server answered.
                    CoGetClassObject(ref CLSID_DiagCollection, (uint)ManagedVariant.enumCLSCTX.CLSCTX_LOCAL_SERVER, new IntPtr(),
                        ref IID_IDiagCollection, out pUnk);
                    if (pUnk != IntPtr.Zero)
                    { // OK - Connection exists
                        // The runtime wrapper takes its own reference to the object, so the raw
                        // pointer's reference is released right after to keep the count balanced.
                        m_DiagFactory = (DiagCollectionFactory)Marshal.GetObjectForIUnknown(pUnk);
                        Marshal.Release(pUnk);
                        if (m_DiagFactory != null)
                        {
                            // Fills m_DiagId and m_DiagObject through the ref arguments; a null
                            // object leaves diagnostics off and the result Failure.
                            m_DiagFactory.DiagObjectCreate(m_DiagParentId, (short)0, DiagName, ref m_DiagId, ref m_DiagObject);
                            if (m_DiagObject != null)
                            {
                                m_DiagCreateProperties();

                                // Started last, so the tick handler only runs once the object and
                                // its properties exist.
                                m_DiagTimer = new System.Timers.Timer(1000);
                                m_DiagTimer.Elapsed += m_OnDiagTimerElapsed;   // uses  System.Timers
                                m_DiagTimer.Enabled = true;
                                retCode = enumRetCodes.Success;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("m_DiagCreateSvcs() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }
            return retCode;
        }

        /// <summary>
        /// Stops the heartbeat first so no tick runs while the object is being shut down. It then
        /// releases the entry by id, shuts the object down and drops both COM references. Setting
        /// the fields to null makes the helpers no-ops and makes a second call do nothing.
        /// </summary>
        private void m_DiagRelease()
        {
            string DiagMsg;

            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagTimer.Enabled = false;
                    m_DiagFactory.DiagObjectRelease(m_DiagId);
                    m_DiagObject.Shutdown();
                    Marshal.ReleaseComObject(m_DiagObject);
                    Marshal.ReleaseComObject(m_DiagFactory);
                    m_DiagObject = null;
                    m_DiagFactory = null;
                }
            }
            catch (Exception ex)
            {
                DiagMsg = string.Format("m_DiagRelease() catch (Exception) = {0}", ex.Message);
                m_DiagSendMsg(enumDiagMsgType.Error, DiagMsg);
            }
        }

        /// <summary>
        /// Adds the five properties in enumDiagProps order with the values held now; if called
        /// before i_Initialize they start empty and are updated later. Errors are swallowed because
        /// diagnostics must not stop setup.
        /// </summary>
        private void m_DiagCreateProperties()
        {
            try
            {
                if (m_DiagObject != null)
                {
                    int index;
                    m_DiagObject.AddObjectProperty(out index, "Diag Ctr", 0);
                    m_DiagObject.AddObjectProperty(out index, "UserName", m_UserName);
                    // ShareId is added as a Guid here but later set as a string by i_Initialize.
                    m_DiagObject.AddObjectProperty(out index, "ShareId", m_ShareId);
                    m_DiagObject.AddObjectProperty(out index, "Permission", m_Permission.ToString());
                    m_DiagObject.AddObjectProperty(out index, "Owner", m_Owner.ToString());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Silent no-op without a diagnostics object, and any COM error is discarded, so callers
        /// never fail because of diagnostics.
        /// </summary>
        protected void m_DiagSetProperty(int _PropertyIndex, object _Propery)
        {
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SetObjectProperty(_PropertyIndex, _Propery);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Sends with message id 0; does nothing when diagnostics are off, and failures are dropped
        /// rather than thrown.
        /// </summary>
        private void m_DiagSendMsg(enumDiagMsgType MsgType, string Msg)
        {
            try
            {
                if (m_DiagObject != null)
                {
                    m_DiagObject.SendDiagMsg(0, (int)MsgType, Msg);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Like m_DiagSendMsg, but when _bTrace is true it also writes the message to
        /// System.Diagnostics.Trace with a prefix, for example "timeout" becomes
        /// "ClipArchive::timeout". The trace line is written even when no diagnostics object
        /// exists.
        /// </summary>
        private void m_DiagSendMsgEx(enumDiagMsgType _MsgType, string _Msg, bool _bTrace)
        {
            try
            {
                // SendDiagMsg ---------
                if (m_DiagObject != null)
                {
                    m_DiagObject.SendDiagMsg(0, (int)_MsgType, _Msg);
                }
                // Trace.WriteLine------
                if (_bTrace)
                {
                    string strTrace = String.Format("ClipArchive::{0}", _Msg);
                    Trace.WriteLine(strTrace);
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
