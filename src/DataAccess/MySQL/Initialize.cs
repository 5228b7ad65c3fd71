/*
 * Wires up the MySQL back end. It loads the schema, loads type keys from the tables it found, and
 * primes the cache with the query object when caching is allowed. It then passes a new context,
 * built from the query, access and statement objects, back through the out parameter.
 */
using TorvaLin.Sql.Configurations;
using TorvaLin.Sql.Caches;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Repository;

namespace TorvaLin.Sql.DataAccess.MySQL
{
    internal class Initialize : InitBase
    {
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="schemaInfo"></param>
        /// <param name="filterConfig"></param>
        /// <param name="typeKeyConfig"></param>
        /// <param name="cacheConfig"></param>
        /// <param name="dataCache"></param>
        /// <param name="mitaroContext"></param>
        public override void Initalize(string connection, ISchemaInfo schemaInfo, FilterConfig filterConfig, TypeKeyConfig typeKeyConfig, CacheConfig cacheConfig, IMitaroCache dataCache, out IMitaroContext mitaroContext)
        {
            IDataQuery dataQuery = new DataQuery(connection);
            ISqlStatement sqlStatement = new SqlStatement(filterConfig, typeKeyConfig);
            // Must run before LoadKeys, because GetTables returns an empty list until Init has
            // loaded the tables.
            schemaInfo.Init(connection, sqlStatement);
            typeKeyConfig.LoadKeys(schemaInfo.GetTables());
            IDataAccess dataAccess = new DataAccess(connection, schemaInfo);
            if (cacheConfig.AllowCache)
            {
                dataCache.Init(dataQuery, DataBaseType.Oracle);
            }
            mitaroContext = new MitaroContext(dataQuery, dataAccess, sqlStatement);
        }

    }
}
