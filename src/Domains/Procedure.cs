/*
 * Describes a stored procedure by id and name; the constructor creates an empty parameter list, so
 * Parameters is non-null until reassigned.
 */
using System.Collections.Generic;

namespace TorvaLin.Sql.Domains
{
    /// <summary>
    /// 存储过程
    /// </summary>
    internal class Procedure
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public Procedure()
        {
            Parameters = new List<ProcedureParameter>();
        }

        public int KeyId { get; set; }
        public string Name { get; set; }

        public List<ProcedureParameter> Parameters { get; set; }
    }
}
