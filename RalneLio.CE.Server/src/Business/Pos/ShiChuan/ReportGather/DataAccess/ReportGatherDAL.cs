/*
 * Reads one settled business day of sales data from a SQL Server database that holds orders in two
 * sets of tables, Orders/Detail/Payoff and REP_Orders/REP_Detail/REP_Payoff. Every query sums each
 * set separately, joins the results with union all and sums again, so one report covers both sets.
 * FirstDate and LastUpdated are single scalar lookups. Get runs a batch of five SELECT statements
 * against the same date window, so its reader holds five result sets in fixed order. A consumer
 * must step through them with NextResult in that order.
 */
using System;
using System.Data.Common;
using RalneLio.CE.Database;

namespace RalneLio.CE.Server.Business.Pos.ShiChuan.ReportGather.DataAccess
{
	/// <summary>
	/// FirstDate takes the smaller of the two per-table minimum checkout times. MIN skips NULL, so
	/// an empty table leaves the other table's date. With both tables empty the scalar is not a
	/// DateTime and null is returned; otherwise the time part is dropped. LastUpdated casts the
	/// LU_Time of the 'Payoff' row directly, so it throws if that row or the ceLastUpdated table is
	/// absent. The UpdateScript for this database creates both the table and the row.
	/// </summary>
	public class ReportGatherDAL : BaseDAL
	{
        /// <summary>
        /// 此数据库最开始的日期
        /// </summary>
	    public DateTime? FirstDate { get { var value = Start().ExecuteScalar("select min(b) from (select min(checkoutDateTime) as b from Orders " +
                        				  "union all " +
                                          "select min(checkoutDateTime) as b from REP_Orders) a"); return value is DateTime ? ((DateTime) value).Date : (DateTime?)null; } }
		/// <summary>
		/// 最后更新时间
		/// </summary>
		public DateTime LastUpdated { get { return (DateTime)Start().ExecuteScalar("SELECT LU_Time FROM ceLastUpdated WHERE LU_Key='Payoff'"); } }

        /// <summary>
        ///  获取餐饮销售数据 
        /// </summary>
        /// <param name="date">数据库的时间</param>
        /// <returns></returns>
		public DbDataReader Get(DateTime date)
		{
		    // DTb is midnight of the given day and DTe is date plus one day, giving the half-open
		    // window [DTb, DTe) for checkoutDateTime; for day D at 00:00 that is D 00:00 up to D+1
		    // 00:00. Set 1 gives per-item price, quantity and price×quantity sums for lines with
		    // Quantity > 0 on paid-off orders, with saleType as MNTY−1, ordered by dishType. Set 2
		    // gives payway totals for orders in the window. Set 3 is one row of addfee,
		    // directdsamount as mLing, dsamount and zsam. Set 4 is the paid-off order count. Set 5
		    // gives head counts per day of month and hour name.
		    return Start().ParameterAdd("DTb", date.Date).ParameterAdd("DTe", date.AddDays(1))
		           .ExecuteReader(ScriptByReportUpload);
		}

        #region SQL
        /// <summary>
        /// 以结账日期查询数据
        /// </summary>
        const string ScriptByReportUpload =
        @"--以结账日期查询数据
            --1-----------------------------------------(查询报表-->销售分析-->餐饮销售分析(按单品))
            --菜品名称，菜品原单价，菜品销售数量，原单价*销售数量	
			--菜类名称，售卖形式(0:普通菜,1:套餐主菜,2:套餐子菜)]
			select Menuname ,sum(mPrice) as 'mPrice',sum(mQuantity) as 'mQuantity',sum((sumMoney)) as 'sumMoney' ,
            dishType as 'dishType',saleType from(
            select m1.Menuname ,sum(m1.Price) as 'mPrice',sum(m1.Quantity) as 'mQuantity',sum((m1.Price*m1.Quantity)) as 'sumMoney' ,
            m1.Categoryname as 'dishType',(m1.MNTY-1) as 'saleType'
            from REP_Detail as m1
            inner join REP_Orders as m2 on m2.ID=m1.OrderID
            where m2.checkoutDateTime>=@DTb and m2.checkoutDateTime<@DTe and ispayoff=1 and ispayoff=1 and m1.Quantity>0
            group by m1.Menuname,m1.Categoryname,(m1.MNTY-1)
            union all 
            select m1.Menuname ,sum(m1.Price) as 'mPrice',sum(m1.Quantity) as 'mQuantity',sum((m1.Price*m1.Quantity)) as 'sumMoney' ,
            m1.Categoryname as 'dishType',(m1.MNTY-1) as 'saleType'
            from Detail as m1
            inner join Orders as m2 on m2.ID=m1.OrderID
            where m2.checkoutDateTime>=@DTb and m2.checkoutDateTime<@DTe and ispayoff=1 and m1.Quantity>0
            group by m1.Menuname,m1.Categoryname,(m1.MNTY-1)
            ) a group by Menuname,dishType,saleType order by dishType
			 --2----------------------------------------（查询报表-->财务统计-->营业实收报表）
            --付款方式，付款金额	
			select payway,sum(payMoney)  as payMoney from (
            select payway,sum(payvalue)  as payMoney from REP_Payoff 
            where exists (select id from REP_Orders where checkoutDateTime>=@DTb and checkoutDateTime<@DTe and id=REP_Payoff.orderID) group by  payway
            union all     
            select payway,sum(payvalue)  as payMoney from Payoff 
            where exists (select id from Orders where checkoutDateTime>=@DTb and checkoutDateTime<@DTe and id=Payoff.orderID) group by  payway
			)a group by payway
			 --3----------------------------------------（查询报表-->财务统计-->营业汇总查询）
            --附加费，去零，折扣，赠送
			select sum(addfee) as 'addfee',sum(mLing) as 'mLing',sum(dsamount) as 'dsamount',sum(zsam) as 'zsam' from ( 
            select sum(addfee) as 'addfee',sum(directdsamount) as 'mLing',sum(dsamount) as 'dsamount',sum(zsam) as 'zsam' from REP_Orders  
            where checkoutDateTime>=@DTb and checkoutDateTime<@DTe and ispayoff=1
            union all       
            select sum(addfee) as 'addfee',sum(directdsamount) as 'mLing',sum(dsamount) as 'dsamount',sum(zsam) as 'zsam' from Orders  
            where checkoutDateTime>=@DTb and checkoutDateTime<@DTe and ispayoff=1
            ) a
			--4---------------------------------------
            --订单量
			select sum(num) as num from(
            select count(id) as num from REP_Orders where checkoutDateTime>=@DTb and checkoutDateTime<@DTe and ispayoff=1
            union all  
            select count(id) as num from Orders where checkoutDateTime>=@DTb and checkoutDateTime<@DTe and ispayoff=1
			)a
			--5---------------------------------------
            --客流量
			select D ,H,sum(member )as member from(
            select DAY(checkoutDateTime) AS D ,DATENAME(hour, checkoutDateTime) AS H,sum(PeopleNum )as member
            from REP_Orders where checkoutDateTime>=@DTb and checkoutDateTime<@DTe and ispayoff=1
            GROUP BY DAY(checkoutDateTime), DATENAME(hour, checkoutDateTime)
            union all 
            select DAY(checkoutDateTime) AS D ,DATENAME(hour, checkoutDateTime) AS H,sum(PeopleNum )as member
            from Orders where checkoutDateTime>=@DTb and checkoutDateTime<@DTe and ispayoff=1
            GROUP BY DAY(checkoutDateTime), DATENAME(hour, checkoutDateTime)
			)a group by D ,H
            ";
        #endregion
	}
}
