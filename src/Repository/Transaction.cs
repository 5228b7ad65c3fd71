/*
 * Ties a context's writes to a TransactionScope. Commit flushes the queued writes inside the scope
 * and then completes it. Dispose ends the scope, which rolls back unless Complete ran, and then
 * clears the context's queue.
 */
using System.Transactions;

namespace TorvaLin.Sql.Repository
{
    public class Transaction : ITransaction, IDisposable
    {
        /// <summary>
        /// constructor
        /// </summary>
        public Transaction(MitaroContext unitOfWork)
        {
            _unitOfWork = unitOfWork;
            // Required joins any ambient transaction, and the scope times out after ten minutes.
            _transactionScope = new TransactionScope(TransactionScopeOption.Required, new TimeSpan(0, 10, 0));
        }

        /// <summary>
        /// 工作单元
        /// </summary>
        public IMitaroContext _unitOfWork
        {
            get;
            private set;
        }

        /// <summary>
        /// 事务
        /// </summary>
        public TransactionScope _transactionScope { 
            get;
            private set;
        }

        /// <summary>
        /// Commit
        /// </summary>
        public void Commit()
        {

            _unitOfWork.Flush();

            _transactionScope.Complete();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            _transactionScope?.Dispose();

            _unitOfWork.Dispose();
        }
    }
}
