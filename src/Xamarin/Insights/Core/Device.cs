/*
 * Shared process-wide instances, plus the mutable set of disabled collection categories that the
 * tests reset after changing it.
 */
namespace Xamarin.InsightsCore
{
	internal static class Device
	{
		public static readonly PlatformServices PlatformServices = new PlatformServices ();
		public static readonly Core Core = new Core ();
		public static Insights.CollectionTypes DisabledCollectionTypes = Insights.CollectionTypes.None;
	}
}
