/*
 * Collects FilterProperty entries in the order added; Filters returns the same list instance, so
 * changes made through it affect the collection.
 */
using System.Collections.Generic;

namespace TorvaLin.Sql.Domains
{
    internal class QueryFilters
    {
        private readonly List<FilterProperty> filters;

        public QueryFilters()
        {
            this.filters = new List<FilterProperty>();
        }

        internal void Add(FilterProperty filter)
        {
            this.filters.Add(filter);
        }

        public List<FilterProperty> Filters => this.filters;
    }
}
