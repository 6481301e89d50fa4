/*
 * Public entry point for the Setting table: each method opens a connection, calls SettingDAL, and
 * stores the result in a local. The result is therefore complete before the using block disposes
 * the connection. A SettingBLL built on a caller's CoreDB runs every call on that connection and
 * leaves it open. The batch Update runs inside a transaction so that its rows commit together.
 */
using RalneLio.CE.Database;
using RalneLio.CE.Server.Business.Core;
using RalneLio.CE.Server.Business.Core.Setting.DataAccess;
using System;
using System.Collections.Generic;

namespace RalneLio.CE.Server.Business.Core.Setting
{
    /// <summary>系统设置.侦测设置</summary>
    public class SettingBLL : BaseBLL
    {
        SettingDAL _DAL;

        /// <summary>添加设置项</summary>
        /// <param name="Setting_Type">设置分组</param>
        /// <param name="Setting_Key">分组内部 KEY</param>
        /// <param name="Setting_Value">设置的值</param>
        public bool Add(string Setting_Type, string Setting_Key, object Setting_Value)
        {
            bool result;
            // True when at least one row was inserted.
            using (Open) { result = DAL.Add(Setting_Type, Setting_Key, Setting_Value) > 0; }
            return result;
        }

        /// <summary>更新设置</summary>
        /// <param name="arg">需要更新的设置值</param>
        public void Update(Dictionary<string, Dictionary<string, string>> arg)
        {
            // Command commits only when this call began the transaction. An exception before it
            // skips the commit, and inside a caller's transaction the commit is left to that
            // caller.
            using (IDisposable trans = OpenTransaction)
            {
                DAL.Update(arg); Command(trans);
            }
        }

        /// <summary>更新设置</summary>
        public void Update(string settingType, string settingKey, string settingValue)
        {
            using (Open) { DAL.Update(settingType, settingKey, settingValue); }
        }

        /// <summary>删除设置,返回受影响的行数</summary>
        public int Delete(string Setting_Type, string Setting_Key)
        {
            int result;
            using (Open) { result = DAL.Delete(Setting_Type, Setting_Key); }
            return result;
        }

        /// <summary>获取设置值.不存在返回 NULL</summary>
        public string Get(string Setting_Type, string Setting_Key)
        {
            string result;
            using (Open) { result = DAL.Get(Setting_Type, Setting_Key); }
            return result;
        }

        /// <summary>获取全部设置,如果没有设置返回值是空的集合,不是 NULL</summary>
        public Dictionary<string, Dictionary<string, string>> Get()
        {
            Dictionary<string, Dictionary<string, string>> result;
            using (Open) { result = DAL.Get(); }
            return result;
        }

        /// <summary>获取在指定时间之后被更新过的全部设置,如果没有设置返回值是空的集合,不是 NULL</summary>
        public Dictionary<string, Dictionary<string, string>> Get(DateTime settingUpdated)
        {
            Dictionary<string, Dictionary<string, string>> result;
            using (Open) { result = DAL.Get(settingUpdated); }
            return result;
        }
        /// <summary>
        /// Created on first use and bound to this BLL, so it reads DB afresh on every call instead
        /// of keeping a connection of its own.
        /// </summary>
        SettingDAL DAL { get { return _DAL ?? (_DAL = new SettingDAL(this)); } }

        public SettingBLL() { }
        public SettingBLL(CoreDB db) : base(db) { }
    }
}
