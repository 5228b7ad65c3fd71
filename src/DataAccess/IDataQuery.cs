/*
 * Declares read operations that take SQL text and return rows, scalar aggregates, an existence
 * check or typed entities; several members are internal.
 */
using System.Data;

namespace TorvaLin.Sql.DataAccess
{
    public interface IDataQuery
    {
        object GetList(Type type, string sql);
        DataTable GetRows(string sql);
        internal int GetCount(string sql);
        internal decimal? GetSum(string sql);
        internal string GetMax(string sql);
        internal string GetMin(string sql);
        bool GetExists(string sql);
        internal T GetEntity<T>(string sql) where T : class;
        internal IList<T> GetList<T>(string sql) where T : class;
    }
}
