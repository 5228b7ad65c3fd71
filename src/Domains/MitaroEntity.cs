namespace TorvaLin.Sql.Domains
{
    /// <summary>
    /// 数据操作对象
    /// </summary>
    internal class MitaroEntity
    {
        /// <summary>
        /// 构造函数 数据操作动作与数据对象
        /// </summary>
        /// <param name="data">数据对象</param>
        /// <param name="action">数据动作</param>
        public MitaroEntity(object data, Actions action)
        {
            // The constructor does not set SqlText or Keys, so they stay null until assigned. Data
            // is stored as given, null included.
            this.Action = action;
            this.Data = data;
        }
        /// <summary>
        /// 执行给定实体对象的数据动作
        /// </summary>
        public Actions Action { get; set; }

        /// <summary>
        /// 数据对象
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// SQL语句
        /// </summary>
        public string SqlText { get; set; }

        /// <summary>
        /// 主键数组
        /// </summary>
        public string[] Keys { get; set; }
    }
}
