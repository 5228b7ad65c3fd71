/*
 * Turns Oracle data reader rows into connection, table, column and procedure-parameter metadata
 * objects, renders C# entity and query-entity class source from table metadata, and builds
 * OracleCommand objects. The two class generators walk a table's columns and pass each one to a
 * CreateProperty overload, which turns the Oracle type name into a C# type name, either through
 * TypeMapper or, for the plain overload, through NUMBER precision and scale. The data-bound
 * command overloads start from the transaction overload and then add parameters named after object
 * properties. The reader-based builders expect the query to return exactly the column aliases they
 * read.
 */
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Functions;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace TorvaLin.Sql.DataAccess.Oracle
{
    internal static class CommonFactory
    {

        /// <summary>
        /// 创建数据库对象
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static ConnectionInfo CreateConnectionInfo(OracleDataReader dr)
        {
            // The reader must already be on a row, and that row must have USERNAME and UserId
            // columns; both are read as strings.
            return new ConnectionInfo()
            {
                UserName = dr.GetString("USERNAME"),
                UserId = dr.GetString("UserId")
            };
        }

        /// <summary>
        /// 创建实体类文本
        /// </summary>
        /// <param name="fullNamespace">命名空间</param>
        /// <param name="tableInfo">表信息</param>
        /// <returns></returns>
        public static string CreateEntity(string fullNamespace, TableInfo tableInfo)
        {
            StringBuilder classStr = new StringBuilder();
            // The header holds the local time at generation, so two runs on the same table give
            // different text.
            classStr.AppendFormat($"/*Create by TorvaLin.Sql {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")} */\r\n");
            // Doubled braces in the interpolated strings write literal braces. The output is one
            // namespace block holding one public class named after the table, one property per
            // column, and then two closing braces.
            classStr.Append($"namespace {fullNamespace} \r\n {{ \r\n");
            classStr.Append($"\tpublic class  {tableInfo.Name} \r\n \t{{ \r\n");
            // Properties are written in column-list order; an empty column list gives a class with
            // no members.
            foreach (ColumnInfo column in tableInfo.Columns)
            {
                classStr.Append(CreateProperty(column));
            }
            classStr.Append("\t}\r\n}");
            return classStr.ToString();
        }

        /// <summary>
        /// 创建查询实体类文本
        /// </summary>
        /// <param name="fullNamespace">命名空间</param>
        /// <param name="tableInfo">表信息</param>
        /// <returns></returns>
        public static string CreateQueryEntity(string fullNamespace, TableInfo tableInfo)
        {
            StringBuilder classStr = new StringBuilder();
            classStr.AppendFormat($"/*Create by TorvaLin.Sql {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")} */\r\n");
            classStr.Append($"namespace {fullNamespace} \r\n {{ \r\n");
            // The query class name is the table name plus Query, e.g. table ORDERS gives class
            // ORDERSQuery.
            classStr.Append($"\tpublic class  {tableInfo.Name + "Query"} \r\n \t{{ \r\n");
            foreach (ColumnInfo column in tableInfo.Columns)
            {
                // The range choice uses TypeMapper's type, not the NUMBER precision rule of the
                // plain builder, so a column's shape here can differ from its entity property.
                Type t = TypeMapper.GetSqlType(column.Type, DataBaseType.Oracle);
                // Int, DateTime, decimal and float columns become a pair of range bounds, e.g.
                // column AMOUNT gives AMOUNTMin and AMOUNTMax. Any other mapped type, such as long
                // or double, takes the plain path below.
                if (t == typeof(int) || t == typeof(DateTime) || t == typeof(decimal) || t == typeof(float))
                {
                    classStr.Append(CreateProperty(column, column.Name + "Min", true));
                    classStr.Append(CreateProperty(column, column.Name + "Max", true));
                }
                else if (t == typeof(bool))
                {
                    // A bool column becomes a single nullable property, so a filter that is not
                    // set can stay null.
                    classStr.Append(CreateProperty(column, column.Name, true));
                }
                else
                {
                    // Strings and every other type reuse the entity property form, including its
                    // nullable rule.
                    classStr.Append(CreateProperty(column));
                }

            }
            classStr.Append("\t}\r\n}");
            return classStr.ToString();
        }

        private static string CreateProperty(ColumnInfo columnInfo)
        {
            StringBuilder propty = new StringBuilder();
            propty.Append("\t\t/// <summary> \r\n");
            propty.Append($"\t\t/// {(!string.IsNullOrEmpty(columnInfo.Descreption) ? columnInfo.Descreption : columnInfo.Name)} \r\n");
            propty.Append("\t\t/// </summary> \r\n");
            string typeName = "";
            // Only the exact, case-sensitive type name NUMBER takes the precision/scale route.
            if (columnInfo.Type.Equals("NUMBER"))
            {
                // Any positive scale gives double. Otherwise precision picks the smallest integer
                // type: NUMBER(4) gives Int16, NUMBER(9) gives Int32, NUMBER(18) gives long and
                // NUMBER(20) gives decimal. The ranges cover every integer precision, so typeName
                // is always set here; precision 0 falls to Int16.
                if (columnInfo.Scale > 0)
                {
                    typeName = "double";
                }
                else if (columnInfo.Precision <= 4)
                {
                    typeName = "Int16";
                }
                else if (columnInfo.Precision > 4 && columnInfo.Precision <= 9)
                {
                    typeName = "Int32";
                }
                else if (columnInfo.Precision >= 10 && columnInfo.Precision <= 18)
                {
                    typeName = "long";
                }
                else if (columnInfo.Precision >= 19)
                {
                    typeName = "decimal";
                }
            }
            else
            {
                // Other types use the short Name of the Type that TypeMapper returns, e.g.
                // DateTime when it returns typeof(DateTime).
                typeName = TypeMapper.GetSqlType(columnInfo.Type, DataBaseType.Oracle).Name;
            }
            // Only String and Boolean are turned into the C# keywords string and bool; other
            // framework names such as Int32 are written as they are.
            if (typeName.Equals("String"))
            {
                typeName = "string";
            }
            else if (typeName.Equals("Boolean"))
            {
                typeName = "bool";
            }
            // string never gets a question mark. Every other type gets one when the column is
            // nullable, e.g. a nullable NUMBER(9) becomes Int32?.
            if (!typeName.Equals("string") && columnInfo.IsNullable)
            {
                typeName = typeName + "?";
            }
            // Each property line ends with a space and three CRLFs, which leaves two blank lines
            // between properties.
            propty.Append($"\t\tpublic {typeName} {columnInfo.Name} {{ get; set; }} ");
            propty.Append("\r\n\r\n\r\n");
            return propty.ToString();
        }

        /// <summary>
        /// Writes a query property under extName instead of the column name, always as a nullable
        /// type. The type comes from TypeMapper, never from NUMBER precision.
        /// </summary>
        private static string CreateProperty(ColumnInfo columnInfo, string extName, bool isNull)
        {
            StringBuilder propty = new StringBuilder();
            propty.Append("\t\t/// <summary> \r\n");
            propty.Append($"\t\t/// {(!string.IsNullOrEmpty(columnInfo.Descreption) ? columnInfo.Descreption : columnInfo.Name)} \r\n");
            propty.Append("\t\t/// </summary> \r\n");
            string typeName = TypeMapper.GetSqlType(columnInfo.Type, DataBaseType.Oracle).Name;
            //特例
            if (typeName.Equals("Int16") || typeName.Equals("Int32") || typeName.Equals("Int64"))
            {
                // All three integer widths become int in query classes, e.g. a column that maps to
                // Int64 gives an int? bound.
                typeName = "int";
            }
            else if (typeName.Equals("String"))
            {
                typeName = "string";
            }
            else if (typeName.Equals("Boolean"))
            {
                typeName = "bool";
            }
            if (isNull)
            {
                propty.Append($"\t\tpublic {typeName}? {extName} {{ get; set; }} ");
            }
            else
            {
                propty.Append($"\t\tpublic {typeName}? {extName} {{ get; set; }} ");
            }

            propty.Append("\r\n\r\n\r\n");
            return propty.ToString();
        }


        /// <summary>
        /// 从字段民信息构建表信息对象
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static TableInfo CreateTableInfo(OracleDataReader dr)
        {
            return new TableInfo()
            {
                ObjectId = dr.GetInt32("ObjectId") + 770326,
                Name = dr.GetString("Name"),
                Comment = dr.GetString("Comment"),
                Columns = new List<ColumnInfo>()//oralce 不带字段列表
            };
        }
        /// <summary>
        /// 从字段信息构建列信息对象
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static ColumnInfo CreateColumnInfo(OracleDataReader dr)
        {
            // TypeLength and Precision are read as Int16 and Scale as a byte. IsNullable is true
            // only for the exact string Y, and IsUnique is always false.
            string typeName = dr.GetString("TypeName");
            int typeLength = dr.GetInt16("TypeLength");
            return new ColumnInfo()
            {
                Name = dr.GetString("ColumnName"),
                Type = typeName,
                Length = typeLength,
                Scale = dr.GetByte("Scale"),
                Descreption = dr.GetString("Descreption"),
                IsPrimary = dr.GetBoolean("IsPrimary"),
                IsUnique = false,
                IsNullable = dr.GetString("IsNullable").Equals("Y"),
                Precision=dr.GetInt16("Precision")
            };
        }
        /// <summary>
        /// 从参数信息构造参数信息
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static ProcedureParameter CreateProcedureParameter(int typeLength, int orderIndex, OracleDataReader dr)
        {
            // Length and order come from the caller, not the reader. OrderIndex is 1-based,
            // because the procedure command builder reads parameterValues[OrderIndex - 1].
            return new ProcedureParameter()
            {
                Name = dr.GetString("Parameter"),
                Type = dr.GetString("DataType"),
                IsNullable = false,
                IsOutput = dr.GetBoolean("IsOutput"),
                Length = typeLength,
                OrderIndex = orderIndex
            };
        }
        /// <summary>
        /// 创建SQlCommand对象
        /// </summary>
        /// <param name="sqlConnection">数据库连接对象</param>
        /// <param name="commandType">command类型</param>
        /// <param name="commandText">命令文本</param>
        /// <returns></returns>
        public static OracleCommand CreateCommand(OracleConnection sqlConnection, CommandType commandType, string commandText)
        {
            // The command is tied to the connection but does not open it; the caller must open the
            // connection before running the command.
            OracleCommand sqlCommand = sqlConnection.CreateCommand();
            sqlCommand.CommandText = commandText;
            sqlCommand.CommandType = commandType;
            return sqlCommand;
        }
        /// <summary>
        /// 创建SQlCommand对象
        /// </summary>
        /// <param name="sqlConnection">数据库连接对象</param>
        /// <param name="sqlTransaction">事务对象</param>
        /// <param name="commandText">命令文本</param>
        /// <returns></returns>
        public static OracleCommand CreateCommand(OracleConnection sqlConnection, OracleTransaction sqlTransaction, string commandText)
        {
            OracleCommand sqlCommand = sqlConnection.CreateCommand();
            // Commands built here and by the overloads that call this one are always plain text
            // commands bound to the given transaction.
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.CommandText = commandText;
            sqlCommand.Transaction = sqlTransaction;
            return sqlCommand;
        }
        /// <summary>
        /// 创建SQlCommand对象
        /// </summary>
        /// <param name="sqlConnection">数据库连接对象</param>
        /// <param name="sqlTransaction">事务对象</param>
        /// <param name="commandText">命令文本</param>
        /// <param name="data">SQL参数</param>
        /// <returns></returns>
        public static OracleCommand CreateCommand(OracleConnection sqlConnection, OracleTransaction sqlTransaction, string commandText, object data)
        {
            // Binds every public property of data as a parameter, by property name, with null sent
            // as DBNull. BindByName is set, so the placeholders may come in any order and repeat.
            OracleCommand sqlCommand = CreateCommand(sqlConnection, sqlTransaction, commandText);
            sqlCommand.BindByName = true;
            var properties = data.GetType().GetProperties();
            foreach (var property in properties)
            {
                object propertyValue = property.GetValue(data);
                sqlCommand.Parameters.Add(property.Name, propertyValue ?? DBNull.Value);
            }
            return sqlCommand;
        }
        /// <summary>
        /// 创建SQlCommand对象
        /// </summary>
        /// <param name="sqlConnection">数据库连接对象</param>
        /// <param name="sqlTransaction">事务对象</param>
        /// <param name="commandText">命令文本</param>
        /// <param name="data">SQL参数</param>
        /// <param name="keys">SQL where参数</param>
        /// <returns></returns>
        public static OracleCommand CreateCommand(OracleConnection sqlConnection, OracleTransaction sqlTransaction, string commandText, object data, string[] keys)
        {
            // Only the listed keys are bound. Each key is matched to a property ignoring case
            // under the current culture, and the parameter takes the property's declared name. For
            // example, keys ["id"] on a type with Id and Name binds only Id. Keys are bound in
            // array order.
            OracleCommand sqlCommand = CreateCommand(sqlConnection, sqlTransaction, commandText);
            sqlCommand.BindByName = true;
            var properties = data.GetType().GetProperties();
            foreach (string key in keys)
            {
                PropertyInfo propertyInfo = properties.Where(x => x.Name.Equals(key, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                object propertyValue = propertyInfo.GetValue(data);
                sqlCommand.Parameters.Add(propertyInfo.Name, propertyValue ?? DBNull.Value);
            }
            return sqlCommand;
        }
        /// <summary>
        /// 创建SQlCommand对象
        /// </summary>
        /// <param name="sqlConnection">数据库连接对象</param>
        /// <param name="procedure">存储过程对象</param>
        /// <returns></returns>
        public static OracleCommand CreateCommand(OracleConnection sqlConnection, Procedure procedure)
        {
            OracleCommand sqlCommand = sqlConnection.CreateCommand();
            // The procedure name becomes the command text, and no parameters are added here.
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.CommandText = procedure.Name;
            return sqlCommand;
        }
        /// <summary>
        /// 创建SQlCommand对象
        /// </summary>
        /// <param name="sqlConnection">数据库连接对象</param>
        /// <param name="procedure">存储过程对象</param>
        /// <param name="parameterValues">参数值</param>
        /// <returns></returns>
        public static OracleCommand CreateCommand(OracleConnection sqlConnection, Procedure procedure, object[] parameterValues)
        {
            OracleCommand sqlCommand = CreateCommand(sqlConnection, procedure);
            // Parameters are added in procedure.Parameters order, and each value is taken by
            // OrderIndex - 1, e.g. OrderIndex 1 reads parameterValues[0]. Null values are sent as
            // DBNull, and Size comes from the stored Length.
            foreach (ProcedureParameter item in procedure.Parameters)
            {
                OracleParameter sqlParameter = new OracleParameter
                {
                    ParameterName = item.Name,
                    Value = parameterValues[item.OrderIndex - 1] ?? DBNull.Value,
                    Direction = item.IsOutput ? ParameterDirection.Output : ParameterDirection.Input,
                    Size = item.Length
                };
                sqlCommand.Parameters.Add(sqlParameter);
            }
            return sqlCommand;
        }
    }
}
