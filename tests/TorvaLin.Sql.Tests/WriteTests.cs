using TorvaLin.Sql.Expressions;
using Xunit;

namespace TorvaLin.Sql.Tests
{
    public class WriteTests
    {
        [Fact]
        public void UpdateWithConcernChangesOnlyTheNamedColumn()
        {
            var ctx = Db.Open(Tables.Product);
            var pen = ctx.Find<Product>(x => x.Name == "pen");
            pen.Stock = 42;
            pen.Name = "changed";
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
            t.Commit();
            ctx.EndTransaction(t);
            Assert.Equal(2, ctx.Count<Note>());

            var rolledBack = ctx.BeginTransaction();
            ctx.Add(new Note { Body = "c" });
            ctx.Flush();
            ctx.EndTransaction(rolledBack);
            Assert.Equal(2, ctx.Count<Note>());
        }
    }
}
