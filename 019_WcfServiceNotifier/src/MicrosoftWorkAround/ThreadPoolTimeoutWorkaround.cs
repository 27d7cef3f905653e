/*
 * Registers a no-op thread-pool callback on an event nothing sets, so it fires every 1000 ms;
 * static fields keep both objects referenced.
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
            s_registeredWait = ThreadPool.RegisterWaitForSingleObject(s_dummyEvent, delegate { }, null, 1000, false);

        }
    }
}
