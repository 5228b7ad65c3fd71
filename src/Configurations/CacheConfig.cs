/*
 * Holds the cache settings of one data context: a switch that starts off, and one key description
 * (TypeSet) per entity type. AddCache turns a CacheSet into a TypeSet through CacheFunc for the
 * given database type and stores it under typeof(T); later lookups go through GetTypeSet or the
 * whole dictionary.
 */
using TorvaLin.Sql.Caches;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Functions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace TorvaLin.Sql.Configurations
{
    /// <summary>
    /// 配置缓存中
    /// </summary>
    internal class CacheConfig
    {
        private string _contextKey;
        /// <summary>
        /// 所属上下文数据Key
        /// </summary>
        public string ContextKey
        {
            get { return _contextKey; }
        }
        private readonly ConcurrentDictionary<Type, TypeSet> _cacheSet = new();
        public CacheConfig(string contextKey)
        {
            _contextKey = contextKey;
            // Caching starts disabled; SetAllowCache is the only way to turn it on, and nothing in
            // this class turns it back off.
            _allowCache = false;
        }

        private bool _allowCache;
        /// <summary>
        /// 设置启用缓存
        /// </summary>
        public void SetAllowCache()
        {
            _allowCache = true;
        }
        /// <summary>
        /// 是否允许缓存
        /// </summary>
        public bool AllowCache
        {
            get { return _allowCache; }
        }
        /// <summary>
        /// 添加缓存
        /// </summary>
        /// <typeparam name="T">泛型类型</typeparam>
        /// <param name="cacheSet">反应实体的键信息</param>
        /// <param name="dataBaseType">数据类型</param>
        public void AddCache<T>(CacheSet<T> cacheSet, DataBaseType dataBaseType) where T : class
        {
            TypeSet typeSet = CacheFunc.GetTypeSet(cacheSet, dataBaseType);
            if (typeSet != null && typeSet.Keys.HasValue())
            {
                // TryAdd keeps the first registration for a type, so a second AddCache for the
                // same T is silently ignored.
                _cacheSet.TryAdd(typeof(T), typeSet);
            }
            else
            {
                // A null TypeSet or one with no keys throws, so every stored TypeSet has at least
                // one key.
                throw new MitaroException("cache set error. The type: " + typeof(T).Name + " missing keys !");
            }
        }

        /// <summary>
        /// 返回全部缓存配置
        /// </summary>
        internal ConcurrentDictionary<Type, TypeSet> GetAllSet()
        {
            // Returns the live dictionary itself, so callers see later additions and can change
            // its contents.
            return _cacheSet;
        }
        /// <summary>
        /// 获取类型缓存信息
        /// </summary>
        internal TypeSet GetTypeSet(Type type)
        {
            return _cacheSet.TryGetValue(type, out TypeSet typeSet) ? typeSet : null;
        }
    }
}
