/*
 * Runs SQL text, entity change queues, bulk inserts and stored procedures against Oracle. Each
 * call opens its own OracleConnection from the stored connection string and closes it before
 * returning. Commands come from CommonFactory, and single-command calls go through the private
 * ExecuteNonQuery, which opens, runs and disposes. Batches and entity queues run inside one
 * transaction that is committed at the end or rolled back on error, and most errors are rethrown
 * as MitaroException. Stored procedures are looked up through the shared ISchemaInfo, added to it
 * on first use, and checked against the given values before they run.
 */
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Functions;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Transactions;

namespace TorvaLin.Sql.DataAccess.Oracle
{
    internal class DataAccess : IDataAccess
    {
        /// <summary>
        /// Each method builds its own connection from this string, so no connection outlives a
        /// call.
        /// </summary>
        private readonly string connectionString;
        /// <summary>
        /// Schema source for procedure metadata; ProcedureCheck adds newly loaded procedures to it.
        /// </summary>
        private readonly ISchemaInfo _schemaInfo;

        public DataAccess(string connetStr, ISchemaInfo schemaInfo)
        {
            connectionString = connetStr;
            _schemaInfo = schemaInfo;
        }
        /// <summary>
        /// 执行脚本
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public int ExecNonQuery(string sql)
        {
            // The connection is opened inside ExecuteNonQuery, which returns the affected row
            // count.
            OracleConnection sqlConnection = new OracleConnection(connectionString);
            OracleCommand sqlCommand = CommonFactory.CreateCommand(sqlConnection, CommandType.Text, sql);
            return ExecuteNonQuery(sqlConnection, sqlCommand);
        }


