/*
 * Holds the property-selector lambdas to be left out; it starts from one selector and is extended
 * through the chainable Add.
 */
using System.Linq.Expressions;
namespace TorvaLin.Sql.Expressions
{
    /// <summary>
    /// 用于实体属性设置时，需要忽略的属性表达式树保持器
    /// </summary>
    /// <typeparam name="T">实体类</typeparam>
    public class Ignore<T> where T : class
    {
        private readonly List<Expression<Func<T, object>>> _exps = new();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="exp">属性</param>
        public Ignore(Expression<Func<T, object>> exp)
        {
            // The list is new and empty at this point, so after these calls it holds exactly exp.
            _exps.Clear();
            _exps.Add(exp);
        }

        /// <summary>
        /// 添加要忽略的属性
        /// </summary>
        /// <param name="propertyExp">属性</param>
        /// <returns>当前对象</returns>
        public Ignore<T> Add(Expression<Func<T, object>> propertyExp)
        {
            _exps.Add(propertyExp);
            return this;
        }
        /// <summary>
        /// Exposes the held list itself, not a copy.
        /// </summary>
        public List<Expression<Func<T, object>>> Exps => _exps;
    }
}
