/*
 * Reflection helpers for the SQL layer. EmitFunc copies same-named properties between objects and
 * reaches collection counts and indexers through their accessor methods by name. It also reads or
 * writes a property by emitting a small DynamicMethod that calls the getter or setter. TypeFunc
 * holds emptiness checks, string joining, value validation, conversion of submitted values to a
 * property's type before assignment, and extraction of property names from selector lambdas such
 * as x => x.Age, which feeds the selector-based overloads of GetValue and SetValue.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;

namespace TorvaLin.Sql.Functions
{
    /// <summary>
    /// 用于对对象进行操作
    /// 注意，不要重复new DynamicMethod,防止内存泄漏
    /// </summary>
    internal static class EmitFunc
    {
        /// <summary>
        /// T needs a public parameterless constructor. Names match case-sensitively and values are
        /// assigned without conversion, so a same-named property of another type throws. Target
        /// properties missing from the source keep their defaults.
        /// </summary>
        public static T MapFrom<T>(this object data)
        {
            var target = Activator.CreateInstance<T>();
            var targetProperties = typeof(T).GetProperties();
            var sourceProperties = data.GetType().GetProperties();
            foreach (var item in targetProperties)
            {
                var source = sourceProperties.Where(x => x.Name.Equals(item.Name)).FirstOrDefault();
                if (source != null)
                { item.SetValue(target, source.GetValue(data)); }
            }
            return target;
        }
        public static int GetCount(this object data)
        {
            // Calls the Count getter by its accessor name, so data must expose a public get_Count
            // returning int; a null result counts as 0.
            var count = data.GetType().GetMethod("get_Count")
                .Invoke(data, null);
            return count == null ? 0 : (int)count;
        }
        public static object GetItem(this object data, int index)
        {
            // Calls an indexer that takes one int, as List<T> has; the index is boxed into the
            // argument array.
            return data.GetType().GetMethod("get_Item")
                .Invoke(data, new object[] { index });
        }
        public static Object GetValue<T>(T data, Expression<Func<T, object>> propertyName) where T : class
        {
            return GetValue(data, TypeFunc.GetName(propertyName));
        }
        public static Object? GetValue(this object data, string propertyName)
        {
            var type = data.GetType();
            // The method is owned by the object's type, takes that type as its only argument and
            // returns object.
            var dynamicMethod = new DynamicMethod("dynamicMethod", typeof(object), new Type[] { type }, type);
            // A missing property, or a property without a getter, yields null instead of throwing.
            PropertyInfo? property = type.GetProperty(propertyName);
            if (property == null)
            { return null; }
            MethodInfo? methodInfo = property.GetMethod;
            if (methodInfo == null)
            { return null; }
            ILGenerator iLGenerator = dynamicMethod.GetILGenerator();
            iLGenerator.Emit(OpCodes.Ldarg_0);
            iLGenerator.Emit(OpCodes.Callvirt, methodInfo);
            // A value-type result must be boxed to leave as object; a reference result only passes
            // a cast check.
            if (property.PropertyType.IsValueType)
            {
                iLGenerator.Emit(OpCodes.Box, property.PropertyType);
            }
            else
            {
                iLGenerator.Emit(OpCodes.Castclass, property.PropertyType);
            }
            iLGenerator.Emit(OpCodes.Ret);
            // Dynamic methods are static, so the first Invoke argument is ignored and data reaches
            // the IL as argument 0 through the array.
            return dynamicMethod.Invoke(data, new object[] { data })!;
        }
        public static void SetValue<T>(T data, Expression<Func<T, object>> propertyName, object value) where T : class
        {
            SetValue(data, TypeFunc.GetName(propertyName), value);
        }
        public static void SetValue(object data, string property, object value)
        {
            Type type = data.GetType();
            DynamicMethod dynamicMethod = new("dynamicMethod", null, new Type[] { type, typeof(object) }, type.Module);
            // The setter is looked up case-insensitively, so the name age matches set_Age; a
            // property without a public instance setter is not found.
            MethodInfo methodOfProperty = type.GetMethod("set_" + property,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            ILGenerator iLGenerator = dynamicMethod.GetILGenerator();
            //获取参数类型
            ParameterInfo pi = methodOfProperty.GetParameters()[0];
            //创建局部变量，用于由object转化的专用类型参数
            LocalBuilder lb = iLGenerator.DeclareLocal(pi.ParameterType, pinned: true);
            //加载自定义方法第一个参数--object类型参数
            iLGenerator.Emit(OpCodes.Ldarg_1);
            // unbox.any needs the exact boxed type, so a boxed int passed for a long property
            // throws InvalidCastException, and null for a non-nullable value type also throws.
            // TypeFunc.SetValue(object, PropertyInfo, object) converts the value first; this
            // method does not.
            if (pi.ParameterType.IsValueType)
            {
                iLGenerator.Emit(OpCodes.Unbox_Any, pi.ParameterType);
            }
            else
            {
                iLGenerator.Emit(OpCodes.Castclass, pi.ParameterType);
            }
            // The cast value is parked in a local and reloaded after the target, so the stack
            // holds target and then value, the order the setter call expects.
            iLGenerator.Emit(OpCodes.Stloc, lb);
            iLGenerator.Emit(OpCodes.Ldarg_0);
            iLGenerator.Emit(OpCodes.Ldloc, lb);
            iLGenerator.EmitCall(OpCodes.Callvirt, methodOfProperty, null);
            iLGenerator.Emit(OpCodes.Ret);
            dynamicMethod.Invoke(data, new object[] { data, value });
        }
    }

    internal static class TypeFunc
    {
        public static bool HasValue(this Dictionary<string, string> dict)
        {
            // Null and empty both count as having no value.
            return dict != null && dict.Count > 0;
        }

        public static bool HasValue<T>(this List<T> list)
        {
            return list != null && list.Count > 0;
        }

        public static bool HasValue(this string[] array)
        {
            return array != null && array.Length > 0;
        }

        /// <summary>
        /// 数组转化为带符号的字符串
        /// </summary>
        /// <param name="array">数组</param>
        /// <param name="separtor">分割符号</param>
        /// <returns>使用分割符号间隔字符串</returns>
        public static string GetArray(string[] array, string separtor = ",")
        {
            var sb = new System.Text.StringBuilder();
            foreach (var item in array)
            {
                // Each item is followed by the separator and the trailing separator is removed, so
                // [a, b] with , gives a,b; an empty array gives an empty string.
                sb.AppendFormat("{0}{1}", item, separtor);
            }
            if (sb.Length > 0)
            {
                var len = separtor?.Length ?? 0;
                sb.Remove(sb.Length - len, len);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 检查值是否符合类型及长度要求
        /// </summary>
        public static bool CheckValue(this object value, Type type, bool isNullable, int length)
        {
            if (type == typeof(string))
            {
                // With isNullable set, every listed type passes without looking at the value.
                // Otherwise a string fails when null or longer than length, so abcd with length 3
                // fails, and the other types fail when null or when their TryParse rejects the
                // text.
                return isNullable ? true : (value == null || value.ToString()?.Length > length ? false : true);
            }
            else if (type == typeof(DateTime))
            {
                return isNullable ? true : (value == null || !DateTime.TryParse(value.ToString(), out DateTime rsTime) ? false : true);
            }
            else if (type == typeof(decimal))
            {
                return isNullable ? true : (value == null || !decimal.TryParse(value.ToString(), out _) ? false : true);
            }
            else if (type == typeof(float))
            {
                return isNullable ? true : (value == null || !float.TryParse(value.ToString(), out _) ? false : true);
            }
            else if (type == typeof(long))
            {
                return isNullable ? true : (value == null || !long.TryParse(value.ToString(), out _) ? false : true);
            }
            else if (type == typeof(bool))
            {
                return isNullable ? true : (value == null || !bool.TryParse(value.ToString(), out _) ? false : true);
            }
            else if (type == typeof(int))
            {
                return isNullable ? true : (value == null || !int.TryParse(value.ToString(), out _) ? false : true);
            }
            // Types not listed here, such as double or Guid, always fail, even when isNullable is
            // true.
            return false;
        }

        /// <summary>
        /// 设置类型值,将提交的参数设置到实体类属性上
        /// </summary>
        public static void SetValue<T>(T t, List<Domains.PV<T>> propertyValues) where T : class
        {
            var properties = t!.GetType().GetProperties()!;
            foreach (var item in propertyValues)
            {
                // Names are matched case-sensitively against t's public properties; an entry that
                // names no such property leaves p null.
                var name = GetName(item.Property!);
                var p = properties.Where(x => x.Name.Equals(name)).FirstOrDefault();
                // A null Value is skipped, so it never clears a property.
                if (item.Value != null)
                {
                    SetValue(t, p!, item.Value);
                }
            }
        }

        public static void SetValue(object t, PropertyInfo property, object value)
        {
            //string类型的赋值,不检查类型是否为空,值是否合法
            if (property.PropertyType == typeof(string))
            {
                // A string property takes value as is, so value must already be a string or null.
                property.SetValue(t, value);
            }
            else if (property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?))
            {
                property.SetValue(t, Convert.ToDateTime(value));
            }
            else if (property.PropertyType == typeof(byte) || property.PropertyType == typeof(byte?))
            {
                // Convert parses strings using the current culture: "300" for a byte property
                // throws OverflowException, and "abc" for an int throws FormatException.
                property.SetValue(t, Convert.ToByte(value));
            }
            else if (property.PropertyType == typeof(sbyte) || property.PropertyType == typeof(sbyte?))
            {
                property.SetValue(t, Convert.ToSByte(value));
            }
            else if (property.PropertyType == typeof(Int16) || property.PropertyType == typeof(Int16?))
            {
                property.SetValue(t, Convert.ToInt16(value));
            }
            else if (property.PropertyType == typeof(UInt16) || property.PropertyType == typeof(UInt16?))
            {
                property.SetValue(t, Convert.ToUInt16(value));
            }
            else if (property.PropertyType == typeof(short) || property.PropertyType == typeof(short?))
            {
                property.SetValue(t, Convert.ToInt16(value));
            }
            else if (property.PropertyType == typeof(ushort) || property.PropertyType == typeof(ushort?))
            {
                property.SetValue(t, Convert.ToUInt16(value));
            }
            else if (property.PropertyType == typeof(int) || property.PropertyType == typeof(int?))
            {
                // A nullable target takes the plain converted value, so "42" for an int? property
                // becomes 42.
                property.SetValue(t, Convert.ToInt32(value));
            }
            else if (property.PropertyType == typeof(uint) || property.PropertyType == typeof(uint?))
            {
                property.SetValue(t, Convert.ToUInt32(value));
            }
            else if (property.PropertyType == typeof(long) || property.PropertyType == typeof(long?))
            {
                property.SetValue(t, Convert.ToInt64(value));
            }
            else if (property.PropertyType == typeof(ulong) || property.PropertyType == typeof(ulong?))
            {
                property.SetValue(t, Convert.ToUInt64(value));
            }
            else if (property.PropertyType == typeof(decimal) || property.PropertyType == typeof(decimal?))
            {
                property.SetValue(t, Convert.ToDecimal(value));
            }
            else if (property.PropertyType == typeof(double) || property.PropertyType == typeof(double?))
            {
                property.SetValue(t, Convert.ToDouble(value));
            }
            else if (property.PropertyType == typeof(float) || property.PropertyType == typeof(float?))
            {
                property.SetValue(t, Convert.ToSingle(value));
            }
            else if (property.PropertyType == typeof(bool) || property.PropertyType == typeof(bool?))
            {
                property.SetValue(t, Convert.ToBoolean(value));
            }
            else
            {
                // Any other type, such as an enum or Guid, is assigned without conversion, so the
                // value must already be of that type.
                property.SetValue(t, value);
            }
        }

        #region 将Expressiont表达式转化为名称或名称数组

        /// <summary>
        /// 获取表达式树名称
        /// </summary>
        /// <typeparam name="T">实体类</typeparam>
        /// <param name="exp">表达式树</param>
        /// <returns></returns>
        public static string GetName<T>(Expression<Func<T, object>> exp)
        {
            // For a value-type property, the object-returning lambda wraps the member in a boxing
            // conversion, so x => x.Age has a Convert body whose operand supplies Age. Any other
            // body must be a member access or the cast throws, and x => x.A.B yields only B.
            if (exp.Body is UnaryExpression ue)
            {
                return ((MemberExpression)ue.Operand).Member.Name;
            }
            return ((MemberExpression)exp.Body).Member.Name;
        }

        /// <summary>
        /// 获取表达式树名称数组
        /// </summary>
        /// <typeparam name="T">实体类</typeparam>
        /// <param name="exps">表达式树</param>
        /// <returns></returns>
        public static string[] GetNames<T>(List<Expression<Func<T, object>>> exps)
        {
            var count = exps.Count;
            var arrs = new string[count];
            count = 0;
            // Names are filled in list order.
            foreach (var item in exps)
            {
                arrs[count] = GetName(item);
                count++;
            }
            return arrs;
        }
        /// <summary>
        /// 将字符串写出到指定路径文件
        /// </summary>
        /// <param name="fileName">文件路径</param>
        /// <param name="content">内容</param>
        public static void WriteContent(string fileName, string content)
        {
            var info = new FileInfo(fileName);
            var dir = info.DirectoryName;
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // UTF8Encoding(false) writes no byte-order mark, and an existing file is replaced.
            var encoding = new System.Text.UTF8Encoding(false);
            File.WriteAllText(fileName, content, encoding: encoding);
        }
        #endregion
    }
}
