/*
 * Builds a report_finance_submit for one date from the ShiChuan reader, whose result sets come in
 * this order: dish sales, payments, one row of surcharge and discounts, one row with the bill
 * count, then hourly headcount. CurrentDate is always today, and FirstDate falls back to today.
 */
using System;
using System.Collections.Generic;

using RalneLio.CE.Server.Internet.City.Request;
using RalneLio.CE.Server.Business.Pos.ShiChuan.ReportGather.DataAccess;
using System.Data.Common;

namespace RalneLio.CE.Server.Business.Pos.ShiChuan.ReportGather
{
	/// <summary>石川版默认适配</summary>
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
				// No dish-sale rows yields no report, even if later sets hold payments.
				if (!reader.Read()) return null;

				string dishType = reader["dishType"] as string;
				// As in the PC edition, the seed key differs from the first row's dishType, so the
				// first row always opens a group; rows must arrive ordered by type to keep one
				// group per type.
				var carteInfo = new KeyValuePair<string, List<report_finance_submit.carte>>(reader["dishType"] is DBNull ? string.Empty : null, null);

				var result = new report_finance_submit()
				{
					R_ID = Setting.Id,
					R_Key = Setting.Key,
					RT_Date = accountingDate
				};

				// Convert.ToDecimal accepts any numeric column type, whereas saleType must come
				// back as an int for the cast.
				do
				{
					dishType = reader["dishType"] as string;
					if (dishType != carteInfo.Key)
					{
						carteInfo = new KeyValuePair<string, List<report_finance_submit.carte>>(dishType, new List<report_finance_submit.carte>());
						result.Receivable.Sales.Add(carteInfo);
					}
					carteInfo.Value.Add(new report_finance_submit.carte()
					{
						Name = reader["Menuname"] as string,
						Amount = System.Convert.ToDecimal(reader["mQuantity"]),
						Sum = System.Convert.ToDecimal(reader["sumMoney"]),
						Type = (int)reader["saleType"]
					});
				} while (reader.Read());

				reader.NextResult();//实收
				while (reader.Read())
				{
					result.PaidIn.Add(new KeyValuePair<string, decimal>(reader["payway"] as string, Convert.ToDecimal(reader["payMoney"])));
				}

				reader.NextResult();//优惠
				reader.Read();
				decimal val = Convert.ToDecimal(reader["addfee"]);
				if (val != 0) result.Receivable.Others.Add(new KeyValuePair<string, decimal>("附加费", val));//1
				val = Convert.ToDecimal(reader["mLing"]);
				if (val != 0) result.Discount.Add(new KeyValuePair<string, decimal>("去零", val));//1
				val = Convert.ToDecimal(reader["dsamount"]);
				if (val != 0) result.Discount.Add(new KeyValuePair<string, decimal>("折扣", val));//2
				val = Convert.ToDecimal(reader["zsam"]);
				if (val != 0) result.Discount.Add(new KeyValuePair<string, decimal>("赠送", val));//3


				reader.NextResult();//账单数
				reader.Read();
				// Every bill is counted under the single source POS.
				result.OrderAmount.Add(new KeyValuePair<string, int>("POS", (int)reader["num"]));

				reader.NextResult();//客流量(离店)
				while (reader.Read())
				{
					// The third element is always 0, so no bill is flagged as paid on another day.
					result.CustomerAmount.Add(new[] { Convert.ToInt32(reader["h"]), (int)reader["member"], 0 });
				}

				return result;
			}
		}
	}
}
