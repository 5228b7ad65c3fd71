/*
 * Change kinds passed to CreateMitaroEntity alongside the data.
 */
namespace TorvaLin.Sql.Domains
{
    internal enum Actions
    {
        Add,
        Update,
        //用于单个对象的属性更新
        UpdateWithSql,
        Delete,
        //用于条件删除
        DeleteWithSql,
    }
}
