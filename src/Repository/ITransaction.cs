/*
 * Disposable transaction handle returned by BeginTransaction, exposing Commit.
 */
namespace TorvaLin.Sql.Repository
{
    public interface ITransaction : IDisposable
    {
        void Commit();
    }
}
