/*
 * Pins the serializer's JSON format: member order, encoding of numbers, strings, enums, bytes,
 * lists and dictionaries, the trailing getType entry, escaping, the recursion cut-off, indenting,
 * disabled categories and the reduced form of Java exceptions. Parallel test runs are switched off
 * because tests change static state such as Device.DisabledCollectionTypes and IOWriter.Folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xamarin.InsightsCore;
using Xamarin.InsightsCore.Json;
using Xamarin.InsightsCore.Attributes;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Tests
{
	public class TinyJsonTests
	{
		public class Sample
		{
			public int Number = 7;
			public double Ratio = 1.5;
			public string Text = "say \"hi\"\n";
			public Xamarin.Insights.Severity Level = Xamarin.Insights.Severity.Error;
			public byte[] Bytes = { 1, 2, 3 };
			public List<int> List = new List<int> { 1, 2 };
			public Dictionary<string, bool> Map = new Dictionary<string, bool> { { "on", true } };
			[JsonIgnore]
			public string Hidden = "x";
		}

		public class Node
		{
			public object Child;
		}

		public class Faulty
		{
			public int First { get { return 1; } }
			public int Broken { get { throw new InvalidOperationException (); } }
			public int Last { get { return 3; } }
		}

		[Fact]
		public void SerializesAnObject ()
		{
			// Members appear in declaration order as "name": value, with no space after commas.
			// Enums are written by name, bytes 1,2,3 become AQID, the JsonIgnore field is absent,
			// and a final getType holds the nested type's full name.
			Assert.Equal ("{\"Number\": 7,\"Ratio\": 1.5,\"Text\": \"say \\\"hi\\\"\\n\",\"Level\": \"Error\",\"Bytes\": \"AQID\","
				+ "\"List\": [1,2],\"Map\": {\"on\": true},\"getType\": \"Tests.TinyJsonTests+Sample\"}", TinyJson.Serialize (new Sample ()));
			Assert.Equal ("[2.5,7,-3]", TinyJson.Serialize (new object [] { 2.5m, (byte) 7, (short) -3 }));
			// A property whose getter throws is skipped, and serialization goes on with the next
			// member.
			Assert.Equal ("{\"First\": 1,\"Last\": 3,\"getType\": \"Tests.TinyJsonTests+Faulty\"}", TinyJson.Serialize (new Faulty ()));
		}

		[Fact]
		public void EscapeAndUnescapeRoundTrip ()
		{
			const string text = "a\n\r\"\b\f\t\\";
			var builder = new StringBuilder ();
			TinyJson.Escape (ref builder, text);
			Assert.Equal ("a\\n\\r\\\"\\b\\f\\t\\\\", builder.ToString ());
			Assert.Equal (text, TinyJson.Unescape (builder.ToString ()));

			builder.Clear ();
			// A non-string key is written in its plain text form, unquoted.
			TinyJson.EscapeKey (ref builder, 42L);
			Assert.Equal ("42", builder.ToString ());
		}

		[Fact]
		public void MaxRecursionStopsWithAQuotedMarker ()
		{
			// With a maximum depth of 1, the nested object is replaced by the quoted marker
			// string.
			Assert.Equal ("{\"Child\": \"X-Xamarin-MaxRecursionLevelReached\",\"getType\": \"Tests.TinyJsonTests+Node\"}",
				TinyJson.Serialize (new Node { Child = new Node () }, 1));
			// Depth 2 with three nested lists: the outer two are written and the innermost becomes
			// the marker.
			Assert.Equal ("[[\"X-Xamarin-MaxRecursionLevelReached\"]]",
				TinyJson.Serialize (new List<object> { new List<object> { new List<int> { 1 } } }, 2));
			var inner = new Dictionary<string, object> { { "c", 1 } };
			var outer = new Dictionary<string, object> { { "a", new Dictionary<string, object> { { "b", inner } } } };
			// Dictionaries count toward depth in the same way: the value under b, at the third
			// level, becomes the marker.
			Assert.Equal ("{\"a\": {\"b\": \"X-Xamarin-MaxRecursionLevelReached\"}}", TinyJson.Serialize (outer, 2));
			var cycle = new Node ();
			cycle.Child = new Node { Child = cycle };
			// A reference cycle with no explicit limit still stops at the default depth and yields
			// parseable JSON that contains the marker.
			Assert.Contains (TinyJson.MaxRecursionLevelReached, JsonNode.Parse (TinyJson.Serialize (cycle)).ToJsonString ());
		}

		[Fact]
		public void IndentGivesTheSameJson ()
		{
			string indented = TinyJson.Serialize (new Sample (), 0, TinyJson.JsonOptions.Indent);
			Assert.Contains ("\n", indented);
			Assert.True (JsonNode.DeepEquals (JsonNode.Parse (TinyJson.Serialize (new Sample ())), JsonNode.Parse (indented)));
		}

		[Fact]
		public void DisabledCollectionTypesDropOnlyTheirFields ()
		{
			var track = new ApiBlob ("track", new Track ("me", "ev", new Dictionary<string, string> { { "k", "v" } }));
			string whole = TinyJson.Serialize (track);
			// Changes shared static state, which the finally block restores to None for the other
			// tests.
			Device.DisabledCollectionTypes = Xamarin.Insights.CollectionTypes.HardwareInfo;
			try {
				var device = JsonNode.Parse (new DeviceInfo { Model = "m", OSVersion = "os", Locale = "en" }.ToString ());
				Assert.Null (device ["Model"]);
				Assert.Equal ("en", (string) device ["Locale"]);
				// Every ApiBlob and Track field is tagged None, so the track JSON stays unchanged.
				Assert.Equal (whole, TinyJson.Serialize (track));
			} finally {
				Device.DisabledCollectionTypes = Xamarin.Insights.CollectionTypes.None;
			}
		}

		[Fact]
		public void JavaExceptionsKeepOnlyMessageStackTraceAndInnerException ()
		{
			// Serializing a Java.Lang.Throwable keeps only InnerException, Message, StackTrace and
			// getType, compared in ordinal order.
			var json = JsonDocument.Parse (TinyJson.Serialize (new Java.Lang.Throwable ("boom"))).RootElement;
			Assert.Equal (new [] { "InnerException", "Message", "StackTrace", "getType" },
				json.EnumerateObject ().Select (p => p.Name).OrderBy (n => n, StringComparer.Ordinal));
			Assert.Equal ("boom", json.GetProperty ("Message").GetString ());
		}
	}
}

namespace Java.Lang
{
	public class Throwable : Exception
	{
		public Throwable (string message) : base (message)
		{
		}
	}
}
