/*
 * Registers a never-signalled event with the thread pool so an empty callback fires every 1000 ms,
 * repeatedly; the static fields keep both the event and the registration referenced.
 */
namespace MicrosoftWorkAround
{
    using System.Threading;

    static class ThreadPoolTimeoutWorkaround
    {
        private static ManualResetEvent s_dummyEvent;
        private static RegisteredWaitHandle s_registeredWait;

        public static void DoWorkaround()
        {
            s_dummyEvent = new ManualResetEvent  (false);
            s_registeredWait = ThreadPool.RegisterWaitForSingleObject(
              s_dummyEvent,
              (ob, timedOut) => { /* do nothing */ },
              null,
              1000,
              false);
        }
    }
}
