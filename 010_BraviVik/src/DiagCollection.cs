/*
 * COM interop declarations for a diagnostics server, plus extension methods that adapt call forms.
 * A client obtains a DiagCollectionFactory, creates diagnostic objects under a parent id with
 * DiagObjectCreate, and later releases them by id. The coclasses and CoClass-attributed interfaces
 * let C# code create the COM objects with new. The dispinterfaces declare the events the server
 * raises, each with a matching delegate type, and the two event providers unadvise their sinks in
 * Finalize.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BraviVik;

namespace BraviVik
{
    /// <summary>
    /// The class factory that CoGetClassObject returns for DiagCollectionClass. It creates and
    /// releases the diagnostics objects of the server "VelviVoDiagSvcs".
    /// </summary>
    [ComImport()]
    [Guid("6E0C2D5A-3B1F-4C7E-9A2D-5F4B8C1D7E30")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface DiagCollectionFactory
    {
        /// <summary>
        /// The server writes the new object's id and interface into Id and ppObject; because both
        /// are ref, the caller's values travel in as well, which is why the out-form extension
        /// below sets them first.
        /// </summary>
        void DiagObjectCreate(
            [In()] double ParentId,
            [In()] short nType,
            [In()] [MarshalAs(UnmanagedType.BStr)] string sName,
            ref double Id,
            [MarshalAs(UnmanagedType.Interface)] ref VelviVoDiagObject ppObject);

        void DiagObjectRelease([In()] double Id);
    }

    /// <summary>
    /// A ComImport class with a Guid makes new DiagCollectionClass() create the COM object of that
    /// CLSID; its body stays empty and its methods are reached through the interfaces it is cast
    /// to.
    /// </summary>
    [ComImport()]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("6E0C2D5A-3B1F-4C7E-9A2D-5F4B8C1D7E31")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class DiagCollectionClass
    {
    }

    /// <summary>
    /// Same pattern for the factory coclass; its CLSID differs from DiagCollectionClass's only in
    /// the last digit, so the two are easy to swap when edited.
    /// </summary>
    [ComImport()]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("6E0C2D5A-3B1F-4C7E-9A2D-5F4B8C1D7E32")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class DiagCollectionFactoryClass
    {
    }

    /// <summary>
    /// The CoClass attribute makes new VelviVoDiagObject() create a VelviVoDiagObjectClass, and one
    /// reference then offers both the object's methods and its events.
    /// </summary>
    [ComImport()]
    [Guid("85B11AA9-B844-446A-82A1-B169615E5F43")]
    [CoClass(typeof(VelviVoDiagObjectClass))]
    public interface VelviVoDiagObject : IVelviVoDiagObject, IDiagObjectEvents_Event
    {
    }

    /// <summary>
    /// The server calls these through IDispatch by DispId, so each number must stay equal to the
    /// server's; the method names and their order play no part in the call.
    /// </summary>
    [ComImport()]
    [Guid("EFE95960-0AD7-48A5-8800-F4D777B59DF3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDiagObjectEvents
    {
        [DispId(1)] void WatchDog(Guid THISID, int CONDITION, int MSGID);
        [DispId(2)] void NewDiagObject(Guid THISID);
        [DispId(3)] void NewChartPlot(Guid THISID);
        [DispId(4)] void NewChartView(Guid THISID);
        [DispId(5)] void ChartDataPoint(Guid THISID, double X, double Y);
        /// <summary>
        /// The ref parameters let a handler pass values back to the server; the delegate for this
        /// event declares them as out, so a handler must assign MSGTYPE, PARAM1, PARAM2, PROGRESS
        /// and ARG.
        /// </summary>
        [DispId(6)] void DiagMsg(Guid THISID, int MSGID, Guid HANDLERID, Guid REQUESTID, ref int MSGTYPE, ref object PARAM1, ref int PARAM2, ref int PROGRESS, ref object ARG);
        [DispId(7)] void DiagProperty(Guid THISID, string NAME, ref object VAL);
        [DispId(8)] void NewDiagProperty(Guid THISID, string NAME, ref object INIT);
        [DispId(9)] void ReleaseDiagObject(Guid THISID);
        [DispId(10)] void ReleaseDiagCollection(Guid THISID, string NAME);
        [DispId(11)] void DataPlotUpdate(Guid THISID);
    }

    /// <summary>
    /// The event interface of the coclasses; its add_/remove_ pairs are those of
    /// IDiagObjectEvents_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(IDiagObjectEvents), typeof(IDiagObjectEvents_EventProvider))]
    public interface IDiagObjectEvents_Event
    {
    }

    public delegate void IDiagObjectEvents_WatchDogEventHandler(Guid THISID, int CONDITION, int MSGID);
    public delegate void IDiagObjectEvents_NewDiagObjectEventHandler(Guid THISID);
    public delegate void IDiagObjectEvents_NewChartPlotEventHandler(Guid THISID);
    public delegate void IDiagObjectEvents_NewChartViewEventHandler(Guid THISID);
    public delegate void IDiagObjectEvents_ChartDataPointEventHandler(Guid THISID, double X, double Y);
    public delegate void IDiagObjectEvents_DiagMsgEventHandler(Guid THISID, int MSGID, Guid HANDLERID, Guid REQUESTID, out int MSGTYPE, out object PARAM1, out int PARAM2, out int PROGRESS, out object ARG);
    public delegate void IDiagObjectEvents_DiagPropertyEventHandler(Guid THISID, string NAME, out object VAL);
    /// <summary>
    /// Unlike the other delegates with by-reference parameters, this one keeps ref, so a handler
    /// can read the INIT value sent in before replacing it.
    /// </summary>
    public delegate void IDiagObjectEvents_NewDiagPropertyEventHandler(Guid THISID, string NAME, ref object INIT);
    public delegate void IDiagObjectEvents_ReleaseDiagObjectEventHandler(Guid THISID);
    public delegate void IDiagObjectEvents_ReleaseDiagCollectionEventHandler(Guid THISID, string NAME);
    public delegate void IDiagObjectEvents_DataPlotUpdateEventHandler(Guid THISID);

    [ComImport()]
    [Guid("3B32CB87-2213-489E-A8A6-36814725192F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISystemNotifyEvents
    {
        /// <summary>
        /// DATETIME is passed by reference along with the message values; the delegate below turns
        /// all six by-reference parameters into out.
        /// </summary>
        [DispId(1)] void SystemMsg(Guid THISID, int MSGID, ref int MSGTYPE, ref object PARAM1, ref int PARAM2, ref int PROGRESS, ref object ARG, ref DateTime DATETIME);
    }

    [ComEventInterface(typeof(ISystemNotifyEvents), typeof(ISystemNotifyEvents_EventProvider))]
    public interface ISystemNotifyEvents_Event
    {
    }

    public delegate void ISystemNotifyEvents_SystemMsgEventHandler(Guid THISID, int MSGID, out int MSGTYPE, out object PARAM1, out int PARAM2, out int PROGRESS, out object ARG, out DateTime DATETIME);

    [ComImport()]
    [Guid("6E0C2D5A-3B1F-4C7E-9A2D-5F4B8C1D7E33")]
    [TypeLibType((short)4160)]
    public interface ISystemNotify
    {
        [DispId(1)] void SendMsg([In()] short MsgType, [In()] [MarshalAs(UnmanagedType.BStr)] string Msg);
        /// <summary>
        /// UnmanagedType.Struct marshals vMessages as a VARIANT, so its managed type depends on
        /// what the server packs into it.
        /// </summary>
        [DispId(2)] void GetMsgs([In()] [MarshalAs(UnmanagedType.BStr)] string sDB, [MarshalAs(UnmanagedType.Struct)] out object vMessages);
        [DispId(3)] void GetId(out double Id);
    }

    /// <summary>
    /// Shares the GUID of ISystemNotify; the CoClass attribute makes new SystemNotify() create
    /// SystemNotifyClass.
    /// </summary>
    [ComImport()]
    [Guid("6E0C2D5A-3B1F-4C7E-9A2D-5F4B8C1D7E33")]
    [CoClass(typeof(SystemNotifyClass))]
    public interface SystemNotify : ISystemNotify, ISystemNotifyEvents_Event
    {
    }

    [ComImport()]
    [Guid("6E0C2D5A-3B1F-4C7E-9A2D-5F4B8C1D7E34")]
    [TypeLibType((short)4160)]
    public interface ISystemNotifyFactory
    {
        [DispId(1)] void GetSystemNotify([MarshalAs(UnmanagedType.Interface)] out SystemNotify ppInterface);
    }

    [ComImport()]
    [Guid("6E0C2D5A-3B1F-4C7E-9A2D-5F4B8C1D7E34")]
    [CoClass(typeof(SystemNotifyFactoryClass))]
    public interface SystemNotifyFactory : ISystemNotifyFactory
    {
    }

    internal sealed partial class IDiagObjectEvents_EventProvider
    {
        // Unadvises every sink still connected and releases the connection point.
        private void Finalize()
        {
            // Teardown runs under the provider's own monitor, and the finally releases that
            // monitor even when Unadvise or ReleaseComObject throws.
            System.Threading.Monitor.Enter(this);
            try
            {
                // The connection point is set to null below, so a second run finds nothing to do.
                if (m_ConnectionPoint != null)
                {
                    // Each sink is unadvised with the cookie it was advised with, before the
                    // connection point those cookies belong to is released.
                    foreach (IDiagObjectEvents_SinkHelper helper in m_aEventSinkHelpers)
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            finally { System.Threading.Monitor.Exit(this); }
        }
    }

    internal sealed partial class ISystemNotifyEvents_EventProvider
    {
        /// <summary>
        /// Same teardown as IDiagObjectEvents_EventProvider.Finalize, for the system notification
        /// sinks.
        /// </summary>
        private void Finalize()
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint != null)
                {
                    foreach (ISystemNotifyEvents_SinkHelper helper in m_aEventSinkHelpers)
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            finally { System.Threading.Monitor.Exit(this); }
        }
    }
}

/// <summary>
/// The callers pass the out arguments of DiagObjectCreate by ref in most places and by out in
/// some, and AddObjectProperty's index both ways; these forward the other form to the interface.
/// </summary>
public static class BraviVikCallForms
{
    /// <summary>
    /// Callers passing out arguments bind to this extension, because C# uses the interface's ref
    /// method only when the call's argument forms fit it.
    /// </summary>
    public static void DiagObjectCreate(this DiagCollectionFactory Factory, double ParentId, short nType, string sName, out double Id, out VelviVoDiagObject ppObject)
    {
        // Out parameters arrive unassigned, so both get values before being passed by ref; the
        // server therefore receives 0 and null as inputs.
        Id = 0;
        ppObject = null;
        Factory.DiagObjectCreate(ParentId, nType, sName, ref Id, ref ppObject);
    }

    /// <summary>
    /// The ref form forwards to the interface's out form, so whatever lpIndex holds on entry never
    /// reaches the server and is overwritten.
    /// </summary>
    public static void AddObjectProperty(this IVelviVoDiagObject DiagObject, ref int lpIndex, string sName, object vValue)
    {
        DiagObject.AddObjectProperty(out lpIndex, sName, vValue);
    }
}
