/*
 * Describes schema access: it is initialized with a connection string and an ISqlStatement,
 * answers lookups of procedures, tables and computed columns, and writes entity class files for
 * all or chosen tables.
 */
using TorvaLin.Sql.Domains;

namespace TorvaLin.Sql.DataAccess
{
    internal interface ISchemaInfo
    {
        void Init(string connectionString, ISqlStatement sqlStatement);
        void AddProcedure(Procedure procedure);
        Procedure? GetProcedure(string name);
        List<Procedure>? GetProcedureInfo(string name = "");
        bool IsComputedColumn(string table, string columnName);
        TableInfo? GetTable(string name);
        List<TableInfo>? GetTables();
        void ToEntity(string fullNamespace, string fileFullPath, bool fileOverwrite = false);
        void ToEntity(string fullNamespace, string fileFullPath, string[] tables, bool fileOverwrite = false);
    }
}
