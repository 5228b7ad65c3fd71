/*
 * Tests the read side of a context against the shared Product and Ticket tables. It covers single
 * and list lookups, Ignore and Concern to leave out or pick columns, paged lists with totals,
 * aggregates, raw SQL, combined conditions, and how condition values reach the SQL. A property
 * that is not loaded keeps its default, so a skipped Stock reads 0 and a skipped Name null.
 * Culture-dependent tests restore CurrentCulture in finally.
 */
using System.Globalization;
using System.Linq.Expressions;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Expressions;
using Xunit;

namespace TorvaLin.Sql.Tests
{
    public class ReadTests
    {
        [Fact]
        public void FindAndFindListLoadTheChosenRowsAndProperties()
        {
            var ctx = Db.Open(Tables.Product);
            Assert.Equal(5, ctx.Find<Product>(x => x.Name == "pen").Stock);
            Assert.Null(ctx.Find<Product>(x => x.Name == "none"));
            Assert.Equal(3, ctx.FindList<Product>().Count);
            Assert.Equal(new[] { "pad", "pen" }, ctx.FindList<Product>(x => x.Stock > 0).Select(x => x.Name).OrderBy(x => x));

            // Ignore leaves Name unloaded while the other columns still load; the stocks 5 + 0 + 9
            // sum to 14.
            var ignored = ctx.FindList(new Ignore<Product>(x => x.Name));
            Assert.All(ignored, x => Assert.Null(x.Name));
            Assert.Equal(14, ignored.Sum(x => x.Stock));
            var concerned = ctx.FindList(new Concern<Product>(x => x.Name));
            Assert.All(concerned, x => Assert.Equal((0, 0m), (x.Stock, x.Price)));
            Assert.Equal(new[] { "ink", "pad", "pen" }, concerned.Select(x => x.Name).OrderBy(x => x));

            // A condition and a column choice combine: pen loads without Stock, and ink loads with
            // Price only.
            var pen = Assert.Single(ctx.FindList(x => x.Name == "pen", new Ignore<Product>(x => x.Stock)));
            Assert.Equal((0, 1.5m), (pen.Stock, pen.Price));
            var ink = Assert.Single(ctx.FindList(x => x.Name == "ink", new Concern<Product>(x => x.Price)));
            Assert.Equal((null, 7.25m), (ink.Name, ink.Price));
        }

        [Fact]
        public void PagedFindListGivesThePageInOrderAndTheTotal()
        {
            var ctx = Db.Open(Tables.Product);
            var all = new List<Expression<Func<Product, bool>>> { x => x.Price > 0 };
            var byName = new OrderExp<Product>(x => x.Name, true);

            // Page 2 of size 2 by name ascending: the names sort ink, pad, pen, so page 2 holds
            // only pen, while total counts all 3 matches.
            var page = ctx.FindList(all, byName, 2, 2, out int total);
            Assert.Equal(3, total);
            Assert.Equal(new[] { "pen" }, page.Select(x => x.Name));
            // Stock descending puts pad (9) and pen (5) on page 1, and Price is ignored, so it
            // reads 0.
            page = ctx.FindList(all, new OrderExp<Product>(x => x.Stock, false), new Ignore<Product>(x => x.Price), 1, 2, out total);
            Assert.Equal(new[] { ("pad", 0m), ("pen", 0m) }, page.Select(x => (x.Name, x.Price)));
            page = ctx.FindList(all, byName, new Concern<Product>(x => x.Name), 1, 1, out total);
            Assert.Equal(("ink", 0), (Assert.Single(page).Name, page[0].Stock));

            page = ctx.FindList(new List<Expression<Func<Product, bool>>>(), byName, 1, 2, out total);
            Assert.Equal(new[] { "ink", "pad" }, page.Select(x => x.Name));

            var none = ctx.FindList(new List<Expression<Func<Product, bool>>> { x => x.Stock > 100 }, byName, 1, 2, out total);
            Assert.Equal(0, total);
            Assert.Empty(none);
        }

