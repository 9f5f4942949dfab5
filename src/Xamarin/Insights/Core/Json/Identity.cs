/*
 * Identify payload that pairs a user id with arbitrary key/value data; the dictionary is stored by
 * reference.
 */
using System;
using System.Collections.Generic;
using Xamarin.InsightsCore.Attributes;

namespace Xamarin.InsightsCore.Json
{
	internal class Identity : Envelope
	{
		[JsonFieldType (Insights.CollectionTypes.None)]
		public readonly String Uid;
		[JsonFieldType (Insights.CollectionTypes.None)]
		public readonly IDictionary<string, string> Data;

		public Identity (String uid, IDictionary<string, string> data)
		{
			Uid = uid;
			Data = data;
		}
	}
}
