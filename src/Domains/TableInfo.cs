/*
 * Describes a table by object id, name and comment plus its ColumnInfo list, which the constructor
 * creates empty so Columns starts non-null.
 */
using System.Collections.Generic;

namespace TorvaLin.Sql.Domains
{
    /// <summary>
    /// 表数据类型
    /// </summary>
    internal class TableInfo
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public TableInfo()
        {
            Columns = new System.Collections.Generic.List<ColumnInfo>();
        }

        public int ObjectId { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }

        public List<ColumnInfo> Columns { get; set; }
    }
}
