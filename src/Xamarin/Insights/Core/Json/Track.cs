/*
 * Track payload: the linked identity, the event identifier and its string table.
 */
using System;
using System.Collections.Generic;
using Xamarin.InsightsCore.Attributes;

namespace Xamarin.InsightsCore.Json
{
	internal class Track : Envelope
	{
		[JsonFieldType (Insights.CollectionTypes.None)]
		public readonly String Identity;
		[JsonFieldType (Insights.CollectionTypes.None)]
		public readonly String Identifier;
		[JsonFieldType (Insights.CollectionTypes.None)]
		public readonly IDictionary<string, string> Table;

		/// <summary>
		/// The trackIdentifier parameter is stored in the Identifier field, which is the JSON key
		/// the tests read.
		/// </summary>
		public Track (String identity, String trackIdentifier, IDictionary<string, string> table)
		{
			Identity = identity;
			Identifier = trackIdentifier;
			Table = table;
		}
	}
}
