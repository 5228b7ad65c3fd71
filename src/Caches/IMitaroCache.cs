using TorvaLin.Sql.DataAccess;
using TorvaLin.Sql.Domains;
using System.Linq.Expressions;

namespace TorvaLin.Sql.Caches
{
    /// <summary>
    /// Cache of chosen entity properties. The key is a string such as "001", and T picks the cached
    /// entity type; a key of several properties joins their values, in name order, with "|".
    /// </summary>
    public interface IMitaroCache
    {
        /// <summary>
        /// Internal, so only the library can attach the query source and engine before the cache is
        /// used.
        /// </summary>
        internal void Init(IDataQuery dataQuery, DataBaseType dataBaseType);
        /// <summary>
        /// 数据增加
        /// </summary>
        /// <param name="data"></param>
        void Add(object data);
        /// <summary>
        /// 数据更新
        /// </summary>
        /// <param name="data"></param>
        void Update(object data);
        /// <summary>
        /// 数据删除
        /// </summary>
        /// <param name="data"></param>
        void Remove(object data);
        /// <summary>
        /// 类型缓存值获取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">ex:001</param>
        /// <returns></returns>
        T? Get<T>(string key) where T : class;
        /// <summary>
        /// 类型缓存值获取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">ex:001</param>
        /// <param name="property">=>x.StaticCode</param>
        /// <returns></returns>
        object? GetValue<T>(string key, Expression<Func<T, object>> property) where T : class;
        /// <summary>
        /// 类型缓存值获取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">ex:001</param>
        /// <param name="property">=>x.StaticCode</param>
        /// <returns></returns>
        int? GetInt<T>(string key, Expression<Func<T, object>> property) where T : class;
        /// <summary>
        /// 类型缓存值获取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">ex:001</param>
        /// <param name="property">=>x.StaticCode</param>
        /// <returns></returns>
        decimal? GetDecimal<T>(string key, Expression<Func<T, object>> property) where T : class;
        /// <summary>
        /// 类型缓存值获取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">ex:001</param>
        /// <param name="property">=>x.StaticCode</param>
        /// <returns></returns>
        string? GetString<T>(string key, Expression<Func<T, object>> property) where T : class;
        /// <summary>
        /// 获取List<T>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        List<T>? GetList<T>() where T : class;
    }
}
