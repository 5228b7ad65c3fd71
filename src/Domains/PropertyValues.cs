/*
 * Builds an ordered list of property/value pairs for an entity type, each pair a PV<T> holding a
 * lambda that picks a property and the value to use. The list starts with one pair from the
 * constructor and grows through Add, and GetProperty turns the lambdas into names in that same
 * order.
 */
using TorvaLin.Sql.Functions;
using System;
using System.Linq.Expressions;

namespace TorvaLin.Sql.Domains
{
    public class PropertyValues<T> where T : class
    {
        private readonly System.Collections.Generic.List<PV<T>> _values;

        public PropertyValues(Expression<Func<T, object>> exp, object value)
        {
            _values = new System.Collections.Generic.List<PV<T>>()
            {
               new PV<T>(exp,value)
            };
        }

        public void Add(PV<T> pv)
        {
            _values.Add(pv);
        }

        public System.Collections.Generic.List<PV<T>> Values => _values;

        /// <summary>
        /// Fills the array in list order, each key coming from TypeFunc.GetName on that pair's
        /// lambda.
        /// </summary>
        public string[] GetProperty()
        {
            int ix = _values.Count;
            string[] keys = new string[ix];
            ix = 0;
            foreach (PV<T> p in _values)
            {
                keys[ix] = TypeFunc.GetName<T>(p.Property);
                ix++;
            }
            return keys;
        }
    }

    public class PV<T> where T : class
    {
        public PV(Expression<Func<T, object>> exp, object value)
        {
            this.Property = exp;
            this.Value = value;
        }

        public Expression<Func<T, object>> Property { get; set; }

        public object Value { get; set; }
    }

    public static class PVExtend
    {
        /// <summary>
        /// Returns the same instance so calls chain, e.g. new PropertyValues&lt;User&gt;(u =&gt;
        /// u.Name, "a").Add(u =&gt; u.Age, 3) holds two pairs.
        /// </summary>
        public static PropertyValues<T> Add<T>(this PropertyValues<T> p, Expression<Func<T, object>> exp, object value) where T : class
        {
            p.Add(new PV<T>(exp, value));
            return p;
        }
    }
}
