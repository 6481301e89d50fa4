/*
 * Recognises the older SQL Server restaurant database by its tables and supplies the update script
 * and report gatherer for it.
 */
using RalneLio.CE.Server.Business.Pos.RalneLioOld.ReportGather;
using static RalneLio.CE.Server.Setting.Pos;
using System;
using System.Data.Common;
using System.Data.SqlClient;
using RalneLio.CE.Database;

namespace RalneLio.CE.Server.Business.Pos.RalneLioOld
{
    /// <summary>旧版餐饮软件的数据库</summary>
    public class Database : RalneLio.CE.Server.Business.IDatabase
    {
        public bool IsSupport(DbProviderType providerType)
        {
            return providerType == DbProviderType.System_Data_SqlClient;
        }

        /// <summary>
        /// The checks run in order, and each one throws on failure: not a SqlConnection, a failed
        /// TryConnection, then the table count.
        /// </summary>
        public void IsSupport(DbConnection connection)
        {
            // SQLite 不被支持与合并收集系统的对接
            if (!(connection is SqlConnection)) throw new Exception("旧版示例餐饮软件目前不支持指定的数据库(支持SqlServer数据库)");

            //连通是否有效
            Exception e = BaseDb.TryConnection(connection, 3);
            if (e != null) throw new InvalidOperationException("不是有效的数据库连接!\r\n" + e.Message, e);

            //找到数据特点
            SqlDb db = new SqlDb(connection);
            object objTableCount = db.ExecuteScalar("SELECT COUNT(1) FROM sysobjects WHERE [name]='tbEat' OR [name]='tbEatList' OR [name]='tbEatPay'");

            // Exactly three matching names in sysobjects are required; COUNT(1) returns an int, so
            // the cast holds.
            if (objTableCount == null || (int)objTableCount != 3) throw new InvalidOperationException("不是示例餐饮软件的数据库！");
        }

        /// <summary>
        /// Each access builds a new instance.
        /// </summary>
        public IUpdateScript NewUpdateScript { get { return new UpdateScript(); } }

        public IReportGather NewReportGather { get { return new ReportGatherBLL(); } }
    }
}
