/*
 * Tells Updater the core database's latest version, 1, and its current one, parsed as an integer
 * from a text setting value.
 */
using RalneLio.CE.Database;
using RalneLio.CE.Server.Business;

namespace RalneLio.CE.Server
{
    /// <summary>
    /// 核心数据库(Data\ce.db3)的更新脚本，版本保存在 Setting 表的 SystemInfo.Version 中
    /// </summary>
    public class UpdateScript : IUpdateScript
    {
        public int LatestVersion { get { return 1; } }

        public int GetCurrentVersion(BaseDb db)
        {
            // A missing row makes int.Parse throw on null.
            return int.Parse((string)db.Start().ExecuteScalar("SELECT Setting_Value FROM Setting WHERE Setting_Type='SystemInfo' AND Setting_Key='Version'"));
        }
    }
}
