/*
 * Describes one stored procedure parameter: name, type text, length, output and nullable flags,
 * and its position in the call.
 */
namespace TorvaLin.Sql.Domains
{
    /// <summary>
    /// 存储过程参数
    /// </summary>
    internal class ProcedureParameter
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public int Length { get; set; }
        public bool IsOutput { get; set; }
        public bool IsNullable { get; set; }
        //参数的位置索引
        public int OrderIndex { get; set; }
    }
}
