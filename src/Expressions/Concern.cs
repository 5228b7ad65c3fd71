/*
 * Collects property-selector lambdas for an entity type; it starts empty or with one selector and
 * grows through the chainable Add.
 */
using System.Linq.Expressions;
using TorvaLin.Sql.Functions;
namespace TorvaLin.Sql.Expressions
{
    /// <summary>
    /// 用于实体属性设置时，需要关心的属性表达式树保持器
    /// </summary>
    /// <typeparam name="T">实体类</typeparam>
    public class Concern<T>
        where T : class
    {
        private readonly List<Expression<Func<T, object>>> _exps;

        /// <summary>
        /// 构造函数
        /// </summary>
        public Concern()
        {
            _exps = new List<Expression<Func<T, object>>>();
        }

        /// <summary>
        /// 构造函数,传入唯一属性
        /// </summary>
        /// <param name="exp">属性</param>
        public Concern(Expression<Func<T, object>> exp)
        {
            _exps = new List<Expression<Func<T, object>>> { exp };
        }

        /// <summary>
        /// 增加关心属性
        /// </summary>
        /// <param name="exp">属性</param>
        /// <returns>当前实例</returns>
        public Concern<T> Add(Expression<Func<T, object>> exp)
        {
            // Duplicates are kept, so a selector added twice appears twice.
            _exps.Add(exp);
            return this;
        }
        /// <summary>
        /// Returns the held list itself, so changes made through Exps alter this instance's
        /// selectors.
        /// </summary>
        public List<Expression<Func<T, object>>> Exps => _exps;
    }
}
