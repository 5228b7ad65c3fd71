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

        public static MitaroVisitor Creater<T>(Expression<Func<T, bool>> exp, DataBaseType dbType)
        {
            return Creater(exp, dbType, "");
        }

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
            if (exp is MemberExpression)
            {
                return new MemberVisitor((exp as MemberExpression)!, dbType, fn);
            }
            if (exp is ParameterExpression)
            {
                return new ParameterVisitor((exp as ParameterExpression)!, dbType);
            }
            if (exp is MethodCallExpression) //有方法调用需要解析
            {
                return new MethodVisitor((exp as MethodCallExpression)!, dbType);
            }
            if (exp is ConstantExpression)
            {
                return new ConstantVisitor((exp as ConstantExpression)!, dbType, fn);
            }
            if (exp is UnaryExpression)
            {
                return new UnaryVistor((exp as UnaryExpression)!, dbType);
            }
            if (exp is BinaryExpression)
            {
                return new BinaryVisitor((exp as BinaryExpression)!, dbType);
            }
            return null;
        }
    }
}
