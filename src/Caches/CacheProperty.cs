/*
 * Pairs one property selector of T with a flag marking whether that property belongs to the cache
 * key.
 */
using System;
using System.Linq.Expressions;

namespace TorvaLin.Sql.Caches
{
    public class CacheProperty<T> where T : class
    {
        public CacheProperty(Expression<Func<T, object>> exp, bool isKey = false)
        {
            Exp = exp;
            IsKey = isKey;
        }
        public Expression<Func<T, object>> Exp { get; set; }
        public Boolean IsKey { get; set; }
    }
}
