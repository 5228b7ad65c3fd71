using TorvaLin.Sql.Caches;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Repository;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TorvaLin.Sql.Tests
{
    /// <summary>
    /// Opens contexts on the MariaDB that scripts/mariadb.sh starts.
    /// </summary>
    internal static class Db
    {
        public static readonly string ConnectionString =
            Environment.GetEnvironmentVariable("TORVALIN_MYSQL")
            ?? "Server=127.0.0.1;Port=3307;Database=torvalin;Uid=torvalin;Pwd=torvalin;AllowLoadLocalInfile=true";

        /// <summary>
        /// Runs the DDL through one context, then returns a context of a new Mitaro, configured by
        /// <paramref name="configure"/>, whose Init reads the schema the DDL made.
        /// </summary>
        public static IMitaroContext Open(string[] ddl, Action<IMitaro> configure, out IMitaroCache cache)
        {
            IMitaro setup = new Mitaro(DataBaseType.MySQL, ConnectionString);
            setup.Init(out var context, out _);
            context.ExecNonQuery(ddl);
            IMitaro mitaro = new Mitaro(DataBaseType.MySQL, ConnectionString);
            configure?.Invoke(mitaro);
            mitaro.Init(out var result, out cache);
            return result;
        }

        public static IMitaroContext Open(params string[] ddl) => Open(ddl, null, out _);
    }
}
