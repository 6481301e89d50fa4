/*
 * Runs callbacks at given times on the thread pool. Entries sit in a list kept sorted by due time,
 * and one registered thread-pool wait on ResetEvent times out when the head entry is due. When
 * that wait fires, Run dispatches every entry now due and registers a new wait for the next one.
 * Add keeps the order and signals ResetEvent when a new earliest entry appears, so the wait is
 * recomputed. One recursive reader-writer lock guards the list and the wait handle.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace RalneLio.CE.Server.Schedule
{
	public class ScheduleManager
	{
		/// <summary>
		/// Sorted ascending by time. Equal times keep insertion order, because Add places a new
		/// entry after any existing entries with the same time.
		/// </summary>
		private static List<KeyValuePair<DateTime, WaitCallback>> Tasks = new List<KeyValuePair<DateTime, WaitCallback>>();
		private static AutoResetEvent ResetEvent = new AutoResetEvent(false);
		private static RegisteredWaitHandle WaitHandler;
		/// <summary>
		/// Recursion is needed because Add holds the write lock while calling Run, which enters the
		/// upgradeable read lock and then the write lock again.
		/// </summary>
		private static ReaderWriterLockSlim Lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		/// <summary>
		/// True while a wait is registered; it becomes false once the list empties.
		/// </summary>
		public static bool Runing
		{
			get
			{
				return ScheduleManager.WaitHandler != null;
			}
		}
		/// <summary>
		/// Called both as the wait callback and directly from Add. Each due entry is removed and
		/// queued with its scheduled time as state, not the actual run time. Then the loop
		/// re-checks the new head.
		/// </summary>
		private static void Run(object state, bool timedOut)
		{
			try
			{
				ScheduleManager.Lock.EnterUpgradeableReadLock();
				try
				{
					// The wait that fired, if any, is released before another is registered.
					if (ScheduleManager.WaitHandler != null)
					{
						ScheduleManager.WaitHandler.Unregister(null);
					}
					while (ScheduleManager.Tasks.Count != 0)
					{
						KeyValuePair<DateTime, WaitCallback> t = ScheduleManager.Tasks[0];
						if (DateTime.Now >= t.Key)
						{
							ScheduleManager.Lock.EnterWriteLock();
							try
							{
								ScheduleManager.Tasks.Remove(t);
								ThreadPool.QueueUserWorkItem(t.Value, t.Key);
								continue;
							}
							finally
							{
								ScheduleManager.Lock.ExitWriteLock();
							}
						}
						try
						{
							// Waits until the head entry is due, or until ResetEvent signals that
							// an earlier entry was added first. A wait is at most int.MaxValue ms
							// (about 24.8 days); after it Run registers the rest.
							TimeSpan due = t.Key - DateTime.Now;
							if (due.TotalMilliseconds > int.MaxValue)
							{
								due = TimeSpan.FromMilliseconds(int.MaxValue);
							}
							// The wait runs once; it fires either at the timeout or when
							// ResetEvent is signalled.
							ScheduleManager.WaitHandler = ThreadPool.RegisterWaitForSingleObject(ScheduleManager.ResetEvent, new WaitOrTimerCallback(ScheduleManager.Run), null, due, true);
							return;
						}
						catch (ArgumentOutOfRangeException)
						{
						}
					}
					// Reached only when the list is empty; Add will call Run again for the next
					// first entry.
					ScheduleManager.WaitHandler = null;
				}
				finally
				{
					ScheduleManager.Lock.ExitUpgradeableReadLock();
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Example: with times [10, 20, 20, 30], adding 20 fails the head and tail tests. The loop
		/// then stops at i = 3 because 20 &lt; 20 is false, giving [10, 20, 20, 20, 30].
		/// </summary>
		public static void Add(DateTime time, WaitCallback task)
		{
			KeyValuePair<DateTime, WaitCallback> t = new KeyValuePair<DateTime, WaitCallback>(time, task);
			ScheduleManager.Lock.EnterWriteLock();
			try
			{
				if (ScheduleManager.Tasks.Count == 0)
				{
					ScheduleManager.Tasks.Add(t);
					// A first entry registers the wait at once on the calling thread. If it is
					// already due, it is queued immediately.
					ScheduleManager.Run(null, false);
				}
				else
				{
					if (time < ScheduleManager.Tasks[0].Key)
					{
						ScheduleManager.Tasks.Insert(0, t);
						// Wakes the registered wait so Run recomputes the timeout for the new
						// head, or dispatches it if already due.
						ScheduleManager.ResetEvent.Set();
					}
					else if (time >= ScheduleManager.Tasks[ScheduleManager.Tasks.Count - 1].Key)
					{
						ScheduleManager.Tasks.Add(t);
					}
					else
					{
						int i = 1;
						for (; i < ScheduleManager.Tasks.Count - 1; i++)
						{
							if (time < ScheduleManager.Tasks[i].Key)
							{
								break;
							}
						}
						ScheduleManager.Tasks.Insert(i, t);
					}
				}
			}
			finally
			{
				ScheduleManager.Lock.ExitWriteLock();
			}
		}
		/// <summary>
		/// Removes the first entry whose delegate equals task and returns at once, so the foreach
		/// never continues over the changed list. Removing the head while others remain leaves the
		/// old timeout in place; Run then finds nothing due and re-registers.
		/// </summary>
		public static bool Remove(WaitCallback task)
		{
			ScheduleManager.Lock.EnterWriteLock();
			bool result;
			try
			{
				if (ScheduleManager.Tasks.Count > 0)
				{
					foreach (KeyValuePair<DateTime, WaitCallback> item in ScheduleManager.Tasks)
					{
						if (item.Value == task)
						{
							ScheduleManager.Tasks.Remove(item);
							if (ScheduleManager.Tasks.Count == 0)
							{
								// Passing ResetEvent makes the runtime signal it once
								// unregistration completes. The next wait then fires immediately,
								// and Run only recomputes.
								ScheduleManager.WaitHandler.Unregister(ScheduleManager.ResetEvent);
								ScheduleManager.WaitHandler = null;
							}
							return true;
						}
					}
				}
				result = false;
			}
			finally
			{
				ScheduleManager.Lock.ExitWriteLock();
			}
			return result;
		}
	}
}
