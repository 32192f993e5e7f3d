/*
 * Checks table filters, deletion while iterating, and that new Spuids stay distinct across seeds
 * and custodian restores.
 */
using System.Collections.Generic;
using HardCore.Blackboard;
using Xunit;

namespace Precinct.Tests.Blackboard {
	public class QueryTests {
		[Fact]
		public void PruningOldRowsWhileIteratingGetKeepsAscendingOrder() {
			Table events = new Custodian(100).NewDatabase()["events"];
			for (int i = 0; i < 6; ++i) { Row ev = events.New(); ev["index"] = i; ev["data"] = i % 2 == 0 ? "even" : "odd"; }

			// Rows with index 0 and 1 are deleted while looping over the Get result. The other
			// four keep ascending order, and deleting null leaves the table as it was.
			foreach (Row row in events.Where("index", Value.LessThan(2)).Get()) { events.Delete(row); }
			events.Delete(null);

			Assert.Equal(new[] { 2, 3, 4, 5 }, events.Get().ConvertAll(r => (int)r.Get<Number>("index")));
			Assert.Equal(4, events.Count);
			Assert.Equal(4, (int)events.Where("data", "even").Where("index", Value.GreaterThan(2)).First().Get<Number>("index"));
			Assert.Null(events.Where("index", 0).First());
		}

		[Fact]
		public void SpuidsNeverRepeatAcrossSeedsAndCustodianRestore() {
			var seen = new HashSet<uint>();
			// Each seed gives three Spuids before its restore and three after, so 18 values in all
			// must be distinct, and none may equal Spuid.Null.
			foreach (uint seed in new uint[] { 1, 100, 107 }) {
				var custodian = new Custodian(seed);
				Database db = custodian.NewDatabase();
				Table table = db["t"];
				for (int i = 0; i < 3; ++i) { Assert.True(seen.Add(table.New().Spuid.Value)); }
				var restored = Custodian.Deserialize(custodian.Serialize());
				Table table2 = restored.DeserializeDatabase(custodian.Serialize(db))["t"];
				for (int i = 0; i < 3; ++i) { Assert.True(seen.Add(table2.New().Spuid.Value)); }
			}
			Assert.DoesNotContain(Spuid.Null.Value, seen);
		}
	}
}
