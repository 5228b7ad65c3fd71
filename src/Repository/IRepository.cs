/*
 * Declares the same entity operations as IMitaroContext, with the entity type fixed by the
 * interface instead of by each method. It omits transactions, stored procedures, raw SQL, Flush,
 * the Concern-based update, counting over a predicate list, and disposal, since it does not extend
 * IDisposable.
 */
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Expressions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;

namespace TorvaLin.Sql.Repository
{
    public interface IRepository<T> where T : class
    {
        void Add(T entity);

        void Update(T entity);
        /// <summary>
        /// Updates the given property values on every row matching the predicate.
        /// </summary>
        void Update(PropertyValues<T> propertyValues, Expression<Func<T, Boolean>> exp);

        void Delete(T entity);
        void Delete(Expression<Func<T, Boolean>> exp);

        /// <summary>
        /// Returns a nullable entity when searching by a predicate.
        /// </summary>
        T? Find(Expression<Func<T, Boolean>> exp);

        IList<T> FindList();
        IList<T> FindList(Ignore<T> properties);
        IList<T> FindList(Concern<T> properties);
        IList<T> FindList(Expression<Func<T, Boolean>> exp);
        IList<T> FindList(Expression<Func<T, Boolean>> exp, Ignore<T> properties);
        IList<T> FindList(Expression<Func<T, Boolean>> exp, Concern<T> properties);

        /// <summary>
        /// The ordering and page arguments work as in IMitaroContext, and recordCount returns the
        /// total number of matches.
        /// </summary>
        IList<T> FindList(List<Expression<Func<T, Boolean>>> exp, OrderExp<T> orderExp, int pageIndex, int pageSize, out int recordCount);
        /// <summary>
        /// These overloads add Ignore&lt;T&gt; or Concern&lt;T&gt; to the paged query to narrow the
        /// returned properties.
        /// </summary>
        IList<T> FindList(List<Expression<Func<T, Boolean>>> exp, OrderExp<T> orderExp, Ignore<T> properties, int pageIndex, int pageSize, out int recordCount);
        IList<T> FindList(List<Expression<Func<T, Boolean>>> exp, OrderExp<T> orderExp, Concern<T> properties, int pageIndex, int pageSize, out int recordCount);

        int Count();
        int Count(Expression<Func<T, Boolean>> exp);

        decimal? Sum(Expression<Func<T, object>> property);
        decimal? Sum(Expression<Func<T, object>> property, Expression<Func<T, Boolean>> exp);

        /// <summary>
        /// Max and Min return strings regardless of the property's type.
        /// </summary>
        string Max(Expression<Func<T, object>> property);
        string Max(Expression<Func<T, object>> property, Expression<Func<T, Boolean>> exp);

        string Min(Expression<Func<T, object>> property);
        string Min(Expression<Func<T, object>> property, Expression<Func<T, Boolean>> exp);

        Boolean Exists(Expression<Func<T, Boolean>> exp);

        IList<T> Distinct(Expression<Func<T, object>> property);
        IList<T> Distinct(Expression<Func<T, object>> property, Expression<Func<T, Boolean>> exp);
        IList<Multiplicity> Multiplicity(Expression<Func<T, object>> property);
        IList<Multiplicity> Multiplicity(Expression<Func<T, object>> property, Expression<Func<T, Boolean>> exp);

        /// <summary>
        /// Bulk copy accepts a DataTable, optionally with an explicit table name, or a list of
        /// entities.
        /// </summary>
        void SqlBulkCopy(DataTable dt);
        void SqlBulkCopy(IList<T> dataList);
        void SqlBulkCopy(DataTable dt, string tableName);
    }
}
