/*
 * Schema upgrade for the TianCai database. The version is 0 until ceLastUpdated exists, then 1. V1
 * creates the table with a 'TCF_TS_PW' row and a trigger named tri_TCF_SC on TCF_TS_PW, which
 * re-stamps that row on any payment insert, update or delete; ReportGatherDAL.LastUpdated reads
 * it.
 */
using System.Collections.Generic;
using RalneLio.CE.DataType;
using RalneLio.CE.Database;

namespace RalneLio.CE.Server.Business.Pos.TianCai
{
    public class UpdateScript : IUpdateScript
    {
        public int LatestVersion { get { return 1; } }

        public int GetCurrentVersion(BaseDb db)
        {
            return (int)db.Start().ExecuteScalar("IF OBJECT_ID('ceLastUpdated') IS NULL SELECT 0 ELSE SELECT 1;");
        }

        #region 版本1
        public KeyValuePair<string, string>[] V1
        {
            get
            {
                return new[]
                {
                    new KeyValuePair<string, string>(null,
                        @"--更新表
IF OBJECT_ID('ceLastUpdated') IS NULL
BEGIN
	CREATE TABLE ceLastUpdated(LU_Key VARCHAR(30) NOT NULL PRIMARY KEY NONCLUSTERED, LU_Time DATETIME NOT NULL);
	INSERT INTO ceLastUpdated VALUES('TCF_TS_PW', GETDATE());--账单表发生变化表示报表数据发生变化,将收集数据.
END"),
                    TypeManager.KeyValue(@"SELECT OBJECT_ID('tri_TCF_SC')",
                        "CREATE TRIGGER tri_TCF_SC ON TCF_TS_PW FOR INSERT, UPDATE, DELETE AS UPDATE ceLastUpdated SET LU_Time=GETDATE() WHERE LU_Key='TCF_TS_PW';")
                };
            }
        }
        #endregion
    }
}
