/*
 * Checks that SqlBulkCopy stores the same values whether it is given a list of entities or a
 * DataTable. It runs under the de-DE culture, whose decimal comma and date format differ from the
 * invariant form. Db.Open recreates the Reading table, and the rows read back are compared with
 * the input by Label, Amount, Active and Taken in Id order.
 */
using System.Data;
using System.Globalization;
using Xunit;

namespace TorvaLin.Sql.Tests
{
    public class Reading
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public decimal Amount { get; set; }
        public bool Active { get; set; }
        public DateTime? Taken { get; set; }
    }

    public class BulkCopyTests
    {
        private static readonly string[] Table =
        {
            "DROP TABLE IF EXISTS Reading",
            "CREATE TABLE Reading (Id int AUTO_INCREMENT PRIMARY KEY, Label varchar(20) NULL, Amount decimal(10,2) NOT NULL, " +
            "Active tinyint(1) NOT NULL, Taken datetime NULL)",
        };

        /// <summary>
        /// Id is left out because the database assigns it, so rows read back can be compared with a
        /// list whose ids are all 0.
        /// </summary>
        private static object[] Row(Reading r) => new object[] { r.Label, r.Amount, r.Active, r.Taken };

        [Fact]
        public void ListAndDataTableLandWithTheSameValues()
        {
            var ctx = Db.Open(Table);
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The first row holds a backslash and a tab, and the second holds nulls in both
                // nullable columns, so escaping and null handling are both exercised.
                var list = new List<Reading>
                {
                    new() { Label = "a\\b\tc", Amount = 1.25m, Active = true, Taken = new DateTime(2026, 3, 4, 5, 6, 7) },
                    new() { Label = null, Amount = 2m, Active = false, Taken = null },
                };
                ctx.SqlBulkCopy(list);
                Assert.Equal(list.Select(Row), ctx.FindList<Reading>().OrderBy(x => x.Id).Select(Row));

                ctx.ExecNonQuery("DELETE FROM Reading");
                var dt = new DataTable();
                dt.Columns.Add("Label", typeof(string));
                dt.Columns.Add("Amount", typeof(decimal));
                dt.Columns.Add("Active", typeof(bool));
                dt.Columns.Add("Taken", typeof(DateTime));
                foreach (var r in list)
                    dt.Rows.Add(r.Label ?? (object)DBNull.Value, r.Amount, r.Active, r.Taken ?? (object)DBNull.Value);
                ctx.SqlBulkCopy<Reading>(dt);
                Assert.Equal(list.Select(Row), ctx.FindList<Reading>().OrderBy(x => x.Id).Select(Row));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
