/*
 * Checks Serialization's JSON helpers with each Encoder, the plain-text handling of primitives,
 * fallbacks on bad text and the compressed round trip. It then checks that ExportExcelPage writes
 * a collection as a tab-separated download with columns from an enum's attributes. A page whose
 * type argument is no enum is refused.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;
using System.Web;
using Xunit;

namespace Cydedex.Tests
{
    public class SerializationTests
    {
        [DataContract]
        public class Point
        {
            [DataMember] public int X;
            [DataMember] public string Name;
        }

        [Fact]
        public void ToJsonAndFromJsonRoundTripWithEachEncoder()
        {
            var point = new Point { X = 3, Name = "<a b>" };
            // Every Encoder value must round-trip the same object, angle brackets and space
            // included.
            foreach (Encoder encoder in Enum.GetValues(typeof(Encoder)))
            {
                string text = Serialization.ToJson(point, encoder, true);
                Point back = Serialization.FromJson<Point>(text, encoder, true);
                Assert.Equal(3, back.X);
                Assert.Equal("<a b>", back.Name);
            }
            // Members come out sorted by name, Name before X, though X is declared first.
            Assert.Equal("{\"Name\":\"<a b>\",\"X\":3}", Serialization.ToJson(point));
            Assert.Equal("{&quot;Name&quot;:&quot;&lt;a b&gt;&quot;,&quot;X&quot;:3}", Serialization.ToJson(point, Encoder.Html, false));
            // The Url encoder writes lowercase hex escapes and a space as '+'.
            Assert.Equal("%7b%22Name%22%3a%22%3ca+b%3e%22%2c%22X%22%3a3%7d", Serialization.ToJson(point, Encoder.Url, false));
        }

        [Fact]
        public void PrimitivesArePlainTextUnlessAskedForJson()
        {
            Assert.Equal("a b", Serialization.ToJson("a b"));
            // Asking for JSON quotes a string that is otherwise written bare.
            Assert.Equal("\"a b\"", Serialization.ToJson("a b", Encoder.None, true));
            Assert.Equal(2.5, Serialization.FromJson<double>("2.5"));
            Assert.Equal("a b", Serialization.FromJson<string>("\"a b\"", Encoder.None, true));
            Assert.Null(Serialization.ToJson<string>(null));
            Assert.Equal(0, Serialization.FromJson<int>(null));

            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // Under de-DE, where ',' is the decimal separator, the value still round-trips
                // because both sides use invariant text.
                Assert.Equal(2.5, Serialization.FromJson<double>(Serialization.ToJson(2.5)));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void BadTextGivesTheDefaultValueOnError()
        {
            Assert.Equal(-1, Serialization.FromJson("abc", Encoder.None, false, -1));
            Assert.Null(Serialization.FromJson<Point>("{bad", Encoder.None, true));
            // Bad text gives the given fallback, 9 or -1, or null for a class, whichever flag is
            // passed.
            Assert.Equal(9, Serialization.FromJson("{bad", Encoder.None, true, 9));
        }

        [Fact]
        public void SerializeAndCompressRoundTrips()
        {
            var table = new Hashtable { { "a", 1 }, { "b", new[] { "x", "y" } } };
            string text = Serialization.SerializeAndCompress(table, DateTime.Now);
            var back = (Hashtable)Serialization.DecompressAndUnSerialize(text);
            Assert.Equal(1, back["a"]);
            Assert.Equal(new[] { "x", "y" }, back["b"]);
            // Text that is not Base64 fails with FormatException instead of giving null.
            Assert.Throws<FormatException>(() => Serialization.DecompressAndUnSerialize("not base64!"));
        }
    }

    public class ExportExcelPageTests
    {
        public enum Columns
        {
            /// <summary>
            /// HearderTxt gives each column's header text.
            /// </summary>
            [HearderTxt("Order")]
            OrderID,
            [HearderTxt("Maker")]
            Manufacturer,
            [Description("QtyCol")]
            [HearderTxt("Quantity")]
            OrderQty,
            [HearderTxt("Note")]
            Note
        }

        public class OrderRow
        {
            public int OrderID { get; set; }
            public string Manufacturer { get; set; }
            public int OrderQty { get; set; }
            public string Note { get; set; }
        }

        public class OrderRows : CollectionBase
        {
            public void Add(OrderRow row) { List.Add(row); }
        }

        public class OrdersPage : ExportExcelPage<Columns>
        {
            public OrderRows Rows;

            protected override void OnLoad(EventArgs e)
            {
                // Note is passed in the list, and the expected output has no Note column.
                ExcelExport<OrderRows, DataTable>(this, "orders.xls", Rows, null, new ArrayList { "Note" });
            }
        }

        [Fact]
        public void ExportsRowsAsATabSeparatedDownload()
        {
            var context = Web.Request();
            var rows = new OrderRows();
            rows.Add(new OrderRow { OrderID = 10, Manufacturer = "Acme", OrderQty = 2, Note = "first" });
            rows.Add(new OrderRow { OrderID = 11, Manufacturer = "Bolt", OrderQty = 5, Note = "second" });

            new OrdersPage { Rows = rows }.ProcessRequest(context);

            Assert.Equal("application/vnd.ms-excel", context.Response.ContentType);
            Assert.Equal("attachment; filename=orders.xls", context.Response.Headers["Content-disposition"]);
            // Each line starts with a row number under an empty header cell and ends with a tab.
            // The expected Quantity cells are empty, so row 1 reads 1, 10, Acme and then an empty
            // cell.
            Assert.Equal("\tOrder\tMaker\tQuantity\t\r\n1\t10\tAcme\t\t\r\n2\t11\tBolt\t\t\r\n", Web.Output(context));
        }

        public class WrongPage : ExportExcelPage<int>
        {
        }

        [Fact]
        public void APageWhoseTypeIsNoEnumIsRefused()
        {
            // Constructing a page over int throws at once.
            Assert.Throws<InvalidOperationException>(() => new WrongPage());
        }
    }
}
