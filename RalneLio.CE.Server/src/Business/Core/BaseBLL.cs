/*
 * Gives business classes a lazily opened CoreDB and lets DAL classes reach it through their BLL.
 * Methods wrap their work in using(Open) or using(OpenTransaction). The call that creates DB
 * returns this, so disposal closes and clears it. A BLL built on a caller's CoreDB gets null
 * instead and leaves that connection open.
 */
using RalneLio.CE.Database;
using System;

namespace RalneLio.CE.Server.Business.Core
{
    public class BaseBLL : IDisposable
    {
        internal CoreDB DB;

        protected IDisposable Open
        {
            get { if (DB == null) { DB = new CoreDB(); return this; } else { return null; } }
        }

        protected IDisposable OpenTransaction
        {
            get
            {
                // Without a DB, this instance owns both the new CoreDB and its transaction. With
                // an open DB and no transaction, only the new transaction is returned for
                // disposal. Inside an existing transaction, null leaves the commit to the outer
                // owner.
                if (DB == null) { DB = new CoreDB(); DB.BeginTransaction(); return this; }
                else { if (!DB.IsTransaction) return DB.BeginTransaction(); else return null; }
            }
        }

        protected void Command(IDisposable transaction) { if (transaction != null) DB.Transaction.Commit(); }
        protected T Command<T>(IDisposable transaction, T t) { Command(transaction); return t; }

        void IDisposable.Dispose() { if (DB != null) { DB.Dispose(); DB = null; } }

        protected BaseBLL() { }
        protected BaseBLL(CoreDB db) { DB = db; }
    }

    class BaseDAL<T> where T : BaseBLL
    {
        protected T BLL;
        protected BaseDb DB { get { return BLL.DB; } }

        protected BaseDAL(T bll) { BLL = bll; }
        protected BaseDb Start() { return BLL.DB.Start(); }
        protected BaseDb Start(string commandText) { return BLL.DB.Start(commandText); }
        protected BaseDb Start(System.Data.CommandType commandType) { return BLL.DB.Start(commandType); }
    }
}
