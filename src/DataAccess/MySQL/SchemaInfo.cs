/*
 * Reads a MySQL database's metadata into in-memory dictionaries: server details, tables with their
 * columns, and stored procedures with their parameters. It can also write generated entity source
 * files from the loaded tables. Init stores the connection string and SQL builder and must read
 * ConnectionInfo first, because the table count, table paging, column and procedure queries all
 * use its database name as the schema. Tables are read in pages of 25 names, and the columns of
 * each page come from one further query. Procedures arrive one row per parameter and are grouped
 * by name, and later lookups scan the dictionary values by name.
 */
using TorvaLin.Sql.Configurations;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Functions;
using BrileRen.FrameWork.Domains;

using MySql.Data.MySqlClient;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace TorvaLin.Sql.DataAccess.MySQL
{
    internal class SchemaInfo : ISchemaInfo
    {
        /// <summary>
        /// Null until GetConnectionInfo runs; its Name is the schema that every metadata query
        /// filters on.
        /// </summary>
        public ConnectionInfo ConnectionInfo { get; private set; }
        /// <summary>
        /// Keyed by the numbers assigned in SaveProcedureInfo; lookups go by name, so the keys only
        /// keep entries apart.
        /// </summary>
        private readonly ConcurrentDictionary<int, Procedure> procedureContainer = new ConcurrentDictionary<int, Procedure>();
        /// <summary>
        /// Keyed by the ObjectId that SaveTableInfo assigns; GetTable searches the values by name
        /// rather than by key.
        /// </summary>
        private readonly ConcurrentDictionary<int, TableInfo> tableContainer = new ConcurrentDictionary<int, TableInfo>();
        /// <summary>
        /// Keys are sequence numbers counted from the dictionary's size; each entry records the
        /// table and column name of one computed column.
        /// </summary>
        private readonly ConcurrentDictionary<int, ComputedColumn> computedColumns = new ConcurrentDictionary<int, ComputedColumn>();
        private string _connectionString;
        private ISqlStatement _sqlStatement;
        /// <summary>
        /// 获取连接信息
        /// </summary>
        public void GetConnectionInfo()
        {
            using MySqlConnection conn = new MySqlConnection(_connectionString);
            conn.Open();
            // Taken from the opened connection: the server version string, the current database
            // and the host it connected to.
            ConnectionInfo = new ConnectionInfo
            {
                Version = conn.ServerVersion,
                Name = conn.Database,
                HostName = conn.DataSource
            };
        }
        /// <summary>
        /// 转化为实体类
        /// </summary>
        /// <param name="fullNamespace"></param>
        /// <param name="fileFullPath"></param>
        /// <param name="fileOverwrite"></param>
        public void ToEntity(string fullNamespace,
            string fileFullPath,
            bool fileOverwrite = false)
        {
            // Each table contributes two sources, its entity and a "<name>Query" class; Add throws
            // ArgumentException when a key repeats, for example when one table is named like
            // another plus "Query".
            Dictionary<string, string> entitys = new Dictionary<string, string>();
            if (!tableContainer.IsEmpty)
            {
                // Sorting by name fixes the order in which the sources are generated.
                foreach (TableInfo tableInfo in tableContainer.Values.OrderBy(x => x.Name))
                {
                    entitys.Add(tableInfo.Name, CommonFactory.CreateEntity(fullNamespace, tableInfo));
                    entitys.Add(tableInfo.Name + "Query", CommonFactory.CreateQueryEntity(fullNamespace, tableInfo));
                }
            }
            SaveEntityToFile(entitys, fileFullPath, fileOverwrite);
        }
        public void ToEntity(string fullNamespace,
            string fileFullPath,
            string[] tables,
            bool fileOverwrite = false)
        {
            Dictionary<string, string> entitys = new Dictionary<string, string>();
            if (!tableContainer.IsEmpty)
            {
                foreach (TableInfo tableInfo in tableContainer.Values.OrderBy(x => x.Name))
                {
                    // Table names must match exactly, case included; listed names that were never
                    // loaded are ignored.
                    if (tables.Any(t => t.Equals(tableInfo.Name)))
                    {
                        entitys.Add(tableInfo.Name, CommonFactory.CreateEntity(fullNamespace, tableInfo));
                        entitys.Add(tableInfo.Name + "Query", CommonFactory.CreateQueryEntity(fullNamespace, tableInfo));
                    }
                }
            }
            SaveEntityToFile(entitys, fileFullPath, fileOverwrite);
        }
        private void SaveEntityToFile(Dictionary<string, string> entitys,
            string fileFullPath,
            bool fileOverwrite)
        {
            if (entitys.HasValue())
            {
                // All target paths are checked before any file is written, so with overwrite off a
                // single existing file stops the whole batch and nothing is written.
                if (!fileOverwrite)
                {
                    foreach (KeyValuePair<string, string> kv in entitys)
                    {
                        if (File.Exists(Path.Combine(fileFullPath, kv.Key + ".cs")))
                        {
                            throw new MitaroException("the file: " + kv.Key + ".cs exists");
                        }
                    }
                }
                foreach (KeyValuePair<string, string> kv in entitys)
                {
                    // Each file is named after its dictionary key plus ".cs" inside fileFullPath,
                    // for example Orders.cs and OrdersQuery.cs for a table named Orders.
                    TypeFunc.WriteContent(Path.Combine(fileFullPath, kv.Key + ".cs"), kv.Value);
                }
            }
        }
        /// <summary>
        /// 查看是否属于计算列
        /// </summary>
        /// <param name="table"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public bool IsComputedColumn(string table, string columnName)
        {
            // Scans every recorded computed column and matches both the table and the column name
            // case-insensitively under the current culture.
            return computedColumns.Values.Any(c => c.Table.Equals(table, StringComparison.CurrentCultureIgnoreCase) && c.Name.Equals(columnName, StringComparison.CurrentCultureIgnoreCase));
        }
        /// <summary>
        /// 添加表的元数据
        /// </summary>
        /// <param name="tableInfo"></param>
        public void AddTable(TableInfo tableInfo)
        {
            // TryAdd keeps the first table stored under an ObjectId and ignores a later one with
            // the same id, yet the later table's computed columns are still recorded below.
            tableContainer.TryAdd(tableInfo.ObjectId, tableInfo);
            //计算列
            foreach (ColumnInfo column in tableInfo.Columns.Where(c => c.IsComputed))
            {
                // The key is the current count plus one, giving 1, 2, 3 and so on as columns are
                // added one after another.
                computedColumns.TryAdd(computedColumns.Count + 1, new ComputedColumn
                {
                    Table = tableInfo.Name,
                    Name = column.Name,
                });
            }
        }
        /// <summary>
        /// 获取表的元数据
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public TableInfo GetTable(string name)
        {
            if (!tableContainer.IsEmpty)
            {
                // The name match ignores case; when nothing matches, the result is null.
                return tableContainer.Values.Where(x => x.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
            }
            return null;
        }
        public List<TableInfo> GetTables()
        {
            if (!tableContainer.IsEmpty)
            {
                // Returns a snapshot list, so tables added later do not appear in it.
                return tableContainer.Values.ToList();
            }
            return new List<TableInfo>();
        }
        /// <summary>
        /// 加载所有的表格
        /// </summary>
        public void TableLoader()
        {
            // This is the number of 25-name pages, not the number of tables.
            int tableCount = GetTableCount();
            if (tableCount > 0)
            {
                StringBuilder tablesName = new StringBuilder();
                // Page i reads names from offset (i - 1) * 25, so with 60 tables the pages start
                // at 0, 25 and 50, and the last one holds 10 names.
                for (int i = 1; i <= tableCount; i++)
                {
                    tablesName.Clear();
                    List<TableInfo> tables = new List<TableInfo>();
                    tablesName.Append("select t.table_name as name from information_schema.tables t where t.table_schema=@schema ");
                    tablesName.AppendFormat("order by t.table_name limit {0}, 25 ", (i - 1) * 25);
                    using (MySqlConnection conn = new MySqlConnection(_connectionString))
                    {
                        conn.Open();
                        using (MySqlCommand command = CommonFactory.CreateCommand(conn, CommandType.Text, tablesName.ToString()))
                        {
                            // ConnectionInfo must already be set at this point, which is why
                            // GetConnectionInfo runs first in Init.
                            command.Parameters.AddWithValue("@schema", ConnectionInfo.Name);
                            command.CommandTimeout = 300;//五分钟
                            using (MySqlDataReader dr = command.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    tables.Add(new TableInfo
                                    {
                                        Name = dr.GetString("Name")
                                    });
                                }
                                StringBuilder builder = new StringBuilder();
                                if (tables.HasValue())
                                {
                                    foreach (TableInfo table in tables)
                                    {
                                        // Each name is escaped and quoted; once the trailing comma
                                        // is cut, this gives a list like 'a','b','c', which goes
                                        // to the SQL builder as text.
                                        builder.AppendFormat("'{0}',", MySqlHelper.EscapeString(table.Name));
                                    }
                                    builder.Remove(builder.Length - 1, 1);
                                    //获取表的基本信息
                                    tables = GetTableInfo(builder.ToString());
                                    // SaveTableInfo replaces the ObjectIds and stores this page's
                                    // tables before the next page is read.
                                    SaveTableInfo(tables);
                                }
                            }
                        }
                    }
                }
            }
        }
        private int GetTableCount()
        {
            StringBuilder tableCount = new StringBuilder();
            tableCount.Append("select count(*) from information_schema.tables a where a.table_schema=@schema");
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                conn.Open();
                using (MySqlCommand command = CommonFactory.CreateCommand(conn, CommandType.Text, tableCount.ToString()))
                {
                    command.Parameters.AddWithValue("@schema", ConnectionInfo.Name);
                    int count = int.Parse(command.ExecuteScalar().ToString());
                    // This is ceiling division by 25. For 60 tables, 60 % 25 = 10, so (60 - 10) /
                    // 25 + 1 = 3 pages; 50 tables give exactly 2; 0 tables give 0, and TableLoader
                    // then reads nothing.
                    return count % 25 == 0 ? count / 25 : (count - count % 25) / 25 + 1;
                }
            }
        }
        private List<TableInfo> GetTableInfo(string name = "")
        {
            // The statement builder supplies SQL for the quoted name list within the connected
            // schema; each result row describes one column of a table.
            string sql = _sqlStatement.GetTableInfo(name, ConnectionInfo.Name);
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                conn.Open();
                using (MySqlCommand command = CommonFactory.CreateCommand(conn, CommandType.Text, sql))
                {
                    using (MySqlDataReader dr = command.ExecuteReader())
                    {
                        if (dr != null && dr.HasRows)
                        {
                            List<TableInfo> tables = new List<TableInfo>();
                            while (dr.Read())
                            {
                                string tableName = dr.GetString("Name");
                                // Each row finds its table by exact name in the list built so far,
                                // so the columns of one table are gathered even if its rows are
                                // not adjacent.
                                TableInfo table = tables.Where(x => x.Name == tableName).FirstOrDefault();
                                if (table != null)
                                {
                                    table.Columns.Add(CommonFactory.CreateColumnInfo(dr));
                                }
                                else
                                {
                                    // The id from the list position is temporary; SaveTableInfo
                                    // overwrites it before the table is stored.
                                    table = new TableInfo
                                    {
                                        Name = dr.GetString("Name"),
                                        ObjectId = tables.Count + 770326
                                    };
                                    table.Columns.Add(CommonFactory.CreateColumnInfo(dr));
                                    tables.Add(table);
                                }
                            }
                            return tables;
                        }
                    }
                }
            }
            // Returned when the query yields no rows.
            return new List<TableInfo>();
        }
        public void SaveTableInfo(List<TableInfo> tables)
        {
            if (tables.Count > 0)
            {
                foreach (TableInfo table in tables.OrderBy(t => t.Name))
                {
                    // Ids follow the container's current size, so tables loaded across pages get
                    // consecutive ids, and sorting by name makes those ids follow name order
                    // within a page.
                    table.ObjectId = tableContainer.Values.Count + 770326;
                    AddTable(table);
                }
            }
        }
        /// <summary>
        /// 添加存储过程的元数据
        /// </summary>
        /// <param name="procedure"></param>
        public void AddProcedure(Procedure procedure)
        {
            // TryAdd ignores a procedure whose KeyId is already present.
            procedureContainer.TryAdd(procedure.KeyId, procedure);
        }
        /// <summary>
        /// 获取存储过程的元数据
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Procedure GetProcedure(string name)
        {
            if (!procedureContainer.IsEmpty)
            {
                // Unlike GetTable, this match is exact and case-sensitive.
                return procedureContainer.Values.Where(x => x.Name.Equals(name)).FirstOrDefault();
            }
            return null;
        }
        /// <summary>
        /// 获取存储过程信息
        /// </summary>
        /// <returns></returns>
        public List<Procedure> GetProcedureInfo(string name = "")
        {
            string strSql = _sqlStatement.GetProcedure(name, ConnectionInfo.Name);
            using (MySqlConnection conn = new MySqlConnection(_connectionString))
            {
                conn.Open();
                using (MySqlCommand command = CommonFactory.CreateCommand(conn, CommandType.Text, strSql))
                {
                    using (MySqlDataReader dr = command.ExecuteReader())
                    {
                        if (dr != null && dr.HasRows)
                        {
                            List<Procedure> procedures = new List<Procedure>();
                            while (dr.Read())
                            {
                                // Rows are grouped by name, so one procedure spans several
                                // rows, one for each parameter; the left join gives a procedure
                                // without parameters one row whose OrderIndex is NULL.
                                int id = dr.GetInt32("ObjectId");
                                bool noParameter = dr.IsDBNull(dr.GetOrdinal("OrderIndex"));
                                // TypeLength is read as a 64-bit value and capped at int.MaxValue,
                                // so a very large declared length does not overflow the cast to
                                // int.
                                int typeLength = noParameter ? -1 : (int)Math.Min(dr.GetInt64("TypeLength"), int.MaxValue);
                                // Using -1 for both values marks the parameterless row, which the
                                // checks below skip.
                                int orderIndex = noParameter ? -1 : dr.GetInt32("OrderIndex");
                                string procedureName = dr.GetString("Name");
                                Procedure procedure = procedures.Where(x => x.Name == procedureName).FirstOrDefault();
                                if (procedure != null)
                                {
                                    // A parameter is added only when the row carries one, so the
                                    // parameterless row of a procedure adds nothing.
                                    if (typeLength != -1 || orderIndex != -1)
                                        procedure.Parameters.Add(CommonFactory.CreateProcedureParameter(typeLength, orderIndex, dr));
                                }
                                else
                                {
                                    // The KeyId taken from the row's ObjectId lasts only until
                                    // SaveProcedureInfo replaces it.
                                    procedure = new Procedure
                                    {
                                        Name = procedureName,
                                        KeyId = id
                                    };
                                    if (typeLength != -1 || orderIndex != -1)
                                        procedure.Parameters.Add(CommonFactory.CreateProcedureParameter(typeLength, orderIndex, dr));
                                    procedures.Add(procedure);
                                }
                            }
                            return procedures;
                        }
                    }
                }
            }
            return new List<Procedure>();
        }
        public void SaveProcedureInfo(List<Procedure> procedures)
        {
            if (procedures.Count > 0)
            {
                foreach (Procedure proc in procedures.OrderBy(p => p.Name))
                {
                    // As with tables, keys are numbered from the container's size, so each
                    // procedure stored here gets a distinct key.
                    proc.KeyId = procedureContainer.Values.Count + 770326;
                    AddProcedure(proc);
                }
            }
        }
        /// <summary>
        /// The order matters here: the builder and connection string must be set first, then
        /// ConnectionInfo, because the table and procedure queries read its database name.
        /// </summary>
        public void Init(string connectionString, ISqlStatement sqlStatement)
        {
            _sqlStatement = sqlStatement;
            _connectionString = connectionString;
            GetConnectionInfo();
            //加載數據庫結構
            //load all tables
            TableLoader();
            //load all procedures
            SaveProcedureInfo(GetProcedureInfo());
        }
    }
}
