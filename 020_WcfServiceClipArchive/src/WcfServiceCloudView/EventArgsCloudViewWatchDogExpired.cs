/*
 * Event data naming the user, by name and id, whose CloudView watchdog expired; CloudViewManager
 * uses the id to release that view.
 */
using System;

namespace WcfServiceCloudView
{
    class EventArgsCloudViewWatchDogExpired : EventArgs
    {
        private int m_UserId = 0;
        private String m_UserName = String.Empty;

        internal EventArgsCloudViewWatchDogExpired(String _UserName, int _UserId)
        {
            m_UserId = _UserId;
            m_UserName = _UserName;
        }
        public int UserId { get { return m_UserId; } }
        public String UserName { get { return m_UserName; } }
    }
}
