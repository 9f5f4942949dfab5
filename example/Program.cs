/*
 * Runs the library once from start to finish. It builds a WebApi and queues device, identity,
 * timed track, exception and crash-blob records into its journal, then saves the journal and
 * prints the JSON file written under IOWriter.Folder. LinkedIdentity is set after identifying, so
 * the records queued later carry that identity.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Xamarin;
using Xamarin.InsightsCore;
using Xamarin.InsightsCore.Json;

namespace Example
{
	static class Program
	{
		static void Main ()
		{
			var api = new WebApi ("example-api-key");
			api.SubmitDeviceInfo (new DeviceInfo {
				Model = Environment.MachineName,
				OSVersion = Environment.OSVersion.ToString (),
				Locale = CultureInfo.CurrentCulture.Name
			});

			api.SubmitIdentifyInformation ("user@example.com", "Name", "Example User");
			api.LinkedIdentity = "user@example.com";

			var table = new Dictionary<string, string> { { "Screen", "Main" } };
			// Disposing the handle fires the callback, which passes the handle's Uid and its timed
			// table to SubmitTrackInformation.
			using (new TrackHandle ("LoadMainScreen", table, (sender, args) => api.SubmitTrackInformation (args.Uid, args.Table))) {
				Utilities.Sleep (20);
			}

			try {
				throw new InvalidOperationException ("Something went wrong");
			} catch (Exception e) {
				api.SubmitException (e, Insights.Severity.Error, "Example");
			}
			api.SubmitCrashBlob (new byte[] { 1, 2, 3, 4 }, "minidump");

			api.Save ().Wait ();
			string path = Path.Combine (IOWriter.Folder, api.JournalName);
			Console.WriteLine ("Disk image: " + path);
			Console.WriteLine (File.ReadAllText (path));
		}
	}
}
