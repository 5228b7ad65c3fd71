/*
 * Builds the MySQL pieces the data-access layer needs: C# source text for entity and query classes
 * generated from a TableInfo, ColumnInfo and ProcedureParameter objects read from schema query
 * rows, and MySqlCommand objects bound to a connection. The source builders walk a table's columns
 * and hand each one to a CreateProperty overload, which maps the column type through TypeMapper
 * and swaps some CLR type names for C# keywords. The command builders build on one another: the
 * data-binding overloads start from the text-with-transaction overload, and the parameter-values
 * overload starts from the stored-procedure overload. No state is kept between calls.
 */
using TorvaLin.Sql.Domains;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Text;
using System.Linq;

namespace TorvaLin.Sql.DataAccess.MySQL
{
    internal static class CommonFactory
    {
        /// <summary>
        /// 创建单表实体类
        /// </summary>
        /// <param name="fullNamespace">命名空间</param>
        /// <param name="tableInfo">数据表结构</param>
        /// <returns></returns>
        public static string CreateEntity(string fullNamespace, TableInfo tableInfo)
        {
            // Returns one source file as text: a header comment stamped with the current local
            // time, so two runs over the same table never give identical text, then the namespace,
            // a class named after the table and one property per column in column order.
            var sb = new StringBuilder();
            sb.AppendFormat("/*Create by TorvaLin.Sql {0} */\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // The doubled braces are format escapes and come out as single braces in the generated
            // code.
            sb.AppendFormat("namespace {0} \r\n {{ \r\n", fullNamespace);
            sb.AppendFormat("\tpublic class  {0} \r\n \t{{ \r\n", tableInfo.Name);
            foreach (var column in tableInfo.Columns)
            {
                sb.Append(CreateProperty(column));
            }
            sb.Append("\t}\r\n}"); //end class
            return sb.ToString();
        }

        /// <summary>
        /// 创建单表实体查询类
        /// </summary>
        /// <param name="fullNamespace">命名空间</param>
        /// <param name="tableInfo">数据表结构</param>
        /// <returns></returns>
        public static string CreateQueryEntity(string fullNamespace, TableInfo tableInfo)
        {
            // Builds a companion filter class named after the table plus "Query", so table Order
            // gives class OrderQuery, choosing per column between a range pair, a nullable flag or
            // a plain property.
            var sb = new StringBuilder();
            sb.AppendFormat("/*Create by TorvaLin.Sql {0} */\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.AppendFormat("namespace {0} \r\n {{ \r\n", fullNamespace);
            sb.AppendFormat("\tpublic class  {0} \r\n \t{{ \r\n", tableInfo.Name + "Query");
            foreach (var column in tableInfo.Columns)
            {
                var inType = TypeMapper.GetSqlType(column.Type, DataBaseType.MySQL);
                // int, DateTime, decimal and float columns become a pair of range bounds: a column
                // Age mapped to int yields AgeMin and AgeMax properties of type int?. Only these
                // four exact types match, so a type such as long or double falls through to the
                // plain property in the last branch.
                if (inType == typeof(int) || inType == typeof(DateTime) || inType == typeof(decimal) || inType == typeof(float))
                {
                    sb.Append(CreateProperty(column, column.Name + "Min", true));
                    sb.Append(CreateProperty(column, column.Name + "Max", true));
                }
                else if (inType == typeof(bool))
                {
                    // A bool column keeps its own name but is written as bool?, so a filter can
                    // leave it unset.
                    sb.Append(CreateProperty(column, column.Name, true));
                }
                else
                {
                    // Every other type, strings included, is written the same way as in the entity
                    // class.
                    sb.Append(CreateProperty(column));
                }
            }
            sb.Append("\t}\r\n}"); //end class
            return sb.ToString();
        }

        private static string CreateProperty(ColumnInfo columnInfo)
        {
            // Emits one property with an XML summary, using the column's Descreption and falling
            // back to the column name when that is null or empty.
            var sb = new StringBuilder();
            sb.Append("\t\t/// <summary> \r\n");
            sb.AppendFormat("\t\t/// {0} \r\n", string.IsNullOrEmpty(columnInfo.Descreption) ? columnInfo.Name : columnInfo.Descreption);
            sb.Append("\t\t/// </summary> \r\n");
            var sqlType = TypeMapper.GetSqlType(columnInfo.Type, DataBaseType.MySQL);
            // sqlType.Name is the CLR type name, e.g. "Int32"; only the listed names are swapped
            // for C# keywords, and others such as "Decimal" or "DateTime" are written unchanged.
            string vType = sqlType.Name;
            // Int16 is written as "int" and Int64 as "long".
            if (vType.Equals("Int16") || vType.Equals("Int32")) vType = "int";
            else if (vType.Equals("Int64")) vType = "long";
            else if (vType.Equals("String")) vType = "string";
            else if (vType.Equals("Boolean")) vType = "bool";
            sb.AppendFormat("\t\tpublic {0} {1} {{ get; set; }} ", vType, columnInfo.Name);
            sb.Append("\r\n\r\n\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Variant used by the query class: the property is named extName instead of the column
        /// name, while the summary text still comes from the column.
        /// </summary>
        private static string CreateProperty(ColumnInfo columnInfo, string extName, bool isNull)
        {
            var sb = new StringBuilder();
            sb.Append("\t\t/// <summary> \r\n");
            sb.AppendFormat("\t\t/// {0} \r\n", string.IsNullOrEmpty(columnInfo.Descreption) ? columnInfo.Name : columnInfo.Descreption);
            sb.Append("\t\t/// </summary> \r\n");
            var sqlType = TypeMapper.GetSqlType(columnInfo.Type, DataBaseType.MySQL);
            string vType = sqlType.Name;
            // Unlike the single-argument overload, Int16, Int32 and Int64 all become "int" here.
            if (vType.Equals("Int16") || vType.Equals("Int32") || vType.Equals("Int64")) vType = "int";
            else if (vType.Equals("String")) vType = "string";
            else if (vType.Equals("Boolean")) vType = "bool";
            // Both branches write the type with a trailing "?", so a column mapped to Int32
            // becomes an "int?" property.
            if (isNull)
            {
                sb.AppendFormat("\t\tpublic {0}? {1} {{ get; set; }} ", vType, extName);
            }
            else
            {
                sb.AppendFormat("\t\tpublic {0}? {1} {{ get; set; }} ", vType, extName);
            }
            sb.Append("\r\n\r\n\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Maps one row of a column-schema query into a ColumnInfo; each value is read by name, so
        /// the reader must expose the aliases TypeName, TypeLength, Scale, Descreption, IsPrimary,
        /// IsNullable, ColumnType and isautoincrement.
        /// </summary>
        public static ColumnInfo CreateColumnInfo(MySqlDataReader dr)
        {
            string dataType = dr.GetString("TypeName");
            // Text and blob types report no usable length, so their length is set to 0 instead of
            // being read; other lengths are in characters, may exceed Int16 and are capped at Int32.
            int typeLength = dataType.Equals("text") || dataType.Equals("longtext") || dataType.Equals("blob") || dataType.Equals("longblob") || dataType.Equals("mediumtext") ? 0 : (int)Math.Min(dr.GetInt64("TypeLength"), int.MaxValue);
            // Flags come from case-sensitive string matches: "PRI" marks a primary key, "YES" a
            // nullable column, "unsigned" anywhere in the column type an unsigned one, and
            // "auto_increment" an identity column; IsUnique is always false and Scale is truncated
            // from decimal to int.
            var col = new ColumnInfo
            {
                Name = dr.GetString("ColumnName"),
                Type = dataType,
                Length = typeLength,
                Scale = (int)dr.GetDecimal("Scale"),
                Descreption = dr.GetString("Descreption"),
                IsPrimary = dr.GetString("IsPrimary").Equals("PRI"),
                IsUnique = false,
                IsNullable = dr.GetString("IsNullable").Equals("YES"),
                IsUnSigned = dr.GetString("ColumnType").Contains("unsigned"),
                IsAutoIncrement = dr.GetString("isautoincrement").Equals("auto_increment")
            };
            return col;
        }

        /// <summary>
        /// Builds a parameter descriptor from one procedure-parameter row; length and position come
        /// from the caller, and OrderIndex is later used as a 1-based index into the caller's value
        /// array.
        /// </summary>
        public static ProcedureParameter CreateProcedureParameter(int typeLength, int orderIndex, MySqlDataReader dr)
        {
            string name = dr.GetString("Parameter");
            // IsOutput is true for any mode ending in "OUT", so both OUT and INOUT parameters
            // count as output; IsNullable is fixed at false.
            var proParam = new ProcedureParameter
            {
                Name = name,
                Type = dr.GetString("DataType"),
                IsNullable = false,
                IsOutput = dr.GetString("IsOutput").EndsWith("OUT"),
                Length = typeLength,
                OrderIndex = orderIndex
            };
            return proParam;
        }

        /// <summary>
        /// Command with no transaction; the connection is not opened here, so the caller must open
        /// it before executing.
        /// </summary>
        public static MySqlCommand CreateCommand(MySqlConnection sqlConnection, CommandType commandType, string commandText)
        {
            MySqlCommand sqlCommand = sqlConnection.CreateCommand();
            sqlCommand.CommandText = commandText;
            sqlCommand.CommandType = commandType;
            return sqlCommand;
        }
        /// <summary>
        /// Text command attached to a transaction; sqlTransaction may be null, in which case the
        /// command carries no MySqlTransaction.
        /// </summary>
        public static MySqlCommand CreateCommand(MySqlConnection sqlConnection, MySqlTransaction sqlTransaction, string commandText)
        {
            var sqlCommand = sqlConnection.CreateCommand();
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.CommandText = commandText;
            sqlCommand.Transaction = sqlTransaction;
            return sqlCommand;
        }

        /// <summary>
        /// Binds every public property of the runtime type of data as a parameter named "@" plus
        /// the property name, so the SQL text must use those names; a null value is sent as
        /// DBNull.Value, and properties the SQL does not reference are still added.
        /// </summary>
        public static MySqlCommand CreateCommand(MySqlConnection sqlConnection, MySqlTransaction sqlTransaction, string commandText, object data)
        {
            var sqlCommand = CreateCommand(sqlConnection, sqlTransaction, commandText);
            var props = data.GetType().GetProperties();
            foreach (var p in props)
            {
                var value = p.GetValue(data);
                sqlCommand.Parameters.AddWithValue("@" + p.Name, value ?? DBNull.Value);
            }
            return sqlCommand;
        }

        public static MySqlCommand CreateCommand(MySqlConnection sqlConnection, MySqlTransaction sqlTransaction, string commandText, object data, string[] keys)
        {
            var sqlCommand = CreateCommand(sqlConnection, sqlTransaction, commandText);
            var props = data.GetType().GetProperties();
            foreach (var p in props)
            {
                if (keys.Any(x => x.Equals(p.Name, StringComparison.CurrentCultureIgnoreCase)))
                {
                    var value = p.GetValue(data);
                    sqlCommand.Parameters.AddWithValue("@" + p.Name, value ?? DBNull.Value);
                }
            }
            return sqlCommand;
        }

        /// <summary>
        /// Stored-procedure command whose text is the procedure name; no parameters are added here.
        /// </summary>
        public static MySqlCommand CreateCommand(MySqlConnection sqlConnection, Procedure procedure)
        {
            var sqlCommand = sqlConnection.CreateCommand();
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.CommandText = procedure.Name;
            return sqlCommand;
        }
        /// <summary>
        /// Adds one parameter per described procedure parameter, taking its value from
        /// parameterValues at OrderIndex - 1, so OrderIndex 1 reads element 0; ProcedureCheck
        /// requires the array length to equal the parameter count before this runs.
        /// </summary>
        public static MySqlCommand CreateCommand(MySqlConnection sqlConnection, Procedure procedure, object[] parameterValues)
        {
            var sqlCommand = CreateCommand(sqlConnection, procedure);
            foreach (var para in procedure.Parameters)
            {
                var normPara = new MySqlParameter
                {
                    ParameterName = "@" + para.Name,
                    Value = parameterValues[para.OrderIndex - 1] ?? DBNull.Value,
                    Direction = para.IsOutput ? ParameterDirection.InputOutput : ParameterDirection.Input,
                    Size = para.Length
                };
                sqlCommand.Parameters.Add(normPara);
            }
            return sqlCommand;
        }
    }
}
