/*
 * Entry point for the MeiShiZhuanJia POS database. It accepts only the SqlClient provider type. A
 * connection must be a SqlConnection and pass the connection test, and it must contain both the
 * pos_tranPay and pos_tranFlow tables. It then hands out the update script and report gatherer.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using RalneLio.CE.Database;
using RalneLio.CE.Server.Business.Pos.YueChen.MeiShiZhuanJia.ReportGather;

namespace RalneLio.CE.Server.Business.Pos.YueChen.MeiShiZhuanJia
{
    public class Database : IDatabase
    {
        public bool IsSupport(Setting.Pos.DbProviderType providerType) { return providerType == Setting.Pos.DbProviderType.System_Data_SqlClient; }
        public void IsSupport(DbConnection connection)
        {
            if (!(connection is SqlConnection)) throw new Exception("与美食专家餐饮软件的对接暂时不支持指定的数据库(支持SqlServer数据库)");
            var ex = BaseDb.TryConnection(connection, 3);
            if (ex != null) throw new InvalidOperationException("不是有效的数据库连接!\r\n" + ex.Message, ex);
            var db = new SqlDb(connection);
            // The script returns 0 when either table is missing and 1 when both exist, so the int
            // cast always receives one of these two values.
            var value = db.ExecuteScalar("IF (OBJECT_ID('pos_tranPay') IS NULL OR OBJECT_ID('pos_tranFlow') IS NULL) SELECT 0 ELSE SELECT 1;");
            if ((int) value != 1) throw new InvalidOperationException("您所选择的不是美食专家餐饮软件的数据库！");
        }

        public IUpdateScript NewUpdateScript { get { return new UpdateScript(); } }
        public IReportGather NewReportGather { get { return new ReportGatherBLL(); } }
    }
}
