/*
 * Reads one business day of TianCai POS data. Bills come from TCF_TS, filtered by dtCreate within
 * the day and iComeBackFlg = 0. Get runs one batch whose reader holds seven result sets in fixed
 * order (1, 2, 3, 4.0, 4.1, 5, 6), and ReportGatherBLL reads them in exactly that sequence.
 * FirstDate and LastUpdated are scalar lookups. LastUpdated relies on the ceLastUpdated row
 * 'TCF_TS_PW', which this database's UpdateScript creates and its trigger keeps current.
 */
using System;
using System.Data.Common;
using RalneLio.CE.Database;

namespace RalneLio.CE.Server.Business.Pos.TianCai.ReportGather.DataAccess
{
	/// <summary>
	/// FirstDate returns the date part of the earliest TCF_TS.dtCreate, or null when TCF_TS is
	/// empty and the scalar is not a DateTime. LastUpdated casts the scalar straight to DateTime,
	/// so it throws when the 'TCF_TS_PW' row or its table is missing.
	/// </summary>
	public class ReportGatherDAL : BaseDAL
	{
        /// <summary>
        /// 此数据库最开始的日期
        /// </summary>
		public DateTime? FirstDate { get { var value = Start().ExecuteScalar("select min(dtCreate) from TCF_TS"); return value is DateTime ? ((DateTime) value).Date : (DateTime?)null; } }
		/// <summary>
        /// 最后更新时间
		/// </summary>
        public DateTime LastUpdated { get { return (DateTime)Start().ExecuteScalar("SELECT LU_Time FROM ceLastUpdated WHERE LU_Key='TCF_TS_PW'"); } }

        /// <summary>
        ///  获取餐饮销售数据 
        /// </summary>
        /// <param name="date">数据库的时间</param>
        /// <returns></returns>
        public DbDataReader Get(DateTime date)
		{
			// The window is [date at midnight, date plus one day). Set 1 negates price and
			// quantity where icscflg = 2 and counts 0 money when iSMItemFlg > 1. For example, mpr1
			// 20, mQty 3, icscflg 2, iSMItemFlg 0 gives −20, −3 and −60. Its dishType is the
			// parent class of the item's class, and rows are ordered by dishType, then dishState.
			// Set 3 applies the same money rule to '赠' lines, with 0 when none. Set 4.0 totals
			// change on bills with an undeleted payment. In set 4.1, for pay type 13,
			// mNoGiveChange is added to the totals, and 实收金额 is the mPayFC sum minus the joined
			// bills' change. Set 5 groups by exact dtCreate, then by hour and day.
			return Start().ParameterAdd("DTb", date.Date).ParameterAdd("DTe", date.AddDays(1))
				.ExecuteReader(ScriptByReportUpload);
		}

