/*
 * Compares the SQL text built by the SQL Server and Oracle statement builders with expected
 * strings. SQL Server quotes names in brackets and binds @ parameters, while Oracle uses double
 * quotes and : parameters. Paging is Offset/Fetch on SQL Server and nested RowNum selects on
 * Oracle. A global filter value has its quotes doubled once.
 */
using System.Linq.Expressions;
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
        /// <summary>
        /// Both builders share one FilterConfig and one TypeKeyConfig; Product gets Id as its key
        /// through AddKey, and LoadKeys is given an empty table list.
        /// </summary>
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
        public void ConditionsCountsAndPagesFollowEachEngine()
        {
            var (sqlServer, oracle) = Statements();
            bool active = true;
            // The quote in O'Neil is doubled inside the literal.
            Assert.Equal("Select Count(*) From [Product] Where Name='O''Neil'", sqlServer.GetCount<Product>(x => x.Name == "O'Neil"));
            Assert.Equal("Select Count(*) From \"Product\" Where Name='O''Neil'", oracle.GetCount<Product>(x => x.Name == "O'Neil"));
            // The captured bool becomes 1 and !x.Active becomes Active=0, and two conditions
            // joined by && are wrapped in parentheses; a bare bool member becomes Active=1.
            Assert.Equal("Select Count(*) From [Reading] Where (Active=1 And Active=0)", sqlServer.GetCount<Reading>(x => x.Active == active && !x.Active));
            Assert.Equal("Select Count(*) From \"Reading\" Where Active=1", oracle.GetCount<Reading>(x => x.Active));
            Assert.Equal("Select Count(*) From [Reading] Where Active<>1", sqlServer.GetCount<Reading>(x => x.Active != true));
            // Contains becomes CharIndex on SQL Server and Like with % on both sides on Oracle,
            // where its negation becomes Not Like.
            Assert.Equal("Select Count(*) From [Product] Where CharIndex('en',Name)>0", sqlServer.GetCount<Product>(x => x.Name.Contains("en")));
            // Multiplicity groups by the column and keeps only groups whose count is above 1, with
            // the value and the count cast on each engine.
            Assert.Equal("Select dt.* From(Select 'Name' As FieldName, cast(Name as nvarchar(max)) As FieldValue,  cast(Count(*) as bigint) As [Count] From Product Group By Name ) dt Where dt.[Count]>1",
                sqlServer.GetMultiplicity<Product>(x => x.Name));
            Assert.Equal("Select dt.* From(Select 'Name' As FieldName, \"Name\" As FieldValue, Cast(Count(*) as number(10)) As \"Count\" From \"Product\" Group By \"Name\" )dt Where dt.\"Count\">1 ",
                oracle.GetMultiplicity<Product>(x => x.Name));
            // Oracle wraps Exists in a Case and selects it from dual.
            Assert.Equal(" Select Case When Exists(Select 1 From \"Product\" Where Stock>3) Then 1  Else 0 End From dual ", oracle.GetExists<Product>(x => x.Stock > 3));
            Assert.Equal("Select Count(*) From \"Product\" Where Name Not Like '%en%'", oracle.GetCount<Product>(x => !x.Name.Contains("en")));

            var stocked = new List<Expression<Func<Product, bool>>> { x => x.Stock > 3 };
            var byName = new OrderExp<Product>(x => x.Name, true);
            // Page 2 of size 10 skips (2 - 1) * 10 = 10 rows: Offset 10 on SQL Server, and
            // RowNum<=20 with rn>10 on Oracle.
            Assert.Equal("Select [Id],[Name],[Stock],[Price],[Created] From [Product] Where   Stock>3  order by Name asc Offset 10 Row Fetch Next 10 Row Only",
                sqlServer.GetSelect(stocked, byName, 2, 10));
            Assert.Equal("Select * From (Select \"_t\".*, RowNum as rn From (Select \"Id\",\"Name\",\"Stock\",\"Price\",\"Created\" From \"Product\" " +
                "Where   Stock>3 Order By Name Asc) \"_t\" Where RowNum<=20) \"_tt\" Where \"_tt\".rn>10", oracle.GetSelect(stocked, byName, 2, 10));
        }

        [Fact]
        public void InsertUpdateAndDeleteBindEveryPropertyOrTheKeys()
        {
            var (sqlServer, oracle) = Statements();
            var p = new Product();
            // Insert and Update list every property, Id included, and Update and Delete match on
            // the registered key Id.
            Assert.Equal("Insert Into [Product] ([Id],[Name],[Stock],[Price],[Created]) Values (@Id,@Name,@Stock,@Price,@Created)",
                sqlServer.CreateMitaroEntity(p, Actions.Add).SqlText);
            Assert.Equal("Insert Into Product (\"Id\",\"Name\",\"Stock\",\"Price\",\"Created\") Values (:Id,:Name,:Stock,:Price,:Created)",
                oracle.CreateMitaroEntity(p, Actions.Add).SqlText);
            Assert.Equal("Update [Product] Set [Id]=@Id,[Name]=@Name,[Stock]=@Stock,[Price]=@Price,[Created]=@Created Where [Id]=@Id",
                sqlServer.CreateMitaroEntity(p, Actions.Update).SqlText);
            Assert.Equal("Update \"Product\" Set \"Id\"=:Id,\"Name\"=:Name,\"Stock\"=:Stock,\"Price\"=:Price,\"Created\"=:Created Where\"Id\"=:Id",
                oracle.CreateMitaroEntity(p, Actions.Update).SqlText);
            Assert.Equal("Delete From [Product] Where [Id]=@Id", sqlServer.CreateMitaroEntity(p, Actions.Delete).SqlText);
            // Tag has no registered key, so Delete matches on every column, each written so that a
            // NULL value matches a NULL column.
            Assert.Equal("Delete From [Tag] Where ([Name]=@Name Or [Name] Is Null And @Name Is Null) And ([Weight]=@Weight Or [Weight] Is Null And @Weight Is Null)",
                sqlServer.CreateMitaroEntity(new Tag(), Actions.Delete).SqlText);
            Assert.Equal("Delete From Product Where \"Id\"=:Id", oracle.CreateMitaroEntity(p, Actions.Delete).SqlText);
            Assert.Equal("Delete From Tag Where (\"Name\"=:Name Or \"Name\" Is Null And :Name Is Null) And (\"Weight\"=:Weight Or \"Weight\" Is Null And :Weight Is Null)",
                oracle.CreateMitaroEntity(new Tag(), Actions.Delete).SqlText);
        }

        [Fact]
        public void GlobalFilterValuesAreQuotedOnce()
        {
            // The value t'1 has its quote doubled once, on both engines and in both plain and
            // paged selects.
            var (sqlServer, oracle) = Statements(f => f.AddFilter("Tenant", "t'1", typeof(string)));
            Assert.Equal("Select [Id],[Tenant],[Rank] From [Ticket] Where Tenant='t''1'", sqlServer.GetSelect<Ticket>());
            // On SQL Server the query's own condition comes first and the filter is joined to it
            // with And.
            Assert.Equal("Select [Id],[Tenant],[Rank] From [Ticket] Where   Rank=3 And Tenant='t''1'  order by Id asc Offset 0 Row Fetch Next 10 Row Only",
                sqlServer.GetSelect(new List<Expression<Func<Ticket, bool>>> { x => x.Rank == 3 }, new OrderExp<Ticket>(x => x.Id, true), 1, 10));
            // Page 1 gives RowNum<=10 and rn>0, and with no conditions the filter alone forms the
            // Where.
            Assert.Equal("Select * From (Select \"_t\".*, RowNum as rn From (Select \"Id\",\"Tenant\",\"Rank\" From \"Ticket\" Where \"Tenant\"='t''1' Order By Id Asc) \"_t\" Where RowNum<=10) \"_tt\" Where \"_tt\".rn>0",
                oracle.GetSelect(new List<Expression<Func<Ticket, bool>>>(), new OrderExp<Ticket>(x => x.Id, true), 1, 10));
            Assert.Equal("Select \"Id\",\"Tenant\",\"Rank\" From \"Ticket\" Where Rank=3 And \"Tenant\"='t''1'",
                oracle.GetSelect<Ticket>(x => x.Rank == 3));
        }

        [Fact]
        public void UpdateWithConcernSetsOnlyTheNamedProperty()
        {
            var (sqlServer, oracle) = Statements();
            // Concern on Stock sets only that column, still matched by the key Id.
            Assert.Equal("Update [Product] Set [Stock]=@Stock Where [Id]=@Id", sqlServer.GetUpdate(new Concern<Product>(x => x.Stock)));
            Assert.Equal("Update Product Set \"Stock\"=:Stock Where\"Id\"=:Id", oracle.GetUpdate(new Concern<Product>(x => x.Stock)));
        }

        [Fact]
        public void DateTimeValuesHaveOneCultureFreeForm()
        {
            var (sqlServer, oracle) = Statements();
            var d = new DateTime(2026, 1, 3, 14, 5, 6);
            // The DateTime is written as year-month-day with 24-hour time, whatever the culture;
            // Oracle wraps it in to_date with the matching mask.
            Assert.Equal("Select Count(*) From [Product] Where Created>'2026-01-03 14:05:06'", sqlServer.GetCount<Product>(x => x.Created > d));
            Assert.Equal("Select Count(*) From \"Product\" Where Created>to_date('2026-01-03 14:05:06', 'yyyy-mm-dd hh24:mi:ss')",
                oracle.GetCount<Product>(x => x.Created > d));
        }
    }
}
