/*
 * Collects the key property names of T from lambdas such as x => x.Id, starting with the one given
 * to the constructor and chaining further ones through Add.
 */
using TorvaLin.Sql.Functions;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace TorvaLin.Sql.Configurations
{

    /// <summary>
    /// 主键
    /// </summary>
    public class KeySet<T> where T : class
    {
        private readonly List<string> _keys;
        /// <summary>
        /// 构造
        /// </summary>
        public KeySet(Expression<Func<T, object>> exp)
        {
            _keys = new List<string> { TypeFunc.GetName(exp) };
        }
        /// <summary>
        /// 添加构造器
        /// </summary>
        public KeySet<T> Add(Expression<Func<T, object>> exp)
        {
            // Names are appended in call order without a duplicate check; returning this allows
            // chaining, e.g. new KeySet<T>(x => x.A).Add(x => x.B).
            _keys.Add(TypeFunc.GetName(exp));
            return this;
        }
        /// <summary>
        /// 获取构造
        /// </summary>
        internal List<string> GetKeys
        {
            get { return _keys; }
        }
    }
}
