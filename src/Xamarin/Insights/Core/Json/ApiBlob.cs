/*
 * Wraps one payload with its endpoint name and the payload's API revision; this is the unit a
 * journal stores.
 */
using System;
using Xamarin.InsightsCore.Attributes;

namespace Xamarin.InsightsCore.Json
{
	internal class ApiBlob
	{
		[JsonFieldType (Insights.CollectionTypes.None)]
		public readonly String Endpoint;
		[JsonFieldType (Insights.CollectionTypes.None)]
		public readonly Int32 ApiRevision;
		[JsonFieldType (Insights.CollectionTypes.None)]
		public readonly Envelope Payload;
		[JsonIgnore]
		public readonly int ApproximateSizeInBytes;

		public ApiBlob (String endpoint, Envelope payload)
		{
			Endpoint = endpoint;
			ApiRevision = payload.ApiRevision;
			Payload = payload;
			// Computed last, so Endpoint and Payload are already set; JsonIgnore keeps this field
			// out of the measured text.
			ApproximateSizeInBytes = TinyJson.Serialize (this).Length;
		}
	}
}
