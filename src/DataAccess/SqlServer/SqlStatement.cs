/*
 * Builds SQL Server command text as plain strings for an entity type: counts, aggregates, distinct
 * and duplicate reports, filtered and paged selects, inserts, updates, deletes, and catalog
 * queries for tables and procedures. The table name is the CLR type's Name, and columns come from
 * public properties found by reflection or from selector expressions resolved by TypeFunc.GetName.
 * Conditions come from MitaroVisitor for SqlServer. Selects pass them through GetFilter, which
 * adds the global filters from _filters. _schemaInfo keeps computed columns out of insert and
 * update lists, and _typeKeys supplies the key columns that updates and deletes by entity match
 * with @-named parameters.
 */
using TorvaLin.Sql.Configurations;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Expressions;
using TorvaLin.Sql.Functions;
using System.Linq.Expressions;
using TorvaLin;
using System.Text;

namespace TorvaLin.Sql.DataAccess.SqlServer
{
    /// <summary> Sql命令 </summary>
    internal class SqlStatement : ISqlStatement
    {
        /// <summary> 全局过滤器 </summary>
        private readonly FilterConfig _filters;
        /// <summary> 类型主键信息 </summary>
        private readonly TypeKeyConfig _typeKeys;

        /// <summary>
        /// Asked per table name and property name whether a column is computed. Insert and update
        /// lists skip computed columns; queries built with GetPropertys&lt;T&gt;(true) still read
        /// them.
        /// </summary>
        private readonly ISchemaInfo _schemaInfo;

        public SqlStatement(FilterConfig filters, TypeKeyConfig typeKeys,ISchemaInfo schemaInfo)
        {
            _filters = filters;
            _typeKeys = typeKeys;
            _schemaInfo = schemaInfo;
        }

        /// <summary> 获取查询语句 </summary>
        public string GetCount<T>() where T : class
        {
            // No condition and no global filter, so every row of the table is counted; the filters
            // from _filters are not added here, unlike in GetSelect.
            return "Select Count(*) From [" + typeof(T).Name + "] ";
        }

        /// <summary> 获取查询语句 </summary>
        public string GetCount<T>(Expression<Func<T, bool>> exp) where T : class
        {
            // The visitor turns the lambda into condition text, which is placed after Where as it
            // is.
            string s = MitaroVisitor.Creater(exp, DataBaseType.SqlServer).Visit();
            return "Select Count(*) From [" + typeof(T).Name + "] Where " + s;
        }

        /// <summary> 获取查询语句 </summary>
        public string GetCount<T>(List<Expression<Func<T, bool>>> exp) where T : class
        {
            string w = GetWhere(exp);
            // Where is written only when GetWhere returns text. For example, two expressions
            // giving A=1 and B=2 produce "Where   A=1 And B=2". An empty list leaves no Where, so
            // every row is counted.
            return $"Select Count(*) From [{typeof(T).Name}] {(!string.IsNullOrEmpty(w) ? "Where" : "")} {w}";
        }

        /// <summary> 求合 </summary>
        public string GetSum<T>(System.Linq.Expressions.Expression<Func<T, object>> property) where T : class
        {
            // The resolved property name goes into Sum(...) without brackets, so it must be a
            // plain column name.
            string name = TypeFunc.GetName(property);
            return $"Select Sum({name}) From [{typeof(T).Name}] ";
        }

        /// <summary> 求合 </summary>
        public string GetSum<T>(System.Linq.Expressions.Expression<Func<T, object>> property, Expression<Func<T, bool>> exp) where T : class
        {
            string name = TypeFunc.GetName(property);
            return $"Select Sum({name}) From [{typeof(T).Name}] Where {MitaroVisitor.Creater(exp, DataBaseType.SqlServer).Visit()}";
        }

        /// <summary> 求最大值 </summary>
        public string GetMax<T>(System.Linq.Expressions.Expression<Func<T, object>> property) where T : class
        {
            string name = TypeFunc.GetName(property);
            return $"Select Max({name}) From [{typeof(T).Name}] ";
        }

