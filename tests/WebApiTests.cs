/*
 * Drives WebApi through each submit call and through the journal's lifecycle, reading results back
 * as JSON. Each test gets a new WebApi and its own IOWriter.Folder, which Dispose deletes. Blobs
 * saves the journal and then takes it, so its array can be parsed. The CacheApi tests use
 * NextSecond to control whether the journal's creation second has passed; together with the
 * journal's size, this decides whether the journal is closed to disk and replaced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Xamarin;
using Xamarin.InsightsCore;
using Xamarin.InsightsCore.Json;
using Xunit;

namespace Tests
{
	public class WebApiTests : IDisposable
	{
		private readonly WebApi api = new WebApi ("key");

		public WebApiTests ()
		{
			// IOWriter.Folder is static, so each test instance points it at a new temporary
			// folder; this relies on tests not running in parallel.
			IOWriter.Folder = Path.Combine (Path.GetTempPath (), "insights-tests-" + Guid.NewGuid ());
		}

		public void Dispose ()
		{
			if (Directory.Exists (IOWriter.Folder)) {
				Directory.Delete (IOWriter.Folder, true);
			}
		}

		private JsonElement[] Blobs ()
		{
			// Save is awaited first; TakeJournal then hands over the current journal, and its JSON
			// array is returned element by element.
			api.Save ().Wait ();
			return JsonDocument.Parse (api.TakeJournal ().JsonRepresentation).RootElement.EnumerateArray ().ToArray ();
		}

		private static JsonElement Payload (JsonElement blob, string endpoint)
		{
			// Every blob must carry its endpoint and ApiRevision 1, which comes from Envelope's
			// default.
			Assert.Equal (endpoint, blob.GetProperty ("Endpoint").GetString ());
			Assert.Equal (1, blob.GetProperty ("ApiRevision").GetInt32 ());
			return blob.GetProperty ("Payload");
		}

		private static void NextSecond ()
		{
			// Sleeps in 10 ms steps until the Unix second changes, so the next call runs in a
			// later second than any journal created before it.
			int now = Utilities.GetUnixTimestamp ();
			while (Utilities.GetUnixTimestamp () == now) {
				Thread.Sleep (10);
			}
		}

		[Fact]
		public void SubmitDeviceInfoQueuesADeviceBlob ()
		{
			api.SubmitDeviceInfo (new DeviceInfo { Model = "Phone", OSVersion = "1.0", Locale = "en-US" });
			var payload = Payload (Blobs ().Single (), "device");
			Assert.Equal ("Phone", payload.GetProperty ("Model").GetString ());
			Assert.Equal ("en-US", payload.GetProperty ("Locale").GetString ());
		}

		[Fact]
		public void SubmitExceptionQueuesACrashBlobAndWarnsWhenUnhandled ()
		{
			var error = new StringWriter ();
			TextWriter old = Console.Error;
			Console.SetError (error);
			try {
				api.LinkedIdentity = "me";
				// This source is expected to print an "Unhandled exception" line to standard
				// error, so Console.Error is captured here and restored in finally.
				api.SubmitException (new InvalidOperationException ("boom"), Insights.Severity.Critical, "X-Unhandled-Exception");
			} finally {
				Console.SetError (old);
			}
			Assert.Contains ("Unhandled exception: System.InvalidOperationException: boom", error.ToString ());
			var payload = Payload (Blobs ().Single (), "crash");
			Assert.Equal ("me", payload.GetProperty ("Identity").GetString ());
			Assert.Equal ("Critical", payload.GetProperty ("Severity").GetString ());
			Assert.Equal ("X-Unhandled-Exception", payload.GetProperty ("Source").GetString ());
			Assert.Equal ("boom", payload.GetProperty ("Exception").GetProperty ("Message").GetString ());
		}

		[Fact]
		public void SubmitExceptionAndSaveWritesTheDiskImage ()
		{
			// SubmitExceptionAndSave both queues and writes: the file named after JournalName
			// holds a single crash blob.
			api.SubmitExceptionAndSave (new Exception ("boom"), Insights.Severity.Error).Wait ();
			var blob = JsonDocument.Parse (File.ReadAllText (Path.Combine (IOWriter.Folder, api.JournalName))).RootElement.EnumerateArray ().Single ();
			Assert.Equal ("Error", Payload (blob, "crash").GetProperty ("Severity").GetString ());
		}

		[Fact]
		public void SubmitCrashBlobQueuesTheBlob ()
		{
			api.SubmitCrashBlob (new byte [] { 1, 2, 3 }, "minidump");
			var payload = Payload (Blobs ().Single (), "crashblob");
			Assert.Equal ("AQID", payload.GetProperty ("Blob").GetString ());
			Assert.Equal ("minidump", payload.GetProperty ("Type").GetString ());
		}

		[Fact]
		public void SubmitIdentifyInformationQueuesIdentities ()
		{
			api.SubmitIdentifyInformation ("a", "Name", "Ann");
			api.SubmitIdentifyInformation ("b", new Dictionary<string, string> { { "Email", "b@example.com" } });
			// The three-string overload stores its last two arguments as one Data entry, Name
			// mapped to Ann. Sorting by Uid makes the assertions independent of queue order.
			var payloads = Blobs ().Select (blob => Payload (blob, "identity")).OrderBy (p => p.GetProperty ("Uid").GetString ()).ToArray ();
			Assert.Equal ("Ann", payloads [0].GetProperty ("Data").GetProperty ("Name").GetString ());
			Assert.Equal ("b@example.com", payloads [1].GetProperty ("Data").GetProperty ("Email").GetString ());
		}

		[Fact]
		public void FinishedTrackHandleQueuesATrackBlob ()
		{
			api.LinkedIdentity = "me";
			// The empty using block disposes the handle at once, firing the callback that queues
			// the track with the current LinkedIdentity and a duration entry.
			using (new TrackHandle ("Load", new Dictionary<string, string> { { "Screen", "Main" } }, (sender, args) => api.SubmitTrackInformation (args.Uid, args.Table))) {
			}
			var payload = Payload (Blobs ().Single (), "track");
			Assert.Equal ("me", payload.GetProperty ("Identity").GetString ());
			Assert.Equal ("Load", payload.GetProperty ("Identifier").GetString ());
			Assert.Equal ("Main", payload.GetProperty ("Table").GetProperty ("Screen").GetString ());
			Assert.True (payload.GetProperty ("Table").TryGetProperty ("X-Xamarin-Duration", out _));
		}

		[Fact]
		public void SaveWritesTheJournalToAFileNamedAfterIt ()
		{
			api.SubmitCrashBlob (new byte [] { 1 }, "minidump");
			api.Save ().Wait ();
			string path = Path.Combine (IOWriter.Folder, api.JournalName);
			Assert.Equal (api.TakeJournal ().JsonRepresentation, File.ReadAllText (path));
		}

		[Fact]
		public void TakeJournalHandsItOnAndAddBlobsToCacheQueuesAgain ()
		{
			api.SubmitCrashBlob (new byte [] { 1 }, "minidump");
			api.Save ().Wait ();
			string name = api.JournalName;
			Journal taken = api.TakeJournal ();
			Assert.Equal (name, taken.JournalName);
			Assert.Equal (1, taken.Count);
			// After TakeJournal, the WebApi starts a journal with a new name, and blobs passed to
			// AddBlobsToCache are queued in it.
			Assert.NotEqual (name, api.JournalName);

			api.AddBlobsToCache (new [] { new ApiBlob ("crashblob", new CrashBlob ("me", new byte [] { 2 }, "minidump")) });
			Assert.Equal ("Ag==", Payload (Blobs ().Single (), "crashblob").GetProperty ("Blob").GetString ());
		}

		[Fact]
		public void CacheApiRollsABigJournalFromAnEarlierSecond ()
		{
			string name = api.JournalName;
			// 200 KiB of zero bytes makes the journal large. Once the second has changed, the next
			// CacheApi writes the old journal to a file under its name and queues the new blob in
			// a new journal.
			api.CacheApi ("crashblob", 1, new CrashBlob ("me", new byte [200 * 1024], "minidump")).Wait ();
			NextSecond ();
			api.CacheApi ("crashblob", 1, new CrashBlob ("me", new byte [] { 1 }, "minidump")).Wait ();
			Assert.NotEqual (name, api.JournalName);
			var closed = JsonDocument.Parse (File.ReadAllText (Path.Combine (IOWriter.Folder, name))).RootElement;
			Assert.Equal (200 * 1024, Payload (closed.EnumerateArray ().Single (), "crashblob").GetProperty ("Blob").GetBytesFromBase64 ().Length);
			Assert.Equal ("AQ==", Payload (Blobs ().Single (), "crashblob").GetProperty ("Blob").GetString ());
		}

		[Fact]
		public void CacheApiKeepsASmallJournalAndOneFromThisSecond ()
		{
			string name = api.JournalName;
			NextSecond ();
			api.CacheApi ("crashblob", 1, new CrashBlob ("me", new byte [] { 1 }, "minidump")).Wait ();
			api.CacheApi ("crashblob", 1, new CrashBlob ("me", new byte [] { 2 }, "minidump")).Wait ();
			// Two small blobs in a later second leave the same journal in place.
			Assert.Equal (name, api.JournalName);

			NextSecond ();
			var fresh = new WebApi ("key");
			name = fresh.JournalName;
			// A large blob queued in the journal's own creation second does not replace the
			// journal; no folder exists afterwards, so nothing was written to disk.
			fresh.CacheApi ("crashblob", 1, new CrashBlob ("me", new byte [200 * 1024], "minidump")).Wait ();
			fresh.CacheApi ("crashblob", 1, new CrashBlob ("me", new byte [] { 1 }, "minidump")).Wait ();
			Assert.Equal (name, fresh.JournalName);
			Assert.False (Directory.Exists (IOWriter.Folder));
		}
	}
}
