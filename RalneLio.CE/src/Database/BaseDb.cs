/*
 * Wraps one open ADO.NET connection and a single reusable DbCommand, so callers can chain Start,
 * ParameterAdd and an Execute method to run text statements, stored procedures or updates and map
 * rows into entities. Concrete subclasses choose the provider by returning a new connection and a
 * new data adapter. The reader returned by ExecuteReader is remembered, and Start, the
 * reader-returning Execute calls, BeginTransaction and Commit close it first, so the command never
 * has two readers pending. Parameters stay on the shared command until Start clears them, so each
 * statement begins with Start. TryConnection separately tests whether a connection opens within a
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace RalneLio.CE.Database
{
    public abstract class BaseDb : IDisposable
    {
        #region DB

        /// <summary>
        /// The one command reused for every statement; its text, type and parameter list carry over
        /// between calls until they are set again or Start resets them.
        /// </summary>
        private DbCommand Command;
        /// <summary>
        /// Reader last returned by ExecuteReader(CommandBehavior), kept so DataReaderEnd can close
        /// it before the command is reused.
        /// </summary>
        DbDataReader LastDataReader;

        public DbConnection Connection { get; private set; }
        public DbTransaction Transaction { get; private set; }
        public bool IsTransaction
        {
            // A transaction whose Connection is null counts as not active, so this reads false
            // once the transaction no longer has a connection.
            get { return Transaction != null && Transaction.Connection != null; }
        }

        /// <summary>
        /// Each read must give a fresh provider object: the constructor keeps the connection for
        /// the object's lifetime, and ExecuteDataTable disposes the adapter after one fill.
        /// </summary>
        protected abstract DbConnection NewConnection { get; }
        protected abstract DbDataAdapter NewDataAdapter { get; }

        public BaseDb(string connectionString)
        {
            Connection = NewConnection;
            try
            {
                Connection.ConnectionString = connectionString;
                Connection.Open();
                Command = Connection.CreateCommand();
            }
            catch
            {
                // If setting the string or opening fails, the half-built connection is disposed
                // before rethrowing, since the caller never receives an instance it could dispose.
                Connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Joins an existing transaction: the command is bound to it, so every statement run
        /// through this object takes part in it.
        /// </summary>
        public BaseDb(DbTransaction trans)
        {
            Transaction = trans;
            Connection = Transaction.Connection;
            Command = Connection.CreateCommand();
            Command.Transaction = Transaction;
        }

        /// <summary>
        /// Uses a caller-supplied connection and opens it only when it is not already open; Dispose
        /// still disposes it.
        /// </summary>
        public BaseDb(DbConnection connection)
        {
            Connection = connection;
            if (Connection.State != ConnectionState.Open)
                Connection.Open();
            Command = Connection.CreateCommand();
        }

        public BaseDb Start()
        {
            return Start(CommandType.Text);
        }

        /// <summary>
        /// Prepares the command for a new statement: closes any pending reader, drops every
        /// parameter of the previous statement and sets the command type. The command text is left
        /// unchanged.
        /// </summary>
        public BaseDb Start(CommandType commandType)
        {
            DataReaderEnd();
            Command.Parameters.Clear();
            if (Command.CommandType != commandType)
                Command.CommandType = commandType;
            return this;
        }
        /// <summary>
        /// The text is set before delegating; Start(CommandType) clears parameters but not text, so
        /// the new text survives.
        /// </summary>
        public BaseDb Start(string commandText)
        {
            Command.CommandText = commandText;
            return Start(CommandType.Text);
        }

        public DbTransaction BeginTransaction()
        {
            DataReaderEnd();
            // The same transaction is stored on this object and on the command, so later
            // statements and Commit use it.
            return Command.Transaction = Transaction = Connection.BeginTransaction();
        }
        public DbTransaction BeginTransaction(IsolationLevel il)
        {
            DataReaderEnd();
            return Command.Transaction = Transaction = Connection.BeginTransaction(il);
        }

        #region SqlCommand

        #region 参数化执行命令

        public DbParameterCollection Parameters
        {
            get { return Command.Parameters; }
        }

        /// <summary>
        /// Creates the parameter through the command so its type matches the provider, and adds it
        /// to the command before it is named or given a value.
        /// </summary>
        private DbParameter ParameterAdd()
        {
            DbParameter param = Command.CreateParameter();
            Command.Parameters.Add(param);
            return param;
        }

        public DbParameter ParameterAdd(string name)
        {
            DbParameter param = ParameterAdd();
            param.ParameterName = name;
            return param;
        }

        public BaseDb ParameterAdd(string name, out DbParameter param)
        {
            param = ParameterAdd(name);
            return this;
        }

        public BaseDb ParameterAdd(string name, object value)
        {
            DbParameter param = ParameterAdd();
            param.ParameterName = name;
            // A null value is stored as DBNull.Value, the ADO.NET marker for SQL NULL.
            param.Value = value == null ? DBNull.Value : value;
            return this;
        }

        /// <summary>
        /// A null UpdateField adds no parameter, so ExecuteUpdate leaves that column out of the SET
        /// list; a field whose Value is null adds a parameter set to DBNull.Value.
        /// </summary>
        public BaseDb ParameterAdd<T>(string name, UpdateField<T> value)
        {
            if (value != null)
            {
                DbParameter param = ParameterAdd();
                param.ParameterName = name;
                if (value.Value == null)
                    param.Value = DBNull.Value;
                else
                    param.Value = value.Value;
            }
            return this;
        }

        /// <summary>
        /// Virtual so a subclass can use a DbType other than DateTime2 for its provider.
        /// </summary>
        public virtual BaseDb ParameterAdd(string name, DateTime value)
        {
            DbParameter param = ParameterAdd();
            param.ParameterName = name;
            param.DbType = DbType.DateTime2;
            param.Value = value;
            return this;
        }

        public BaseDb ParameterAddOut(string name, DbType dbType, out DbParameter parameter)
        {
            parameter = ParameterAdd(name);
            parameter.Direction = ParameterDirection.Output;
            parameter.DbType = dbType;
            return this;
        }
        public BaseDb ParameterAddOut(string name, DbType dbType)
        {
            DbParameter param = ParameterAdd();
            param.Direction = ParameterDirection.Output;
            param.ParameterName = name;
            param.DbType = dbType;
            return this;
        }
        /// <summary>
        /// Output strings carry a Size so the provider knows how much room to reserve for the
        /// returned value.
        /// </summary>
        public BaseDb ParameterAddOutString(string name, int size)
        {
            DbParameter param = ParameterAdd(name);
            param.Direction = ParameterDirection.Output;
            param.DbType = DbType.String;
            param.Size = size;
            return this;
        }
        #endregion

        /// <param name="idFieldName">where的字段名 如："UserName"</param>
        /// <param name="idFieldValue">where的字段值 如："用户名"</param>
        public int ExecuteUpdate<T>(string tableName, string idFieldName, T idFieldValue)
        {
            // Builds the SET list from the parameters added since Start, one column per parameter,
            // named after it. Example: after ParameterAdd("Name","x") and ParameterAdd("Age",3),
            // calling with ("Users","Id",7) runs UPDATE Users SET Name=@Name,Age=@Age WHERE
            // Id=@Id. With no parameters there is nothing to set, so it throws.
            if (Parameters.Count == 0)
            {
                throw new CeException(RCode.ArgumentNull, "无任何更新内容");
            }

            var str = new System.Text.StringBuilder(256);
            str.Append("UPDATE ").Append(tableName).Append(" SET ");
            foreach (DbParameter p in Parameters)
            {
                str.Append(p.ParameterName).Append("=@").Append(p.ParameterName).Append(',');
                // For a parameter whose direction is not Input, a second item @name=name is
                // appended right after name=@name.
                if (p.Direction != ParameterDirection.Input)
                {
                    str.Append('@').Append(p.ParameterName).Append('=').Append(p.ParameterName).Append(',');
                }
            }
            // Drops the trailing comma left by the last item.
            str.Remove(str.Length - 1, 1);

            // The key parameter is added only after the loop so it is not written into the SET
            // list itself.
            ParameterAdd(idFieldName, idFieldValue);
            str.Append(" WHERE ").Append(idFieldName).Append("=@").Append(idFieldName);
            return ExecuteNonQuery(str.ToString());
        }

        public int ExecuteNonQuery()
        {
            // Runs whatever text and parameters the command currently holds; unlike the reader
            // calls, it does not close a pending reader first.
            return Command.ExecuteNonQuery();
        }
        public int ExecuteNonQuery(string commandText)
        {
            Command.CommandText = commandText;
            return Command.ExecuteNonQuery();
        }
        public object ExecuteScalar()
        {
            return Command.ExecuteScalar();
        }
        public object ExecuteScalar(string commandText)
        {
            Command.CommandText = commandText;
            return Command.ExecuteScalar();
        }
        public DbDataReader ExecuteReader(string commandText)
        {
            return ExecuteReader(commandText, CommandBehavior.Default);
        }
        public DbDataReader ExecuteReader(string commandText, CommandBehavior behavior)
        {
            DataReaderEnd();
            Command.CommandText = commandText;
            return ExecuteReader(behavior);
        }
        /// <summary>
        /// 忘记Close()或Dispose()上一次自由创建的DbDataReader，那系统要到Finalize时才能回收它，引起未知错误。
        /// 如果没有主动显式调用上一个DbDataReader.Close()，BaseDb会自动调用，
        /// 在DbDataReader.IsClosed == false时，results.Close()将关闭此阅读器。
        /// </summary>
        public DbDataReader ExecuteReader(CommandBehavior behavior)
        {
            DataReaderEnd();
            // The reader stays open after return; the next reader call, Start, BeginTransaction or
            // Commit closes it if the caller has not.
            return LastDataReader = Command.ExecuteReader(behavior);
        }
        public DataTable ExecuteDataTable(string commandText)
        {
            // Fills a whole DataTable through a fresh adapter, so no reader stays pending; the
            // adapter is disposed but the shared command is not.
            Command.CommandText = commandText;
            var dt = new DataTable();
            using (DbDataAdapter adap = NewDataAdapter)
            {
                adap.SelectCommand = Command;
                adap.Fill(dt);
            }
            return dt;
        }
        public DataTable ExecuteDataTable(IPagination pagination)
        {
            //P_PaginationSearch(
            //@Source				用来建立结果集的 SELECT 语句、表名或视图名。如果是递归查询的情况，则为WITH语句查询语句(SELECT ...)
            //@SelectColumns		@Source 中要返回的列名或表达式涉及的列名，用逗号分隔。
            //@OrderColumns			指定排序的列表，用逗号分隔。多个排序列依次作用。
            //@WhereBy				搜索条件。 不包含 @WhereBy 的 'WHERE' 关键字 (T-SQL) 。
            //@PageLength			指定的分页大小(行数)
            //@PageIndex			0首页，-1末页，.......

            Command.CommandType = CommandType.StoredProcedure;
            // Calls the stored procedure described above, passing the IPagination values by name;
            // OrderColumns falls back to SelectColumns when null. Parameters already on the
            // command are not cleared here, so this relies on Start having cleared them.
            ParameterAdd("Source", pagination.Source);
            ParameterAdd("SelectColumns", pagination.SelectColumns);
            ParameterAdd("OrderColumns", pagination.OrderColumns ?? pagination.SelectColumns);
            ParameterAdd("WhereBy", pagination.WhereBy);
            ParameterAdd("PageLength", pagination.PageLength);
            ParameterAdd("PageIndex", pagination.PageIndex);

            return ExecuteDataTable("P_PaginationSearch");
        }

        public T ExecuteEntity<T>() where T : class, IEntityInitialize, new()
        {
            // SingleRow asks the provider for at most one row; null is returned when the query
            // yields none. The reader is left open as LastDataReader.
            var re = ExecuteReader(CommandBehavior.SingleRow);
            if (re.Read())
            {
                var obj = new T();
                obj.DataInitialize(re);
                return obj;
            }
            return null;
        }
        public T ExecuteEntity<T>(string commandText) where T : class, IEntityInitialize, new()
        {
            var re = ExecuteReader(commandText, CommandBehavior.SingleRow);
            if (re.Read())
            {
                var obj = new T();
                obj.DataInitialize(re);
                return obj;
            }
            return null;
        }
        public List<T> ExecuteEntities<T>() where T : IEntityInitialize, new()
        {
            // Maps every row of the first result set into a new T through DataInitialize; an empty
            // result gives an empty list, never null.
            var res = new List<T>();
            IDataReader re = ExecuteReader(CommandBehavior.SingleResult);
            while (re.Read())
            {
                T t = new T();
                t.DataInitialize(re);
                res.Add(t);
            }
            return res;
        }
        public List<T> ExecuteEntities<T>(string commandText) where T : IEntityInitialize, new()
        {
            var res = new List<T>();
            IDataReader re = ExecuteReader(commandText, CommandBehavior.SingleResult);
            while (re.Read())
            {
                T t = new T();
                t.DataInitialize(re);
                res.Add(t);
            }
            return res;
        }
        #endregion

        /// <summary>
        /// 提交事务，只能调用一次。
        /// </summary>
        public void Commit()
        {
            // Closes a pending reader before committing; Transaction must already be set by
            // BeginTransaction or by the transaction constructor.
            DataReaderEnd();
            Transaction.Commit();
        }

        /// <summary>
        /// 始终调用Dispose释放连接，包括成功提交，出错回滚后Dispose。
        /// </summary>
        public void Dispose()
        {
            // Disposes the command and the connection whichever constructor was used, including a
            // connection or transaction passed in by the caller; clearing Transaction makes
            // IsTransaction read false.
            Command.Dispose();
            Connection.Dispose();
            Transaction = null;
        }

        public void Dispose(bool commitTrans)
        {
            // With commitTrans false, nothing is committed before the connection is disposed.
            if (commitTrans)
                Commit();
            Dispose();
        }

        /// <summary>
        /// 忘记Close()或Dispose()上一次的DbDataReader，那系统要到Finalize时才能回收它，引起未知错误。
        /// 如果没有主动显式调用上一个DbDataReader.Close()，BaseDb会自动调用，如果results.IsClosed == false，则将关闭此阅读器。
        /// </summary>
        private void DataReaderEnd()
        {
            // Does nothing when no reader is pending, so it can run before every statement;
            // clearing the field keeps an already handled reader from being closed again.
            if (LastDataReader != null)
            {
                if (!LastDataReader.IsClosed)
                {
                    LastDataReader.Close();
                }

                LastDataReader = null;
            }
        }

        /// <summary>
        /// 尝试数据库连接
        /// </summary>
        /// <returns>如果连接出现异常反馈异常，否则返回Null</returns>
        public static Exception TryConnection(DbConnection connect, Int32 connectionTimeout)
        {
            // Opens the connection on a background thread and waits on the event, so the wait can
            // end even while Open is still blocking. Returns the exception thrown by Open, or null
            // when it succeeded.
            AutoResetEvent resetEvent = new AutoResetEvent(false);
            Exception connectException = null;
            Thread connectThread = new Thread((o) =>
            {
                try
                {
                    connect.Open();
                }
                catch (Exception ex)
                {
                    connectException = ex;
                }
                finally
                {
                    resetEvent.Set();
                }
            });
            connectThread.IsBackground = true;
            connectThread.Start();
            // Waits connectionTimeout seconds plus half a second of slack; for example, 15 gives
            // 15500 ms.
            if (resetEvent.WaitOne((connectionTimeout * 1000) + 500))
            {
                return connectException;
            }
            // On timeout the worker thread is aborted from a pool thread so this method returns at
            // once; any exception from Abort is swallowed.
            ThreadPool.QueueUserWorkItem(x => {
                try
                {
                    ((Thread)x).Abort();
                }
                catch { }
            }, connectThread);
            return new Exception("连接超时，请确认服务器地址和端口(如果服务器修改了默认端口时)是否正确。");
        }

        /// <summary>
        /// Describes one call to P_PaginationSearch; each member is passed as the procedure
        /// parameter of the same name.
        /// </summary>
        public interface IPagination
        {
            string Source { get; }
            string SelectColumns { get; }
            string OrderColumns { get; }
            string WhereBy { get; }
            int PageLength { get; }
            int PageIndex { get; }
        }

        #endregion
    }
}
