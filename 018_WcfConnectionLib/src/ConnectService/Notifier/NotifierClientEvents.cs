/*
 * Keeps one client's set of notifier event subscriptions and delivers posted events on a dedicated
 * worker thread. Adding or removing an id updates m_EventIds and forwards the change to the
 * ConnectServiceNotifier; duplicate adds and removals of absent ids are ignored. I_EventPosted
 * queues the event and signals the worker, which raises On_NE_EventHandler once per queued item in
 * arrival order, off the posting thread. Dispose first unsubscribes every id, then signals the
 * worker to stop and joins it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using _calnoTo;
using _calnoTo.NotifierEvents;

namespace WcfConnectionLib.ConnectService.Notifier
{
	public class NotifierClientEvents : INotifierClient, INotifierClientEvents, IDisposable
	{

		/// <summary>
		/// Indices into m_CallHandlerWO. Exit is index 0, so when both events are set, WaitAny
		/// reports Exit first.
		/// </summary>
		enum enumThreadCallHandlerEvents
		{
			Exit = 0,
			Start = 1,
			NumEvents = 2,
		}
		// events from notifier service //
		public event NE_EventHandler On_NE_EventHandler;

		/// <summary>
		/// Set once by Dispose; after that the worker stops dequeuing, so items still queued are
		/// never raised.
		/// </summary>
		private bool m_bDispose;

		// events from notifier service //
		private List<int> m_EventIds;

		private ConnectServiceNotifier m_ConnectServiceNotifier;
		
		private Thread m_CallHandlerThread;
		private AutoResetEvent[] m_CallHandlerWO;
		/// <summary>
		/// Shared by posting threads and the worker; every access locks the queue object itself.
		/// </summary>
		private Queue<EventArgs_NE> m_CallHandlerEvents;
		
		public NotifierClientEvents(ConnectServiceNotifier _ConnectServiceNotifier)
		{
			m_EventIds = new List<int>();
			// The worker thread starts here, in the constructor, and runs until Dispose releases
			// it.
			m_CallHandlerCreate();
			m_ConnectServiceNotifier = _ConnectServiceNotifier;
		}

		public void Dispose()
		{
			if (!m_bDispose)
			{
				m_bDispose = true;
				System.Diagnostics.Trace.WriteLine("NotifierClientEvents::Dispose() enter");

				// remove all events //
				I_EventRemoveAll();
				m_CallHandlerRelease();

				System.Diagnostics.Trace.WriteLine("NotifierClientEvents::Dispose() leave");
			}
		}

		///////////////////////////////
		/// Implement INotiferClient //
		///////////////////////////////
		#region INotifierClient Members

		public void I_EventAdd(NotifierEvents.enumNotifierEventIDs _EventId)
		{
			string Diagnostics;

			try
			{
				lock (m_EventIds)
				{
					if (!m_EventIds.Contains((int)_EventId))
					{
						m_EventIds.Add((int)_EventId);
						// The notifier is told only when the id is new, so repeated adds register
						// once.
						m_ConnectServiceNotifier.ClientEventAdd(this, (int)_EventId);
					}
				}
			}
			catch (System.Exception Ex)
			{
				Diagnostics = string.Format("NotifierClientEvents::I_EventAdd() catch (Exception e)\n{0}", Ex.ToString());
				System.Diagnostics.Trace.WriteLine(Diagnostics);
			}
		}
		public void I_EventRemove(NotifierEvents.enumNotifierEventIDs _EventId)
		{
			string Diagnostics;

			try
			{
				lock (m_EventIds)
				{
					if (m_EventIds.Contains((int)_EventId))
					{
						m_EventIds.Remove((int)_EventId);
						m_ConnectServiceNotifier.ClientEventRemove(this, (int)_EventId);
					}
				}
			}
			catch (System.Exception Ex)
			{
				Diagnostics = string.Format("NotifierClientEvents::I_EventRemove() catch (Exception e)\n{0}", Ex.ToString());
				System.Diagnostics.Trace.WriteLine(Diagnostics);
			}
		}

		public void I_EventRemoveAll()
		{
			string Diagnostics;
			try
			{
				lock (m_EventIds)
				{
					// Each id is removed at the notifier while the list lock is held; an exception
					// stops the loop and leaves the list uncleared.
					foreach (int EventId in m_EventIds)
					{
						m_ConnectServiceNotifier.ClientEventRemove(this, EventId);
					}
					m_EventIds.Clear();
				}
			}
			catch (System.Exception Ex)
			{
				Diagnostics = string.Format("NotifierClientEvents::I_EventRemoveAll() catch (Exception e)\n{0}", Ex.ToString());
				System.Diagnostics.Trace.WriteLine(Diagnostics);
			}
		}

		public void I_EventPosted(int _EventId, byte[] _EventData)
		{
			if (m_CallHandlerEvents != null)
			{
				lock (m_CallHandlerEvents)
				{
					m_CallHandlerEvents.Enqueue(new EventArgs_NE(_EventId, _EventData));
				}
				// After release the thread field is null, so the event is still queued but no
				// worker is signalled to raise it.
				if (m_CallHandlerThread != null)
				{
					m_CallHandlerWO[(int)enumThreadCallHandlerEvents.Start].Set();
				}
			}
		}

		#endregion

		/////////////////////////////////////
		////// thread to handle events //////
		/////////////////////////////////////
		#region thread to handle events
		private void m_CallHandlerCreate()
		{
			if (m_CallHandlerThread == null)
			{
				m_CallHandlerWO = new AutoResetEvent[(int)enumThreadCallHandlerEvents.NumEvents];
				m_CallHandlerWO[(int)enumThreadCallHandlerEvents.Exit] = new AutoResetEvent(false);
				m_CallHandlerWO[(int)enumThreadCallHandlerEvents.Start] = new AutoResetEvent(false);

                m_CallHandlerThread = new Thread(new ThreadStart(t_CallHandler));
				m_CallHandlerThread.Start();
				m_CallHandlerEvents = new Queue<EventArgs_NE>();
			}
		}
		private void m_CallHandlerRelease()
		{
			string Diagnostics;

			try
			{
				if (m_CallHandlerThread != null)
				{
					if (m_CallHandlerThread.IsAlive)
					{
						// Signals Exit and waits for the worker to finish; a handler running at
						// that moment completes first.
						m_CallHandlerWO[(int)enumThreadCallHandlerEvents.Exit].Set();
						m_CallHandlerThread.Join();
						m_CallHandlerThread = null;
					}
				}
			}
			catch (System.Exception Ex)
			{
				Diagnostics = string.Format("NotifierClientEvents::m_CallHandlerRelease() catch (Exception e)\n{0}", Ex.ToString());
				System.Diagnostics.Trace.WriteLine(Diagnostics);
			}

		}

		private void t_CallHandler()
		{
			bool Exit = false;
			// -1 ms means wait without a time limit.
			TimeSpan Timeout = TimeSpan.FromMilliseconds(-1);
			int WaitObject = 0;

			EventArgs_NE ArgsToSend;


			while (Exit == false)
			{
				WaitObject = WaitHandle.WaitAny(m_CallHandlerWO, Timeout);
				if (WaitObject == (int)enumThreadCallHandlerEvents.Start)
				{
					// Each wake-up handles at most one queued item.
					m_CallHandlerWO[(int)enumThreadCallHandlerEvents.Start].Reset();
					ArgsToSend = null;
					lock (m_CallHandlerEvents)
					{
						if (m_bDispose == false)
						{
							if (m_CallHandlerEvents.Count > 0)
							{
								ArgsToSend = m_CallHandlerEvents.Dequeue();
							}
						}
					}
					if (ArgsToSend != null)
					{
						// The handler runs outside the queue lock, so it can post further events
						// without blocking on that lock.
						if (On_NE_EventHandler != null)
						{
							On_NE_EventHandler(this, ArgsToSend);
						}
					}
					lock (m_CallHandlerEvents)
					{
						// Re-arms Start while items remain, e.g. three queued events behind a
						// single signal still give three loop passes.
						if (m_CallHandlerEvents.Count > 0)
						{
							m_CallHandlerWO[(int)enumThreadCallHandlerEvents.Start].Set();
						}
					}
				}
				else if (WaitObject == (int)enumThreadCallHandlerEvents.Exit)
				{
					Exit = true;
				}

			} // while (Exit == false)
		}
		#endregion
	}
}
