/*
 * Abstracts timing; the concrete Stopwatch takes every member from System.Diagnostics.Stopwatch.
 */
namespace Xamarin.InsightsCore
{
	internal interface IStopwatch
	{
		void Restart ();
		void Stop ();
		long ElapsedMilliseconds { get; }
	}

	internal class Stopwatch : System.Diagnostics.Stopwatch, IStopwatch
	{
	}
}
