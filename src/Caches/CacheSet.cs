/*
 * Collects, through chained Add and WithFilter calls, property selectors (each optionally marked
 * as key) and an optional row filter for one cached entity type.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace TorvaLin.Sql.Caches
{
    public class CacheSet<T> where T : class
    {
        private readonly List<CacheProperty<T>> Propertys;
        private Expression<Func<T, Boolean>> Filter;

        public CacheSet()
        {
            Propertys = new List<CacheProperty<T>>();
        }

        public CacheSet(Expression<Func<T, object>> exp, bool isKey = false)
        {
            Propertys = new List<CacheProperty<T>>() { new CacheProperty<T>(exp, isKey) };
        }

        public List<CacheProperty<T>> Exps
        {
            get { return Propertys; }
        }

        public Expression<Func<T, Boolean>> Filters
        {
            get { return Filter; }
        }

        /// <summary>
        /// Returns the same instance so calls chain; adding the same selector twice keeps both
        /// entries.
        /// </summary>
        public CacheSet<T> Add(Expression<Func<T, object>> exp, bool isKey = false)
        {
            Propertys.Add(new CacheProperty<T>(exp, isKey));
            return this;
        }

        /// <summary>
        /// Each call replaces the previous filter; Filters stays null until this is called.
        /// </summary>
        public CacheSet<T> WithFilter(Expression<Func<T, Boolean>> exp)
        {
            Filter = exp;
            return this;
        }
    }
}
