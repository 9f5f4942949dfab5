/*
 * Device description payload whose ToString returns its JSON; Model and Locale are tagged, so
 * disabling HardwareInfo or Locale removes them from that JSON.
 */
using System;
using Xamarin.InsightsCore.Attributes;

namespace Xamarin.InsightsCore.Json
{
	internal class DeviceInfo : Envelope
	{
		[JsonFieldType (Insights.CollectionTypes.HardwareInfo)]
		public String Model;
		[JsonFieldType (Insights.CollectionTypes.None)]
		public String OSVersion;
		[JsonFieldType (Insights.CollectionTypes.Locale)]
		public String Locale;

		public override string ToString ()
		{
			return TinyJson.Serialize (this);
		}
	}
}
