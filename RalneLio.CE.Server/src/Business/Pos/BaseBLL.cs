/*
 * Gives POS report classes a PosDB connection and a lazily created DAL of type TDAL that always
 * points at that connection. Open and OpenTransaction replace DB whenever it is null or its
 * connection is not open, returning this so disposal closes it. With a live connection they return
 * null, or a new transaction if none is running.
 */
using RalneLio.CE.Database;
using RalneLio.CE.Server.Business.Core;
using System;

namespace RalneLio.CE.Server.Business.Pos
{
    public class BaseBLL<TDAL> : IDisposable where TDAL : IDataAccess, new()
    {
        private BaseDb _DB;
        private TDAL _DAL;
        public BaseDb DB
        {
            get { return _DB; }
            // Open assigns through this setter, so an existing DAL is rebound to each new PosDB.
            set { _DB = value; if (_DAL != null) _DAL.DB = _DB; }
        }
        protected TDAL DAL
        {
            get
            {
                if (_DAL == null)
                {
                    // For a value-type TDAL the default value is used; for a class, a new instance
                    // is built.
                    _DAL = default(TDAL) != null ? default(TDAL) : new TDAL();
                    _DAL.DB = DB;
                }
                return _DAL;
            }
        }
        protected IDisposable Open
        {
            get
            {
                if (_DB == null || _DB.Connection.State != System.Data.ConnectionState.Open)
                {
                    DB = new PosDB(); return this;
                }
                else return null;
            }
        }

        protected IDisposable OpenTransaction
        {
            get
            {
                if (_DB == null || _DB.Connection.State != System.Data.ConnectionState.Open)
                {
                    DB = new PosDB(); DB.BeginTransaction(); return this;
                }
                else { if (!DB.IsTransaction) return DB.BeginTransaction(); else return null; }
            }
        }

        protected void Command(IDisposable transaction) { if (transaction != null) DB.Transaction.Commit(); }
        protected T Command<T>(IDisposable transaction, T t) { Command(transaction); return t; }

        void IDisposable.Dispose() { if (_DB != null) { _DB.Dispose(); _DB = null; } }

        protected BaseBLL() { }
        protected BaseBLL(PosDB db) { DB = db; }
    }
}
