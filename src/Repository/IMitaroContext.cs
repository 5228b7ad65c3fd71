/*
 * Declares the generic data operations callers use for any entity type. It covers adding, updating
 * and deleting single entities or rows matched by a predicate, and finding one row or lists,
 * optionally limited by Ignore<T> or Concern<T> and paged with ordering. It also declares
 * aggregates, existence and distinct queries, raw SQL, stored procedures, bulk copy and
 * transactions. It extends IDisposable, redeclares Dispose with new, and adds a Flush method.
 */
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Expressions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;

namespace TorvaLin.Sql.Repository
{
    public interface IMitaroContext : IDisposable
    {
        void Add<T>(T entity) where T : class;

        void Update<T>(T entity) where T : class;
        /// <summary>
        /// This overload targets every row matching the predicate rather than one entity instance.
        /// </summary>
        void Update<T>(PropertyValues<T> propertyValues, Expression<Func<T, Boolean>> exp) where T : class;
        void Update<T>(T entity, Concern<T> concerns) where T : class;

        void Delete<T>(T entity) where T : class;
        void Delete<T>(Expression<Func<T, Boolean>> exp) where T : class;

        /// <summary>
        /// Find has a nullable result, unlike FindList, which returns a list.
        /// </summary>
        T? Find<T>(Expression<Func<T, Boolean>> exp) where T : class;

        IList<T> FindList<T>() where T : class;
        IList<T> FindList<T>(Ignore<T> properties) where T : class;
        IList<T> FindList<T>(Concern<T> properties) where T : class;
        IList<T> FindList<T>(Expression<Func<T, Boolean>> exp) where T : class;
        IList<T> FindList<T>(Expression<Func<T, Boolean>> exp, Ignore<T> properties) where T : class;
        IList<T> FindList<T>(Expression<Func<T, Boolean>> exp, Concern<T> properties) where T : class;

        /// <summary>
        /// Paged overloads take a list of predicates, an OrderExp&lt;T&gt;, a page index and a page
        /// size, and report a count through the out parameter.
        /// </summary>
        IList<T> FindList<T>(List<Expression<Func<T, Boolean>>> exp, OrderExp<T> orderExps, int pageIndex, int pageSize, out int recordCount) where T : class;
        IList<T> FindList<T>(List<Expression<Func<T, Boolean>>> exp, OrderExp<T> orderExp, Ignore<T> properties, int pageIndex, int pageSize, out int recordCount) where T : class;
        IList<T> FindList<T>(List<Expression<Func<T, Boolean>>> exp, OrderExp<T> orderExp, Concern<T> properties, int pageIndex, int pageSize, out int recordCount) where T : class;

        /// <summary>
        /// Count and Sum include overloads that take raw SQL text instead of expressions.
        /// </summary>
        int Count<T>() where T : class;
        int Count<T>(Expression<Func<T, Boolean>> exp) where T : class;
        int Count<T>(List<Expression<Func<T, Boolean>>> exp) where T : class;
        int Count(string sql);

        decimal? Sum<T>(Expression<Func<T, object>> property) where T : class;
        decimal? Sum<T>(Expression<Func<T, object>> property, Expression<Func<T, Boolean>> exp) where T : class;
        decimal? Sum(string sql);

        /// <summary>
        /// Max and Min return a string whatever the selected property's type.
        /// </summary>
        string Max<T>(Expression<Func<T, object>> property) where T : class;
        string Max<T>(Expression<Func<T, object>> property, Expression<Func<T, Boolean>> exp) where T : class;

        string Min<T>(Expression<Func<T, object>> property) where T : class;
        string Min<T>(Expression<Func<T, object>> property, Expression<Func<T, Boolean>> exp) where T : class;

        Boolean Exists<T>(Expression<Func<T, Boolean>> exp) where T : class;
        Boolean Exists(string sql);

        IList<T> Distinct<T>(Expression<Func<T, object>> property) where T : class;
        IList<T> Distinct<T>(Expression<Func<T, object>> property, Expression<Func<T, Boolean>> exp) where T : class;

        /// <summary>
        /// Multiplicity returns Multiplicity records, while Distinct returns entities of T.
        /// </summary>
        IList<Multiplicity> Multiplicity<T>(Expression<Func<T, object>> property) where T : class;
        IList<Multiplicity> Multiplicity<T>(Expression<Func<T, object>> property, Expression<Func<T, Boolean>> exp) where T : class;

        /// <summary>
        /// The ITransaction returned here is the one EndTransaction takes back.
        /// </summary>
        ITransaction BeginTransaction();

        void EndTransaction(ITransaction transaction);
        void ExecProcedure(string name);
        object[] ExecProcedure(string name, object[] parameters, Boolean hasOut);
        IList<T> GetRows<T>(string sql) where T : class;
        DataTable GetRows(string sql);
        int ExecNonQuery(string sql);
        int ExecNonQuery(string[] sqlArray);

        /// <summary>
        /// This DataTable overload places no class constraint on T, unlike the list overload.
        /// </summary>
        void SqlBulkCopy<T>(DataTable dt);
        void SqlBulkCopy<T>(IList<T> dataList) where T : class;
        void SqlBulkCopy<T>(DataTable dt, string tableName);

        void Flush();
        /// <summary>
        /// The new keyword hides IDisposable.Dispose; one public Dispose method in an implementing
        /// class satisfies both, while explicit implementations would need both.
        /// </summary>
        new void Dispose();
    }
}
