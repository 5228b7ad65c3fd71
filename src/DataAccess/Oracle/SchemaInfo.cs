/*
 * Loads Oracle schema metadata (tables with their columns, procedures with their parameters, and
 * computed columns), caches it in memory, and renders cached tables into C# entity source files.
 * Init must run first: it stores the connection string and statement provider, resolves
 * ConnectionInfo, then reads procedures and tables and caches each in name order. GetTableInfo and
 * GetProcedureInfo read ConnectionInfo.UserName, so calling them before GetConnectionInfo succeeds
 * throws NullReferenceException. The caches are concurrent dictionaries keyed by object id or a
 * running number, while name lookups scan their values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Functions;
using BrileRen.FrameWork.Domains;

namespace TorvaLin.Sql.DataAccess.Oracle
{
    internal class SchemaInfo : ISchemaInfo
    {
        #region Fields
        /// <summary>
        /// Keyed by Procedure.KeyId; because AddProcedure uses TryAdd, a second procedure with the
        /// same id is dropped and the first one stays.
        /// </summary>
        private readonly ConcurrentDictionary<int, Procedure> procedureContainer = new ConcurrentDictionary<int, Procedure>();
        private readonly ConcurrentDictionary<int, TableInfo> tableContainer = new ConcurrentDictionary<int, TableInfo>();
        private string _connectionString;
        private ISqlStatement _sqlStatement;
        /// <summary>
        /// Keyed by a running number rather than by table and column, so IsComputedColumn has to
        /// scan every value to answer.
        /// </summary>
        private readonly ConcurrentDictionary<int, ComputedColumn> computedColumns = new ConcurrentDictionary<int, ComputedColumn>();
        #endregion Fields

        #region Properties
        public ConnectionInfo ConnectionInfo { get; private set; }
        #endregion Properties

        #region Method
        /// <summary>
        /// Each cached table yields two entries, "Name" and "NameQuery". Dictionary.Add throws
        /// ArgumentException on a repeated key, for example tables named "Order" and "OrderQuery"
        /// both producing "OrderQuery".
        /// </summary>
        public void ToEntity(string fullNamespace, string fileFullPath, bool fileOverwrite = false)
        {
            var dictionary = new Dictionary<string, string>();
            if (!this.tableContainer.IsEmpty)
            {
                foreach (var table in this.tableContainer.Values.OrderBy(x => x.Name))
                {
                    dictionary.Add(table.Name, CommonFactory.CreateEntity(fullNamespace, table));
                    dictionary.Add(table.Name + "Query", CommonFactory.CreateQueryEntity(fullNamespace, table));
                }
            }
            SaveEntityToFile(dictionary, fileFullPath, fileOverwrite);
        }

        /// <summary>
        /// Only cached tables whose name matches an entry of tables exactly (ordinal,
        /// case-sensitive) are rendered. Names with no cached table are ignored, and a null array
        /// throws ArgumentNullException.
        /// </summary>
        public void ToEntity(string fullNamespace, string fileFullPath, string[] tables, bool fileOverwrite = false)
        {
            var dictionary = new Dictionary<string, string>();
            if (!this.tableContainer.IsEmpty)
            {
                foreach (var table in this.tableContainer.Values.OrderBy(x => x.Name))
                {
                    if (tables.Any(t => t.Equals(table.Name)))
                    {
                        dictionary.Add(table.Name, CommonFactory.CreateEntity(fullNamespace, table));
                        dictionary.Add(table.Name + "Query", CommonFactory.CreateQueryEntity(fullNamespace, table));
                    }
                }
            }
            SaveEntityToFile(dictionary, fileFullPath, fileOverwrite);
        }

        /// <summary>
        /// fileFullPath is a directory; each key becomes "&lt;key&gt;.cs" inside it. With an empty
        /// dictionary nothing is checked or written.
        /// </summary>
        private void SaveEntityToFile(Dictionary<string, string> entitys, string fileFullPath, bool fileOverwrite)
        {
            if (entitys.HasValue())
            {
                // Every target is checked before any file is written, so an existing file stops
                // the run with no new files created.
                if (!fileOverwrite)
                {
                    foreach (var i in entitys)
                    {
                        if (File.Exists(Path.Combine(fileFullPath, i.Key + ".cs")))
                        {
                            throw new MitaroException("the file: " + i.Key + ".cs exists");
                        }
                    }
                }

                foreach (var i in entitys)
                {
                    TypeFunc.WriteContent(Path.Combine(fileFullPath, i.Key + ".cs"), i.Value);
                }
            }
        }

        /// <summary>
        /// Fills ConnectionInfo only when both user queries resolve to the same user id; otherwise
        /// it throws and leaves ConnectionInfo unchanged.
        /// </summary>
        public void GetConnectionInfo()
        {
            var userName = "";
            var connectionStrings = this._connectionString.Split(';');
            foreach (var i in connectionStrings)
            {
                // Matches case-insensitively anywhere in the segment, so " user id = scott" is
                // accepted; the first matching segment wins.
                if (i.Contains("User Id", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Takes only the text after the first '=', without surrounding spaces; a value
                    // holding '=' is cut off there, and a "User Id" entry without '=' throws
                    // IndexOutOfRangeException.
                    userName = i.Split('=')[1].Trim();
                    break;
                }
            }
            // Example: "Data Source=db;User Id=scott;Password=x" gives "scott"; both the
            // current-user query and the user query must return a row whose UserName equals
            // "scott" ignoring case, and both rows must carry the same UserId.
            var connectionInfo = GetUserInfo(userName, this._sqlStatement.GetCurrentUser());
            var userInfo = GetUserInfo(userName, this._sqlStatement.GetUser());
            if (connectionInfo is not null && userInfo is not null && connectionInfo.UserId.Equals(userInfo.UserId))
            {
                this.ConnectionInfo = new ConnectionInfo()
                {
                    Version = connectionInfo.Version,
                    HostName = connectionInfo.HostName,
                    Name = connectionInfo.Name,
                    UserId = connectionInfo.UserId,
                    UserName = connectionInfo.UserName
                };
                return;
            }

            throw new MitaroException("get schemaInfo error, user error!");
        }

        /// <summary>
        /// Opens its own connection for each call and returns the first row whose UserName matches,
        /// or null when no row matches or the result is empty.
        /// </summary>
        private ConnectionInfo GetUserInfo(string userName, string sql)
        {
            using var conn = new OracleConnection(this._connectionString);
            conn.Open();
            using var command = CommonFactory.CreateCommand(conn, CommandType.Text, sql);
            using var reader = command.ExecuteReader();
            var list = new List<ConnectionInfo>();
            if (reader is not null)
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        list.Add(CommonFactory.CreateConnectionInfo(reader));
                    }
                }
            }

            if (list.HasValue())
            {
                foreach (var i in list)
                {
                    if (string.Equals(i.UserName, userName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Version, database name and host come from the open connection, not from
                        // the row, so they reflect the server reached by this connection string.
                        i.Version = conn.ServerVersion;
                        i.Name = conn.DatabaseName;
                        i.HostName = conn.HostName;
                        return i;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uses current-culture, case-insensitive comparison for both names, unlike GetTable and
        /// GetProcedure, which compare ordinally and case-sensitively.
        /// </summary>
        public bool IsComputedColumn(string table, string columnName)
        {
            return this.computedColumns.Values.Any(c => c.Table.Equals(table, StringComparison.CurrentCultureIgnoreCase) &&
                                                        c.Name.Equals(columnName, StringComparison.CurrentCultureIgnoreCase));
        }

        public void AddTable(TableInfo tableInfo)
        {
            this.tableContainer.TryAdd(tableInfo.ObjectId, tableInfo);
            foreach (var i in tableInfo.Columns.Where(c => c.IsComputed))
            {
                // The key is the current count plus one, so sequential adds number the entries 1,
                // 2, 3 and so on.
                this.computedColumns.TryAdd(this.computedColumns.Count + 1, new ComputedColumn() { Table = tableInfo.Name, Name = i.Name });
            }
        }

        /// <summary>
        /// Returns the first value whose name matches exactly; the order in which dictionary values
        /// are enumerated is not defined.
        /// </summary>
        public TableInfo GetTable(string name)
        {
            if (!this.tableContainer.IsEmpty)
            {
                return this.tableContainer.Values.Where(x => x.Name.Equals(name)).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Returns a new list each time, so changing the list leaves the cache unchanged, though
        /// its TableInfo objects are the cached ones.
        /// </summary>
        public List<TableInfo> GetTables()
        {
            if (!this.tableContainer.IsEmpty)
            {
                return this.tableContainer.Values.ToList();
            }
            return new List<TableInfo>();
        }

        /// <summary>
        /// The query returns one row per column. Rows are grouped by the "Name" column, and the
        /// first row of each table also builds the TableInfo itself. Each row searches the list
        /// linearly for its table, so cost grows with the number of tables times the number of
        /// rows.
        /// </summary>
        public List<TableInfo> GetTableInfo(string name = "")
        {
            var sql = this._sqlStatement.GetTableInfo(name, this.ConnectionInfo.UserName);
            using var conn = new OracleConnection(this._connectionString);
            conn.Open();
            using var command = CommonFactory.CreateCommand(conn, CommandType.Text, sql);
            using var reader = command.ExecuteReader();
            if (reader is not null)
            {
                if (reader.HasRows)
                {
                    var list = new List<TableInfo>();
                    while (reader.Read())
                    {
                        var objectName = reader.GetString("Name");
                        var tableInfo = list.Where(x => x.Name == objectName).FirstOrDefault();
                        if (tableInfo is not null)
                        {
                            // Columns are appended in the order the reader returns rows, so column
                            // order depends on the ordering of the SQL.
                            tableInfo.Columns.Add(CommonFactory.CreateColumnInfo(reader));
                        }
                        else
                        {
                            tableInfo = CommonFactory.CreateTableInfo(reader);
                            tableInfo.Columns.Add(CommonFactory.CreateColumnInfo(reader));
                            list.Add(tableInfo);
                        }
                    }

                    return list;
                }
            }
            return new List<TableInfo>();
        }

        public void SaveTableInfo(List<TableInfo> tables)
        {
            // An empty list adds nothing, and a null list throws NullReferenceException here.
            if (tables.Count > 0)
            {
                foreach (var t in tables.OrderBy(t => t.Name))
                {
                    this.AddTable(t);
                }
            }
        }

        public void AddProcedure(Procedure procedure)
        {
            this.procedureContainer.TryAdd(procedure.KeyId, procedure);
        }

        public Procedure GetProcedure(string name)
        {
            if (!this.procedureContainer.IsEmpty)
            {
                return this.procedureContainer.Values.Where(x => x.Name.Equals(name)).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// The query returns one row per parameter, and rows are grouped by ObjectId. For example,
        /// two rows with ObjectId 42 produce one Procedure whose Parameters holds two entries.
        /// </summary>
        public List<Procedure> GetProcedureInfo(string name = "")
        {
            string sql = this._sqlStatement.GetProcedure(name, this.ConnectionInfo.UserName);
            using var conn = new OracleConnection(this._connectionString);
            conn.Open();
            using var command = CommonFactory.CreateCommand(conn, CommandType.Text, sql);
            using var reader = command.ExecuteReader();
            if (reader is not null)
            {
                if (reader.HasRows)
                {
                    var list = new List<Procedure>();
                    while (reader.Read())
                    {
                        var objectId = reader.GetInt32("ObjectId");
                        // TypeLength is read as a 16-bit value and widened to int before it is
                        // passed on.
                        int typeLength = reader.GetInt16("TypeLength");
                        var orderIndex = reader.GetInt32("OrderIndex");
                        Procedure procedure = list.Where(x => x.KeyId == objectId).FirstOrDefault();
                        if (procedure is not null)
                        {
                            procedure.Parameters.Add(CommonFactory.CreateProcedureParameter(typeLength, orderIndex, reader));
                        }
                        else
                        {
                            procedure = new Procedure
                            {
                                Name = reader.GetString("Name"),
                                KeyId = objectId
                            };
                            procedure.Parameters.Add(CommonFactory.CreateProcedureParameter(typeLength, orderIndex, reader));
                            list.Add(procedure);
                        }
                    }

                    return list;
                }
            }
            return new List<Procedure>();
        }

        /// <summary>
        /// The order matters: connection details must be resolved before the procedure and table
        /// queries, because both pass ConnectionInfo.UserName into their SQL.
        /// </summary>
        public void Init(string connectionString, ISqlStatement sqlStatement)
        {
            this._connectionString = connectionString;
            this._sqlStatement = sqlStatement;
            this.GetConnectionInfo();
            foreach (var procedure in this.GetProcedureInfo().OrderBy(p => p.Name))
            {
                this.AddProcedure(procedure);
            }
            foreach (var i in this.GetTableInfo().OrderBy(t => t.Name))
            {
                this.AddTable(i);
            }
        }
        #endregion Method
    }
}
