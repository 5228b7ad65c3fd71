using TorvaLin.Sql.Configurations;
using TorvaLin.Sql.DataAccess;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Expressions;
using Xunit;

namespace TorvaLin.Sql.Tests
{
    /// <summary>
    /// SQL text of the SQL Server and Oracle statement builders, joined as their Initialize joins
    /// them; no server is needed.
    /// </summary>
    public class StatementTests
    {
        private static (ISqlStatement SqlServer, ISqlStatement Oracle) Statements(Action<FilterConfig> filters = null)
        {
            var filterConfig = new FilterConfig("k");
            filters?.Invoke(filterConfig);
            var keys = new TypeKeyConfig("k");
            keys.AddKey(nameof(Product), "Id");
            keys.LoadKeys(new List<TableInfo>());
            return (new DataAccess.SqlServer.SqlStatement(filterConfig, keys, new DataAccess.SqlServer.SchemaInfo()),
                new DataAccess.Oracle.SqlStatement(filterConfig, keys));
        }

        [Fact]
        public void GlobalFilterValuesAreQuotedOnce()
        {
            var (sqlServer, oracle) = Statements(f => f.AddFilter("Tenant", "t'1", typeof(string)));
            Assert.Equal("Select [Id],[Tenant],[Rank] From [Ticket] Where Tenant='t''1'", sqlServer.GetSelect<Ticket>());
            Assert.Equal("Select \"Id\",\"Tenant\",\"Rank\" From \"Ticket\" Where Rank=3 And \"Tenant\"='t''1'",
                oracle.GetSelect<Ticket>(x => x.Rank == 3));
        }

        [Fact]
        public void UpdateWithConcernSetsOnlyTheNamedProperty()
        {
            var (sqlServer, oracle) = Statements();
            Assert.Equal("Update Product Set [Stock]=@Stock Where [Id]=@Id", sqlServer.GetUpdate(new Concern<Product>(x => x.Stock)));
            Assert.Equal("Update Product Set \"Stock\"=:Stock Where\"Id\"=:Id", oracle.GetUpdate(new Concern<Product>(x => x.Stock)));
        }

        [Fact]
        public void DateTimeValuesHaveOneCultureFreeForm()
        {
            var (sqlServer, oracle) = Statements();
            var d = new DateTime(2026, 1, 3, 14, 5, 6);
            Assert.Equal("Select Count(*) From [Product] Where Created>'2026-01-03 14:05:06'", sqlServer.GetCount<Product>(x => x.Created > d));
            Assert.Equal("Select Count(*) From \"Product\" Where Created>to_date('2026-01-03 14:05:06', 'yyyy-mm-dd hh24:mi:ss')",
                oracle.GetCount<Product>(x => x.Created > d));
        }
    }
}
