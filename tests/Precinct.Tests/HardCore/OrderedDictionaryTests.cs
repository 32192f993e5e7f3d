using System.Linq;
using HardCore.Collections.Generic;
using Xunit;

namespace Precinct.Tests.HardCore {
	public class OrderedDictionaryTests {
		[Fact]
		public void KeepsInsertionOrderThroughAddRemoveAndReinsert() {
			var d = new OrderedDictionary<string, int>();
			d.Add("c", 3);
			d.Add("a", 1);
			d.Add("b", 2);
			Assert.True(d.Remove("a"));
			Assert.False(d.Remove("a"));
			d["d"] = 4;   // a new key goes to the end
			d["c"] = 3;   // an equal value keeps its place
			d["b"] = 20;  // a changed value moves to the end
			Assert.Equal(new[] { "c", "d", "b" }, d.Keys.ToArray());
			Assert.Equal(new[] { 3, 4, 20 }, d.Values.ToArray());
			for(int i = 0; i < d.Count; ++i) {
				Assert.Equal(d[d.Keys.ElementAt(i)], d[i]);
			}
			Assert.Equal(new[] { "c", "d", "b" }, d.Select(kv => kv.Key).ToArray());
			Assert.Throws<System.ArgumentException>(() => { d.Add("c", 5); });
			Assert.Equal(3, d.Count);
		}
	}
}
