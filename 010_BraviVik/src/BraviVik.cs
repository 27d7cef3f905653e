/*
 * Connects COM connection-point events from a diagnostics source object to .NET delegates. Each
 * provider keeps the source's IConnectionPointContainer and looks up the connection point for its
 * event interface on the first add. For every handler added, it creates a separate sink helper,
 * advises that sink on the connection point, and keeps the sink with its cookie in a list. When
 * the COM source fires an event, it calls the matching method on each advised sink, and each sink
 * forwards the call only to the one delegate it holds. Removing a handler unadvises its sink, and
 * removing the last one releases the connection point so that a later add looks it up again.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices.ComTypes;
namespace BraviVik
{
 #region IDiagObjectEvents_SinkHelper
/// <summary>
/// With no class interface generated, COM callers can reach this sink only through the interfaces
/// it implements, here the event interface that is passed to Advise.
/// </summary>
[ClassInterface(ClassInterfaceType.None)]
internal class IDiagObjectEvents_SinkHelper : IDiagObjectEvents
{
	/// <summary>
	/// Cookie returned by IConnectionPoint.Advise for this sink. The provider passes it back to
	/// Unadvise when the handler is removed, so it must not change while the sink is advised.
	/// </summary>
	public int m_dwCookie;
	/// <summary>
	/// Each helper is created for one added handler, and only one of its delegate fields is ever
	/// assigned. Every other event method on that helper finds a null delegate and does nothing.
	/// The null checks also drop calls that arrive between Advise and the delegate assignment in
	/// the provider.
	/// </summary>
	public virtual void WatchDog(System.Guid THISID, int CONDITION, int MSGID)
	{
		if(m_WatchDogDelegate != null)
			m_WatchDogDelegate(THISID, CONDITION, MSGID);
	}

	/// <summary>
	/// Set only by add_WatchDog; it stays null on helpers created for any other event.
	/// </summary>
	public IDiagObjectEvents_WatchDogEventHandler m_WatchDogDelegate = null;

	public virtual void NewDiagObject(System.Guid THISID)
	{
		if(m_NewDiagObjectDelegate != null)
			m_NewDiagObjectDelegate(THISID);
	}

	public IDiagObjectEvents_NewDiagObjectEventHandler m_NewDiagObjectDelegate = null;

	public virtual void NewChartPlot(System.Guid THISID)
	{
		if(m_NewChartPlotDelegate != null)
			m_NewChartPlotDelegate(THISID);
	}

	public IDiagObjectEvents_NewChartPlotEventHandler m_NewChartPlotDelegate = null;

	public virtual void NewChartView(System.Guid THISID)
	{
		if(m_NewChartViewDelegate != null)
			m_NewChartViewDelegate(THISID);
	}

	public IDiagObjectEvents_NewChartViewEventHandler m_NewChartViewDelegate = null;

	/// <summary>
	/// Passes the X and Y doubles for the object identified by THISID straight through to the
	/// handler, unchanged.
	/// </summary>
	public virtual void ChartDataPoint(System.Guid THISID, System.Double X, System.Double Y)
	{
		if(m_ChartDataPointDelegate != null)
			m_ChartDataPointDelegate(THISID, X, Y);
	}

	public IDiagObjectEvents_ChartDataPointEventHandler m_ChartDataPointDelegate = null;

	/// <summary>
	/// COM passes these arguments by reference, but the delegate takes them as out. The handler
	/// must therefore assign MSGTYPE, PARAM1, PARAM2, PROGRESS and ARG, and whatever it assigns is
	/// what the COM caller reads back. With no delegate set, the caller's values are left as they
	/// were.
	/// </summary>
	public virtual void DiagMsg(System.Guid THISID, int MSGID, System.Guid HANDLERID, System.Guid REQUESTID, ref int MSGTYPE, ref object PARAM1, ref int PARAM2, ref int PROGRESS, ref object ARG)
	{
		if(m_DiagMsgDelegate != null)
			m_DiagMsgDelegate(THISID, MSGID, HANDLERID, REQUESTID, out MSGTYPE, out PARAM1, out PARAM2, out PROGRESS, out ARG);
	}

	public IDiagObjectEvents_DiagMsgEventHandler m_DiagMsgDelegate = null;

	/// <summary>
	/// VAL goes to the handler as out, so the handler cannot see the incoming value and must supply
	/// the value returned to COM. With no handler, VAL keeps the caller's value.
	/// </summary>
	public virtual void DiagProperty(System.Guid THISID, System.String NAME, ref object VAL)
	{
		if(m_DiagPropertyDelegate != null)
			m_DiagPropertyDelegate(THISID, NAME, out VAL);
	}

	public IDiagObjectEvents_DiagPropertyEventHandler m_DiagPropertyDelegate = null;

	/// <summary>
	/// Unlike DiagProperty, INIT is forwarded by ref, so the handler can read the caller's initial
	/// value and may replace it or leave it as is.
	/// </summary>
	public virtual void NewDiagProperty(System.Guid THISID, System.String NAME, ref object INIT)
	{
		if(m_NewDiagPropertyDelegate != null)
			m_NewDiagPropertyDelegate(THISID, NAME, ref INIT);
	}

	public IDiagObjectEvents_NewDiagPropertyEventHandler m_NewDiagPropertyDelegate = null;

	public virtual void ReleaseDiagObject(System.Guid THISID)
	{
		if(m_ReleaseDiagObjectDelegate != null)
			m_ReleaseDiagObjectDelegate(THISID);
	}

	public IDiagObjectEvents_ReleaseDiagObjectEventHandler m_ReleaseDiagObjectDelegate = null;

	public virtual void ReleaseDiagCollection(System.Guid THISID, System.String NAME)
	{
		if(m_ReleaseDiagCollectionDelegate != null)
			m_ReleaseDiagCollectionDelegate(THISID, NAME);
	}

	public IDiagObjectEvents_ReleaseDiagCollectionEventHandler m_ReleaseDiagCollectionDelegate = null;

	public virtual void DataPlotUpdate(System.Guid THISID)
	{
		if(m_DataPlotUpdateDelegate != null)
			m_DataPlotUpdateDelegate(THISID);
	}

	public IDiagObjectEvents_DataPlotUpdateEventHandler m_DataPlotUpdateDelegate = null;
}

#endregion
#region IDiagObjectEvents_EventProvider

        // Helper Class for Connection Point
internal sealed partial class IDiagObjectEvents_EventProvider : IDiagObjectEvents_Event, IDisposable
    {
        /// <summary>
        /// Set once in the constructor and kept for the provider's lifetime, so that Init can look
        /// up the connection point again after it has been released.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds one sink helper per added handler, for all event kinds together, in the order they
        /// were added. It is null before the first add and again after the last handler is removed.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means either not yet looked up or released after the last removal; every add method
        /// tests this field to decide whether Init must run.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Looks up the connection point by the event interface's IID and starts an empty sink
        /// list. It runs only inside the lock, from an add method, when m_ConnectionPoint is null.
        /// The two fields are set together here and cleared together on the last removal.
        /// </summary>
        private void Init()
        {
            IConnectionPoint tmpConnectionPoint = null;
            Guid IID_IDiagObjectEvents = new Guid("{EFE95960-0AD7-48A5-8800-F4D777B59DF3}");
            // This is a COM call through the ComTypes interface, so a failing HRESULT, for example
            // when the source has no connection point for this IID, surfaces as an exception in
            // the add that triggered Init.
            m_ConnectionPointContainer.FindConnectionPoint(ref IID_IDiagObjectEvents, out tmpConnectionPoint);
            m_ConnectionPoint = (IConnectionPoint)tmpConnectionPoint;
            m_aEventSinkHelpers = new ArrayList();
        }

        public void add_WatchDog(IDiagObjectEvents_WatchDogEventHandler eventHandler)
        {
            // Locks on the provider instance itself, which every add and remove on this instance
            // shares. That way Init, the list and the connection point each change as one step per
            // call.
            Monitor.Enter(this);
            try
            {
                // The first add, or the first add after the last removal, needs a connection point
                // before it can advise.
                if (null == m_ConnectionPoint)
                    Init();
                // A new helper per call means that adding the same delegate twice gives two sinks
                // and two invocations per event. It then takes two removals to stop both.
                IDiagObjectEvents_SinkHelper helper = new IDiagObjectEvents_SinkHelper();
                int cookie;
                // Advise registers the sink with the COM source and returns its cookie. If Advise
                // throws, the helper never reaches the list and the finally block still releases
                // the lock.
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                // The delegate is assigned after Advise, so an event fired in that gap reaches a
                // helper whose delegate is null and is ignored.
                helper.m_WatchDogDelegate = eventHandler;
                // The list keeps the helper and its cookie reachable for the matching remove call.
                m_aEventSinkHelpers.Add(helper);
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Removes one registration: the first sink whose WatchDog delegate equals the handler.
        /// Delegate equality compares target and method, so a new delegate built from the same
        /// method on the same object also matches. An unknown handler changes nothing.
        /// </summary>
        public void remove_WatchDog(IDiagObjectEvents_WatchDogEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                // Null here means nothing was added since construction or since the last removal,
                // so the call returns without touching the connection point.
                if (m_aEventSinkHelpers != null)
                {
                    // count is the list size before any removal. The loop breaks right after a
                    // RemoveAt, so the bound is never used against the shortened list.
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; ++index)
                    {
                        IDiagObjectEvents_SinkHelper helper = (IDiagObjectEvents_SinkHelper)m_aEventSinkHelpers[index];
                        // Sinks registered for other events have this field null and are skipped.
                        // That is how one list can hold helpers for every event kind.
                        if (helper.m_WatchDogDelegate != null && helper.m_WatchDogDelegate.Equals(eventHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            // Unadvise with the stored cookie tells the COM source to stop calling
                            // this sink. The helper was already removed from the list just above.
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            // Because count is the size before RemoveAt, a value of 1 means the
                            // list is now empty. For example, with three sinks count is 3 and
                            // nothing is released. The list is shared by all event kinds, so the
                            // connection point stays alive while any handler of any event remains.
                            if (count == 1)
                            {
                                // Last one
                                Marshal.ReleaseComObject((object)m_ConnectionPoint);
                                // Clearing both fields together puts the provider back in its
                                // pre-add state, so the next add runs Init again through the
                                // container.
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            // Only the first matching sink is removed; other registrations of the
                            // same delegate stay advised.
                            break;
                        }
                    }
                }
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Same advise-per-handler steps as add_WatchDog, filling the NewDiagObject slot of a new
        /// sink.
        /// </summary>
        public void add_NewDiagObject(IDiagObjectEvents_NewDiagObjectEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (null == m_ConnectionPoint)
                    Init();
                IDiagObjectEvents_SinkHelper helper = new IDiagObjectEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_NewDiagObjectDelegate = eventHandler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Matches only on the NewDiagObject slot, so a WatchDog handler that happens to be the
        /// same delegate object is not affected.
        /// </summary>
        public void remove_NewDiagObject(IDiagObjectEvents_NewDiagObjectEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; ++index)
                    {
                        IDiagObjectEvents_SinkHelper helper = (IDiagObjectEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if (helper.m_NewDiagObjectDelegate != null && helper.m_NewDiagObjectDelegate.Equals(eventHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count == 1)
                            {
                                // Last one
                                Marshal.ReleaseComObject((object)m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Each NewChartPlot handler gets its own sink and its own cookie on the shared connection
        /// point.
        /// </summary>
        public void add_NewChartPlot(IDiagObjectEvents_NewChartPlotEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (null == m_ConnectionPoint)
                    Init();
                IDiagObjectEvents_SinkHelper helper = new IDiagObjectEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_NewChartPlotDelegate = eventHandler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Same first-match removal; releasing the connection point still depends on the shared
        /// list becoming empty, not on this event alone.
        /// </summary>
        public void remove_NewChartPlot(IDiagObjectEvents_NewChartPlotEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; ++index)
                    {
                        IDiagObjectEvents_SinkHelper helper = (IDiagObjectEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if (helper.m_NewChartPlotDelegate != null && helper.m_NewChartPlotDelegate.Equals(eventHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count == 1)
                            {
                                // Last one
                                Marshal.ReleaseComObject((object)m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Lazy Init here too, so any add method can be the first one called on the provider.
        /// </summary>
        public void add_NewChartView(IDiagObjectEvents_NewChartViewEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (null == m_ConnectionPoint)
                    Init();
                IDiagObjectEvents_SinkHelper helper = new IDiagObjectEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_NewChartViewDelegate = eventHandler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Removes the first sink holding an equal NewChartView delegate and unadvises it by its
        /// cookie.
        /// </summary>
        public void remove_NewChartView(IDiagObjectEvents_NewChartViewEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; ++index)
                    {
                        IDiagObjectEvents_SinkHelper helper = (IDiagObjectEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if (helper.m_NewChartViewDelegate != null && helper.m_NewChartViewDelegate.Equals(eventHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count == 1)
                            {
                                // Last one
                                Marshal.ReleaseComObject((object)m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Every advised sink is called by the source, so n ChartDataPoint handlers mean n separate
        /// COM calls per data point fired.
        /// </summary>
        public void add_ChartDataPoint(IDiagObjectEvents_ChartDataPointEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (null == m_ConnectionPoint)
                    Init();
                IDiagObjectEvents_SinkHelper helper = new IDiagObjectEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_ChartDataPointDelegate = eventHandler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// A handler that was never added, or was already removed, leaves the list and the
        /// connection point unchanged.
        /// </summary>
        public void remove_ChartDataPoint(IDiagObjectEvents_ChartDataPointEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; ++index)
                    {
                        IDiagObjectEvents_SinkHelper helper = (IDiagObjectEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if (helper.m_ChartDataPointDelegate != null && helper.m_ChartDataPointDelegate.Equals(eventHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count == 1)
                            {
                                // Last one
                                Marshal.ReleaseComObject((object)m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// The stored delegate must assign all of DiagMsg's out parameters, because the sink passes
        /// the COM caller's ref arguments to it as out.
        /// </summary>
        public void add_DiagMsg(IDiagObjectEvents_DiagMsgEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (null == m_ConnectionPoint)
                    Init();
                IDiagObjectEvents_SinkHelper helper = new IDiagObjectEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_DiagMsgDelegate = eventHandler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Removes one DiagMsg registration; a handler added twice still receives DiagMsg through
        /// its second sink after one removal.
        /// </summary>
        public void remove_DiagMsg(IDiagObjectEvents_DiagMsgEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; ++index)
                    {
                        IDiagObjectEvents_SinkHelper helper = (IDiagObjectEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if (helper.m_DiagMsgDelegate != null && helper.m_DiagMsgDelegate.Equals(eventHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count == 1)
                            {
                                // Last one
                                Marshal.ReleaseComObject((object)m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// The DiagProperty handler supplies VAL back to COM through the sink's out argument.
        /// </summary>
        public void add_DiagProperty(IDiagObjectEvents_DiagPropertyEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (null == m_ConnectionPoint)
                    Init();
                IDiagObjectEvents_SinkHelper helper = new IDiagObjectEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_DiagPropertyDelegate = eventHandler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Same lookup and cleanup as the other remove methods, keyed on the DiagProperty slot.
        /// </summary>
        public void remove_DiagProperty(IDiagObjectEvents_DiagPropertyEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; ++index)
                    {
                        IDiagObjectEvents_SinkHelper helper = (IDiagObjectEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if (helper.m_DiagPropertyDelegate != null && helper.m_DiagPropertyDelegate.Equals(eventHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count == 1)
                            {
                                // Last one
                                Marshal.ReleaseComObject((object)m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// The NewDiagProperty handler receives INIT by ref, so it sees the caller's initial value.
        /// </summary>
        public void add_NewDiagProperty(IDiagObjectEvents_NewDiagPropertyEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (null == m_ConnectionPoint)
                    Init();
                IDiagObjectEvents_SinkHelper helper = new IDiagObjectEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_NewDiagPropertyDelegate = eventHandler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Unadvises the first sink with an equal NewDiagProperty delegate and releases the
        /// connection point if that was the last sink.
        /// </summary>
        public void remove_NewDiagProperty(IDiagObjectEvents_NewDiagPropertyEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; ++index)
                    {
                        IDiagObjectEvents_SinkHelper helper = (IDiagObjectEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if (helper.m_NewDiagPropertyDelegate != null && helper.m_NewDiagPropertyDelegate.Equals(eventHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count == 1)
                            {
                                // Last one
                                Marshal.ReleaseComObject((object)m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Registers a ReleaseDiagObject handler on a new sink in the same way as the other add
        /// methods.
        /// </summary>
        public void add_ReleaseDiagObject(IDiagObjectEvents_ReleaseDiagObjectEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (null == m_ConnectionPoint)
                    Init();
                IDiagObjectEvents_SinkHelper helper = new IDiagObjectEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_ReleaseDiagObjectDelegate = eventHandler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Matching uses Equals on the stored delegate, so the handler passed in must equal the one
        /// that was added.
        /// </summary>
        public void remove_ReleaseDiagObject(IDiagObjectEvents_ReleaseDiagObjectEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; ++index)
                    {
                        IDiagObjectEvents_SinkHelper helper = (IDiagObjectEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if (helper.m_ReleaseDiagObjectDelegate != null && helper.m_ReleaseDiagObjectDelegate.Equals(eventHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count == 1)
                            {
                                // Last one
                                Marshal.ReleaseComObject((object)m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Registers a ReleaseDiagCollection handler; the sink forwards both THISID and NAME.
        /// </summary>
        public void add_ReleaseDiagCollection(IDiagObjectEvents_ReleaseDiagCollectionEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (null == m_ConnectionPoint)
                    Init();
                IDiagObjectEvents_SinkHelper helper = new IDiagObjectEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_ReleaseDiagCollectionDelegate = eventHandler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Removes the first ReleaseDiagCollection registration and releases the connection point
        /// when the shared list empties.
        /// </summary>
        public void remove_ReleaseDiagCollection(IDiagObjectEvents_ReleaseDiagCollectionEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; ++index)
                    {
                        IDiagObjectEvents_SinkHelper helper = (IDiagObjectEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if (helper.m_ReleaseDiagCollectionDelegate != null && helper.m_ReleaseDiagCollectionDelegate.Equals(eventHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count == 1)
                            {
                                // Last one
                                Marshal.ReleaseComObject((object)m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Registers a DataPlotUpdate handler on its own advised sink.
        /// </summary>
        public void add_DataPlotUpdate(IDiagObjectEvents_DataPlotUpdateEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (null == m_ConnectionPoint)
                    Init();
                IDiagObjectEvents_SinkHelper helper = new IDiagObjectEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_DataPlotUpdateDelegate = eventHandler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Same first-match, last-one-releases pattern as every other remove method in this
        /// provider.
        /// </summary>
        public void remove_DataPlotUpdate(IDiagObjectEvents_DataPlotUpdateEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; ++index)
                    {
                        IDiagObjectEvents_SinkHelper helper = (IDiagObjectEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if (helper.m_DataPlotUpdateDelegate != null && helper.m_DataPlotUpdateDelegate.Equals(eventHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count == 1)
                            {
                                // Last one
                                Marshal.ReleaseComObject((object)m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally { Monitor.Exit(this); }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the source object does not expose
        /// IConnectionPointContainer. No connection point is looked up until the first add.
        /// </summary>
        public IDiagObjectEvents_EventProvider(object objInterface)
        {
            m_ConnectionPointContainer = (IConnectionPointContainer)objInterface;
        }

        /// <summary>
        /// Calls Finalize now, then GC.SuppressFinalize so the runtime does not finalize this
        /// instance again later.
        /// </summary>
        public void Dispose()
        {
            Finalize();
            GC.SuppressFinalize(this);
        }
    }
#endregion
#region ISystemNotifyEvents_SinkHelper
/// <summary>
/// As with the diagnostics sink, COM can reach this helper only through the event interface it
/// implements.
/// </summary>
[ClassInterface(ClassInterfaceType.None)]
internal class ISystemNotifyEvents_SinkHelper : ISystemNotifyEvents
{
	/// <summary>
	/// Advise cookie for this sink, handed back to Unadvise by remove_SystemMsg.
	/// </summary>
	public int m_dwCookie;
	/// <summary>
	/// All six by-ref values, including DATETIME, reach the delegate as out. A handler must assign
	/// every one, and the values it assigns are what the COM caller receives. Without a handler
	/// they are left as passed.
	/// </summary>
	public virtual void SystemMsg(System.Guid THISID, int MSGID, ref int MSGTYPE, ref object PARAM1, ref int PARAM2, ref int PROGRESS, ref object ARG, ref System.DateTime DATETIME)
	{
		if(m_SystemMsgDelegate != null)
			m_SystemMsgDelegate(THISID, MSGID, out MSGTYPE, out PARAM1, out PARAM2, out PROGRESS, out ARG, out DATETIME);
	}

	public ISystemNotifyEvents_SystemMsgEventHandler m_SystemMsgDelegate = null;
}

#endregion
#region ISystemNotifyEvents_EventProvider

        // Helper Class for Connection Point
internal sealed partial class ISystemNotifyEvents_EventProvider : ISystemNotifyEvents_Event, IDisposable
    {
        /// <summary>
        /// Set once from the constructor argument and reused by Init after every release.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One helper per added SystemMsg handler; null before the first add and after the last
        /// removal.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null until the first add and again after the last removal; add_SystemMsg tests it to
        /// decide whether to run Init.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Same lazy lookup as the diagnostics provider, using the IID of the system notification
        /// event interface.
        /// </summary>
        private void Init()
        {
            IConnectionPoint tmpConnectionPoint = null;
            Guid IID_ISystemNotifyEvents = new Guid("{3B32CB87-2213-489E-A8A6-36814725192F}");
            m_ConnectionPointContainer.FindConnectionPoint(ref IID_ISystemNotifyEvents, out tmpConnectionPoint);
            m_ConnectionPoint = (IConnectionPoint)tmpConnectionPoint;
            m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// SystemMsg is the only event here, so every helper in this provider's list carries a
        /// SystemMsg delegate.
        /// </summary>
        public void add_SystemMsg(ISystemNotifyEvents_SystemMsgEventHandler eventHandler)
        {
            // Locks on this provider instance, which is separate from the diagnostics provider's
            // lock.
            Monitor.Enter(this);
            try
            {
                if (null == m_ConnectionPoint)
                    Init();
                ISystemNotifyEvents_SinkHelper helper = new ISystemNotifyEvents_SinkHelper();
                int cookie;
                // If Advise throws, the list stays unchanged and the lock is released by the
                // finally block.
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_SystemMsgDelegate = eventHandler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally { Monitor.Exit(this); }
        }
        /// <summary>
        /// Removes the first sink whose delegate equals the handler; a handler added twice needs
        /// two calls.
        /// </summary>
        public void remove_SystemMsg(ISystemNotifyEvents_SystemMsgEventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; ++index)
                    {
                        ISystemNotifyEvents_SinkHelper helper = (ISystemNotifyEvents_SinkHelper)m_aEventSinkHelpers[index];
                        // Every helper here has a delegate set, but the null check keeps the
                        // comparison from throwing.
                        if (helper.m_SystemMsgDelegate != null && helper.m_SystemMsgDelegate.Equals(eventHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            // count is the size before RemoveAt, so 1 means this was the last sink
                            // and the connection point is released.
                            if (count == 1)
                            {
                                // Last one
                                Marshal.ReleaseComObject((object)m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally { Monitor.Exit(this); }
        }

        /// <summary>
        /// Requires a source that exposes IConnectionPointContainer; otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        public ISystemNotifyEvents_EventProvider(object objInterface)
        {
            m_ConnectionPointContainer = (IConnectionPointContainer)objInterface;
        }

        /// <summary>
        /// Same pattern as the diagnostics provider: run Finalize once, then suppress later
        /// finalization.
        /// </summary>
        public void Dispose()
        {
            Finalize();
            GC.SuppressFinalize(this);
        }
    }
#endregion

}
