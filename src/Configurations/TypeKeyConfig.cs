/*
 * Keeps the primary key column names of each table for one context, under lower-cased type names.
 * Keys can be set by hand through AddKey or read from table metadata by LoadKeys. LoadKeys then
 * copies every list into string arrays, which are what GetKey returns. AddKey entries therefore
 * only reach GetKey after a later LoadKeys call. A type with no keys, or an empty key array, gets
 * the global keys instead.
 */
using TorvaLin.Sql.Domains;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace TorvaLin.Sql.Configurations
{
    /// <summary>
    /// 类型的主键配置
    /// </summary>
    internal class TypeKeyConfig
    {
        private string _contextKey;
        /// <summary>
        /// 数据库上下文Key
        /// </summary>
        public string ContextKey
        {
            get { return _contextKey; }
        }
        /// <summary>
        /// 类型对象的主键，Key：类名，集合为主键集
        /// </summary>
        private readonly ConcurrentDictionary<string, List<string>> _typeKeys = new();
        /// <summary>
        /// 类型对象的主键，Key：类名，集合为主键集
        /// </summary>
        private readonly ConcurrentDictionary<string, string[]> _keys = new();
        public TypeKeyConfig(string contextKey)
        {
            _contextKey = contextKey;
            // Until SetGlobal is called the fallback is an empty array, so GetKey never returns
            // null from the fallback path.
            _globalKeys = Array.Empty<string>();
        }
        private string[] _globalKeys;
        public void SetGlobal(string[] keys)
        {
            _globalKeys = keys;
        }
        /// <summary>
        /// 设置主键
        /// </summary>
        public void AddKey(string type, string keyName)
        {
            // Type names are lower-cased here and in GetKey and LoadKeys, so "Order" and "order"
            // share one entry.
            type = type.ToLower();
            if (_typeKeys.ContainsKey(type))
            {
                // A key name that is already present is skipped; this comparison is
                // case-sensitive, so "Id" and "id" both get stored.
                if (!_typeKeys[type].Any(x => x.Equals(keyName)))
                {
                    _typeKeys[type].Add(keyName);
                }
            }
            else
            {
                _typeKeys.TryAdd(type, new List<string>() { keyName });
            }
        }
        /// <summary>
        /// 返回类型的主键
        /// </summary>
        internal string[] GetKey(Type type)
        {
            string key = type.Name.ToLower();
            // Falls back to the global keys when the type has no array or an empty one, e.g. a
            // table without primary columns.
            if (!_keys.ContainsKey(key) || _keys[key].Length == 0)
            {
                return _globalKeys;
            }
            return _keys[key];
        }
        /// <summary>
        /// 加载主键
        /// </summary>
        internal void LoadKeys(List<TableInfo> tables)
        {
            // Tables already configured through AddKey are skipped, so hand-set keys win over the
            // primary columns in the metadata.
            var rTables = tables.Where(t => !_typeKeys.ContainsKey(t.Name.ToLower()));
            foreach (var table in rTables)
            {
                string key = table.Name.ToLower();
                // Each new table gets a list even if it has no primary columns; its array is then
                // empty, and GetKey falls back to the global keys.
                _typeKeys.TryAdd(key, new List<string>());
                foreach (var col in table.Columns.Where(k => k.IsPrimary))
                {
                    _typeKeys[key].Add(col.Name);
                }
            }
            foreach (var key in _typeKeys)
            {
                string[] v = new string[key.Value.Count];
                for (int i = 0; i < key.Value.Count; i++)
                {
                    v[i] = key.Value[i];
                }
                // TryAdd leaves an existing array in place, so a later LoadKeys call does not
                // change the keys of a type that was already copied.
                _keys.TryAdd(key.Key, v);
            }
        }
    }
}
