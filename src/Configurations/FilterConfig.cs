/*
 * Keeps named data filters for one context and hands them out as a QueryFilters collection.
 * SqlStatement turns these filters into "Name=Value" conditions on its select statements.
 */
using TorvaLin.Sql.Domains;
using System;
using System.Collections.Concurrent;

namespace TorvaLin.Sql.Configurations
{
    /// <summary>
    /// 过滤器配置
    /// </summary>
    internal class FilterConfig
    {
        private string _contextKey;
        /// <summary>
        /// 所属上下文数据Key
        /// </summary>
        public string ContextKey
        {
            get { return _contextKey; }
        }
        /// <summary>
        /// 数据过滤器，条件将添加至Where语句
        /// </summary>
        private readonly ConcurrentDictionary<string, FilterProperty> _filters = new();
        public FilterConfig(string contextKey)
        {
            _contextKey = contextKey;
        }

        public void AddFilter(string name, string value, Type type)
        {
            // Filters are keyed by name and TryAdd keeps the first one, so adding a name that
            // already exists changes nothing.
            _filters.TryAdd(name, new FilterProperty(name, value, type));
        }

        public QueryFilters GetFilters()
        {
            QueryFilters result = new();
            if (!_filters.IsEmpty)
            {
                foreach (var filter in _filters)
                {
                    // Each filter is rebuilt as a new FilterProperty into a fresh QueryFilters on
                    // every call; an empty dictionary yields an empty collection.
                    result.Add(new FilterProperty(filter.Value.Name, filter.Value.Value, filter.Value.ValueType));
                }
            }
            return result;
        }

    }
}
