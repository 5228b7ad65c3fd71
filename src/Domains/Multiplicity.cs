namespace TorvaLin.Sql.Domains
{
    /// <summary>
    /// 查询复算工具类
    /// </summary>
    public class Multiplicity
    {
        /// <summary>
        /// 字段名
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// 字段值
        /// </summary>
        public object FieldValue { get; set; }

        /// <summary>
        /// 复算数值
        /// </summary>
        public long Count { get; set; }
    }
}
