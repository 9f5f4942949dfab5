/*
 * Replaces track data, through the ref argument, with a new dictionary that has no null or empty
 * keys and no null values; the dictionary passed in is not modified.
 */
using System;
using System.Collections.Generic;

namespace Xamarin.InsightsCore
{
	internal class Core
	{
		public void SanatizeTrackData (ref IDictionary<string, string> data)
		{
			var sanitized = new Dictionary<string, string> ();
			foreach (KeyValuePair<string, string> pair in data) {
				if (String.IsNullOrEmpty (pair.Key) || pair.Value == null) {
					continue;
				}
				sanitized [pair.Key] = pair.Value;
			}
			data = sanitized;
		}
	}
}
