/*
 * Abstract setup step: each database flavour turns the connection string, schema info, configs and
 * cache into a context, handed back through out.
 */
using TorvaLin.Sql.Caches;
using TorvaLin.Sql.Configurations;
using TorvaLin.Sql.DataAccess;
using TorvaLin.Sql.Repository;

namespace TorvaLin.Sql
{
    internal abstract class InitBase
    {
        public abstract void Initalize(string connection, 
            ISchemaInfo schemaInfo, FilterConfig filterConfig, TypeKeyConfig typeKeyConfig, CacheConfig cacheConfig,
            IMitaroCache dataCache, out IMitaroContext mitaroContext);
    }
}
