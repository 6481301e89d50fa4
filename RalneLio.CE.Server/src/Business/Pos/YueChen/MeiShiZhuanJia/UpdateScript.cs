/*
 * Schema update for this POS database, applied by Updater: version 1 adds the ceLastUpdated table
 * and a trigger that stamps its pos_tranPay row on every insert, update or delete of payment flow.
 * Version 1 counts as present once ceLastUpdated exists.
 */
using System.Collections.Generic;
using RalneLio.CE.DataType;
using RalneLio.CE.Database;

namespace RalneLio.CE.Server.Business.Pos.YueChen.MeiShiZhuanJia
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
                // The trigger step runs only while OBJECT_ID returns NULL, and stands alone
                // because CREATE TRIGGER must begin its own batch.
                return new[]
                {
                    new KeyValuePair<string, string>(null,
                        @"--更新表
IF OBJECT_ID('ceLastUpdated') IS NULL
BEGIN
	CREATE TABLE ceLastUpdated(LU_Key VARCHAR(30) NOT NULL PRIMARY KEY NONCLUSTERED, LU_Time DATETIME NOT NULL);
	INSERT INTO ceLastUpdated VALUES('pos_tranPay', GETDATE());--付款流水发生变化表示报表数据发生变化,将收集数据.
END"),
                    TypeManager.KeyValue(@"SELECT OBJECT_ID('tri_pos_tranPay')",
                        "CREATE TRIGGER tri_pos_tranPay ON pos_tranPay FOR INSERT, UPDATE, DELETE AS UPDATE ceLastUpdated SET LU_Time=GETDATE() WHERE LU_Key='pos_tranPay';")
                };
            }
        }
        #endregion
    }
}
