/*
 * Builds text and ADO.NET objects for SQL Server. It produces C# class source from table metadata,
 * reads ColumnInfo and ProcedureParameter records from schema query readers, and creates
 * SqlCommand objects. Parameters are bound either from an object's properties or from a
 * procedure's argument array. Column types pass through TypeMapper.GetSqlType with
 * DataBaseType.SqlServer to pick the C# type names. The command builders neither open connections
 * nor execute anything; the caller owns the connection, transaction and disposal.
 */
using TorvaLin.Sql.Domains;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace TorvaLin.Sql.DataAccess.SqlServer
{
    internal static class CommonFactory
    {
        /// <summary>
        /// Emits one property per column in column order. The header comment carries the local
        /// generation time, so the output text differs between runs.
        /// </summary>
        public static string CreateEntity(string fullNamespace, TableInfo tableInfo)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("/*Create by TorvaLin.Sql {0} */\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.AppendFormat("namespace {0} \r\n {{ \r\n", fullNamespace);
            sb.AppendFormat("\tpublic class  {0} \r\n \t{{ \r\n", tableInfo.Name);
            foreach (var item in tableInfo.Columns)
            {
                sb.Append(CreateProperty(item));
            }
            sb.Append("\t}\r\n}");

            return sb.ToString();
        }

        /// <summary>
        /// Generates a "&lt;Table&gt;Query" class for filtering. Int, DateTime, decimal and float
        /// columns get a nullable Min and Max pair, bool columns a single nullable property, and
        /// other columns the same property as the entity class. An int column Age gives "int?
        /// AgeMin" and "int? AgeMax".
        /// </summary>
        public static string CreateQueryEntity(string fullNamespace, TableInfo tableInfo)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("/*Create by TorvaLin.Sql {0} */\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.AppendFormat("namespace {0} \r\n {{ \r\n", fullNamespace);
            sb.AppendFormat("\tpublic class  {0} \r\n \t{{ \r\n", tableInfo.Name + "Query");
            foreach (var item in tableInfo.Columns)
            {
                var type = TypeMapper.GetSqlType(item.Type, DataBaseType.SqlServer);
                if (type == typeof(int) || type == typeof(DateTime) || type == typeof(decimal) || type == typeof(float))
                {
                    sb.Append(CreateProperty(item, item.Name + "Min", true));
                    sb.Append(CreateProperty(item, item.Name + "Max", true));
                }
                else if (type == typeof(bool))
                {
                    sb.Append(CreateProperty(item, item.Name, true));
                }
                else
                {
                    sb.Append(CreateProperty(item));
                }
            }
            sb.Append("\t}\r\n}");

            return sb.ToString();
        }

        /// <summary>
        /// The doc line uses the column description, or the column name when the description is
        /// empty. Type names not mapped below, such as DateTime or Decimal, are written as
        /// Type.Name gives them. A nullable column appends "?", so a nullable int column Age gives
        /// "public int? Age { get; set; }".
        /// </summary>
        private static string CreateProperty(ColumnInfo columnInfo)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\t\t/// <summary> \r\n");
            sb.AppendFormat("\t\t/// {0} \r\n", string.IsNullOrEmpty(columnInfo.Descreption) ? columnInfo.Name : columnInfo.Descreption);
            sb.Append("\t\t/// </summary> \r\n");
            var name = TypeMapper.GetSqlType(columnInfo.Type, DataBaseType.SqlServer).Name;
            // Int16 is also written as "int", and Int64 as "long".
            if (name.Equals("Int16") || name.Equals("Int32"))
            {
                name = "int";
            }
            else if (name.Equals("Int64"))
            {
                name = "long";
            }
            else if (name.Equals("String"))
            {
                name = "string";
            }
            else if (name.Equals("Boolean"))
            {
                name = "bool";
            }
            sb.AppendFormat("\t\tpublic {0} {1} {{ get; set; }} ", columnInfo.IsNullable ? name + "?" : name, columnInfo.Name);
            sb.Append("\r\n\r\n\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Unlike the overload above, Int64 becomes "int" here. isNull adds "?" whatever the
        /// column's IsNullable says. The property is named extName, such as "PriceMin", while its
        /// doc text still comes from the column.
        /// </summary>
        private static string CreateProperty(ColumnInfo columnInfo, string extName, bool isNull)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\t\t/// <summary> \r\n");
            sb.AppendFormat("\t\t/// {0} \r\n", string.IsNullOrEmpty(columnInfo.Descreption) ? columnInfo.Name : columnInfo.Descreption);
            sb.Append("\t\t/// </summary> \r\n");
            var name = TypeMapper.GetSqlType(columnInfo.Type, DataBaseType.SqlServer).Name;
            if (name.Equals("Int16") || name.Equals("Int32") || name.Equals("Int64"))
            {
                name = "int";
            }
            else if (name.Equals("String"))
            {
                name = "string";
            }
            else if (name.Equals("Boolean"))
            {
                name = "bool";
            }
            if (isNull)
            {
                sb.AppendFormat("\t\tpublic {0}? {1} {{ get; set; }} ", name, extName);
            }
            else
            {
                sb.AppendFormat("\t\tpublic {0} {1} {{ get; set; }} ", name, extName);
            }
            sb.Append("\r\n\r\n\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Reads the current row of a column-metadata reader. The reader must expose every column
        /// name used here, with matching types: Int16 for TypeLength and Byte for Scale.
        /// </summary>
        public static ColumnInfo CreateColumnInfo(SqlDataReader dr)
        {
            var type = dr.GetString("TypeName");
            var length = dr.GetInt16("TypeLength");
            // nvarchar stores two bytes per character, so the length is halved: 100 becomes 50.
            // Zero and negative values such as -1 are kept unchanged.
            if (type.Equals("nvarchar") && length > 0)
            {
                length /= 2;
            }
            return new ColumnInfo()
            {
                Name = dr.GetString("ColumnName"),
                Type = type,
                Length = length,
                Scale = dr.GetByte("Scale"),
                Descreption = dr.GetString("Descreption"),
                IsPrimary = dr.GetBoolean("IsPrimary"),
                IsUnique = dr.GetBoolean("IsUnique"),
                IsNullable = dr.GetBoolean("IsNullable"),
                IsComputed = dr.GetBoolean("IsComputed")
            };
        }

        public static ProcedureParameter CreateProcedureParameter(int typeLength, int orderIndex, SqlDataReader dr)
        {
            return new ProcedureParameter()
            {
                Name = dr.GetString("Parameter").Remove(0, 1),
                Type = dr.GetString("DataType"),
                IsNullable = dr.GetBoolean("IsNullable"),
                IsOutput = dr.GetBoolean("IsOutput"),
                Length = typeLength,
                OrderIndex = orderIndex
            };
        }

        /// <summary>
        /// The command is tied to the connection but the connection is not opened here.
        /// </summary>
        public static SqlCommand CreateCommand(SqlConnection sqlConnection, CommandType commandType, string commandText)
        {
            var command = sqlConnection.CreateCommand();
            command.CommandText = commandText;
            command.CommandType = commandType;
            return command;
        }

        /// <summary>
        /// This overload, and the overloads that bind data, always build Text commands that join
        /// the given transaction; TransCommit passes null when an ambient transaction is active.
        /// </summary>
        public static SqlCommand CreateCommand(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string commandText)
        {
            var command = sqlConnection.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = commandText;
            command.Transaction = sqlTransaction;
            return command;
        }

        public static SqlCommand CreateCommand(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string commandText, object data)
        {
            bool isInsert = commandText.StartsWith("Insert Into") && commandText.Contains(") Values (");
            bool isUpdate = commandText.StartsWith("Update") && commandText.Contains(" Where [");
            var command = CreateCommand(sqlConnection, sqlTransaction, commandText);
            var ps = data.GetType().GetProperties();
            if (isUpdate)
            {
                foreach (var par in ps)
                {
                    if (commandText.Contains("[" + par.Name + "]=@" + par.Name))
                    {
                        var parValue = par.GetValue(data);
                        command.Parameters.AddWithValue("@" + par.Name, parValue == null ? DBNull.Value : parValue);
                    }
                }
            }
            else if (isInsert)
            {
                foreach (var par in ps)
                {
                    if (commandText.Contains("[" + par.Name + "]") && commandText.Contains("@" + par.Name))
                    {
                        var parValue = par.GetValue(data);
                        command.Parameters.AddWithValue("@" + par.Name, parValue == null ? DBNull.Value : parValue);
                    }
                }
            }
            else
            {
                foreach (var item in ps)
                {
                    var parValue = item.GetValue(data);
                    command.Parameters.AddWithValue("@" + item.Name, parValue == null ? DBNull.Value : parValue);
                }
            }
            return command;
        }

        /// <summary>
        /// Binds only properties whose names match an entry of keys, ignoring case under the
        /// current culture. Other properties are left unbound even if the text mentions them.
        /// </summary>
        public static SqlCommand CreateCommand(SqlConnection sqlConnection, SqlTransaction sqlTransaction, string commandText, object data, string[] keys)
        {
            var command = CreateCommand(sqlConnection, sqlTransaction, commandText);
            var ps = data.GetType().GetProperties();
            foreach (var item in ps)
            {
                if (keys.Any(x => x.Equals(item.Name, StringComparison.CurrentCultureIgnoreCase)))
                {
                    var parValue = item.GetValue(data);
                    command.Parameters.AddWithValue("@" + item.Name, parValue == null ? DBNull.Value : parValue);
                }
            }
            return command;
        }

        /// <summary>
        /// Sets the procedure name as the command text with StoredProcedure type; no parameters are
        /// added here.
        /// </summary>
        public static SqlCommand CreateCommand(SqlConnection sqlConnection, Procedure procedure)
        {
            var command = sqlConnection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = procedure.Name;
            return command;
        }

        /// <summary>
        /// Each value is taken by the parameter's 1-based OrderIndex, so OrderIndex 1 reads
        /// parameterValues[0], and the array must reach the largest OrderIndex. Output parameters
        /// go as InputOutput, so their supplied value is sent too. Size comes from the parameter's
        /// Length.
        /// </summary>
        public static SqlCommand CreateCommand(SqlConnection sqlConnection, Procedure procedure, object[] parameterValues)
        {
            var command = CreateCommand(sqlConnection, procedure);
            foreach (var par in procedure.Parameters)
            {
                var parameter = new SqlParameter();
                parameter.ParameterName = "@" + par.Name;
                parameter.Value = parameterValues[par.OrderIndex - 1] == null ? DBNull.Value : parameterValues[par.OrderIndex - 1];
                parameter.Direction = par.IsOutput ? ParameterDirection.InputOutput : ParameterDirection.Input;
                parameter.Size = par.Length;
                command.Parameters.Add(parameter);
            }

            return command;
        }
    }
}
