/*
 * Runs SQL text against MySQL and turns the results into mapped objects, lists, a DataTable or
 * single scalar values. Every public method opens its own connection from the stored connection
 * string, runs one command and closes the connection before returning, so the connection string is
 * the only state shared between calls. Row-to-object mapping is handed to builders that are
 * created once per reader from its columns and reused for each row. The scalar helpers all go
 * through GetValue and differ only in how they convert its result. Any failure is rethrown as
 * MitaroException.
 */
using TorvaLin.Sql.Configurations;
using TorvaLin.Sql.Domains;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using MySql.Data.MySqlClient;

namespace TorvaLin.Sql.DataAccess.MySQL
{
    /// <summary>
    /// 数据查询命令类
    /// </summary>
    internal class DataQuery : IDataQuery
    {
        /// <summary>
        /// Set only by the one-argument constructor; the parameterless constructor leaves it null.
        /// </summary>
        private readonly string connectionString;
        public DataQuery() { }
        public DataQuery(string connetStr)
        {
            connectionString = connetStr;
        }
        /// <summary>
        /// 获取对象集合
        /// </summary>
        /// <param name="type"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public object GetList(Type type, string sql)
        {
            MySqlConnection connection = new MySqlConnection(connectionString);
            MySqlCommand command = CommonFactory.CreateCommand(connection, CommandType.Text, sql);
            try
            {
                connection.Open();
                using MySqlDataReader dr = command.ExecuteReader();
                if (dr != null && dr.HasRows)
                {
                    // Builds a List of the given element type at run time, so rows of a type known
                    // only as a Type object can still be collected; the caller receives it as a
                    // plain object.
                    if (Activator.CreateInstance(typeof(List<>).MakeGenericType(type)) is not IList res)
                    {
                        return null;
                    }
                    // The builder is made once from the reader's columns and reused for each row,
                    // so the work per row is only the mapping itself.
                    Functions.EmitBuilder eb = Functions.EmitBuilder.CreateBuilder(type, dr);
                    while (dr.Read())
                    {
                        res.Add(eb.Build(dr));
                    }
                    return res;
                }
                // Unlike GetList<T>, which gives an empty list, this overload returns null when
                // the query yields no rows.
                return null;
            }
            catch (Exception ex)
            {
                // Only the message is carried into MitaroException; the original exception and its
                // stack trace are not kept.
                throw new MitaroException(ex.Message);
            }
            finally
            {
                // By the time this runs, the reader has already been disposed by its using
                // declaration; the command and connection are released here on success and on
                // failure alike.
                command?.Dispose();
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }
        /// <summary>
        /// 获取表结果集
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable GetRows(string sql)
        {
            MySqlConnection connection = new MySqlConnection(connectionString);
            try
            {
                DataSet ds = new DataSet();
                // The adapter opens the closed connection itself for Fill and closes it again
                // afterwards, so no Open call is needed here.
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, connection);
                adapter.Fill(ds, "ds");
                // Fill names the first result table "ds", which is Tables[0]; any further result
                // sets are not returned.
                return ds?.Tables[0];
            }
            catch (Exception ex)
            {
                // Errors from Fill, such as invalid SQL, are wrapped the same way as in the other
                // queries, and only the message is kept.
                throw new MitaroException(ex.Message);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }
        /// <summary>
        /// 获取记录数
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public int GetCount(string sql)
        {
            object value = GetValue(sql);
            // COUNT(*) comes back from MySQL as a 64-bit integer, and Convert.ToInt32 narrows it:
            // 42L gives 42, while a count above int.MaxValue throws OverflowException. A query
            // with no row gives 0.
            return value == null ? 0 : Convert.ToInt32(value);
        }
        /// <summary>
        /// 获取总和
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public decimal? GetSum(string sql)
        {
            object value = GetValue(sql);
            // Null, or the DBNull of a sum over no rows, gives a null sum instead of 0, so "no
            // value" can be told apart from a zero total.
            return value == null || value == DBNull.Value ? null : Convert.ToDecimal(value);
        }
        /// <summary>
        /// 获取最大值
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public string GetMax(string sql)
        {
            object value = GetValue(sql);
            // When there is no row, this returns an empty string, whereas GetMin returns null; a
            // SQL NULL (DBNull) also becomes an empty string through ToString.
            return value == null ? "" : value.ToString();
        }
        /// <summary>
        /// 获取最小值
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public string GetMin(string sql)
        {
            object value = GetValue(sql);
            // Returns null only when the query yields no row; a SQL NULL comes back as DBNull,
            // whose text is an empty string.
            return value?.ToString();
        }
        /// <summary>
        /// 对象是否存在
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public bool GetExists(string sql)
        {
            object value = GetValue(sql);
            // True only when the scalar's text is exactly "1": an integer 1 passes, but 2, "1.0"
            // or DBNull (empty text) all give false.
            return value != null && value.ToString().Equals("1");
        }
        /// <summary>
        /// 获取对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sql"></param>
        /// <returns></returns>
        public T GetEntity<T>(string sql)
        where T : class
        {
            MySqlConnection connection = new MySqlConnection(connectionString);
            MySqlCommand command = CommonFactory.CreateCommand(connection, CommandType.Text, sql);
            try
            {
                connection.Open();
                using MySqlDataReader dr = command.ExecuteReader();
                if (dr != null && dr.HasRows)
                {
                    Functions.InstanceBuilder<T> instanceBuilder = Functions.InstanceBuilder<T>.CreateBuilder(dr);
                    // Only the first row is mapped: the loop returns on its first pass and leaves
                    // any further rows unread.
                    while (dr.Read())
                    {
                        return instanceBuilder.Build(dr);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new MitaroException(ex.Message);
            }
            finally
            {
                command?.Dispose();
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
            // Reached only when the query yields no rows; the default of a class type is null.
            return default;
        }
        /// <summary>
        /// 获取对象集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sql"></param>
        /// <returns></returns>
        public IList<T> GetList<T>(string sql)
        where T : class
        {
            using MySqlConnection connection = new MySqlConnection(connectionString);
            MySqlCommand command = CommonFactory.CreateCommand(connection, CommandType.Text, sql);
            try
            {
                connection.Open();
                using MySqlDataReader dr = command.ExecuteReader();
                if (dr != null && dr.HasRows)
                {
                    IList<T> res = new List<T>();
                    Functions.InstanceBuilder<T> instanceBuilder = Functions.InstanceBuilder<T>.CreateBuilder(dr);
                    while (dr.Read())
                    {
                        res.Add(instanceBuilder.Build(dr));
                    }
                    return res;
                }
                // An empty result gives an empty list rather than null, so callers can enumerate
                // it without a null check.
                return new List<T>();
            }
            catch (Exception ex)
            {
                throw new MitaroException(ex.Message);
            }
            finally
            {
                command?.Dispose();
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }
        /// <summary>
        /// 执行查询语句 并返回第一行第一列的值
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        private object GetValue(string sql)
        {
            MySqlConnection connection = new MySqlConnection(connectionString);
            MySqlCommand command = CommonFactory.CreateCommand(connection, CommandType.Text, sql);
            try
            {
                connection.Open();
                // ExecuteScalar reads the first column of the first row. It gives null when there
                // is no row and DBNull.Value when that cell is SQL NULL, which is why the callers
                // test for both.
                return command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                throw new MitaroException(ex.Message);
            }
            finally
            {
                command?.Dispose();
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }
    }
}
