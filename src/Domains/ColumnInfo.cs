/*
 * Holds one table column's metadata as plain settable properties with no checks: name, type text,
 * size figures, key and null flags, description, and auto-increment or computed markers.
 */
namespace TorvaLin.Sql.Domains
{
    /// <summary>
    /// 表数据类型
    /// </summary>
    internal class ColumnInfo
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public int Length { get; set; }
        public int Scale { get; set; }
        public int Precision { get; set; }
        public bool IsPrimary { get; set; }
        public bool IsUnique { get; set; }
        public bool IsNullable { get; set; }
        public string Descreption { get; set; }
        public bool IsUnSigned { get; set; }
        public bool IsAutoIncrement { get; set; }

        public bool IsComputed { get; set; }
    }
}
