/*
 * Holds in-memory copies of database rows for the types named in a CacheConfig, grouped per type
 * and keyed by a string built from each row's key properties. Init must run first. It creates a
 * runtime row type for every configured set and an empty store for each set's ReferType, then
 * loads rows with a Select built from the set's properties and optional filter. Add, Update and
 * Remove keep the stores in step with later writes by recomputing the same key string. The Get
 * methods look rows up by that key and map them onto T. Every caller of one cache instance shares
 * the same ConcurrentDictionary stores.
 */
using TorvaLin.Sql.Configurations;
using TorvaLin.Sql.DataAccess;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Functions;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace TorvaLin.Sql.Caches
{
    internal class DataCache : IMitaroCache
    {
        private string _contextKey;
        public string ContextKey { get { return _contextKey; } }

        /// <summary>
        /// The outer key is the entity type (a set's ReferType, or the runtime type of data passed
        /// to Add); the inner key is the joined string from GetKeyValue.
        /// </summary>
        private readonly ConcurrentDictionary<Type, ConcurrentDictionary<string, CacheEntity>> _data = new ConcurrentDictionary<Type, ConcurrentDictionary<string, CacheEntity>>();

        private CacheConfig _cacheConfig;

        /// <summary>
        /// The config must belong to the same context as the cache; a mismatch throws before any
        /// store exists.
        /// </summary>
        public DataCache(string contextKey, CacheConfig cacheConfig)
        {
            this._contextKey = contextKey;
            this._cacheConfig = cacheConfig;
            if (!_contextKey.Equals(_cacheConfig.ContextKey))
            {
                throw new MitaroException(" DataCache context key error!");
            }
        }

        public void Init(IDataQuery dataQuery, DataBaseType dataBaseType)
        {
            // Types for all sets are created before any data is read, because GetData queries with
            // each set's CacheType.
            InitType(dataBaseType);
            foreach (var item in _cacheConfig.GetAllSet())
            {
                var dataRows = GetData(dataQuery, item.Value);
                if (!InitData(item.Value, dataRows))
                {
                    return;
                }
            }
        }

        private void InitType(DataBaseType dataBaseType)
        {
            foreach (var item in _cacheConfig.GetAllSet())
            {
                item.Value.CacheType = TypeContainer.Instance.CreateType(item.Key, item.Value.Propertys, dataBaseType, _contextKey);
                // TryAdd keeps an existing store for a ReferType, so a repeated Init leaves
                // earlier entries in place.
                _data.TryAdd(item.Value.ReferType, new ConcurrentDictionary<string, CacheEntity>());
            }
        }

        private object? GetData(IDataQuery dataQuery, TypeSet typeSet)
        {
            // The table name is the ReferType's class name, and the filter text is appended as
            // given. A filter of "State=1" ends the query with "From User Where State=1" for a
            // type User; a null or empty filter leaves out the Where clause.
            var condition = string.IsNullOrEmpty(typeSet.Filter) ? "Select " + TypeFunc.GetArray(typeSet.Propertys, ",") + " From " + typeSet.ReferType.Name : $"Select {TypeFunc.GetArray(typeSet.Propertys, ",")} From {typeSet.ReferType.Name} Where {typeSet.Filter}";
            return dataQuery.GetList(typeSet.CacheType, condition);
        }

        /// <summary>
        /// A null or empty row set adds nothing and returns true. A second row with the same key
        /// throws rather than overwriting the first.
        /// </summary>
        private bool InitData(TypeSet typeSet, object? dataRows)
        {
            bool result = true;
            var leng = dataRows == null ? 0 : dataRows.GetCount();
            if (leng > 0)
            {
                for (int i = 0; i < leng; i++)
                {
                    var data = dataRows.GetItem(i);
                    var key = GetKeyValue(typeSet, data);
                    var cache = new CacheEntity() { Data = data, Key = key, ReferType = typeSet.ReferType };
                    result = _data[typeSet.ReferType].TryAdd(cache.Key, cache);
                    if (!result)
                    {
                        throw new MitaroException("init cache data error, type:" + typeSet.ReferType.Name);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Joins key values sorted by property name with "|": keys (1, 23) give "1|23" and (12, 3)
        /// give "12|3".
        /// </summary>
        private string GetKeyValue(TypeSet typeSet, object data)
        {
            StringBuilder sb = new StringBuilder();
            int index = 0;
            foreach (var item in typeSet.Keys.OrderBy(k => k))
            {
                // AppendFormat writes a null key value as nothing, so values (null, 5) give "|5",
                // the same as ("", 5).
                sb.AppendFormat("{0}{1}", index > 0 ? "|" : "", data.GetValue(item));
                index++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// An unknown type gets a new store, but its key still comes from the config's TypeSet for
        /// that type. A key already present throws, so Add never overwrites; replacing a row goes
        /// through Update.
        /// </summary>
        public void Add(object data)
        {
            var type = data.GetType();
            if (!_data.ContainsKey(type))
            {
                _data.TryAdd(type, new ConcurrentDictionary<string, CacheEntity>());
            }
            var cache = new CacheEntity() { Key = GetKeyValue(_cacheConfig.GetTypeSet(type), data), ReferType = type, Data = data };
            if (!_data[type].TryAdd(cache.Key, cache))
            {
                throw new MitaroException("add cache data error, type:" + type.Name + ", Key:" + cache.Key);
            }
        }

        public void Update(object data)
        {
            // The type's store must already exist; a type never initialised or added throws below
            // instead of creating one.
            var type = data.GetType();
            if (_data.ContainsKey(type))
            {
                var key = GetKeyValue(_cacheConfig.GetTypeSet(type), data);
                var cache = new CacheEntity() { Key = key, ReferType = type, Data = data };
                // Replaced in one step, so a reader never finds the key missing; a missing key
                // throws.
                if (!_data[type].ContainsKey(key))
                {
                    throw new MitaroException("update cache data error, type:" + type.Name + ", Key:" + cache.Key);
                };
                _data[type][key] = cache;
            }
            else
            {
                throw new MitaroException("cache set error, type:" + type.Name);
            }
        }

        /// <summary>
        /// Removing a key that isn't cached throws, as does a type with no store.
        /// </summary>
        public void Remove(object data)
        {
            var type = data.GetType();
            if (_data.ContainsKey(type))
            {
                var key = GetKeyValue(_cacheConfig.GetTypeSet(type), data);
                if (!_data[type].TryRemove(key, out _))
                {
                    throw new MitaroException("Sync cache data error, Type:" + type.Name + ", Key:" + key);
                }
            }
            else
            {
                throw new MitaroException(" cache set error, type:" + type.Name);
            }
        }

        /// <summary>
        /// Returns the cached row mapped to T by MapFrom, or null when the key is absent. A type
        /// with no store throws KeyNotFoundException from the indexer.
        /// </summary>
        public T? Get<T>(string key) where T : class
        {
            if (_data[typeof(T)].TryGetValue(key, out var cache))
            {
                return cache.Data.MapFrom<T>();
            }
            return default;
        }

        /// <summary>
        /// The property name comes from the lambda through TypeFunc.GetName, so x =&gt; x.Price
        /// reads Price from the cached row.
        /// </summary>
        public object? GetValue<T>(string key, Expression<Func<T, object>> property) where T : class
        {
            if (_data[typeof(T)].TryGetValue(key, out var cache))
            {
                return cache.Data.GetValue(TypeFunc.GetName(property));
            }
            return null;
        }

        /// <summary>
        /// A missing key gives null. Convert.ToInt32 rounds a decimal or double to the nearest even
        /// integer, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public int? GetInt<T>(string key, Expression<Func<T, object>> property) where T : class
        {
            var result = GetValue(key, property);
            // Any numeric type is converted to an int.
            return result == null ? null : Convert.ToInt32(result);
        }

        public decimal? GetDecimal<T>(string key, Expression<Func<T, object>> property) where T : class
        {
            var result = GetValue(key, property);
            return result == null ? null : Convert.ToDecimal(result);
        }

        /// <summary>
        /// A missing key or a null value gives an empty string, never null.
        /// </summary>
        public string GetString<T>(string key, Expression<Func<T, object>> property) where T : class
        {
            var result = GetValue(key, property);
            return result == null ? string.Empty : result.ToString();
        }

        /// <summary>
        /// Returns null, not an empty list, when T has no store, while a store with no rows gives
        /// an empty list. The order follows the dictionary's enumeration, not the load order.
        /// </summary>
        public List<T>? GetList<T>() where T : class
        {
            var type = typeof(T);
            if (!_data.IsEmpty && _data.ContainsKey(type))
            {
                List<T> list = new List<T>();
                foreach (var item in _data[type].Values)
                {
                    list.Add(item.Data.MapFrom<T>());
                }
                return list;
            }
            return null;
        }
    }
}
