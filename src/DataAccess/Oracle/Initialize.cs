/*
 * Connects the Oracle query, statement and access parts to one connection string, then returns
 * them as a context. schemaInfo.Init must run before LoadKeys, which reads key columns from the
 * loaded tables. The cache is filled only when AllowCache is set, using this same DataQuery.
 */
using TorvaLin.Sql.Caches;
using TorvaLin.Sql.Configurations;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Repository;

namespace TorvaLin.Sql.DataAccess.Oracle {
	internal class Initialize: InitBase {

		public override void Initalize(string connection, ISchemaInfo schemaInfo, FilterConfig filterConfig, 
			TypeKeyConfig typeKeyConfig, CacheConfig cacheConfig, IMitaroCache dataCache,out IMitaroContext mitaroContext) {
			IDataQuery dataQuery = new DataQuery(connection);
			ISqlStatement sqlStatement = new SqlStatement(filterConfig, typeKeyConfig);
			schemaInfo.Init(connection, sqlStatement);
			typeKeyConfig.LoadKeys(schemaInfo.GetTables());
			IDataAccess dataAccess = new DataAccess(connection, schemaInfo);
			if (cacheConfig.AllowCache) {
				dataCache.Init(dataQuery, DataBaseType.Oracle);
			}
			mitaroContext = new MitaroContext(dataQuery, dataAccess, sqlStatement);
		}
	}
}
