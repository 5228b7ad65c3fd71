using TorvaLin.Sql.Domains;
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
            Assert.True(a.Id > 0);
            Assert.Equal(new[] { (a.Id, "a"), (b.Id, "b") }, rows);
        }

        [Fact]
        public void UnsupportedDatabaseTypeThrows()
        {
            Assert.Throws<MitaroException>(() => new Mitaro(DataBaseType.SQLite, Db.ConnectionString));
        }
    }
}
