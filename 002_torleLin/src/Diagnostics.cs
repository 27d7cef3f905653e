/*
 * Wraps one COM diagnostics object obtained from an out-of-process factory, and lets the owner
 * register named properties, update them by index and send typed messages. When enabled, the
 * constructor gets the factory through CoGetClassObject and asks it for the object. AddProperty
 * returns the index that SetProperty later needs, so a property must be added before it is set.
 * When the instance is disabled, or the object was not created, every call does nothing and
 * AddProperty returns -1. Dispose releases the object and the factory, and errors along the way
 * are caught and routed to SendMsg or Trace instead of being thrown.
 */
using System; 
using System.Diagnostics;
using System.Runtime.InteropServices;

using _calnoTo.Diagnostics;
using _calnoTo.ReturnCodes;

using BraviVik;
namespace _torleLin
{
    internal class Diagnostics : IDisposable
    {
        /// <summary>
        /// Holds the property indexes from AddProperty, addressed by DiagProps values; it has one
        /// slot, matching the single DIAG_CTR entry.
        /// </summary>
        private int[] m_Props = null;
        private enum DiagProps : int
        {
            DIAG_CTR = 0,
            NUM
        };

        /// <summary>
        /// Counts the blank rows added so far; AddBlankProperty uses it to build each blank name.
        /// </summary>
        private int m_BlanksCnt = 0;

        protected bool m_Enabled = false;
        protected double m_DiagId = 0;
        protected DiagCollectionFactory m_DiagFactory = null;
        protected VelviVoDiagObject m_DiagObject = null;
        protected int m_DiagCtr = 0;

        private enum enumThreadPropertiesEvents : int
        {
            Exit = 0,
            Start,
            NumEvents,
        };

        /// <summary>
        /// Lock taken by SetProperty and SendMsg around calls into m_DiagObject.
        /// </summary>
        private object m_LockDiag;

        [System.Runtime.InteropServices.DllImport("ole32.dll")]
        public static extern int CoGetClassObject(
       ref Guid rclsid,
       uint dwClsContext,
       IntPtr pServerInfo,
       ref Guid riid,
       out System.IntPtr ppv);

