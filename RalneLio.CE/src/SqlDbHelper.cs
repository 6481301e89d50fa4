/*
 * Wraps one SQL Server connection, one reusable SqlCommand and an optional transaction so callers
 * can set parameters, run text or stored-procedure commands, read results, and then commit, roll
 * back or dispose. Constructors either open a new connection or borrow the connection of an
 * existing transaction. Every Execute method first closes any reader left by the previous call,
 * because an open reader blocks further commands on the same connection. Failures go through
 * ExecutionFailure, which applies the ExceptionalHandling choice and then rethrows. Handlers
 * registered with TransactionEndedAdd are held in one delegate field, which is cleared and run
 * once when the transaction ends. Dispose rolls back first, so work not committed before disposal
 * is undone.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

namespace RalneLio.CE
{
    /// <summary>
    /// MSSQL的数据库操作的类
    /// </summary>
    public class SqlDbHelper : IDisposable
    {
        /// <summary>
        /// 默认的SQLSERVER连接字符串名称
        /// </summary>
        public const string DefaultConnectionName = "main";

        /// <summary>
        /// 默认的连接字符串
        /// </summary>
        public static string DefaultConnectionString = ConfigurationManager.ConnectionStrings[DefaultConnectionName] == null ? null : ConfigurationManager.ConnectionStrings[DefaultConnectionName].ConnectionString;

        /// <summary> 
        /// 服务器已安装的实例
        /// </summary>
        public static string[] LocalSqlServerInstances
        {
            // Returns null when the registry key is missing or when InstalledInstances is not a
            // string array, so callers must handle null as well as an empty array.
            get
            {
                // 判断是否安装了SQLSERVER
                using (var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server"))
                    // 枚举SQLSERVER的实例
                    return regKey != null ? regKey.GetValue("InstalledInstances") as string[] : null;
            }
        }

        #region 私有字段
        private string _ConnectionString;
        /// <summary>
        /// The connection and transaction change only inside this class. The command can also be
        /// replaced from outside through the public dbCommand setter.
        /// </summary>
        private SqlConnection _dbConnection;
        private SqlTransaction _dbTransaction;
        /// <summary>
        /// Multicast delegate holding every handler added through TransactionEndedAdd.
        /// TransactionEndedRun takes it and clears it when a transaction ends, and
        /// ExistTransactionEndedEvent only tests it for null.
        /// </summary>
        private TransactionEnded onTransactionEnded;
        private SqlCommand _dbCommand;
        #endregion

        #region 构造函数
        /// <summary>
        /// 使用连接字符串初始化并打开连接
        /// </summary>
        /// <param name="connectString">连接字符串</param>
        public SqlDbHelper(string connectString)
        {
            // The string is stored before opening so ThisInitialize can read it back. If opening
            // fails, ThisInitialize cleans up and rethrows, so the constructor never returns a
            // half-built object.
            this.ConnectionString = connectString;
            this.ThisInitialize();
        }

        /// <summary>
        /// 使用默认连接字符串初始化并打开连接
        /// </summary>
        public SqlDbHelper() : this(DefaultConnectionString) { }

        /// <summary>
        /// 使用默认连接字符串初始化并开始事务
        /// </summary>
        /// <param name="il">隔离等级</param>
        public SqlDbHelper(IsolationLevel il) : this(DefaultConnectionString)
        {
            // The transaction begins on the connection just opened and is attached to dbCommand,
            // so every command run through this instance joins it until Commit or Rollback.
            this.BeginTransaction(il);
        }

        /// <summary>
        /// 使用默认连接字符串初始化并设置SQL执行类型
        /// </summary>
        /// <param name="cmdType">SQL类型</param>
        public SqlDbHelper(CommandType cmdType) : this(DefaultConnectionString)
        {
            // The type persists across executions until CommandReset or an overload taking a
            // CommandType changes it.
            if (this.dbCommand != null)
                this.dbCommand.CommandType = cmdType;
        }

        /// <summary>
        /// 使用已有的事务初始化
        /// </summary>
        /// <param name="trans">未结束的事务</param>
        public SqlDbHelper(SqlTransaction trans)
        {
            // A transaction whose Connection is null has already been committed or rolled back, so
            // it is rejected in the same way as a null argument.
            if (trans != null && trans.Connection != null)
            {
                // No new connection is opened; the helper shares the transaction's connection.
                // Calling Dispose on this helper rolls back that shared transaction and closes the
                // shared connection.
                this.ConnectionString = trans.Connection.ConnectionString;
                this.dbCommand = new SqlCommand();
                this.dbCommand.Connection = this.dbConnection = trans.Connection;
                // A command on a connection with a pending transaction must carry that
                // transaction, so the transaction is assigned together with the connection.
                this.dbCommand.Transaction = this.dbTransaction = trans;
                return;
            }
            throw new NullReferenceException("空的事务或事务已提交或回滚！");
        }

        /// <summary>
        /// 创建并打开连接，创建SQL执行对象
        /// </summary>
        private void ThisInitialize()
        {
            try
            {
                // The command is created only after Open succeeds. If Open fails, dbCommand stays
                // null and Dispose below only closes the connection.
                this.dbConnection = new SqlConnection(this.ConnectionString);
                this.dbConnection.Open();
                this.dbCommand = new SqlCommand();
                this.dbCommand.Connection = this.dbConnection;
            }
            catch
            {
                // Dispose releases whatever was created before the failure. With no transaction
                // yet, its Rollback step has nothing to roll back.
                this.Dispose();
                // Rethrows the original exception so the caller sees why the connection could not
                // open.
                throw;
            }
        }
        #endregion

        #region 属性
        /// <summary>
        /// 返回当前连接字符串
        /// </summary>
        public string ConnectionString
        {
            get { return this._ConnectionString; }
            private set { this._ConnectionString = value; }
        }

        /// <summary>
        /// 当前数据库操作的连接对象
        /// </summary>
        public SqlConnection dbConnection
        {
            get { return this._dbConnection; }
            private set { this._dbConnection = value; }
        }

        /// <summary>
        /// 连接对象的状态，连接对象为null时返回null
        /// </summary>
        public ConnectionState? connectionState
        {
            get
            {
                // Returns null only when no connection object has been assigned.
                return this._dbConnection != null ? (ConnectionState?)this._dbConnection.State : null;
            }
        }

        /// <summary>
        /// 操作过程中的事务
        /// </summary>
        public SqlTransaction dbTransaction
        {
            get { return this._dbTransaction; }
            private set { this._dbTransaction = value; }
        }

        /// <summary>
        /// 是否处于正在事务执行中
        /// </summary>
        public bool IsTransacting
        {
            // After a commit or rollback, SqlTransaction.Connection becomes null, so an ended
            // transaction counts as not transacting even if the field still holds it.
            get { return dbTransaction != null && dbTransaction.Connection != null; }
        }

        /// <summary>
        /// 事务结束事件集合
        /// </summary>
        private event TransactionEnded OnTransactionEnded
        {
            // Lock-free add: reads the current delegate, builds the combined delegate, and swaps
            // it in with CompareExchange only if the field still holds the value read. If another
            // thread changed it in the meantime, the loop retries with the new value so no handler
            // is lost.
            add
            {
                TransactionEnded _onTransactionEnded;
                TransactionEnded _onTransactionEndedOld = this.onTransactionEnded;
                do
                {
                    _onTransactionEnded = _onTransactionEndedOld;
                    _onTransactionEndedOld = System.Threading.Interlocked.CompareExchange<TransactionEnded>(ref this.onTransactionEnded, (TransactionEnded)Delegate.Combine(_onTransactionEnded, value), _onTransactionEnded);
                }
                while ((object)_onTransactionEndedOld != (object)_onTransactionEnded);
            }
            // Uses the same compare-and-swap retry as add, with Delegate.Remove. Removing a
            // handler that is not registered leaves the delegate unchanged.
            remove
            {
                TransactionEnded _onTransactionEnded;
                TransactionEnded _onTransactionEndedOld = this.onTransactionEnded;
                do
                {
                    _onTransactionEnded = _onTransactionEndedOld;
                    _onTransactionEndedOld = System.Threading.Interlocked.CompareExchange<TransactionEnded>(ref this.onTransactionEnded, (TransactionEnded)Delegate.Remove(_onTransactionEnded, value), _onTransactionEnded);
                }
                while ((object)_onTransactionEndedOld != (object)_onTransactionEnded);
            }
        }

        /// <summary>
        /// 是否已经存在事务结束事件
        /// </summary>
        public bool ExistTransactionEndedEvent
        {
            get
            {
                return this.onTransactionEnded != null;
            }
        }

        /// <summary>
        /// SQL执行对象
        /// </summary>
        public SqlCommand dbCommand
        {
            get { return this._dbCommand; }
            // Replacing the command drops the parameters, CommandType and transaction set on the
            // old one. A new command must be given the connection, and inside a transaction also
            // dbTransaction, before it runs.
            set { this._dbCommand = value; }
        }

        /// <summary>
        /// SQL执行对象的参数集合
        /// </summary>
        public SqlParameterCollection Parameters
        {
            get
            {
                // Null when no command exists; GetParameterValue and the other readers treat that
                // as parameter not found.
                return this.dbCommand != null ? this.dbCommand.Parameters : null;
            }
        }

        /// <summary>
        /// SQL执行类型
        /// </summary>
        public CommandType? commandType
        {
            get
            {
                return this.dbCommand != null ? (CommandType?)this.dbCommand.CommandType : null;
            }
        }

        /// <summary>
        /// 执行查询后，SQL返回的数据
        /// </summary>
        public SqlDataReader dataReader { get; set; }

        /// <summary>
        /// 数据库异常处理方式
        /// </summary>
        public ExceptionalHandling ExceptionalHandling { get; set; }
        #endregion

        #region 核心执行方法
        /// <summary>
        /// 执行SQL命令
        /// </summary>
        /// <returns>影响的行数。</returns>
        public int ExecuteNonQuery()
        {
            // Passing null keeps the CommandText already on dbCommand, so this overload runs
            // whatever text a caller assigned earlier.
            return this.ExecuteNonQuery(null);
        }
        /// <summary>
        /// 执行SQL命令
        /// </summary>
        /// <param name="executeText">对数据库执行SQL</param>
        /// <returns>数据库返回值</returns>
        public int ExecuteNonQuery(string executeText)
        {
            // Closes any reader from a previous call first, because the connection cannot run this
            // command while that reader is open.
            this.ReadyExecution(executeText);
            try
            {
                return this.dbCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // ExecutionFailure always throws, so return 0 is never reached and a failed
                // command never reports zero rows.
                this.ExecutionFailure(ex);
                return 0;
            }
        }
        /// <summary>
        /// 执行SQL命令
        /// </summary>
        /// <param name="executeText">对数据库执行SQL</param>
        /// <param name="cmdType">SQL类型</param>
        /// <returns>数据库返回值</returns>
        public int ExecuteNonQuery(string executeText, CommandType cmdType)
        {
            // The type stays on the shared command after this call, so later executions also use
            // it until CommandReset or another overload changes it.
            this.dbCommand.CommandType = cmdType;
            return this.ExecuteNonQuery(executeText);
        }

        /// <summary>
        /// 执行查询，并返回查询所返回的结果集中第一行的第一列。忽略其他列或行。
        /// </summary>
        /// <returns>结果集中第一行的第一列。</returns>
        public object ExecuteScalar()
        {
            // Unlike the overload below, this runs the CommandText already on the command.
            this.ReadyExecution();
            object obj = null;
            try
            {
                // ExecuteScalar returns null when there is no row and DBNull.Value when the first
                // cell is SQL NULL. This method passes both through unchanged.
                obj = this.dbCommand.ExecuteScalar();
            }
            catch (Exception ex)
            {
                this.ExecutionFailure(ex);
            }
            return obj;
        }
        /// <summary>
        /// 执行查询，并返回查询所返回的结果集中第一行的第一列。忽略其他列或行。
        /// </summary>
        /// <param name="executeText">对数据库执行SQL</param>
        /// <returns>结果集中第一行的第一列。</returns>
        public object ExecuteScalar(string executeText)
        {
            this.ReadyExecution(executeText);
            object obj = null;
            try
            {
                obj = this.dbCommand.ExecuteScalar();
            }
            catch (Exception ex)
            {
                this.ExecutionFailure(ex);
            }
            return obj;
        }

        /// <summary>
        /// 发送 CommandText 到 Connection 并生成一个 SqlDataReader。
        /// </summary>
        /// <returns>SqlDataReader实例</returns>
        public SqlDataReader ExecuteReader()
        {
            return this.ExecuteReader(null, CommandBehavior.Default);
        }
        /// <summary>
        /// 发送 CommandText 到 Connection 并生成一个 SqlDataReader。
        /// </summary>
        /// <param name="autoClose">是否关闭关联的 System.Data.SqlClient.SqlDataReader 对象时自动关闭连接。</param>
        /// <returns>SqlDataReader实例</returns>
        public SqlDataReader ExecuteReader(bool autoClose)
        {
            // With CloseConnection, closing the returned reader also closes the helper's
            // connection. ExecuteNonQuery, ExecuteScalar and ExecuteReader do not reopen it
            // afterwards; BeginTransaction does.
            return this.ExecuteReader(null, autoClose ? CommandBehavior.CloseConnection : CommandBehavior.Default);
        }
        /// <summary>
        /// 发送 CommandText 到 Connection 并生成一个 SqlDataReader。
        /// </summary>
        /// <param name="executeText">对数据库执行SQL</param>
        /// <returns>SqlDataReader实例</returns>
        public SqlDataReader ExecuteReader(string executeText)
        {
            return this.ExecuteReader(executeText, CommandBehavior.Default);
        }
        /// <summary>
        /// 发送 CommandText 到 Connection 并生成一个 SqlDataReader。
        /// </summary>
        /// <param name="executeText">对数据库执行SQL</param>
        /// <param name="cmdType">SQL类型</param>
        /// <returns>SqlDataReader实例</returns>
        public SqlDataReader ExecuteReader(string executeText, CommandType cmdType)
        {
            this.dbCommand.CommandType = cmdType;
            return this.ExecuteReader(executeText, CommandBehavior.Default);
        }
        /// <summary>
        /// 发送 CommandText 到 Connection 并生成一个 SqlDataReader。
        /// </summary>
        /// <param name="executeText">对数据库执行SQL</param>
        /// <param name="behavior">从查询中返回的结果及其对数据库产生的影响的说明。</param>
        /// <returns>SqlDataReader实例</returns>
        public SqlDataReader ExecuteReader(string executeText, CommandBehavior behavior)
        {
            this.ReadyExecution(executeText);
            try
            {
                // The reader is kept in dataReader so the next execution, Commit, Rollback or
                // Dispose can close it. Callers must not expect it to stay open after any further
                // call on this helper.
                this.dataReader = this.dbCommand.ExecuteReader(behavior);
            }
            catch (Exception ex)
            {
                this.DataReaderClose();
                this.ExecutionFailure(ex);
            }
            // Output parameter values are filled only after this reader is closed, for example
            // through DataReaderClose.
            return this.dataReader;
        }
        /// <summary>
        /// 发送 CommandText 到 Connection 并生成一个 SqlDataReader。支持分页显示的sql语句
        /// </summary>
        /// <param name="pp">分页的参数值。</param>
        /// <returns>SqlDataReader实例</returns>
        public SqlDataReader ExecuteReader(PaginationParameter pp)
        {
            // Rebuilds the command as a call to P_PaginationSearch, clearing earlier parameters.
            // The command stays in StoredProcedure mode after this call.
            this.PaginationParameterSet(pp);
            try
            {
                // Uses CommandBehavior.Default, so closing this reader leaves the connection open.
                this.dataReader = this.dbCommand.ExecuteReader();
            }
            catch (Exception ex)
            {
                this.DataReaderClose();
                this.ExecutionFailure(ex);
            }
            return this.dataReader;
        }

        /// <summary>
        /// 发送 CommandText 到 Connection 并生成一个 DataSet。
        /// </summary>
        /// <param name="executeText">对数据库执行SQL</param>
        /// <returns></returns>
        public DataSet ExecuteDataSet(string executeText)
        {
            this.ReadyExecution(executeText);
            DataSet data = new DataSet();
            try
            {
                // Fill opens the connection itself if it is closed and restores its previous state
                // afterwards. It adds one DataTable per result set returned.
                SqlDataAdapter adapter = new SqlDataAdapter(this.dbCommand);
                adapter.Fill(data);
            }
            catch (Exception ex)
            {
                this.ExecutionFailure(ex);
            }
            // On failure ExecutionFailure throws, so this DataSet is returned only on success.
            return data;
        }
        /// <summary>
        /// 发送 CommandText 到 Connection 并生成一个 DataTable。
        /// </summary>
        /// <returns></returns>
        public DataTable ExecuteDataTable()
        {
            this.ReadyExecution();
            DataTable data = new DataTable();
            try
            {
                // Filling a DataTable loads only the first result set.
                SqlDataAdapter adapter = new SqlDataAdapter(this.dbCommand);
                adapter.Fill(data);
            }
            catch (Exception ex)
            {
                this.ExecutionFailure(ex);
            }
            return data;
        }
        /// <summary>
        /// 发送 CommandText 到 Connection 并生成一个 DataTable。
        /// </summary>
        /// <param name="executeText">对数据库执行SQL</param>
        /// <returns></returns>
        public DataTable ExecuteDataTable(string executeText)
        {
            this.ReadyExecution(executeText);
            DataTable data = new DataTable();
            try
            {
                SqlDataAdapter adapter = new SqlDataAdapter(this.dbCommand);
                adapter.Fill(data);
            }
            catch (Exception ex)
            {
                this.ExecutionFailure(ex);
            }
            return data;
        }
        /// <summary>
        /// 发送 CommandText 到 Connection 并生成一个 DataTable。支持分页显示的sql语句
        /// </summary>
        /// <param name="pp">分页的参数值。</param>
        /// <returns>DataTable实例</returns>
        public DataTable ExecuteDataTable(PaginationParameter pp)
        {
            this.PaginationParameterSet(pp);
            DataTable data = new DataTable();
            try
            {
                SqlDataAdapter adapter = new SqlDataAdapter(this.dbCommand);
                adapter.Fill(data);
            }
            catch (Exception ex)
            {
                this.ExecutionFailure(ex);
            }
            return data;
        }
        /// <summary>
        /// 发送 CommandText 到 Connection 并生成一个 DataTable。支持分页显示的sql语句
        /// </summary>
        /// <param name="pageParameter">分页的参数值。</param>
        /// <param name="isComputeTotal">计算首页总数（pageParameter.ComputeTotal(..)）。不为true，如果查询列表中第一条记录，将会自动计算一次</param>
        /// <returns>DataTable实例。查询到的记录数为0时返回null</returns>
        public DataTable ExecuteDataTable(PaginationParameter pageParameter, bool isComputeTotal)
        {
            // With isComputeTotal, the total is counted first. An empty source then returns null
            // without running the page query, and an out-of-range PageIndex is clamped before the
            // single page query.
            if (isComputeTotal)
            {
                // A total of 0 means there are no records, and null is returned instead of an
                // empty table.
                if (pageParameter.ComputeTotal(this) == 0)
                    return null;
                // Example: PageIndex 7 with PageCount 4 becomes 4, so the last existing page is
                // returned instead of an empty one.
                if (pageParameter.PageIndex > pageParameter.PageCount)
                    pageParameter.PageIndex = pageParameter.PageCount;
                // PaginationParameterSet rebuilds the parameters from scratch, so anything
                // ComputeTotal leaves on the shared command does not leak into the page query.
                return this.ExecuteDataTable(pageParameter);
            }

            // Without isComputeTotal, the page is fetched directly. The total is computed only
            // when the result suggests the page lies past the end.
            DataTable data = this.ExecuteDataTable(pageParameter);
            // An empty page 1 is returned as an empty table, not null. An empty later page is
            // retried after counting: if the count gives PageCount 4, PageIndex 9 drops to 4 and
            // the query runs again.
            if (data.Rows.Count == 0 && pageParameter.PageIndex > 1)
            {
                if (pageParameter.ComputeTotal(this) == 0)
                    return null;
                if (pageParameter.PageIndex > pageParameter.PageCount)
                    pageParameter.PageIndex = pageParameter.PageCount;
                return this.ExecuteDataTable(pageParameter);
            }
            return data;
        }
        #endregion

        #region 核心执行方法-辅助方法
        /// <summary>
        /// 预执行
        /// </summary>
        private void ReadyExecution()
        {
            // Only closes the reader; the command text, type and parameters stay as they are.
            this.DataReaderClose();
        }
        /// <summary>
        /// 预执行
        /// </summary>
        /// <param name="executeText">对数据库执行SQL</param>
        private void ReadyExecution(string executeText)
        {
            this.DataReaderClose();
            // Null or empty text keeps the previous CommandText, which lets callers set the text
            // once and run it again.
            if (!string.IsNullOrEmpty(executeText))
            {
                this.dbCommand.CommandText = executeText;
            }
        }
        /// <summary>
        /// 执行错误
        /// </summary>
        /// <param name="exc">异常</param>
        private void ExecutionFailure(Exception exc)
        {
            // Values other than Rollback and CloseAndDispose do nothing here, and the exception is
            // rethrown unchanged.
            switch (this.ExceptionalHandling)
            {
                case ExceptionalHandling.Rollback:
                    // Rollback also runs any transaction-ended handlers with false before the
                    // exception reaches the caller.
                    this.Rollback();
                    break;
                case ExceptionalHandling.CloseAndDispose:
                    // Dispose rolls back as well and then closes the connection, so the helper
                    // cannot run further commands.
                    this.Dispose();
                    break;
            }
            // Always throws, so code after a call to ExecutionFailure never runs.
            throw exc;
        }
        /// <summary>
        /// 为分页查询设置参数
        /// </summary>
        /// <param name="pp">分页对象参数</param>
        private void PaginationParameterSet(PaginationParameter pp)
        {
            // CommandReset runs before the paging parameters are added, so parameters from an
            // earlier command are cleared first.
            this.CommandReset(CommandType.StoredProcedure);
            this.ReadyExecution("P_PaginationSearch");
            // SearchTable and OrderColumn are always sent. The remaining parameters are sent only
            // when set, so the procedure receives nothing for them otherwise.
            this.ParameterAdd("SearchTable", pp.SearchTableSafe);
            this.ParameterAdd("OrderColumn", pp.OrderColumn);

            if (!string.IsNullOrEmpty(pp.SearchColumn))
                this.ParameterAdd("SearchColumn", pp.SearchColumn);

            // A PageSize of 0 or below is not sent.
            if (pp.PageSize > 0)
                this.ParameterAdd("PageSize", pp.PageSize);

            // A PageIndex of 1 or below is not sent, so no PageIndex reaches the procedure for the
            // first page.
            if (pp.PageIndex > 1)
                this.ParameterAdd("PageIndex", pp.PageIndex);

            // OrderType is a bool that is sent only when true; false is left out rather than
            // passed.
            if (pp.OrderType)
                this.ParameterAdd("OrderType", pp.OrderType);

            if (!string.IsNullOrEmpty(pp.SearchWhere))
            {
                // Example: "  Where a=1 and " trims to "Where a=1 and". The case-insensitive
                // prefix check removes "Where " to give "a=1 and", and the suffix check removes "
                // and" to give "a=1". Only one prefix and one suffix are removed, and the result
                // is not trimmed again.
                string searchWhere = pp.SearchWhere.Trim();
                // The prefix must include the trailing space, so "where(a=1)" is sent unchanged.
                if (searchWhere.StartsWith("where ", true, null))
                    searchWhere = searchWhere.Remove(0, 6);
                if (searchWhere.EndsWith(" and", true, null))
                    searchWhere = searchWhere.Remove(searchWhere.Length - 4);

                this.ParameterAdd("SearchWhere", searchWhere);
            }
        }
        #endregion

        #region 参数操作方法
        /// <summary>
        /// 添加参数（Name需要单独赋值）
        /// </summary>
        public SqlParameter ParameterAdd()
        {
            // Uses the backing field directly, so a null command throws NullReferenceException
            // here instead of being skipped as in the list overloads.
            var par = new SqlParameter();
            this._dbCommand.Parameters.Add(par);
            return par;
        }
        /// <summary>
        /// 添加参数（Value需要单独赋值）
        /// </summary>
        /// <param name="key">参数名</param>
        public SqlParameter ParameterAdd(string key)
        {
            var par = this.ParameterAdd();
            if (par != null) par.ParameterName = key;
            return par;
        }
        /// <summary>
        /// 添加参数
        /// </summary>
        /// <param name="key">参数名</param>
        /// <param name="value">参数值</param>
        public SqlParameter ParameterAdd(string key, object value)
        {
            var par = this.ParameterAdd();
            par.ParameterName = key;
            // SqlClient treats a parameter whose Value is null as not supplied, so null is mapped
            // to DBNull.Value to send SQL NULL.
            par.Value = value == null ? DBNull.Value : value;
            return par;
        }
        /// <summary>
        /// 添加参数。当值为null时，设为""，<para></para>
        /// 与添加不允许为null的数据库字段匹配
        /// </summary>
        /// <param name="key">参数名</param>
        /// <param name="value">参数值</param>
        public SqlParameter ParameterAddNotNull(string key, string value)
        {
            var par = this.ParameterAdd();
            par.ParameterName = key;
            // Sends an empty string instead of NULL, for NOT NULL columns; only string values are
            // covered.
            par.Value = value == null ? string.Empty : value;
            return par;
        }
        /// <summary>
        /// 批量添加相同类型的参数
        /// </summary>
        /// <param name="listParam">参数集合</param>
        public void ParameterAdd(IList<SqlParameter> listParam)
        {
            // Does nothing when there is no command. A SqlParameter can belong to only one
            // parameter collection, so these same instances cannot be added to another command
            // unless they are removed first.
            if (this.dbCommand != null)
            {
                SqlParameterCollection pc = this.dbCommand.Parameters;
                foreach (SqlParameter par in listParam)
                    pc.Add(par);
            }
        }
        /// <summary>
        /// 批量添加相同类型的参数
        /// </summary>
        /// <param name="listParam">参数列表</param>
        public void ParameterAdd(params SqlParameter[] listParam)
        {
            // Same rules as the list overload; a null array throws from the foreach.
            if (this.dbCommand != null)
            {
                SqlParameterCollection pc = this.dbCommand.Parameters;
                foreach (SqlParameter par in listParam)
                    pc.Add(par);
            }
        }
        /// <summary>
        /// 添加输出参数
        /// </summary>
        /// <param name="key">参数名</param>
        /// <param name="dbDataType">数据库数据类型</param>
        public SqlParameter ParameterAddOut(string key, DbType dbDataType)
        {
            var par = this.ParameterAdd();
            if (par != null)
            {
                // Output parameters receive their value only after the command runs, and it can
                // then be read through GetParameterValue.
                par.Direction = ParameterDirection.Output;
                par.ParameterName = key;
                par.DbType = dbDataType;
            }
            return par;
        }
        /// <summary>
        /// 添加精度参数
        /// </summary>
        /// <param name="key">参数名</param>
        /// <param name="dbDataType">数据库数据类型</param>
        /// <param name="scale">返回的小数位数的值</param>
        public SqlParameter ParameterAddOut(string key, DbType dbDataType, byte scale)
        {
            var par = this.ParameterAddOut(key, dbDataType);
            if (par != null)
                par.Scale = scale;
            return par;
        }
        /// <summary>
        /// 添加输出参数
        /// </summary>
        /// <param name="key">参数名</param>
        /// <param name="size">长度</param>
        public SqlParameter ParameterAddOutString(string key, int size)
        {
            var par = this.ParameterAdd();
            if (par != null)
            {
                par.Direction = ParameterDirection.Output;
                par.ParameterName = key;
                par.DbType = DbType.String;
                // Variable-length output parameters need a Size, and SqlClient rejects a string
                // output parameter without one.
                par.Size = size;
            }
            return par;
        }
        /// <summary>
        /// 添加返回值参数，并返回对象
        /// </summary>
        /// <param name="dbDataType">数据库数据类型</param>
        /// <returns></returns>
        public SqlParameter ParameterAddReturn(DbType dbDataType)
        {
            var par = this.ParameterAdd();
            if (par != null)
            {
                par.Direction = ParameterDirection.ReturnValue;
                // The name is fixed, so a second return-value parameter would have the same name.
                // GetParameterReturn finds the parameter by direction, not by name.
                par.ParameterName = "ReturnValueParameter";
                par.DbType = dbDataType;
            }
            return par;
        }

        /// <summary>
        /// 获取参数值
        /// </summary>
        /// <param name="key">参数名，忽略大小写</param>
        public object GetParameterValue(string key)
        {
            var spc = this.Parameters;
            if (spc != null)
            {
                // An index of -1 means no parameter has that name, and null is returned. An output
                // value read before execution is also null.
                int i = spc.IndexOf(key);
                if (i > -1)
                    return spc[i].Value;
            }
            return null;
        }
        /// <summary>
        /// 获取参数值 —— string
        /// </summary>
        /// <param name="key">参数名，忽略大小写</param>
        public string GetParameterString(string key)
        {
            return this.GetParameterValue(key) as string;
        }
        /// <summary>
        /// 获取参数值 —— decimal
        /// </summary>
        /// <param name="key">参数名，忽略大小写</param>
        public decimal GetParameterDecimal(string key)
        {
            var spc = this.Parameters;
            if (spc != null)
            {
                int i = spc.IndexOf(key);
                if (i > -1)
                    return Convert.ToDecimal(spc[i].Value);
            }
            return 0;
        }
        /// <summary>
        /// 获取返回值参数的单值
        /// </summary>
        /// <returns></returns>
        public object GetParameterReturn()
        {
            var spc = this.Parameters;
            if (spc != null)
            {
                // Returns the first ReturnValue parameter found. Returns null if none was added,
                // and its Value is null before execution.
                foreach (SqlParameter par in spc)
                {
                    if (par.Direction == ParameterDirection.ReturnValue)
                        return par.Value;
                }
            }
            return null;
        }
        /// <summary>
        /// 获取参数值
        /// </summary>
        /// <param name="key">参数名</param>
        public object GetValue(string key)
        {
            // The name indexer throws IndexOutOfRangeException for an unknown name and
            // NullReferenceException without a command, unlike GetParameterValue, which returns
            // null.
            return this._dbCommand.Parameters[key].Value;
        }
        #endregion  

        #region Transaction操作方法
        /// <summary>
        /// 开始连接的事务
        /// </summary>
        /// <param name="il">隔离等级</param>
        public SqlTransaction BeginTransaction(IsolationLevel il)
        {
            // There is no nesting: an active transaction is returned as it is, and the isolation
            // level argument is ignored.
            if (this.IsTransacting)
                return this._dbTransaction;

            // A closed connection, for example after an autoClose reader was closed, is reopened.
            // Otherwise any open reader is closed, because a transaction cannot begin while it is
            // open.
            if (this.dbConnection.State != ConnectionState.Open)
                this.dbConnection.Open();
            else this.DataReaderClose();
            // 重置连接的事务状态
            this._dbTransaction = this.dbConnection.BeginTransaction(il);
            // A command on a connection with a pending transaction must carry it, so the shared
            // command is bound to the new transaction.
            this.dbCommand.Transaction = this._dbTransaction;
            return this._dbTransaction;
        }
        /// <summary>
        /// 开始连接的事务
        /// </summary>
        public SqlTransaction BeginTransaction()
        {
            return this.BeginTransaction(IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// 注册事务结束时所发生的处理
        /// <para>不在事务中时立即以null调用处理并返回false；在事务中时注册处理并返回true</para>
        /// </summary>
        /// <param name="teEvent">处理</param>
        public bool TransactionEndedAdd(TransactionEnded teEvent)
        {
            // Handlers added during a transaction run once when Commit, CommitAndBegin, Rollback
            // or Dispose ends it, receiving true or false.
            if (this.IsTransacting)
            {
                this.OnTransactionEnded += teEvent;
                return true;
            }
            else
            {
                // Outside a transaction the handler runs at once with null, so callers get exactly
                // one call either way. A null teEvent throws here.
                teEvent(null, this);
                return false;
            }
        }
        /// <summary>
        /// 注销事务结束时所发生的处理
        /// </summary>
        /// <param name="teEvent">处理</param>
        public void TransactionEndedRemove(TransactionEnded teEvent)
        {
            this.OnTransactionEnded -= teEvent;
        }
        /// <summary>
        /// 直接置空事务结束时所发生的所有处理，应该使用<see cref="TransactionEndedRemove(TransactionEnded)"/>指定事件，除非事件由外部传入，否则页面不应调用该方法
        /// </summary>
        public void TransactionEndedRemove()
        {
            // Clears every handler without running any of them.
            this.onTransactionEnded = null;
        }
        /// <summary>
        /// 执行事务结束时所发生的处理，执行前清空已注册的处理
        /// </summary>
        /// <param name="isCommit">提交或返回</param>
        private void TransactionEndedRun(bool isCommit)
        {
            if (this.onTransactionEnded != null)
            {
                // The field is cleared before invoking, so each handler runs once. A handler that
                // calls TransactionEndedAdd while running is no longer in a transaction and is
                // invoked at once with null.
                TransactionEnded te = this.onTransactionEnded;
                this.onTransactionEnded = null;
                // An exception from a handler propagates to the caller of Commit or Rollback, and
                // handlers later in the invocation list do not run. The transaction has already
                // ended by then.
                te(isCommit, this);
            }
        }

        /// <summary>
        /// 提交当前连接事务
        /// </summary>
        public void Commit()
        {
            this.DataReaderClose();
            if (this._dbTransaction != null)
            {
                // A transaction that has already ended is not committed again, but the field is
                // still cleared and handlers still run with true.
                if (this._dbTransaction.Connection != null)
                {
                    this._dbTransaction.Commit();
                    this._dbTransaction.Dispose();
                }
                this._dbTransaction = null;
            }
            // Runs even when there was no transaction, so registered handlers receive true after
            // every Commit call.
            this.TransactionEndedRun(true);
        }

        /// <summary>
        /// 提交并重新启动新的事务
        /// </summary>
        /// <returns>新的事务</returns>
        public IDbTransaction CommitAndBegin()
        {
            this.DataReaderClose();
            IsolationLevel il;
            if (this._dbTransaction != null)
            {
                // The new transaction reuses the old isolation level; without a current
                // transaction, ReadCommitted is used.
                il = this._dbTransaction.IsolationLevel;
                if (this._dbTransaction.Connection != null)
                {
                    this._dbTransaction.Commit();
                    this._dbTransaction.Dispose();
                }
            }
            else il = IsolationLevel.ReadCommitted;
            // Handlers run after the commit and before the new transaction begins.
            this.TransactionEndedRun(true);
            // Both the field and the command are bound to the new transaction; the old
            // SqlTransaction was disposed above.
            return this.dbCommand.Transaction = _dbTransaction = this.dbConnection.BeginTransaction(il);
        }

        /// <summary>
        /// 提交当前连接事务并尝试关闭连接
        /// </summary>
        public void CommitAndDispose()
        {
            // Commit runs first, so Dispose's Rollback finds no transaction and only releases the
            // command and connection.
            this.Commit();
            this.Dispose();
        }

        /// <summary>
        /// 回滚当前连接事务
        /// </summary>
        public void Rollback()
        {
            this.DataReaderClose();
            if (this._dbTransaction != null)
            {
                if (this._dbTransaction.Connection != null)
                {
                    this._dbTransaction.Rollback();
                }
                // Unlike Commit, the transaction object is disposed even when it has already
                // ended.
                this._dbTransaction.Dispose();
                this._dbTransaction = null;
            }
            // As in Commit, handlers run even without a transaction, here with false.
            this.TransactionEndedRun(false);
        }
        #endregion

        #region Command操作方法
        /// <summary>
        /// 重置参数
        /// </summary>
        public SqlCommand CommandReset()
        {
            var cmd = this.dbCommand;
            if (cmd != null)
            {
                // CommandText is kept; only the parameters and the command type are reset.
                if (cmd.Parameters.Count > 0)
                    cmd.Parameters.Clear();
                if (cmd.CommandType != CommandType.Text)
                    cmd.CommandType = CommandType.Text;
            }
            return cmd;
        }
        /// <summary>
        /// 重置参数
        /// </summary>
        /// <param name="cmdType">参数的类型</param>
        public SqlCommand CommandReset(CommandType cmdType)
        {
            // Same as CommandReset() but leaves the given type set; PaginationParameterSet uses it
            // with StoredProcedure.
            var cmd = this.dbCommand;
            if (cmd != null)
            {
                if (cmd.Parameters.Count > 0)
                    cmd.Parameters.Clear();
                if (cmd.CommandType != cmdType)
                    cmd.CommandType = cmdType;
            }
            return cmd;
        }
        #endregion

        /// <summary>
        /// 刷新程序配置中的connectionStrings节，重新读取默认的连接字符串
        /// </summary>
        public static void ResetConnectionString()
        {
            // RefreshSection makes the next read come from the configuration file instead of the
            // cached section. Existing helpers keep the string they opened with.
            ConfigurationManager.RefreshSection("connectionStrings");
            DefaultConnectionString = ConfigurationManager.ConnectionStrings[DefaultConnectionName] == null ? null : ConfigurationManager.ConnectionStrings[DefaultConnectionName].ConnectionString;
        }

        /// <summary>
        /// 关闭SqlDataReader数据源
        /// </summary>
        public void DataReaderClose()
        {
            if (this.dataReader != null)
            {
                // Close is skipped when the reader is already closed, for example by the caller.
                // The reader is disposed and cleared either way, so later calls do not touch it
                // again.
                if (!this.dataReader.IsClosed)
                    this.dataReader.Close();
                this.dataReader.Dispose();
                this.dataReader = null;
            }
        }

        /// <summary>
        /// 关闭当前连接
        /// </summary>
        public void Dispose()
        {
            // Rollback undoes any uncommitted transaction and runs pending handlers with false
            // before the command and connection are released. Call CommitAndDispose to keep the
            // work.
            this.Rollback();
            if (this._dbCommand != null)
                this._dbCommand.Dispose();
            if (_dbConnection != null)
            {
                this._dbConnection.Close();
                this._dbConnection.Dispose();
            }
        }

        /// <summary>
        /// 测试连接数据库是否成功
        /// </summary>
        /// <param name="testConnectString">测试的连接字符串</param>
        /// <param name="timeout">超时的秒数</param>
        /// <returns>成功返回null，否则返回失败原因。</returns>
        public static string TestConnect(string testConnectString, int timeout)
        {
            // The connection attempt runs on its own thread so the caller can stop waiting even if
            // Open blocks beyond the driver's timeout.
            AutoResetEvent aResetEvent = new AutoResetEvent(false);
            string FailMessage = null;
            // FailMessage is a captured variable shared by both threads. The worker writes the
            // exception message, and the caller may overwrite it with the timeout message.
            Thread thread = new Thread(x =>
                {
                    SqlConnection tConn = null;
                    try
                    {
                        // A malformed string throws from the constructor and is reported like a failed open.
                        tConn = new SqlConnection(((string)x) + ";Connection Timeout=" + timeout);
                        tConn.Open();
                    }
                    catch (Exception exc)
                    {
                        FailMessage = exc.Message;
                    }
                    finally
                    {
                        // tConn is null when the constructor threw, so only a connection that was
                        // created is closed.
                        if (tConn != null) tConn.Close();
                    }
                    // Signalled after the finally block, so any failure message is already written
                    // before the waiting caller reads FailMessage.
                    aResetEvent.Set();
                });
            // A background thread, so a hung attempt does not keep the process alive.
            thread.IsBackground = true;
            thread.Start(testConnectString);
            // Waits the connection timeout plus 300 ms; for example, a timeout of 5 waits 5300 ms,
            // giving the driver's own timeout error a chance to arrive first.
            if (!aResetEvent.WaitOne(timeout * 1000 + 300))
            {
                // The abort is requested from a pool thread so the caller returns at once, and any
                // exception from Abort is swallowed.
                ThreadPool.QueueUserWorkItem(x => { try { ((Thread)x).Abort(); } catch { } }, thread); // 关闭线程
                FailMessage = "连接超时，请确认服务器地址和端口(如果服务器修改了默认端口)是否正确。";
            }
            // Null means the connection opened within the wait.
            return FailMessage;
        }

        /// <summary>
        /// 事务结束时所发生的处理
        /// </summary>
        /// <param name="isCommit">提交为true，回滚为false，调用时不在事务中为null</param>
        /// <param name="db">数据库操作对象</param>
        public delegate void TransactionEnded(bool? isCommit, SqlDbHelper db);
    }
}
