using System;

namespace RalneLio.CE.Server.Internet.Node.Define
{
    /// <summary>
    /// 交易记录
    /// </summary>
    public class pay
    {
        /// <summary>
        /// 交易记录的编号
        /// </summary>
        public string no;
        /// <summary>
        /// 交易记录类型
        /// </summary>
        public byte type;
        /// <summary>
        /// 交易的金额
        /// </summary>
        public decimal sum;
        /// <summary>
        /// 记录的状态：0未支付|1已支付成功|2取消|3关闭|4支付超时|5支付失败
        /// </summary>
        public byte state;
        /// <summary>
        /// 如果支付为失败或者其它状态，则具有相应的原因：具体数值为交易接口返回的原因
        /// </summary>
        public string stateCause;
        /// <summary>
        /// 支付交易记录创建的时间
        /// </summary>
        public DateTime? time;
        /// <summary>
        /// 订单的类型：1堂食 | 2外卖打包 | 3预订 | 4收费
        /// </summary>
        public byte source;
        /// <summary>
        /// 交易对应的订单ID：如果订单类型为0则没有该值
        /// </summary>
        public long? sourceId;
        /// <summary>
        /// 交易对应的订单编号
        /// </summary>
        public string sourceNo;
        /// <summary>
        /// 创建操作的员工姓名
        /// </summary>
        public string creator;
        /// <summary>
        /// 创建操作的员工ID
        /// </summary>
        public long? creatorId;
        /// <summary>
        /// 创建的员工
        /// </summary>
        public string clerk;
        /// <summary>
        /// 创建的员工ID
        /// </summary>
        public long? clerkId;
        /// <summary>
        /// 该条交易记录的创建时间
        /// </summary>
        public DateTime created;

        /// <summary>
        /// 支付方式的名称
        /// </summary>
        public string TypeName
        {
            // Codes other than 0, 1, 2 and 10 show as unknown.
            get
            {
                switch (type)
                {
                    case 0: return "现金";
                    case 1: return "微信扫码";
                    case 2: return "微信网页";
                    case 10: return "支付宝网页";
                    default:
                        return "未知";
                }
            }
        }

        /// <summary>
        /// 交易的订单类型
        /// </summary>
        public string SourceName
        {
            // Covers sources 1 to 4; 0 or any other value shows as unknown.
            get
            {
                switch (source)
                {
                    case 1: return "堂食";
                    case 2: return "外卖/打包";
                    case 3: return "预订";
                    case 4: return "收费";
                    default:
                        return "未知";
                }
            }
        }
    }
}