        /// <summary> 求最大值 </summary>
        public string GetMax<T>(System.Linq.Expressions.Expression<Func<T, object>> property, Expression<Func<T, bool>> exp) where T : class
        {
            string name = TypeFunc.GetName(property);
            return $"Select Max({name}) From [{typeof(T).Name}] Where {MitaroVisitor.Creater(exp, DataBaseType.SqlServer).Visit()}";
        }

        /// <summary> 求最小值 </summary>
        public string GetMin<T>(System.Linq.Expressions.Expression<Func<T, object>> property) where T : class
        {
            string name = TypeFunc.GetName(property);
            return $"Select Min({name}) From [{typeof(T).Name}] ";
        }

        /// <summary> 求最小值 </summary>
        public string GetMin<T>(System.Linq.Expressions.Expression<Func<T, object>> property, Expression<Func<T, bool>> exp) where T : class
        {
            string name = TypeFunc.GetName(property);
            return $"Select Min({name}) From [{typeof(T).Name}] Where {MitaroVisitor.Creater(exp, DataBaseType.SqlServer).Visit()}";
        }

        /// <summary>存在 </summary>
        public string GetExists<T>(System.Linq.Expressions.Expression<Func<T, bool>> exp)
        {
            string s = MitaroVisitor.Creater(exp, DataBaseType.SqlServer).Visit();
            // Yields one row holding 1 per matching row, so the result is non-empty exactly when
            // some row matches the condition.
            return "Select 1 From [" + typeof(T).Name + "] Where " + s;
        }

        /// <summary> 去重 </summary>
        public string GetDistinct<T>(System.Linq.Expressions.Expression<Func<T, object>> property)
        {
            string name = TypeFunc.GetName(property);

            // The parentheses only wrap the single column, so each different value of that column
            // comes back once.
            return $"Select Distinct({name}) From [{typeof(T).Name}] ";
        }

        /// <summary> 去重 </summary>
        public string GetDistinct<T>(System.Linq.Expressions.Expression<Func<T, object>> property, Expression<Func<T, bool>> exp)
        {
            string name = TypeFunc.GetName(property);
            return $"Select Distinct({name}) From [{typeof(T).Name}] Where {MitaroVisitor.Creater(exp, DataBaseType.SqlServer).Visit()}";
        }

        /// <summary> 重复性 </summary>
        public string GetMultiplicity<T>(System.Linq.Expressions.Expression<Func<T, object>> property)
        {
            string name = TypeFunc.GetName(property);
            StringBuilder sb = new StringBuilder();
            // The inner query groups on the column, and the outer query keeps only groups seen
            // more than once. For example, values A, A, B in column Code give one row: FieldName
            // 'Code', FieldValue 'A', Count 2. Unlike the other statements, the table name here is
            // not bracketed.
            sb.Append("Select dt.* From(");
            // The field name goes in twice: once quoted as a literal label and once as the grouped
            // column. Values are cast to nvarchar(max) so fields of any type share one result shape,
            // and the count is cast to bigint so readers get one fixed type.
            sb.AppendFormat("Select '{0}' As FieldName, cast({0} as nvarchar(max)) As FieldValue,  cast(Count(*) as bigint) As [Count] From {1} Group By {0} ", name, typeof(T).Name);
            sb.Append(") dt Where dt.[Count]>1");
            return sb.ToString();
        }

        /// <summary> 重复性 </summary>
        public string GetMultiplicity<T>(System.Linq.Expressions.Expression<Func<T, object>> property, Expression<Func<T, bool>> exp)
        {
            string name = TypeFunc.GetName(property);
            StringBuilder sb = new StringBuilder();
            sb.Append("Select dt.* From(");
            // The condition sits before Group By, so rows are filtered before they are counted.
            sb.AppendFormat("Select '{0}' As FieldName, cast({0} as nvarchar(max)) As FieldValue,  cast(Count(*) as bigint) As [Count] From {1} Where {2} Group By {0}", name, typeof(T).Name, MitaroVisitor.Creater(exp, DataBaseType.SqlServer).Visit());
            sb.Append(") dt Where dt.[Count]>1");
            return sb.ToString();
        }

