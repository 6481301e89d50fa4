using System;
using System.Data.Common;
using RalneLio.CE.Database;

namespace RalneLio.CE.Server.Business.Pos.YueChen.MeiShiZhuanJia.ReportGather.DataAccess
{
	/// <summary>
	/// Reads the sales flow pos_tranFlow and the payment flow pos_tranPay by accounting date
	/// (AccDate); sellWay 'B' marks a returned line, which counts negative.
	/// </summary>
	public class ReportGatherDAL : BaseDAL
	{
		/// <summary>
		/// 此数据库最开始的日期
		/// </summary>
		public DateTime? FirstDate { get { var value = Start().ExecuteScalar("select min(AccDate) from pos_tranPay"); return value is DateTime ? ((DateTime)value).Date : (DateTime?)null; } }
		/// <summary>
		/// 最后更新时间
		/// </summary>
		public DateTime LastUpdated { get { return (DateTime)Start().ExecuteScalar("SELECT LU_Time FROM ceLastUpdated WHERE LU_Key='pos_tranPay'"); } }

		/// <summary>
		///  获取餐饮销售数据 
		/// </summary>
		/// <param name="date">数据库的时间</param>
		public DbDataReader Get(DateTime date)
		{
			return Start().ParameterAdd("DTb", date.Date).ParameterAdd("DTe", date.Date.AddDays(1))
				.ExecuteReader(ScriptByReportUpload);
		}

		#region SQL
		/// <summary>
		/// 以营业日期查询数据
		/// </summary>
		const string ScriptByReportUpload =
		@"--1------------------------------菜品销量
			--菜品名称，数量，金额，菜类
			select isnull(f.foodname, t.pluno) as dishName,
			sum(case t.sellWay when 'B' then -t.saleQty else t.saleQty end) as saleQty,
			sum(case t.sellWay when 'B' then -t.saleAmt else t.saleAmt end) as saleAmt,
			null as dishType
			from pos_tranFlow as t left join tbl_foodinfo as f on f.foodno=t.pluno
			where t.AccDate>=@DTb and t.AccDate<@DTe
			group by isnull(f.foodname, t.pluno) order by 1
			--2------------------------------付款方式，付款金额
			select payWay, sum(case sellWay when 'B' then -saleAmt else saleAmt end) as payMoney
			from pos_tranPay where AccDate>=@DTb and AccDate<@DTe group by payWay
			--3------------------------------折扣
			select isnull(sum(DiscAmt),0) as discAmt from pos_tranFlow where AccDate>=@DTb and AccDate<@DTe
			--4------------------------------订单量
			select count(distinct flowno) as num from pos_tranPay where AccDate>=@DTb and AccDate<@DTe";
		#endregion
	}
}
