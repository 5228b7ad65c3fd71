/*
 * Renders a constant node as a SQL literal for the configured database. Strings and value types
 * are written directly. A non-primitive constant is treated as an object holding captured values,
 * and fieldName names the public field, or a dotted field-and-property path, to read from it by
 * reflection. FormatValue does the per-type formatting and writes null as the text Null, which
 * BinaryVisitor tests for.
 */
using System.Linq.Expressions;
using System.Reflection;
namespace TorvaLin.Sql.Expressions
{
    internal class ConstantVisitor : MitaroVisitor
    {
        private readonly ConstantExpression cstExp;
        /// <summary>
        /// Left unset by the two-argument constructor; only the branches that read from a holder
        /// object use it.
        /// </summary>
        private readonly string fieldName;
        private readonly Domains.DataBaseType dbType;

        public ConstantVisitor(ConstantExpression exp, Domains.DataBaseType dbType)
            : base(dbType)
        {
            cstExp = exp;
            this.dbType = dbType;
        }

        public ConstantVisitor(ConstantExpression exp, Domains.DataBaseType dbType, string fn)
           : base(dbType)
        {
            cstExp = exp;
            fieldName = fn;
            this.dbType = dbType;
        }

        public override string Visit()
        {
            // The branch is chosen by the runtime type, but formatting uses the node's declared
            // type. A constant true typed bool? takes the first branch, and FormatValue(bool?,
            // true) returns 1. A null value falls back to the declared type.
            var type = cstExp.Value?.GetType() ?? cstExp.Type;
            //exp 类型为常量表达式ConstantExpression
            if (type == typeof(string) || type.IsValueType)
            {
                Sql.AppendFormat("{0}", FormatValue(cstExp.Type, cstExp.Value));
            }
            else if (fieldName.Contains('.'))
            {
                //获取类赋值方式
                var arr = fieldName.Split('.');
                // The first segment names a field of the holder object; GetField finds public
                // instance fields only.
                var field = cstExp.Value.GetType().GetField(arr[0]);
                var fieldValue = field!.GetValue(cstExp.Value);
                // When that field holds a value type, its own value is formatted and the later
                // segments are not read.
                if (fieldValue!.GetType().IsValueType)
                {
                    Sql.AppendFormat("{0}", FormatValue(field.FieldType, fieldValue));
                }
                else
                {
                    var property = fieldValue.GetType().GetProperty(arr[1]);
                    if (property != null)
                    {
                        Sql.AppendFormat("{0}", FormatValue(property.PropertyType, property.GetValue(fieldValue)));
                    }
                    else
                    {
                        // Every later segment is looked up as a field on the same first-level
                        // object. A string or value-type field is written directly. A reference
                        // field is read one level further through the property named by the next
                        // segment, and the loop ends once that property is found.
                        for (int i = 1, len = arr.Length - 1; i <= len; i++)
                        {
                            field = fieldValue.GetType().GetField(arr[i]);
                            if (field != null && (field.FieldType.IsValueType || field.FieldType == typeof(string)))
                            {
                                Sql.AppendFormat("{0}", FormatValue(field.FieldType, field.GetValue(fieldValue)));
                            }
                            else if (field != null)
                            {
                                var innerValue = field.GetValue(fieldValue);
                                property = innerValue!.GetType().GetProperty(arr[i + 1]);
                                if (property != null)
                                {
                                    Sql.AppendFormat("{0}", FormatValue(property.PropertyType, property.GetValue(innerValue)));
                                    break;
                                }
                            }

                        }

                    }
                }
            }
            else
            {
                // Without a dot, fieldName is a field on the holder: for a captured int age = 18
                // this writes 18.
                var field = cstExp.Value.GetType().GetField(fieldName);
                Sql.AppendFormat("{0}", FormatValue(field!.FieldType, field.GetValue(cstExp.Value)));
            }
            return Sql.ToString().Trim();
        }

        private string? FormatValue(Type type, object? value)
        {
            if (value != null)
            {
                // Dates use an invariant pattern so the text does not depend on the current
                // culture. Oracle wraps it in to_date with the matching mask, and database types
                // not listed get an empty string.
                if (type == typeof(DateTime) || type == typeof(DateTime?))
                {
                    value = Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    switch (dbType)
                    {
                        case Domains.DataBaseType.SqlServer:
                            return $"'{value}'";
                        case Domains.DataBaseType.Oracle:
                            return $"to_date('{value}', 'yyyy-mm-dd hh24:mi:ss')";
                        case Domains.DataBaseType.MySQL:
                            return $"'{value}'";
                        case Domains.DataBaseType.SQLite:
                            return $"'{value}'";
                        default:
                            return "";
                    }
                }
                else
                if (type == typeof(string) || type == typeof(char) || value is string || value is char)
                {
                    // Single quotes are doubled, so it's becomes 'it''s'. MySQL also treats
                    // backslash as an escape character, so backslashes are doubled there as well.
                    var text = (value.ToString() ?? "").Replace("'", "''");
                    if (dbType == Domains.DataBaseType.MySQL)
                    {
                        text = text.Replace("\\", "\\\\");
                    }
                    return $"'{text}'";
                }
                else
                if (type == typeof(bool) || type == typeof(bool?))
                {
                    // Booleans are written as 1 and 0, not as true or false.
                    return Convert.ToBoolean(value) ? "1" : "0";
                }
                else
                {
                    return value?.ToString();
                }
            }
            else
            {
                return "Null";
            }
        }
    }
}
