/*
 * Collects ApiBlob records in memory under a name built from the API key, the creation time in
 * Unix seconds and a new GUID, and keeps a running size estimate. Close writes the whole list as
 * one JSON array to a file with that name.
 */
using System;
using System.Collections.Generic;
using Xamarin.InsightsCore.Json;

namespace Xamarin.InsightsCore
{
	internal class Journal
	{
		private readonly List<ApiBlob> blobs = new List<ApiBlob> ();
		public readonly string JournalName;
		public readonly int Timestamp;

		public Journal (string apiKey)
		{
			Timestamp = Utilities.GetUnixTimestamp ();
			JournalName = apiKey + "-" + Timestamp + "-" + Guid.NewGuid ();
		}

		public int Count {
			get { return blobs.Count; }
		}

		public int ApproximateJournalSizeInBytes { get; private set; }

		public string JsonRepresentation {
			get { return TinyJson.Serialize (blobs); }
		}

		public void Enqueue (ApiBlob blob)
		{
			blobs.Add (blob);
			ApproximateJournalSizeInBytes += blob.ApproximateSizeInBytes;
		}

		public void Close ()
		{
			IOWriter.WriteDiskImage (JournalName, JsonRepresentation);
		}
	}
}
