/*
 * Entry point for the TianCai POS database. It accepts only the SqlClient provider type. It
 * validates a connection by its type, by a connection test and by the presence of three known
 * tables, then hands out the update script and the report gatherer for that database.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using RalneLio.CE.Database;
using RalneLio.CE.Server.Business.Pos.TianCai.ReportGather;

namespace RalneLio.CE.Server.Business.Pos.TianCai
{
    public class Database : IDatabase
    {
        public bool IsSupport(Setting.Pos.DbProviderType providerType) { return providerType == Setting.Pos.DbProviderType.System_Data_SqlClient; }
        public void IsSupport(DbConnection connection)
        {
            if (!(connection is SqlConnection)) throw new Exception("与天财商龙餐饮软件的对接暂时不支持指定的数据库(支持SqlServer数据库)");
            var ex = BaseDb.TryConnection(connection, 3);
            if (ex != null) throw new InvalidOperationException("不是有效的数据库连接!\r\n" + ex.Message, ex);
            var db = new SqlDb(connection);
            // The count of matching sysobjects names must be exactly 3. A null result or any other
            // count rejects the connection; names are compared under the server's collation.
            var value = db.ExecuteScalar("select count(1) from sysobjects where [name]='TCF_TS' or [name]='tcf_bs' or [name]='TCF_SS'");
            if (value == null || (int) value != 3) throw new InvalidOperationException("不是天财商龙数据库");
        }

        public IUpdateScript NewUpdateScript { get { return new UpdateScript(); } }
        public IReportGather NewReportGather { get { return new ReportGatherBLL(); } }
    }
}
