/*
 * Reads reporting data from the PC-edition POS tables. Get binds one business date and returns a
 * single reader over six result sets in a fixed order, which the report builder consumes by
 * position, so the script's order and column names are part of its contract. The other members
 * read the earliest payment date, a setting stored as bytes, and the change time kept in
 * ceLastUpdated.
 */
using System;
using System.Text;
using System.Data.Common;

using RalneLio.CE.DataType;

namespace RalneLio.CE.Server.Business.Pos.RalneLioOld.ReportGather.DataAccess
{
	public class ReportGatherDAL : BaseDAL
	{
		#region 数据库操作脚本
		private const string ScriptByReportUpload = @"
--1---------------------------------------------------------------
--[应收] fdmServiceAmount=服务费,fdmRoomService=定额服务费,fdmTeaAmount=茶位费,fdmLowest=最低消费
--[优惠] Discount=打折,Free=赠菜
--[应收] More=应收.非销售合计(正数:多收的抹零)
--[优惠] Less=优惠.抹零(负数:少收的抹零)
SELECT SUM(fdmServiceAmount) AS fdmServiceAmount, SUM(fdmRoomService) AS fdmRoomService, SUM(fdmTeaAmount) AS fdmTeaAmount,
			SUM(CASE WHEN fdmLowest > 0 AND fdmConsume = fdmCanDisAmount + fdmNoDisAmount + fdmLowest THEN fdmLowest - (fdmLowCanDisAmount+fdmLowNoDisAmount+fdmServiceAmount+fdmRoomService+fdmTeaAmount) ELSE 0 END) fdmLowest,
	   SUM(fdmdiscountamount + fdmDanDiscountAmount) AS Discount, SUM(fdmFreeAmount) AS Free,
	   SUM(CASE WHEN fdmAmount - (fdmConsume - fdmDiscountAmount - fdmDanDiscountAmount) > 0 THEN fdmAmount - (fdmConsume - fdmDiscountAmount - fdmDanDiscountAmount) ELSE 0 END) AS More,
	   SUM(CASE WHEN fdmAmount - (fdmConsume - fdmDiscountAmount - fdmDanDiscountAmount) < 0 THEN fdmAmount - (fdmConsume - fdmDiscountAmount - fdmDanDiscountAmount) ELSE 0 END) AS Less
  FROM tbEat WHERE EXISTS(SELECT 1 FROM tbEatPay WHERE tbEat.fdlEatID = fdlEatID AND fddDate = @DT);
  
--2---------------------------------------------------------------
--[应收] 菜品销售[菜类,菜名,销售方式(1普通菜/2套餐主菜/3套餐子菜),数量,金额]
SELECT  CTF.fdcCourseType AS cType ,
        c.fdcCourseNameC AS cName ,
        CASE WHEN fdlPackageItemId IS NOT NULL THEN 2 ELSE fdbPackageFlag END AS cSale ,
        SUM(fdnCount) AS cCount ,
        SUM(fdnCount * ei.fdmPrice) AS cSum
FROM    tbEatItem AS ei
        LEFT JOIN tbCourse AS c ON ei.fdlCourseId = c.fdlCourseId
        JOIN tbCourseType CT ON c.fdlCourseTypeID = CT.fdlCourseTypeID
        JOIN tbCourseType CTF ON CT.fdlFatherID = CTF.fdlCourseTypeID
WHERE   EXISTS (SELECT 1 FROM   tbEatPay WHERE  fddDate = @DT AND ei.fdlEatID = fdlEatID)
GROUP BY CTF.fdcCourseType ,CASE WHEN fdlPackageItemId IS NOT NULL THEN 2 ELSE fdbPackageFlag END ,c.fdcCourseNameC
ORDER BY CTF.fdcCourseType;

--3---------------------------------------------------------------
--[优惠] 免单
SELECT SUM(fdmAmount) FROM tbEatPay WHERE fddDate = @DT AND fdiPayMode = 2;

--4---------------------------------------------------------------
--[实收|优惠] PaidIn=实收(1:记入实收)|优惠(2:不记入实收),方式,金额
SELECT  ISNULL(fdiType, 1) AS PaidIn ,
        CASE WHEN fdiPayMode = 1 THEN fdcCustomerType ELSE fdcPayWay END AS PayWay ,
        SUM(fdmAmount) AS PaySum
FROM    tbEatPay AS ep
        LEFT JOIN tbPayWay AS pw ON ep.fdlPayWayId = pw.fdlPayWayId
        LEFT JOIN tbCustomer AS c ON ep.fdlCustomerId = c.fdlCustomerId
        LEFT JOIN tbCustomerType AS ct ON c.fdlCustomerTypeId = ct.fdlCustomerTypeId
WHERE   fddDate = @DT AND fdiPayMode <> 2
GROUP BY fdiType ,CASE WHEN fdiPayMode = 1 THEN fdcCustomerType ELSE fdcPayWay END;

--账单数
--5---------------------------------------------------------------
SELECT  CASE fdbDataSources WHEN 2 THEN '电子菜谱' WHEN 3 THEN '微信' WHEN 4 THEN '店员版' ELSE 'POS' END AS source,--0/1/其他
        COUNT(fdleatId) AS amount
FROM    tbEat
WHERE  EXISTS(SELECT 1 FROM tbEatPay WHERE fddDate=@Dt AND tbEat.fdlEatID=fdlEatID) 
GROUP BY CASE fdbDataSources WHEN 2 THEN '电子菜谱' WHEN 3 THEN '微信' WHEN 4 THEN '店员版' ELSE 'POS' END;

--客流量(离店)
--6---------------------------------------------------------------
SELECT  d, h, SUM(tbEat.fdiMember) AS amount
FROM    ( SELECT    fdlEatID ,
                    DAY(MAX(fddTime)) AS D ,
                    DATENAME(hour, MAX(fddTime)) AS H
          FROM      tbEatPay
          WHERE     fdddate = @DT
          GROUP BY  fdlEatID
        ) TT
        JOIN tbEat ON TT.fdlEatID = tbEat.fdlEatID
GROUP BY d, H;";
		#endregion

		/// <summary>账单支付表.支付日期(时间戳)</summary>
		public DateTime? FirstDate
		{
			// MIN over an empty table is NULL, which the as-cast turns into null.
			get { return this.Start().ExecuteScalar("SELECT MIN(fddDate) FROM tbEatPay") as DateTime?; }
		}

		/// <summary>获取系统设置值(PC版是Blob类型)</summary>
		public string GetSetting(string key)
		{
			// ExecuteScalar returns the first column of the first matching row; the bytes are
			// decoded with the system default encoding, and no row or a non-byte value gives null.
			var bytes = DB.Start().ParameterAdd("fdcSetting", key).ExecuteScalar("SELECT * FROM tbSetting WHERE fdcSetting = @fdcSetting") as byte[];
			if (bytes != null) return System.Text.Encoding.Default.GetString(bytes);
			return null;
		}

		/// <summary>账单表.原实体(最后修改时间)</summary>
		public DateTime LastUpdated
		{
			// The cast needs the tbEat row in ceLastUpdated, which the V1 upgrade script creates
			// and its trigger restamps.
			get { return (DateTime)this.Start().ExecuteScalar("SELECT LU_Time FROM ceLastUpdated WHERE LU_Key='tbEat'"); }
		}

		public DbDataReader Get(DateTime date)
		{
			// Only the date part is bound to @DT, so any time of day is ignored.
			return this.Start()
					.ParameterAdd("DT", date.Date)
					.ExecuteReader(ScriptByReportUpload);
		}
	}
}
