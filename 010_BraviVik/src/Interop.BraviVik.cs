/*
 * Two sink classes let managed delegates receive calls made through the BraviVik.IDiagObjectEvents
 * and BraviVik.ISystemNotifyEvents interfaces, and three enums give COM-visible numbering for
 * chart flags, axes and units. Each interface method checks its matching public delegate field and
 * invokes it with its single object argument, so a caller wires a handler by assigning the field
 * and unwires it by setting the field back to null. A method whose field is null returns without
 * effect, which makes every event optional. Constructors are internal, so only this assembly
 * creates sinks; each starts with every delegate null and the cookie field at zero.
 */
namespace BraviVik
{

    /// <summary>
    /// FHidden hides the class in type library browsers, and ClassInterfaceType.None means COM sees
    /// only the implemented event interface, with no generated class interface.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class IDiagObjectEvents_SinkHelper : BraviVik.IDiagObjectEvents
    {
        /// <summary>
        /// Public and set to zero by the constructor; no method in this class reads or changes it,
        /// so it holds whatever outside code stores there.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// There is one public delegate field per interface method, and each is read on every call,
        /// so reassigning a field takes effect on the next event.
        /// </summary>
        public BraviVik.IDiagObjectEvents_WatchDogEventHandler m_WatchDogDelegate;

        public BraviVik.IDiagObjectEvents_NewDiagObjectEventHandler m_NewDiagObjectDelegate;

        public BraviVik.IDiagObjectEvents_NewChartPlotEventHandler m_NewChartPlotDelegate;

        public BraviVik.IDiagObjectEvents_NewChartViewEventHandler m_NewChartViewDelegate;

        public BraviVik.IDiagObjectEvents_ChartDataPointEventHandler m_ChartDataPointDelegate;

        public BraviVik.IDiagObjectEvents_DiagMsgEventHandler m_DiagMsgDelegate;

        public BraviVik.IDiagObjectEvents_DiagPropertyEventHandler m_DiagPropertyDelegate;

        public BraviVik.IDiagObjectEvents_NewDiagPropertyEventHandler m_NewDiagPropertyDelegate;

        public BraviVik.IDiagObjectEvents_ReleaseDiagObjectEventHandler m_ReleaseDiagObjectDelegate;

        public BraviVik.IDiagObjectEvents_ReleaseDiagCollectionEventHandler m_ReleaseDiagCollectionDelegate;

        public BraviVik.IDiagObjectEvents_DataPlotUpdateEventHandler m_DataPlotUpdateDelegate;

        /// <summary>
        /// For example, with m_WatchDogDelegate null a WatchDog call does nothing, and with it set
        /// the handler receives the same object a unchanged.
        /// </summary>
        public void WatchDog(object a)
        {
            // Exceptions thrown by a handler are not caught here and pass to whoever called the
            // interface method.
            if ((this.m_WatchDogDelegate != null))
            {
                this.m_WatchDogDelegate(a);
                return;
            }
        }

        public void NewDiagObject(object a)
        {
            if ((this.m_NewDiagObjectDelegate != null))
            {
                this.m_NewDiagObjectDelegate(a);
                return;
            }
        }

        public void NewChartPlot(object a)
        {
            if ((this.m_NewChartPlotDelegate != null))
            {
                this.m_NewChartPlotDelegate(a);
                return;
            }
        }

        public void NewChartView(object a)
        {
            if ((this.m_NewChartViewDelegate != null))
            {
                this.m_NewChartViewDelegate(a);
                return;
            }
        }

        public void ChartDataPoint(object a)
        {
            if ((this.m_ChartDataPointDelegate != null))
            {
                this.m_ChartDataPointDelegate(a);
                return;
            }
        }

        public void DiagMsg(object a)
        {
            if ((this.m_DiagMsgDelegate != null))
            {
                this.m_DiagMsgDelegate(a);
                return;
            }
        }

        public void DiagProperty(object a)
        {
            if ((this.m_DiagPropertyDelegate != null))
            {
                this.m_DiagPropertyDelegate(a);
                return;
            }
        }

        public void NewDiagProperty(object a)
        {
            if ((this.m_NewDiagPropertyDelegate != null))
            {
                this.m_NewDiagPropertyDelegate(a);
                return;
            }
        }

        public void ReleaseDiagObject(object a)
        {
            if ((this.m_ReleaseDiagObjectDelegate != null))
            {
                this.m_ReleaseDiagObjectDelegate(a);
                return;
            }
        }

        public void ReleaseDiagCollection(object a)
        {
            if ((this.m_ReleaseDiagCollectionDelegate != null))
            {
                this.m_ReleaseDiagCollectionDelegate(a);
                return;
            }
        }

        /// <summary>
        /// The argument is typed as object, so any cast to a concrete type happens inside the
        /// handler.
        /// </summary>
        public void DataPlotUpdate(object a)
        {
            if ((this.m_DataPlotUpdateDelegate != null))
            {
                this.m_DataPlotUpdateDelegate(a);
                return;
            }
        }

#pragma warning disable 436
        /// <summary>
        /// Explicitly nulls all eleven delegate fields, matching the runtime defaults, so a new
        /// sink delivers no events until fields are assigned.
        /// </summary>
        internal IDiagObjectEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_WatchDogDelegate = null;
            this.m_NewDiagObjectDelegate = null;
            this.m_NewChartPlotDelegate = null;
            this.m_NewChartViewDelegate = null;
            this.m_ChartDataPointDelegate = null;
            this.m_DiagMsgDelegate = null;
            this.m_DiagPropertyDelegate = null;
            this.m_NewDiagPropertyDelegate = null;
            this.m_ReleaseDiagObjectDelegate = null;
            this.m_ReleaseDiagCollectionDelegate = null;
            this.m_DataPlotUpdateDelegate = null;
        }
#pragma warning restore 436
    }

    /// <summary>
    /// Follows the same forwarding pattern as the class above, for an interface with a single
    /// method, SystemMsg.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class ISystemNotifyEvents_SinkHelper : BraviVik.ISystemNotifyEvents
    {
        public int m_dwCookie;

        public BraviVik.ISystemNotifyEvents_SystemMsgEventHandler m_SystemMsgDelegate;

        public void SystemMsg(object a)
        {
            if ((this.m_SystemMsgDelegate != null))
            {
                this.m_SystemMsgDelegate(a);
                return;
            }
        }

#pragma warning disable 436
        internal ISystemNotifyEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_SystemMsgDelegate = null;
        }
