/*
 * Builds MySQL statement text for entity types. The table name is the type's simple Name in
 * backticks, and columns come from its public properties. Predicate lambdas are turned into SQL by
 * MitaroVisitor for MySQL. Insert and update statements use @PropertyName placeholders whose
 * values are bound elsewhere. The context filters from FilterConfig are merged only into the
 * GetSelect statements, through GetFilter. Key-based update and delete statements take their Where
 * columns from TypeKeyConfig. CreateMitaroEntity picks the statement that matches an Action and
 * attaches it to a new MitaroEntity.
 */
using TorvaLin.Sql.Configurations;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Expressions;
using TorvaLin.Sql.Functions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace TorvaLin.Sql.DataAccess.MySQL
{
    /// <summary>
    /// sql语句构造器
    /// </summary>
    internal class SqlStatement : ISqlStatement
    {
        /// <summary>
        /// Only GetSelect reads these filters (through GetFilter); the count, sum, max, min,
        /// exists, distinct and delete statements leave them out.
        /// </summary>
        private readonly FilterConfig _filters;
        /// <summary>
        /// Provides the key columns that make up the Where clause of GetUpdate(Type),
        /// GetUpdate(Concern) and entity deletes.
        /// </summary>
        private readonly TypeKeyConfig _typeKeys;
        public SqlStatement(FilterConfig filterConfig, TypeKeyConfig typeKeyConfig)
        {
            _filters = filterConfig;
            _typeKeys = typeKeyConfig;
        }
        /// <summary>
        /// 统计记录数量sql语句
        /// </summary>
        public string GetCount<T>() where T : class
        {
            // The table name is the class Name as written, so the entity class must be named like
            // its table.
            return $"Select Count(*) From `{typeof(T).Name}`";
        }
        /// <summary>
        /// 条件统计
        /// </summary>
        public string GetCount<T>(Expression<System.Func<T, bool>> exp) where T : class
        {
            return $"Select Count(*) From `{typeof(T).Name}` Where {MitaroVisitor.Creater(exp, DataBaseType.MySQL).Visit()}";
        }
        /// <summary>
        /// 统计
        /// </summary>
        public string GetCount<T>(List<Expression<System.Func<T, bool>>> exp) where T : class
        {
            string whereSql = GetWhere(exp);
            // GetWhere returns "" for a null or empty list, and then no Where keyword is written;
            // two predicates A and B give "Where  A And B".
            return $"Select Count(*) From `{typeof(T).Name}` {(!string.IsNullOrEmpty(whereSql) ? $"Where" : "")} {whereSql}";
        }

        /// <summary>
        /// 统计sql语句
        /// </summary>
        public string GetSum<T>(Expression<System.Func<T, object>> property) where T : class
        {
            var propertyName = TypeFunc.GetName(property);
            // The property name from TypeFunc.GetName goes in as-is, without the backticks that
            // other column names get.
            return $"Select Sum({propertyName}) From `{typeof(T).Name}`";
        }
        /// <summary>
        /// 获取统计sql语句
        /// </summary>
        public string GetSum<T>(Expression<System.Func<T, object>> property, Expression<System.Func<T, bool>> exp) where T : class
        {
            var propertyName = TypeFunc.GetName(property);
            return $"Select Sum({propertyName}) From `{typeof(T).Name}` Where {MitaroVisitor.Creater(exp, DataBaseType.MySQL).Visit()}";
        }
        /// <summary>
        /// 获取最大值sql语句
        /// </summary>
        public string GetMax<T>(Expression<System.Func<T, object>> property) where T : class
        {
            var propertyName = TypeFunc.GetName(property);
            return $"Select Max({propertyName}) From `{typeof(T).Name}`";
        }
        /// <summary>
        /// 获取最大值
        /// </summary>
        public string GetMax<T>(Expression<System.Func<T, object>> property, Expression<System.Func<T, bool>> exp) where T : class
        {
            var propertyName = TypeFunc.GetName(property);
            return $"Select Max({propertyName}) From `{typeof(T).Name}` Where {MitaroVisitor.Creater(exp, DataBaseType.MySQL).Visit()}";
        }
        /// <summary>
        /// 获取最小值语句
        /// </summary>
        public string GetMin<T>(Expression<System.Func<T, object>> property) where T : class
        {
            var propertyName = TypeFunc.GetName(property);
            return $"Select Min({propertyName}) From `{typeof(T).Name}` ";
        }
        /// <summary>
        /// 获取最小值
        /// </summary>
        public string GetMin<T>(Expression<System.Func<T, object>> property, Expression<System.Func<T, bool>> exp) where T : class
        {
            var propertyName = TypeFunc.GetName(property);
            return $"Select Min({propertyName}) From `{typeof(T).Name}` Where {MitaroVisitor.Creater(exp, DataBaseType.MySQL).Visit()}";
        }
        /// <summary>
        /// 存在SQL语句
        /// </summary>
        public string GetExists<T>(Expression<System.Func<T, bool>> exp)
        {
            StringBuilder sqlText = new StringBuilder();
            // Produces one row holding 1 when any row matches the predicate and 0 otherwise.
            sqlText.Append("Select");
            sqlText.AppendFormat(" Case When Exists(Select 1 From `{0}` Where {1}) Then 1 ",
                typeof(T).Name, MitaroVisitor.Creater(exp, DataBaseType.MySQL).Visit());
            sqlText.Append(" Else 0 End ");
            return sqlText.ToString();
        }
        /// <summary>
        /// 查询字段的不重复值
        /// </summary>
        public string GetDistinct<T>(Expression<System.Func<T, object>> property)
        {
            var propertyName = TypeFunc.GetName(property);
            return $"Select Distinct({propertyName}) From `{typeof(T).Name}` ";
        }
        /// <summary>
        /// 查询字段的不重复值
        /// </summary>
        public string GetDistinct<T>(Expression<System.Func<T, object>> property, Expression<System.Func<T, bool>> exp)
        {
            var propertyName = TypeFunc.GetName(property);
            return $"Select Distinct({propertyName}) From `{typeof(T).Name}` Where {MitaroVisitor.Creater(exp, DataBaseType.MySQL).Visit()}";
        }
        /// <summary>
        /// 查询字段的重复值
        /// </summary>
        public string GetMultiplicity<T>(Expression<System.Func<T, object>> property)
        {
            string propertyName = TypeFunc.GetName(property);
            StringBuilder sqlText = new StringBuilder();
            sqlText.Append("Select dt.* From(");
            // The inner query groups on the column and returns the property name as a literal, the
            // grouped value and the row count. The outer query keeps groups seen more than once;
            // e.g. values a, a, b give one row ('Name', 'a', 2).
            sqlText.AppendFormat("Select '{0}' As FieldName, `{0}` As FieldValue, Count(*) As `Count` From `{1}` Group By `{0}` "
                        , propertyName, typeof(T).Name);
            sqlText.Append(") dt Where dt.`Count`>1 ");
            return sqlText.ToString();
        }

        /// <summary>
        /// 查询重复的数据
        /// </summary>
        public string GetMultiplicity<T>(Expression<System.Func<T, object>> property, Expression<System.Func<T, bool>> exp)
        {
            string propertyName = TypeFunc.GetName(property);
            StringBuilder sqlText = new StringBuilder();
            sqlText.Append("Select dt.* From(");
            // The predicate filters rows before grouping, so counts only include matching rows.
            sqlText.AppendFormat(" Select '{0}' As FieldName, `{0}` As FieldValue, Count(*) As `Count` From `{1}` Where {2} Group By `{0}` "
                        , propertyName, typeof(T).Name, MitaroVisitor.Creater(exp, DataBaseType.MySQL).Visit());
            sqlText.Append(") dt Where dt.`Count`>1 ");
            return sqlText.ToString();
        }
        /// <summary>
        /// 获取查询语句
        /// </summary>
        public string GetSelect<T>() where T : class
        {
            // Without an argument GetFilter returns only the filter conditions joined by " And ",
            // or "" when there are none; in that case no Where is written.
            var fil = GetFilter();
            if (!string.IsNullOrEmpty(fil))
            {
                return $"Select {GetPropertys<T>()} From `{typeof(T).Name}` Where {fil}";
            }
            else
            {
                return $"Select {GetPropertys<T>()} From `{typeof(T).Name}` ";
            }
        }
        /// <summary>
        /// 获取查询语句
        /// </summary>
        public string GetSelect<T>(List<Expression<System.Func<T, object>>> properties, bool isIgnore) where T : class
        {
            var fil = GetFilter();
            if (!string.IsNullOrEmpty(fil))
            {
                return $"Select {GetPropertys(properties, isIgnore)} From `{typeof(T).Name}` Where {fil}";
            }
            else
            {
                return $"Select {GetPropertys(properties, isIgnore)} From `{typeof(T).Name}` ";
            }
        }
        /// <summary>
        /// 获取查询语句
        /// </summary>
        public string GetSelect<T>(Expression<System.Func<T, bool>> exp) where T : class
        {
            // GetFilter appends each filter after the visitor output as " And Name=Value", unless
            // that condition already appears in it.
            return $"Select {GetPropertys<T>()} From `{typeof(T).Name}` Where {GetFilter(MitaroVisitor.Creater(exp, DataBaseType.MySQL).Visit())}";
        }
        /// <summary>
        /// 获取查询语句
        /// </summary>
        public string GetSelect<T>(Expression<System.Func<T, bool>> exp, List<Expression<System.Func<T, object>>> properties, bool isIgnore) where T : class
        {
            return $"Select {GetPropertys(properties, isIgnore)} From `{typeof(T).Name}` Where {GetFilter(MitaroVisitor.Creater(exp, DataBaseType.MySQL).Visit())}";
        }
        /// <summary>
        /// 获取查询语句
        /// </summary>
        public string GetSelect<T>(List<Expression<System.Func<T, bool>>> exp, OrderExp<T> orderExps, int pageIndex, int pageSize) where T : class
        {
            string sortSql = GetOrderSql(orderExps);
            // pageIndex is 1-based: pageIndex 3 with pageSize 20 gives "Limit 40, 20", and
            // pageIndex 1 starts at offset 0.
            string limitSql = $"Limit {(pageIndex - 1) * pageSize}, {pageSize} ";
            // GetWhere output begins with a space whenever predicates exist, so GetFilter treats
            // it as an existing clause and prefixes filters with And; with no predicates the
            // filters alone form the clause.
            string whereSql = GetFilter(GetWhere(exp));
            // The order by text comes before Limit, the order MySQL requires.
            return $"Select {GetPropertys<T>()} From `{typeof(T).Name}` {(!string.IsNullOrEmpty(whereSql) ? "Where" : "")} {whereSql} {sortSql} {limitSql}";
        }
        /// <summary>
        /// 获取查询语句
        /// </summary>
        public string GetSelect<T>(List<Expression<System.Func<T, bool>>> exp, OrderExp<T> orderExps, int pageIndex, int pageSize, List<Expression<System.Func<T, object>>> properties, bool isIgnore) where T : class
        {
            string sortSql = GetOrderSql(orderExps);
            string limitSql = $"Limit {(pageIndex - 1) * pageSize}, {pageSize} ";
            string whereSql = GetFilter(GetWhere(exp));
            return $"Select {GetPropertys(properties, isIgnore)} From `{typeof(T).Name}` {(!string.IsNullOrEmpty(whereSql) ? "Where" : "")} {whereSql} {sortSql} {limitSql}";
        }
        /// <summary>
        /// 过滤器生成
        /// </summary>
        /// <param name="currentWhereSql">当前Where语句, 如: Where ID=1, currentWhereSql=ID=1</param>
        private string GetFilter(string currentWhereSql = "")
        {
            StringBuilder sb = new StringBuilder();
            // Filters are re-read from the configuration on every call, so filters added later
            // show up in later statements.
            QueryFilters filters = _filters.GetFilters();
            if (filters.Filters.HasValue())
            {
                //无Where语句时
                if (string.IsNullOrEmpty(currentWhereSql))
                {
                    foreach (var item in filters.Filters)
                    {
                        // DateTime and string values are wrapped in single quotes and other types
                        // are written bare; e.g. Name "x" gives Name='x' and Age 3 gives Age=3.
                        if (item.ValueType == typeof(DateTime) || item.ValueType == typeof(string))
                        {
                            sb.AppendFormat(@"{0}{1}", (sb.Length > 0 ? " And " : ""), item.Name + "='" + item.Value + "'");
                        }
                        else
                        {
                            sb.AppendFormat("{0}{1}", (sb.Length > 0 ? " And " : ""), item.Name + "=" + item.Value);
                        }
                    }
                }
                else
                {
                    // The existing clause is stripped of parentheses and split on spaces. A filter
                    // is skipped only when one token equals its exact "Name=Value" text, ignoring
                    // case. E.g. "(Id=1 And TenantId=5)" already holds TenantId=5, but "TenantId =
                    // 5" with spaces does not match, so the filter is appended again.
                    string[] cWhere = currentWhereSql.Replace("(", "").Replace(")", "").Split(' ');
                    foreach (var item in filters.Filters)
                    {
                        string fv = item.ValueType == typeof(DateTime) || item.ValueType == typeof(string) ?
                                item.Name + "='" + item.Value + "'" : item.Name + "=" + item.Value;

                        bool isExist = cWhere.Any(x => x.Equals(fv, System.StringComparison.CurrentCultureIgnoreCase));
                        if (!isExist)
                        {
                            sb.AppendFormat(" And {0}", fv);
                        }
                    }
                }
            }
            // The result is the original clause followed by the appended filters, e.g. "Id=1" + "
            // And TenantId=5".
            return $"{currentWhereSql}{sb}";
        }
        /// <summary>
        /// 返回更新语句
        /// </summary>
        public string GetUpdate(Type type)
        {
            StringBuilder sb = new StringBuilder();
            // Set lists every public property, key columns included, as `Name`=@Name; the Where
            // part is built from the type's keys below.
            sb.AppendFormat("Update `{0}` Set {1} Where", type.Name, GetPropertys(type));
            //where key=@key
            int i = 0;
            // Uses the global keys when this type has no keys of its own.
            var keys = _typeKeys.GetKey(type);
            
            foreach (var key in keys)
            {
                // For keys Id and Code the text ends "Where`Id`=@Id And `Code`=@Code"; the
                // backtick separates Where from the first column.
                sb.AppendFormat("{0}`{1}`=@{1}", i > 0 ? " And " : "", key);
                i++;
            }

            return sb.ToString();
        }
        /// <summary>
        /// 返回泛型实体的更新语句
        /// </summary>
        public string GetUpdate<T>() where T : class
        {
            var type = typeof(T);
            // No Where clause is produced; the caller has to add a condition, or the statement
            // updates every row.
            return $"Update `{type.Name}` Set {this.GetPropertys(type)} ";
        }
        /// <summary>
        /// 返回泛型实体的更新语句
        /// </summary>
        public string GetUpdate<T>(Concern<T> concern) where T : class
        {
            var type = typeof(T);
            StringBuilder sb = new StringBuilder();
            // Only the properties named in concern are set, but the Where clause still uses all
            // key columns of T.
            sb.AppendFormat("Update `{0}` Set {1} Where", type.Name, string.Join(",", TypeFunc.GetNames(concern.Exps).Select(n => $"`{n}`=@{n}")));
            int i = 0;
            var keys = _typeKeys.GetKey(type);
            foreach (var key in keys)
            {
                sb.AppendFormat("{0}`{1}`=@{1}", i > 0 ? " And " : "", key);
                i++;
            }
            return sb.ToString();
        }
        /// <summary>
        /// 返回泛型实体的更新语句
        /// </summary>
        public string GetUpdate<T>(System.Linq.Expressions.Expression<System.Func<T, bool>> exp) where T : class
        {
            var type = typeof(T);
            return $"Update `{type.Name}` Set {this.GetPropertys(type)} Where {MitaroVisitor.Creater(exp, DataBaseType.MySQL).Visit()}";
        }
        public string GetUpdate<T>(PropertyValues<T> propertyValues, System.Linq.Expressions.Expression<System.Func<T, bool>> exp) where T : class
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(" Update `{0}` Set ", typeof(T).Name);
            foreach (var item in propertyValues.Values)
            {
                // Values are written inline instead of as parameters: null becomes NULL, and
                // anything else goes through Convert.ToString and MySqlHelper.EscapeString and is
                // single-quoted, so numbers are quoted too.
                sb.AppendFormat("`{0}`={1},", TypeFunc.GetName(item.Property), item.Value == null ? "NULL" : "'" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(Convert.ToString(item.Value)) + "'");
            }
            // Drops the trailing comma after the last assignment before the Where clause is added.
            sb.Remove(sb.Length - 1, 1);
            sb.AppendFormat(" Where {0}", MitaroVisitor.Creater(exp, DataBaseType.MySQL).Visit());
            return sb.ToString();
        }
        /// <summary>
        /// 返回插入语句
        /// </summary>
        public string GetInsert(Type type)
        {
            // Column list and @parameter list come from the same property order, so column i pairs
            // with parameter i.
            GetPropertys(type, out string propertys, out string values);
            return $"Insert Into `{type.Name}` ({propertys}) Values ({values})";
        }
        /// <summary>
        /// 返回插入语句
        /// </summary>
        public string GetInsert<T>() where T : class
        {
            var type = typeof(T);
            GetPropertys(type, out string propertys, out string values);
            return $"Insert Into `{type.Name}` ({propertys}) Values ({values})";
        }
        /// <summary>
        /// 返回删除语句
        /// </summary>
        public string GetDelete(Type type, string[] keys)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Delete From `{0}` Where ", type.Name);
            int i = 0;
            // With keys, the row is matched on key columns only.
            if (keys.HasValue())
            {
                foreach (string key in keys)
                {
                    sb.AppendFormat("{0}`{1}`=@{1}", i > 0 ? " And " : "", key);
                    i++;
                }
            }
            else
            {
                PropertyInfo[] properties = type.GetProperties();
                foreach (PropertyInfo p in properties)
                {
                    // Without keys, every property must match. MySQL's null-safe <=> operator
                    // makes a NULL column match a null parameter, which plain = would not.
                    sb.AppendFormat("{0}`{1}`<=>@{1}", i > 0 ? " And " : "", p.Name);
                    i++;
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 根据条件删除数据
        /// </summary>
        public string GetDelete<T>(Expression<System.Func<T, bool>> exp) where T : class
        {
            string whereSql = MitaroVisitor.Creater(exp, DataBaseType.MySQL).Visit();
            // An empty condition gives a Delete with no Where, which removes every row of the
            // table.
            if (string.IsNullOrEmpty(whereSql))
                return "Delete From `" + typeof(T).Name + "` ";
            else
                return "Delete From `" + typeof(T).Name + "` Where " + whereSql;
        }
        /// <summary>
        /// 获取排序语句
        /// </summary>
        private static string GetOrderSql<T>(OrderExp<T> orderExp) where T : class
        {
            StringBuilder sb = new StringBuilder();
            // No sort expressions gives ""; Name ascending then Id descending gives " order by
            // Name asc,Id desc" once the trailing comma is removed.
            if (orderExp.Exps != null && orderExp.Exps.Count > 0)
            {
                sb.Append(" order by ");
                foreach (SortProperty<T> exp in orderExp.Exps)
                {
                    sb.AppendFormat("{0} {1},", TypeFunc.GetName(exp.Exp), exp.IsAsc ? "asc" : "desc");
                }
                sb.Remove(sb.Length - 1, 1);
            }
            return sb.ToString();
        }
        /// <summary>
        /// 返回表结构信息sql
        /// </summary>
        public string GetTableInfo(string name = "", string OWNER = "")
        {
            StringBuilder sb = new StringBuilder();
            // Reads the column metadata of every table in schema OWNER, ordered by table and
            // column position. Aliases such as isprimary and isautoincrement carry the raw
            // column_key and extra values.
            sb.Append("select 0 as `objectid`, a.table_name as `name`, b.column_name as `columnname`, ");
            sb.Append("b.is_nullable as isnullable, b.data_type as `typename`, ifnull(b.character_maximum_length,0) as typelength, b.column_comment as descreption, ");
            sb.Append("ifnull(b.numeric_precision,0) as `precision`,ifnull(b.numeric_scale, 0)as scale, b.column_key as isprimary, b.column_type as columntype, ");
            sb.Append("ifnull(b.extra,'') as isautoincrement from information_schema.tables a ");
            sb.Append("left join information_schema.columns b on a.table_name=b.table_name ");
            sb.AppendFormat("where a.table_schema='{0}' ", OWNER);
            if (!string.IsNullOrEmpty(name))
            {
                // name is placed inside IN (...) unchanged, so it must already be a quoted list
                // such as 'a','b'.
                sb.AppendFormat(" and a.table_name in ({0}) ", name);
            }
            sb.Append("order by a.table_name asc, b.ordinal_position asc ");
            return sb.ToString();
        }
        /// <summary>
        /// 返回存储过程信息sql
        /// </summary>
        public string GetProcedure(string name = "", string OWNER = "")
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select 0 as `objectid`, a.specific_name as `name`, b.parameter_name as `parameter`, b.ordinal_position as `orderindex`, ");
            sb.Append("b.data_type as datatype, ifnull(b.character_maximum_length,0)as typelength, b.parameter_mode as isoutput ");
            sb.Append("from information_schema.routines a  ");
            sb.Append("left join information_schema.parameters b on a.specific_name= b.specific_name ");
            sb.AppendFormat("where a.routine_type='procedure' and a.routine_schema='{0}' ", OWNER);
            if (!string.IsNullOrEmpty(name))
            {
                // Unlike GetTableInfo, the procedure name is quoted here and matched as one value.
                sb.AppendFormat(" and a.specific_name='{0}'", name);
            }
            sb.Append("order by a.specific_name asc, b.ordinal_position asc ");
            return sb.ToString();
        }
        /// <summary>
        /// 返回用户信息SQL语句
        /// </summary>
        public string GetUser()
        {
            return "select a.username, a.user_id as userId  from all_users a";
        }
        /// <summary>
        /// 返回当前用户SQL信息
        /// </summary>
        public string GetCurrentUser()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" select f.USERNAME, f.USER# as UserId from v$Session f");
            sb.Append(" where f.SQL_EXEC_START is not null and f.PREV_EXEC_START is not null");
            sb.Append(" order by f.SQL_EXEC_START desc");
            return sb.ToString();
        }
        /// <summary>
        /// 返回表的所有属性
        /// </summary>
        private string GetPropertys<T>()
        {
            StringBuilder sb = new StringBuilder();
            // Builds the select list as `A`,`B`,... from all public properties; a type with no
            // public properties leaves nothing to trim, and the Remove call then throws.
            PropertyInfo[] propertyInfos = typeof(T).GetProperties();
            foreach (PropertyInfo p in propertyInfos)
            {
                sb.AppendFormat("`{0}`,", p.Name);
            }
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();

        }
        /// <summary>
        /// 返回表的所有属性，格式如: id=@id,name=@name
        /// </summary>
        private string GetPropertys(System.Type t)
        {
            StringBuilder sb = new StringBuilder();
            PropertyInfo[] propertyInfos = t.GetProperties();
            foreach (PropertyInfo p in propertyInfos)
            {
                // Produces the `Name`=@Name pairs used by the Set part of the update statements.
                sb.AppendFormat("`{0}`=@{0},", p.Name);
            }
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
        /// <summary>
        /// 返回表的所有属性，格式如: id=@id,name=@name
        /// </summary>
        private void GetPropertys(System.Type t, out string propertys, out string values)
        {
            propertys = "";
            values = "";
            StringBuilder pSb = new StringBuilder();
            StringBuilder vSb = new StringBuilder();
            PropertyInfo[] propertyInfos = t.GetProperties();
            foreach (PropertyInfo p in propertyInfos)
            {
                // Both builders grow in the same loop, keeping columns and parameters in matching
                // order.
                pSb.AppendFormat("`{0}`,", p.Name);
                vSb.AppendFormat("@{0},", p.Name);
            }
            pSb.Remove(pSb.Length - 1, 1);
            vSb.Remove(vSb.Length - 1, 1);
            propertys = pSb.ToString();
            values = vSb.ToString();
        }
        /// <summary>
        /// 返回表的所有属性
        /// </summary>
        /// <typeparam name="T">要返回的实体</typeparam>
        /// <param name="properties">属性集合</param>
        /// <param name="isIgnore">属性过滤：false=获取properties包含的属性，isIgnore=true=获取不包含properties的属性</param>
        /// <returns>如返回:属性1,属性2,属性3</returns>
        private string GetPropertys<T>(List<Expression<System.Func<T, object>>> properties, bool isIgnore) where T : class
        {
            List<string> exps = new List<string>();
            foreach (Expression<System.Func<T, object>> item in properties)
            {
                // Names are compared with plain Equals, so case must match the property name
                // exactly.
                exps.Add(TypeFunc.GetName(item));
            }
            StringBuilder sb = new StringBuilder();
            PropertyInfo[] propertyInfos = typeof(T).GetProperties();
            foreach (PropertyInfo p in propertyInfos)
            {
                //忽略
                if (isIgnore)
                {
                    bool isIg = exps.Any(x => x.Equals(p.Name));
                    if (!isIg)
                    {
                        sb.AppendFormat("`{0}`,", p.Name);
                    }
                }
                else
                {
                    bool isIn = exps.Any(x => x.Equals(p.Name));
                    if (isIn)
                    {
                        sb.AppendFormat("`{0}`,", p.Name);
                    }
                }
            }
            // When the selection keeps no property, the builder is empty and this Remove throws.
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
        /// <summary>
        /// 获取Where语句
        /// </summary>   
        public string GetWhere<T>(List<Expression<System.Func<T, bool>>> exp)
        {
            StringBuilder sb = new StringBuilder();
            if (exp.HasValue())
            {
                foreach (var item in exp)
                {
                    // The first predicate is preceded by two spaces and each later one by " And ",
                    // e.g. "  A And B".
                    sb.AppendFormat(" {0} {1}", sb.Length > 0 ? "And" : "", MitaroVisitor.Creater(item, DataBaseType.MySQL).Visit());
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 创建EVA操作实体
        /// </summary>
        public MitaroEntity CreateMitaroEntity(object data, Actions action, string sqlText = "")
        {
            Type t = data?.GetType();
            MitaroEntity entity = new MitaroEntity(data, action);
            switch (action)
            {
                case Actions.Add:
                    // Add and Update build their text from the runtime type of data, so a derived
                    // instance maps to the derived class name.
                    entity.SqlText = GetInsert(t);
                    break;
                case Actions.Update:
                    entity.SqlText = GetUpdate(t);
                    break;
                case Actions.UpdateWithSql:
                    entity.SqlText = sqlText;
                    break;
                case Actions.Delete:
                    // ToArray copies the keys, so the entity gets its own array rather than the
                    // array stored in TypeKeyConfig.
                    entity.Keys = _typeKeys.GetKey(t).ToArray();
                    entity.SqlText = GetDelete(t, entity.Keys);
                    break;
                case Actions.DeleteWithSql:
                    entity.SqlText = sqlText;
                    // The WithSql actions keep the caller's SQL text; any Action not listed leaves
                    // SqlText unset.
                    break;
            }
            return entity;
        }
        /// <summary>
        /// 创建EVA操作实体
        /// </summary>
        public MitaroEntity CreateMitaroEntity<T>(T data, Actions action, Concern<T> concern, string sqlText = "") where T : class
        {
            Type t = data?.GetType();
            MitaroEntity entity = new MitaroEntity(data, action);
            switch (action)
            {
                case Actions.Add:
                    entity.SqlText = GetInsert(t);
                    break;
                case Actions.Update:
                    // With a concern the statement uses typeof(T) and only the concerned columns;
                    // without one it uses the runtime type and all properties.
                    entity.SqlText = concern != null ? GetUpdate(concern) : GetUpdate(t);
                    break;
                case Actions.Delete:
                    entity.Keys = _typeKeys.GetKey(t).ToArray();
                    entity.SqlText = GetDelete(t, entity.Keys);
                    break;
                case Actions.UpdateWithSql:
                    entity.SqlText = sqlText;
                    break;
                case Actions.DeleteWithSql:
                    entity.SqlText = sqlText;
                    break;
            }
            return entity;
        }
    }
}
