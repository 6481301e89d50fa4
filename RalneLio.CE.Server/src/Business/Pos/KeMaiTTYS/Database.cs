/*
 * Recognises a SQL Server point-of-sale database by its tables and hands out the update script and
 * report gatherer that work with it.
 */
using RalneLio.CE.Database;
using RalneLio.CE.Server.Business.Pos.KeMaiTTYS.ReportGather;
using static RalneLio.CE.Server.Setting.Pos;
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace RalneLio.CE.Server.Business.Pos.KeMaiTTYS
{
    /// <summary>科脉-老天天饮食数据库的必要操作</summary>
    public class Database : RalneLio.CE.Server.Business.IDatabase
    {
        public bool IsSupport(DbProviderType providerType)
        {
            return providerType == DbProviderType.System_Data_SqlClient;
        }

        /// <summary>
        /// Returns normally only when the connection is a SqlConnection, TryConnection reports no
        /// error, and all three expected tables exist. Each failure throws with its own message.
        /// </summary>
        public void IsSupport(DbConnection connection)
        {
            if (!(connection is SqlConnection)) throw new Exception("旧版餐饮软件目前不支持指定的数据库(支持SqlServer数据库)");

            Exception e = BaseDb.TryConnection(connection, 3);
            if (e != null) throw new InvalidOperationException("不是有效的数据库连接\r\n" + e.Message, e);

            //找到数据特点
            SqlDb db = new SqlDb(connection);
            object objTableCount = db.ExecuteScalar("select count(*) from sysobjects where [name]='d_t_bill_pay0' or [name]='d_t_food_Bill0' or [name]='c_t_food'");
            // COUNT(*) yields an int, so the cast holds; any count other than 3 is rejected.
            if (objTableCount == null || (int)objTableCount != 3) throw new InvalidOperationException("不是科脉-天天饮食数据库");
        }

        public IUpdateScript NewUpdateScript { get { return new UpdateScript(); } }

        public IReportGather NewReportGather { get { return new ReportGatherBLL(); } }
    }
}
