/*
 * Checks TrackHandle timing and its fire-once rule, the cleaning of track data, and
 * Utilities.Delay and GetUnixTimestamp against the real clock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.InsightsCore;
using Xunit;

namespace Tests
{
	public class TrackHandleTests
	{
		[Fact]
		public void DisposeFiresTheFinishedEvent ()
		{
			var table = new Dictionary<string, string> { { "Screen", "Main" } };
			TrackHandleReadyEventArgs fired = null;
			using (new TrackHandle ("Load", table, (sender, args) => fired = args)) {
				Thread.Sleep (20);
			}
			Assert.Equal ("Load", fired.Uid);
			Assert.Equal ("Main", fired.Table ["Screen"]);
			// Sleeping 20 ms but requiring only 15 leaves room for timer granularity. The duration
			// is added to the table given to the callback, while the caller's table keeps its
			// single entry.
			Assert.True (long.Parse (fired.Table ["X-Xamarin-Duration"]) >= 15);
			Assert.Single (table);

			int count = 0;
			using (var handle = new TrackHandle ("Load", table, (sender, args) => count++)) {
				// An explicit Stop followed by disposal still fires the callback only once.
				handle.Stop ();
			}
			Assert.Equal (1, count);
		}

		[Fact]
		public void SanatizeTrackDataDropsNullValuesAndEmptyKeys ()
		{
			IDictionary<string, string> data = new Dictionary<string, string> { { "", "x" }, { "k", null }, { "ok", "1" } };
			Device.Core.SanatizeTrackData (ref data);
			Assert.Equal (new [] { "ok" }, data.Keys);
		}

		[Fact]
		public void StopOrStartAfterStopThrows ()
		{
			var handle = new TrackHandle ("Load");
			handle.Stop ();
			Assert.Throws<TrackAlreadyFired> (() => handle.Stop ());
			Assert.Throws<TrackAlreadyFired> (() => handle.Start ());
		}

		[Fact]
		public void DelayCompletesAndTimestampsAgreeWithTheClock ()
		{
			Assert.True (Utilities.Delay (10).Wait (5000));
			long before = DateTimeOffset.UtcNow.ToUnixTimeSeconds ();
			Assert.InRange (Utilities.GetUnixTimestamp () - before, 0, 1);
		}

		[Fact]
		public void DelayWithATokenOutlivesACollectionAndIsCancelledWithIt ()
		{
			var delay = Utilities.Delay (200, CancellationToken.None);
			// A collection while the 200 ms delay is pending must not stop it from completing.
			GC.Collect ();
			GC.WaitForPendingFinalizers ();
			Assert.True (delay.Wait (5000));

			// An already cancelled token gives a cancelled task, so Wait throws AggregateException
			// long before the 10 s delay ends.
			var cancelled = Utilities.Delay (10000, new CancellationToken (true));
			Assert.Throws<AggregateException> (() => cancelled.Wait (5000));
			Assert.True (cancelled.IsCanceled);
		}
	}
}
