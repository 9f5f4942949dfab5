/*
 * Base for every payload; ApiBlob copies ApiRevision, but the payload's own JSON leaves it out.
 */
using System;
using Xamarin.InsightsCore.Attributes;

namespace Xamarin.InsightsCore.Json
{
	internal abstract class Envelope
	{
		[JsonIgnore]
		public readonly Int32 ApiRevision = 1;
	}
}
