/*
 * Loads configured tables into memory and serves reads and writes against that copy, one
 * key-to-entity map per cached type. Init must run before any read: InitType creates each runtime
 * row type and an empty map, then each table is queried and its rows are stored under keys that
 * GetKeyValue builds. Add, Update and Remove keep the maps in step with later writes. Get and the
 * typed getters look up an entity by that same key string.
 */
using TorvaLin.Sql.Caches;
using TorvaLin.Sql.Configurations;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Functions;

using System.Collections.Concurrent;
using System.Linq.Expressions;

namespace TorvaLin.Sql.DataAccess.Oracle {
	/// <summary>
	/// Keeps one key-to-entity map per cached type; entries are keyed by the key column values of
	/// each row, joined with "|".
	/// </summary>
	internal class DataCache: IMitaroCache {

		private string _contextKey;
		private CacheConfig _cacheConfig;
		
		public string ContextKey { get { return _contextKey; } }
		private readonly ConcurrentDictionary<Type, ConcurrentDictionary<string, CacheEntity>> _data = new ConcurrentDictionary<Type, ConcurrentDictionary<string, CacheEntity>>();

		public DataCache(string contextKey, CacheConfig cacheConfig) {
			_contextKey = contextKey;
			_cacheConfig = cacheConfig;
			// A cache built for one context must not be given another context's configuration; a
			// null contextKey fails here on Equals.
			if (!_contextKey.Equals(_cacheConfig.ContextKey)) {
				throw new MitaroException(" data cache context key error!");
			}
		}

		public void Init(IDataQuery dataQuery, DataBaseType dataBaseType) {
			InitType(dataBaseType);
			// InitType runs over every set first, so that CacheType exists for GetData and every
			// map exists before InitData indexes it.
			foreach (var item in _cacheConfig.GetAllSet()) {
				if (!InitData(item.Value, GetData(dataQuery, item.Value))) {
					return;
				}
			}
		}

		private void InitType(DataBaseType dataBaseType) {
			foreach (var item in _cacheConfig.GetAllSet()) {
				item.Value.CacheType = TypeContainer.Instance.CreateType(item.Key, item.Value.Propertys, dataBaseType, _contextKey);
				// TryAdd keeps an existing map, so a repeated Init adds rows to the maps already
				// filled.
				_data.TryAdd(item.Value.ReferType, new ConcurrentDictionary<string, CacheEntity>());
			}
		}

		private object GetData(IDataQuery dataQuery, TypeSet typeSet) {
			// The column list comes from the set's properties and the table name from ReferType's
			// name; Filter is pasted in verbatim as the WHERE clause.
			var sql = string.IsNullOrEmpty(typeSet.Filter) ? $"Select {TypeFunc.GetArray(typeSet.Propertys, ",")} From {typeSet.ReferType.Name}" :
				$"Select {TypeFunc.GetArray(typeSet.Propertys, ",")} From {typeSet.ReferType.Name} Where {typeSet.Filter}";
			return dataQuery.GetList(typeSet.CacheType, sql);
		}

		private bool InitData(TypeSet typeSet,object dataRows) {
			var result = true;
			// DataQuery.GetList returns null when the query finds no rows, which counts as zero
			// here and leaves the map empty.
			var count = dataRows != null ? EmitFunc.GetCount(dataRows) : 0;
			if (count > 0) {
				for (int i = 0; i < count; i++) {
					var rowValue = EmitFunc.GetItem(dataRows, i);
					var keyValue = GetKeyValue(typeSet, rowValue);
					var cacheEntity = new CacheEntity() { Data = rowValue, Key = keyValue, ReferType = typeSet.ReferType };
					// Two rows with the same key values fail TryAdd, and the whole Init stops with
					// an exception.
					result = _data[typeSet.ReferType].TryAdd(cacheEntity.Key, cacheEntity);
					if (!result) {
						throw new MitaroException("init cache data error, type:" + typeSet.ReferType.Name);
					}
				}
			}
			return result;
		}

