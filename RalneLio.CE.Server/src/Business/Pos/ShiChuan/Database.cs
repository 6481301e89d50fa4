/*
 * Recognises a ShiChuan restaurant database and supplies its upgrade script and report gatherer;
 * only the SqlClient provider is accepted, and a connection passes only if it is a SqlConnection,
 * connects, and holds objects named orders, Payoff and Detail.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Common;

using RalneLio.CE.Server.Business.Pos.ShiChuan.ReportGather;

using RalneLio.CE.Database;

namespace RalneLio.CE.Server.Business.Pos.ShiChuan
{
	public class Database : IDatabase
	{
		/// <summary>当前支持的数据库</summary>
		public bool IsSupport(Setting.Pos.DbProviderType providerType)
		{
			return providerType == Setting.Pos.DbProviderType.System_Data_SqlClient;
		}

		/// <summary>支持的数据库连接(无法支持则抛出异常)</summary>
		public void IsSupport(DbConnection connection)
		{
			if (!(connection is SqlConnection)) throw new Exception("与石川餐饮软件的对接暂时不支持指定的数据库(支持SqlServer数据库)");

			var ex = BaseDb.TryConnection(connection, 3);
			if (null != ex) throw new InvalidOperationException("不是有效的数据库连接!\r\n" + ex.Message, ex);

			BaseDb db = new SqlDb(connection);
			// The count must be exactly 3, one object for each of the three names.
			var val = db.ExecuteScalar("select count(1) from sysobjects where [name]='orders' or [name]='Payoff' or [name]='Detail'");
			if (val == null || (int)val != 3) throw new InvalidOperationException("不是石川数据库");
		}

		/// <summary>数据库升级脚本</summary>
		public IUpdateScript NewUpdateScript { get { return new UpdateScript(); } }


		/// <summary>新建报表采集</summary>
		public IReportGather NewReportGather { get { return new ReportGatherBLL(); } }
	}
}
