/*
 * Runs SQL text against Oracle and turns the results into typed objects, a DataTable or a single
 * scalar. The list and entity readers map each row with a builder made from the reader's columns.
 * The aggregate helpers all go through GetValue, which returns the first column of the first row.
 * Each call opens its own connection from the stored string and releases it in finally.
 */
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Functions;

using Oracle.ManagedDataAccess.Client;
using System.Data;


namespace TorvaLin.Sql.DataAccess.Oracle {
	/// <summary>
	/// Every call opens and closes its own connection; all provider errors are rethrown as
	/// MitaroException with only the message kept.
	/// </summary>
	internal class DataQuery : IDataQuery {

		/// <summary>
		/// Left null by the parameterless constructor.
		/// </summary>
		private readonly string connectionString;
		public DataQuery() {
		}
		public DataQuery(string connetStr) {
			connectionString = connetStr;
		}

		public object? GetList(Type type, string sql) {
			var oracleConn = new OracleConnection(connectionString);
			var oracleCmd = CommonFactory.CreateCommand(oracleConn, CommandType.Text, sql);
			try {
				oracleConn.Open();
				using (var oracleReader = oracleCmd.ExecuteReader()) {
					if (oracleReader != null && oracleReader.HasRows) {
						// The element type is only known at run time, so List<type> is created by
						// reflection and filled through IList.
						var result = (System.Activator.CreateInstance(typeof(List<>).MakeGenericType(type)) as System.Collections.IList)!;
						var builder = EmitBuilder.CreateBuilder(type!, oracleReader);
						while (oracleReader.Read()) {
							result.Add(builder.Build(oracleReader));
						}
						return result;
					}
					// No rows gives null, not an empty list; DataCache.InitData treats that null
					// as zero rows.
					return null;
				}
			} catch (Exception e) {
				throw new MitaroException(e.Message);
			} finally {
				oracleCmd?.Dispose();
				if (oracleConn != null) {
					oracleConn.Close();
					oracleConn.Dispose();
				}
			}
		}

		public DataTable GetRows(string sql) {
			var oracleConn = new OracleConnection(connectionString);
			try {
				var ds = new DataSet();
				var adapter = new OracleDataAdapter(sql, oracleConn);
				// The adapter opens and closes the connection itself during Fill, so no Open call
				// comes first.
				adapter.Fill(ds, "ds");
				return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null!;
			} catch (Exception e) {
				throw new MitaroException(e.Message);
			} finally {
				if (oracleConn != null) {
					oracleConn.Close();
					oracleConn.Dispose();
				}
			}
		}

		public int GetCount(string sql) {
			var result = GetValue(sql);
			// No row gives 0.
			return result != null ? Convert.ToInt32(result) : 0;
		}

		public decimal? GetSum(string sql) {
			var result = GetValue(sql);
			// A SUM over no rows gives SQL NULL, which arrives as DBNull and is returned as null.
			return result != null && result != DBNull.Value ? Convert.ToDecimal(result) : null;
		}

		public string? GetMax(string sql) {
			var result = GetValue(sql);
			// A NULL result arrives as DBNull, whose ToString is an empty string, not null.
			return result?.ToString();
		}

		public string? GetMin(string sql) {
			var result = GetValue(sql);
			return result?.ToString();
		}

		public bool GetExists(string sql) {
			var result = GetValue(sql);
			// True only when the scalar's text is exactly "1"; a 0, any other value, or no row
			// gives false.
			return result != null && result.ToString()!.Equals("1");
		}

		public T? GetEntity<T>(string sql) where T : class {
			var oracleConn = new OracleConnection(connectionString);
			var oracleCmd = CommonFactory.CreateCommand(oracleConn, CommandType.Text, sql);
			try {
				oracleConn.Open();
				using (var oracleReader = oracleCmd.ExecuteReader()) {
					if (oracleReader != null && oracleReader.HasRows) {
						var builder = InstanceBuilder<T>.CreateBuilder(oracleReader);
						while (oracleReader.Read()) {
							// Returns on the first Read, so only the first row is mapped and any
							// others are ignored.
							return builder.Build(oracleReader);
						}
					}
					return null;
				}
			} catch (Exception e) {
				throw new MitaroException(e.Message);
			} finally {
				oracleCmd?.Dispose();
				if (oracleConn != null) {
					oracleConn.Close();
					oracleConn.Dispose();
				}
			}
		}

		public IList<T>? GetList<T>(string sql) where T : class {
			using (var oracleConn = new OracleConnection(connectionString)) {
				var oracleCmd = CommonFactory.CreateCommand(oracleConn, CommandType.Text, sql);
				try {
					oracleConn.Open();
					using (var oracleReader = oracleCmd.ExecuteReader()) {
						if (oracleReader != null && oracleReader.HasRows) {
							IList<T> entities = new List<T>();
							var builder = InstanceBuilder<T>.CreateBuilder(oracleReader);
							while (oracleReader.Read()) {
								entities.Add(builder.Build(oracleReader));
							}
							return entities;
						}
						// No rows gives an empty list here, unlike the non-generic GetList, which
						// returns null.
						return new List<T>();
					}
				} catch (Exception e) {
					throw new MitaroException(e.Message);
				} finally {
					oracleCmd?.Dispose();
					if (oracleConn != null) {
						oracleConn.Close();
						oracleConn.Dispose();
					}
				}
			}
		}

		private object? GetValue(string sql) {
			var oracleConn = new OracleConnection(connectionString);
			var oracleCmd = CommonFactory.CreateCommand(oracleConn, CommandType.Text, sql);
			try {
				oracleConn.Open();
				// ExecuteScalar returns null when the query finds no rows.
				return oracleCmd.ExecuteScalar();
			} catch (Exception e) {
				throw new MitaroException(e.Message);
			} finally {
				oracleCmd?.Dispose();
				if (oracleConn != null) {
					oracleConn.Close();
					oracleConn.Dispose();
				}
			}
		}
	}
}
