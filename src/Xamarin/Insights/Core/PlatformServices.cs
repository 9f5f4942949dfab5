/*
 * Small platform hooks: a new stopwatch on each call, the current UTC time in Unix milliseconds,
 * debug output to Debug listeners, and warnings to standard error.
 */
using System;

namespace Xamarin.InsightsCore
{
	internal class PlatformServices
	{
		public IStopwatch GetStopwatch ()
		{
			return new Stopwatch ();
		}

		public long GetMilliSecondsSinceEpoch ()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds ();
		}

		public void LogDebug (string message)
		{
			System.Diagnostics.Debug.WriteLine (message);
		}

		public void LogWarning (string message)
		{
			Console.Error.WriteLine (message);
		}
	}
}
