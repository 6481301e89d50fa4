/*
 * Binds BaseDb to SQLite: the overrides supply SQLite connection and adapter objects. A static
 * connection string, set by ConnectionSet, feeds every parameterless constructor, so ConnectionSet
 * must run before new CoreDB() or BaseBLL.Open.
 */
using RalneLio.CE.Database;
using System.Data.Common;
using System.Data.SQLite;

namespace RalneLio.CE.Server.Business.Core
{
    public class CoreDB : BaseDb
    {
        /// <summary>获取一个新的数据库连接</summary>
        public static DbConnection NewConnected { get { return new CoreDB().Connection; } }
        /// <summary>获取数据库连接字符串</summary>
        public static string ConnectionString { get; private set; }

        /// <summary>设置数据库连接路径</summary>
        /// <param name="dbFilePath">数据库文件路径</param>
        public static string ConnectionSet(string dbFilePath)
        {
            // For example, dbFilePath "app.db" yields "Data Source=app.db;Version=3;", which is
            // both stored and returned.
            string result = "Data Source=" + dbFilePath + ";Version=3;";
            ConnectionString = result;
            return result;
        }

        public CoreDB() : base(ConnectionString) { }
        public CoreDB(string connectionString) : base(connectionString) { }
        public CoreDB(DbTransaction trans) : base(trans) { }
        public CoreDB(DbConnection connection) : base(connection) { }

        protected override DbConnection NewConnection { get { return new SQLiteConnection(); } }
        protected override DbDataAdapter NewDataAdapter { get { return new SQLiteDataAdapter(); } }
    }
}
