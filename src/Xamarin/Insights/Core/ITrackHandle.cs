/*
 * Contract for a timed event that can be started and stopped and carries data, plus the delegate
 * type for its ready callback.
 */
using System.Collections.Generic;

namespace Xamarin.InsightsCore
{
	public interface ITrackHandle
	{
		void Start ();
		void Stop ();
		IDictionary<string, string> Data { get; }
	}

	internal delegate void TrackHandleReadyEvent (object sender, TrackHandleReadyEventArgs args);
}
