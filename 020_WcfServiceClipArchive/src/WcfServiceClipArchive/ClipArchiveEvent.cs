using System;

using ClipLocalApi;

namespace WcfServiceClipArchive
{
    // +-------------+
    // |  Delegates  |
    // +-------------+
    #region events

    // +-----------------------------------------+
    // | ClipArchiveShareClipNewEventHandler     |
    // +-----------------------------------------+
    public delegate void ClipArchiveShareClipNewEventHandler(Object Sender, EventArgsClipNew e);

    // +-----------------------------------------+
    // | ClipArchiveShareClipDeleteEventHandler  |
    // +-----------------------------------------+
    public delegate void ClipArchiveShareClipDeleteEventHandler(Object Sender, EventArgsClipDelete e);

    // +-----------------------------------------+
    // | ClipCreateEventHandler                  |
    // +-----------------------------------------+
    public delegate void ClipCreateEventHandler(Object Sender, EventArgsClipCreate e);

    // +-----------------------------------------+
    // | ClipPercentCompleteEventHandler         |
    // +-----------------------------------------+
    public delegate void ClipPercentCompleteEventHandler(Object Sender, EventArgsClipBase e);

    // +-----------------------------------------+
    // | ClipUploadCompleteEventHandler          |
    // +-----------------------------------------+
    public delegate void ClipUploadCompleteEventHandler(Object Sender, EventArgsClipUploadComplete e);

    // +-----------------------------------------+
    // | ClipCompleteEventHandler                |
    // +-----------------------------------------+
    public delegate void ClipCompleteEventHandler(Object Sender, EventArgsClipComplete e);
    #endregion events
} // namespace WcfServiceClipArchive
