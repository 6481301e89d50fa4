namespace RalneLio.CE.Server.Internet.Node.Define
{
    /// <summary>
    /// Basic dish data shared with ordered lines.
    /// </summary>
    public class dish
    {
        /// <summary>
        /// 菜品标识
        /// </summary>
        public long id;
        /// <summary>
        /// 名称
        /// </summary>
        public string name;
        /// <summary>
        /// 规格
        /// </summary>
        public string spec;
        /// <summary>
        /// 售价
        /// </summary>
        public decimal price;
    }

    /// <summary>
    /// A dish on an order line; qty is decimal, so part portions are allowed.
    /// </summary>
    public class dishing : dish
    {
        /// <summary>
        /// 行号
        /// </summary>
        public long rowId;
        /// <summary>
        /// 份数
        /// </summary>
        public decimal qty;
        /// <summary>
        /// 备注
        /// </summary>
        public string remark;
    }
}
