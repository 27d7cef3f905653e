/*
 * Carries a share id and a user name for a share-removal event. Both are fixed at construction and
 * exposed read-only.
 */
using System;

namespace WcfServiceCloudView
{
    class EventArgsCloudViewShareRemove : EventArgs
    {
        private Guid m_ShareId = Guid.Empty;
        private String m_UserName = String.Empty;

        internal EventArgsCloudViewShareRemove(Guid _ShareId, String _UserName)
        {
            m_ShareId = _ShareId;
            m_UserName = _UserName;
        }
        public Guid ShareId { get { return m_ShareId; } }
        public String UserName { get { return m_UserName; } }
    }
}
