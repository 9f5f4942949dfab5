/*
 * Public enums: report severity, and flag categories of collected data that can be disabled
 * together.
 */
using System;

namespace Xamarin
{
	public static class Insights
	{
		public enum Severity
		{
			Warning,
			Error,
			Critical
		}

		[Flags]
		public enum CollectionTypes
		{
			None = 0,
			HardwareInfo = 1,
			Locale = 2
		}
	}
}
