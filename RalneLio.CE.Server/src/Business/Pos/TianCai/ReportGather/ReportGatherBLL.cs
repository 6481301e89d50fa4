/*
 * Builds the finance report for one business day from the seven result sets of
 * ReportGatherDAL.Get, read strictly in order inside one Open scope. Items become per-category
 * lists in Receivable.Sales, and fees go to Receivable.Others. Discounts, gifts and non-income pay
 * ways go to Discount, while income pay ways go to PaidIn. It also fills hourly head counts and
 * the order count. FirstDate falls back to today when the database has no bills.
 */
using System;
using System.Collections.Generic;
using RalneLio.CE.Server.Business.Pos.TianCai.ReportGather.DataAccess;
using RalneLio.CE.Server.Internet.City.Request;

namespace RalneLio.CE.Server.Business.Pos.TianCai.ReportGather
{
    public class ReportGatherBLL : BaseBLL<ReportGatherDAL>, IReportGather
    {
        /// <summary>
        /// 此数据的最开始日期
        /// </summary>
        public DateTime FirstDate { get { using (Open) return DAL.FirstDate.HasValue ? DAL.FirstDate.Value : DateTime.Today; } }
        /// <summary>
        /// 此数据库的当前日期
        /// </summary>
        public DateTime CurrentDate { get { return DateTime.Today; } }
        /// <summary>
        /// 数据库的最后更新时间
        /// </summary>
        public DateTime LastUpdated { get { using (Open) return DAL.LastUpdated; } }
        /// <summary>
        /// 根据营业日期获取营销数据
        /// </summary>
        /// <param name="accountingDate"></param>
        /// <returns></returns>
        public report_finance_submit GetData(DateTime accountingDate)
        {
            using (Open)
            {
                var dr = DAL.Get(accountingDate);
                // An empty first result set returns null, and the remaining sets are never read,
                // even if they hold data.
                if (dr.Read() == false) return null;

                var cardMenuType = dr["dishType"] as string;
                // The starting key always differs from the first row's key (an empty string versus
                // null for a DBNull type, null versus a string otherwise), so the first row always
                // opens a category.
                var cardMenu = new KeyValuePair<string, List<report_finance_submit.carte>>(dr["dishType"] is DBNull ? string.Empty : null, null);

                var data = new report_finance_submit {R_ID = Setting.Id, R_Key = Setting.Key, RT_Date = accountingDate};
                do
                {
                    cardMenuType = dr["dishType"] as string;
                    // Only consecutive rows merge, so this depends on the SQL ordering by
                    // dishType. For example, types A, A, B give two categories.
                    if (cardMenuType != cardMenu.Key)
                    {
                        cardMenu = new KeyValuePair<string, List<report_finance_submit.carte>>(cardMenuType, new List<report_finance_submit.carte>());
                        data.Receivable.Sales.Add(cardMenu);
                    }
                    // mPrice and dishState are not read. Quantity comes from mNum and total from
                    // mMoney, and the direct casts need decimal and int columns.
                    cardMenu.Value.Add(new report_finance_submit.carte { Name = dr["citemName"] as string, Amount = (decimal)dr["mNum"], Sum = (decimal)dr["mMoney"], Type = (int)dr["saleType"] });
                }
                while (dr.Read());
                dr.NextResult();
                dr.Read();
                // The fee and discount sums are each added only when non-zero. A day with no bills
                // yields NULL sums, and the decimal casts would throw.
                var val = (decimal) dr["mSvcFee"];
                if (val != 0) data.Receivable.Others.Add(new KeyValuePair<string, decimal>("服务费", val));
                val = (decimal)dr["mRoomFee"];
                if (val != 0) data.Receivable.Others.Add(new KeyValuePair<string, decimal>("包房费", val));
                val = (decimal)dr["mFillMinExpend"];
                if (val != 0) data.Receivable.Others.Add(new KeyValuePair<string, decimal>("最低消费补齐", val));
                val = (decimal)dr["mDiscont"];
                if (val != 0) data.Discount.Add(new KeyValuePair<string, decimal>("优惠", val));
                val = (decimal)dr["mAutoRnd"];
                if (val != 0) data.Discount.Add(new KeyValuePair<string, decimal>("抹零", val));
                val = (decimal)dr["mFixDisc"];
                if (val != 0) data.Discount.Add(new KeyValuePair<string, decimal>("定额优惠", val));
                dr.NextResult();
                dr.Read();
                val = (decimal)dr["mMoney"];
                if (val != 0) data.Discount.Add(new KeyValuePair<string, decimal>("赠送", val));
                // Set 4.0 (change total) is read and discarded; NextResult then moves to the
                // pay-way rows.
                dr.NextResult();
                dr.Read();
                dr.NextResult();
                while (dr.Read())
                {
                    // A pay way whose type name is '押金' adds two entries: the gross 支付总额, and the
                    // same name plus '退回' carrying the negated change. Other pay ways add 实收金额. In
                    // both cases iIncomeFlg 1 selects PaidIn and any other value selects Discount.
                    if (dr["结算类型"].ToString() == "押金")
                    {
                        ((int)dr["iIncomeFlg"] == 1 ? data.PaidIn : data.Discount).Add(new KeyValuePair<string, decimal>(dr["结算方式"] as string, (decimal)dr["支付总额"]));
                        ((int)dr["iIncomeFlg"] == 1 ? data.PaidIn : data.Discount).Add(new KeyValuePair<string, decimal>((dr["结算方式"] as string) + "退回", 0 - (decimal)dr["找零金额"]));
                    }
                    else
                    {
                        ((int)dr["iIncomeFlg"] == 1 ? data.PaidIn : data.Discount).Add(new KeyValuePair<string, decimal>(dr["结算方式"] as string, (decimal)dr["实收金额"]));
                    }
                }
                dr.NextResult();
                while (dr.Read()) data.CustomerAmount.Add(new[] {Convert.ToInt32(dr["h"]), (Int32) dr["pNum"], 0});
                dr.NextResult();
                dr.Read();
                // The bill count is recorded under the single key "POS".
                data.OrderAmount.Add(new KeyValuePair<string, int>("POS", (Int32) dr["num"]));
                return data;
            }
        }
    }
}
