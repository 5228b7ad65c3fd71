/*
 * Declares builders that turn entity types and lambda expressions into strings; every member
 * returns a string except the two CreateMitaroEntity methods. Boolean expressions act as row
 * predicates, and object expressions pick a property. GetMin, GetExists, GetDistinct,
 * GetMultiplicity and the Concern-based GetUpdate are public, while the rest are reachable only
 * inside the library.
 */
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Expressions;
using System;
using System.Linq.Expressions;

namespace TorvaLin.Sql.DataAccess
{
    public interface ISqlStatement
    {
        /// <summary>
        /// Count builders cover the whole table, a single predicate, or a list of predicates.
        /// </summary>
        internal string GetCount<T>() where T : class;
        internal string GetCount<T>(Expression<Func<T, Boolean>> exp) where T : class;
        internal string GetCount<T>(List<Expression<Func<T, Boolean>>> exp) where T : class;

        /// <summary>
        /// Sum, Max and Min each take a property selector, with an optional predicate overload.
        /// </summary>
        internal string GetSum<T>(Expression<Func<T, object>> property) where T : class;
        internal string GetSum<T>(Expression<Func<T, object>> property, Expression<Func<T, Boolean>> exp) where T : class;

        internal string GetMax<T>(Expression<Func<T, object>> property) where T : class;
        internal string GetMax<T>(Expression<Func<T, object>> property, Expression<Func<T, Boolean>> exp) where T : class;

        string GetMin<T>(Expression<Func<T, object>> property) where T : class;
        string GetMin<T>(Expression<Func<T, object>> property, Expression<Func<T, Boolean>> exp) where T : class;

        string GetExists<T>(Expression<Func<T, Boolean>> exp);

        /// <summary>
        /// Distinct and Multiplicity builders both take a property selector and an optional
        /// predicate.
        /// </summary>
        string GetDistinct<T>(Expression<Func<T, object>> property);
        string GetDistinct<T>(Expression<Func<T, object>> property, Expression<Func<T, Boolean>> exp);
        string GetMultiplicity<T>(Expression<Func<T, object>> property);
        string GetMultiplicity<T>(Expression<Func<T, object>> property, Expression<Func<T, Boolean>> exp);

        /// <summary>
        /// Overloads add, in turn, a property list with its isIgnore flag, a predicate, both
        /// together, and a predicate list with OrderExp&lt;T&gt;, page index and page size.
        /// </summary>
        internal string GetSelect<T>() where T : class;
        internal string GetSelect<T>(List<Expression<Func<T, object>>> properties, Boolean isIgnore) where T : class;
        internal string GetSelect<T>(Expression<Func<T, Boolean>> exp) where T : class;
        internal string GetSelect<T>(Expression<Func<T, Boolean>> exp, List<Expression<Func<T, object>>> properties, Boolean isIgnore) where T : class;
        internal string GetSelect<T>(List<Expression<Func<T, Boolean>>> exp, OrderExp<T> orderExp, int pageIndex, int pageSize) where T : class;
        internal string GetSelect<T>(List<Expression<Func<T, Boolean>>> exp, OrderExp<T> orderExp, int pageIndex, int pageSize, List<Expression<Func<T, object>>> properties, Boolean isIgnore) where T : class;

        /// <summary>
        /// Update builders work from the whole entity, a Concern&lt;T&gt;, a predicate, or
        /// PropertyValues&lt;T&gt; with a predicate.
        /// </summary>
        internal string GetUpdate<T>() where T : class;
        string GetUpdate<T>(Concern<T> concern) where T : class;
        internal string GetUpdate<T>(Expression<Func<T, Boolean>> exp) where T : class;
        internal string GetUpdate<T>(PropertyValues<T> propertyValues, Expression<Func<T, Boolean>> exp) where T : class;

        internal string GetInsert(Type type);
        internal string GetInsert<T>() where T : class;

        /// <summary>
        /// Delete text comes either from a runtime type with key names or from a predicate.
        /// </summary>
        internal string GetDelete(Type type, string[] keys);
        internal string GetDelete<T>(Expression<Func<T, Boolean>> exp) where T : class;

        internal string GetTableInfo(string name = "", string OWNER = "");
        internal string GetProcedure(string name = "", string OWNER = "");

        internal string GetUser();
        internal string GetCurrentUser();

        /// <summary>
        /// Wraps data, an Actions value and optional SQL text into the MitaroEntity type that
        /// IDataAccess.TransCommit takes in a queue; the generic overload also takes a
        /// Concern&lt;T&gt;.
        /// </summary>
        internal MitaroEntity CreateMitaroEntity(object data, Actions action, string sqlText = "");
        internal MitaroEntity CreateMitaroEntity<T>(T data, Actions action, Concern<T> concern, string sqlText = "") where T : class;
    }
}