        /// <summary> 获取查询语句 </summary>
        public string GetSelect<T>() where T : class
        {
            // With an empty condition, GetFilter returns only the global filters joined by " And
            // ", or an empty string when there are none. Where is added only when that text is not
            // empty.
            string filterSql = GetFilter("");
            return string.IsNullOrEmpty(filterSql)
                ? $"Select {GetPropertys<T>(true)} From [{typeof(T).Name}] "
                : $"Select {GetPropertys<T>(true)} From [{typeof(T).Name}] Where {filterSql}";
        }

        /// <summary> 获取查询语句 </summary>
        public string GetSelect<T>(List<System.Linq.Expressions.Expression<Func<T, object>>> properties, bool isIgnore) where T : class
        {
            // With isIgnore true, every property except the named ones is selected; with false,
            // only the named ones are selected.
            string filterSql = GetFilter("");
            return string.IsNullOrEmpty(filterSql) 
                ? $"Select {GetPropertys(properties, isIgnore)} From [{typeof(T).Name}] " 
                : $"Select {GetPropertys(properties, isIgnore)} From [{typeof(T).Name}] Where {filterSql}";
        }

        /// <summary> 获取查询语句 </summary>
        public string GetSelect<T>(System.Linq.Expressions.Expression<Func<T, bool>> exp) where T : class
        {
            // GetFilter appends " And Name=value" for each global filter whose exact text is not
            // already a token of the condition. Where is always written here.
            return $"Select {GetPropertys<T>(true)} From [{typeof(T).Name}] Where {GetFilter(MitaroVisitor.Creater(exp, DataBaseType.SqlServer).Visit())}";
        }

        /// <summary> 获取查询语句 </summary>
        public string GetSelect<T>(System.Linq.Expressions.Expression<Func<T, bool>> exp, List<System.Linq.Expressions.Expression<Func<T, object>>> properties, bool isIgnore) where T : class
        {
            return $"Select {GetPropertys(properties, isIgnore)} From [{typeof(T).Name}] Where {GetFilter(MitaroVisitor.Creater(exp, DataBaseType.SqlServer).Visit())}";
        }

        /// <summary> 获取查询语句 </summary>
        public string GetSelect<T>(List<Expression<Func<T, bool>>> exp, OrderExp<T> orderExps, int pageIndex, int pageSize) where T : class
        {
            string w = GetFilter(GetWhere(exp));
            string o = GetOrderSql(orderExps);
            // pageIndex counts from 1. For example, pageIndex 3 and pageSize 10 give "Offset 20
            // Row Fetch Next 10 Row Only", and pageIndex 1 gives Offset 0. SQL Server accepts
            // Offset/Fetch only after an Order By, so orderExps needs at least one entry.
            string p = $"Offset {(pageIndex - 1) * pageSize} Row Fetch Next {pageSize} Row Only";
            // GetWhere starts its text with a space, so "Where {w}" still reads correctly; global
            // filters follow the conditions, or stand alone.
            return string.IsNullOrEmpty(w) ? $"Select {GetPropertys<T>(true)} From [{typeof(T).Name}] {o} {p}" : $"Select {GetPropertys<T>(true)} From [{typeof(T).Name}] Where {w} {o} {p}";
        }

        /// <summary> 获取查询语句 </summary>
        public string GetSelect<T>(List<Expression<Func<T, bool>>> exp, OrderExp<T> orderExps, int pageIndex, int pageSize, List<Expression<Func<T, object>>> properties, bool isIgnore) where T : class
        {
            // Same steps as the paged select above, but the column list follows properties and
            // isIgnore.
            string w = GetFilter(GetWhere(exp));
            string o = GetOrderSql(orderExps);
            string p = $"Offset {(pageIndex - 1) * pageSize} Row Fetch Next {pageSize} Row Only";
            return string.IsNullOrEmpty(w) 
                ? $"Select {GetPropertys(properties, isIgnore)} From [{typeof(T).Name}] {o} {p}" 
                : $"Select {GetPropertys(properties, isIgnore)} From [{typeof(T).Name}] Where {w} {o} {p}";
        }

