/*
 * Declares the managed view of a set of COM components: a dual interface for a diagnostic object,
 * three creatable coclasses, and enums of native constants. Code creates a coclass with new, which
 * the runtime turns into a COM activation by the class Guid. It then calls the class's extern
 * methods, which the runtime forwards to the native object through the implemented interfaces.
 * Every method returns void without PreserveSig, so a failing HRESULT from native code surfaces as
 * a COMException rather than a return code. Strings travel as BSTRs, object parameters as
 * VARIANTs, and results come back through out parameters.
 */
namespace BraviVik
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The flag value 4160 is FDual plus FDispatchable (64 + 4096), so this is both a vtable
    /// interface and an IDispatch interface. Early-bound calls use vtable slots in declaration
    /// order, so members must not be reordered, inserted or removed. Late-bound callers rely on the
    /// DispIds instead.
    /// </summary>
    [ComImport()]
    [Guid("85B11AA9-B844-446A-82A1-B169615E5F43")]
    [TypeLibType(((short)(4160)))]
    public interface IVelviVoDiagObject
    {
        
        /// <summary>
        /// Id is a plain int, while AddChartDataPoint and GetPlotData take a PlotIndex and the
        /// settings methods take a PlotId. Nothing in this declaration ties these numbers together,
        /// so whether they are the same value is decided by the native object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void AddChartPlot(
            [In()] int Id, 
            [In()] [MarshalAs(UnmanagedType.BStr)] string sTag, 
            [In()] [MarshalAs(UnmanagedType.BStr)] string sDisplay);
        
        /// <summary>
        /// Params is marshaled as a VARIANT: a managed int or double becomes the matching VARIANT
        /// type, an array becomes a SAFEARRAY, and null becomes VT_EMPTY. Keep is a short, so any
        /// enum value passed for it needs an explicit cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void AddChartDataPoint(
            [In()] int PlotIndex, 
            [In()] short Keep, 
            [In()] [MarshalAs(UnmanagedType.Struct)] object Params);
        
        /// <summary>
        /// nType is a short, so an enum code such as ObjectTypes.OBJECT_FAN must be cast, giving
        /// (short)8.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void SetObjectIdentity(
            [In()] short nType, 
            [In()] [MarshalAs(UnmanagedType.BStr)] string sDisplay);
        
        /// <summary>
        /// The native object writes the index into lpIndex. vValue goes out as a VARIANT under the
        /// same conversion rules as AddChartDataPoint's Params.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void AddObjectProperty(
            out int lpIndex, 
            [In()] [MarshalAs(UnmanagedType.BStr)] string sName, 
            [In()] [MarshalAs(UnmanagedType.Struct)] object vValue);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        void SetObjectProperty(
            [In()] int Index, 
            [In()] [MarshalAs(UnmanagedType.Struct)] object vValue);
        
        /// <summary>
        /// The id is a double, which holds integers exactly only up to 2^53. Converting it to a
        /// long key is exact only within that range.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        void GetObjectId(out double lpdID);
        
        /// <summary>
        /// The out view number is produced by the native object. nAxis and nUnits are shorts, so
        /// constants from the chart enums below need explicit casts, e.g. (short)CHART_Y_AXIS gives
        /// 1. dMin and dMax are passed through unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        void AddChartView(
            out int lpnView, 
            [In()] short nAxis, 
            [In()] [MarshalAs(UnmanagedType.BStr)] string sLabel, 
            [In()] short nUnits, 
            [In()] double dMin, 
            [In()] double dMax);
        
        /// <summary>
        /// The result is a VARIANT converted to object. A SAFEARRAY inside it arrives as a managed
        /// Array and VT_EMPTY as null, so callers should test the runtime type before casting. The
        /// same holds for GetChartViews, GetObjectProperties, GetPlotData and GetDiagMsgs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        void GetChartPlots([MarshalAs(UnmanagedType.Struct)] out object Params);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        void GetChartViews([MarshalAs(UnmanagedType.Struct)] out object Params);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        void GetObjectProperties([MarshalAs(UnmanagedType.Struct)] out object Params);
        
        /// <summary>
        /// MsgType here is an int, while SystemNotifyClass.SendMsg takes a short. A value passed to
        /// both needs a narrowing cast only for the latter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        void SendDiagMsg(
            [In()] double TimeStamp, 
            [In()] int MsgType, 
            [In()] [MarshalAs(UnmanagedType.BStr)] string sMsg);
        
        /// <summary>
        /// Returns the type code and display name as separate outs. Casting the short code to an
        /// enum yields a named member only for codes the enum declares; any other code stays a bare
        /// number.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        void GetObjectIdentity(
            out short lpnType, 
            [MarshalAs(UnmanagedType.BStr)] out string sDisplayName);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        void GetParentId(out double lpdParentId);
        
        /// <summary>
        /// The parent id is a double, like the object id, so the same 2^53 exactness limit applies
        /// when comparing the two.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        void SetObjectParentId([In()] double ParentId);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(15)]
        void Shutdown();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        void SetNotifier([In()] short State);
        
        /// <summary>
        /// The timestamp comes back as a double, the same type SendDiagMsg accepts.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(17)]
        void GetTimestamp(out double TimeStamp);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(18)]
        void GetNotifier(out short State);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(19)]
        void GetPlotData(
            [In()] int PlotIndex, 
            [MarshalAs(UnmanagedType.Struct)] out object Data);
        
        /// <summary>
        /// The database target is a BSTR. Saving takes a test id and a sequence number.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(20)]
        void DB_Save(
            [In()] [MarshalAs(UnmanagedType.BStr)] string sDB, 
            [In()] int TestId, 
            [In()] int Sequence);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(21)]
        void SetObjectId([In()] double ObjectId);
        
        /// <summary>
        /// Loading takes the same database string and test id as DB_Save but has no sequence
        /// argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(22)]
        void DB_Load(
            [In()] [MarshalAs(UnmanagedType.BStr)] string sDB, 
            [In()] int TestId);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(23)]
        void GetDiagMsgs([MarshalAs(UnmanagedType.Struct)] out object vMessages);
        
        /// <summary>
        /// Limit is a uint, the only unsigned value on this interface. Converting it to int
        /// overflows for values above int.MaxValue unless the cast is checked.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(24)]
        void GetDiagMsgsLimit(out uint Limit);
        
        /// <summary>
        /// StartTime is an int, unlike the double timestamps used elsewhere on this interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(25)]
        void SetStartTime([In()] int StartTime);
        
        /// <summary>
        /// Reads both settings for one plot in a single call: an int limit and a double delta.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(26)]
        void GetPlotDataSettings(
            [In()] int PlotId, 
            out int Limit, 
            out double DeltaValue);
        
        /// <summary>
        /// Writes the same pair that GetPlotDataSettings reads, for the given PlotId.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(27)]
        void SetPlotDataSettings(
            [In()] int PlotId, 
            [In()] int Limit, 
            [In()] double DeltaValue);
    }
    
    /// <summary>
    /// These values must match the native type codes one for one. They repeat the values in
    /// __MIDL___MIDL_itf_VelviVoDiagSvcs_0258_0004, so a change to one must be made in both.
    /// </summary>
    [Guid("946EC955-565A-4820-805B-FE7BA7279610")]
    public enum ObjectTypes
    {
        OBJECT_UNKNOWN = 0,
        OBJECT_DIRECTDRIVE = 1,
        OBJECT_CAPTURE = 2,
        OBJECT_DISPLAY = 3,
        OBJECT_VIDEOSOURCE = 4,
        OBJECT_SMARTDRIVE = 5,
        OBJECT_CAPTURE_IMAGES = 6,
        OBJECT_SYSTEM = 7,
        OBJECT_FAN = 8,
        OBJECT_TEMP = 9,
        OBJECT_RL_GIGE = 10,
        OBJECT_MULTI_VIEWER = 11,
        OBJECT_MULTI_VIEWER_CHILD = 12,
        OBJECT_MULTI_VIEWER_SOURCE = 13,
    }
    
    /// <summary>
    /// FCanCreate with ComImport lets new SystemNotifyClass() activate the COM class with this
    /// Guid. ClassInterfaceType.None exposes no generated class interface, so callers reach members
    /// through the listed interfaces. ComSourceInterfaces takes a null-separated list of source
    /// interface names ended by a double null. The runtime uses it to wire handlers added through
    /// ISystemNotifyEvents_Event to the object's connection points.
    /// </summary>
    [ComImport()]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("3CF6EC1E-2D44-4DCA-A327-F68C73089AAD")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfaces("BraviVik.ISystemNotifyEvents\0\0")]
    public class SystemNotifyClass : ISystemNotify, SystemNotify, ISystemNotifyEvents_Event
    {
        
        /// <summary>
        /// There is no managed body: InternalCall with extern makes the runtime forward the call to
        /// the native object. MsgType is a short here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void SendMsg(
            [In()] short MsgType, 
            [In()] [MarshalAs(UnmanagedType.BStr)] string Msg);
        
        /// <summary>
        /// Takes a database string as a BSTR and returns the messages as a VARIANT, under the same
        /// conversion rules as the diagnostic object's Get methods.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern void GetMsgs(
            [In()] [MarshalAs(UnmanagedType.BStr)] string sDB, 
            [MarshalAs(UnmanagedType.Struct)] out object vMessages);
        
        /// <summary>
        /// Returns the id as a double through an out parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern void GetId(out double Id);
    }
    
    /// <summary>
    /// Creatable like SystemNotifyClass, but it declares no event source interface, so it exposes
    /// no events to attach handlers to.
    /// </summary>
    [ComImport()]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("099DD4B2-8BD5-4EFC-9BD8-29E99271A469")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class SystemNotifyFactoryClass : ISystemNotifyFactory, SystemNotifyFactory
    {
        
        /// <summary>
        /// ppInterface is marshaled as an interface pointer and wrapped in a runtime callable
        /// wrapper typed as SystemNotify. The native object stays alive until that wrapper is
        /// released, either by the garbage collector or by Marshal.ReleaseComObject.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void GetSystemNotify(
            [MarshalAs(UnmanagedType.Interface)] out SystemNotify ppInterface);
    }
    
    /// <summary>
    /// This class must declare the same members, in the same order and with the same DispIds, as
    /// IVelviVoDiagObject. A change made to one must be made to the other.
    /// </summary>
    [ComImport()]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("31636198-9B0D-4B90-A94D-9DAF8800EECE")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfaces("BraviVik.IDiagObjectEvents\0\0")]
    public class VelviVoDiagObjectClass : IVelviVoDiagObject, VelviVoDiagObject, IDiagObjectEvents_Event
    {
        
        /// <summary>
        /// Each extern method here has no managed body; the runtime routes the call through the
        /// implemented interface to the native object. The DispIds repeat those of
        /// IVelviVoDiagObject.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void AddChartPlot(
            [In()] int Id, 
            [In()] [MarshalAs(UnmanagedType.BStr)] string sTag, 
            [In()] [MarshalAs(UnmanagedType.BStr)] string sDisplay);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern void AddChartDataPoint(
            [In()] int PlotIndex, 
            [In()] short Keep, 
            [In()] [MarshalAs(UnmanagedType.Struct)] object Params);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern void SetObjectIdentity(
            [In()] short nType, 
            [In()] [MarshalAs(UnmanagedType.BStr)] string sDisplay);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern void AddObjectProperty(
            out int lpIndex, 
            [In()] [MarshalAs(UnmanagedType.BStr)] string sName, 
            [In()] [MarshalAs(UnmanagedType.Struct)] object vValue);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern void SetObjectProperty(
            [In()] int Index, 
            [In()] [MarshalAs(UnmanagedType.Struct)] object vValue);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern void GetObjectId(out double lpdID);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern void AddChartView(
            out int lpnView, 
            [In()] short nAxis, 
            [In()] [MarshalAs(UnmanagedType.BStr)] string sLabel, 
            [In()] short nUnits, 
            [In()] double dMin, 
            [In()] double dMax);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern void GetChartPlots([MarshalAs(UnmanagedType.Struct)] out object Params);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern void GetChartViews([MarshalAs(UnmanagedType.Struct)] out object Params);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        public virtual extern void GetObjectProperties([MarshalAs(UnmanagedType.Struct)] out object Params);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern void SendDiagMsg(
            [In()] double TimeStamp, 
            [In()] int MsgType, 
            [In()] [MarshalAs(UnmanagedType.BStr)] string sMsg);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        public virtual extern void GetObjectIdentity(
            out short lpnType, 
            [MarshalAs(UnmanagedType.BStr)] out string sDisplayName);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        public virtual extern void GetParentId(out double lpdParentId);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        public virtual extern void SetObjectParentId([In()] double ParentId);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(15)]
        public virtual extern void Shutdown();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        public virtual extern void SetNotifier([In()] short State);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(17)]
        public virtual extern void GetTimestamp(out double TimeStamp);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(18)]
        public virtual extern void GetNotifier(out short State);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(19)]
        public virtual extern void GetPlotData(
            [In()] int PlotIndex, 
            [MarshalAs(UnmanagedType.Struct)] out object Data);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(20)]
        public virtual extern void DB_Save(
            [In()] [MarshalAs(UnmanagedType.BStr)] string sDB, 
            [In()] int TestId, 
            [In()] int Sequence);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(21)]
        public virtual extern void SetObjectId([In()] double ObjectId);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(22)]
        public virtual extern void DB_Load(
            [In()] [MarshalAs(UnmanagedType.BStr)] string sDB, 
            [In()] int TestId);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(23)]
        public virtual extern void GetDiagMsgs([MarshalAs(UnmanagedType.Struct)] out object vMessages);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(24)]
        public virtual extern void GetDiagMsgsLimit(out uint Limit);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(25)]
        public virtual extern void SetStartTime([In()] int StartTime);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(26)]
        public virtual extern void GetPlotDataSettings(
            [In()] int PlotId, 
            out int Limit, 
            out double DeltaValue);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(27)]
        public virtual extern void SetPlotDataSettings(
            [In()] int PlotId, 
            [In()] int Limit, 
            [In()] double DeltaValue);
    }
    
    /// <summary>
    /// The values 1, 2 and 4 are distinct single bits, so combining them with | gives values that
    /// differ from every single type, e.g. ERROR | INFO = 5.
    /// </summary>
    public enum __MIDL___MIDL_itf_VelviVoDiagSvcs_0258_0001
    {
        
        MSG_TYPE_ERROR = 1,
        
        MSG_TYPE_WARNING = 2,
        
        MSG_TYPE_INFO = 4,
    }
    
    /// <summary>
    /// Two axis codes, 0 and 1, each needing a short cast for AddChartView's nAxis.
    /// </summary>
    public enum __MIDL___MIDL_itf_VelviVoDiagSvcs_0258_0002
    {
        
        CHART_X_AXIS = 0,
        
        CHART_Y_AXIS = 1,
    }
    
    /// <summary>
    /// Unit codes run from 0 to 4 with no gaps, so a short in that range casts to a named member.
    /// </summary>
    public enum __MIDL___MIDL_itf_VelviVoDiagSvcs_0258_0003
    {
        
        CHART_UNIT_TIME = 0,
        
        CHART_UNIT_MILLISECONDS = 1,
        
        CHART_UNIT_GIGABYTES = 2,
        
        CHART_UNIT_MEGABYTES = 3,
        
        CHART_UNIT_IMAGES = 4,
    }
    
    /// <summary>
    /// Declares the same fourteen codes, 0 to 13, as ObjectTypes. Converting between the two enums
    /// means casting through int, e.g. (ObjectTypes)(int)OBJECT_TEMP gives OBJECT_TEMP with value
    /// 9.
    /// </summary>
    public enum __MIDL___MIDL_itf_VelviVoDiagSvcs_0258_0004
    {
        
        OBJECT_UNKNOWN = 0,
        
        OBJECT_DIRECTDRIVE = 1,
        
        OBJECT_CAPTURE = 2,
        
        OBJECT_DISPLAY = 3,
        
        OBJECT_VIDEOSOURCE = 4,
        
        OBJECT_SMARTDRIVE = 5,
        
        OBJECT_CAPTURE_IMAGES = 6,
        
        OBJECT_SYSTEM = 7,
        
        OBJECT_FAN = 8,
        
        OBJECT_TEMP = 9,
        
        OBJECT_RL_GIGE = 10,
        
        OBJECT_MULTI_VIEWER = 11,
        
        OBJECT_MULTI_VIEWER_CHILD = 12,
        
        OBJECT_MULTI_VIEWER_SOURCE = 13,
    }
    
    /// <summary>
    /// NONE is 0 and KEEP is 1. Passing either where a short is expected needs an explicit cast,
    /// e.g. (short)CHART_DP_FLAGS_KEEP gives 1.
    /// </summary>
    public enum __MIDL___MIDL_itf_VelviVoDiagSvcs_0258_0005
    {
        
        CHART_DP_FLAGS_NONE = 0,
        
        CHART_DP_FLAGS_KEEP = 1,
    }
}
