/*
 * Holds a table name and a column name as two settable strings.
 */
namespace BrileRen.FrameWork.Domains;
internal class ComputedColumn
{
    public string Table
    {
        get;set;
    }

    public string Name
    {
        get;set;
    }
}
