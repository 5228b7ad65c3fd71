/*
 * MitaroContext works as a unit of work: Add, Update and Delete only build a MitaroEntity through
 * the SQL statement builder and enqueue it, and nothing is written until Flush hands the queue to
 * the data-access layer's TransCommit. Queries, counts, aggregates, procedures, raw SQL and bulk
 * copies do not use the queue and run at once through the query or data-access object.
 * BeginTransaction wraps Flush in a TransactionScope. Repository<T> forwards every call to an
 * IMitaroContext with the entity type fixed to T.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Linq.Expressions;
using System.Transactions;
using TorvaLin.Sql.DataAccess;
using TorvaLin.Sql.Domains;
using TorvaLin.Sql.Expressions;

namespace TorvaLin.Sql.Repository
{
    public class MitaroContext : IMitaroContext, IDisposable
    {
        private readonly IDataQuery _dataQuery;
        private readonly IDataAccess _dataAccess;
        private readonly ISqlStatement _sqlStatement;
        /// <summary>
        /// Holds pending writes in call order; ConcurrentQueue lets several threads enqueue at
        /// once, and Dispose clears whatever Flush has not taken.
        /// </summary>
        private readonly ConcurrentQueue<MitaroEntity> _mitaroInstances = new ();

        /// <summary>
        /// default constructor
        /// </summary>
        public MitaroContext()
        {
        }
        /// <summary>
        /// consturctor
        /// </summary>
        public MitaroContext(IDataQuery query, IDataAccess dataAccess, ISqlStatement sqlStatement)
        {
            _dataQuery = query;
            _dataAccess = dataAccess;
            _sqlStatement = sqlStatement;
        }

        /// <summary>
        /// 添加
        /// </summary>
        public void Add<T>(T entity) where T : class
        {
            // Plain writes pass an empty string as the SQL argument, and only the WithSql actions
            // pass a statement built here. The entity is not written until Flush.
            MitaroEntity mitaroContrainer = _sqlStatement.CreateMitaroEntity(entity,Actions.Add,"");

            _mitaroInstances.Enqueue(mitaroContrainer);
        }

        /// <summary>
        /// 根据实体的主键更新实体信息
        /// </summary>
        public void Update<T>(T entity) where T : class
        {
            // Queued the same way as Add, with the Update action.
            MitaroEntity mitaroContrainer = _sqlStatement.CreateMitaroEntity(entity, Actions.Update, "");

            _mitaroInstances.Enqueue(mitaroContrainer);
        }
        public void Update<T>(T entity, Concern<T> concerns) where T : class
        {
            // Same as Update(entity), but the Concern set is also handed to CreateMitaroEntity.
            MitaroEntity mitaroContrainer = _sqlStatement.CreateMitaroEntity(entity, Actions.Update,concerns,""); 

            _mitaroInstances.Enqueue(mitaroContrainer);
        }

        /// <summary>
        /// 使用sql更新
        /// </summary>
        public void Update<T>(PropertyValues<T> propertyValues, Expression<Func<T, bool>> exp) where T : class
        {
            // Activator.CreateInstance needs a parameterless constructor. The blank entity
            // receives the new values, so the queued item carries them alongside the UPDATE text
            // built from the values and the filter.
            T entity = Activator.CreateInstance<T>();
            Functions.TypeFunc.SetValue(entity, propertyValues.Values);

            MitaroEntity mitaroContrainer = _sqlStatement.CreateMitaroEntity(entity, Actions.UpdateWithSql, _sqlStatement.GetUpdate(propertyValues,exp));
            // Keys is overwritten with the properties taken from propertyValues, replacing
            // whatever CreateMitaroEntity set.
            mitaroContrainer.Keys = propertyValues.GetProperty();

            _mitaroInstances.Enqueue(mitaroContrainer);
        }

        /// <summary>
        /// 删除
        /// </summary>
        public void Delete<T>(T entity) where T : class
        {
            MitaroEntity mitaroContrainer = _sqlStatement.CreateMitaroEntity(entity,Actions.Delete,"");

            _mitaroInstances.Enqueue(mitaroContrainer);
        }

        /// <summary>
        /// 使用sql删除
        /// </summary>
        public void Delete<T>(Expression<Func<T, bool>> exp) where T : class
        {
            // The blank instance carries only the type and default values; the rows affected are
            // chosen by the DELETE text that GetDelete builds from exp.
            T entity = Activator.CreateInstance<T>();

            MitaroEntity mitaroContrainer = _sqlStatement.CreateMitaroEntity(entity,Actions.DeleteWithSql, _sqlStatement.GetDelete(exp));

            _mitaroInstances.Enqueue(mitaroContrainer);
        }

        /// <summary>
        /// 查询单条记录
        /// </summary>
        public T Find<T>(Expression<Func<T, bool>> exp) where T : class
        {
            // Built and run immediately rather than queued, so it does not see writes still
            // waiting for Flush.
            string sql = this._sqlStatement.GetSelect(exp);
            return this._dataQuery.GetEntity<T>(sql);
        }
    
        /// <summary>
        /// 查询List列表
        /// </summary>
        public IList<T> FindList<T>() where T : class
        {
            // Selects every row of T with no filter and no column list.
            string sql = this._sqlStatement.GetSelect<T>();

            return this._dataQuery.GetList<T>(sql);
        }

        /// <summary>
        /// 查询List列表
        /// </summary>
        public IList<T> FindList<T>(Ignore<T> properties) where T : class
        {
               // An Ignore set passes true as the last GetSelect argument and a Concern set passes
               // false; that flag is the only difference between the two overloads.
               string sql = _sqlStatement.GetSelect(properties.Exps,true);

               return _dataQuery.GetList<T>(sql);
        }

        /// <summary>
        /// 查询List列表
        /// </summary>
        public IList<T> FindList<T>(Concern<T> properties) where T : class
        {
            string sql = _sqlStatement.GetSelect(properties.Exps,false);

            return _dataQuery.GetList<T>(sql);
        }

        /// <summary>
        /// 查询List列表
        /// </summary>
        public IList<T> FindList<T>(Expression<Func<T, bool>> exp) where T : class
        {
               string sql = _sqlStatement.GetSelect(exp);

               return _dataQuery.GetList<T>(sql);
        }

        /// <summary>
        /// 查询List列表
        /// </summary>
        public IList<T> FindList<T>(Expression<Func<T, bool>> exp, Ignore<T> properties) where T : class
        {
               // Same flag rule as the overloads without a filter: true for Ignore, false for
               // Concern.
               string sql = _sqlStatement.GetSelect(exp,properties.Exps,true);

               return _dataQuery.GetList<T>(sql);
        }

        /// <summary>
        /// 查询List列表
        /// </summary>
        public IList<T> FindList<T>(Expression<Func<T, bool>> exp, Concern<T> properties) where T : class
        {
               string sql =_sqlStatement.GetSelect(exp,properties.Exps,false);

               return _dataQuery.GetList<T>(sql);
        }

        /// <summary>
        /// 分页查询List列表
        /// </summary>
        public IList<T> FindList<T>(List<Expression<Func<T, bool>>> exp, OrderExp<T> orderExps, int pageIndex, int pageSize, out int recordCount) where T : class
        {
            // The count runs first and decides whether the page is read at all. A null filter list
            // counts all rows of T, and a count of 0 returns an empty list without a second query.
            // For example, 45 matching rows give recordCount 45 and one page query, while 0 rows
            // give recordCount 0 and [].
            recordCount = exp!=null?Count(exp):Count<T>();

            if (recordCount > 0)
            {
                // orderExps shapes only the page query; the count ignores it.
                string sql = _sqlStatement.GetSelect(exp,orderExps, pageIndex, pageSize);

                return _dataQuery.GetList<T>(sql);
            }

            return [];
        }

        /// <summary>
        /// 分页查询List列表
        /// </summary>
        public IList<T> FindList<T>(List<Expression<Func<T, bool>>> exp, OrderExp<T> orderExp, Ignore<T> properties, int pageIndex, int pageSize, out int recordCount) where T : class
        {
            // Same count-then-page flow as above, with the Ignore columns passed and the flag set
            // to true.
            recordCount = exp != null ? Count(exp) : Count<T>();

            if (recordCount > 0)
            {
                 string sql =_sqlStatement.GetSelect(exp,orderExp,pageIndex, pageSize,properties.Exps,true);

                 return _dataQuery.GetList<T>(sql);
            }

            return [];
        }

        /// <summary>
        /// 分页查询List列表
        /// </summary>
        public IList<T> FindList<T>(List<Expression<Func<T, bool>>> exp, OrderExp<T> orderExp, Concern<T> properties, int pageIndex, int pageSize, out int recordCount) where T : class
        {
                 // Same flow again, with the Concern columns passed and the flag set to false.
                 recordCount = exp != null ? Count(exp) : Count<T>();

                 if (recordCount > 0)
                 {
                     string sql = _sqlStatement.GetSelect(exp,orderExp, pageIndex, pageSize,properties.Exps,false);

                     return _dataQuery.GetList< T>(sql);
                 }

            return [];
        }

        /// <summary>
        /// 记录数
        /// </summary>
        public int Count<T>() where T : class
        {
            // Whole-table count for T, which the paged queries use when their filter list is null.
            string sql =_sqlStatement.GetCount<T>();

            return _dataQuery.GetCount(sql);
        }

        /// <summary>
        /// 记录数
        /// </summary>
        public int Count<T>(Expression<Func<T, bool>> exp) where T : class
        {
            string sql = _sqlStatement.GetCount<T>(exp);

            return _dataQuery.GetCount(sql);
        }

        /// <summary>
        /// 记录数
        /// </summary>
        public int Count<T>(List<Expression<Func<T, bool>>> exp) where T : class
        {
            // The paged FindList methods call this overload when their filter list is not null.
            string sql =_sqlStatement.GetCount<T>(exp);

            return _dataQuery.GetCount(sql);
        }

        /// <summary>
        /// 记录数
        /// </summary>
        public int Count(string sql)
        {
            // The statement goes to GetCount as given, without passing through the builder.
            return _dataQuery.GetCount(sql);
        }
        
        /// <summary>
        /// 数值类型列累加,返回为null或0无记录
        /// </summary>
        public decimal? Sum<T>(Expression<Func<T, object>> property) where T : class
        {
            // The property selector names the column to total, and the builder turns it into the
            // SUM statement.
            string sql = _sqlStatement.GetSum(property);

            return _dataQuery.GetSum(sql);
        }
        /// <summary>
        /// 数值类型列累加,返回为null或0无记录
        /// </summary>
        public decimal? Sum<T>(Expression<Func<T, object>> property, Expression<Func<T, bool>> exp) where T : class
        {
            string sql =_sqlStatement.GetSum(property, exp);

            return _dataQuery.GetSum(sql);
        }

        /// <summary>
        /// 数值类型列累加,返回为null或0无记录
        /// </summary>
        public decimal? Sum(string sql)
        {

            return _dataQuery.GetSum(sql);
        }

        /// <summary>
        /// 求最大值
        /// </summary>
        public string Max<T>(Expression<Func<T, object>> property) where T : class
        {

            // The result comes back as a string whatever the column type is.
            string sql = _sqlStatement.GetMax(property);

            return _dataQuery.GetMax(sql);

        }

        /// <summary>
        /// 求最大值
        /// </summary>
        public string Max<T>(Expression<Func<T, object>> property, Expression<Func<T, bool>> exp) where T : class
        {
            string sql =_sqlStatement.GetMax(property, exp);

            return _dataQuery.GetMax(sql);
        }

        /// <summary>
        /// 求最小值
        /// </summary>
        public string Min<T>(Expression<Func<T, object>> property) where T : class
        {

            // The statement comes from GetMin for the selected property.
            string sql = _sqlStatement.GetMin(property);

            return _dataQuery.GetMax(sql);
        }

        /// <summary>
        /// 求最小值
        /// </summary>
        public string Min<T>(Expression<Func<T, object>> property, Expression<Func<T, bool>> exp) where T : class
        {
            string sql =_sqlStatement.GetMin(property, exp);

            return _dataQuery.GetMin(sql);
        }

        /// <summary>
        /// 判断是否存在
        /// </summary>
        public bool Exists<T>(Expression<Func<T, bool>> exp) where T : class
        {
            // Builds an existence check from the filter and returns the query's bool.
            string sql =_sqlStatement.GetExists(exp);

            return _dataQuery.GetExists(sql);
        }

        /// <summary>
        /// 判断是否存在
        /// </summary>
        public bool Exists(string sql)
        {
            return _dataQuery.GetExists(sql);
        }

        /// <summary>
        /// 去重查询
        /// </summary>
        public IList<T> Distinct<T>(Expression<Func<T, object>> property) where T : class
        {

            // Rows of the distinct query are mapped back into instances of T.
            string sql = _sqlStatement.GetDistinct(property);

            return _dataQuery.GetList<T>(sql);
        }

        /// <summary>
        /// 去重查询
        /// </summary>
        public IList<T> Distinct<T>(Expression<Func<T, object>> property, Expression<Func<T, bool>> exp) where T : class
        {
            string sql =_sqlStatement.GetDistinct(property, exp);

            return _dataQuery.GetList<T>(sql);
        }

        /// <summary>
        /// 返回count与字段值
        /// </summary>
        public IList<Multiplicity> Multiplicity<T>(Expression<Func<T, object>> property) where T : class
        {
            // Rows map into Multiplicity objects rather than into T.
            string sql =_sqlStatement.GetMultiplicity(property);

            return _dataQuery.GetList<Multiplicity>(sql);
        }

        /// <summary>
        /// 返回count与字段值
        /// </summary>
        public IList<Multiplicity> Multiplicity<T>(Expression<Func<T, object>> property, Expression<Func<T, bool>> exp) where T : class
        {
            string sql =_sqlStatement.GetMultiplicity(property, exp);

            return _dataQuery.GetList<Multiplicity>(sql);
        }

        /// <summary>
        /// 创建单工作单元事务
        /// </summary>
        public ITransaction BeginTransaction()
        {
            // The TransactionScope starts here, so later Flush calls and immediate queries run
            // inside it until Commit completes it or disposal ends it. Writes queued before this
            // call stay queued and go out with the next Flush, since Flush takes the whole queue.
            return new Transaction(this);
        }

        /// <summary>
        /// 结束事务
        /// </summary>
        public void EndTransaction(ITransaction transaction)
        {
            // A null transaction is ignored. Disposing a Transaction from BeginTransaction ends
            // its scope, rolling back if Commit did not run, and clears this context's queue.
            if(transaction!=null)
            {
                transaction.Dispose();
            }
        }

        /// <summary>
        /// 执行存储过程，参数为null或""
        /// </summary>
        public void ExecProcedure(string name)
        {
            // Runs at once through the data-access object, outside the write queue.
            _dataAccess.ExecProcedure(name);
        }
        /// <summary>
        /// 执行存储过程
        /// </summary>
        public object[] ExecProcedure(string name, object[] parameters, bool hasOut)
        {
            // parameters and hasOut pass through unchanged, and the returned array comes from the
            // data-access layer.
            return _dataAccess.ExecProcedure(name, parameters,hasOut);
        }

        /// <summary>
        /// 执行SQL查询列表
        /// </summary>
        public IList<T> GetRows<T>(string sql) where T : class
        {
            // Raw SQL runs immediately, and its rows are mapped into T.
            return _dataQuery.GetList<T>(sql);
        }

        /// <summary>
        /// 执行SQL查询列表
        /// </summary>
        public DataTable GetRows(string sql) 
        {
            // Returns untyped rows as a DataTable from the raw SQL.
            return _dataQuery.GetRows(sql);
        }

        /// <summary>
        /// 执行无返回非查询语句
        /// 返回受影响行数
        /// </summary>
        public int ExecNonQuery(string sql)
        {
            // Runs immediately, so it is not ordered with queued writes and is not part of a later
            // Flush.
            return _dataAccess.ExecNonQuery(sql);
        }

        /// <summary>
        /// 批量执行无返回非查询语句
        /// 返回受影响行数
        /// </summary>
        public int ExecNonQuery(string[] sqlArray)
        {
            // The whole array goes to the data-access layer in one call.
            return _dataAccess.ExecNonQuery(sqlArray);
        }


        /// <summary>
        /// 批量复制table插入到DB,执行前提表存在
        /// </summary>
        public void SqlBulkCopy<T>(DataTable dt)
        {
            // The target table is the short class name of T; e.g. T = Order writes to table Order.
            _dataAccess.SqlBulkCopy(dt, typeof(T).Name);
        }

        /// <summary>
        /// 批量复制list插入到DB,执行前提表存在
        /// </summary>
        public void SqlBulkCopy<T>(IList<T> dataList) where T : class
        {
            // The list goes through with no table name, so the data-access layer picks the target.
            _dataAccess.SqlBulkCopy(dataList);
        }

        /// <summary>
        /// 批量复制table插入到DB,执行前提表存在
        /// </summary>
        public void SqlBulkCopy<T>(DataTable dt, string tableName)
        {
            // The table name is given explicitly; T plays no part in the call.
            _dataAccess.SqlBulkCopy(dt, tableName);
        }

        /// <summary>
        /// executeTransCommit
        /// </summary>
        public void Flush()
        {
            // TransCommit drains the queue, so writes queued by another thread meanwhile stay
            // queued for the next Flush.
            _dataAccess.TransCommit(_mitaroInstances);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Disposal discards queued writes that Flush has not taken. It leaves the query and
            // data-access objects alone and cannot undo anything already flushed.
            if (_mitaroInstances != null && !_mitaroInstances.IsEmpty)
            {
                _mitaroInstances.Clear();
            }
        }
    }

    /// <summary>
    /// 泛型数据库操作体
    /// </summary>
    public class Repository<T> : IRepository<T> where T : class
    {
        /// <summary>
        /// 工作单元
        /// </summary>
        protected IMitaroContext _unitOfWork { get; private set; }
        /// <summary>
        /// 构造方法
        /// </summary>
        public Repository(IMitaroContext unitOfWork)
        {
            // Every method forwards to this context, so writes from several repositories that
            // share it collect in one queue and go out at its next Flush.
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// 添加记录
        /// </summary>
        public void Add(T entity)
        {
             // Queued only; nothing is written until the context flushes.
             _unitOfWork.Add(entity);
        }

        /// <summary>
        /// 更新记录
        /// </summary>
        public void Update(T entity)
        {
             // Queued as an update in the shared context, with no checks of its own.
             _unitOfWork.Update(entity);
        }

        /// <summary>
        /// 使用sql更新
        /// </summary>
        public void Update(PropertyValues<T> propertyValues, Expression<Func<T, bool>> exp)
        {
             _unitOfWork.Update(propertyValues,exp);
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        public void Delete(T entity)
        {
            _unitOfWork.Delete(entity);
        }

        /// <summary>
        /// 使用sql删除
        /// </summary>
        public void Delete(Expression<Func<T, bool>> exp)
        {
            // Queued as a delete whose rows are chosen by exp when the context flushes.
            _unitOfWork.Delete(exp);
        }
        /// <summary>
        /// 查询单条记录
        /// </summary>
        public T Find(Expression<Func<T, bool>> exp)
        {
            // Runs at once through the context and ignores queued writes.
            return _unitOfWork.Find(exp);
        }

        /// <summary>
        /// 查询List列表
        /// </summary>
        public IList<T> FindList()
        {
            // T fixes the entity type for the context's generic call.
            return _unitOfWork.FindList<T>();
        }

        /// <summary>
        /// 查询List列表
        /// </summary>
        public IList<T> FindList(Ignore<T> properties)
        {
               return _unitOfWork.FindList(properties);
        }
        /// <summary>
        /// 查询List列表
        /// </summary>
        public IList<T> FindList(Concern<T> properties)
        {
               return _unitOfWork.FindList(properties);
        }

        /// <summary>
        /// 查询List列表
        /// </summary>
        public IList<T> FindList(Expression<Func<T, bool>> exp)
        {
               return _unitOfWork.FindList(exp);
        }

        /// <summary>
        /// 查询List列表
        /// </summary>
        public IList<T> FindList(Expression<Func<T, bool>> exp, Ignore<T> properties)
        {
               return _unitOfWork.FindList(exp, properties);
        }

        /// <summary>
        /// 查询List列表
        /// </summary>
        public IList<T> FindList(Expression<Func<T, bool>> exp, Concern<T> properties)
        {
               return _unitOfWork.FindList(exp, properties);
        }

        /// <summary>
        /// 分页查询List列表
        /// </summary>
        public IList<T> FindList(List<Expression<Func<T, bool>>> exp, OrderExp<T> orderExp, int pageIndex, int pageSize, out int recordCount )
        {
             // recordCount comes straight from the context's count-then-page call.
             return _unitOfWork.FindList(exp,orderExp, pageIndex, pageSize, out recordCount);
        }
        /// <summary>
        /// 分页查询List列表
        /// </summary>
        public IList<T> FindList(List<Expression<Func<T, bool>>> exp,OrderExp<T> orderExp, Ignore<T> properties, int pageIndex, int pageSize, out int recordCount)
        {
             return _unitOfWork.FindList(exp, orderExp, properties, pageIndex, pageSize, out recordCount);
        }

        /// <summary>
        /// 分页查询List列表
        /// </summary>
        public IList<T> FindList(List<Expression<Func<T, bool>>> exp, OrderExp<T> orderExp, Concern<T> properties, int pageIndex, int pageSize, out int recordCount)
        {
            return _unitOfWork.FindList(exp, orderExp, properties, pageIndex, pageSize, out recordCount);
        }

        /// <summary>
        /// 记录数
        /// </summary>
        public int Count()
        {
            return _unitOfWork.Count<T>();
        }

        /// <summary>
        /// 记录数
        /// </summary>
        public int Count(Expression<Func<T, bool>> exp)
        {
            // The count runs immediately, as every read here does.
            return _unitOfWork.Count(exp);
        }

        /// <summary>
        /// 数值类型列累加,返回为null或0无记录
        /// </summary>
        public decimal? Sum(Expression<Func<T, object>> property)
        {
            return _unitOfWork.Sum(property);
        }

        /// <summary>
        /// 数值类型列累加,返回为null或0无记录
        /// </summary>
        public decimal? Sum(Expression<Func<T, object>> property, Expression<Func<T, bool>> exp)
        {
            return _unitOfWork.Sum(property, exp);
        }

        /// <summary>
        /// 求最大值
        /// </summary>
        public string Max(Expression<Func<T, object>> property)
        {
            return _unitOfWork.Max(property);
        }
        /// <summary>
        /// 求最大值
        /// </summary>
        public string Max(Expression<Func<T, object>> property, Expression<Func<T, bool>> exp)
        {
            return _unitOfWork.Max(property, exp);
        }
        /// <summary>
        /// 求最小值
        /// </summary>
        public string Min(Expression<Func<T, object>> property)
        {
            // Forwards to the context's Min with the same property selector.
            return _unitOfWork.Min(property);
        }
        /// <summary>
        /// 求最小值
        /// </summary>
        public string Min(Expression<Func<T, object>> property, Expression<Func<T, bool>> exp)
        {
            return _unitOfWork.Min(property, exp);
        }

        /// <summary>
        /// 判断是否存在
        /// </summary>
        public bool Exists(Expression<Func<T, bool>> exp)
        {
            // Returns the context's existence check unchanged.
            return _unitOfWork.Exists(exp);
        }

        /// <summary>
        /// 去重查询
        /// </summary>
        public IList<T> Distinct(Expression<Func<T, object>> property)
        {
            return _unitOfWork.Distinct(property);
        }

        /// <summary>
        /// 去重查询
        /// </summary>
        public IList<T> Distinct(Expression<Func<T, object>> property, Expression<Func<T, bool>> exp)
        {
            return _unitOfWork.Distinct(property, exp);
        }

        /// <summary>
        /// 返回count与字段值
        /// </summary>
        public IList<Multiplicity> Multiplicity(Expression<Func<T, object>> property)
        {
            // The results are Multiplicity rows, not instances of T.
            return _unitOfWork.Multiplicity(property);
        }

        /// <summary>
        /// 返回count与字段值
        /// </summary>
        public IList<Multiplicity> Multiplicity(Expression<Func<T, object>> property, Expression<Func<T, bool>> exp)
        {
            return _unitOfWork.Multiplicity(property, exp);
        }

        /// <summary>
        /// 批量复制table插入到DB,执行前提表存在
        /// </summary>
        public void SqlBulkCopy(DataTable dt)
        {
            // Passes typeof(T).Name as the table, the same name the context's one-argument
            // overload would use.
            _unitOfWork.SqlBulkCopy<T>(dt, typeof(T).Name);
        }

        /// <summary>
        /// 批量复制list插入到DB,执行前提表存在
        /// </summary>
        public void SqlBulkCopy(IList<T> dataList)
        {
            // The list goes through unchanged to the context.
            _unitOfWork.SqlBulkCopy(dataList);
        }

        /// <summary>
        /// 批量复制table插入到DB,执行前提表存在
        /// </summary>
        public void SqlBulkCopy(DataTable dt, string tableName)
        {
            // Here T only picks the generic overload; the table name is given explicitly.
            _unitOfWork.SqlBulkCopy<T>(dt, tableName);
        }
    }
}
