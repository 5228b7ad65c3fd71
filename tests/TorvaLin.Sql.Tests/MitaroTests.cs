/*
 * Tests behaviour set on Mitaro itself against the test database. It covers ids written back by
 * Flush, global filters registered with AddFilter before Init, class files generated by ToEntity,
 * and rejection of an unsupported database type. A filter narrows every query of the context it
 * was set on, plain or paged, and is joined with the query's own condition.
 */
using System.Linq.Expressions;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Expressions;
using Xunit;

namespace TorvaLin.Sql.Tests
{
    public class Note
    {
        public int Id { get; set; }
        public string Body { get; set; }
    }

    public class MitaroTests
    {
        [Fact]
        public void AddThenFlushStoresRowsAndWritesBackTheirIds()
        {
            var ctx = Db.Open("DROP TABLE IF EXISTS Note",
                "CREATE TABLE Note (Id int AUTO_INCREMENT PRIMARY KEY, Body varchar(50) NOT NULL)");
            var a = new Note { Body = "a" };
            var b = new Note { Body = "b" };
            ctx.Add(a);
            ctx.Add(b);
            ctx.Flush();

            var rows = ctx.FindList<Note>().OrderBy(x => x.Id).Select(x => (x.Id, x.Body));
            // Flush gives each added object its generated Id, and the ids follow the order of the
            // Add calls.
            Assert.True(a.Id > 0);
            Assert.Equal(new[] { (a.Id, "a"), (b.Id, "b") }, rows);
        }

        [Fact]
        public void GlobalFiltersAreQuotedOnceAndJoinTheCondition()
        {
            // The filter Tenant = t1 is joined to every query, so a list with no condition returns
            // three of the four rows.
            var ctx = Db.Open(Tables.Ticket, m => m.AddFilter("Tenant", "t1", typeof(string)), out _);
            Assert.Equal(3, ctx.FindList<Ticket>().Count(x => x.Tenant == "t1"));
            Assert.Equal(3, ctx.FindList<Ticket>().Count);
            var rank3 = ctx.FindList<Ticket>(x => x.Rank == 3);
            Assert.Equal(2, rank3.Count);
            Assert.All(rank3, x => Assert.Equal("t1", x.Tenant));

            // This Mitaro filters on the int column Rank and has no Tenant filter, so it finds the
            // three Rank 3 rows of both tenants.
            IMitaro byRank = new Mitaro(DataBaseType.MySQL, Db.ConnectionString);
            byRank.AddFilter("Rank", "3", typeof(int));
            byRank.Init(out var ctx2, out _);
            Assert.Equal(3, ctx2.FindList<Ticket>().Count);
            // The paged query on the first context still carries its Tenant filter, so of the
            // three Rank 3 rows only the two t1 rows come back.
            var page = ctx.FindList(new List<Expression<Func<Ticket, bool>>> { x => x.Rank == 3 }, new OrderExp<Ticket>(x => x.Id, true), 1, 10, out _);
            Assert.Equal(new[] { "t1", "t1" }, page.Select(x => x.Tenant));
        }

        [Fact]
        public void ToEntityWritesEachTableIntoTheFolderAndKeepsExistingFiles()
        {
            // Gadget spans many column types, and the asserts check that double maps to Double and
            // bigint to long.
            Db.Open("DROP TABLE IF EXISTS Gadget", "DROP TABLE IF EXISTS Widget",
                "CREATE TABLE Gadget (Id int AUTO_INCREMENT PRIMARY KEY, Name varchar(20), Price decimal(10,2), Active bit, " +
                "Made datetime, Day date, Ratio double, Notes longtext, Big bigint, Memo varchar(40000) CHARACTER SET latin1)",
                "CREATE TABLE Widget (Id int PRIMARY KEY, Label varchar(10))");
            IMitaro mitaro = new Mitaro(DataBaseType.MySQL, Db.ConnectionString);
            mitaro.Init(out _, out _);
            var folder = Path.Combine(Path.GetTempPath(), "torvalin-" + Guid.NewGuid().ToString("N"), "Entities");

            // Each table yields an entity file and a Query file. A second run into the same folder
            // throws, with a message starting "the file: ", instead of writing over the files.
            mitaro.ToEntity("Shop.Entities", folder, false);
            Assert.True(File.Exists(Path.Combine(folder, "Gadget.cs")));
            Assert.Contains("public Double Ratio", File.ReadAllText(Path.Combine(folder, "Gadget.cs")));
            Assert.Contains("public long Big", File.ReadAllText(Path.Combine(folder, "Gadget.cs")));
            Assert.True(File.Exists(Path.Combine(folder, "WidgetQuery.cs")));
            var error = Assert.Throws<MitaroException>(() => mitaro.ToEntity("Shop.Entities", folder, false));
            Assert.StartsWith("the file: ", error.Message);

            var chosen = Path.Combine(folder, "Chosen");
            // With a list of table names, only those tables are written, so Chosen holds just
            // Widget.cs and WidgetQuery.cs.
            mitaro.ToEntity("Shop.Entities", chosen, new[] { "Widget" }, false);
            Assert.Equal(new[] { "Widget.cs", "WidgetQuery.cs" }, Directory.GetFiles(chosen).Select(Path.GetFileName).OrderBy(x => x));
        }

        [Fact]
        public void UnsupportedDatabaseTypeThrows()
        {
            Assert.Throws<MitaroException>(() => new Mitaro(DataBaseType.SQLite, Db.ConnectionString));
        }
    }
}
