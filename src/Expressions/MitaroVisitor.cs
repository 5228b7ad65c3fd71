/*
 * Base of the expression-to-SQL visitors: each subclass owns a StringBuilder and a database type
 * and returns its text from Visit. Creater is the dispatcher that picks the subclass from the
 * runtime node kind, and visitors recurse into child nodes by calling it.
 */
using System.Linq.Expressions;
using System.Text;
using TorvaLin.Sql.Domains;
namespace TorvaLin.Sql.Expressions
{
    internal abstract class MitaroVisitor
    {
        protected StringBuilder Sql { get; set; }
        protected DataBaseType DbType { get; set; }

        public abstract string Visit();

        protected MitaroVisitor(DataBaseType dbType)
        {
            Sql = new StringBuilder();
            DbType = dbType;
        }

        protected MitaroVisitor(DataBaseType dbType, QueryFilters queryFilters)
        {
            Sql = new StringBuilder();
            DbType = dbType;
        }

        /// <summary>
        /// Passes an empty field name; the lambda itself goes to LambdaVisitor.
        /// </summary>
        public static MitaroVisitor Creater<T>(Expression<Func<T, bool>> exp, DataBaseType dbType)
        {
            return Creater(exp, dbType, "");
        }

        /// <summary>
        /// Returns null for a null node or for any node kind not listed here, such as conditional
        /// or new-object nodes, so calling Visit on the result requires a supported node. The field
        /// name fn reaches only the member and constant visitors.
        /// </summary>
        public static MitaroVisitor Creater(Expression exp, DataBaseType dbType, string fn = "")
        {
            if (exp == null)
            {
                return null;
            }
            if (exp is LambdaExpression lambdaExpression)
            {
                return new LambdaVisitor(lambdaExpression, dbType);
            }
            if (exp is MemberExpression memberExpression)
            {
                return new MemberVisitor(memberExpression, dbType, fn);
            }
            if (exp is ParameterExpression parameterExpression)
            {
                return new ParameterVisitor(parameterExpression, dbType);
            }
            if (exp is MethodCallExpression methodCallExpression) //有方法调用需要解析
            {
                return new MethodVisitor(methodCallExpression, dbType);
            }
            if (exp is ConstantExpression constantExpression)
            {
                return new ConstantVisitor(constantExpression, dbType, fn);
            }
            if (exp is UnaryExpression unaryExpression)
            {
                return new UnaryVistor(unaryExpression, dbType);
            }
            if (exp is BinaryExpression binaryExpression)
            {
                return new BinaryVisitor(binaryExpression, dbType);
            }
            return null;
        }
    }
}