        public Diagnostics(bool _Enable, double _ParentId, string _DisplayName)
        {
            m_LockDiag = new Object();

            if (_Enable)
            {

                m_Props = new int[1];
                // This runs before m_Enabled is set and before the object exists, so it stores -1;
                // the call after m_DiagCreateSvcs replaces it with the real index.
                m_Props[(int)DiagProps.DIAG_CTR] = AddProperty("Diag Ctr", m_DiagCtr);

                m_Enabled = _Enable;
                // If creation fails, m_DiagObject stays null and the property calls below do
                // nothing.
                m_DiagCreateSvcs(_ParentId, _DisplayName);
                m_Props[(int)DiagProps.DIAG_CTR] = AddProperty("Diag Ctr", m_DiagCtr);
                AddBlankProperty();
            }
        }
        /// <summary>
        /// OnDispose
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                m_DiagRelease();
            }
            catch (Exception e)
            {
                // Failures go to SendMsg, which does nothing once m_DiagObject has been cleared.
                String strException = String.Format("Dispose() catch (Exception e)\n{0}", e.ToString());
                SendMsg(enumDiagMsgType.Error, strException);
            }
        }

        internal bool Enabled
        {
            get { return m_Enabled; }
        }

        internal double Id
        {
            get { return m_DiagId; }
        }

        /// <summary>
        /// Add a new property
        /// </summary>
        /// <param name="_DisplayName"></param>
        /// <param name="_Propery"></param>
        /// <returns></returns>
        internal int AddProperty(string _DisplayName, Object _Propery)
        {
            int iProp = -1;

            if (m_Enabled == true && m_DiagObject != null)
                m_DiagObject.AddObjectProperty(out iProp, _DisplayName, _Propery);

            return iProp;

        }

        /// <summary>
        /// Add a blank property to stack
        /// </summary>
        internal void AddBlankProperty()
        {
            if (m_Enabled == true && m_DiagObject != null)
            {
                int iProp;
                // The blank name grows by one space on each call (the first is " ", the second "
                // "), so no two blank rows share a display name.
                m_BlanksCnt = m_BlanksCnt + 1;
                String strBlank = new String(' ', m_BlanksCnt);
                m_DiagObject.AddObjectProperty(out iProp, strBlank, " ");

            }

        }

        //Set a property 
        internal bool SetProperty(int _Index, Object _Propery)
        {
            bool bRetcode = false;

            try
            {
                if (m_Enabled == true)
                {
                    lock (m_LockDiag)
                    {
                        if (m_DiagObject != null)
                        {
                            m_DiagObject.SetObjectProperty(_Index, _Propery);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }

            return bRetcode;
        }

        internal void SendMsg(enumDiagMsgType _MsgType, String _Msg)
        {
            try
            {
                if (m_Enabled == true)
                {
                    lock (m_LockDiag)
                    {
                        if (m_DiagObject != null)
                        {
                            m_DiagObject.SendDiagMsg(0, (int)_MsgType, _Msg);
                        }
                    }
                }

            }

            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }


        }

        #region private Methods

        //===============================================================
        //       These methods should only be used by this class
        //===============================================================
        protected enumRetCodes m_DiagCreateSvcs(double _ParentId, string _DisplayName)
        {
            string strException;
            enumRetCodes enumRetCode = enumRetCodes.Failure;
            try
            {
                // The class id and interface id come from the GUID attributes of the interop
                // types.
                var clsidDiagCollectionFactory = typeof(DiagCollectionClass).GUID;
                var iidDiagCollectionFactory = typeof(DiagCollectionFactory).GUID;
                IntPtr ptr = IntPtr.Zero;
                int hr = CoGetClassObject(
                                    ref clsidDiagCollectionFactory,
                                    (uint)0x4, // CLSCTX_LOCAL_SERVER
                                    (IntPtr)0,
                                    ref iidDiagCollectionFactory,
                                    out ptr);

                // Success is judged by whether a non-null factory pointer came back.
                if (ptr != IntPtr.Zero)
                {
                    m_DiagFactory = (DiagCollectionFactory)Marshal.GetObjectForIUnknown(ptr);
                    // GetObjectForIUnknown returns a runtime callable wrapper that holds its own
                    // reference, so the reference from CoGetClassObject is released here to keep
                    // the count balanced.
                    Marshal.Release(ptr);
                    if (m_DiagFactory != null)
                    {
                        // DiagObjectCreate fills m_DiagId and m_DiagObject through ref parameters;
                        // the result is Success only when an object came back.
                        m_DiagFactory.DiagObjectCreate(
                                        _ParentId,
                                        (Int16)0, //SubCursor Parent
                                        _DisplayName,
                                        ref m_DiagId,
                                        ref m_DiagObject);
                        if (m_DiagObject != null)
                        {
                            enumRetCode = enumRetCodes.Success;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                strException = String.Format("m_DiagCreateSvcs() catch (Exception) = {0}", e.Message);
                SendMsg(enumDiagMsgType.Error, strException);

            }

            return enumRetCode;
        }

        protected void m_DiagRelease()
        {
            String strException;
            try
            {
                if (m_DiagObject != null)
                {
                    // The id is released at the factory and the object shut down before both
                    // wrappers are released and the fields cleared; a second call then finds
                    // m_DiagObject null and does nothing.
                    m_DiagFactory.DiagObjectRelease(m_DiagId);
                    m_DiagObject.Shutdown();
                    Marshal.ReleaseComObject(m_DiagObject);
                    Marshal.ReleaseComObject(m_DiagFactory);
                    m_DiagObject = null;
                    m_DiagFactory = null;
                }
            }
            catch (Exception e)
            {
                strException = String.Format("m_DiagRelease() catch (Exception) = {0}", e.Message);
                SendMsg(enumDiagMsgType.Error, strException);


            }
        }
        #endregion



    }
}
