/*
 * Builds one day's finance report from the point-of-sale database. ReportGatherBLL opens a PosDB
 * and asks ReportGatherDAL for a reader over a four-part SQL batch. It walks the result sets in
 * order: dish sales by category, payments, day totals, then guests per hour. FirstDate and
 * LastUpdated give the date range and the last change time. LastUpdated needs the ceLastUpdated
 * table created by UpdateScript.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using RalneLio.CE.Server.Internet.City.Request;

namespace RalneLio.CE.Server.Business.Pos.KeMaiTTYS.ReportGather
{
    public class ReportGatherBLL : BaseBLL<ReportGatherDAL>, IReportGather
    {
        /// <summary>
        /// With no bills in either table the DAL returns null, and today is used instead.
        /// </summary>
        public DateTime FirstDate { get { using (Open) { return DAL.FirstDate ?? DateTime.Today; } } }
        public DateTime CurrentDate { get { return DateTime.Today; } }
        public DateTime LastUpdated { get { using (Open) { return DAL.LastUpdated; } } }

        public report_finance_submit GetData(DateTime accountingDate)
        {
            using (Open)
            {
                // The reader stays tied to the connection, so it is fully read before the using
                // block disposes it.
                DbDataReader r = DAL.Get(accountingDate);
                // No sales rows for the day means no report, even if other result sets hold data.
                if (!r.Read()) return null;

                string cBigCls_N = r["cBigCls_N"] as string;
                // The starting key is chosen to differ from the first row's category, so the first
                // row always opens a group. A DBNull category reads as null and is compared to
                // string.Empty; a named category is compared to null.
                var kvp = new KeyValuePair<string, List<report_finance_submit.carte>>(r["cBigCls_N"] is DBNull ? string.Empty : null, null);
                report_finance_submit result = new report_finance_submit();
                result.R_ID = Setting.Id;
                result.R_Key = Setting.Key;
                result.RT_Date = accountingDate;

                //销售菜品明细
                do
                {
                    cBigCls_N = r["cBigCls_N"] as string;
                    // Categories arrive sorted by cBigCls_N, so a change of name starts a new
                    // list. Rows Cold, Hot, Hot give the report Cold with one dish and Hot with
                    // two.
                    if (cBigCls_N != kvp.Key)
                    {
                        kvp = new KeyValuePair<string, List<report_finance_submit.carte>>(cBigCls_N, new List<report_finance_submit.carte>());
                        result.Receivable.Sales.Add(kvp);
                    }
                    // Type is 0, 1 or 2 as mapped by the SQL CASE on eSuitFlag (ordinary dish, set
                    // meal, set-meal item). The same dish can appear more than once, because rows
                    // are also grouped by eRetSendFlag.
                    kvp.Value.Add(new report_finance_submit.carte { Name = r["cFood_N"] as string, Amount = (decimal)r["nQty"], Sum = (decimal)r["nAmt"], Type = (int)r["eSuitFlag"] });
                } while (r.Read());

                //支付明细
                r.NextResult();
                // Rows whose eInType is 实收 (amount received) go to PaidIn; any other type is
                // listed as a discount.
                while (r.Read())
                {
                    (((string)r["eInType"]) == "实收" ? result.PaidIn : result.Discount).Add(new KeyValuePair<string, decimal>(r["cPay_N"] as string, (decimal)r["npayamt"]));
                }

                //优惠人数
                r.NextResult();
                // The totals query has no GROUP BY, so it always returns exactly one row and the
                // read result is not checked.
                r.Read();

                //票数
                result.OrderAmount.Add(new KeyValuePair<string, int>("POS", (int)r["cBill_C"]));

                decimal value;
                // Zero amounts are skipped. Service fee and minimum-spend top-up add to the
                // receivable, while rounding, discount and gifts are listed as discounts.
                if ((value = (decimal)r["nServiceFee"]) != 0) result.Receivable.Others.Add(new KeyValuePair<string, decimal>("服务费", value));
                if ((value = (decimal)r["nRoundAmt"]) != 0) result.Discount.Add(new KeyValuePair<string, decimal>("舍尾", value));
                if ((value = (decimal)r["nDisAmt"]) != 0) result.Discount.Add(new KeyValuePair<string, decimal>("折扣", value));
                if ((value = (decimal)r["nPresentAmt"]) != 0) result.Discount.Add(new KeyValuePair<string, decimal>("赠送", value));
                if ((value = (decimal)r["nMinpayFill"]) != 0) result.Receivable.Others.Add(new KeyValuePair<string, decimal>("补最低消费", value));

                //上座翻台
                r.NextResult();
                while (r.Read())
                {
                    // shour is the first two characters of an hh:mi:ss time, so a bill at 18:42:10
                    // counts toward hour 18. The third element is always 0.
                    result.CustomerAmount.Add(new int[] { Convert.ToInt32(r["shour"]), (int)r["iGuestNum"], 0 });
                }

                return result;
            }
        }
    }



    public class ReportGatherDAL : BaseDAL
    {
        public DateTime? FirstDate
        {
            // min over both bill tables is NULL when both are empty, and the as-cast turns that
            // into null.
            get { return Start().ExecuteScalar("select min(b) from(select min(dbusiness)as b from d_t_food_Bill0 union all select min(dbusiness) as b from d_t_food_Bill )a") as DateTime?; }
        }

        /// <summary>
        /// Reads the single row kept current by the trigger from UpdateScript; the cast throws if
        /// that row is missing.
        /// </summary>
        public DateTime LastUpdated { get { return (DateTime)Start().ExecuteScalar("SELECT LU_Time FROM ceLastUpdated WHERE LU_Key='d_t_bill_pay0'"); } }

        public DbDataReader Get(DateTime dt)
        {
            // dt.Date drops the time part, so any time on the accounting day selects the same
            // data.
            return Start().ParameterAdd("DEb", dt.Date).ExecuteReader(ScriptByReportUpload);
        }

        #region 查询条件

        /// <summary>
        /// Four result sets, in the order GetData reads them. Each merges the tables ending in 0
        /// with their counterparts without it. The sets are: dishes summed and sorted by category,
        /// with gifted items at zero amount; payments summed per payment name and type; one row of
        /// day totals, counting only settled history bills; and guests summed per hour of bill
        /// time.
        /// </summary>
        private const string ScriptByReportUpload = @"
--1-------------------------------菜品销售
--未班结的数据
--菜品名称，原单价，销售数量，消费金额，售卖形式(0:普通菜,1:套餐主菜,2:套餐子菜),菜品状态，菜品类别
SELECT    cFood_N as cFood_N, sum(nPrc) as nPrc , sum(nQty) as nQty , sum(nAmt) as 'nAmt', 
case when eSuitFlag='套餐子项' then 2 when eSuitFlag='套餐' then 1 else 0 end as eSuitFlag, eRetSendFlag, cBigCls_N from (
SELECT    AA.cFood_N as cFood_N, sum(AA.nPrc) as nPrc , sum(AA.nQty) as nQty , sum((case AA.eretsendflag when '赠送' then 0 else 1 end) * (AA.nAmt)) as 'nAmt', 
AA.eSuitFlag, AA.eRetSendFlag, AA.cBigCls_N
FROM d_t_food_Bill0 BB inner join d_t_food_Bills0 AA on BB.cBill_C = AA.cBill_C  
Left outer join c_t_food FF on AA.cfood_c = FF.cfood_c
WHERE BB.dBusiness=@DEb --and ( AA.eSuitFlag <> '套餐' )
group by AA.cFood_N, AA.eSuitFlag, AA.eRetSendFlag, AA.cBigCls_N
union all 
SELECT d_t_food_Bills.cFood_N,sum(d_t_food_Bills.nPrc) as 'nPrc',sum(d_t_food_Bills.nQty) as nQty,   nAmt=sum(case when d_t_food_Bills.eretsendflag='赠送' then 0 else d_t_food_Bills.nAmt end),   
eSuitFlag,d_t_food_Bills.eRetSendFlag,  d_t_food_Bills.cBigCls_N
FROM d_t_food_Bill,   d_t_food_Bills  
WHERE d_t_food_Bill.cBill_C = d_t_food_Bills.cBill_C
--and d_t_food_Bills.eSuitFlag <> '套餐' 
AND dbusiness=@DEb
group by d_t_food_Bills.cFood_N, d_t_food_Bills.eSuitFlag, d_t_food_Bills.eRetSendFlag, d_t_food_Bills.cBigCls_N
) a 
group by cFood_N,eSuitFlag,eRetSendFlag,cBigCls_N
order by cBigCls_N 

--已班结的数据
--2------------------------------支付方式统计
--未班结的数据
--支付方式，原币金额，本币金额
SELECT cPay_N, noldamt=sum(noldamt),   npayamt=sum(npayamt),eInType from (
SELECT d_t_bill_pay0.cPay_N, noldamt=sum(d_t_bill_pay0.nOldAmt),   npayamt=sum(d_t_bill_pay0.nPayAmt),eInType
FROM d_t_bill_pay0 ,   d_t_food_Bill0
WHERE ( d_t_bill_pay0.cBill_C = d_t_food_Bill0.cBill_C  and dbusiness=@DEb)   
group by d_t_bill_pay0.cPay_N      ,eInType union all
SELECT d_t_bill_pay.cPay_N, noldamt=sum(d_t_bill_pay.nOldAmt),   npayamt=sum(d_t_bill_pay.nPayAmt),eInType
FROM d_t_bill_pay ,   d_t_food_Bill
WHERE ( d_t_bill_pay.cBill_C = d_t_food_Bill.cBill_C  and dbusiness=@DEb)   
group by d_t_bill_pay.cPay_N      ,eInType
)a  
group by cPay_N      ,eInType
--3------------------------------优惠，人数
--未班结的数据
--订单量，人数，消费金额，折前服务费，舍尾金额，应收金额，付款金额，折扣总金额，，，赠送总金额，补最低消费
--应收=消费金额+折前服务费+补最低消费+舍尾金额-折扣总金额
SELECT sum(cBill_C) as 'cBill_C',isnull(sum(iGuestNum),0) as 'iGuestNum', isnull(sum(nFoodAmt),0) as 'nFoodAmt', isnull(sum(nServiceFee),0) as 'nServiceFee', isnull(sum(nRoundAmt),0) as 'nRoundAmt', 
isnull(sum(nOughtAmt),0) as 'nOughtAmt', isnull(sum(nPayAmt),0) as 'nPayAmt', isnull(sum(nDisAmt),0) as 'nDisAmt', isnull(sum(nDisRate),0) as 'nDisRate' , 
isnull(sum(nDisAmtFull),0)as nDisAmtFull , isnull(sum(nPresentAmt),0) as 'nPresentAmt', isnull(sum(nMinpayFill),0) as 'nMinpayFill' from (
SELECT count(d_t_food_Bill0.cBill_C) as 'cBill_C',isnull(sum(d_t_food_Bill0.iGuestNum),0) as 'iGuestNum', isnull(sum(d_t_food_Bill0.nFoodAmt),0) as 'nFoodAmt', isnull(sum(d_t_food_Bill0.nServiceFee),0) as 'nServiceFee', isnull(sum(d_t_food_Bill0.nRoundAmt),0) as 'nRoundAmt', 
isnull(sum(d_t_food_Bill0.nOughtAmt),0) as 'nOughtAmt', isnull(sum(d_t_food_Bill0.nPayAmt),0) as 'nPayAmt', isnull(sum(d_t_food_Bill0.nDisAmt),0) as 'nDisAmt', isnull(sum(d_t_food_Bill0.nDisRate),0) as 'nDisRate' , 
isnull(sum(d_t_food_Bill0.nDisAmtFull),0)as nDisAmtFull , isnull(sum(d_t_food_Bill0.nPresentAmt),0) as 'nPresentAmt', isnull(sum(d_t_food_Bill0.nMinpayFill),0) as 'nMinpayFill'
FROM d_t_food_Bill0  WHERE d_t_food_Bill0.dBusiness=@DEb
union all
SELECT count(tb.cBill_C) as 'cBill_C',sum(tb.iGuestNum) as 'iGuestNum', sum(tb.nFoodAmt) as 'nFoodAmt', sum(tb.nServiceFee) as 'nServiceFee', sum(tb.nRoundAmt) as 'nRoundAmt', 
sum(tb.nOughtAmt) as 'nOughtAmt', sum(tb.nPayAmt) as 'nPayAmt', sum(tb.nDisAmt) as 'nDisAmt', sum(tb.nDisRate)as 'nDisRate' , 
sum(tb.nDisAmtFull)as 'nDisAmtFull' , sum(tb.nPresentAmt) as 'nPresentAmt', sum(tb.nMinpayFill) as 'nMinpayFill'
FROM d_t_food_Bill as tb
WHERE bSettle =1 AND  dBusiness=@DEb
) a
--4-------------------------------客流量统计
--未班结的数据
select	shour,sum(iGuestNum) iGuestNum from(
select	shour,sum(iGuestNum) iGuestNum from (select	convert(char(2), dtBillTime, 108) shour,sum(iGuestNum) iGuestNum from d_t_food_bill0 
where convert(char(10), dBusiness, 120) = @DEb and Len(cbill_c) >10 group by convert(char(2), dtBillTime, 108))A group by shour --order by shour
union all 
select	shour,sum(iGuestNum) iGuestNum from (select	convert(char(2), dtBillTime, 108) shour,sum(iGuestNum) iGuestNum from d_t_food_bill
where convert(char(10), dBusiness, 120) = @DEb and Len(cbill_c) >10 group by convert(char(2), dtBillTime, 108))A group by shour --order by shour
) a group by shour order by shour
";

        #endregion
    }
}
