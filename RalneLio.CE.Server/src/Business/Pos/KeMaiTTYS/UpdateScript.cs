/*
 * Prepares the point-of-sale database for change tracking. A ceLastUpdated table holds one
 * timestamp row, which a trigger on d_t_bill_pay0 refreshes on every insert, update or delete;
 * ReportGatherDAL.LastUpdated then reads it.
 */
using RalneLio.CE.DataType;
using RalneLio.CE.Database;
using System.Collections.Generic;

namespace RalneLio.CE.Server.Business.Pos.KeMaiTTYS
{
    /// <summary>老天天饮食收集信息时必须运行的数据库脚本</summary>
    public class UpdateScript : RalneLio.CE.Server.Business.IUpdateScript
    {
        public int LatestVersion { get { return 1; } }

        public int GetCurrentVersion(RalneLio.CE.Database.BaseDb db)
        {
            // The version is inferred from the table alone: 0 without ceLastUpdated, 1 with it.
            return (int)db.Start().ExecuteScalar(@"IF OBJECT_ID('ceLastUpdated') IS NULL SELECT 0 ELSE SELECT 1;");
        }

        /// <summary>第1版</summary>
        public KeyValuePair<string, string>[] V1
        {
            get
            {
                // The table and its row come first so the trigger's UPDATE has a row to stamp. The
                // first script guards itself with IF OBJECT_ID. The second is paired with a query
                // for the trigger's object id.
                return new KeyValuePair<string, string>[]
                {
                    TypeManager.KeyValue<string>(null,
                        @"--更新表
                IF OBJECT_ID('ceLastUpdated') IS NULL
                BEGIN
	                CREATE TABLE ceLastUpdated(LU_Key VARCHAR(30) NOT NULL PRIMARY KEY NONCLUSTERED, LU_Time DATETIME NOT NULL);
	                INSERT INTO ceLastUpdated VALUES('d_t_bill_pay0', GETDATE());--账单表发生变化表示报表数据发生变化,将收集数据.
                END"),
                    TypeManager.KeyValue(
                        "SELECT OBJECT_ID('tri_d_t_bill_pay0')",
                        "CREATE TRIGGER tri_d_t_bill_pay0 ON d_t_bill_pay0 FOR INSERT, UPDATE, DELETE AS UPDATE ceLastUpdated SET LU_Time=GETDATE() WHERE LU_Key='d_t_bill_pay0';")
                };
            }
        }
    }
}
