using System.Globalization;
using Xunit;

namespace TorvaLin.Sql.Tests
{
    public class ReadTests
    {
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
