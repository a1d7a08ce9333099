/*
 * Checks reading JSON values by key and filling a keyed table from named arrays. Each array
 * element builds a Row keyed by its cd, and an empty cd gives a null key. RowTable reads both the
 * row and row_ext arrays, and absent keys read as defaults instead of failing.
 */
using Newtonsoft.Json.Linq;
using Xunit;
using Zenbenia.Json;

namespace CA.Tests
{
    // J44: reading JSON data with GJSConvert and GJSTable.
    public class GJSTests
    {
        public enum Kind { A = 1, B = 2, C = 3 }

        public class Row : IGJSTableKey<string>
        {
            public string cd;
            public int hp;
            public Row(JToken tx) { cd = GJSConvert.ToString(tx, "cd"); hp = GJSConvert.ToInt32(tx, "hp"); }
            /// <summary>
            /// An empty cd gives no key, and such a row is left out of the table.
            /// </summary>
            public string tableKey { get { return cd == "" ? null : cd; } }
        }

        public class RowTable : GJSTable<Row, string>
        {
            public override string DEFINE_NODE_NAME() { return "row"; }
            public override string[] DEFINE_NODE_NAMES() { return new[] { "row_ext" }; }
            public override Row CreateRow(JToken tx) { return new Row(tx); }
        }

        [Fact]
        public void ConvertReadsValuesByName()
        {
            JObject jo = JObject.Parse("{\"n\":7,\"s\":\"12\",\"big\":9000000000,\"t\":\"a b c\",\"e\":\"1&3\",\"f\":true,\"k\":\"B\"}");
            Assert.Equal(7, GJSConvert.ToInt32(jo, "n"));
            // A numeric string is parsed, and a missing key gives 0.
            Assert.Equal(12, GJSConvert.ToInt32(jo, "s"));
            Assert.Equal(0, GJSConvert.ToInt32(jo, "missing"));
            Assert.Equal(9000000000L, GJSConvert.ToInt64(jo, "big"));
            Assert.Equal(new[] { "a", "b", "c" }, GJSConvert.ToStringArray(jo, "t"));
            // '&' splits "1&3" into 1 and 3, which map to A and C.
            Assert.Equal(new[] { Kind.A, Kind.C }, GJSConvert.ToEnumArray<Kind>(jo, "e", '&'));
            Assert.True(GJSConvert.ToBoolean(jo, "f"));
            Assert.Equal(Kind.B, GJSConvert.To<Kind>(jo, "k"));

            int v = 5;
            // With false, a missing key returns false and leaves v unchanged.
            Assert.False(GJSConvert.To(ref v, jo, "missing", false));
            Assert.Equal(5, v);
            Assert.True(GJSConvert.To(ref v, jo, "n"));
            Assert.Equal(7, v);
        }

        [Fact]
        public void TableKeysRowsFromEveryNode()
        {
            var table = new RowTable();
            Assert.Null(table.GetRow("a"));
            table.Init(JObject.Parse("{\"row\":[{\"cd\":\"a\",\"hp\":10},{\"hp\":3}],\"row_ext\":[{\"cd\":\"b\",\"hp\":20}]}"));
            Assert.True(table.has_inited);
            // Two of the three rows are kept; the one without cd has no key.
            Assert.Equal(2, table.Count);
            Assert.Equal(20, table.GetRow("b").hp);
            // Index 0 holds b, not a, so positions do not follow the JSON's row-then-row_ext
            // order.
            Assert.Equal("b", table.GetRowAt(0).cd);
            Assert.Null(table.GetRow("zz"));
            // An index past the end gives null, not an exception.
            Assert.Null(table.GetRowAt(5));
        }
    }
}
