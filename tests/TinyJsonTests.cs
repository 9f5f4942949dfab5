using System.Collections.Generic;
using Xamarin.InsightsCore;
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

		[Fact]
		public void SerializesAnObject ()
		{
			Assert.Equal ("{\"Number\": 7,\"Ratio\": 1.5,\"Text\": \"say \\\"hi\\\"\\n\",\"Level\": \"Error\",\"Bytes\": \"AQID\","
				+ "\"List\": [1,2],\"Map\": {\"on\": true},\"getType\": \"Tests.TinyJsonTests+Sample\"}", TinyJson.Serialize (new Sample ()));
		}
	}
}
