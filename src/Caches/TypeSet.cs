/*
 * Bundles the entity type, its cache type, cached property names, key names and rendered filter
 * text.
 */
using System;

namespace TorvaLin.Sql.Caches
{
    internal class TypeSet
    {
        public Type ReferType { get; set; }
        public Type? CacheType { get; set; }
        public string[] Propertys { get; set; }
        public string[] Keys { get; set; }
        public string? Filter { get; set; }
    }
}
