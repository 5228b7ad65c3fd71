using TorvaLin.Sql.Caches;
using TorvaLin.Sql.Configurations;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Repository;
using System.Linq.Expressions;

namespace TorvaLin.Sql
{
    /// <summary>
    /// 通用数据访问层接口
    /// </summary>
    public interface IMitaro
    {
        //全局键设置
        void SetGlobalKey(string[] key);
        //类型键设置
        void AddKey<T>(KeySet<T> keySet) where T : class;
        //开始缓存
        void SetCache(bool isCache = false);
        /// <summary>
        /// 添加缓存
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheSet"></param>
        void AddCache<T>(CacheSet<T> cacheSet) where T : class;
        /// <summary>
        /// 设置全局过滤
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        /// <param name="valueType"></param>
        void AddFilter(string propertyName, string propertyValue, Type valueType);

        //生成数据库实体类型
        void ToEntity(string fullNamespace, string fileFullPath, bool fileOverwrite);
        //生成数据库实体类型
        void ToEntity(string fullNamespace, string fileFullPath, string[] tables, bool fileOverwrite);
        /// <summary>
        /// 初始化存储库、存储
        /// </summary>
        /// <param name="mitaroContext"></param>
        /// <param name="mitaroCache"></param>
        void Init(out IMitaroContext mitaroContext, out IMitaroCache mitaroCache);
    }
}
