/*
 * Runs SQL text against SQL Server and turns the results into typed objects, lists, a DataTable or
 * single scalar values. Each public call opens and closes its own SqlConnection built from the
 * connection string given at construction, so calls share no open state. Row mapping uses builders
 * created once from the reader's columns and reused for each row. The count, sum, max, min and
 * exists helpers all go through one private scalar query. Exceptions raised while running a query
 * are rethrown as MitaroException.
 */
using System.Text;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Functions;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Collections;

namespace TorvaLin.Sql.DataAccess.SqlServer
{
    /// <summary>
    /// SqlServer数据库操作
    /// </summary>
    internal class DataQuery : IDataQuery
    {
        #region Constructor
        /// <summary>
        /// Set only by the string constructor; the parameterless constructor leaves it null, so
        /// queries need an instance built with a connection string.
        /// </summary>
        private readonly string connectionString;
        public DataQuery() { }
        public DataQuery(string connetStr)
        {
            connectionString = connetStr;
        }
        #endregion

        #region  IDataQuery 成员

        /// <summary>
        /// Creates a List of the runtime type through reflection and returns it as object, so
        /// callers that only know the type at run time still get a typed list. Returns null when
        /// the query yields no rows, whereas the generic GetList returns an empty list.
        /// </summary>
        public object GetList(Type type, string sql)
        {
            using SqlConnection conn = new (connectionString);
            using SqlCommand command = CommonFactory.CreateCommand(conn, CommandType.Text, sql);
            try
            {
                conn.Open();
                using SqlDataReader dr = command.ExecuteReader();
                if (dr != null && dr.HasRows)
                {
                    if (Activator.CreateInstance(typeof(List<>).MakeGenericType(type)) is IList buildList)
                    {
                        // The builder is made once from the reader's column layout before the
                        // first Read and reused for every row.
                        var emitBuilder = EmitBuilder.CreateBuilder(type, dr);
                        while (dr.Read())
                        {
                            var entity = emitBuilder.Build(dr);
                            buildList.Add(entity);
                        }
                        return buildList;
                    }
                    return null;
                }
                return null;
            }
            catch (Exception ex)
            {
                // Only the message is kept; the original exception type and stack are not carried
                // into the MitaroException.
                throw new MitaroException(ex.Message);
            }
            finally
            {
                command?.Dispose();
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// SqlDataAdapter.Fill opens the closed connection itself, so no explicit Open is needed.
        /// dt stays null when the statement produces no result set, because Tables.Count is then 0.
        /// </summary>
        public DataTable GetRows(string sql)
        {
            using SqlConnection conn = new (connectionString);
            try
            {
                DataTable dt = null;
                DataSet ds = new DataSet();
                var ad = new SqlDataAdapter(sql, conn);
                ad.Fill(ds, "ds");
                if (ds != null && ds.Tables.Count > 0)
                    dt = ds.Tables[0];
                return dt;
            }
            catch (Exception ex)
            {
                throw new MitaroException(ex.Message);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        public int GetCount(string sql)
        {
            // ExecuteScalar gives null when no rows come back, which counts as 0; otherwise a
            // boxed int or long such as 5L converts to 5.
            object obj = GetValue(sql);
            if (obj == null)
                return 0;
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// Null means the query returned no rows. SUM over no matching rows gives DBNull, which
        /// also gives null.
        /// </summary>
        public decimal? GetSum(string sql)
        {
            object obj = GetValue(sql);
            if (obj != null && obj != DBNull.Value)
                return Convert.ToDecimal(obj);
            return null;
        }

        public string GetMax(string sql)
        {
            // Gives null when no rows return. Any other value is turned into text with ToString,
            // so dates and decimals follow the current culture's format.
            object obj = GetValue(sql);
            return obj?.ToString();
        }

        public string GetMin(string sql)
        {
            object obj = GetValue(sql);
            return obj?.ToString();
        }
        
        public bool GetExists(string sql)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("Select ");
            // The caller's query becomes the EXISTS subquery. For example, "select Id from T where
            // Id = 3" yields "Select Case When Exists(select Id from T where Id = 3) Then 1 Else 0
            // End", so the server returns a single 1 or 0 instead of the rows.
            strSql.AppendFormat("Case When Exists({0}) Then 1 ", sql);
            strSql.Append("Else 0 End");

            object value = GetValue(strSql.ToString());

            // Compared as text so the check does not depend on the CLR type the scalar arrives as.
            return value != null && value.ToString().Equals("1");
        }

        /// <summary>
        /// Maps only the first row and ignores any further rows; returns null when the result has
        /// no rows.
        /// </summary>
        public T GetEntity<T>(string sql) where T : class
        {
            using SqlConnection conn = new (connectionString);
            using SqlCommand command = CommonFactory.CreateCommand(conn, CommandType.Text, sql);
            try
            {
                conn.Open();
                using SqlDataReader dr = command.ExecuteReader();
                if (dr != null && dr.HasRows)
                {
                    var builder = InstanceBuilder<T>.CreateBuilder(dr);
                    if (dr.Read())
                        return builder.Build(dr);
                }
            }
            catch (Exception ex)
            {
                throw new MitaroException(ex.Message);
            }
            finally
            {
                command?.Dispose();
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an empty list rather than null when no rows come back, so callers can iterate
        /// without a null check.
        /// </summary>
        public IList<T> GetList<T>(string sql) where T : class
        {
            using SqlConnection conn = new (connectionString);
            using SqlCommand command = CommonFactory.CreateCommand(conn, CommandType.Text, sql);
            try
            {
                conn.Open();
                using SqlDataReader dr = command.ExecuteReader();
                if (dr != null && dr.HasRows)
                {
                    IList<T> buildList = new List<T>();
                    var builder = InstanceBuilder<T>.CreateBuilder(dr);
                    while (dr.Read())
                    {
                        var entity = builder.Build(dr);
                        buildList.Add(entity);
                    }
                    return buildList;
                }
                return new List<T>();
            }
            catch (Exception ex)
            {
                throw new MitaroException(ex.Message);
            }
            finally
            {
                command?.Dispose();
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        #endregion

        #region Private Method
        /// <summary>
        /// ExecuteScalar returns the first column of the first row. It gives null when there is no
        /// row and DBNull.Value when that cell is SQL NULL.
        /// </summary>
        private object GetValue(string sql)
        {
            using SqlConnection conn = new (connectionString);
            using SqlCommand command = CommonFactory.CreateCommand(conn, CommandType.Text, sql);
            try
            {
                conn.Open();
                return command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                throw new MitaroException(ex.Message);
            }
            finally
            {
                command?.Dispose();
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }
        #endregion
    }
}
