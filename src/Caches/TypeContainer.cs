/*
 * Builds, at run time, a class that carries only chosen properties of an entity type. A single
 * shared instance owns one in-memory dynamic module; CreateType names each class and copies the
 * matching properties, and CreateProperty backs each with a private field and plain get and set
 * methods.
 */
using System.Reflection;
using System.Reflection.Emit;

namespace TorvaLin.Sql.Caches
{
    internal class TypeContainer
    {
        public static TypeContainer Instance { get; } = new TypeContainer();
        private readonly AssemblyBuilder dynamicAssembly;
        private readonly ModuleBuilder dynamicModule;
        private readonly AssemblyName assemblyName = new("TorvaLin.Sql.Caches.Entities");

        private TypeContainer()
        {
            // Run access keeps the assembly in memory only, so it cannot be saved.
            dynamicAssembly = AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
            dynamicModule = dynamicAssembly.DefineDynamicModule("CacheEntities");
        }
        /// <summary>
        /// 创建类型
        /// </summary>
        /// <param name="referType"></param>
        /// <param name="propertys"></param>
        /// <returns></returns>
        public Type CreateType(Type referType, string[] propertys, Domains.DataBaseType dataBaseType, string contextKey)
        {
            // The name uses the simple Name of referType, so two entities sharing a name, database
            // type and context key collide, and DefineType throws when that name already exists in
            // the module.
            var typeName = $"{assemblyName}.{dataBaseType}.{contextKey}.{referType.Name}Cache";
            var typeBuilder = dynamicModule.DefineType(typeName, TypeAttributes.Public | TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit, null);

            // FamANDAssem (2) combined with Family (4) gives access value 6, which is Public, so
            // the constructor and the accessors built below are public.
            typeBuilder.DefineDefaultConstructor(MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName);

            var propertysInfo = referType.GetProperties();
            foreach (var item in propertysInfo)
            {
                // Only properties of referType whose names match exactly are copied, in
                // GetProperties order; listed names with no matching property are skipped.
                if (propertys.Any(x => x.Equals(item.Name)))
                {
                    CreateProperty(typeBuilder, item.Name, item.PropertyType);
                }
            }
            return typeBuilder.CreateType();
        }
        private static void CreateProperty(TypeBuilder typeBuilder, string name, Type type)
        {
            var field = typeBuilder.DefineField("_" + name, type, FieldAttributes.Private);
            var prop = typeBuilder.DefineProperty(name, PropertyAttributes.None, type, null);

            MethodAttributes propAttr = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.SpecialName;

            var getter = typeBuilder.DefineMethod("get_" + name, propAttr, type, Type.EmptyTypes);
            var getterIL = getter.GetILGenerator();
            getterIL.Emit(OpCodes.Ldarg_0);
            getterIL.Emit(OpCodes.Ldfld, field);
            getterIL.Emit(OpCodes.Ret);

            var setter = typeBuilder.DefineMethod("set_" + name, propAttr, null, new[] { type });
            var setterIL = setter.GetILGenerator();
            setterIL.Emit(OpCodes.Ldarg_0);
            setterIL.Emit(OpCodes.Ldarg_1);
            setterIL.Emit(OpCodes.Stfld, field);
            setterIL.Emit(OpCodes.Ret);

            prop.SetGetMethod(getter);
            prop.SetSetMethod(setter);
        }
    }
}
