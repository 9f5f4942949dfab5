/*
 * Marker attribute: fields that carry it are left out of the serialized JSON.
 */
using System;

namespace Xamarin.InsightsCore.Attributes
{
	internal class JsonIgnore : Attribute
	{
	}
}
