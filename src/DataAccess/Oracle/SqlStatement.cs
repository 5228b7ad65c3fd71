/*
 * Builds Oracle SQL text for a generic data-access layer: counts, aggregates, existence checks,
 * duplicate detection, paged selects, updates, inserts, deletes and dictionary queries for tables,
 * procedures and users. The table name is always the entity type's simple name and columns are its
 * public property names, with parameters bound as ":Name". Where conditions from expression trees
 * come from MitaroVisitor.Creater(...).Visit(). The Select overloads pass their condition through
 * GetFilter, which adds the configured query filters, and Update and Delete take their key columns
 * from TypeKeyConfig. CreateMitaroEntity picks which statement to attach for a given action.
 */
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Expressions;
using TorvaLin.Sql.Functions;
using TorvaLin.Sql.Configurations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace TorvaLin.Sql.DataAccess.Oracle
{
	/// <summary>
	/// Holds no mutable state: each method assembles a new string from its arguments, reflection
	/// over the entity type and the two injected configurations.
	/// </summary>
	internal class SqlStatement : ISqlStatement
	{
		/// <summary>
		/// Supplies the filter conditions that GetFilter adds to Select statements. They are read
		/// again on every call, so a change in the config shows up in the next statement built.
		/// </summary>
		private readonly FilterConfig _filters;

        /// <summary>
        /// Gives the key column names per type, used for the Where clause of key-based Update and
        /// Delete statements.
        /// </summary>
        private readonly TypeKeyConfig _typeKeys;

        public SqlStatement(FilterConfig filterConfig, TypeKeyConfig typeKeyConfig)
        {
            _filters = filterConfig;

            _typeKeys = typeKeyConfig;
        }

        #region Count
        /// <summary>
        /// Count 统计
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>返回统计Sql语句</returns>
        public string GetCount<T>() where T : class
        {
            // The table name is double-quoted, so Oracle matches it case-sensitively against the
            // type name exactly as written in C#.
            return $"Select Count(*) From \"{typeof(T).Name}\"";
        }

        /// <summary>
        /// Count 统计
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="exp">表达式</param>
        /// <returns>返回统计Sql语句</returns>
        public string GetCount<T>(Expression<Func<T, bool>> exp)
            where T : class
        {
            // Unlike the Select overloads, this does not pass through GetFilter, so the configured
            // filters are not added to counts.
            return "Select Count(*) From \"" + typeof(T).Name + "\" Where " + MitaroVisitor.Creater(exp, Domains.DataBaseType.Oracle).Visit();
        }

        /// <summary>
        /// Count 统计
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="exp">表达式</param>
        /// <returns>返回统计Sql语句</returns>
        public string GetCount<T>(List<Expression<Func<T, bool>>> exp)
            where T : class
        {
            string where = GetWhere(exp);

            // The Where keyword is written only when GetWhere produced text; with an empty or
            // missing list the statement counts the whole table.
            return $"Select Count(*) From \"{typeof(T).Name}\" {(!string.IsNullOrEmpty(where) ? "Where" : "")} {where}";
        }
        #endregion

        #region Sum
        public string GetSum<T>(Expression<Func<T, object>> property) where T : class
        {
            // The column name comes from TypeFunc.GetName and goes into Sum(...) without quotes,
            // while the table name stays quoted.
            string name = TypeFunc.GetName(property);

            return $"Select Sum({name}) From \"{typeof(T).Name}\"";
        }

        public string GetSum<T>(Expression<Func<T, object>> property, Expression<Func<T, bool>> exp) where T : class
        {
            string name = TypeFunc.GetName(property);

            // The condition text comes from the visitor as is, with no configured filters added.
            return $"Select Sum({name}) From \"{typeof(T).Name}\" Where {MitaroVisitor.Creater<T>(exp, Domains.DataBaseType.Oracle).Visit()}";
        }
        #endregion

        #region Max
        public string GetMax<T>(Expression<Func<T, object>> property) where T : class
        {
            string name = TypeFunc.GetName(property);

            return $"Select Max({name}) From \"{typeof(T).Name}\"";
        }

        public string GetMax<T>(Expression<Func<T, object>> property, Expression<Func<T, bool>> exp) where T : class
        {
            string name = TypeFunc.GetName(property);

            return $"Select Max({name}) From \"{typeof(T).Name}\" Where {MitaroVisitor.Creater<T>(exp, Domains.DataBaseType.Oracle).Visit()}";
        }
        #endregion

        #region Min
        public string GetMin<T>(Expression<Func<T, object>> property) where T : class
        {
            string name = TypeFunc.GetName(property);

            return $"Select Min({name}) From \"{typeof(T).Name}\"";
        }

        public string GetMin<T>(Expression<Func<T, object>> property, Expression<Func<T, bool>> exp) where T : class
        {
            string name = TypeFunc.GetName(property);

            return $"Select Min({name}) From \"{typeof(T).Name}\" Where {MitaroVisitor.Creater<T>(exp, Domains.DataBaseType.Oracle).Visit()}";
        }
        #endregion

        #region Exists
        /// <summary>
        /// Returns exactly one row whose single value is 1 when any row matches the condition and 0
        /// otherwise.
        /// </summary>
        public string GetExists<T>(Expression<Func<T, bool>> exp)
        {
            StringBuilder sql = new();
            sql.Append(" Select");
            sql.AppendFormat(" Case When Exists(Select 1 From \"{0}\" Where {1}) Then 1 ", typeof(T).Name, MitaroVisitor.Creater<T>(exp, Domains.DataBaseType.Oracle).Visit());
            // Oracle needs a From clause even for a computed value; dual is its built-in one-row
            // table, so the Case expression is evaluated once.
            sql.Append(" Else 0 End From dual ");

            return sql.ToString();
        }
        #endregion

        #region Disctinct
        /// <summary>
        /// Distinct is applied to the single named column, giving one row per distinct value.
        /// </summary>
        public string GetDistinct<T>(Expression<Func<T, object>> property)
        {
            string name = TypeFunc.GetName(property);

            return $"Select Distinct({name}) From \"{typeof(T).Name}\"";
        }

        public string GetDistinct<T>(Expression<Func<T, object>> property, Expression<Func<T, bool>> exp)
        {
            string name = TypeFunc.GetName(property);

            return $"Select Distinct({name}) From \"{typeof(T).Name}\" Where {MitaroVisitor.Creater<T>(exp, Domains.DataBaseType.Oracle).Visit()}";
        }
        #endregion

        #region Multiplicity
        /// <summary>
        /// 查询重复记录数
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="property"></param>
        /// <returns></returns>
        public string GetMultiplicity<T>(Expression<Func<T, object>> property)
        {
            // Groups the table by one column and keeps only values that occur more than once.
            // Example: values A, A, B give one row with FieldName equal to the property name,
            // FieldValue A and Count 2.
            string propertyName = TypeFunc.GetName(property);

            StringBuilder sql = new();
            sql.Append("Select dt.* From(");
            // Argument {0} is used three times: as a quoted string literal naming the field, and
            // as the quoted value column and Group By key.
            sql.AppendFormat("Select '{0}' As FieldName, \"{0}\" As FieldValue, Cast(Count(*) as number(10)) As \"Count\" From \"{1}\" Group By \"{0}\" ", propertyName, typeof(T).Name);
            // The derived table is needed because a column alias such as "Count" cannot be used in
            // the Where of the query level that defines it.
            sql.Append(")dt Where dt.\"Count\">1 ");

            return sql.ToString();
        }

        public string GetMultiplicity<T>(Expression<Func<T, object>> property, Expression<Func<T, bool>> exp)
        {
            string propertyName = TypeFunc.GetName(property);

            StringBuilder sql = new();
            sql.Append(" Select dt.* From(");
            // The condition is applied before grouping, so only matching rows are counted toward
            // each duplicate value.
            sql.AppendFormat("Select '{0}' As FieldName, {0} As FieldValue, Cast(Count(*) as number(10))As \"Count\" From {1} Where {2} Group By {0} ", propertyName, typeof(T).Name, MitaroVisitor.Creater<T>(exp, Domains.DataBaseType.Oracle).Visit());
            sql.Append(")dt Where dt.\"Count\">1 ");

            return sql.ToString();
        }
        #endregion

        #region Select

        public string GetSelect<T>() where T : class
        {
            // Called with an empty condition, GetFilter returns only the configured filter
            // conditions joined by And, or an empty string when there are none.
            string filterSql = GetFilter("");
            if (!string.IsNullOrEmpty(filterSql))
            {
                return $"Select {GetPropertys<T>()} From \"{typeof(T).Name}\" Where {filterSql}";
            }
            else
            {
                return $"Select {GetPropertys<T>()} From \"{typeof(T).Name}\"";
            }
        }

        /// <summary>
        /// Select 查询
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="properties">属性数组（允许忽略某些属性）</param>
        /// <param name="isIgnore">忽略或指定 false=不忽略 true 为 忽略</param>
        /// <returns></returns>
        public string GetSelect<T>(List<Expression<Func<T, object>>> properties, bool isIgnore)
            where T : class
        {
            // Same filter handling as the parameterless overload; only the column list differs,
            // chosen by isIgnore.
            string filterSql = GetFilter("");
            if (!string.IsNullOrEmpty(filterSql))
            {
                return $"Select {GetPropertys(properties, isIgnore)} From \"{typeof(T).Name}\" Where {filterSql}";
            }
            else
            {
                return $"Select {GetPropertys(properties, isIgnore)} From \"{typeof(T).Name}\"";
            }
        }

        /// <summary>
        /// Select 查询
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="exp">Where条件表达式树</param>
        /// <returns></returns>
        public string GetSelect<T>(Expression<Func<T, bool>> exp) where T : class
        {
            // GetFilter appends each configured filter that the visited condition does not already
            // contain, preceded by " And ".
            return $"Select {GetPropertys<T>()} From \"{typeof(T).Name}\" Where {GetFilter(MitaroVisitor.Creater<T>(exp, Domains.DataBaseType.Oracle).Visit())}";
        }

        /// <summary>
        /// Select 查询
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="exp">Where条件表达式树</param>
        /// <param name="properties">属性数组（允许忽略某些属性）</param>
        /// <param name="isIgnore">忽略或指定 false=不忽略 true 为 忽略</param>
        /// <returns></returns>
        public string GetSelect<T>(Expression<Func<T, bool>> exp, List<Expression<Func<T, object>>> properties, bool isIgnore)
            where T : class
        {
            return $"Select {GetPropertys(properties, isIgnore)} From \"{typeof(T).Name}\" Where {GetFilter(MitaroVisitor.Creater<T>(exp, Domains.DataBaseType.Oracle).Visit())}";
        }

        /// <summary>
        /// Select 查询  
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="exp">表达式树集合</param>
        /// <param name="orderExps">排序表达式集合</param>
        /// <returns></returns>
        public string GetSelect<T>(List<Expression<Func<T, bool>>> exp, OrderExp<T> orderExps, int pageIndex, int pageSize) where T : class
        {
            // Builds Oracle RowNum paging with three nested queries. The innermost one selects and
            // orders rows, the middle one numbers them with RowNum and stops at the page end, and
            // the outer one drops rows up to the page start. The order must sit in the innermost
            // query, because RowNum numbers rows as they are fetched.
            string tableName = typeof(T).Name;
            string orderSql = GetOrderSql(orderExps);
            // GetWhere joins the expressions with And, and GetFilter then adds the configured
            // filters. If both are empty, no Where keyword is written.
            string where = GetFilter(GetWhere(exp));

            StringBuilder strSql = new();
            strSql.Append("Select * From (");
            strSql.Append("Select \"_t\".*, RowNum as rn From (");
            if (!string.IsNullOrEmpty(where))
            {
                strSql.AppendFormat("Select {0} From \"{1}\" Where {2} {3}", GetPropertys<T>(), tableName, where, orderSql);
            }
            else
            {
                strSql.AppendFormat("Select {0} From \"{1}\" {2}", GetPropertys<T>(), tableName, orderSql);
            }
            // The format arguments are used out of order: {1} is the last row of the page and {0}
            // the last row before it. Example: pageIndex 3 and pageSize 10 give RowNum<=30 and
            // rn>20, which is rows 21 to 30. pageIndex 1 gives rn>0.
            strSql.AppendFormat(") \"_t\" Where RowNum<={1}) \"_tt\" Where \"_tt\".rn>{0}", (pageIndex - 1) * pageSize, pageIndex * pageSize);

            return strSql.ToString();
        }

        /// <summary>
        /// Select 查询
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="exp">表达式树集合</param>
        /// <param name="orderExps">排序表达式集合</param>
        /// <param name="properties">属性数组（允许忽略某些属性）</param>
        /// <param name="isIgnore">忽略或指定 false=不忽略 true 为 忽略</param>
        /// <returns></returns>
        public string GetSelect<T>(List<Expression<Func<T, bool>>> exp, OrderExp<T> orderExps, int pageIndex, int pageSize, List<Expression<Func<T, object>>> properties, bool isIgnore) where T : class
        {
            string tableName = typeof(T).Name;
            string orderSql = GetOrderSql(orderExps);
            // Same paging as the overload above, with the column list chosen through properties
            // and isIgnore.
            string where = GetFilter(GetWhere(exp));

            StringBuilder strSql = new();
            strSql.Append("Select * From (");
            strSql.Append("Select \"_t\".*, RowNum as rn From (");
            if (!string.IsNullOrEmpty(where))
            {
                strSql.AppendFormat("Select {0} From \"{1}\" Where {2} {3}", GetPropertys(properties, isIgnore), tableName, where, orderSql);
            }
            else
            {
                strSql.AppendFormat("Select {0} From \"{1}\" {2}", GetPropertys(properties, isIgnore), tableName, orderSql);
            }
            strSql.AppendFormat(") \"_t\" Where RowNum<={1}) \"_tt\" Where \"_tt\".rn>{0}", (pageIndex - 1) * pageSize, pageIndex * pageSize);

            return strSql.ToString();
        }
        #endregion

        #region Filter
        /// <summary>
        /// Returns currentWhereSql followed by the configured filter conditions. String and
        /// DateTime values are quoted and escaped; other values are written raw through their
        /// string form. A DateTime is written through ToString(), so its text follows the current
        /// culture.
        /// </summary>
        private string GetFilter(string currentWhereSql)
        {
            StringBuilder sql = new();

            QueryFilters filters = _filters.GetFilters();
            if (filters.Filters.HasValue())
            {
                // With no existing condition, the filters are joined by And and no leading And is
                // written, so the result can follow Where directly.
                if (string.IsNullOrEmpty(currentWhereSql))
                {
                    foreach (FilterProperty property in filters.Filters)
                    {
                        if (property.ValueType == typeof(DateTime) || property.ValueType == typeof(string))
                        {
                            sql.AppendFormat("{0}{1}", sql.Length > 0 ? " And " : "", $"\"{property.Name}\"='{Escape(property.Value)}'");
                        }
                        else
                        {
                            sql.AppendFormat("{0}{1}", sql.Length > 0 ? " And " : "", $"\"{property.Name}\"={property.Value}");
                        }
                    }
                }
                else
                {
                    // Removes parentheses and splits on spaces, so each comparison the visitor
                    // wrote without inner spaces becomes one token that can be compared with a
                    // filter's text.
                    string[] sqlSetence = currentWhereSql.Replace("(", "").Replace(")", "").Split(' ');
                    foreach (FilterProperty property in filters.Filters)
                    {
                        string tempSqlSetence = property.ValueType == typeof(DateTime) || property.ValueType == typeof(string)
                            ? $"\"{property.Name}\"='{Escape(property.Value)}'"
                            : $"\"{property.Name}\"={property.Value}";

                        // A filter is skipped only when its whole text, such as "Name"='x', equals
                        // one token, ignoring case. A filter value that contains a space never
                        // matches, and the filter is appended again.
                        if (!sqlSetence.Any(x => x.Equals(tempSqlSetence, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            sql.AppendFormat(" And {0}", tempSqlSetence);
                        }
                    }
                }
            }

            // When currentWhereSql is empty and there are no filters, the result is an empty
            // string, which callers test before writing Where.
            return $"{currentWhereSql}{sql}";
        }
        #endregion

        #region Update
        /// <summary>
        /// Update Sql
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public string GetUpdate(Type type)
        {
            // Every public property is set from its same-named bind, key columns included, and the
            // row is found by the key columns alone.
            StringBuilder sql = new();

            sql.AppendFormat("Update \"{0}\" Set {1} Where", type.Name, GetPropertys(type));

            int index = 0;
            foreach (string key in _typeKeys.GetKey(type))
            {
                // Example: keys Id and Code give "Id"=:Id And "Code"=:Code after Where. If GetKey
                // yields no keys, nothing follows the Where keyword.
                sql.AppendFormat("{0}\"{1}\"=:{1}", index > 0 ? " And " : "", key);
                index++;
            }

            return sql.ToString();
        }

        /// <summary>
        /// Update Sql
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public string GetUpdate<T>() where T : class
        {
            var type = typeof(T);

            // No Where clause is built. The trailing space leaves room for one to be appended, and
            // as returned the statement applies to every row of the table.
            return $"Update \"{type.Name}\" Set {GetPropertys(type)} ";
        }

        /// <summary>
        /// Update Sql
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="concern"></param>
        /// <returns></returns>
        public string GetUpdate<T>(Concern<T> concern) where T : class
        {
            var type = typeof(T);

            StringBuilder sql = new();
            // Only the properties named by concern.Exps go into Set, each bound by name, so other
            // columns keep their stored values. The table name is unquoted here.
            sql.AppendFormat("Update {0} Set {1} Where", type.Name, string.Join(",", TypeFunc.GetNames(concern.Exps).Select(n => $"\"{n}\"=:{n}")));

            int index = 0;

            // The key columns are added to the Where clause in the order GetKey yields them, the
            // first one with no And before it.
            foreach (string s in _typeKeys.GetKey(type))
            {
                sql.AppendFormat("{0}\"{1}\"=:{1}", index > 0 ? " And " : "", s);
              
                index++;
            }

            return sql.ToString();
        }

        /// <summary>
        /// Update Sql
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="exp"></param>
        /// <returns></returns>
        public string GetUpdate<T>(Expression<Func<T, bool>> exp) where T : class
        {
            var type = typeof(T);

            // All public properties are set from binds, and the rows to change are chosen by the
            // expression rather than by keys.
            return $"Update {type.Name} Set {GetPropertys(type)} Where {MitaroVisitor.Creater<T>(exp, Domains.DataBaseType.Oracle).Visit()}";
        }

        public string GetUpdate<T>(PropertyValues<T> propertyValues, Expression<Func<T, bool>> exp)
            where T : class
        {
            StringBuilder sql = new();
            sql.AppendFormat("Update \"{0}\" Set ", typeof(T).Name);

            // Each listed property becomes "Name"=:Name followed by a comma, and the last comma is
            // removed after the loop.
            foreach (var pv in propertyValues.Values)
            {
                sql.AppendFormat("\"{0}\"=:{0},", TypeFunc.GetName(pv.Property));
            }
            sql.Remove(sql.Length - 1, 1);

            sql.AppendFormat(" Where {0}", MitaroVisitor.Creater<T>(exp, Domains.DataBaseType.Oracle).Visit());

            return sql.ToString();
        }
        #endregion

        #region Insert
        public string GetInsert(Type type)
        {
            // Fills the column list and the bind list from the same property enumeration, so the
            // two line up position by position.
            GetPropertys(type, out string propertys, out string values);

            // Example: properties Id and Name give Insert Into T ("Id","Name") Values (:Id,:Name).
            return $"Insert Into {type.Name} ({propertys}) Values ({values})";
        }

        public string GetInsert<T>() where T : class
        {
            var type = typeof(T);

            GetPropertys(type, out string propertys, out string values);

            return $"Insert Into {type.Name} ({propertys}) Values ({values})";
        }
        #endregion

        #region Delete
        /// <summary>
        /// Delete Sql
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="keys">类型主键（指定Where条件筛选）</param>
        /// <returns>返回Sql语句</returns>
        public string GetDelete(Type type, string[] keys)
        {
            StringBuilder sql = new();

            // The table name here is unquoted, unlike in the Select statements.
            sql.AppendFormat("Delete From {0} Where ", type.Name);

            int index = 0;
            // With keys given, the row is matched on those columns alone. Without keys, every
            // public property has to match its bind, a null matching a null, so each one needs a
            // parameter.
            if (keys.HasValue())
            {
                foreach (string key in keys)
                {
                    // Example: keys Id and Code give "Id"=:Id And "Code"=:Code.
                    sql.AppendFormat("{0}\"{1}\"=:{1}", index > 0 ? " And " : "", key);
                    index++;
                }
            }
            else
            {
                foreach (PropertyInfo info in type.GetProperties())
                {
                    // And binds tighter than Or in SQL, so each group reads as equal to the bind,
                    // or both null. Example for Name: ("Name"=:Name Or "Name" Is Null And :Name Is
                    // Null).
                    sql.AppendFormat("{0}(\"{1}\"=:{1} Or \"{1}\" Is Null And :{1} Is Null)", index > 0 ? " And " : "", info.Name);
                    index++;
                }
            }

            return sql.ToString();
        }

        /// <summary>
        /// Delete Sql
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="exp">表达式树条件</param>
        /// <returns>返回Sql语句</returns>
        public string GetDelete<T>(Expression<Func<T, bool>> exp) where T : class
        {
            // When the visitor returns empty text, the statement has no Where and deletes every
            // row of the table.
            string sqlSetence = MitaroVisitor.Creater(exp, Domains.DataBaseType.Oracle).Visit();

            if (string.IsNullOrEmpty(sqlSetence))
            {
                return "Delete From " + typeof(T).Name;
            }
            else
            {
                return "Delete From " + typeof(T).Name + " Where " + sqlSetence;
            }
        }
        #endregion

        #region BaseSql
        /// <summary>
        /// 格式化SortExp
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="orderExp"></param>
        /// <returns></returns>
        private static string GetOrderSql<T>(OrderExp<T> orderExp) where T : class
        {
            // Returns an empty string when there are no sort items. Otherwise it builds, for
            // example, Order By Name Asc,Id Desc, with the column names unquoted and the trailing
            // comma removed.
            StringBuilder sb = new();
            if (orderExp.Exps != null && orderExp.Exps.Count > 0)
            {
                sb.Append("Order By ");
                foreach (SortProperty<T> pp in orderExp.Exps)
                {
                    sb.AppendFormat("{0} {1},", TypeFunc.GetName(pp.Exp), pp.IsAsc ? "Asc" : "Desc");
                }
                sb.Remove(sb.Length - 1, 1);
            }
            return sb.ToString();
        }
        #endregion

        #region DataBase
        public string GetTableInfo(string name = "", string OWNER = "")
        {
            StringBuilder sql = new();

            // The pk block collects the primary-key columns of tables owned by OWNER, so each
            // column row can be marked by joining on table and column name.
            sql.Append(" with pk as (select x.TABLE_NAME, x.COLUMN_NAME, x.CONSTRAINT_NAME, y.CONSTRAINT_TYPE");
            sql.Append(" from all_cons_columns x");
            sql.Append(" left join all_constraints y on y.TABLE_NAME= x.TABLE_NAME and y.CONSTRAINT_NAME= x.CONSTRAINT_NAME");
            sql.AppendFormat(" where x.OWNER='{0}' and y.CONSTRAINT_TYPE='P')", Escape(OWNER));


            // One row is produced per column of each table owned by OWNER. Left joins keep tables
            // without comments or key rows, and NVL turns a missing comment into a single space
            // and a missing scale or precision into 0.
            sql.Append(" select rownum as ObjectId, a.\"TABLE_NAME\" as \"Name\", NVL(c.COMMENTS,' ') as \"Comment\", NVL(d.COMMENTS,' ') as Descreption,");
            sql.Append(" b.COLUMN_NAME as ColumnName, b.DATA_TYPE as TypeName, b.CHAR_LENGTH as TypeLength, b.NULLABLE as IsNullable,");
            sql.Append(" NVL(b.DATA_SCALE,0) as Scale, (case pk.CONSTRAINT_TYPE when 'P' then 1 else 0 end) as IsPrimary, NVL(b.DATA_PRECISION,0) as \"Precision\"");
            sql.Append(" from all_tables a");
            sql.Append(" left join all_tab_columns b on b.TABLE_NAME=a.TABLE_NAME");
            sql.Append(" left join all_tab_comments c on c.TABLE_NAME = a.TABLE_NAME");
            sql.Append(" left join all_col_comments d on d.TABLE_NAME=a.TABLE_NAME and d.COLUMN_NAME=b.COLUMN_NAME");
            sql.Append(" left join pk on pk.TABLE_NAME= a.TABLE_NAME  and pk.COLUMN_NAME=b.COLUMN_NAME");
            // Single quotes in OWNER and name are doubled by Escape, so they stay inside the SQL
            // string literals.
            sql.AppendFormat(" where a.OWNER='{0}'", Escape(OWNER));

            if (!string.IsNullOrEmpty(name))
            {
                sql.AppendFormat(" and a.TABLE_NAME='{0}'", Escape(name));
            }
            sql.Append(" order by a.TABLE_NAME asc");

            return sql.ToString();
        }

        public string GetProcedure(string name = "", string OWNER = "")
        {
            StringBuilder sql = new();

            // One row is produced per procedure argument, ordered by procedure name and then
            // argument position. IsOutput is 1 only for 'OUT', so 'IN/OUT' arguments give 0.
            sql.Append("select a.object_name as \"Name\", a.object_id as ObjectId,NVL(b.ARGUMENT_NAME,' ') as Parameter, ");
            sql.Append("b.POSITION as OrderIndex, b.pls_type as DataType, Nvl(b.DATA_LENGTH,0)as TypeLength, ");
            sql.Append("(case b.in_out when 'OUT' then 1 else 0 end) as IsOutput ");
            sql.Append("from all_procedures a ");
            sql.Append("left join ALL_ARGUMENTS b on a.object_id=b.OBJECT_ID ");
            // Because the Where also tests b.OWNER, only procedures that have matching
            // ALL_ARGUMENTS rows are returned.
            sql.AppendFormat("where a.owner='{0}' and b.OWNER='{0}' ", Escape(OWNER));
            if (!string.IsNullOrEmpty(name))
            {
                sql.AppendFormat(" and a.object_name='{0}'", Escape(name));
            }
            sql.Append("order by a.object_name asc , b.POSITION asc ");

            return sql.ToString();
        }

        public string GetUser()
        {
            // The numeric user id is cast to text, so both columns read back as strings.
            return "select a.username, cast(a.user_id as varchar(20))as userId from all_users a";
        }

        public string GetCurrentUser()
        {
            StringBuilder sql = new();
            // Reads v$Session, which needs the privilege to query that view, and returns one row
            // per session that has a username.
            sql.Append("select f.USERNAME, cast(f.USER# as varchar(20)) as UserId from v$Session f ");
            sql.Append("where f.USERNAME is not null");

            return sql.ToString();
        }

        #endregion

        #region Private

        /// <summary>
        /// 获取所有属性名称
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        private string GetPropertys<T>()
        {
            // Returns all public property names, quoted and comma-separated, in reflection order.
            // A type with no public properties makes the Remove call throw
            // ArgumentOutOfRangeException.
            StringBuilder propertys = new();
            foreach (PropertyInfo info in typeof(T).GetProperties())
            {
                propertys.AppendFormat("\"{0}\",", info.Name);
            }

            propertys.Remove(propertys.Length - 1, 1);

            return propertys.ToString();
        }

        /// <summary>
        /// 获取所有属性名和对应值
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public string GetPropertys(Type t)
        {
            // Example: properties A and B give "A"=:A,"B"=:B, the Set list used by Update. No
            // properties makes the Remove throw.
            StringBuilder propertyValues = new();
            foreach (PropertyInfo info in t.GetProperties())
            {
                propertyValues.AppendFormat("\"{0}\"=:{0},", info.Name);
            }
            propertyValues.Remove(propertyValues.Length - 1, 1);

            return propertyValues.ToString();
        }

        /// <summary>
        /// 获取所有属性名和属性值
        /// </summary>
        /// <param name="t"></param>
        /// <param name="propertys"></param>
        /// <param name="values"></param>
        private void GetPropertys(Type t, out string propertys, out string values)
        {
            // Fills propertys with "A","B" and values with :A,:B for properties A and B, both in
            // the same order.
            propertys = "";
            values = "";
            StringBuilder propertyNames = new();
            StringBuilder propertyValues = new();

            foreach (PropertyInfo info in t.GetProperties())
            {
                propertyNames.AppendFormat("\"{0}\",", info.Name);
                propertyValues.AppendFormat(":{0},", info.Name);
            }

            propertyNames.Remove(propertyNames.Length - 1, 1);
            propertyValues.Remove(propertyValues.Length - 1, 1);

            propertys = propertyNames.ToString();
            values = propertyValues.ToString();
        }

        /// <summary>
        /// 获取指定或忽略后的属性名称
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="properties">属性数组</param>
        /// <param name="isIgnore">忽略或指定 false=不忽略 true 为 忽略</param>
        /// <returns>格式化的属性字符串</returns>
        private string GetPropertys<T>(List<Expression<Func<T, object>>> properties, bool isIgnore) where T : class
        {
            //初始化表达式树list
            List<string> proertyList = new();
            // Each expression is reduced to its member name by TypeFunc.GetName.
            foreach (Expression<Func<T, object>> exp in properties)
            {
                proertyList.Add(TypeFunc.GetName(exp));
            }
            //开始获取字段
            StringBuilder joinType = new();
            PropertyInfo[] proertyInfos = typeof(T).GetProperties();
            // Columns come out in the type's property order, not in list order. Names are compared
            // with ordinal, case-sensitive equality.
            foreach (PropertyInfo p in proertyInfos)
            {
                // When isIgnore is true, every property not listed is kept. When it is false, only
                // listed properties are kept, and listed names that are not properties are
                // dropped.
                if (isIgnore)
                {
                    //过滤指定的字段信息
                    if (!proertyList.Any(x => x.Equals(p.Name)))
                    {
                        joinType.AppendFormat("\"{0}\",", p.Name);
                    }
                }
                else
                {
                    if (proertyList.Any(x => x.Equals(p.Name)))
                    {
                        joinType.AppendFormat("\"{0}\",", p.Name);
                    }
                }
            }
            // If no column was kept, the builder is empty and this Remove throws.
            joinType.Remove(joinType.Length - 1, 1);

            return joinType.ToString();
        }

        /// <summary>
        /// 格式化Where条件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="exp"></param>
        /// <returns></returns>
        public string GetWhere<T>(List<Expression<Func<T, bool>>> exp)
        {
            // Visits each expression and joins the results with And. Example: two conditions a and
            // b give "  a And b", with two leading spaces from the first pass. A list for which
            // HasValue() is false gives an empty string.
            StringBuilder whereSql = new();
            if (exp.HasValue())
            {
                foreach (Expression<Func<T, bool>> exps in exp)
                {
                    whereSql.AppendFormat(" {0} {1}", whereSql.Length > 0 ? "And" : "", MitaroVisitor.Creater(exps, DataBaseType.Oracle).Visit());
                }
            }
            return whereSql.ToString();
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal; a null value
        /// gives null, which formats as nothing.
        /// </summary>
        private static string Escape(object value)
        {
            return value?.ToString().Replace("'", "''");
        }
        #endregion

        #region MitaroEntity
        /// <summary>
        /// Attaches a statement to a new entity for the action: Add gets an Insert, Update a
        /// key-based Update, and Delete a key-based Delete. The WithSql actions take sqlText
        /// unchanged, and other actions ignore it.
        /// </summary>
        public MitaroEntity CreateMitaroEntity(object data, Actions action, string sqlText = "")
        {
            MitaroEntity entity = new(data, action);
            switch (action)
            {
                case Actions.Add:
                    entity.SqlText = GetInsert(data.GetType());
                    break;
                case Actions.Update:
                    entity.SqlText = GetUpdate(data.GetType());
                    break;
                case Actions.UpdateWithSql:
                    entity.SqlText = sqlText;
                    break;
                case Actions.Delete:
                    Type type = data.GetType();
                    // The key columns come from the config; which Where form GetDelete builds
                    // depends on keys.HasValue().
                    entity.SqlText = GetDelete(type, _typeKeys.GetKey(type).ToArray());
                    break;
                case Actions.DeleteWithSql:
                    entity.SqlText = sqlText;
                    break;
            }
            return entity;
        }

        /// <summary>
        /// Same choice as the non-generic overload, with two differences. Update sets only the
        /// concern's columns when a concern is given, and Delete also stores the key names in
        /// entity.Keys.
        /// </summary>
        public MitaroEntity CreateMitaroEntity<T>(T data, Actions action, Concern<T> concern, string sqlText = "")
            where T : class
        {
            MitaroEntity entity = new(data, action);
            switch (action)
            {
                case Actions.Add:
                    entity.SqlText = GetInsert(data.GetType());
                    break;
                case Actions.Update:
                    entity.SqlText = concern == null ? GetUpdate(data.GetType()) : GetUpdate(concern);
                    break;
                case Actions.Delete:
                    Type type = data.GetType();
                    entity.Keys = _typeKeys.GetKey(type).ToArray();
                    entity.SqlText = GetDelete(type, entity.Keys);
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
        #endregion
    }
}
