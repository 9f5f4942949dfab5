/*
 * Queues telemetry payloads into an in-memory Journal and writes it to disk on request. Each
 * Submit method wraps its data in an envelope and calls CacheApi, which enqueues an ApiBlob on a
 * background task under journalLock. When the current journal is large enough, CacheApi replaces
 * it with a fresh one. Save waits until no CacheApi work is pending and then writes the journal
 * image. TakeJournal swaps in an empty journal and returns the old one.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections;
using Xamarin.InsightsCore.Json;
using System.Runtime.Serialization.Json;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Xamarin.InsightsCore
{
	class JournalDidNotFlush : Exception {
		public JournalDidNotFlush (String message, Exception exception) : base (message, exception)
		{
		}
	}
	class WebApi
	{
		private readonly String apiKey;
		internal string JournalName { 
			get { return journal.JournalName; }
		}
		private readonly object journalLock = new object();
		public string LinkedIdentity = "";
		public WebApi (String ApiKey)
		{
			apiKey = ApiKey;
			journal = new Journal (apiKey);
		}
		/// <summary>
		/// The swap happens under journalLock, so each concurrent CacheApi enqueue lands in exactly
		/// one of the two journals.
		/// </summary>
		public Journal TakeJournal ()
		{
			Journal oldJournal;
			lock(journalLock)
			{
				oldJournal = journal;
				journal = new Journal(apiKey);
			}

			return oldJournal;
		}
		public void AddBlobsToCache (IEnumerable<ApiBlob> blobs)
		{
			foreach(var blob in blobs)
			{
				journal.Enqueue(blob);
			}
		}

		public void SubmitDeviceInfo (DeviceInfo deviceInfo)
		{
			Device.PlatformServices.LogDebug(deviceInfo.ToString());
            CacheApi("device", deviceInfo.ApiRevision, deviceInfo);
		}
		public void SubmitException (Exception exception, Insights.Severity warningLevel, String Source = "")
		{
			// Unhandled exceptions are also logged as warnings before being cached.
			if (Source == "X-Unhandled-Exception") {
				Device.PlatformServices.LogWarning("Unhandled exception: " + exception.ToString());
			}
			RawException rawException = RawException.GetRawException (LinkedIdentity, exception, warningLevel);
			rawException.Source = Source;
			CacheApi ("crash", rawException.ApiRevision, rawException);
		}
		public Task SubmitExceptionAndSave (Exception exception, Insights.Severity warningLevel, String Source = "")
		{
			if (Source == "X-Unhandled-Exception") {
				Device.PlatformServices.LogWarning("Unhandled exception: " + exception.ToString());
			}
			RawException rawException = RawException.GetRawException (LinkedIdentity, exception, warningLevel);
			rawException.Source = Source;
			// Save starts only after the crash blob is enqueued, and Unwrap turns the nested task
			// into one that completes when the disk write does.
			return CacheApi ("crash", rawException.ApiRevision, rawException)
				.ContinueWith(task => Save()).Unwrap ();
		}
		public void SubmitCrashBlob(byte[] blob, string type)
		{
			CrashBlob crashBlob = new CrashBlob (LinkedIdentity, blob, type);
			CacheApi ("crashblob", crashBlob.ApiRevision, crashBlob);
		}

		public void SubmitIdentifyInformation (String uid, String key, String value)
		{
			SubmitIdentifyInformation(uid, new Dictionary<string, string> () {
				{ key, value }
			});
		}
		public void SubmitIdentifyInformation (String uid, IDictionary<string, string> data)
		{
			Identity identifiable = new Identity(uid, data);
			CacheApi ("identity", identifiable.ApiRevision, identifiable);
		}

		public void SubmitTrackInformation (string trackIdentifier, IDictionary<string, String> trackTable)
		{
			Xamarin.InsightsCore.Json.Track track = new Xamarin.InsightsCore.Json.Track(LinkedIdentity, trackIdentifier, trackTable);
			CacheApi ("track", track.ApiRevision, track);
		}

		/// <summary>
		/// Counts CacheApi calls whose blob is not yet enqueued; Save spins until this reaches
		/// zero.
		/// </summary>
		private volatile Int32 queuedBlobs = 0;
		private Journal journal;
		public Task Save ()
		{
			return new TaskFactory().StartNew( () => {
				// Spin lock while we are queueing blobs to the journal.
				while(queuedBlobs > 0);
				lock(journalLock) {
					IOWriter.WriteDiskImage(journal.JournalName, journal.JsonRepresentation);
				}
			});
		}
		public Task CacheApi (String endpoint, Int32 apiRevision, Envelope payload)
		{
			// The counter rises before the task is scheduled, so a Save started right after this
			// call still waits for this blob.
			Interlocked.Increment(ref queuedBlobs);
			return Task.Factory.StartNew ( () => {
				lock(journalLock) {
					// A journal is closed and replaced only when it holds at least one blob, is at
					// least 256*1024 = 262144 bytes and was not stamped in the current second.
					if(journal.Timestamp != Utilities.GetUnixTimestamp() && journal.Count > 0 && journal.ApproximateJournalSizeInBytes >= 256*1024)
					{
						journal.Close();
						journal = new Journal(apiKey);
					}
					ApiBlob blob = new ApiBlob(endpoint, payload);
					journal.Enqueue(blob);
					Interlocked.Decrement(ref queuedBlobs);
				}
			});
		}
	}
}
