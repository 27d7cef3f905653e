/*
 * Callback that a Notifier calls on each subscriber to hand it a posted event.
 */
using ManagedVariant;
using System.ServiceModel;
using _calnoTo;
using System;

namespace WcfServiceNotifier
{
    public interface IServiceNotifierCommon
    {
        void I_CallbackPostEvent(Int32 _EventId, byte[] _Event);
    }
}
