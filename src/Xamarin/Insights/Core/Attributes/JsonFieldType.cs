/*
 * Marks which collection category a field belongs to; fields of a disabled category are dropped
 * from the JSON.
 */
using System;

namespace Xamarin.InsightsCore.Attributes
{
	internal class JsonFieldType : Attribute
	{
		public readonly Insights.CollectionTypes IgnoredType;

		public JsonFieldType (Insights.CollectionTypes ignoredType)
		{
			IgnoredType = ignoredType;
		}
	}
}
