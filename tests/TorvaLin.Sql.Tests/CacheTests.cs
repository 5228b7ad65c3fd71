/*
 * Tests the in-memory cache that Init fills from the sets registered with AddCache. A filter keeps
 * rows out of the cache, and lookups by key return whole objects or single typed properties. Add,
 * Update and Remove change what GetList returns afterwards. A key made of two properties is looked
 * up by joining their values with a bar, and a set with no key property is rejected by AddCache.
 */
using TorvaLin.Sql.Caches;
using TorvaLin.Sql.Domains;
using Xunit;

namespace TorvaLin.Sql.Tests
{
    public class Currency
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public short Digits { get; set; }
        public decimal Rate { get; set; }
    }

    public class Pair
    {
        public int A { get; set; }
        public int B { get; set; }
        public string Label { get; set; }
    }

    public class CacheTests
    {
        private static readonly string[] Table =
        {
            "DROP TABLE IF EXISTS Currency",
            "CREATE TABLE Currency (Code char(3) PRIMARY KEY, Name varchar(20) NOT NULL, Digits smallint NOT NULL, Rate decimal(10,4) NOT NULL)",
            "INSERT INTO Currency VALUES ('EUR', 'Euro', 2, 1.0000), ('JPY', 'Yen', 0, 0.0061), ('OLD', 'Gone', 2, 0.5000)",
        };

        [Fact]
        public void InitLoadsTheFilteredRowsAndTheCacheServesAndChangesThem()
        {
            Db.Open(Table, m =>
            {
                m.SetCache(true);
                // The filter applies when Init loads the rows, so OLD is never cached and Get
                // returns null for it below.
                m.AddCache(new CacheSet<Currency>(x => x.Code, true).Add(x => x.Name).Add(x => x.Digits).Add(x => x.Rate)
                    .WithFilter(x => x.Code != "OLD"));
            }, out IMitaroCache cache);

            Assert.Equal(new[] { "EUR", "JPY" }, cache.GetList<Currency>().Select(x => x.Code).OrderBy(x => x));
            Assert.Equal("Yen", cache.Get<Currency>("JPY").Name);
            Assert.Null(cache.Get<Currency>("OLD"));
            Assert.Equal("Euro", cache.GetValue<Currency>("EUR", x => x.Name));
            Assert.Equal(2, cache.GetInt<Currency>("EUR", x => x.Digits));
            Assert.Equal(0.0061m, cache.GetDecimal<Currency>("JPY", x => x.Rate));
            Assert.Equal("Euro", cache.GetString<Currency>("EUR", x => x.Name));

            // After these three calls EUR is renamed, JPY is gone and USD is new, so GetList holds
            // EUR and USD.
            cache.Add(new Currency { Code = "USD", Name = "Dollar", Digits = 2, Rate = 0.9m });
            cache.Update(new Currency { Code = "EUR", Name = "Euro 2", Digits = 2, Rate = 1m });
            cache.Remove(new Currency { Code = "JPY" });
            Assert.Equal(new[] { ("EUR", "Euro 2"), ("USD", "Dollar") },
                cache.GetList<Currency>().Select(x => (x.Code, x.Name)).OrderBy(x => x.Code));
        }

        [Fact]
        public void KeysOfSeveralPropertiesKeepTheirRowsApart()
        {
            Db.Open(new[]
            {
                "DROP TABLE IF EXISTS Pair",
                "CREATE TABLE Pair (A int NOT NULL, B int NOT NULL, Label varchar(5) NOT NULL)",
                "INSERT INTO Pair VALUES (1, 23, 'x'), (12, 3, 'y')",
            }, m =>
            {
                m.SetCache(true);
                // Passing true for both A and B makes the key from the two properties; Label is
                // the cached value.
                m.AddCache(new CacheSet<Pair>(x => x.A, true).Add(x => x.B, true).Add(x => x.Label));
            }, out IMitaroCache cache);
            // Keys join the values with a bar, so 1|23 and 12|3 stay apart, although plain
            // concatenation would give 123 for both rows.
            Assert.Equal(("x", "y"), (cache.Get<Pair>("1|23").Label, cache.Get<Pair>("12|3").Label));
        }

        [Fact]
        public void CacheSetWithoutKeyThrows()
        {
            IMitaro mitaro = new Mitaro(DataBaseType.MySQL, Db.ConnectionString);
            // No property is marked with true, so the set has no key and AddCache throws.
            Assert.Throws<MitaroException>(() => mitaro.AddCache(new CacheSet<Currency>(x => x.Code)));
        }
    }
}