        [Fact]
        public void AggregatesCountSumAndCompare()
        {
            var ctx = Db.Open(Tables.Ticket);
            // Ticket holds t1 with ranks 3, 1, 3 and t2 with 3, so Sum gives 10 overall and 7 for
            // t1.
            Assert.Equal(4, ctx.Count<Ticket>());
            Assert.Equal(3, ctx.Count<Ticket>(x => x.Tenant == "t1"));
            Assert.Equal(2, ctx.Count(new List<Expression<Func<Ticket, bool>>> { x => x.Tenant == "t1", x => x.Rank == 3 }));
            Assert.Equal(1, ctx.Count("Select Count(*) From Ticket Where `Rank` = 1"));
            Assert.Equal(10m, ctx.Sum<Ticket>(x => x.Rank));
            Assert.Equal(7m, ctx.Sum<Ticket>(x => x.Rank, x => x.Tenant == "t1"));
            Assert.Equal(3m, ctx.Sum("Select Sum(`Rank`) From Ticket Where Tenant = 't2'"));
            // Sum over no rows gives null rather than 0.
            Assert.Null(ctx.Sum<Ticket>(x => x.Rank, x => x.Tenant == "t3"));
            Assert.Equal(("3", "1"), (ctx.Max<Ticket>(x => x.Rank), ctx.Min<Ticket>(x => x.Rank)));
            // Max under Rank < 3 sees only the rank 1 row, and Min for t2 sees only its rank 3
            // row; both come back as strings.
            Assert.Equal(("1", "3"), (ctx.Max<Ticket>(x => x.Rank, x => x.Rank < 3), ctx.Min<Ticket>(x => x.Rank, x => x.Tenant == "t2")));
            Assert.True(ctx.Exists<Ticket>(x => x.Tenant == "t2"));
            Assert.False(ctx.Exists<Ticket>(x => x.Tenant == "t3"));
            Assert.True(ctx.Exists("Select 1 From Ticket Where Tenant = 't1' Limit 1"));
            Assert.False(ctx.Exists("Select 1 From Ticket Where Tenant = 't3'"));
            Assert.Equal(new[] { "t1", "t2" }, ctx.Distinct<Ticket>(x => x.Tenant).Select(x => x.Tenant).OrderBy(x => x));
            Assert.Equal(new[] { 1, 3 }, ctx.Distinct<Ticket>(x => x.Rank, x => x.Tenant == "t1").Select(x => x.Rank).OrderBy(x => x));
            // Only values occurring more than once are listed: t1 has three rows and t2 one, so
            // only t1 comes back, with Count as a long. Under Rank = 1 no value repeats.
            var repeated = Assert.Single(ctx.Multiplicity<Ticket>(x => x.Tenant));
            Assert.Equal(("t1", 3L), ((string)repeated.FieldValue, repeated.Count));
            Assert.Empty(ctx.Multiplicity<Ticket>(x => x.Tenant, x => x.Rank == 1));
        }

        [Fact]
        public void RawSqlReadsRowsAndRunsStatementsAllOrNone()
        {
            var ctx = Db.Open(Tables.Ticket);
            var table = ctx.GetRows("Select Tenant, `Rank` From Ticket Where `Rank` = 1");
            Assert.Equal(("t1", 1), ((string)table.Rows[0]["Tenant"], (int)table.Rows[0]["Rank"]));
            Assert.Equal(2, ctx.GetRows<Ticket>("Select * From Ticket Where Tenant = 't1' And `Rank` = 3").Count);
            // ExecNonQuery returns the affected row count: 3 for the t1 update. The array form
            // sums them, 1 delete plus 3 updates giving 4.
            Assert.Equal(3, ctx.ExecNonQuery("Update Ticket Set `Rank` = 4 Where Tenant = 't1'"));
            Assert.Equal(4, ctx.ExecNonQuery(new[] { "Delete From Ticket Where Tenant = 't2'", "Update Ticket Set `Rank` = 5 Where Tenant = 't1'" }));
            // The second statement fails, and the count staying at 3 shows the first delete did
            // not remain either.
            Assert.Throws<MitaroException>(() => ctx.ExecNonQuery(new[] { "Delete From Ticket", "Delete From NoSuchTable" }));
            Assert.Equal(3, ctx.Count<Ticket>());
        }

