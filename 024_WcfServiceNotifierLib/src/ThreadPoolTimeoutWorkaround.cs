/*
 * Keeps one timed wait registered on the thread pool: an event that is never set, with a repeating
 * 1000 ms timeout, runs an empty callback every second.
 */
using System.Threading;



namespace WcfServiceNotifierLib
{
	internal static class ThreadPoolTimeoutWorkaround
	{
		static ManualResetEvent s_dummyEvent;
		static RegisteredWaitHandle s_registeredWait;

		public static void DoWorkaround()
		{
			s_dummyEvent = new ManualResetEvent(false);
			s_registeredWait = ThreadPool.RegisterWaitForSingleObject(s_dummyEvent, delegate(object a, bool b) { return; }, null, 1000, false);
		}
	}
}
