/*
 * Reads and writes the Setting table, keyed by a type and key pair, on behalf of SettingBLL. Every
 * method builds its command through Start on the BLL's current CoreDB, so the BLL must open DB
 * first and is responsible for closing it. Reads return values as strings, grouped into a
 * type-to-key-to-value dictionary. Writes stamp Setting_Updated with the local time so that
 * Get(DateTime) can pick up later changes.
 */
using RalneLio.CE.Database;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;

namespace RalneLio.CE.Server.Business.Core.Setting.DataAccess
{
    class SettingDAL : BaseDAL<SettingBLL>
    {
        /// <summary>获取设置值,不存在返回 NULL</summary>
        public string Get(string Setting_Type, string Setting_Key)
        {
            // ExecuteScalar yields null when no row matches, and the as-cast also turns a
            // non-string stored value into null, so a missing row and a non-string value both come
            // back as null.
            return Start("SELECT Setting_Value FROM Setting WHERE Setting_Type=@Setting_Type AND Setting_Key=@Setting_Key")
                               .ParameterAdd("Setting_Type", Setting_Type)
                               .ParameterAdd("Setting_Key", Setting_Key)
                               .ExecuteScalar() as string;
        }

        /// <summary>返回全部的设置信息</summary>
        public Dictionary<string, Dictionary<string, string>> Get()
        {
            Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>();
            string type; Dictionary<string, string> d;
            // Rows arrive in no particular order, so each row looks up or creates its type's inner
            // dictionary. A type/key pair seen twice would make Dictionary.Add throw.
            DbDataReader reader = Start().ExecuteReader(@"SELECT * FROM Setting");
            while (reader.Read())
            {
                type = reader["Setting_Type"] as string;
                if (result.ContainsKey(type)) d = result[type];
                else { result.Add(type, d = new Dictionary<string, string>()); }
                d.Add(reader["Setting_Key"] as string, reader["Setting_Value"] as string);
            }
            return result;
        }

        /// <summary>返回指定时间之后的设置的全部信息</summary>
        public Dictionary<string, Dictionary<string, string>> Get(DateTime setting_Updated)
        {
            Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>();
            // The comparison is strictly later than setting_Updated, so a row stamped at exactly
            // that instant is left out.
            DbDataReader reader = Start().ParameterAdd("Setting_Updated", setting_Updated)
                                        .ExecuteReader(@"SELECT * FROM Setting WHERE Setting_Updated > @Setting_Updated ORDER BY Setting_Type");
            // Grouping relies on ORDER BY Setting_Type keeping each type's rows together. The
            // first row seeds type and d, each change of type stores the finished dictionary, and
            // the last group is stored after the loop. Rows (A,k1),(A,k2),(B,k3) store A={k1,k2}
            // when B appears, then B={k3} at the end; no rows give an empty result.
            if (reader.Read())
            {
                string type2;
                string type = reader["Setting_Type"] as string;
                Dictionary<string, string> d = new Dictionary<string, string>();
                d.Add(reader["Setting_Key"] as string, reader["Setting_Value"] as string);
                while (reader.Read())
                {
                    if ((type2 = reader["Setting_Type"] as string) != type)
                    {
                        result.Add(type, d);
                        type = type2;
                        d = new Dictionary<string, string>();
                    }
                    d.Add(reader["Setting_Key"] as string, reader["Setting_Value"] as string);
                }
                result.Add(type, d);
            }
            return result;
        }

        /// <summary>添加设置项</summary>
        public int Add(string Setting_Type, string Setting_Key, string Setting_Value)
        {
            // Always inserts a new row. The return value is the affected-row count, which
            // SettingBLL.Add turns into a bool.
            return Start("INSERT INTO Setting(Setting_Type,Setting_Key,Setting_Value,Setting_Updated) VALUES(@Type,@Key,@Value,@Updated)")
                          .ParameterAdd("Type", Setting_Type)
                          .ParameterAdd("Key", Setting_Key)
                          .ParameterAdd("Value", Setting_Value)
                          .ParameterAdd("Updated", DateTime.Now)
                          .ExecuteNonQuery();
        }
        /// <summary>添加设置项</summary>
        public int Add(string Setting_Type, string Setting_Key, object Setting_Value)
        {
            // Same insert, but the value is bound as an object for the provider to convert;
            // SettingBLL.Add calls this overload.
            return Start("INSERT INTO Setting(Setting_Type,Setting_Key,Setting_Value,Setting_Updated) VALUES(@Type,@Key,@Value,@Updated)")
                          .ParameterAdd("Type", Setting_Type)
                          .ParameterAdd("Key", Setting_Key)
                          .ParameterAdd("Value", Setting_Value)
                          .ParameterAdd("Updated", DateTime.Now)
                          .ExecuteNonQuery();
        }

        /// <summary>更新设置</summary>
        /// <param name="arg">需要更新的设置值</param>
        public void Update(Dictionary<string, Dictionary<string, string>> arg)
        {
            // Binds the statement once and keeps the type, key and value parameters, so each pair
            // only reassigns their values and re-executes through DB. All rows share one
            // Setting_Updated stamp.
            DbParameter type, key, value;
            Start("UPDATE [Setting] SET [Setting_Value] = @Setting_Value,[Setting_Updated] = @Setting_Updated WHERE [Setting_Type] = @Setting_Type AND [Setting_Key] = @Setting_Key;")
              .ParameterAdd("Setting_Type", out type).ParameterAdd("Setting_Key", out key).ParameterAdd("Setting_Value", out value).ParameterAdd("Setting_Updated", DateTime.Now);
            // Pairs that match no existing row update nothing and are not inserted.
            foreach (var x in arg)
            {
                type.Value = x.Key;
                foreach (var y in x.Value)
                {
                    key.Value = y.Key; value.Value = y.Value;
                    DB.ExecuteNonQuery();
                }
            }
        }
        /// <summary>更新设置</summary>
        public void Update(string Setting_Type, string Setting_Key, string Setting_Value)
        {
            // Updates zero rows, without error, when the type/key pair does not exist.
            Start("UPDATE [Setting] SET [Setting_Value] = @Setting_Value,[Setting_Updated] = @Setting_Updated WHERE [Setting_Type] = @Setting_Type AND [Setting_Key] = @Setting_Key;")
                .ParameterAdd("Setting_Type", Setting_Type).ParameterAdd("Setting_Key", Setting_Key).ParameterAdd("Setting_Value", Setting_Value).ParameterAdd("Setting_Updated", DateTime.Now)
                .ExecuteNonQuery();
        }

        /// <summary>删除设置,返回受影响的行数</summary>
        public int Delete(string Setting_Type, string Setting_Key)
        {
            return Start("DELETE FROM Setting WHERE Setting_Type=@Type AND Setting_Key=@Key")
                         .ParameterAdd("Type", Setting_Type)
                         .ParameterAdd("Key", Setting_Key)
                         .ExecuteNonQuery();
        }

        internal SettingDAL(SettingBLL bll) : base(bll) { }
    }
}