        [Fact]
        public void CombinedConditionsQueryAsOne()
        {
            var ctx = Db.Open(Tables.Ticket);
            Expression<Func<Ticket, bool>> t1 = x => x.Tenant == "t1";
            Assert.Equal(2, ctx.Count(t1.Add(x => x.Rank == 3)));
            // The grouping is (t1 or t2) and Rank 1, which matches only the single t1 row with
            // rank 1.
            Assert.Equal(1, ctx.FindList(t1.AddOr(x => x.Tenant == "t2").Add(x => x.Rank == 1)).Count);
        }

        [Fact]
        public void FiltersWriteLiteralsNullsSumsAndCapturedValuesAsValues()
        {
            var ctx = Db.Open("DROP TABLE IF EXISTS Reading",
                "CREATE TABLE Reading (Id int AUTO_INCREMENT PRIMARY KEY, Label varchar(20) NULL, Amount decimal(10,2) NOT NULL, " +
                "Active tinyint(1) NOT NULL, Taken datetime NULL)",
                "INSERT INTO Reading (Label, Amount, Active) VALUES ('O''Neil', 1, 1), ('ONeil', 2, 0), (NULL, 3, 1)");
            // Captured locals are used by value: none is null, one + two is 3, and off is false.
            string none = null;
            long one = 1, two = 2;
            bool off = false;
            Assert.Equal(2, ctx.Count<Reading>(x => x.Active == true));
            // Label == null counts the one NULL label, and Label != none counts the two non-null
            // labels, so comparing with null, whether literal or captured, matches by nullness.
            Assert.Equal((1, 2), (ctx.Count<Reading>(x => x.Label == null), ctx.Count<Reading>(x => x.Label != none)));
            Assert.Equal(3m, ctx.Find<Reading>(x => x.Id == one + two).Amount);
            Assert.Equal(0, ctx.Count<Reading>(x => x.Active && off));
            // The quote inside O'N is kept as part of the value, so O'Neil matches and ONeil does
            // not.
            Assert.Equal(new[] { "O'Neil" }, ctx.FindList<Reading>(x => x.Label.Contains("O'N")).Select(x => x.Label));
            Assert.Throws<MitaroException>(() => ctx.Delete<Reading>(x => x.Label.StartsWith("O")));
        }

        [Fact]
        public void MultiplicityOnAnIntColumnCountsRepeatedValues()
        {
            var ctx = Db.Open(Tables.Ticket);
            var repeated = Assert.Single(ctx.Multiplicity<Ticket>(x => x.Rank));
            Assert.Equal(("Rank", 3, 3L), (repeated.FieldName, Convert.ToInt32(repeated.FieldValue), repeated.Count));
        }

        [Fact]
        public void DateTimeConditionsDoNotDependOnTheCulture()
        {
            var ctx = Db.Open(Tables.Product);
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                var d = new DateTime(2026, 1, 3);
                // Only pad lies after d and only pen before it, while all three lie before end;
                // this holds under en-US too.
                Assert.Equal(new[] { "pad" }, ctx.FindList<Product>(x => x.Created > d).Select(x => x.Name));
                Assert.Equal(1, ctx.Count<Product>(x => x.Created < d));
                var end = new DateTime(2026, 12, 31);
                Assert.Equal(3, ctx.Count<Product>(x => x.Created < end));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
