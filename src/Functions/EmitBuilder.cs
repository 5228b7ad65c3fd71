/*
 * Compiles, for one entity type and one column layout, a dynamic method that creates the entity
 * with its public parameterless constructor and copies each non-null column into the property
 * whose name matches the column, ignoring case. Ordinals and field types are read once in
 * CreateBuilder and fixed into the emitted code, so a builder fits only records with the same
 * columns in the same order. InstanceBuilder<T> wraps it and casts each result to T.
 */
using System.Data;
using System.Reflection;
using System.Reflection.Emit;
using TorvaLin.Sql.Domains;

namespace TorvaLin.Sql.Functions
{
    /// <summary>
    /// 查询去实体类型化;
    /// </summary>
    internal class EmitBuilder
    {
        /// <summary>
        /// IDataRecord indexer getter by ordinal; it returns the column value boxed as object.
        /// </summary>
        private static readonly MethodInfo getValueMethod = typeof(IDataRecord).GetMethod("get_Item", [typeof(int)]);

        private static readonly MethodInfo isDBNullMethod = typeof(IDataRecord).GetMethod("IsDBNull", [typeof(int)]);

        private delegate object Load(IDataRecord dataRecord);

        private EmitBuilder() { }

        private Load Handler;

        public object Build(IDataRecord dataRecord)
        {
            return Handler(dataRecord);
        }
        public static EmitBuilder CreateBuilder(Type type, IDataRecord dataRecord)
        {

            EmitBuilder builder = new EmitBuilder();
            // Returns the target type and takes the record as its single argument, as Load does.
            DynamicMethod method = new ("MapperCreate", type, [typeof(IDataRecord)], type, true);
            ILGenerator generator = method.GetILGenerator();

            LocalBuilder result = generator.DeclareLocal(type);
            // The new instance is kept in a local so that each setter and the final return use it.
            generator.Emit(OpCodes.Newobj, type.GetConstructor(Type.EmptyTypes));
            generator.Emit(OpCodes.Stloc, result);

            var pis = type.GetProperties();

            for (int i = 0; i < dataRecord.FieldCount; i++)
            {

                // Takes the first property whose name equals the column name ignoring case, e.g.
                // column username matches UserName; a column with no match emits nothing.
                var pi = pis.Where(x => x.Name.Equals(dataRecord.GetName(i),
                            StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();

                //可空类型判断
                bool nullType = pi != null && pi.PropertyType.FullName!.Contains("System.Nullable");

                // nullType is set when the property type's full name contains System.Nullable, so
                // an int? property unboxes to the nullable form of the column type.
                if (pi != null)
                {
                    Label endIfLabel = generator.DefineLabel();

                    generator.Emit(OpCodes.Ldarg_0);
                    generator.Emit(OpCodes.Ldc_I4, i);
                    generator.Emit(OpCodes.Callvirt, isDBNullMethod);
                    // A DBNull column branches past the setter, leaving the property as the
                    // constructor left it.
                    generator.Emit(OpCodes.Brtrue, endIfLabel);

                    generator.Emit(OpCodes.Ldloc, result);
                    generator.Emit(OpCodes.Ldarg_0);
                    generator.Emit(OpCodes.Ldc_I4, i);
                    generator.Emit(OpCodes.Callvirt, getValueMethod);
                    // The column's runtime type must match the property type, or its nullable
                    // form, or the unbox throws when the mapper runs. A property of type object
                    // takes the value as read.
                    if (pi.PropertyType != typeof(object))
                        generator.Emit(OpCodes.Unbox_Any, nullType ? TypeMapper.GetNullable(dataRecord.GetFieldType(i)) : dataRecord.GetFieldType(i));

                    generator.Emit(OpCodes.Callvirt, pi.GetSetMethod()!);
                    generator.MarkLabel(endIfLabel);
                }
            }

            generator.Emit(OpCodes.Ldloc, result);
            generator.Emit(OpCodes.Ret);

            builder.Handler = (Load)method.CreateDelegate(typeof(Load));

            return builder;
        }
    }

    /// <summary>
    /// 泛型实体构造器, EmitBuilder的类型化封装
    /// </summary>
    internal class InstanceBuilder<T>
    {
        private readonly EmitBuilder _builder;

        private InstanceBuilder(EmitBuilder builder)
        {
            _builder = builder;
        }

        public T Build(IDataRecord dataRecord)
        {
            return (T)_builder.Build(dataRecord);
        }

        public static InstanceBuilder<T> CreateBuilder(IDataRecord dataRecord)
        {
            return new InstanceBuilder<T>(EmitBuilder.CreateBuilder(typeof(T), dataRecord));
        }
    }
}
