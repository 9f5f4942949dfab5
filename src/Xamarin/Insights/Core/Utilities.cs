/*
 * Time helpers and task utilities built on timers. Delay returns a task that a one-shot Timer
 * completes. The shared TimersHashSet, guarded by its lock, holds each pending timer until its
 * callback runs, which keeps the timer reachable so it is not collected before it fires.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using Xamarin.InsightsCore.Json;

namespace Xamarin.InsightsCore
{
	static class Utilities
	{
		private static readonly HashSet <object> TimersHashSet = new HashSet<object> ();
		private static readonly object TimersHashSetLock = new object ();
		public static int GetUnixTimestamp ()
		{
			// Integer division truncates, so 1700999 ms gives 1700 seconds.
			return (int)(GetMillisecondsSinceEpoch () / 1000);
		}

		public static long GetMillisecondsSinceEpoch ()
		{
			return Device.PlatformServices.GetMilliSecondsSinceEpoch ();
		}

		public static Task Delay (int milliseconds)
		{
			var tcs = new TaskCompletionSource<Object> ();
			Timer timer = null;
			timer = new Timer (state => {
				tcs.SetResult (null);
				lock(TimersHashSetLock) {
					TimersHashSet.Remove (timer);
				}
			}, null, milliseconds, Timeout.Infinite);
			lock (TimersHashSetLock) {
				TimersHashSet.Add (timer);
			}
			return tcs.Task;
		}

		public static Task Delay (int milliseconds, CancellationToken cancellationToken)
		{
			var tcs = new TaskCompletionSource<Object> ();
			Timer timer = null;
			// The timer is created stopped and started by Change only after the variable is
			// assigned and cancellation is registered, so the callback always sees the timer it
			// must remove.
			timer = new Timer (state => {
				// If cancellation was requested, the task is left for the registered
				// TrySetCanceled instead of being completed.
				if (!cancellationToken.IsCancellationRequested) {
					tcs.TrySetResult (null);
				}
				lock (TimersHashSetLock) {
					TimersHashSet.Remove (timer);
				}
			}, null, Timeout.Infinite, Timeout.Infinite);
			lock (TimersHashSetLock) {
				TimersHashSet.Add (timer);
			}
			cancellationToken.Register (() => tcs.TrySetCanceled ());
			timer.Change (milliseconds, Timeout.Infinite);
			return tcs.Task;
		}

		/// <summary>
		/// The event is never set, so WaitOne simply blocks for the full timeout.
		/// </summary>
		public static void Sleep (int milliseconds)
		{
			(new ManualResetEvent (false)).WaitOne (milliseconds);
		}

		public static Task GetCompletedTask () 
		{
			var tcs = new TaskCompletionSource<Object> ();
			tcs.SetResult (null);
			return tcs.Task;
		}

		public static Task<T> GetCompletedTask<T> (T result) 
		{
			var tcs = new TaskCompletionSource<T> ();
			tcs.SetResult (result);
			return tcs.Task;
		}
	}
}
