/*
 * Payload for a raw crash file: the identity, the bytes and a type label. The tests show the bytes
 * serialize as Base64 text.
 */
using System;
using Xamarin.InsightsCore.Attributes;

namespace Xamarin.InsightsCore.Json
{
	internal class CrashBlob : Envelope
	{
		[JsonFieldType (Insights.CollectionTypes.None)]
		public readonly String Identity;
		[JsonFieldType (Insights.CollectionTypes.None)]
		public readonly Byte[] Blob;
		[JsonFieldType (Insights.CollectionTypes.None)]
		public readonly String Type;

		public CrashBlob (String identity, Byte[] blob, String type)
		{
			Identity = identity;
			Blob = blob;
			Type = type;
		}
	}
}
