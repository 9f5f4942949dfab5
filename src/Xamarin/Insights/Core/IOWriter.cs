/*
 * Writes journal text to a named file under Folder, creating the folder first; the tests reassign
 * Folder to keep their output apart.
 */
using System.IO;

namespace Xamarin.InsightsCore
{
	internal static class IOWriter
	{
		public static string Folder = Path.Combine (Path.GetTempPath (), "Xamarin.Insights");

		public static void WriteDiskImage (string name, string contents)
		{
			Directory.CreateDirectory (Folder);
			File.WriteAllText (Path.Combine (Folder, name), contents);
		}
	}
}
