/*
 * Mitaro is the setup entry point. The constructor picks a cache, schema reader and initializer
 * for the chosen database type, and creates cache, filter and key settings that share one
 * generated context key. The configuration methods only change those settings objects. Init hands
 * those same objects, the connection string and the cache to the initializer, which builds the
 * context.
 */
using TorvaLin.Sql.Caches;
using TorvaLin.Sql.Configurations;
using TorvaLin.Sql.DataAccess;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Repository;

namespace TorvaLin.Sql
{
    public class Mitaro:IMitaro
    {
        readonly string _contextKey;
        readonly DataBaseType _dataBaseType;
        readonly string _connectionString;
        readonly InitBase _initialize;
        readonly ISchemaInfo _schemaInfo;
        readonly CacheConfig _cacheConfig;
        readonly FilterConfig _filterConfig;
        readonly TypeKeyConfig _typeKeyConfig;
        readonly IMitaroCache _cache;

        public string GetKey()
        {
            // The key is CKey, then the first six hex digits of a new dashless GUID, then the
            // current millisecond padded to three digits; e.g. 3f9a1c and millisecond 7 give
            // CKey3f9a1c007.
            return "CKey" + Guid.NewGuid().ToString().Replace("-", "")[..6] + DateTime.Now.Millisecond.ToString().PadLeft(3, '0');
        }

        public Mitaro(DataBaseType dataBaseType,string connectionString)
        {
            _dataBaseType = dataBaseType;
            _connectionString = connectionString;

            // Generated once, so the three settings objects and the cache all receive the same
            // key.
            _contextKey = GetKey();
            _cacheConfig = new CacheConfig(_contextKey);
            _filterConfig = new FilterConfig(_contextKey);
            _typeKeyConfig = new TypeKeyConfig(_contextKey);

            //数据缓存注入
            if (_dataBaseType == DataBaseType.SqlServer)
            {
                // SQL Server uses the shared Caches.DataCache, while Oracle and MySQL get their
                // own DataCache types.
                _cache = new Caches.DataCache(_contextKey, _cacheConfig);
                _schemaInfo = new DataAccess.SqlServer.SchemaInfo();
                _initialize = new DataAccess.SqlServer.Initialize();
            }
            else if (_dataBaseType == DataBaseType.Oracle)
            {
                _cache = new DataAccess.Oracle.DataCache(_contextKey, _cacheConfig);
                _schemaInfo = new DataAccess.Oracle.SchemaInfo();
                _initialize = new DataAccess.Oracle.Initialize();
            }
            else if (_dataBaseType == DataBaseType.MySQL)
            {
                _cache = new DataAccess.MySQL.DataCache(_contextKey, _cacheConfig);
                _schemaInfo = new DataAccess.MySQL.SchemaInfo();
                _initialize = new DataAccess.MySQL.Initialize();
            }
            else
            {
                // Any other database type throws, so no instance exists with its collaborators
                // unset.
                throw new MitaroException("database init false! dbtype error!");
            }
        }

        void IMitaro.SetGlobalKey(string[] key)
        {
             _typeKeyConfig.SetGlobal(key);
        }

        void IMitaro.AddKey<T>(KeySet<T> keySet)
        {
            Type type = typeof(T); 
               
            // Each key is stored under the entity's short type name, not its full name.
            foreach (string k in keySet.GetKeys)
            {
                _typeKeyConfig.AddKey(type.Name, k);
            }
        }

        void IMitaro.SetCache(bool isCache)
        {
            // Passing false changes nothing; nothing here turns caching off once it is allowed.
            if (isCache)
            {
                _cacheConfig.SetAllowCache();
            }
        }

        void IMitaro.AddCache<T>(CacheSet<T> cacheSet)
        {
            _cacheConfig.AddCache<T>(cacheSet, _dataBaseType);
        }

        void IMitaro.AddFilter(string propertyName,string propertyValue, Type valueType)
        {
           _filterConfig.AddFilter(propertyName, propertyValue, valueType);
        }

        void IMitaro.ToEntity(string fullNamespace,string fileFullPath, bool fileOverwrite)
        {
            _schemaInfo.ToEntity(fullNamespace, fileFullPath, fileOverwrite);
        }

        void IMitaro.ToEntity(string fullNamespace, string fileFullPath, string[] tables, bool fileOverwrite)
        {
            _schemaInfo.ToEntity(fullNamespace, fileFullPath, tables, fileOverwrite);
        }

        void IMitaro.Init(out IMitaroContext mitaroContext, out IMitaroCache mitaroCache)
        {
            _initialize.Initalize(_connectionString, _schemaInfo, _filterConfig, _typeKeyConfig,  
                _cacheConfig, _cache, out mitaroContext);
            // The caller receives the same cache instance the initializer was given.
            mitaroCache = _cache;
        }
    }
}
