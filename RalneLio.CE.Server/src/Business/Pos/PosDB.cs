/*
 * Gives the Pos database its connections and data adapters from one shared DbProviderFactory,
 * picked once from the configured provider name with underscores turned into dots
 * (System_Data_SqlClient becomes System.Data.SqlClient); NewConnect builds an unopened connection
 * with the configured string, and NewConnected opens one, disposing it if Open throws.
 */
using System;
using System.Data.Common;

using RalneLio.CE.Database;

namespace RalneLio.CE.Server.Business.Pos
{
	/// <summary>Pos数据库核心类</summary>
	public class PosDB : BaseDb
	{
		#region 静态构造函数
		/// <summary>核心类的实例化工厂</summary>
		static public DbProviderFactory Factory;

		static PosDB()
		{
			// With provider None the factory stays null, so a provider must be configured before
			// any connection or adapter is requested.
			if (Setting.Pos.Provider != Setting.Pos.DbProviderType.None)
				Factory = DbProviderFactories.GetFactory(Setting.Pos.Provider.ToString().Replace('_', '.'));			
		}
		#endregion

		/// <summary>新建连接</summary>
		protected override DbConnection NewConnection { get { return NewConnect; } }
		/// <summary>数据适配器</summary>
		protected override DbDataAdapter NewDataAdapter { get { return Factory.CreateDataAdapter(); } }

		public PosDB() : base(Setting.Pos.Connection) { }
		public PosDB(DbTransaction trans) : base(trans) { }

		/// <summary>新建连接</summary>
		static public DbConnection NewConnect
		{
			get
			{
				var conn = Factory.CreateConnection();
				conn.ConnectionString = Setting.Pos.Connection;
				return conn;
			}
		}

		/// <summary>新建连接(已打开)</summary>
		static public DbConnection NewConnected
		{
			get 
			{ 
				var conn = NewConnect;
				try
				{
					conn.Open();
					return conn;
				}
				catch { conn.Dispose(); throw; }
			}
		}
	}
}
