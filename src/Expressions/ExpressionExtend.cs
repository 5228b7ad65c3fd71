using System.Linq.Expressions;
namespace TorvaLin.Sql.Expressions
{
    /// <summary>
    /// 表达式树扩展类
    /// </summary>
    public static class ExpressionExtend
    {
        /// <summary>
        /// And 合并多个Lambda表达式
        /// </summary>
        /// <typeparam name="T">实体类</typeparam>
        /// <param name="currentExp">已存在的表达式</param>
        /// <param name="newExp">新的表达式</param>
        /// <returns>新的表达式合并后结果</returns>
        public static Expression<Func<T, bool>> Add<T>(this Expression<Func<T, bool>> currentExp,
            Expression<Func<T, bool>> newExp) where T : class
        {
            var p = Expression.Parameter(typeof(T));
            // The bodies are joined with Expression.And rather than AndAlso. BinaryVisitor writes
            // that as "And" without parentheses.
            return Expression.Lambda<Func<T, bool>>(Expression.And(currentExp.Body, newExp.Body), p);
        }

        /// <summary>
        /// Or 合并多个Lambda表达式
        /// </summary>
        /// <typeparam name="T">实体类</typeparam>
        /// <param name="currentExp">已存在的表达式</param>
        /// <param name="newExp">新的表达式</param>
        /// <returns>新的表达式合并后结果</returns>
        public static Expression<Func<T, bool>> AddOr<T>(this Expression<Func<T, bool>> currentExp,
            Expression<Func<T, bool>> newExp) where T : class
        {
            var p = Expression.Parameter(typeof(T));
            // Expression.Or is written by BinaryVisitor in parentheses, so an OR combined here
            // stays grouped inside a larger condition.
            return Expression.Lambda<Func<T, bool>>(Expression.Or(currentExp.Body, newExp.Body), p);
        }
    }
}
