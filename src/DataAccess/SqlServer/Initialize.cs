/*
 * Wires up the SQL Server data layer: builds the query, statement and access objects, loads the
 * schema, and hands the objects back bundled in the out context. The schema has to be loaded
 * before keys are read from its tables.
 */
using TorvaLin.Sql.Caches;
using TorvaLin.Sql.Configurations;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Repository;

namespace TorvaLin.Sql.DataAccess.SqlServer
{
    internal class Initialize : InitBase
    {
        public override void Initalize(string connection, ISchemaInfo schemaInfo, FilterConfig filterConfig, TypeKeyConfig typeKeyConfig, CacheConfig cacheConfig, IMitaroCache dataCache, out IMitaroContext mitaroContext)
        {
            IDataQuery dataQuery = new DataQuery(connection);
            ISqlStatement sqlStatement = new SqlStatement(filterConfig, typeKeyConfig, schemaInfo);
            schemaInfo.Init(connection, sqlStatement);
            typeKeyConfig.LoadKeys(schemaInfo.GetTables());
            IDataAccess dataAccess = new DataAccess(connection, schemaInfo);
            if (cacheConfig.AllowCache)
            {
                // The cache receives the same query object, and only when caching is allowed.
                dataCache.Init(dataQuery, DataBaseType.SqlServer);
            }
            mitaroContext = new MitaroContext(dataQuery, dataAccess, sqlStatement);
        }
    }
}
