/*
 * Times a tracked event and passes on its data when it ends. The constructor starts a platform
 * stopwatch. Stop sanitizes the data, records the elapsed milliseconds under X-Xamarin-Duration,
 * marks the handle finished and raises the optional event with the identifier and data. Dispose
 * stops an unfinished handle, so a using block reports the event once.
 */
using System;
using System.Collections.Generic;
using Xamarin.InsightsCore.Json;

namespace Xamarin.InsightsCore
{
	internal class TrackAlreadyFired : Exception {
		public TrackAlreadyFired ()
		{
		}
	}

	internal class TrackHandleReadyEventArgs : EventArgs
	{
		public readonly string Uid;
		public readonly IDictionary<string, string> Table;
		public TrackHandleReadyEventArgs (string uid, IDictionary<string, string> table)
		{
			Uid = uid;
			Table = table;
		}
	}
	internal class TrackHandle: ITrackHandle, IDisposable
	{
		private readonly string identifier;
		private readonly IStopwatch timer;

		private IDictionary<string, string> dataStore;
		private readonly TrackHandleReadyEvent finishedEvent;
		
		private bool finished;

		public TrackHandle (string identifier, IDictionary<string, string> dataStore = null, TrackHandleReadyEvent finishedEvent = null)
		{
			this.identifier = identifier;

			this.dataStore = dataStore ?? new Dictionary<string, string> ();
			this.finishedEvent = finishedEvent;

			finished = false;

			timer = Device.PlatformServices.GetStopwatch ();
			Start ();
		}

		public void Start ()
		{
			// Restarting a handle that has already been stopped throws TrackAlreadyFired.
			if (finished) {
				throw new TrackAlreadyFired();
			}
			timer.Restart();
		}

		public void Stop ()
		{
			timer.Stop ();
			Device.Core.SanatizeTrackData (ref dataStore);
			dataStore ["X-Xamarin-Duration"] = timer.ElapsedMilliseconds.ToString ();
			if (finished) {
				throw new TrackAlreadyFired();
			}
			finished = true;
			if (finishedEvent == null) {
				return;
			}
			// Exceptions thrown by event handlers are caught here, so they do not propagate out of
			// Stop.
			try {
				var args = new TrackHandleReadyEventArgs (identifier, dataStore);
				finishedEvent.Invoke (this, args);
			} catch (Exception) {
			}
		}

		public IDictionary<string, string> Data {
			get { return dataStore; }
		}

		public void Dispose ()
		{
			if (!finished) {
				Stop ();
			}
		}
	}
}