        /// <summary>
        /// 执行脚本组；启用了事务
        /// </summary>
        /// <param name="sqlArray"></param>
        /// <returns></returns>
        public int ExecNonQuery(string[] sqlArray)
        {
            // Row counts from every statement are added up, e.g. 3 rows and then 2 rows returns 5.
            int result = 0;
            OracleConnection sqlConnection = new OracleConnection(connectionString);
            OracleTransaction sqlTransaction = null;
            try
            {
                sqlConnection.Open();
                // All statements share one transaction, so a failure in any of them also rolls
                // back the statements already run.
                sqlTransaction = sqlConnection.BeginTransaction();
                foreach (string item in sqlArray)
                {
                    OracleCommand sqlCommand = CommonFactory.CreateCommand(sqlConnection, sqlTransaction, item);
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
                    // The transaction is null if Open or BeginTransaction failed, so there is
                    // nothing to roll back.
                    sqlTransaction.Rollback();
                }
                // The driver exception is rethrown as an MitaroException holding only its message;
                // the stack trace and inner exception are dropped.
                throw new MitaroException(ex.Message);
            }
            finally
            {
                // On both success and failure, the transaction is disposed first and then the
                // connection is closed.
                if (sqlTransaction != null)
                {
                    sqlTransaction.Dispose();
                }
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// 执行CURD，事务处理
        /// </summary>
        /// <param name="instances">事务队列</param>
        /// <returns>操作行数</returns>
        public int TransCommit(ConcurrentQueue<MitaroEntity> instances)
        {
            // Drains the queue in FIFO order inside one transaction, the ambient one when there is
            // one. Insert and Update bind all
            // entity properties; Delete and UpdateWithSql bind only the key properties, or all of
            // them for a delete without keys; any other action runs the SQL with no parameters.
            int result = 0;
            OracleConnection sqlConnection = new OracleConnection(connectionString);
            OracleTransaction sqlTransaction = null;
            try
            {
                sqlConnection.Open();
                // When an ambient System.Transactions transaction exists, no local one is started
                // and sqlTransaction stays null. Commands then carry no OracleTransaction, and
                // commit or rollback is left to the surrounding scope.
                sqlTransaction = System.Transactions.Transaction.Current == null ? sqlConnection.BeginTransaction() : null;
                // The loop runs until the queue is empty, so entries enqueued while it runs are
                // also executed in this transaction.
                while (!instances.IsEmpty)
                {
                    if (instances.TryDequeue(out MitaroEntity instance))
                    {
                        OracleCommand sqlCommand;
                        // A delete of a type without keys matches every property, so all are bound.
                        if (instance.Action == Actions.Add || instance.Action == Actions.Update || instance.Action == Actions.Delete && !instance.Keys.HasValue())
                        {
                            sqlCommand = CommonFactory.CreateCommand(sqlConnection, sqlTransaction, instance.SqlText, instance.Data);
                        }
                        else if (instance.Action == Actions.Delete || instance.Action == Actions.UpdateWithSql)
                        {
                            sqlCommand = CommonFactory.CreateCommand(sqlConnection, sqlTransaction, instance.SqlText, instance.Data, instance.Keys);
                        }
                        else
                        {
                            sqlCommand = CommonFactory.CreateCommand(sqlConnection, sqlTransaction, instance.SqlText);
                        }
                        // Affected row counts are added up across all dequeued entities.
                        result += sqlCommand.ExecuteNonQuery();
                        sqlCommand.Dispose();
                    }
                    else
                    {
                        // TryDequeue fails here only if another consumer emptied the queue after
                        // the IsEmpty check.
                        throw new MitaroException("instances queue error!");
                    }
                }
                // Commits only the local transaction; in the ambient case this is skipped.
                sqlTransaction?.Commit();
                return result;
            }
            catch (Exception ex)
            {
                if (sqlTransaction != null)
                {
                    sqlTransaction.Rollback();
                }
                // The queue is emptied after a failure, so entities that did not run are dropped
                // rather than retried; writes queued while a commit succeeds stay queued.
                if (!instances.IsEmpty)
                {
                    instances.Clear();
                }
                throw new MitaroException(ex.Message);
            }
            finally
            {
                if (sqlTransaction != null)
                {
                    sqlTransaction.Dispose();
                }
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// 批量插入
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="tableName"></param>
        public void SqlBulkCopy(DataTable dt, string tableName)
        {
            OracleConnection sqlConnection = new OracleConnection(connectionString);
            try
            {
                sqlConnection.Open();
                using (OracleBulkCopy sqlBulkCopy = new OracleBulkCopy(sqlConnection))
                {
                    sqlBulkCopy.BatchSize = 10000;  //自定义一次批量插入数据库的记录数
                    sqlBulkCopy.DestinationTableName = tableName;  //数据库目标表名称

                    // Each DataTable column maps to a target column of the same name, so the
                    // source column names must match the target table's columns.
                    for (int i = 0; i < dt.Columns.Count; i++) //按数据源表列格式化映射信息
                    {
                        sqlBulkCopy.ColumnMappings.Add(dt.Columns[i].ColumnName, dt.Columns[i].ColumnName);
                    }
                    sqlBulkCopy.WriteToServer(dt);
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, errors here become a plain Exception that keeps only
                // the message.
                throw new Exception(ex.Message);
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
        /// 批量插入
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dataList"></param>
        public void SqlBulkCopy<T>(IList<T> dataList) where T : class
        {
            // Builds a DataTable from T's public properties and loads it into a table named
            // exactly after the type, e.g. class Orders goes to table Orders.
            var type = typeof(T);
            DataTable dt = new DataTable();
            PropertyInfo[] properties = type.GetProperties();
            foreach (var property in properties)
            {
                //判断类型是否带有问号变为泛型形式
                if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    // A DataColumn cannot hold Nullable<T>, so the underlying type is used, e.g.
                    // int? becomes an Int32 column, and null values are stored as DBNull below.
                    dt.Columns.Add(new DataColumn()
                    {
                        ColumnName = property.Name,
                        DataType = property.PropertyType.GetGenericArguments()[0]
                    });
                }
                else
                {
                    dt.Columns.Add(new DataColumn()
                    {
                        ColumnName = property.Name,
                        DataType = property.PropertyType
                    });
                }

            }
            // An empty list still produces a table with columns but no rows, and that table is
            // passed to the bulk copy.
            foreach (var item in dataList)
            {
                DataRow row = dt.NewRow();
                foreach (var property in properties)
                {
                    object propertyValue = property.GetValue(item);
                    row[property.Name] = propertyValue ?? DBNull.Value;
                }
                dt.Rows.Add(row);
            }
            SqlBulkCopy(dt, type.Name);
        }

        /// <summary>
        ///  执行不带参数的存储过程
        /// </summary>
        /// <param name="name"></param>
        /// <exception cref="MitaroException"></exception>
        public void ExecProcedure(string name)
        {
            // Passing null as the parameters makes ProcedureCheck throw if the procedure declares
            // any parameters.
            Procedure procedure = ProcedureCheck(name, null);
            OracleConnection sqlConnection = new OracleConnection(connectionString);
            OracleCommand sqlCommand = CommonFactory.CreateCommand(sqlConnection, procedure);
            ExecuteNonQuery(sqlConnection, sqlCommand);
        }
        /// <summary>
        /// 执行带参数的存储过程
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parameters"></param>
        /// <param name="hasOut"></param>
        /// <returns></returns>
        /// <exception cref="MitaroException"></exception>
        public object[] ExecProcedure(string name, object[] parameters, bool hasOut)//带参数
        {
            Procedure procedure = ProcedureCheck(name, parameters);
            if (procedure != null)
            {
                // hasOut picks the path: with output parameters the output values are returned,
                // and without them the result is null.
                if (hasOut)
                {
                    return ExecProcedureWithOutput(procedure, parameters);
                }
                else
                {
                    ExecProcedureOnlyInput(procedure, parameters);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// 只含有输入参数的存储过程
        /// </summary>
        /// <param name="procedure"></param>
        /// <param name="parameters"></param>
        private void ExecProcedureOnlyInput(Procedure procedure, object[] parameters)
        {
            OracleConnection sqlConnection = new OracleConnection(connectionString);
            OracleCommand sqlCommand = CommonFactory.CreateCommand(sqlConnection, procedure, parameters);
            ExecuteNonQuery(sqlConnection, sqlCommand);
        }
        /// <summary>
        /// 包含输出参数的存储过程
        /// </summary>
        /// <param name="procedure"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        /// <exception cref="MitaroException"></exception>
        private object[] ExecProcedureWithOutput(Procedure procedure, object[] parameters)
        {
            // The result has one slot per output parameter, filled in the procedure's parameter
            // order; e.g. parameters (in a, out b, out c) give [b, c].
            int outNum = procedure.Parameters.Where(x => x.IsOutput).Count();
            object[] outArry = new object[outNum];
            OracleConnection sqlConnection = new OracleConnection(connectionString);
            OracleCommand sqlCommand = CommonFactory.CreateCommand(sqlConnection, procedure, parameters);
            try
            {
                sqlConnection.Open();
                sqlCommand.ExecuteNonQuery();
                int i = 0;
                foreach (ProcedureParameter x in procedure.Parameters.Where(x => x.IsOutput))
                {
                    outArry[i] = sqlCommand.Parameters[("@" + x.Name)].Value;
                    i++;
                }
                sqlCommand.Dispose();
                return outArry;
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
        /// <summary>
        /// 检查存储过程是否存在及存在的存储过程是否包含存在的参数组合
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private Procedure ProcedureCheck(string name, object[] parameters)
        {
            // The procedure is looked up first in the schema store. If it is missing, it is loaded
            // through GetProcedureInfo, the first match is added, and it is read back, so the
            // stored instance is the one returned.
            Procedure procedure = _schemaInfo.GetProcedure(name);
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
                    // The value count must equal the parameter count exactly. Each value is then
                    // checked against its mapped type, nullability and length, and the first
                    // failure throws an error naming that parameter.
                    if (parameters != null && parameters.Length == procedure.Parameters.Count)
                    {
                        foreach (ProcedureParameter item in procedure.Parameters)
                        {
                            if (!parameters[item.OrderIndex - 1].CheckValue(TypeMapper.GetSqlType(item.Type, DataBaseType.Oracle), item.IsNullable, item.Length))
                            {
                                throw new MitaroException("procedure parameters  name: " + item.Name + " error");
                            }
                        }
                        return procedure;
                    }
                    else
                    {
                        throw new MitaroException("procedure parameters not found");
                    }
                }
                // A procedure with no parameters is returned whatever values were passed.
                return procedure;
            }
            else
            {
                throw new MitaroException("procedure not exists: " + name);
            }
        }
        /// <summary>
        /// 最终的执行方法
        /// </summary>
        /// <param name="sqlConnection"></param>
        /// <param name="sqlCommand"></param>
        /// <returns></returns>
        /// <exception cref="MitaroException"></exception>
        private int ExecuteNonQuery(OracleConnection sqlConnection, OracleCommand sqlCommand)
        {
            // Open is inside the try, so a connection failure also becomes a MitaroException. The
            // finally block disposes the command and closes the connection in every case.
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
