using TorvaLin.Sql.Domains;
using System;

namespace TorvaLin.Sql.Caches
{
    /// <summary>
    /// 缓存实体
    /// </summary>
    internal class CacheEntity
    {
        /// <summary>
        /// 主键
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 缓存数据Key
        /// </summary>
        public Type ReferType { get; set; }
        /// <summary>
        /// 数据
        /// </summary>
        public object Data { get; set; }
    }
}
