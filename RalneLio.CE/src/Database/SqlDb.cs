using System.Data.Common;
using System.Data.SqlClient;

namespace RalneLio.CE.Database
{
    /// <summary>
    ///  Sql数据库
    /// </summary>
    public class SqlDb : BaseDb
    {
        /// <summary>
        /// 数据库连接类型
        /// </summary>
        protected override DbConnection NewConnection
        {
            // Supplies the SqlClient connection type to the provider-neutral base class.
            get { return new SqlConnection(); }
        }
        /// <summary>
        /// 数据库操作
        /// </summary>
        protected override DbDataAdapter NewDataAdapter
        {
            // Supplies the SqlClient data adapter type that goes with NewConnection.
            get { return new SqlDataAdapter(); }
        }

        /// <summary>
        /// 使用连接字符串初始化
        /// </summary>
        public SqlDb(string connectionString) : base(connectionString) { }
        /// <summary>
        /// 使用连接对象初始化
        /// </summary>
        public SqlDb(DbConnection connection) : base(connection) { }
        /// <summary>
        /// 使用事务对象初始化
        /// </summary>
        public SqlDb(DbTransaction trans) : base(trans) { }
    }
}
