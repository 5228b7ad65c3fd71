/*
 * Reads SQL Server catalog metadata for stored procedures and tables into concurrent dictionaries,
 * answers name lookups against them, and can write entity source files from the loaded tables.
 * Init has to run first, because it stores the connection string and statement generator that
 * every metadata query uses. It then reads the connection info, the procedures and the tables,
 * each set in name order. Table and procedure rows arrive one per column or parameter and are
 * grouped by object id before storing. Computed columns are indexed separately so IsComputedColumn
 * can answer without walking every table.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Text;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Functions;
using BrileRen.FrameWork.Domains;
using Microsoft.Data.SqlClient;

namespace TorvaLin.Sql.DataAccess.SqlServer
{
    internal class SchemaInfo : ISchemaInfo
    {
        #region Constructors
        private string _connectionString;
        private ISqlStatement _sqlStatement;
        /// <summary>
        /// Keyed by the procedure's KeyId; TryAdd keeps the first entry stored under a given id.
        /// </summary>
        private readonly ConcurrentDictionary<int, Procedure> procedureContainer = new ConcurrentDictionary<int, Procedure>();
        private readonly ConcurrentDictionary<int, TableInfo> tableContainer = new ConcurrentDictionary<int, TableInfo>();
        /// <summary>
        /// Keyed by a running number, Count + 1 at the time of adding, so with two entries stored
        /// the next one gets key 3. The key only reflects insertion order.
        /// </summary>
        private readonly ConcurrentDictionary<int, ComputedColumn> computedColumns = new ConcurrentDictionary<int, ComputedColumn>();
        #endregion
        /// <summary>
        /// 数据库连接信息
        /// </summary>
        public ConnectionInfo ConnectionInfo { get; private set; }

        /// <summary>
        /// 获取SqlServer数据库连接信息
        /// </summary>
        public void GetConnectionInfo()
        {
            using SqlConnection conn = new (_connectionString);
            // ServerVersion can only be read from an open connection. HostName takes
            // WorkstationId, which is the client's workstation name, not the server's.
            conn.Open();
            ConnectionInfo = new ConnectionInfo()
            {
                Version = conn.ServerVersion,
                Name = conn.Database,
                HostName = conn.WorkstationId
            };
        }

        /// <summary>
        /// Produces two source texts per loaded table, keyed by the table name and by the name plus
        /// "Query" (for example Users and UsersQuery), in table-name order, and saves them all.
        /// </summary>
        public void ToEntity(string fullNamespace, string fileFullPath, bool fileOverwrite = false)
        {
            Dictionary<string, string> buildEntitys = new ();
            if (!tableContainer.IsEmpty)
            {
                foreach (var item in tableContainer.Values.OrderBy(x => x.Name))
                {
                    buildEntitys.Add(item.Name, CommonFactory.CreateEntity(fullNamespace, item));
                    buildEntitys.Add(item.Name+"Query", CommonFactory.CreateQueryEntity(fullNamespace, item));
                }
            }
            SaveEntityToFile(buildEntitys, fileFullPath, fileOverwrite);
        }

        public void ToEntity(string fullNamespace, string fileFullPath, string[] tables, bool fileOverwrite = false)
        {
            Dictionary<string, string> buildEntitys = new();
            if (!tableContainer.IsEmpty)
            {
                foreach (var item in tableContainer.Values.OrderBy(x => x.Name))
                {
                    // Names are matched case-sensitively, and requested names with no loaded table
                    // are skipped.
                    if (tables.Any(t => t.Equals(item.Name)))
                    {
                        buildEntitys.Add(item.Name, CommonFactory.CreateEntity(fullNamespace, item));
                        buildEntitys.Add(item.Name + "Query", CommonFactory.CreateQueryEntity(fullNamespace, item));
                    }
                }
            }
            SaveEntityToFile(buildEntitys, fileFullPath, fileOverwrite);
        }

        private void SaveEntityToFile(Dictionary<string, string> entitys, string fileFullPath, bool fileOverwrite)
        {
            if (entitys.HasValue())
            {
                // Every target file is checked before any is written, so with overwrite off a
                // single existing file stops the whole save and nothing is written.
                if (!fileOverwrite)
                {
                    foreach (var item in entitys)
                    {
                        // Each entry is written to the key plus ".cs" in the target folder, for
                        // example Users.cs.
                        if (File.Exists(Path.Combine(fileFullPath, item.Key + ".cs")))
                        {
                            throw new MitaroException("the file: " + item.Key + ".cs exists ");
                        }
                    }
                }
                foreach (var item in entitys)
                {
                    TypeFunc.WriteContent(Path.Combine(fileFullPath, item.Key + ".cs"), item.Value);
                }
            }
        }
        public bool IsComputedColumn(string table, string columnName)
        {
            // Matching is case-insensitive under the current culture, whereas GetTable and
            // GetProcedure compare names exactly.
            return computedColumns.Values.Any(c => c.Table.Equals(table,StringComparison.CurrentCultureIgnoreCase) && c.Name.Equals(columnName,StringComparison.CurrentCultureIgnoreCase));
        }

        public void AddTable(TableInfo tableInfo)
        {
            tableContainer.TryAdd(tableInfo.ObjectId, tableInfo);
            // Only columns flagged IsComputed are indexed, tagged with the owning table's name for
            // IsComputedColumn.
            foreach (var columnInfo in tableInfo.Columns.Where(c => c.IsComputed))
            {
                computedColumns.TryAdd(computedColumns.Count+1, new ComputedColumn()
                {
                    Table = tableInfo.Name,
                    Name = columnInfo.Name
                });
            }
        }

        public TableInfo GetTable(string name)
        {
            if (!tableContainer.IsEmpty)
            {
                // Exact, case-sensitive match; the first table found is returned.
                return tableContainer.Values.Where(x => x.Name.Equals(name)).FirstOrDefault();
            }
            return null;
        }

        public List<TableInfo> GetTables()
        {
            if (!tableContainer.IsEmpty)
            {
                // Returns a new list built from the container, never null.
                return tableContainer.Values.ToList();
            }
            return new List<TableInfo>();
        }

        /// <summary>
        /// The query yields one row per column. Rows are grouped by ObjectId by searching the
        /// tables built so far, so they need not be ordered by table. For example, (10, Users, Id),
        /// (11, Orders, Id), (10, Users, Name) give Users with two columns and Orders with one.
        /// </summary>
        public List<TableInfo> GetTableInfo(string name = "")
        {
            List<TableInfo> buildList;
            string sql = _sqlStatement.GetTableInfo(name);
            using SqlConnection conn = new (_connectionString);
            conn.Open();
            using SqlCommand command = CommonFactory.CreateCommand(conn, CommandType.Text, sql);
            using SqlDataReader dr = command.ExecuteReader();
            if (dr != null && dr.HasRows)
            {
                buildList = new List<TableInfo>();
                while (dr.Read())
                {
                    var objectId = dr.GetInt32("ObjectId");
                    TableInfo table = buildList.Where(x => x.ObjectId == objectId).FirstOrDefault();
                    if (table != null)
                    {
                        table.Columns.Add(CommonFactory.CreateColumnInfo(dr));
                    }
                    else
                    {
                        table = new TableInfo()
                        {
                            Name = dr.GetString("Name"),
                            ObjectId = objectId,
                        };
                        table.Columns.Add(CommonFactory.CreateColumnInfo(dr));
                        buildList.Add(table);
                    }
                }
                return buildList;
            }
            return new List<TableInfo>();
        }

        public void AddProcedure(Procedure procedure)
        {
            procedureContainer.TryAdd(procedure.KeyId, procedure);
        }
        public Procedure GetProcedure(string name)
        {
            if (!procedureContainer.IsEmpty)
            {
                return procedureContainer.Values.Where(x => x.Name.Equals(name)).FirstOrDefault();
            }
            return null;
        }
        /// <summary>
        /// Rows come one per parameter and are grouped by KeyId like the table rows. A row with
        /// TypeLength and OrderIndex both -1 adds the procedure without a parameter. If either
        /// differs from -1, a parameter is built; for example, TypeLength -1 with OrderIndex 2
        /// still adds one.
        /// </summary>
        public List<Procedure> GetProcedureInfo(string name = "")
        {
            List<Procedure> buildList;
            string sql = _sqlStatement.GetProcedure(name);
            using SqlConnection conn = new (_connectionString);
            conn.Open();
            using SqlCommand command = CommonFactory.CreateCommand(conn, CommandType.Text, sql);
            using SqlDataReader dr = command.ExecuteReader();
            if (dr != null && dr.HasRows)
            {
                buildList = new List<Procedure>();
                while (dr.Read())
                {
                    var objectId = dr.GetInt32("ObjectId");
                    var maxLength = dr.GetInt16("TypeLength");
                    var orderindex = dr.GetInt32("OrderIndex");
                    Procedure procedure = buildList.Where(x => x.KeyId == objectId).FirstOrDefault();
                    if (procedure != null)
                    {
                        if (maxLength != -1 || orderindex != -1)
                        {
                            var parameter = CommonFactory.CreateProcedureParameter(maxLength, orderindex, dr);
                            // A new parameter is dropped only when one with the same OrderIndex
                            // already exists and the new one's type is sysname. A non-sysname type
                            // at an existing OrderIndex is still added.
                            if (!procedure.Parameters.Any(x => x.OrderIndex == parameter.OrderIndex) || !parameter.Type.Equals("sysname"))
                            {
                                procedure.Parameters.Add(parameter);
                            }
                        }
                    }
                    else
                    {
                        procedure = new Procedure()
                        {
                            Name = dr.GetString("Name"),
                            KeyId = objectId
                        };
                        if (maxLength != -1 || orderindex != -1)
                        {
                            // A procedure's first row skips the sysname check, since it has no
                            // parameters yet to collide with.
                            procedure.Parameters.Add(CommonFactory.CreateProcedureParameter(maxLength, orderindex, dr));
                        }
                        buildList.Add(procedure);
                    }
                }
                return buildList;
            }
            return new List<Procedure>();
        }

        public void Init(string connectionString,ISqlStatement sqlStatement)
        {
            // Both fields must be set before the calls below, which open connections and build
            // their SQL from them.
            _connectionString = connectionString;
            _sqlStatement = sqlStatement;
            GetConnectionInfo();
            foreach (var proce in GetProcedureInfo().OrderBy(p=> p.Name))
            {
                AddProcedure(proce);
            }
            // Tables are added in name order, so computed-column keys follow table-name order too.
            foreach (var tab in GetTableInfo().OrderBy(t => t.Name))
            {
                AddTable(tab);
            }
        }
    }
}
