/*
 * xUnit tests that open a context on freshly built tables through Db.Open, queue adds, updates and
 * deletes, and check the stored rows. They show that queued writes reach the database only on
 * Flush and that rows are matched by key, key set, global key or condition. They also cover
 * Concern limiting updated columns, null values, keyless tables, the repository wrapper and
 * transactions.
 */
using TorvaLin.Sql.Configurations;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Expressions;
using TorvaLin.Sql.Repository;
using Xunit;

namespace TorvaLin.Sql.Tests
{
    /// <summary>
    /// Row type with no Id, so the second test matches it through the global key on Name.
    /// </summary>
    public class Tag
    {
        public string Name { get; set; }
        public int Weight { get; set; }
    }

    public class Order
    {
        public int Id { get; set; }
        public string Item { get; set; }
        public string Note { get; set; }
    }

    /// <summary>
    /// Row type for a table with no key column, so deletes must match on every property.
    /// </summary>
    public class Memo
    {
        public string Body { get; set; }
        public int Weight { get; set; }
    }

    public class WriteTests
    {
        [Fact]
        public void WritesWaitForFlushThenUpdateAndDeleteByKeyOrCondition()
        {
            var ctx = Db.Open(Tables.Product);
            var pen = ctx.Find<Product>(x => x.Name == "pen");
            pen.Stock = 11;
            ctx.Update(pen);
            ctx.Delete(ctx.Find<Product>(x => x.Name == "ink"));
            ctx.Update(new PropertyValues<Product>(x => x.Stock, 5).Add(x => x.Price, 9.5m), x => x.Name == "pad");
            // The update to 11 is still only queued, so no row matches yet.
            Assert.Equal(0, ctx.Count<Product>(x => x.Stock == 11));
            ctx.Flush();
            // Shows the three write forms together: ink is gone, pad took both property values and
            // pen kept its price.
            Assert.Equal(new[] { ("pad", 5, 9.5m), ("pen", 11, 1.5m) },
                ctx.FindList<Product>().OrderBy(x => x.Name).Select(x => (x.Name, x.Stock, x.Price)));

            // A condition delete: pad (stock 5) is removed and pen (stock 11) is kept.
            ctx.Delete<Product>(x => x.Stock < 10);
            ctx.Flush();
            Assert.Equal("pen", Assert.Single(ctx.FindList<Product>()).Name);
        }

        [Fact]
        public void KeySetsAndGlobalKeysChooseTheRowsToUpdate()
        {
            var ctx = Db.Open(Tables.Product.Concat(new[]
            {
                "DROP TABLE IF EXISTS Tag",
                "CREATE TABLE Tag (Name varchar(10) NOT NULL, Weight int NOT NULL)",
                "INSERT INTO Tag VALUES ('a', 1), ('b', 2)",
            }).ToArray(), m =>
            {
                // Product rows are then matched by Name instead of Id, and SetGlobalKey gives Name
                // as the key for the other types.
                m.AddKey(new KeySet<Product>(x => x.Name));
                m.SetGlobalKey(new[] { "Name" });
            }, out _);
            var pen = ctx.Find<Product>(x => x.Name == "pen");
            // The Id differs from the stored one, so matching on Name makes the update overwrite
            // the row's Id; the check below expects pen.Id + 100.
            ctx.Update(new Product { Id = pen.Id + 100, Name = "pen", Stock = 7, Price = pen.Price, Created = pen.Created });
            ctx.Update(new Tag { Name = "b", Weight = 9 });
            ctx.Delete(new Tag { Name = "a" });
            ctx.Flush();

            var moved = ctx.Find<Product>(x => x.Name == "pen");
            Assert.Equal((pen.Id + 100, 7), (moved.Id, moved.Stock));
            Assert.Equal(new[] { ("b", 9) }, ctx.FindList<Tag>().Select(x => (x.Name, x.Weight)));
        }

