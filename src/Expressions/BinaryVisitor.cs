/*
 * Turns one binary node of a predicate expression tree into a SQL fragment for the configured
 * database type. Visit switches on the node kind. Add is evaluated in .NET and written as a value.
 * Logical and comparison nodes recurse into both operands through MitaroVisitor.Creater and join
 * the returned texts with the SQL operator. Equality and inequality between bool operands pair the
 * bare member name from GetName with a constant that ConstantVisitor formats via GetValue, and a
 * rendered value of Null turns = and <> into Is Null and Is Not Null.
 */
using System.Linq.Expressions;
namespace TorvaLin.Sql.Expressions
{
    internal class BinaryVisitor : MitaroVisitor
    {
        /// <summary>
        /// Handed to every child visitor so that nested operands and constants are formatted for
        /// the same database.
        /// </summary>
        private readonly Domains.DataBaseType dbType;
        private readonly BinaryExpression biExp;

        public BinaryVisitor(BinaryExpression exp, Domains.DataBaseType dbType) : base(dbType)
        {
            this.dbType = dbType;
            biExp = exp;
        }

        public override string Visit()
        {
            // Text is appended to the per-instance Sql builder, so a second Visit on the same
            // instance writes the fragment again.
            switch (biExp.NodeType)
            {
                case ExpressionType.Add:
                    // Both operands are compiled as parameterless lambdas and run, so each must
                    // depend only on constants or captured values; an operand that uses the
                    // lambda's parameter cannot compile this way. For a right side of 10 + 5 the
                    // int branch writes 15.
                    if (biExp.Type == typeof(int))
                    {
                        Sql.AppendFormat("{0}", Convert.ToInt32(Expression.Lambda(biExp.Left).Compile().DynamicInvoke()) + Convert.ToInt32(Expression.Lambda(biExp.Right).Compile().DynamicInvoke()));//字段在左边
                    }
                    else
                    {
                        Sql.AppendFormat("{0}", Expression.Lambda(biExp).Compile().DynamicInvoke());//字段在左边
                    }
                    break;

                case ExpressionType.And:
                    Sql.AppendFormat("{0} And {1}", MitaroVisitor.Creater(biExp.Left, dbType).Visit(), MitaroVisitor.Creater(biExp.Right, dbType).Visit());//字段在左边
                    break;

                case ExpressionType.AndAlso:
                    // The parentheses keep the pair grouped when this fragment is nested inside an
                    // Or.
                    Sql.AppendFormat("({0} And {1})", MitaroVisitor.Creater(biExp.Left, dbType).Visit(), MitaroVisitor.Creater(biExp.Right, dbType).Visit());//字段在左边
                    break;

                case ExpressionType.Or:
                    Sql.AppendFormat("({0} Or {1})", MitaroVisitor.Creater(biExp.Left, dbType).Visit(), MitaroVisitor.Creater(biExp.Right, dbType).Visit());//字段在左边
                    break;

                case ExpressionType.OrElse:
                    Sql.AppendFormat("({0} Or {1})", MitaroVisitor.Creater(biExp.Left, dbType).Visit(), MitaroVisitor.Creater(biExp.Right, dbType).Visit());//字段在左边
                    break;

                case ExpressionType.GreaterThan://大于
                    Sql.AppendFormat("{0}>{1}", MitaroVisitor.Creater(biExp.Left, dbType).Visit(), MitaroVisitor.Creater(biExp.Right, dbType).Visit());//字段在左边
                    break;

                case ExpressionType.GreaterThanOrEqual://大于等于
                    Sql.AppendFormat("{0}>={1}", MitaroVisitor.Creater(biExp.Left, dbType).Visit(), MitaroVisitor.Creater(biExp.Right, dbType).Visit());//字段在左边
                    break;

                case ExpressionType.Equal://等于
                    // With bool or bool? on both sides, the column comes from GetName and the
                    // value from GetValue. For x.IsActive == true the right side is the constant
                    // true, which FormatValue writes as 1, giving IsActive=1. For x.Flag == null
                    // on a bool? property the value renders as Null, giving Flag Is Null.
                    if ((biExp.Left.Type == typeof(bool) || biExp.Left.Type == typeof(bool?)) && (biExp.Right.Type == typeof(bool) || biExp.Right.Type == typeof(bool?)))
                    {
                        string value = GetValue();
                        Sql.AppendFormat(value == "Null" ? "{0} Is Null" : "{0}={1}", GetName(), value);//字段在左边
                    }
                    else
                    {
                        // The right side is rendered first so its text can be tested against Null;
                        // a string literal "Null" is quoted by FormatValue and so does not match.
                        string value = MitaroVisitor.Creater(biExp.Right, dbType).Visit();
                        Sql.AppendFormat(value == "Null" ? "{0} Is Null" : "{0}={1}", MitaroVisitor.Creater(biExp.Left, dbType).Visit(), value);//字段在左边
                    }
                    break;

                case ExpressionType.NotEqual://不等于
                    if ((biExp.Left.Type == typeof(bool) || biExp.Left.Type == typeof(bool?)) && (biExp.Right.Type == typeof(bool) || biExp.Right.Type == typeof(bool?)))
                    {
                        string value = GetValue();
                        Sql.AppendFormat(value == "Null" ? "{0} Is Not Null" : "{0}<>{1}", GetName(), value);//字段在左边
                    }
                    else
                    {
                        string value = MitaroVisitor.Creater(biExp.Right, dbType).Visit();
                        Sql.AppendFormat(value == "Null" ? "{0} Is Not Null" : "{0}<>{1}", MitaroVisitor.Creater(biExp.Left, dbType).Visit(), value);//字段在左边
                    }
                    break;

                case ExpressionType.LessThan://小于
                    Sql.AppendFormat("{0}<{1}", MitaroVisitor.Creater(biExp.Left, dbType).Visit(), MitaroVisitor.Creater(biExp.Right, dbType).Visit());//字段在左边
                    break;

                case ExpressionType.LessThanOrEqual://小于等于
                    Sql.AppendFormat("{0}<={1}", MitaroVisitor.Creater(biExp.Left, dbType).Visit(), MitaroVisitor.Creater(biExp.Right, dbType).Visit());//字段在左边
                    break;

                // Other node kinds, such as Subtract or Multiply, yield null and append nothing.
                default:
                    return null;
            }
            return Sql.ToString().Trim();
        }

