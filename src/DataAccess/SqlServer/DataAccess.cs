/*
 * Runs SQL against SQL Server: single statements, statement batches, queued entity writes inside
 * one transaction, bulk copies and stored procedure calls. Every method opens its own
 * SqlConnection from the stored connection string and closes and disposes it before returning, so
 * no connection is shared between calls. Stored procedures are looked up through ISchemaInfo,
 * loaded and registered on first use, and their arguments are checked against the parameter
 * metadata before a command runs. Most failures are rethrown as MitaroException carrying only the
 * inner message.
 */
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Functions;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TorvaLin.Sql.DataAccess.SqlServer
{
    internal class DataAccess : IDataAccess
    {
        private readonly string connectionString;
        private readonly ISchemaInfo _schemaInfo;

        public DataAccess(string connetStr, ISchemaInfo schemaInfo)
        {
            connectionString = connetStr;
            _schemaInfo = schemaInfo;
        }

        /// <summary>
        /// Opens, runs and disposes through ExecuteNonQuery and returns the affected-row count.
        /// </summary>
        public int ExecNonQuery(string sql)
        {
            var sqlConnection = new SqlConnection(connectionString);
            var sqlCommand = CommonFactory.CreateCommand(sqlConnection, CommandType.Text, sql);
            return ExecuteNonQuery(sqlConnection, sqlCommand);
        }

        /// <summary>
        /// sql事务
        /// </summary>
        /// <param name="sqlArray"></param>
        /// <returns></returns>
        public int ExecNonQuery(string[] sqlArray)
        {
            // Runs the statements in array order inside one transaction and returns the sum of
            // their affected-row counts. Any failure rolls all of them back. An empty array
            // commits an empty transaction and returns 0.
            int result = 0;
            var sqlConnection = new SqlConnection(connectionString);
            SqlTransaction? sqlTransaction = null;
            try
            {
                sqlConnection.Open();
                sqlTransaction = sqlConnection.BeginTransaction();
                foreach (var item in sqlArray)
                {
                    var sqlCommand = CommonFactory.CreateCommand(sqlConnection, sqlTransaction, item);
                    result += sqlCommand.ExecuteNonQuery();
                    sqlCommand.Dispose();
                }
                sqlTransaction.Commit();
                return result;
            }
            catch (Exception ex)
            {
                if (sqlTransaction != null)
                {
                    sqlTransaction.Rollback();
                }
                // Only the message survives; the caught exception is not attached as an inner
                // exception.
                throw new MitaroException(ex.Message);
            }
            finally
            {
                sqlTransaction?.Dispose();
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Drains the queue inside one transaction (the ambient one, when there is one); each
        /// entity's Action decides how its Data is bound to its SqlText.
        /// </summary>
        public int TransCommit(ConcurrentQueue<MitaroEntity> instances)
        {
            // Returns the total affected-row count of every entity dequeued in this call.
            int result = 0;
            var sqlConnection = new SqlConnection(connectionString);
            SqlTransaction? sqlTransaction = null;
            try
            {
                sqlConnection.Open();
                // Inside an ambient System.Transactions scope no local transaction is begun and
                // commands run with a null transaction. This relies on the connection enlisting
                // when it opens; the scope's owner decides the commit.
                sqlTransaction = System.Transactions.Transaction.Current == null ? sqlConnection.BeginTransaction() : null;
                while (!instances.IsEmpty)
                {
                    if (instances.TryDequeue(out var item))
                    {
                        SqlCommand sqlCommand;
                        // A delete of a type without keys matches every property, so all are bound.
                        if (item.Action == Actions.Add || item.Action == Actions.Update || item.Action == Actions.Delete && !item.Keys.HasValue())
                        {
                            sqlCommand = CommonFactory.CreateCommand(sqlConnection, sqlTransaction, item.SqlText, item.Data);
                        }
                        else if (item.Action == Actions.Delete || item.Action == Actions.UpdateWithSql)
                        {
                            // Deletes that carry keys, and UpdateWithSql, bind only the key
                            // properties by name. Any other action runs its text with no
                            // parameters.
                            sqlCommand = CommonFactory.CreateCommand(sqlConnection, sqlTransaction, item.SqlText, item.Data, item.Keys);
                        }
                        else
                        {
                            sqlCommand = CommonFactory.CreateCommand(sqlConnection, sqlTransaction, item.SqlText);
                        }
                        result += sqlCommand.ExecuteNonQuery();
                        sqlCommand.Dispose();
                    }
                    else
                    {
                        // TryDequeue fails only if another consumer empties the queue between the
                        // IsEmpty check and the dequeue; that case aborts the whole commit.
                        throw new MitaroException("instances queue error!");
                    }
                }
                sqlTransaction?.Commit();
                return result;
            }
            catch (Exception ex)
            {
                if (sqlTransaction != null)
                {
                    sqlTransaction.Rollback();
                }
                // The queue is cleared after a failure, so entities not yet run are discarded, not
                // retried; writes queued while a commit succeeds stay queued.
                if (!instances.IsEmpty)
                {
                    instances.Clear();
                }
                throw new MitaroException("data commit error, msg:" + ex.Message);
            }
            finally
            {
                sqlTransaction?.Dispose();
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Columns are mapped to destination columns of the same name, so every DataTable column
        /// must exist in the target table. Rows are sent in batches of 10000. Failures surface as a
        /// plain Exception, not MitaroException.
        /// </summary>
        public void SqlBulkCopy(DataTable dt, string tableName)
        {
            var sqlConnection = new SqlConnection(connectionString);
            try
            {
                sqlConnection.Open();
                using (var bulk = new SqlBulkCopy(sqlConnection))
                {
                    bulk.BatchSize = 10000;
                    bulk.DestinationTableName = tableName;
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        bulk.ColumnMappings.Add(dt.Columns[i].ColumnName, dt.Columns[i].ColumnName);
                    }
                    bulk.WriteToServer(dt);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("sql bulk error,msg:" + ex.Message);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds a DataTable from T's public properties and writes it to the table named after T's
        /// class name. Nullable&lt;&gt; properties use their underlying type, so an int? property
        /// becomes an int column. Null values become DBNull.
        /// </summary>
        public void SqlBulkCopy<T>(IList<T> dataList) where T : class
        {
            var type = typeof(T);
            DataTable dt = new DataTable();
            var ps = type.GetProperties();
            foreach (var item in ps)
            {
                if (item.PropertyType.IsGenericType && item.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    dt.Columns.Add(new DataColumn() { ColumnName = item.Name, DataType = item.PropertyType.GetGenericArguments()[0] });
                }
                else
                {
                    dt.Columns.Add(new DataColumn() { ColumnName = item.Name, DataType = item.PropertyType });
                }
            }
            foreach (var item in dataList)
            {
                var dr = dt.NewRow();
                foreach (var p in ps)
                {
                    var parval = p.GetValue(item);
                    dr[p.Name] = parval == null ? DBNull.Value : parval;
                }
                dt.Rows.Add(dr);
            }
            SqlBulkCopy(dt, type.Name);
        }

        /// <summary>
        /// Meant for procedures without parameters: ProcedureCheck with null values throws if the
        /// procedure declares any.
        /// </summary>
        public void ExecProcedure(string name)
        {
            var procedure = ProcedureCheck(name, null);
            var sqlConnection = new SqlConnection(connectionString);
            var sqlCommand = CommonFactory.CreateCommand(sqlConnection, procedure);
            ExecuteNonQuery(sqlConnection, sqlCommand);
        }

        /// <summary>
        /// Returns the output values only when hasOut is true; otherwise the procedure runs and
        /// null is returned.
        /// </summary>
        public object[]? ExecProcedure(string name, object[] parameters, bool hasOut)
        {
            var procedure = ProcedureCheck(name, parameters);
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
            return null;
        }

        private void ExecProcedureOnlyInput(Procedure procedure, object[] parameters)
        {
            var sqlConnection = new SqlConnection(connectionString);
            var sqlCommand = CommonFactory.CreateCommand(sqlConnection, procedure, parameters);
            ExecuteNonQuery(sqlConnection, sqlCommand);
        }

        private object[]? ExecProcedureWithOutput(Procedure procedure, object[] parameters)
        {
            var count = procedure.Parameters.Where(x => x.IsOutput).Count();
            var result = new object[count];
            var sqlConnection = new SqlConnection(connectionString);
            var sqlCommand = CommonFactory.CreateCommand(sqlConnection, procedure, parameters);
            try
            {
                sqlConnection.Open();
                sqlCommand.ExecuteNonQuery();
                count = 0;
                foreach (var par in procedure.Parameters.Where(x => x.IsOutput))
                {
                    result[count] = sqlCommand.Parameters["@" + par.Name].Value;
                    count++;
                }
                sqlCommand.Dispose();
                return result;
            }
            catch (Exception ex)
            {
                throw new MitaroException("exec procedure error, name:" + procedure.Name + ", msg:" + ex.Message);
            }
            finally
            {
                sqlCommand?.Dispose();
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Checks the schema cache first. On a miss it loads metadata with GetProcedureInfo,
        /// registers it and reads it back from the cache. A procedure with parameters needs exactly
        /// that many values, each passing TypeFunc.CheckValue for its mapped type, nullability and
        /// length. A procedure without parameters accepts any value array. An unknown procedure
        /// throws.
        /// </summary>
        private Procedure? ProcedureCheck(string name, object[]? parameters)
        {
            var procedure = _schemaInfo.GetProcedure(name);
            if (procedure == null)
            {
                procedure = _schemaInfo.GetProcedureInfo(name).FirstOrDefault();
                if (procedure != null)
                {
                    _schemaInfo.AddProcedure(procedure);
                    procedure = _schemaInfo.GetProcedure(name);
                }
            }
            if (procedure != null)
            {
                if (procedure.Parameters.Count > 0)
                {
                    if (parameters != null && parameters.Length == procedure.Parameters.Count)
                    {
                        foreach (var item in procedure.Parameters)
                        {
                            // Values are matched by 1-based OrderIndex, so the parameter with
                            // OrderIndex 2 is checked against parameters[1].
                            if (!TypeFunc.CheckValue(parameters[item.OrderIndex - 1], TypeMapper.GetSqlType(item.Type, DataBaseType.SqlServer), item.IsNullable, item.Length))
                            {
                                throw new MitaroException("procedure parameters  name: " + item.Name + " error");
                            }
                        }
                    }
                    else
                    {
                        throw new MitaroException("procedure name:" + name + ", parameters not found");
                    }
                }
            }
            else
            {
                throw new MitaroException("procedure not exists: " + name);
            }

            return procedure;
        }

        /// <summary>
        /// Shared by the single-command paths. It opens the connection, runs the command and
        /// disposes both, whether the command succeeds or throws.
        /// </summary>
        private int ExecuteNonQuery(SqlConnection sqlConnection, SqlCommand sqlCommand)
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
                sqlCommand?.Dispose();
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
        }
    }
}
