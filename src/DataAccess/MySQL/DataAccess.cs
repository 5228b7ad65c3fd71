/*
 * Runs writes and stored procedures against MySQL, opening a fresh connection from the stored
 * connection string for each call and closing it before returning. Commands come from
 * CommonFactory; single statements go through the private ExecuteNonQuery helper, while statement
 * batches and queued entity writes share one connection and one transaction that commits only if
 * every statement succeeds. Procedure calls first pass through ProcedureCheck, which resolves the
 * procedure from the shared ISchemaInfo, loading and caching it on a miss, and validates the
 * supplied values. Bulk inserts turn objects into a DataTable, then a temporary tab-separated file
 * loaded with MySqlBulkLoader.
 */
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Functions;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;

namespace TorvaLin.Sql.DataAccess.MySQL
{
    internal class DataAccess : IDataAccess
    {
        private readonly string connectionString;
        /// <summary>
        /// Supplies table metadata for auto-increment write-back and procedure metadata for
        /// ProcedureCheck.
        /// </summary>
        private readonly ISchemaInfo _schemaInfo;
        public DataAccess(string connetStr, ISchemaInfo schemaInfo)
        {
            connectionString = connetStr;
            _schemaInfo = schemaInfo;
        }

        /// <summary>
        /// Opening, executing and disposing are all done by ExecuteNonQuery, so the new connection
        /// is closed again before this returns.
        /// </summary>
        public int ExecNonQuery(string sql)
        {
            var con = new MySqlConnection(connectionString);
            MySqlCommand cmd = CommonFactory.CreateCommand(con, CommandType.Text, sql);
            return ExecuteNonQuery(con, cmd);
        }