        /// <summary>
        /// 获取表达式树字段名称
        /// </summary>
        /// <returns>bool字段名称</returns>
        private string GetName()
        {
            string name = "";
            // Accepts x.Prop directly or wrapped in a conversion, as when a bool property is
            // compared with a bool? value; any other left side yields an empty name.
            if ((biExp!.Left is MemberExpression mExp))
            {
                name = mExp.Member.Name;
            }
            else if (biExp.Left is UnaryExpression ue)
            {
                if (ue.Operand is MemberExpression mExp1)
                {
                    name = mExp1.Member.Name;
                }
            }
            return name;
        }

        /// <summary>
        /// 获取表达式树值
        /// </summary>
        /// <returns>获取表达式树值</returns>
        private string GetValue()
        {
            string value = "";
            // A captured local is a field of the closure object, so the constant holding that
            // object is passed together with the field name for ConstantVisitor to read.
            if (biExp.Right is MemberExpression mExp && mExp.Expression is ConstantExpression cExp)
            {
                value = new ConstantVisitor(cExp, dbType, mExp.Member.Name).Visit();
            }
            else if (biExp.Right is MemberExpression mExp2 && mExp2.Expression is MemberExpression mExp3 && mExp3.Expression is ConstantExpression cExp2)
            {
                value = new ConstantVisitor(cExp2, dbType, mExp3.Member.Name + "." + mExp2.Member.Name).Visit();
            }
            else
            {
                // A literal, or a value converted to bool?, is evaluated and written as a constant.
                value = new ConstantVisitor(Expression.Constant(Expression.Lambda(biExp.Right).Compile().DynamicInvoke(), biExp.Right.Type), dbType).Visit();
            }
            return value;
        }
    }
}
