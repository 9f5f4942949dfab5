/*
 * Exception report payload that carries the identity, severity, a source label and the exception
 * object itself.
 */
using System;
using Xamarin.InsightsCore.Attributes;

namespace Xamarin.InsightsCore.Json
{
	internal class RawException : Envelope
	{
		[JsonFieldType (Insights.CollectionTypes.None)]
		public String Identity;
		[JsonFieldType (Insights.CollectionTypes.None)]
		public Insights.Severity Severity;
		[JsonFieldType (Insights.CollectionTypes.None)]
		public String Source;
		[JsonFieldType (Insights.CollectionTypes.None)]
		public Exception Exception;

		/// <summary>
		/// Source is left null here and must be assigned separately if it is wanted.
		/// </summary>
		public static RawException GetRawException (String identity, Exception exception, Insights.Severity severity)
		{
			return new RawException {
				Identity = identity,
				Severity = severity,
				Exception = exception
			};
		}
	}
}