        /// <summary>
        /// Runs all statements in one transaction and returns the summed affected-row count, so
        /// statements affecting 2 and 3 rows return 5; if any statement fails, the earlier ones are
        /// rolled back and nothing is committed.
        /// </summary>
        public int ExecNonQuery(string[] sqlArray)
        {
            int iResult = 0;//用于返回影响行数
            var con = new MySqlConnection(connectionString);
            MySqlTransaction trans = null;
            try
            {
                con.Open();
                trans = con.BeginTransaction();
                foreach (var sql in sqlArray)
                {
                    MySqlCommand cmd = CommonFactory.CreateCommand(con, trans, sql);
                    iResult += cmd.ExecuteNonQuery();
                    // Each command is disposed as soon as it has run; the transaction and
                    // connection are released in finally.
                    cmd.Dispose();
                }
                trans.Commit();
                return iResult;
            }
            catch (Exception ex)
            {
                // trans is null only when Open or BeginTransaction failed, in which case there is
                // nothing to roll back; the error is rethrown as a MitaroException carrying the
                // original message.
                if (trans != null) trans.Rollback();
                throw new MitaroException(ex.Message);
            }
            finally
            {
                if (trans != null)
                {
                    trans.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
        }

        /// <summary>
        /// Drains the queue in one transaction, running each entity's SQL in the order dequeued;
        /// inside an ambient transaction the commands run in it.
        /// </summary>
        public int TransCommit(ConcurrentQueue<MitaroEntity> instances)
        {
            int iResult = 0;//用于返回影响行数
            var con = new MySqlConnection(connectionString);
            MySqlTransaction trans = null;
            try
            {
                con.Open();
                // When trans is null the commands get no MySqlTransaction and the trans?.Commit
                // below does nothing.
                trans = System.Transactions.Transaction.Current == null ? con.BeginTransaction() : null;

                // The loop runs until the queue is empty, so items enqueued by another thread
                // while it runs are executed in this same transaction.
                while (!instances.IsEmpty)
                {
                    // TryDequeue fails only if another consumer took the item between the IsEmpty
                    // check and here; that aborts the whole batch.
                    if (instances.TryDequeue(out var item))
                    {
                        MySqlCommand cmd;
                        // A delete of a type without keys matches every property, so all are bound.
                        if ((item.Action == Actions.Add || item.Action == Actions.Update || item.Action == Actions.Delete && !item.Keys.HasValue()))
                        {
                            cmd = CommonFactory.CreateCommand(con, trans, item.SqlText, item.Data);
                        }
                        else if (item.Action == Actions.Delete || item.Action == Actions.UpdateWithSql)
                        {
                            cmd = CommonFactory.CreateCommand(con, trans, item.SqlText, item.Data, item.Keys);
                        }
                        else
                        {
                            cmd = CommonFactory.CreateCommand(con, trans, item.SqlText);
                        }
                        // Affected rows are summed over all items and returned after the commit.
                        iResult += cmd.ExecuteNonQuery();
                        //取AutoIncrement自增长主键, 给insert输入对象赋值
                        if (item.Action == Actions.Add)
                        {
                            // LastInsertedId is read from this command right after its insert and
                            // written back into the entity that was inserted.
                            SetAutoIncrementKey(item.Data, cmd.LastInsertedId);
                        }
                        cmd.Dispose();
                    }
                    else {
                        throw new MitaroException("instances queue error!");
                    }
                }
                trans?.Commit();
                return iResult;
            }
            catch (Exception ex)
            {
                if (trans != null) trans.Rollback();
                // After a failure the queue is emptied, so the entities that were not run are
                // discarded, not retried; writes queued while a commit succeeds stay queued.
                if (!instances.IsEmpty) instances.Clear();
                throw new MitaroException(ex.Message);
            }
            finally
            {
                if (trans != null)
                {
                    trans.Dispose();
                }
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
        }

        /// <summary>
        /// Finds the table named after the entity's runtime type and writes key into the property
        /// matching the first auto-increment column, case-insensitively; if the table is unknown,
        /// has no such column or no property matches, data is left unchanged.
        /// </summary>
        private void SetAutoIncrementKey(object data, long key)
        {
            var tInfo = _schemaInfo.GetTable(data.GetType().Name);
            if (tInfo != null)
            {
                if (tInfo.Columns.Any(x => x.IsAutoIncrement))
                {
                    var col = tInfo.Columns.Where(x => x.IsAutoIncrement).FirstOrDefault();
                    var props = data.GetType().GetProperties();
                    foreach (var p in props)
                    {
                        if (p.Name.Equals(col.Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            TypeFunc.SetValue(data, p, key);
                            break;
                        }
                    }
                }
            }
            return;
        }

        /// <summary>
        /// The rows go through a temporary file, loaded with LOAD DATA LOCAL, so the connection
        /// string needs AllowLoadLocalInfile=true.
        /// </summary>
        public void SqlBulkCopy(DataTable dt, string tableName)
        {
            var conn = new MySqlConnection(connectionString);
            // GetTempFileName creates an empty file; the finally block deletes it whether or not
            // the load succeeded.
            var fileName = Path.GetTempFileName();
            try
            {
                // Each row becomes one line: fields converted by ToField, joined by tabs and ended
                // by "\n", which match the loader's default field and line terminators.
                File.WriteAllText(fileName, string.Concat(dt.Rows.Cast<DataRow>().Select(r => string.Join("\t", r.ItemArray.Select(ToField)) + "\n")));
                MySqlBulkLoader bulk = new MySqlBulkLoader(conn)
                {
                    FileName = fileName,
                    Local = true,
                    TableName = tableName,//要导入的表  
                };
                // Columns are listed by DataColumn name in table order, so file fields map to
                // table columns by name rather than by their position in the table.
                bulk.Columns.AddRange(dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                bulk.Load();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                File.Delete(fileName);
                if (conn != null)
                {
                    conn.Close(); conn.Dispose();
                }
            }
        }

        /// <summary>
        /// One field as LOAD DATA reads it by default: \N for null, backslash escapes, invariant
        /// numbers and dates.
        /// </summary>
        private static string ToField(object value) => value switch
        {
            null or DBNull => "\\N",
            bool b => b ? "1" : "0",
            DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", System.Globalization.CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
            _ => value.ToString().Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"),
        };

        /// <summary>
        /// Builds a DataTable with one column per public property of T and loads it into the table
        /// named after T, so a List&lt;User&gt; goes to table User.
        /// </summary>
        public void SqlBulkCopy<T>(System.Collections.Generic.IList<T> dataList) where T : class
        {
            var type = typeof(T);

            var lstDT = new DataTable();
            var props = type.GetProperties();
            foreach (var p in props)
            {
                // DataTable columns cannot use Nullable<T>, so an int? property becomes an int
                // column and its null values are stored as DBNull.
                if (p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    lstDT.Columns.Add(new DataColumn { ColumnName = p.Name, DataType = p.PropertyType.GetGenericArguments()[0] });
                else
                    lstDT.Columns.Add(new DataColumn { ColumnName = p.Name, DataType = p.PropertyType });
            }
            foreach (var d in dataList)
            {
                var newRow = lstDT.NewRow();
                foreach (var p in props)
                {
                    var val = p.GetValue(d);
                    // The row is filled by property name, matching the columns created above.
                    newRow[p.Name] = val ?? DBNull.Value;
                }
                lstDT.Rows.Add(newRow);
            }
            this.SqlBulkCopy(lstDT, type.Name);
        }
        /// <summary>
        /// ProcedureCheck is called with null values, so only procedures without parameters pass;
        /// the affected-row count is discarded.
        /// </summary>
        public void ExecProcedure(string name)
        {
            var procedure = this.ProcedureCheck(name, null);
            var con = new MySqlConnection(connectionString);
            var cmd = CommonFactory.CreateCommand(con, procedure);
            this.ExecuteNonQuery(con, cmd);
        }
        /// <summary>
        /// With hasOut the procedure's output values are returned in parameter order; otherwise it
        /// runs and an empty array is returned. ProcedureCheck throws rather than returning null
        /// for an unknown procedure.
        /// </summary>
        public object[] ExecProcedure(string name, object[] parameters, bool hasOut)
        {
            var procedure = this.ProcedureCheck(name, parameters);
            if (procedure != null)
            {
                if (hasOut)
                {
                    return ExecProcedureWithOutput(procedure, parameters);
                }
                else
                {
                    ExecProcedureOnlyInput(procedure, parameters);
                }
            }
            return Array.Empty<object>();
        }

        private void ExecProcedureOnlyInput(Procedure procedure, object[] parameters)
        {
            var con = new MySqlConnection(connectionString);
            var cmd = CommonFactory.CreateCommand(con, procedure, parameters);
            this.ExecuteNonQuery(con, cmd);
        }

        private object[] ExecProcedureWithOutput(Procedure procedure, object[] parameters)
        {
            // outputCount sizes the result array and is then reused as the write index after
            // execution.
            var outputCount = procedure.Parameters.Where(x => x.IsOutput).Count();
            var outputValues = new object[outputCount];

            var con = new MySqlConnection(connectionString);
            var cmd = CommonFactory.CreateCommand(con, procedure, parameters);
            try
            {
                con.Open();
                cmd.ExecuteNonQuery();
                outputCount = 0;
                // Output values are collected in the order of procedure.Parameters, so parameters
                // (a IN, b OUT, c INOUT) return {b, c}.
                foreach (var p in procedure.Parameters.Where(x => x.IsOutput))
                {
                    outputValues[outputCount] = cmd.Parameters["@" + p.Name].Value;
                    outputCount++;
                }
                cmd.Dispose();
                return outputValues;
            }
            catch (Exception ex)
            {
                // The rethrown message names the procedure along with the database error text.
                throw new MitaroException($"exec procedure error, name:{procedure.Name}, msg:{ex.Message}");
            }
            finally
            {
                if(cmd != null) cmd.Dispose();
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                }
            }
        }

        /// <summary>
        /// Resolves procedure metadata from the schema cache; on a miss it queries the database,
        /// stores the first result through the concrete SchemaInfo and rereads it, so later calls
        /// skip the query. The cast requires _schemaInfo to be a SchemaInfo.
        /// </summary>
        private Procedure ProcedureCheck(string name, object[] parameters)
        {
            Procedure procedure = _schemaInfo.GetProcedure(name);
            if (procedure == null)
            {
                procedure = _schemaInfo.GetProcedureInfo(name).FirstOrDefault();
                if (procedure != null)
                {
                    ((SchemaInfo)_schemaInfo).SaveProcedureInfo(new List<Procedure> { procedure });
                    procedure = _schemaInfo.GetProcedure(name);
                }
            }

            if (procedure != null)
            {
                // A procedure with parameters needs exactly one value per parameter, each checked
                // by TypeFunc.CheckValue against the mapped CLR type, nullability and length at
                // OrderIndex - 1; a procedure without parameters accepts any values array, null
                // included.
                if (procedure.Parameters.Count > 0)
                {
                    if (parameters == null || parameters.Length != procedure.Parameters.Count)
                    {
                        throw new MitaroException($"procedure parameters not found");
                    }
                    else
                    {
                        foreach (var p in procedure.Parameters)
                        {
                            if (!TypeFunc.CheckValue(parameters[p.OrderIndex - 1], TypeMapper.GetSqlType(p.Type, DataBaseType.MySQL), p.IsNullable, p.Length))
                            {
                                throw new MitaroException($"procedure parameters name: {p.Name} error");
                            }
                        }
                    }
                }
            }
            else
            {
                throw new MitaroException($"procedure does not exists: {name}");
            }
            return procedure;
        }

        /// <summary>
        /// Expects an unopened connection: it opens it, runs the command once and disposes both
        /// command and connection, even on failure.
        /// </summary>
        private int ExecuteNonQuery(MySqlConnection sqlConnection, MySqlCommand sqlCommand)
        {
            try
            {
                sqlConnection.Open();
                return sqlCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new MitaroException(ex.Message);
            }
            finally
            {
                if(sqlCommand != null) sqlCommand.Dispose();
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
        }
    }
}
