using System;
using System.Collections.Generic;

namespace RalneLio.CE.Server.Internet.City.Request
{
    /// <summary>
    /// 报表数据提交的请求数据
    /// </summary>
    public class report_finance_submit
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public long R_ID;
        /// <summary>
        /// 用户Key
        /// </summary>
        public string R_Key;
        /// <summary>
        /// 结算数据的日期
        /// </summary>
        public DateTime RT_Date;
        /// <summary>
        /// 应收款项：打包和外卖等，
        /// </summary>
        public receivable Receivable;
        /// <summary>
        /// 折扣优惠
        /// </summary>
        public List<KeyValuePair<string, decimal>> Discount;
        /// <summary>
        /// 实收挂帐
        /// </summary>
        public List<KeyValuePair<string, decimal>> PaidIn;
        /// <summary>
        /// 订单汇总
        /// </summary>
        public List<KeyValuePair<string, int>> OrderAmount;
        /// <summary>
        /// 顾客统计
        /// </summary>
        public List<int[]> CustomerAmount;

        /// <summary>
        /// 应收款项：打包和外卖等，
        /// </summary>
        public class receivable
        {
            /// <summary>
            /// 菜谱销售分类
            /// </summary>
            public List<KeyValuePair<string, List<carte>>> Sales;
            /// <summary>
            /// 其它款项
            /// </summary>
            public List<KeyValuePair<string, decimal>> Others;
        }

        /// <summary>
        /// 菜谱销售
        /// </summary>
        public class carte
        {
            /// <summary>
            /// 名称
            /// </summary>
            public string Name;
            /// <summary>
            /// 份数
            /// </summary>
            public decimal Amount;
            /// <summary>
            /// 总价
            /// </summary>
            public decimal Sum;
            /// <summary>
            /// 类型
            /// </summary>
            public int Type;
        }

        /// <summary>
        /// Every list starts empty rather than null, so the serializer in CloudReportService can
        /// iterate them without checks.
        /// </summary>
        public report_finance_submit()
        {
            Receivable = new receivable
            {
                Sales = new List<KeyValuePair<string, List<carte>>>(),
                Others = new List<KeyValuePair<string, decimal>>()
            };
            Discount = new List<KeyValuePair<string, decimal>>();
            PaidIn = new List<KeyValuePair<string, decimal>>();
            OrderAmount = new List<KeyValuePair<string, int>>();
            CustomerAmount = new List<int[]>();
        }
    }
}
