/*
 * Schema upgrade for the ShiChuan database. The version is 0 until the ceLastUpdated table exists,
 * then 1. V1 creates that table with a 'Payoff' row and adds a trigger that re-stamps the row's
 * time on any insert, update or delete in Payoff; ReportGatherDAL.LastUpdated reads that time.
 */
using System.Collections.Generic;
using RalneLio.CE.DataType;
using RalneLio.CE.Database;

namespace RalneLio.CE.Server.Business.Pos.ShiChuan
{
    public class UpdateScript : IUpdateScript
    {
        public int LatestVersion { get { return 1; } }

        public int GetCurrentVersion(BaseDb db)
        {
            // Only the table's existence decides the version, so the trigger's presence does not
            // change the result.
            return (int)db.Start().ExecuteScalar("IF OBJECT_ID('ceLastUpdated') IS NULL SELECT 0 ELSE SELECT 1;");
        }

        #region 版本1
        public KeyValuePair<string, string>[] V1
        {
            get
            {
                // The second pair has a query returning the trigger's object id and the trigger
                // script. The first pair has a null key, and its script guards itself with IF
                // OBJECT_ID.
                return new[]
                {
                    new KeyValuePair<string, string>(null,
                        @"--更新表
IF OBJECT_ID('ceLastUpdated') IS NULL
BEGIN
	CREATE TABLE ceLastUpdated(LU_Key VARCHAR(30) NOT NULL PRIMARY KEY NONCLUSTERED, LU_Time DATETIME NOT NULL);
	INSERT INTO ceLastUpdated VALUES('Payoff', GETDATE());--账单表发生变化表示报表数据发生变化,将收集数据.
END"),
                    TypeManager.KeyValue(@"SELECT OBJECT_ID('tri_Payoff')",
                        "CREATE TRIGGER tri_Payoff ON Payoff FOR INSERT, UPDATE, DELETE AS UPDATE ceLastUpdated SET LU_Time=GETDATE() WHERE LU_Key='Payoff';")
                };
            }
        }
        #endregion
    }
}
