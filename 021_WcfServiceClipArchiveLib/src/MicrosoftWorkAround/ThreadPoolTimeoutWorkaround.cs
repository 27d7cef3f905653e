using System.Threading;


namespace MicrosoftWorkAround
{
internal static class ThreadPoolTimeoutWorkaround
{
    static ManualResetEvent s_dummyEvent;
    static RegisteredWaitHandle s_registeredWait;

    public static void DoWorkaround()
    {
        s_dummyEvent = new ManualResetEvent(false);

        // The event is never set, so the empty callback fires every 1000 ms and keeps repeating
        // because executeOnlyOnce is false.
        s_registeredWait = ThreadPool.RegisterWaitForSingleObject(
            (WaitHandle)s_dummyEvent, delegate { }, null, 1000, false);
    }
}
}
