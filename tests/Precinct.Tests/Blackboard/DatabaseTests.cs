/*
 * Checks that blackboard databases made by a Custodian survive being written to text and read
 * back. Each test builds its own Custodian and rows. It serializes the custodian and its databases
 * as separate strings, then reads them back through a restored custodian or the same one. It then
 * compares values, group order and row identity, including references into another database,
 * whether that database is read first or is missing at the first read.
 */
using System.Collections.Generic;
using HardCore.Blackboard;
using Xunit;

namespace Precinct.Tests.Blackboard {
	public class DatabaseTests {
		[Fact]
		public void DatabaseWithEveryValueTypeAndReferencesRoundTripsThroughRestoredCustodian() {
			var custodian = new Custodian(100);
			Database statics = custodian.NewDatabase();
			Row card1 = statics["cards"].New(); card1["title"] = "one";
			Row card2 = statics["cards"].New(); card2["title"] = "two";
			Database state = custodian.NewDatabase();
			Row first = state["game"].New();
			first["n"] = 2.5f; first["t"] = "text"; first["b"] = true;
			first["d"] = new DateTime(new System.DateTime(2020, 1, 2, 3, 4, 5, 6));
			first["card"] = card2;
			// card2 is added twice, so the group must keep both duplicates and their order: after
			// the round trip it reads as cards[1], cards[0], cards[1].
			var hand = new Group<Row>(); hand.Add(card2); hand.Add(card1); hand.Add(card2);
			first["hand"] = hand;
			var names = new Group<Text>(); names.Add("a"); names.Add("b");
			first["names"] = names;
			first["empty"] = new Group<Row>();
			// These three rows come after first in the table, so after the read rows[0] is first,
			// and rows 1 to 3 carry index 0, 1 and 2.
			for (int i = 0; i < 3; ++i) { state["game"].New()["index"] = i; }
			string staticsText = custodian.Serialize(statics), stateText = custodian.Serialize(state);

			// statics is read before state here, so the card reference in state can resolve to the
			// restored card row, which Assert.Same then checks.
			var restored = Custodian.Deserialize(custodian.Serialize());
			Database statics2 = restored.DeserializeDatabase(staticsText);
			Database state2 = restored.DeserializeDatabase(stateText);

			List<Row> cards = statics2["cards"].Get();
			List<Row> rows = state2["game"].Get();
			Row row = rows[0];
			Assert.Equal(2.5f, (float)row.Get<Number>("n"));
			Assert.Equal("text", (string)row.Get<Text>("t"));
			Assert.True(row.Get<Bool>("b"));
			Assert.True(row.Get<DateTime>("d") == new DateTime(new System.DateTime(2020, 1, 2, 3, 4, 5, 6)));
			Assert.Same(cards[1], row.Get<Row>("card"));
			List<Row> hand2 = row.Get<Group<Row>>("hand");
			Assert.Equal(new[] { cards[1], cards[0], cards[1] }, hand2);
			Assert.Equal(new[] { "a", "b" }, ((List<Text>)row.Get<Group<Text>>("names")).ConvertAll(t => (string)t));
			Assert.Empty((List<Row>)row.Get<Group<Row>>("empty"));
			Assert.Equal(new[] { 0, 1, 2 }, rows.GetRange(1, 3).ConvertAll(r => (int)r.Get<Number>("index")));
			Assert.Equal(first.Spuid, row.Spuid);
		}

		[Fact]
		public void UnresolvedReferenceKeepsItsRowWhenSavedAgain() {
			var custodian = new Custodian(100);
			Database statics = custodian.NewDatabase();
			Row card = statics["cards"].New();
			Database state = custodian.NewDatabase();
			state["game"].New()["card"] = card;
			string custodianText = custodian.Serialize(), staticsText = custodian.Serialize(statics);

			// Read without the database it points into, the reference stays unresolved until it is saved again.
			var partial = Custodian.Deserialize(custodianText);
			// state is read without statics and then written again. Reading statics and that
			// rewritten text into a fresh custodian must still point the reference at the restored
			// card.
			string savedAgain = partial.Serialize(partial.DeserializeDatabase(custodian.Serialize(state)));

			var restored = Custodian.Deserialize(custodianText);
			Row card2 = restored.DeserializeDatabase(staticsText)["cards"].First();
			Assert.Same(card2, restored.DeserializeDatabase(savedAgain)["game"].First().Get<Row>("card"));
		}

		[Fact]
		public void TextsWithLeadingSpaceBackslashAndNewlinesComeBackUnchanged() {
			var custodian = new Custodian(1);
			Database db = custodian.NewDatabase();
			// A leading space, backslashes, LF and CRLF line ends, a backslash before n, and the
			// empty string must each come back exactly, in insertion order.
			string[] texts = { " with a Knife!", "SERVER_SET_USER_INFO\\a\\b", "error\n  at X()\r\n  at Y()\n", "\\n(", "" };
			foreach (string text in texts) { db["t"].New()["v"] = text; }

			List<Row> rows = custodian.DeserializeDatabase(custodian.Serialize(db))["t"].Get();

			Assert.Equal(texts, rows.ConvertAll(r => (string)r.Get<Text>("v")));
		}

		[Fact]
		public void MissingOrOtherTypeEntryReadsNullAndSettingNullRemoves() {
			Row row = new Custodian(1).NewDatabase()["t"].New();
			row["n"] = 1;
			// row["n"] = 1 stores a Number, so asking for Text or a group under that key gives
			// null instead of throwing.
			Assert.Null(row.Get<Text>("n"));
			Assert.Null(row.Get<Group<Row>>("n"));
			Assert.Null(row.Get<Number>("missing"));
			row["n"] = null;
			Assert.Null(row.Get("n"));
		}

		[Fact]
		public void MalformedNestedFieldFailsTheReadInsteadOfReadingNull() {
			var custodian = new Custodian(100);
			Database db = custodian.NewDatabase();
			db["t"].New()["n"] = 1;
			string text = custodian.Serialize(db);
			// The row's Spuid is written after S(SU). Replacing that number with x must make the
			// read throw rather than leave the field null.
			string spuid = "S(SU)" + db["t"].First().Spuid.ToString();
			Assert.Contains(spuid, text);

			Assert.ThrowsAny<System.Exception>(() => custodian.DeserializeDatabase(text.Replace(spuid, "S(SU)x")));
		}
	}
}