        /// <summary> 获取过滤条件Sql </summary>
        private string GetFilter(string currentWhereSql)
        {
            // Adds the global filters from _filters to a condition, or builds the filter condition
            // alone when the given condition is empty.
            StringBuilder filterSql = new StringBuilder();
            QueryFilters filters = _filters.GetFilters();
            // Only when Filters.HasValue() is true is anything added; otherwise the condition
            // comes back unchanged.
            if (filters.Filters.HasValue())
            {
                // No existing condition: each filter is joined with " And ", and the first has no
                // prefix. String and DateTime values are quoted with inner quotes doubled, and
                // other values are written bare. For example, TenantId=5 (int) and Code "O'K" give
                // "TenantId=5 And Code='O''K'".
                if (string.IsNullOrEmpty(currentWhereSql))
                {
                    foreach (FilterProperty filterProperty in filters.Filters)
                    {
                        if (filterProperty.ValueType == typeof(DateTime) || filterProperty.ValueType == typeof(string))
                            filterSql.AppendFormat("{0}{1}", filterSql.Length > 0 ? " And " : "", filterProperty.Name + "='" + filterProperty.Value?.ToString()?.Replace("'", "''") + "'");
                        else
                            filterSql.AppendFormat("{0}{1}", filterSql.Length > 0 ? " And " : "", filterProperty.Name + "=" + filterProperty.Value);
                    }
                }
                else
                {
                    // Parentheses are stripped and the text is split on spaces into tokens. A
                    // filter is skipped when its rendered "Name=value" equals a token, ignoring
                    // case under the current culture. For example, "(TenantId=5)" yields the token
                    // TenantId=5, so that filter is not repeated, but "TenantId = 5" splits apart
                    // and the filter is appended.
                    var whereSqlRaw = currentWhereSql.Replace("(", "").Replace(")", "").Split(' ');
                    foreach (FilterProperty filterProperty in filters.Filters)
                    {
                        // The value is rendered the same way as in the branch above. A DateTime
                        // value uses its ToString() under the current culture, and a null string
                        // value gives Name=''.
                        string propertyValue = filterProperty.ValueType == typeof(DateTime) || filterProperty.ValueType == typeof(string) ? filterProperty.Name + "='" + filterProperty.Value?.ToString()?.Replace("'", "''") + "'" : filterProperty.Name + "=" + filterProperty.Value;
                        if (!whereSqlRaw.Any(x => x.Equals(propertyValue, StringComparison.CurrentCultureIgnoreCase)))
                            filterSql.AppendFormat(" And {0}", propertyValue);
                    }
                }
            }
            // The original condition comes first, with the added filters after it, each already
            // prefixed by " And " in this branch.
            return $"{currentWhereSql}{filterSql}";
        }

        /// <summary> 修改(全部) </summary>
        public string GetUpdate(Type type)
        {
            StringBuilder sb = new StringBuilder();
            // The Set list holds every non-computed property, key columns included. The Where
            // clause matches each key name from _typeKeys to a same-named parameter. For example,
            // key Id on Order with Id and Name gives "Update [Order] Set [Id]=@Id,[Name]=@Name
            // Where [Id]=@Id".
            sb.AppendFormat("Update [{0}] Set {1} Where ", type.Name, GetPropertys(type));
            int index = 0;
            foreach (string key in _typeKeys.GetKey(type))
            {
                sb.AppendFormat("{0}[{1}]=@{1}", index > 0 ? " And " : "", key);
                index++;
            }
            return sb.ToString();
        }

        /// <summary> 修改(全部) </summary>
        public string GetUpdate<T>() where T : class
        {
            Type type = typeof(T);
            return GetUpdate(type);
        }