        [Fact]
        public void ReservedTableNamesNullValuesAndKeylessRowsAreWritten()
        {
            // Order is quoted because it is a reserved word in SQL.
            var ctx = Db.Open("DROP TABLE IF EXISTS `Order`", "DROP TABLE IF EXISTS Memo",
                "CREATE TABLE `Order` (Id int AUTO_INCREMENT PRIMARY KEY, Item varchar(10) NOT NULL, Note varchar(10) NULL)",
                "CREATE TABLE Memo (Body varchar(10) NULL, Weight int NOT NULL)",
                "INSERT INTO Memo VALUES ('a', 1), (NULL, 2)");
            var order = new Order { Item = "pen", Note = "n" };
            ctx.Add(order);
            // The later lookups by order.Id rely on this flush filling in the generated key.
            ctx.Flush();
            order.Item = "ink";
            ctx.Update(order, new Concern<Order>(x => x.Item));
            ctx.Update(new PropertyValues<Order>(x => x.Note, null), x => x.Id == order.Id);
            // Body is null, so this row can only be found if the match treats NULL as equal to
            // NULL; plain SQL equality with NULL matches nothing.
            ctx.Delete(new Memo { Body = null, Weight = 2 });
            ctx.Flush();

            var row = ctx.Find<Order>(x => x.Id == order.Id);
            Assert.Equal(("ink", null), (row.Item, row.Note));
            Assert.Equal(new[] { "a" }, ctx.FindList<Memo>().Select(x => x.Body));
        }

        [Fact]
        public void RepositoryReadsAndWritesThroughItsContext()
        {
            var ctx = Db.Open(Tables.Product);
            // The repository only forwards to ctx, so its writes still wait for ctx.Flush below.
            var products = new Repository<Product>(ctx);
            products.Add(new Product { Name = "cap", Stock = 1, Price = 2m, Created = new DateTime(2026, 2, 1) });
            products.Delete(x => x.Name == "ink");
            products.Update(new PropertyValues<Product>(x => x.Stock, 6), x => x.Name == "pen");
            ctx.Flush();

            Assert.Equal(new[] { "cap", "pad", "pen" }, products.FindList().Select(x => x.Name).OrderBy(x => x));
            Assert.Equal(6, products.Find(x => x.Name == "pen").Stock);
        }

        [Fact]
        public void UpdateWithConcernChangesOnlyTheNamedColumn()
        {
            var ctx = Db.Open(Tables.Product);
            var pen = ctx.Find<Product>(x => x.Name == "pen");
            pen.Stock = 42;
            pen.Name = "changed";
            // Only Stock is written, so the renamed Name stays "pen" in the table.
            ctx.Update(pen, new Concern<Product>(x => x.Stock));
            ctx.Flush();

            var row = ctx.Find<Product>(x => x.Id == pen.Id);
            Assert.Equal(("pen", 42), (row.Name, row.Stock));
        }

        [Fact]
        public void TransactionCommitStoresAllAndEndWithoutCommitStoresNone()
        {
            var ctx = Db.Open("DROP TABLE IF EXISTS Note",
                "CREATE TABLE Note (Id int AUTO_INCREMENT PRIMARY KEY, Body varchar(50) NOT NULL)");
            var t = ctx.BeginTransaction();
            ctx.Add(new Note { Body = "a" });
            ctx.Add(new Note { Body = "b" });
            // Commit comes before EndTransaction; with this order both notes are stored.
            t.Commit();
            ctx.EndTransaction(t);
            Assert.Equal(2, ctx.Count<Note>());

            var rolledBack = ctx.BeginTransaction();
            ctx.Add(new Note { Body = "c" });
            // Flushing inside the transaction is not enough: ending it without Commit drops note
            // "c", so the count stays 2.
            ctx.Flush();
            ctx.EndTransaction(rolledBack);
            Assert.Equal(2, ctx.Count<Note>());
        }
    }
}
