using System;
using _calnoTo;

namespace _torleLin
{
    /// <summary>
    /// Implements the base behaviors for a source class.
    /// </summary>
    public class SrcBase : ISrcBase, IDisposable
    {
        // Diagnostic properties.
        private enum DiagProps
        {
            ID = 0,
            /// <summary>
            /// NUM is used as the length of the slot array, so it must stay last and every new
            /// property must be added above it.
            /// </summary>
            NUM                 // * Exact count of properties.
        }




        object m_LockPublicFunction;

        // Private fields.
        private Guid m_Id = Guid.Empty;

        // Diagnostic support.
        private Diagnostics m_Diag;
        private int[] m_DiagProps;




        /// <summary>
        /// Constructor.
        /// </summary>
        public SrcBase()
        {
            string stLog;
            try {
                // This lock is created before any diagnostics exist, so m_Diag is still null here
                // and any failure report below would itself throw.
                m_LockPublicFunction = new object();   // GENERIC LOCK PRESUMED FOR ALL PUBLIC FUNCTIONS FOR THREAD-SAFETY.
            }
            catch (Exception e) {
                stLog = String.Format("SrcConnection() catch (Exception) = {0}", e.Message);
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, stLog);
            }
        }

        /// <summary>
        /// Called to dispose of the object.
        /// </summary>
        public virtual void Dispose()
        {
            // This class declares IDisposable not just because it must implement Dispose
            // but also so a client could declare an object with a type of this class and 
            // then treat it as IDispose.
            return;
        }


        /// <summary>
        /// Gets the identifier of the CamDeviceMgr. 
        /// </summary>
        public Guid Id
        {
            get { return m_Id; }
            protected set
            {
                m_Id = value;
                // Diagnostics must have been attached through v_SrcBase_Diagnostics before this
                // setter runs; until then m_Diag and m_DiagProps are null.
                m_Diag.SetProperty(m_DiagProps[(int)DiagProps.ID], m_Id.ToString());
            }
        }


        /// <summary>
        /// Gets the lock used to synchronize all the public functions so that only one client at a time (in multiple threads) can run them.
        /// </summary>
        internal object LockPublicFunction
        {
            get { return m_LockPublicFunction; }
        }




        /// <summary>
        /// Diagnostics.
        /// </summary>
        internal virtual void v_SrcBase_Diagnostics(Diagnostics _Diagnostics)
        {
            string stLog;
            try {
                m_Diag = _Diagnostics;
                // The slot array is created even when diagnostics are disabled, so later setters
                // can index it; slots then stay 0.
                m_DiagProps = new int[(int)DiagProps.NUM];
                if (m_Diag.Enabled) {
                    m_DiagProps[(int)DiagProps.ID] = m_Diag.AddProperty("SrcBase: ID", m_Id.ToString());
                    // The blank row separates this class's properties from the derived class's
                    // rows added after the base call returns.
                    m_Diag.AddBlankProperty();
                }
            }
            catch (Exception e) {
                stLog = String.Format("v_SrcBase_Diagnostics() Exception = {0}", e.Message);
                // If _Diagnostics itself was null, m_Diag is null here and this report throws out
                // of the method.
                m_Diag.SendMsg(_calnoTo.Diagnostics.enumDiagMsgType.Error, stLog);
            }
        }
    }
}
