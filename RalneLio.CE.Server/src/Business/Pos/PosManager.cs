/*
 * Picks the adapter for the configured POS system and builds ADO.NET connections to its database.
 * Get creates a new adapter on each call, and Current repeats the lookup on every access, so a
 * changed Setting.Pos.Type takes effect at once. CheckConfig passes a connection to the adapter's
 * IsSupport and ignores any return value.
 */
using System;
using System.Data.Common;
using static RalneLio.CE.Server.Setting.Pos;

namespace RalneLio.CE.Server.Business.Pos
{
    /// <summary>
    /// POS 数据库的管理
    /// </summary>
    public class PosManager
    {
        public static class Database
        {
            /// <summary>
            /// 当前配置的 POS 数据库(Setting.Pos.Type)
            /// </summary>
            public static IDatabase Current { get { return Get(Setting.Pos.Type); } }

            /// <summary>
            /// 检查 POS 数据库的连接，不符合时抛出异常
            /// </summary>
            public static void CheckConfig(PosType posType, DbConnection connection)
            {
                Get(posType).IsSupport(connection);
            }

            /// <summary>
            /// 创建 POS 数据库的连接，没有用户名时使用 Windows 身份验证
            /// </summary>
            public static DbConnection ConnectionCreate(DbProviderType providerType, string server, string database, string user, string password)
            {
                // The enum member's underscores become dots to form the provider invariant name; a
                // member named System_Data_SqlClient would give System.Data.SqlClient.
                var factory = DbProviderFactories.GetFactory(providerType.ToString().Replace('_', '.'));
                var builder = factory.CreateConnectionStringBuilder();
                builder["Data Source"] = server;
                builder["Initial Catalog"] = database;
                // A null or empty user selects Windows authentication, and the password is then
                // not set.
                if (string.IsNullOrEmpty(user))
                    builder["Integrated Security"] = true;
                else
                {
                    builder["User ID"] = user;
                    builder["Password"] = password;
                }
                var connection = factory.CreateConnection();
                connection.ConnectionString = builder.ConnectionString;
                return connection;
            }

            static IDatabase Get(PosType posType)
            {
                // Hotspot and HotspotOld share one adapter; any other value yields null, so
                // Current returns null and CheckConfig throws NullReferenceException.
                switch (posType)
                {
                    case PosType.Hotspot:
                    case PosType.HotspotOld:
                        return new RalneLioOld.Database();
                    case PosType.ShiChuan:
                        return new ShiChuan.Database();
                    case PosType.TianCai:
                        return new TianCai.Database();
                    case PosType.KeMaiTTYS:
                        return new KeMaiTTYS.Database();
                    case PosType.YueChen_MeiShiZhuanJia:
                        return new YueChen.MeiShiZhuanJia.Database();
                    default:
                        return null;
                }
            }
        }
    }
}