		private string GetKeyValue(TypeSet typeSet,object data) {
			var keyValues = new System.Text.StringBuilder();
			// Key names are sorted first, so the key does not depend on the order in config; keys
			// Id=5 and OrgId=12 always give "5|12".
			var keyNames = typeSet.Keys.OrderBy(k => k);
			int index = 0;
			foreach (var k in keyNames) {
				// Values are joined with "|", so keys "1","12" give "1|12" and "11","2" give "11|2".
				keyValues.AppendFormat("{0}{1}", index > 0 ? "|" : "", EmitFunc.GetValue(data, k));
				index++;
			}
			return keyValues.ToString();
		}

		public void Add(object data) {
			var type = data.GetType();
			// A type with no map gets one, so Add can start caching a type that Init never loaded.
			if (!_data.ContainsKey(type)) {
				_data.TryAdd(type, new ConcurrentDictionary<string, CacheEntity>());
			}
			var cacheEntity = new CacheEntity() {
				Key = GetKeyValue(_cacheConfig.GetTypeSet(type), data),
				ReferType = type,
				Data = data,
			};
			// An existing key is never overwritten here; use Update for that.
			if (!_data[type].TryAdd(cacheEntity.Key, cacheEntity)) {
				throw new MitaroException("add cache data error, type:" + type.Name + ", key:" + cacheEntity.Key);
			}
		}

		public void Update(object data) {
			var type = data.GetType();
			// A type with no map throws rather than being cached.
			if (_data.ContainsKey(type)) {
				var key = GetKeyValue(_cacheConfig.GetTypeSet(type), data);
				var cacheEntity = new CacheEntity() {
					Key = key,
					ReferType = type,
					Data = data,
				};
				// The entry is replaced in one step, so a reader never sees it missing; a missing
				// key throws.
				if (!_data[type].ContainsKey(key)) {
					throw new MitaroException("update cache data error, type:" + type.Name + ", Key:" + cacheEntity.Key);
				}
				_data[type][key] = cacheEntity;

			} else {
				throw new MitaroException("cache set error, type:" + type.Name);
			}
		}

		public void Remove(object data) {
			var type = data.GetType();
			if (_data.ContainsKey(type)) {
				var key = GetKeyValue(_cacheConfig.GetTypeSet(type), data);
				// A key that is not cached throws instead of being ignored.
				if (!_data[type].TryRemove(key, out CacheEntity _)) {
					throw new MitaroException("dync cache data error, type:" + type.Name + ", Key:" + key);
				}

			} else {
				throw new MitaroException("cache set error, type:" + type.Name);
			}
		}

		public T? Get<T>(string key) where T : class {
			// The indexer throws KeyNotFoundException for a type that has no map, so T must be a
			// cached type.
			if (_data[typeof(T)].TryGetValue(key, out CacheEntity? cacheEntity)) {
				return EmitFunc.MapFrom<T>(cacheEntity.Data);
			}
			return null;
		}

		public object? GetValue<T>(string key, Expression<Func<T, object>> property) where T : class {
			if (_data[typeof(T)].TryGetValue(key, out CacheEntity? cacheEntity)) {
				// The property name is read from the lambda and looked up on the stored row
				// object.
				return EmitFunc.GetValue(cacheEntity.Data, TypeFunc.GetName(property));
			}
			return null;
		}

		public int? GetInt<T>(string key, Expression<Func<T, object>> property) where T : class {
			var result = GetValue(key, property);
			// Converts any numeric value, like GetDecimal.
			return result != null ? Convert.ToInt32(result) : null;
		}

		public decimal? GetDecimal<T>(string key, Expression<Func<T, object>> property) where T : class {
			var result = GetValue(key, property);
			return result != null ? Convert.ToDecimal(result) : null;
		}

		public string? GetString<T>(string key, Expression<Func<T, object>> property) where T : class {
			var result = GetValue(key, property);
			// A null value stays null; any other value becomes its ToString text.
			return result?.ToString();
		}

		public List<T>? GetList<T>() where T : class {
			var type = typeof(T);
			// A type that has no map gives null, while a mapped type with no entries gives an
			// empty list; the order follows the dictionary, not the table.
			if (!_data.IsEmpty && _data.ContainsKey(type)) {
				var datas = new List<T>();
				foreach (var item in _data[type].Values) {
					datas.Add(EmitFunc.MapFrom<T>(item.Data));
				}
				return datas;
			}
			return null;
		}
	}
}