        #region SQL
        /// <summary>
        /// 以结账日期查询数据
        /// </summary>
        const string ScriptByReportUpload =
        @"--1------------------------------菜品销量
--品项名称，单价，数量，单价*数量，菜品状态（赠送，正常），菜品类别，售卖形势(0:普通菜,1:套餐主菜,2:套餐子菜)
select m1.citemName,
sum(case when icscflg=2 then -m1.mpr1 else m1.mpr1 end) as 'mPrice',
sum(case when icscflg=2 then -m1.mQty else m1.mQty end) as 'mNum',
sum((case when m1.iSMItemFlg>1 then 0 when icscflg=2 then -(m1.mpr1*m1.mQty) else (m1.mpr1*m1.mQty) end))  as 'mMoney',
(case when m1.cProfMode='赠' then '赠送' else '正常' end ) as 'dishState',
m8.cName as 'dishType',
m1.iSMItemFlg as 'saleType'
from TCF_SC as m1
inner join TCF_TS as m2 on m1.cTSID=m2.cTSID
inner join TCF_SS as m4 on m4.cssid=m1.cssid
inner join TCF_BS as m5 on m5.cbsid=m4.cbsid
inner join TCB_Item as m6 on m6.citemID=m1.citemID
inner join TCB_ItemClass as m7 on m7.citemClasID=m6.citemClasID
inner join TCB_ItemClass as m8 on m8.citemClasID=m7.cPitemClasId
WHERE m2.dtCreate>=@DTb and m2.dtCreate<@DTe AND m2.iComeBackFlg=0 
group by m1.citemName,(case when m1.cProfMode='赠' then '赠送' else '正常' end ),m8.cName,m1.iSMItemFlg order by 6,5

--2----------------------优惠
--服务费、包房费、最低消费补齐、优惠金额、抹零金额、定额优惠
SELECT  sum(Ts.mSvcFee) mSvcFee, sum(Ts.mRoomFee) mRoomFee,sum(Ts.mFillMinExpend) mFillMinExpend, 
sum(Ts.mDiscont) mDiscont, sum(Ts.mAutoRnd) mAutoRnd, sum(Ts.mFixDisc) mFixDisc
FROM TCF_TS AS Ts
WHERE Ts.dtCreate>=@DTb
AND Ts.dtCreate<@DTe
AND Ts.iComeBackFlg=0
--3---------------------------------
--统计赠送菜品金额
select isnull(sum((case when m1.iSMItemFlg>1 then 0 when icscflg=2 then -(m1.mpr1*m1.mQty) else (m1.mpr1*m1.mQty) end)),0)  as 'mMoney'
from TCF_SC as m1
inner join TCF_TS as m2 on m1.cTSID=m2.cTSID inner join TCF_SS as m4 on m4.cssid=m1.cssid
inner join TCF_BS as m5 on m5.cbsid=m4.cbsid inner join TCB_Item as m6 on m6.citemID=m1.citemID
inner join TCB_ItemClass as m7 on m7.citemClasID=m6.citemClasID inner join TCB_ItemClass as m8 on m8.citemClasID=m7.cPitemClasId
WHERE m2.dtCreate>=@DTb and m2.dtCreate<@DTe AND m2.iComeBackFlg=0 and m1.cProfMode='赠'
--4.0------------------------找零,4.1中的现金支付方式使用，现金支付=现金-找零（每张账单的找零只计一次）
SELECT isnull(sum(Tt.mGiveChange),0)as 'zling' FROM TCF_TS AS Tt
WHERE Tt.iComeBackFlg=0 AND Tt.dtCreate >= @DTb AND Tt.dtCreate<@DTe
AND EXISTS (SELECT 1 FROM TCF_TS_PW AS ttp,view_interface_DBI_PayWay AS Ty WHERE ttp.iDelFlg = 0 AND ttp.cTSID=Tt.cTSID AND ttp.cPayWayID=Ty.cPayWayID) --and Ty.cName='押金' 
--GROUP BY ttp.cPayWayID,ttp.cPayWayName,Ty.iPayWayType ,iIncomeFlg,iIncomeFlg
--4.1------------------------支付
SELECT ttp.cPayWayName AS 结算方式,
(SELECT Tp.cName FROM view_interface_DBI_PayWayType AS Tp WHERE Tp.cID=cast(Ty.iPayWayType AS varchar)) AS 结算类型,
(case when Ty.iPayWayType = 13 then sum(ttp.mPay + isnull(mNoGiveChange,0)) else sum(ttp.mPay) end) AS 支付总额,
(case when Ty.iPayWayType = 13 then sum(ttp.mPayFC + isnull(mNoGiveChange,0)) else sum(ttp.mPayFC) end) AS 换算为人民币,
( (case when Ty.iPayWayType = 13 then sum(ttp.mPayFC ) else sum(ttp.mPayFC) end)
-  sum(Tt.mGiveChange)) AS 实收金额,--sum(CASE WHEN Ty.iStdMnyFlg=1 THEN Tt.mGiveChange ELSE 0 End)) AS 实收金额,
sum(Tt.mGiveChange) as 找零金额,--sum(CASE WHEN Ty.iStdMnyFlg=1 THEN Tt.mGiveChange ELSE 0 End) as 找零金额,
sum(ttp.mNoGiveChange) AS 不找零金额,iIncomeFlg
FROM TCF_TS_PW AS ttp,TCF_TS AS Tt,view_interface_DBI_PayWay AS Ty--,TCF_TS AS ts
WHERE ttp.iDelFlg = 0 AND Tt.cTSID=ttp.cTSID
AND Tt.iComeBackFlg=0
AND Tt.dtCreate >= @DTb AND Tt.dtCreate<@DTe
AND ttp.cPayWayID=Ty.cPayWayID
--and Ty.cName<>'押金'
GROUP BY 
ttp.cPayWayID,
ttp.cPayWayName,
Ty.iPayWayType ,
iIncomeFlg,iIncomeFlg
--5-----------------------时段客流量
select d,h,sum(pNum) as pNum from (SELECT DAY(MAX(tt.dtCreate)) AS D ,DATENAME(hour, MAX(tt.dtCreate)) AS H,SUM(bs.iPeopQty) as pNum
FROM tcf_tsbs tsbs,tcf_bs bs, TCF_TS tt
WHERE tsbs.cBSID = bs.cBSID
AND tt.cTSID = tsbs.cTSID and
tt.dtCreate>=@DTb and tt.dtCreate<@DTe and tt.iComeBackFlg=0
GROUP BY tt.dtCreate)a
group by h,d
--6-----------------------订单量
select count(ctsid) as num from TCF_TS WHERE dtCreate>=@DTb and dtCreate<@DTe AND iComeBackFlg=0 ";
        #endregion
	}
}
