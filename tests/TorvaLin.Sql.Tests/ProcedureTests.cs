/*
 * Tests ExecProcedure against stored procedures with IN, OUT and INOUT parameters and with none.
 * Arguments are passed by position in an object array. When the last argument is true, the call
 * returns the output values; each procedure here has exactly one. Procedures created after Init
 * can still be called, and a wrong argument count or an unknown name throws MitaroException.
 */
using TorvaLin.Sql.Domains;
using Xunit;

namespace TorvaLin.Sql.Tests
{
    public class Category
    {
        public string Code { get; set; }
        public string Title { get; set; }
    }

    public class ProcedureTests
    {
        [Fact]
        public void ProceduresWithAndWithoutParametersRun()
        {
            var ctx = Db.Open(Tables.Product.Concat(new[]
            {
                "DROP TABLE IF EXISTS Category",
                "CREATE TABLE Category (Code varchar(10) PRIMARY KEY, Title varchar(50) NOT NULL)",
                "INSERT INTO Category VALUES ('X01', 'old')",
                "DROP PROCEDURE IF EXISTS RaisePrice",
                "CREATE PROCEDURE RaisePrice(IN pct int, OUT total int) BEGIN UPDATE Product SET Price = Price + Price * pct / 100; SELECT ROW_COUNT() INTO total; END",
                "DROP PROCEDURE IF EXISTS Cleanup",
                "CREATE PROCEDURE Cleanup() DELETE FROM Category WHERE Code LIKE 'X%'",
                "DROP PROCEDURE IF EXISTS AddCategory",
                "CREATE PROCEDURE AddCategory(IN code varchar(10), IN title varchar(50)) INSERT INTO Category VALUES (code, title)",
                "DROP PROCEDURE IF EXISTS Twice",
                "CREATE PROCEDURE Twice(INOUT n int, IN note mediumtext) SET n = n * 2 + LENGTH(note)",
            }).ToArray());

            // RaisePrice adds 10 percent to all three products, so ROW_COUNT gives 3 and pad goes
            // from 3.00 to 3.30; the 0 only fills the OUT slot.
            Assert.Equal(3, Convert.ToInt32(Assert.Single(ctx.ExecProcedure("RaisePrice", new object[] { 10, 0 }, true))));
            Assert.Equal(3.30m, ctx.Sum<Product>(x => x.Price, x => x.Name == "pad"));
            // Twice gets n = 20 and note "ab", so n becomes 20 * 2 + 2 = 42 and comes back through
            // the INOUT parameter.
            Assert.Equal(42, Convert.ToInt32(Assert.Single(ctx.ExecProcedure("Twice", new object[] { 20, "ab" }, true))));
            // Cleanup removes X01, so after AddCategory only E05 is left.
            ctx.ExecProcedure("Cleanup");
            ctx.ExecProcedure("AddCategory", new object[] { "E05", "Music" }, false);
            Assert.Equal(new[] { ("E05", "Music") }, ctx.FindList<Category>().Select(x => (x.Code, x.Title)));

            // Procedures created after Init are loaded on their first call, each under its own key.
            ctx.ExecNonQuery("DROP PROCEDURE IF EXISTS LateA");
            ctx.ExecNonQuery("DROP PROCEDURE IF EXISTS LateB");
            ctx.ExecNonQuery("CREATE PROCEDURE LateA(IN t varchar(50)) UPDATE Category SET Title = t");
            ctx.ExecNonQuery("CREATE PROCEDURE LateB(IN t varchar(50)) UPDATE Category SET Title = CONCAT(Title, t)");
            ctx.ExecProcedure("LateA", new object[] { "t5" }, false);
            ctx.ExecProcedure("LateB", new object[] { "t6" }, false);
            // LateB appends to the title LateA set, so t5t6 shows both ran, in order.
            Assert.Equal("t5t6", Assert.Single(ctx.FindList<Category>()).Title);

            // One argument for a two-parameter procedure, and a name with no procedure behind it,
            // both throw.
            Assert.Throws<MitaroException>(() => ctx.ExecProcedure("AddCategory", new object[] { "E06" }, false));
            Assert.Throws<MitaroException>(() => ctx.ExecProcedure("NoSuchProcedure"));
        }
    }
}
