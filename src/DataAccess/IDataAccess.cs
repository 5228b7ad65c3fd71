/*
 * Declares the write operations a database backend offers: running SQL text or batches, committing
 * a queue of MitaroEntity changes, bulk-copying rows and calling stored procedures.
 */
using TorvaLin.Sql.Domains;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;

namespace TorvaLin.Sql.DataAccess
{
    public interface IDataAccess
    {
        internal int ExecNonQuery(string sqlStr);
        internal int ExecNonQuery(string[] sqlArray);
        internal int TransCommit(ConcurrentQueue<MitaroEntity> instances);
        internal void SqlBulkCopy(DataTable dt, string tableName);
        internal void SqlBulkCopy<T>(IList<T> dataList) where T : class;
        internal void ExecProcedure(string name);
        internal object[] ExecProcedure(string name, object[] parameters, Boolean hasOut);
    }
}
