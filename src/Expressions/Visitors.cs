/*
 * Turns the nodes of a LINQ expression tree into SQL condition text, one visitor class per node
 * kind, each writing into the Sql builder inherited from MitaroVisitor and returning it trimmed.
 * Child nodes are visited through MitaroVisitor.Creater, so x => !x.Name.Contains("a") passes from
 * UnaryVistor to MethodVisitor and then to the visitors for the column and the constant. Booleans
 * become comparisons with 1 or 0, and negation reaches MethodVisitor as its notEquals flag.
 * OrderExp<T> keeps an ordered list of sort lambdas with their directions.
 */
using TorvaLin.Sql.Domains;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace TorvaLin.Sql.Expressions
{
    internal class LambdaVisitor : MitaroVisitor
    {
        private readonly LambdaExpression lamExp;
        private readonly DataBaseType dbType;

        /// <summary>
        /// 构造函数 参数为表达式与数据库类型
        /// </summary>
        /// <param name="exp">表达式</param>
        /// <param name="dbType">数据库类型</param>
        public LambdaVisitor(LambdaExpression exp, DataBaseType dbType) : base(dbType)
        {
            this.dbType = dbType;
            this.lamExp = exp;
        }

        /// <summary>
        /// 处理事件
        /// </summary>
        /// <returns>字符串</returns>
        public override string Visit()
        {
            // A body that is itself a lambda is wrapped in a parameterless lambda, compiled and
            // invoked, and whatever the call returns is written as text; any other body goes to
            // the visitor Creater picks for it, with no field name.
            if (lamExp.Body.NodeType == ExpressionType.Lambda)
            {
                LambdaExpression tmpE = Expression.Lambda(lamExp.Body);
                if (tmpE != null)
                {
                    Delegate lambdaFunc = tmpE.Compile();
                    this.Sql.AppendFormat("{0}", lambdaFunc.DynamicInvoke());
                }
            }
            else
            {
                this.Sql.AppendFormat("{0}", MitaroVisitor.Creater(lamExp.Body, this.dbType, string.Empty).Visit());
            }
            return this.Sql.ToString().Trim();
        }
    }

    internal class MemberVisitor : MitaroVisitor
    {
        private readonly MemberExpression meExp;
        private readonly DataBaseType dbType;
        private readonly string fieldName;

        /// <summary>
        /// 构造函数 描述字段名，表达式与数据库类型
        /// </summary>
        /// <param name="exp">表达式</param>
        /// <param name="dbType">数据库类型</param>
        public MemberVisitor(MemberExpression exp, DataBaseType dbType, string fieldName) : base(dbType)
        {
            this.fieldName = fieldName;
            this.dbType = dbType;
            this.meExp = exp;
        }

        /// <summary>
        /// 解析字段表达式
        /// </summary>
        /// <returns>返回值为字符串</returns>
        public override string Visit()
        {
            // Bool members become comparisons: for x => x.IsActive the member hangs off the lambda
            // parameter, and the text is "IsActive=1".
            if (meExp.Type == typeof(bool) || meExp.Type == typeof(bool?))
            {
                if (meExp.Expression.NodeType == ExpressionType.Parameter)
                {
                    this.Sql.AppendFormat("{0}=1", meExp.Member.Name);
                }
                else if (meExp.Expression.NodeType == ExpressionType.Constant)
                {
                    // A captured bool is written by its value, as "1=1" or "0=1".
                    this.Sql.AppendFormat("{0}=1", MitaroVisitor.Creater(meExp.Expression, dbType, meExp.Member.Name).Visit());
                }
                else
                {
                    // A bool reached through some other node, such as a nested member, is written
                    // by its name alone, with no comparison.
                    this.Sql.AppendFormat("{0}", meExp.Member.Name);
                }
            }
            else if (meExp.Expression != null)
            {
                // A member of the lambda parameter is a column: its name is written, followed by
                // the parameter visitor's text, to which ParameterVisitor itself appends nothing.
                if (meExp.Expression.NodeType == ExpressionType.Parameter)
                {
                    this.Sql.AppendFormat("{0}", meExp.Member.Name);
                    this.Sql.AppendFormat("{0}", MitaroVisitor.Creater(meExp.Expression, dbType, string.Empty).Visit());
                }
                else if (meExp.Expression.NodeType == ExpressionType.Constant)
                {
                    // A member of a captured closure is resolved by handing the closure constant
                    // to Creater with the member name, joined to fieldName when one is given:
                    // member "user" with fieldName "Id" passes "user.Id".
                    this.Sql.AppendFormat("{0}", MitaroVisitor.Creater(meExp.Expression, dbType, string.IsNullOrEmpty(fieldName) ? meExp.Member.Name : meExp.Member.Name + "." + fieldName).Visit());
                }
                // For closure.user.Id, the outer visitor passes "Id" down to the inner member;
                // that inner visitor sees a Constant and passes "user.Id" on to the constant's
                // visitor.
                if (meExp.Expression.NodeType == ExpressionType.MemberAccess)
                {
                    this.Sql.AppendFormat("{0}", MitaroVisitor.Creater(meExp.Expression, dbType, string.IsNullOrEmpty(fieldName) ? meExp.Member.Name : meExp.Member.Name + "." + fieldName).Visit());
                }
            }
            else
            {
                // A null Expression means a static member, so only its name is written.
                this.Sql.AppendFormat("{0}", meExp.Member.Name);
            }
            return this.Sql.ToString().Trim();
        }
    }

    internal class MethodVisitor : MitaroVisitor
    {
        /// <summary>
        /// Set only by the three-argument constructor; UnaryVistor passes true for a negated call,
        /// and the two-argument constructor leaves the default false.
        /// </summary>
        private readonly bool notEquals;
        private readonly DataBaseType dbType;
        private readonly MethodCallExpression mcExp;
        /// <summary>
        /// 构造函数 参数为表达式与数据库类型
        /// </summary>
        /// <param name="exp">表达式</param>
        /// <param name="dbType">数据库类型</param>
        public MethodVisitor(MethodCallExpression exp, DataBaseType dbType) : base(dbType)
        {
            this.mcExp = exp;
            this.dbType = dbType;
        }
        /// <summary>
        /// 构造函数 参数为表达式，数据库类型与布尔值
        /// </summary>
        /// <param name="exp">表达式</param>
        /// <param name="dbType">数据库类型</param>
        /// <param name="notEquals">等于或不等于操作</param>
        public MethodVisitor(MethodCallExpression exp, DataBaseType dbType, bool notEquals) : base(dbType)
        {
            this.mcExp = exp;
            this.dbType = dbType;
            this.notEquals = notEquals;
        }

        /// <summary>
        /// 解析方法体
        /// </summary>
        /// <returns>返回字符串</returns>
        public override string Visit()
        {
            switch (mcExp.Method.Name)
            {
                case "Contains":
                    // The search argument's visited text loses its first and last character
                    // through [1..^1]; text shorter than two characters makes the range throw. SQL
                    // Server uses CharIndex(needle, column), with >0 for a match and =0 when
                    // negated; other databases use Like or Not Like, e.g. a visited argument 'ab'
                    // gives Name Like '%ab%'.
                    if (this.dbType == DataBaseType.SqlServer)
                    {
                        if (notEquals)
                        {
                            this.Sql.Append($"CharIndex('{MitaroVisitor.Creater(mcExp.Arguments[0], this.dbType, string.Empty).Visit()[1..^1]}',{MitaroVisitor.Creater(mcExp.Object, this.dbType, string.Empty).Visit()})=0");
                        }
                        else
                        {
                            this.Sql.Append($"CharIndex('{MitaroVisitor.Creater(mcExp.Arguments[0], this.dbType, string.Empty).Visit()[1..^1]}',{MitaroVisitor.Creater(mcExp.Object, this.dbType, string.Empty).Visit()})>0");
                        }
                    }
                    else
                    {
                        this.Sql.Append($"{MitaroVisitor.Creater(mcExp.Object, this.dbType, string.Empty).Visit()} {(notEquals ? "Not Like" : "Like")} '%{MitaroVisitor.Creater(mcExp.Arguments[0], this.dbType, string.Empty).Visit()[1..^1]}%'");
                    }
                    break;

                case "Equals":
                    // Writes left=right, or left<>right when negated, e.g. x.Code.Equals(c) gives
                    // Code= followed by the visited value.
                    this.Sql.Append($"{MitaroVisitor.Creater(mcExp.Object, this.dbType, string.Empty).Visit()}{(notEquals ? "<>" : "=")}{MitaroVisitor.Creater(mcExp.Arguments[0], this.dbType, string.Empty).Visit()}");
                    break;

                case "Parse":
                    // For a call such as int.Parse(holder.text), the argument is a member; when it
                    // hangs off a closure constant, ConstantVisitor gets the member name so the
                    // captured value is written; otherwise the argument is visited as usual.
                    if (mcExp.Arguments[0] is MemberExpression ccexp)
                    {
                        if (ccexp.Expression.NodeType == ExpressionType.Constant)
                        {
                            this.Sql.Append(new ConstantVisitor(ccexp.Expression as ConstantExpression, dbType, ccexp.Member.Name).Visit());
                        }
                        else
                        {
                            this.Sql.Append(MitaroVisitor.Creater(mcExp.Arguments[0], dbType).Visit());
                        }
                    }
                    else
                    {
                        this.Sql.Append(MitaroVisitor.Creater(mcExp.Arguments[0], dbType).Visit());
                    }
                    break;
                // Any other method, e.g. StartsWith, stops translation with a MitaroException that
                // names it.
                default: throw new MitaroException("unsupported method in condition: " + mcExp.Method.Name);
            }

            return this.Sql.ToString().Trim();
        }
    }



    /// <summary>
    /// Collects sort lambdas with their directions in the order given; the constructor takes the
    /// first one and Add returns the same instance for chaining, e.g. new OrderExp&lt;User&gt;(u
    /// =&gt; u.Name, true).Add(u =&gt; u.Id, false).
    /// </summary>
    public class OrderExp<T> where T : class
    {
        private readonly System.Collections.Generic.List<SortProperty<T>> sortProperties = new System.Collections.Generic.List<SortProperty<T>>();

        public OrderExp(Expression<Func<T, object>> exp, bool isAsc)
        {
            this.sortProperties.Clear();
            sortProperties.Add(new SortProperty<T>(exp, isAsc));
        }

        public OrderExp<T> Add(Expression<Func<T, object>> exp, bool isAsc)
        {
            sortProperties.Add(new SortProperty<T>(exp, isAsc));
            return this;
        }

        public System.Collections.Generic.List<SortProperty<T>> Exps => sortProperties;
    }

    public class SortProperty<T> where T : class
    {
        public Expression<Func<T, object>> Exp { get; set; }
        public bool IsAsc { get; set; }

        public SortProperty(Expression<Func<T, object>> Exp, bool isAsc)
        {
            this.Exp = Exp;
            this.IsAsc = isAsc;
        }
    }

    internal class ParameterVisitor : MitaroVisitor
    {
        private readonly ParameterExpression parExp;
        private readonly DataBaseType dbType;

        public ParameterVisitor(ParameterExpression exp, DataBaseType dbType) : base(dbType)
        {
            this.dbType = dbType;
            parExp = exp;
        }

        public override string Visit()
        {
            return this.Sql.ToString().Trim();
        }
    }

    internal class UnaryVistor : MitaroVisitor
    {
        private readonly UnaryExpression uaExp;
        private readonly DataBaseType dbType;

        /// <summary>
        /// 构造函数 参数为表达式与数据库类型
        /// </summary>
        /// <param name="exp">表达式</param>
        /// <param name="dbType">数据库类型</param>
        public UnaryVistor(UnaryExpression exp, DataBaseType dbType) : base(dbType)
        {
            this.dbType = dbType;
            uaExp = exp;
        }

        /// <summary>
        /// 解析
        /// </summary>
        /// <returns>返回字符串</returns>
        public override string Visit()
        {
            // Not on a member writes a zero comparison, e.g. x => !x.IsDeleted gives
            // "IsDeleted=0"; Not on a call reuses MethodVisitor with notEquals true, so
            // !x.Name.Contains("a") gives Not Like or CharIndex(...)=0. Not on any other operand
            // writes nothing.
            if (uaExp.NodeType == ExpressionType.Not)
            {
                if (uaExp.Operand.NodeType == ExpressionType.MemberAccess)
                {
                    this.Sql.AppendFormat("{0}=0", ((MemberExpression)uaExp.Operand).Member.Name);
                }
                else if (uaExp.Operand.NodeType == ExpressionType.Call)
                {
                    this.Sql.AppendFormat("{0}", new MethodVisitor((MethodCallExpression)uaExp.Operand, dbType, true).Visit());
                }
            }
            else if (uaExp.NodeType == ExpressionType.Convert)
            {
                // Convert nodes, such as the boxing a Func<T, object> lambda puts around a
                // value-type property, are dropped, and only the operand is visited; other unary
                // kinds leave the text unchanged.
                this.Sql.AppendFormat("{0}", MitaroVisitor.Creater(uaExp.Operand, dbType, string.Empty).Visit());
            }

            return this.Sql.ToString().Trim();
        }
    }
}
