/*
 * Four database engines; used in filter rendering and cache type names.
 */
namespace TorvaLin.Sql.Domains
{
    public enum DataBaseType
    {
        SqlServer,
        MySQL,
        Oracle,
        SQLite,
    }
}
