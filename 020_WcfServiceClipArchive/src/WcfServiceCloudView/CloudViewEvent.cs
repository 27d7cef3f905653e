using System;

using ClipLocalApi;

namespace WcfServiceCloudView
{
    // +-------------+
    // |  Delegates  |
    // +-------------+
    #region Delegates

    // +-----------------------------------+
    // | CloudViewWatchDogExpired          |
    // +-----------------------------------+
    internal delegate void CloudViewWatchDogExpired(Object Sender, EventArgsCloudViewWatchDogExpired e);

    // +-----------------------------------------+
    // | CloudViewShareRemoveEventHandler        |
    // +-----------------------------------------+
    internal delegate void CloudViewShareRemoveEventHandler(Object Sender, EventArgsCloudViewShareRemove e);

    #endregion Delegates
} // namespace WcfServiceCloudView