        /// <summary> 修改 </summary>
        public string GetUpdate<T>(Concern<T> concern) where T : class
        {
            Type type = typeof(T);
            StringBuilder sb = new StringBuilder();
            // Only the properties named in concern.Exps that are not computed are assigned. Rows
            // are still matched on the key columns from _typeKeys.
            sb.AppendFormat("Update [{0}] Set {1} Where ", type.Name, GetPropertys(concern));
            int index = 0;
            foreach (string key in _typeKeys.GetKey(type))
            {
                sb.AppendFormat("{0}[{1}]=@{1}", index > 0 ? " And " : "", key);
                index++;
            }
            return sb.ToString();
        }

        /// <summary> 修改 </summary>
        public string GetUpdate<T>(Expression<Func<T, bool>> exp) where T : class
        {
            Type type = typeof(T);
            // Assigns every non-computed column, and rows are chosen by the expression rather than
            // by keys.
            return $"Update [{type.Name}] Set {GetPropertys(type)} Where {MitaroVisitor.Creater(exp, DataBaseType.SqlServer).Visit()}";
        }

        /// <summary> 修改条件 </summary>
        public string GetUpdate<T>(PropertyValues<T> propertyValues, Expression<Func<T, bool>> exp) where T : class
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Update [{0}] Set ", typeof(T).Name);
            // Each PV entry becomes "[Name]=@Name," and the parameter takes the property name.
            foreach (PV<T> pv in propertyValues.Values)
                sb.AppendFormat("[{0}]=@{0},", TypeFunc.GetName(pv.Property));

            // Drops the comma left after the last assignment; this relies on propertyValues having
            // at least one entry.
            sb.Remove(sb.Length - 1, 1);
            sb.AppendFormat(" Where {0}", MitaroVisitor.Creater(exp, DataBaseType.SqlServer).Visit());

            return sb.ToString();
        }

        /// <summary> 添加 </summary>
        public string GetInsert(Type type)
        {
            // The column and parameter lists come out in the same property order. For example, Id,
            // Name and a computed Total give "Insert Into [Order] ([Id],[Name]) Values
            // (@Id,@Name)".
            GetPropertys(type, out string propertys, out string values);
            return $"Insert Into [{type.Name}] ({propertys}) Values ({values})";
        }

        /// <summary> 添加 </summary>
        public string GetInsert<T>() where T : class
        {
            // Same text as GetInsert(typeof(T)).
            Type t = typeof(T);
            GetPropertys(t, out string propertys, out string values);
            return $"Insert Into [{t.Name}] ({propertys}) Values ({values})";
        }

