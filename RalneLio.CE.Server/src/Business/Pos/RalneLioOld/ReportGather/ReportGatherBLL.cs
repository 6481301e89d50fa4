/*
 * Turns the six result sets of one business date into a report_finance_submit, reading them
 * strictly in the order the data access script emits them. Fees, minimum charge and overpaid
 * rounding go to Receivable.Others, dish sales to Receivable.Sales by course type, rounding
 * shortfall, discounts, gifts and free bills to Discount, payments to PaidIn or Discount, bill
 * counts to OrderAmount and hourly headcount to CustomerAmount. The business date comes from a POS
 * setting.
 */
using System;
using System.Collections.Generic;

using RalneLio.CE.Server.Internet.City.Request;
using RalneLio.CE.Server.Business.Pos.RalneLioOld.ReportGather.DataAccess;

namespace RalneLio.CE.Server.Business.Pos.RalneLioOld.ReportGather
{
	/// <summary>PC版报表上传</summary>
	public class ReportGatherBLL : BaseBLL<ReportGatherDAL>, IReportGather
	{
		public DateTime FirstDate { get { using (Open) { return DAL.FirstDate ?? this.CurrentDate; } } }

		public DateTime CurrentDate
		{
			get
			{
				using (Open)
				{
					var t = DAL.GetSetting("营业点收银-营业日期");
					// A missing or unparsable setting falls back to today; parsing follows the
					// current culture.
					if (t != null) try { return DateTime.Parse(t); } catch { }
					return DateTime.Today;
				}
			}
		}

		public DateTime LastUpdated { get { using (Open) return DAL.LastUpdated; } }

		public report_finance_submit GetData(DateTime accountingDate)
		{
			using (Open)
			{
				var reader = DAL.Get(accountingDate);
				reader.Read();//先取应收统计 
				var fdmService = reader["fdmServiceAmount"] as decimal?;
				// SUM over no bills yields NULL, so a null service total means nothing was paid
				// that day and no report is built.
				if (null == fdmService) return null;

				var result = new report_finance_submit()
				{
					R_ID = Setting.Id,
					R_Key = Setting.Key,
					RT_Date = accountingDate
				};
				if (fdmService.Value != 0) result.Receivable.Others.Add(new KeyValuePair<string, decimal>("服务费", fdmService.Value));   //1
				decimal val = (decimal)reader["fdmRoomService"];
				if (val != 0) result.Receivable.Others.Add(new KeyValuePair<string, decimal>("定额服务费", val));                                    //2
				val = (decimal)reader["fdmTeaAmount"];
				if (val != 0) result.Receivable.Others.Add(new KeyValuePair<string, decimal>("茶位费", val));                                        //3
				val = (decimal)reader["fdmLowest"];
				if (val != 0) result.Receivable.Others.Add(new KeyValuePair<string, decimal>("最低消费", val));                                      //4

				val = (decimal)reader["More"];
				if (val != 0) result.Receivable.Others.Add(new KeyValuePair<string, decimal>("非销售合计", val));             //1

				val = (decimal)reader["Less"];
				// Less is zero or negative, so it is negated to list rounding as a positive
				// discount, e.g. -2 becomes 2.
				if (val != 0) result.Discount.Add(new KeyValuePair<string, decimal>("抹零", val * -1));                      //1

				val = (decimal)reader["Discount"];
				if (val != 0) result.Discount.Add(new KeyValuePair<string, decimal>("打折", val));                           //2
				val = (decimal)reader["Free"];
				if (val != 0) result.Discount.Add(new KeyValuePair<string, decimal>("赠菜", val));                           //3

				reader.NextResult();//菜品销售
				if (reader.Read())
				{
					string cType = reader["cType"] as string;
					// The seed key never equals the first row's cType (empty string when it is
					// DBNull, which reads as null; null otherwise), so the first row always opens
					// a group; later rows open one only when the type changes, which relies on the
					// query's ORDER BY.
					var carteInfo = new KeyValuePair<string, List<report_finance_submit.carte>>(reader["cType"] is DBNull ? string.Empty : null, null);
					do
					{
						cType = reader["cType"] as string;
						if (cType != carteInfo.Key)
						{
							carteInfo = new KeyValuePair<string, List<report_finance_submit.carte>>(cType, new List<report_finance_submit.carte>());
							result.Receivable.Sales.Add(carteInfo);
						}
						carteInfo.Value.Add(new report_finance_submit.carte()
						{
							Name = reader["cName"] as string,
							Amount = (decimal)reader["cCount"],
							Sum = (decimal)reader["cSum"],
							Type = (int)reader["cSale"]
						});
					} while (reader.Read());
				}


				/////////////////////////////////////////////////////////////////优惠!
				reader.NextResult();//免单
				reader.Read();

				var daninfo = reader[0];
				// The free-bill sum is NULL when no payment has mode 2 and is then left out.
				if (daninfo != DBNull.Value)
				{
					result.Discount.Add(new KeyValuePair<string, decimal>("免单", (decimal)daninfo));
				}

				reader.NextResult();//实收
				// PaidIn 1, also given for a NULL type, counts as money received; any other value
				// is filed under Discount.
				while (reader.Read())
				{
					((int)reader["PaidIn"] == 1 ? result.PaidIn : result.Discount).Add(new KeyValuePair<string, decimal>(reader["PayWay"] as string, (decimal)reader["PaySum"]));
				}



				//客单数
				reader.NextResult();//账单数
				while (reader.Read())
				{
					result.OrderAmount.Add(new KeyValuePair<string, int>(reader["source"] as string, (int)reader["amount"]));
				}

				reader.NextResult();//客流量(离店)
				var currDay = accountingDate.Day;

				while (reader.Read())
				{
					// Each entry is hour, headcount and a flag: 0 when the last payment fell on
					// the accounting date's day of month, 1 otherwise, e.g. a bill dated the 5th
					// settled after midnight on the 6th gets 1.
					result.CustomerAmount.Add(new[] { Convert.ToInt32(reader["h"]), (int)reader["amount"], (int)reader["d"] == currDay ? 0 : 1 });
				}

				return result;
			}
		}
	}
}
