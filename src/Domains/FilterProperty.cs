/*
 * Describes one query filter as a property name, its value as text and that value's type, with an
 * IsExist flag that every new instance starts as false.
 */
using System;

namespace TorvaLin.Sql.Domains
{
    public class FilterProperty
    {
        public FilterProperty(string name, string value, Type type)
        {
            this.Name = name;
            this.Value = value;
            this.ValueType = type;
            this.IsExist = false;
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public Type ValueType { get; set; }

        public bool IsExist { get; set; }
    }
}
