/*
 * Turns a CacheSet<T> into a TypeSet holding the entity type, the names of all listed properties,
 * the names of the key properties only, and the filter predicate rendered to text by MitaroVisitor
 * for the chosen database type. Both name lists come from TypeFunc.GetName applied to each
 * selector expression.
 */
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Expressions;
using TorvaLin.Sql.Functions;
using System.Linq.Expressions;
using System.Reflection.Emit;

namespace TorvaLin.Sql.Caches
{
    internal static class CacheFunc
    {
        /// <summary>
        /// 获取缓存类型集
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheSet"></param>
        /// <returns></returns>
        public static TypeSet GetTypeSet<T>(CacheSet<T> cacheSet, DataBaseType dataBaseType) where T : class
        {
            // CacheType stays null here; with no filter set, Filter is an empty string, not null.
            return new TypeSet()
            {
                ReferType = typeof(T),
                CacheType = null,
                Propertys = GetPropertys(cacheSet.Exps),
                Keys = GetKeys(cacheSet.Exps),
                Filter = cacheSet.Filters != null ? MitaroVisitor.Creater(cacheSet.Filters, dataBaseType, "").Visit() : ""
            };
        }
        /// <summary>
        /// 获取属性名的集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="exps"></param>
        /// <returns></returns>
        public static String[] GetPropertys<T>(List<CacheProperty<T>> exps) where T : class
        {
            int count = exps.Count;
            var names = new string[count];
            // count is reused as the write index, so names keep list order; an empty list yields
            // an empty array.
            count = 0;
            foreach (var item in exps)
            {
                names[count] = TypeFunc.GetName(item.Exp);
                count++;
            }
            return names;
        }
        /// <summary>
        /// 获取主键的集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="exps"></param>
        /// <returns></returns>
        public static String[] GetKeys<T>(List<CacheProperty<T>> exps) where T : class
        {
            // Keys are counted first to size the array exactly: entries A, B(key), C(key) give the
            // names of B and C.
            int count = exps.Where(x => x.IsKey).Count();
            var names = new string[count];
            count = 0;
            foreach (var item in exps.Where(x => x.IsKey))
            {
                names[count] = TypeFunc.GetName(item.Exp);
                count++;
            }
            return names;
        }
    }
}