#pragma warning restore 436
    }

    /// <summary>
    /// The Guid attribute fixes the enum's identity in a type library; values cross the interop
    /// boundary as integers, so the explicit numbers, not the member names or their order, are what
    /// the other side sees.
    /// </summary>
    [System.Runtime.InteropServices.Guid("6D97CF8E-7803-4346-B4B9-5DF083C96516")]
    public enum ChartDPFlags
    {

        CHART_DP_FLAGS_NONE = 0,

        CHART_DP_FLAGS_KEEP = 1,
    }

    [System.Runtime.InteropServices.Guid("B43C0364-49C4-4261-B0AB-1FC458994235")]
    public enum DiagChartAxes
    {

        CHART_X_AXIS = 0,

        CHART_Y_AXIS = 1,
    }

    /// <summary>
    /// Five units are numbered 0 to 4; a new member that leaves these numbers unchanged keeps
    /// existing stored or passed values meaning the same unit.
    /// </summary>
    [System.Runtime.InteropServices.Guid("CF5597B3-2A13-4DA9-A618-63CDA330F707")]
    public enum DiagChartUnits
    {

        CHART_UNIT_TIME = 0,

        CHART_UNIT_MILLISECONDS = 1,

        CHART_UNIT_GIGABYTES = 2,

        CHART_UNIT_MEGABYTES = 3,

        CHART_UNIT_IMAGES = 4,
    }
}
