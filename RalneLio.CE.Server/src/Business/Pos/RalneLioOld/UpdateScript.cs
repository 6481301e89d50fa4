/*
 * Upgrades a PC-edition POS database to the schema the report gathering needs. The current version
 * is 1 once ceLastUpdated exists and 0 before, against a latest version of 1. V1 holds two pairs:
 * a script with no key that adds missing columns, creates ceLastUpdated and reorders tbEatPay's
 * indexes, and a CREATE TRIGGER keyed by a query for that trigger's object id.
 */
using System.Collections.Generic;

using RalneLio.CE.DataType;


namespace RalneLio.CE.Server.Business.Pos.RalneLioOld
{
	public class UpdateScript : IUpdateScript
	{
		/// <summary>最新的Pos数据库版本</summary>
		public int LatestVersion { get { return 1; } }

		public int GetCurrentVersion(global::RalneLio.CE.Database.BaseDb db)
		{
			// ceLastUpdated is created only by the V1 script, so its presence marks version 1; the
			// int cast relies on SQL Server typing the literals as int.
			return (int)db.Start().ExecuteScalar("IF OBJECT_ID('ceLastUpdated') IS NULL SELECT 0 ELSE SELECT 1;");
		}

		/// <summary>
		/// The trigger restamps LU_Time on every insert, update or delete in tbEat, which is how a
		/// change to bills shows up in LastUpdated.
		/// </summary>
		public KeyValuePair<string, string>[] V1
		{
			get
			{
				// Each column add is guarded by a syscolumns check so the script can run again
				// without error; the ceLastUpdated block also drops Tr_ForCourseType and seeds the
				// tbEat row that LastUpdated reads. The index block runs only while ndxtbEatPay is
				// not the clustered index (indid 1): it makes the primary key nonclustered first,
				// because a table holds one clustered index, then rebuilds ndxtbEatPay clustered
				// on fddDate, the column the report script filters payments by.
				return new KeyValuePair<string, string>[]
				{
					TypeManager.KeyValue<string>(null, @"--账单表.定额服务费
IF NOT EXISTS(SELECT 1 FROM syscolumns WHERE [id]=OBJECT_ID('tbEat') AND [name]='fdmRoomService')
	ALTER TABLE tbEat ADD fdmRoomService MONEY NOT NULL DEFAULT 0;
--账单表.非销售合计
IF NOT EXISTS(SELECT 1 FROM syscolumns WHERE [id]=OBJECT_ID('tbEat') AND [name]='fdmNoConsume')
	ALTER TABLE tbEat ADD fdmNoConsume MONEY;
--账单表.抹零金额
IF NOT EXISTS(SELECT 1 FROM syscolumns WHERE [id]=OBJECT_ID('tbEat') AND [name]='fdmChangeAmount')
	ALTER TABLE tbEat ADD fdmChangeAmount MONEY;
--账单表.总消费额
IF NOT EXISTS(SELECT 1 FROM syscolumns WHERE [id]=OBJECT_ID('tbEat') AND [name]='fdmTotalConsume')
	ALTER TABLE tbEat ADD fdmTotalConsume MONEY;
--账单表.来源
IF NOT EXISTS(SELECT 1 FROM syscolumns WHERE [id]=OBJECT_ID('tbEat') AND [name]='fdbDataSources')
	ALTER TABLE tbEat ADD fdbDataSources INT NOT NULL DEFAULT 0;

--未结账单表.定额服务费
IF NOT EXISTS(SELECT 1 FROM syscolumns WHERE [id]=OBJECT_ID('tbEatList') AND [name]='fdmRoomService')
	ALTER TABLE tbEatList ADD fdmRoomService MONEY NOT NULL DEFAULT 0;
--未结账单表.非销售合计
IF NOT EXISTS(SELECT 1 FROM syscolumns WHERE [id]=OBJECT_ID('tbEatList') AND [name]='fdmNoConsume')
	ALTER TABLE tbEatList ADD fdmNoConsume MONEY;
--未结账单表.抹零金额
IF NOT EXISTS(SELECT 1 FROM syscolumns WHERE [id]=OBJECT_ID('tbEatList') AND [name]='fdmChangeAmount')
	ALTER TABLE tbEatList ADD fdmChangeAmount MONEY;
--未结账单表.总消费额
IF NOT EXISTS(SELECT 1 FROM syscolumns WHERE [id]=OBJECT_ID('tbEatList') AND [name]='fdmTotalConsume')
	ALTER TABLE tbEatList ADD fdmTotalConsume MONEY;
--未结账单表.来源
IF NOT EXISTS(SELECT 1 FROM syscolumns WHERE [id]=OBJECT_ID('tbEatList') AND [name]='fdbDataSources')
	ALTER TABLE tbEatList ADD fdbDataSources INT NOT NULL DEFAULT 0;
	
--桌台表.定额服务费
IF NOT EXISTS(SELECT 1 FROM syscolumns WHERE [id]=OBJECT_ID('tbTable') AND [name]='fdmRoomService')
	ALTER TABLE tbTable ADD fdmRoomService MONEY NOT NULL DEFAULT 0;

--套餐表.套餐价格(本来没有默认值)
IF NOT EXISTS(SELECT 1 FROM syscolumns WHERE [id]=OBJECT_ID('tbEatPackage') AND [name]='fdmPackagePrice')
	ALTER TABLE tbEatPackage ADD fdmPackagePrice MONEY NOT NULL DEFAULT 0;
--套餐表.组号
IF NOT EXISTS(SELECT 1 FROM syscolumns WHERE [id]=OBJECT_ID('tbEatPackage') AND [name]='fdbDishIncludedCode')
	ALTER TABLE tbEatPackage ADD fdbDishIncludedCode varchar(32) NOT NULL DEFAULT '01';
--套餐表.组名称
IF NOT EXISTS(SELECT 1 FROM syscolumns WHERE [id]=OBJECT_ID('tbEatPackage') AND [name]='fdbGroupName')
	ALTER TABLE tbEatPackage ADD fdbGroupName varchar(32) NOT NULL DEFAULT '组套餐';
--套餐表.是否是默认菜
IF NOT EXISTS(SELECT 1 FROM syscolumns WHERE [id]=OBJECT_ID('tbEatPackage') AND [name]='fdbIsDefault')
	ALTER TABLE tbEatPackage ADD fdbIsDefault INT NOT NULL DEFAULT 0;

--更新表
IF OBJECT_ID('ceLastUpdated') IS NULL
BEGIN
	IF OBJECT_ID('Tr_ForCourseType') IS NOT NULL DROP TRIGGER Tr_ForCourseType;
	
	CREATE TABLE ceLastUpdated(LU_Key VARCHAR(30) NOT NULL PRIMARY KEY NONCLUSTERED, LU_Time DATETIME NOT NULL);
	INSERT INTO ceLastUpdated VALUES('tbEat', GETDATE());--账单表发生变化表示报表数据发生变化,将收集数据.
END

--账单支付表.聚集索引
IF EXISTS(SELECT 1 FROM sysindexes WHERE name='ndxtbEatPay' AND indid <> 1)
BEGIN
	ALTER TABLE tbEatPay DROP CONSTRAINT PK_tbEatPay;
	ALTER TABLE tbEatPay ADD CONSTRAINT PK_tbEatPay PRIMARY KEY NONCLUSTERED (fdlEatPayID);
	DROP INDEX tbEatPay.ndxtbEatPay;
	CREATE CLUSTERED INDEX ndxtbEatPay ON tbEatPay(fddDate);
END"),

					TypeManager.KeyValue("SELECT OBJECT_ID('tri_tbEat')", @"CREATE TRIGGER tri_tbEat ON tbEat FOR INSERT, UPDATE, DELETE AS UPDATE ceLastUpdated SET LU_Time=GETDATE() WHERE LU_Key='tbEat';")
				};
			}

		}
	}
}
