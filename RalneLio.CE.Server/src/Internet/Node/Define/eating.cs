using System;

namespace RalneLio.CE.Server.Internet.Node.Define
{
    /// <summary>
    /// 堂食
    /// </summary>
    public class eating
    {
        /// <summary>
        /// 流
        /// </summary>
        public long id;
        /// <summary>
        /// 台码ID
        /// </summary>
        public long tableId;
        /// <summary>
        /// 人数
        /// </summary>
        public short peoples;
        /// <summary>
        /// 备注
        /// </summary>
        public string remark;
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime created;

        /// <summary>
        /// 台码的详细资料
        /// </summary>
        public table table;
    }
}
