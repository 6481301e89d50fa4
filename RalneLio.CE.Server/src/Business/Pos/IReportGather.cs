/*
 * Gathers finance report data from an assigned BaseDb: first, current and last-updated dates, and
 * GetData for one accounting date.
 */
using RalneLio.CE.Database;
using RalneLio.CE.Server.Internet.City.Request;
using System;

namespace RalneLio.CE.Server.Business.Pos
{
	public interface IReportGather
	{
		BaseDb DB
		{
			get;
			set;
		}
		DateTime FirstDate
		{
			get;
		}
		DateTime CurrentDate
		{
			get;
		}
		DateTime LastUpdated
		{
			get;
		}
		report_finance_submit GetData(DateTime accountingDate);
	}
}
