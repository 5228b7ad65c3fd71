/*
 * Holds an in-memory copy of configured tables for one context, keyed first by entity type and
 * then by a string built from each row's key property values. Init must run before use: it
 * generates a runtime type for every configured TypeSet, creates an empty per-type dictionary,
 * then selects each set's configured columns and fills the dictionary. Add, Update and Remove keep
 * the cache in step with writes and throw when a key is duplicated or missing, while the getters
 * map stored rows back into T through EmitFunc. Every lookup builds or expects keys in
 * GetKeyValue's format.
 */
using TorvaLin.Sql.Caches;
using TorvaLin.Sql.Configurations;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Functions;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace TorvaLin.Sql.DataAccess.MySQL
{
    internal class DataCache : IMitaroCache
    {
        private string _contextKey;
        private CacheConfig _cacheConfig;
        public string ContextKey
        {
            get { return _contextKey; }
        }

        /// <summary>
        /// Outer key is the entity type (ReferType); inner key is the joined key string from
        /// GetKeyValue.
        /// </summary>
        private readonly ConcurrentDictionary<Type, ConcurrentDictionary<string, CacheEntity>> _data = new ConcurrentDictionary<Type, ConcurrentDictionary<string, CacheEntity>>();

        public DataCache(string contextKey, CacheConfig cacheConfig)
        {
            _contextKey = contextKey;
            _cacheConfig = cacheConfig;
            // The config must belong to the same context, otherwise construction fails.
            if (!_contextKey.Equals(_cacheConfig.ContextKey))
            {
                throw new MitaroException("data cache context key error!");
            }
        }

        /// <summary>
        /// Types are created first because GetData loads rows as each set's generated CacheType.
        /// </summary>
        public void Init(IDataQuery dataQuery, DataBaseType dataBaseType)
        {
            this.InitType(dataBaseType);
            foreach (var t in _cacheConfig.GetAllSet())
            {
                // Loading stops at the first set whose InitData returns false; a failed insert
                // throws from InitData instead.
                if (!this.InitData(t.Value, this.GetData(dataQuery, t.Value)))
                {
                    return;
                }
            }
        }

        private void InitType(DataBaseType dataBaseType)
        {
            foreach (var t in _cacheConfig.GetAllSet())
            {
                // The generated type carries only the set's configured properties and is stored
                // back on the TypeSet for GetData to use.
                t.Value.CacheType = TypeContainer.Instance.CreateType(t.Key, t.Value.Propertys, dataBaseType, _contextKey);
                _data.TryAdd(t.Value.ReferType, new ConcurrentDictionary<string, CacheEntity>());
            }
        }

        private object GetData(IDataQuery dataQuery, TypeSet typeSet)
        {
            // Selects only the configured properties from the table named after ReferType, adding
            // the Filter text as a WHERE clause when it is set.
            var sql = string.IsNullOrEmpty(typeSet.Filter) 
                ? $"Select {TypeFunc.GetArray(typeSet.Propertys, ",")} From {typeSet.ReferType.Name}" 
                : $"Select {TypeFunc.GetArray(typeSet.Propertys, ",")} From {typeSet.ReferType.Name} Where {typeSet.Filter}";
            return dataQuery.GetList(typeSet.CacheType, sql);
        }

        private bool InitData(TypeSet typeSet, object dataRows)
        {
            bool bl = true;
            // A null result counts as zero rows, and zero rows still returns true.
            var count = dataRows != null ? EmitFunc.GetCount(dataRows) : 0;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    var t = EmitFunc.GetItem(dataRows, i);
                    string tKey = GetKeyValue(typeSet, t);
                    var info = new CacheEntity()
                    {
                        Data = t,
                        Key = tKey,
                        ReferType = typeSet.ReferType
                    };
                    // Two rows with the same key string make TryAdd fail and abort the load with
                    // an exception.
                    bl = _data[typeSet.ReferType].TryAdd(info.Key, info);
                    if (!bl)
                    {
                        throw new MitaroException("init cache data error, Type:" + typeSet.ReferType.Name);
                    }
                }
            }
            return bl;
        }

        private string GetKeyValue(TypeSet typeSet, object data)
        {
            var sb = new StringBuilder();
            // Key values are joined in name order with "|"; for example keys A=1 and B=23 give
            // "1|23", and A=12 and B=3 give "12|3".
            int i = 0;
            foreach (var key in typeSet.Keys.OrderBy(k => k))
            {
                sb.AppendFormat("{0}{1}", i > 0 ? "|" : "", EmitFunc.GetValue(data, key));
                i++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Creates the per-type dictionary for a type not seen yet, then adds the entry; an
        /// existing key throws.
        /// </summary>
        public void Add(object data)
        {
            var type = data.GetType();
            if (!_data.ContainsKey(type))
            {
                _data.TryAdd(type, new ConcurrentDictionary<string, CacheEntity>());
            }
            var info = new CacheEntity()
            {
                Key = GetKeyValue(_cacheConfig.GetTypeSet(type), data),
                ReferType = type,
                Data = data,
            };
            if (!_data[type].TryAdd(info.Key, info))
            {
                throw new MitaroException("add cache data error, type:" + type.Name + ", key:" + info.Key);
            }
        }

        public void Update(object data)
        {
            var type = data.GetType();
            if (_data.ContainsKey(type))
            {
                string key = GetKeyValue(_cacheConfig.GetTypeSet(type), data);
                var info = new CacheEntity()
                {
                    Key = key,
                    ReferType = type,
                    Data = data,
                };
                // The entry is replaced in one step, so readers never miss the key; updating a
                // missing key throws.
                if (!_data[type].ContainsKey(key))
                {
                    throw new MitaroException("update cache data error, type:" + type.Name + ", key:" + info.Key);
                }
                _data[type][key] = info;
            }
            else
            {
                // A type with no dictionary, never registered by Init or Add, throws.
                throw new MitaroException("cache set error, type:" + type.Name);
            }
        }

        public void Remove(object data)
        {
            var type = data.GetType();
            if (_data.ContainsKey(type))
            {
                string key = GetKeyValue(_cacheConfig.GetTypeSet(type), data);
                // Removing a key that is not cached throws instead of being ignored.
                if (!_data[type].TryRemove(key, out var info))
                {
                    throw new MitaroException("sync cache data error, type:" + type.Name + ", key:" + key);
                }
            }
            else
            {
                throw new MitaroException("cache set error, type:" + type.Name);
            }
        }

        /// <summary>
        /// Looks up by a key string in GetKeyValue's format, e.g. "1|23" for a two-key type; a
        /// missing key gives null, while a T with no dictionary makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public T Get<T>(string key) where T : class
        {
            if (_data[typeof(T)].TryGetValue(key, out CacheEntity info))
            {
                return EmitFunc.MapFrom<T>(info.Data);
            }
            return null;
        }

        /// <summary>
        /// The property name is taken from the expression by TypeFunc.GetName and read from the
        /// stored object, which for Init-loaded rows is the generated cache type rather than T.
        /// </summary>
        public object GetValue<T>(string key, Expression<Func<T, object>> property) where T : class
        {
            if (_data[typeof(T)].TryGetValue(key, out CacheEntity info))
            {
                var value = EmitFunc.GetValue(info.Data, TypeFunc.GetName<T>(property));
                return value;
            }
            return null;
        }

        public int? GetInt<T>(string key, Expression<Func<T, object>> property) where T : class
        {
            var obj = this.GetValue(key, property);
            // Any numeric type is converted, so a long or short value is read as an int.
            return obj != null ? Convert.ToInt32(obj) : null;
        }

        public decimal? GetDecimal<T>(string key, Expression<Func<T, object>> property) where T : class
        {
            var obj = this.GetValue(key, property);
            // A missing key or null value yields null; any other value goes through
            // Convert.ToDecimal.
            return obj != null ? Convert.ToDecimal(obj) : null;
        }

        public string GetString<T>(string key, Expression<Func<T, object>> property) where T : class
        {
            // A missing key and a null value both give null.
            return this.GetValue(key, property)?.ToString();
        }

        /// <summary>
        /// Returns null rather than an empty list when T has no dictionary; each stored row is
        /// mapped into T by EmitFunc.MapFrom.
        /// </summary>
        public List<T> GetList<T>() where T : class
        {
            var type = typeof(T);
            if (!_data.IsEmpty && _data.ContainsKey(type))
            {
                var list = new List<T>();
                foreach (var t in _data[type].Values)
                {
                    list.Add(EmitFunc.MapFrom<T>(t.Data));
                }
                return list;
            }
            return null;
        }
    }
}
