/*
 * Keeps a thread-pool wait alive: a no-op callback is registered on an event that is never
 * signalled, so it times out and runs again every 1000 ms.
 */
using System.Threading;

namespace MicrosoftWorkAround
{
    static class ThreadPoolTimeoutWorkaround
    {
        static ManualResetEvent s_dummyEvent;
        static RegisteredWaitHandle s_registeredWait;

        public static void DoWorkaround()
        {
            s_dummyEvent = new ManualResetEvent(false);
            s_registeredWait = ThreadPool.RegisterWaitForSingleObject(
                s_dummyEvent, (a, b) => { }, null, 1000, false);
        }
    }
}