        /// <summary> 删除 </summary>
        public string GetDelete(Type type, string[] keys)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Delete From [{0}] Where ", type.Name);
            int index = 0;
            // When keys are given the row is matched on them; otherwise every public property
            // becomes part of the match, so the row must equal the entity in every column, where
            // a null matches a null.
            if (keys.HasValue())
            {//存在指定的字段
                // Each key becomes "[Key]=@Key", and keys after the first are joined with " And ".
                foreach (string key in keys)
                {
                    sb.AppendFormat("{0}[{1}]=@{1}", index > 0 ? " And " : "", key);
                    index++;
                }
            }
            else
            {//指定所有
                foreach (var p in type.GetProperties())
                {
                    // SQL binds And tighter than Or, so "([Name]=@Name Or [Name] Is Null And @Name
                    // Is Null)" holds when the values are equal or when both are null.
                    sb.AppendFormat("{0}([{1}]=@{1} Or [{1}] Is Null And @{1} Is Null)", index > 0 ? " And " : "", p.Name);
                    index++;
                }
            }
            return sb.ToString();
        }

        /// <summary> 删除 </summary>
        public string GetDelete<T>(System.Linq.Expressions.Expression<Func<T, bool>> exp) where T : class
        {
            // When the visitor returns empty text, the statement has no Where and deletes every
            // row of the table.
            string s = MitaroVisitor.Creater(exp, DataBaseType.SqlServer).Visit();
            return string.IsNullOrEmpty(s) ? "Delete From [" + typeof(T).Name + "] " : "Delete From [" + typeof(T).Name + "] Where " + s;
        }

        /// <summary> 获取Order SQL </summary>
        private static string GetOrderSql<T>(OrderExp<T> orderExp) where T : class
        {
            // Produces text such as " order by Name asc,Total desc" from the sort entries in
            // order. A null or empty Exps gives an empty string, but orderExp itself must not be
            // null.
            var sql = new StringBuilder();
            if (orderExp.Exps != null && orderExp.Exps.Count > 0)
            {
                sql.Append(" order by ");
                foreach (SortProperty<T> sortProperty in orderExp.Exps)
                    sql.AppendFormat("{0} {1},", TypeFunc.GetName<T>(sortProperty.Exp), sortProperty.IsAsc ? "asc" : "desc");
                sql.Remove(sql.Length - 1, 1);
            }
            return sql.ToString();
        }

        #region 接口信息

        /// <summary> 获取表信息 </summary>
        public string GetTableInfo(string name = "", string OWNER = "")
        {
            StringBuilder sb = new StringBuilder();
            // Returns one row per column of each user table, with type name, max length, scale,
            // key and unique flags, nullability, description and computed flag, ordered by table
            // and column position.
            sb.Append("Select a.object_id As ObjectId, a.name As Name,b.name As ColumnName, d.name As TypeName, b.max_length As TypeLength, b.scale, ");
            sb.Append("IsNull(c.is_primary_key,0) As IsPrimary, IsNull(c.is_unique,0) As IsUnique,  b.is_nullable  As IsNullable, ISNULL(e.value,'') as Descreption, ");
            sb.Append("b.is_computed as IsComputed ");
            sb.Append("From sys.objects a ");
            sb.Append("Left Join sys.columns b On a.object_id= b.object_id ");
            // Each column takes the flags of one index that holds it, its primary key before a
            // unique index; IsPrimary and IsUnique depend on that pairing.
            sb.Append("Outer Apply (Select Top 1 i.is_primary_key, i.is_unique From sys.index_columns ic Join sys.indexes i On i.object_id=ic.object_id And i.index_id=ic.index_id Where ic.object_id=b.object_id And ic.column_id=b.column_id Order By i.is_primary_key Desc, i.is_unique Desc) c ");
            // Joining on both type ids gives a user-defined type its own name instead of also
            // matching its base system type.
            sb.Append("Left Join sys.types d on d.system_type_id=b.system_type_id And d.user_type_id=b.user_type_id ");
            // Extended properties are matched on object and column id; a column without one gets
            // '' as Descreption through IsNull.
            sb.Append("Left Join sys.extended_properties e On e.major_id= a.object_id And e.minor_id=b.column_id ");
            sb.Append("Where a.type='U' And a.type_desc='USER_TABLE' ");
            // When a name is given, the result is limited to that table, with quotes in the name
            // doubled.
            if (!string.IsNullOrEmpty(name))
                sb.AppendFormat(" and a.name='{0}'", name.Replace("'", "''"));
            sb.Append("Order By a.name asc, b.column_id asc ");
            return sb.ToString();
        }

        /// <summary> 获取存储过程信息 </summary>
        public string GetProcedure(string name = "", string OWNER = "")
        {
            StringBuilder sb = new StringBuilder();
            // One row per parameter. Through the left join, a procedure with no parameters still
            // appears once, with Parameter '', TypeLength -1 and OrderIndex -1.
            sb.Append("Select a.id As ObjectId, a.name As Name, IsNull(b.name,'') As Parameter, IsNull(c.name,'') As DataType, IsNull(b.max_length,-1) As TypeLength, ");
            sb.Append("IsNull(b.is_output, 0) As IsOutput, IsNull(b.is_nullable,0) As IsNullable, IsNull(b.parameter_id,-1 ) As OrderIndex ");
            sb.Append("From sysobjects a  ");
            sb.Append("Left Join sys.all_parameters b On b.object_id = a.id ");
            // Types are joined on system_type_id and user_type_id, so each parameter is one row.
            sb.Append("Left Join sys.types c On b.system_type_id= c.system_type_id And b.user_type_id= c.user_type_id ");
            // Both the xtype and type columns must be 'P', which limits the rows to stored
            // procedures.
            sb.Append("Where a.xtype='P' and a.type='P' ");
            if (!string.IsNullOrEmpty(name))
                sb.AppendFormat(" and a.name='{0}'", name.Replace("'", "''"));
            sb.Append("Order By a.name Asc, b.parameter_id Asc ");
            return sb.ToString();
        }

        /// <summary> 获取用户信息 </summary>
        public string GetUser()
        {
            return "select a.username, a.user_id as userId  from all_users a";
        }

        /// <summary> 当前连接的用户 </summary>
        public string GetCurrentUser()
        {
            // Keeps sessions that have both execution start times, newest SQL_EXEC_START first.
            StringBuilder sb = new StringBuilder();
            sb.Append(" select f.USERNAME, f.USER# as UserId from v$Session f");
            sb.Append(" where f.SQL_EXEC_START is not null and f.PREV_EXEC_START is not null");
            sb.Append(" order by f.SQL_EXEC_START desc");
            return sb.ToString();
        }

        #endregion

        #region 实体属性

        /// <summary> 获取属性名称 </summary>
        private string GetPropertys<T>(bool isQuery)
        {
            // With isQuery true, every public property is listed. With false, properties that
            // _schemaInfo reports as computed for this table are skipped.
            string tableName = typeof(T).Name;
            var columns = new StringBuilder();
            foreach (var p in typeof(T).GetProperties())
            {
                if (isQuery || !_schemaInfo.IsComputedColumn(tableName, p.Name))
                {
                    columns.AppendFormat("[{0}],", p.Name);
                }
            }
            // Removes the comma after the last column name.
            columns.Remove(columns.Length - 1, 1);
            return columns.ToString();
        }

        /// <summary> 获取属性名称 </summary>
        private string GetPropertys<T>(List<System.Linq.Expressions.Expression<Func<T, object>>> properties, bool isIgnore) where T : class
        {
            // Names are compared with exact, case-sensitive Equals against property names. For
            // example, with properties Id, Name and Note and a selector for Note, isIgnore true
            // gives "[Id],[Name]" and false gives "[Note]".
            var exceptProperties = new List<string>();
            foreach (var exceptField in properties)
                exceptProperties.Add(TypeFunc.GetName(exceptField));

            var columns = new StringBuilder();
            if (isIgnore)
            {
                foreach (var p in typeof(T).GetProperties())
                {
                    if (!exceptProperties.Any(x => x.Equals(p.Name)))
                        columns.AppendFormat("[{0}],", p.Name);
                }
            }
            else
            {
                foreach (var p in typeof(T).GetProperties())
                {
                    if (exceptProperties.Any(x => x.Equals(p.Name)))
                        columns.AppendFormat("[{0}],", p.Name);
                }
            }
            columns.Remove(columns.Length - 1, 1);
            return columns.ToString();
        }

        /// <summary> 获取属性名称 </summary>
        private string GetPropertys<T>(Concern<T> concern) where T : class
        {
            // The names taken from concern.Exps are the only columns kept, as "[Name]=@Name"
            // assignments, and computed columns are dropped even when named.
            var type = typeof(T);
            string tableName = type.Name;
            var exceptProperties = new List<string>();
            foreach (var exceptField in concern.Exps)
                exceptProperties.Add(TypeFunc.GetName(exceptField));

            var columns = new StringBuilder();
            foreach (var p in type.GetProperties())
            {
                if (!_schemaInfo.IsComputedColumn(tableName, p.Name) &&
                    exceptProperties.Any(x => x.Equals(p.Name)))
                    columns.AppendFormat("[{0}]=@{0},", p.Name);
            }
            columns.Remove(columns.Length - 1, 1);
            return columns.ToString();
        }

        /// <summary> 获取属性名称 </summary>
        private string GetPropertys(Type t)
        {
            // Every non-computed property becomes an assignment to its same-named parameter, in
            // reflection order.
            string tableName = t.Name;
            StringBuilder columns = new StringBuilder();
            foreach (var p in t.GetProperties())
            {
                if(!_schemaInfo.IsComputedColumn(tableName, p.Name))
                    columns.AppendFormat("[{0}]=@{0},", p.Name);
            }
            columns.Remove(columns.Length - 1, 1);
            return columns.ToString();
        }

        /// <summary> 获取属性名称和属性值 </summary>
        private void GetPropertys(Type t, out string propertys, out string values)
        {
            // Builds the column list and the parameter list in one pass, so the nth column always
            // pairs with the nth parameter.
            string tableName = t.Name;
            propertys = "";
            values = "";
            var columnNames = new StringBuilder();
            var columVals = new StringBuilder();

            foreach (var p in t.GetProperties())
            {
                if (!_schemaInfo.IsComputedColumn(tableName, p.Name))
                {
                    columnNames.AppendFormat("[{0}],", p.Name);
                    columVals.AppendFormat("@{0},", p.Name);
                }
            }
            columnNames.Remove(columnNames.Length - 1, 1);
            columVals.Remove(columVals.Length - 1, 1);
            propertys = columnNames.ToString();
            values = columVals.ToString();
        }

        #endregion

        #region 条件和排序方式

        /// <summary> 获取条件 </summary>
        public string GetWhere<T>(List<Expression<Func<T, bool>>> exp)
        {
            // Each condition is written as " {And} {text}". The first has an empty connector,
            // which leaves a leading double space. For example, A=1 and B=2 give "  A=1 And B=2",
            // and an empty list gives "".
            var sql = new StringBuilder();
            if (exp.HasValue())
            {
                foreach (Expression<Func<T, bool>> item in exp)
                    sql.AppendFormat(" {0} {1}", sql.Length > 0 ? "And" : "", MitaroVisitor.Creater(item, DataBaseType.SqlServer).Visit());
            }
            return sql.ToString();
        }

        #endregion

        #region 创建数据操作实体

        /// <summary> 添加、修改、删除 </summary>
        public MitaroEntity CreateMitaroEntity(object data, Actions action, string sqlText = "")
        {
            // Picks the command text for the action from data's runtime type, so a derived type's
            // name and properties are used.
            var mitaro = new MitaroEntity(data, action);
            switch (action)
            {
                case Actions.Add:
                    mitaro.SqlText = GetInsert(data.GetType());
                    break;
                case Actions.Update:
                    mitaro.SqlText = GetUpdate(data.GetType());
                    break;
                case Actions.Delete:
                    var type = data.GetType();
                    // The key names are stored on the entity and also used for the Where clause.
                    // When the type has no keys, so keys.HasValue() is false, GetDelete matches on
                    // every property instead.
                    mitaro.Keys = _typeKeys.GetKey(type).ToArray();
                    mitaro.SqlText = GetDelete(type, mitaro.Keys);
                    break;
                // For the two WithSql actions, the given sqlText is used as it is. Any other
                // action value leaves SqlText as the constructor set it.
                case Actions.UpdateWithSql:
                    mitaro.SqlText = sqlText;
                    break;
                case Actions.DeleteWithSql:
                    mitaro.SqlText = sqlText;
                    break;
            }
            return mitaro;
        }
        
        /// <summary> 添加、修改、删除 </summary>
        public MitaroEntity CreateMitaroEntity<T>(T data,Actions action, Concern<T>? concern, string sqlText = "") where T : class
        {
            // Works like the non-generic overload, but for Update a non-null concern limits the
            // Set list to the columns it names. Insert and delete still use data's runtime type.
            var mitaro = new MitaroEntity(data, action);
            switch (action)
            {
                case Actions.Add:
                    mitaro.SqlText = GetInsert(data.GetType());
                    break;
                case Actions.Update:
                    mitaro.SqlText = concern != null? GetUpdate(concern):GetUpdate(data.GetType());
                    break;
                case Actions.Delete:
                    var type = data.GetType();
                    mitaro.Keys = _typeKeys.GetKey(type).ToArray();
                    mitaro.SqlText = GetDelete(type, mitaro.Keys);
                    break;
                case Actions.UpdateWithSql:
                    mitaro.SqlText = sqlText;
                    break;
                case Actions.DeleteWithSql:
                    mitaro.SqlText = sqlText;
                    break;
            }
            return mitaro;
        }
        #endregion
    }
}
