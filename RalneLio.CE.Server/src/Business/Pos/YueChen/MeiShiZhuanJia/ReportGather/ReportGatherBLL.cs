/*
 * Builds the city-server finance report for one accounting day from this POS database. GetData
 * reads the DAL's four result sets in their fixed order (dish sales, payment totals, discount,
 * order count), moving on with NextResult; FirstDate falls back to today when no payment rows
 * exist.
 */
using System;
using System.Collections.Generic;

using RalneLio.CE.Server.Internet.City.Request;
using RalneLio.CE.Server.Business.Pos.YueChen.MeiShiZhuanJia.ReportGather.DataAccess;

namespace RalneLio.CE.Server.Business.Pos.YueChen.MeiShiZhuanJia.ReportGather
{
	/// <summary>悦辰-美食专家适配</summary>
	public class ReportGatherBLL : BaseBLL<ReportGatherDAL>, IReportGather
	{
		public DateTime FirstDate { get { using (Open) { return DAL.FirstDate ?? DateTime.Today; } } }
		public DateTime CurrentDate { get { return DateTime.Today; } }
		public DateTime LastUpdated { get { using (Open) return DAL.LastUpdated; } }

		public report_finance_submit GetData(DateTime accountingDate)
		{
			using (Open)
			{
				var reader = DAL.Get(accountingDate);
				// No dish rows means no report, even when the day has payments.
				if (!reader.Read()) return null;

				// The seed key differs from the first row's dishType whenever that value is a
				// string or DBNull, so the first row always opens a group.
				var carteInfo = new KeyValuePair<string, List<report_finance_submit.carte>>(reader["dishType"] is DBNull ? string.Empty : null, null);

				var result = new report_finance_submit()
				{
					R_ID = Setting.Id,
					R_Key = Setting.Key,
					RT_Date = accountingDate
				};

				do
				{
					string dishType = reader["dishType"] as string;
					// Groups form over consecutive equal dishType values; the query returns null
					// for every row, so all dishes share one group.
					if (dishType != carteInfo.Key)
					{
						carteInfo = new KeyValuePair<string, List<report_finance_submit.carte>>(dishType, new List<report_finance_submit.carte>());
						result.Receivable.Sales.Add(carteInfo);
					}
					carteInfo.Value.Add(new report_finance_submit.carte()
					{
						Name = reader["dishName"] as string,
						Amount = Convert.ToDecimal(reader["saleQty"]),
						Sum = Convert.ToDecimal(reader["saleAmt"]),
						Type = 0
					});
				} while (reader.Read());

				reader.NextResult();//实收
				while (reader.Read())
				{
					result.PaidIn.Add(new KeyValuePair<string, decimal>(reader["payWay"] as string, Convert.ToDecimal(reader["payMoney"])));
				}

				reader.NextResult();//优惠
				// Aggregates without GROUP BY always return one row, so Read is not checked.
				reader.Read();
				decimal val = Convert.ToDecimal(reader["discAmt"]);
				if (val != 0) result.Discount.Add(new KeyValuePair<string, decimal>("折扣", val));

				reader.NextResult();//账单数
				reader.Read();
				result.OrderAmount.Add(new KeyValuePair<string, int>("POS", (int)reader["num"]));

				return result;
			}
		}
	}
}
