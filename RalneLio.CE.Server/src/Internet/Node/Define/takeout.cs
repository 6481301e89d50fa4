using System;
using System.Collections.Generic;

namespace RalneLio.CE.Server.Internet.Node.Define
{
    /// <summary>
    /// 外卖
    /// </summary>
    public class takeout
    {
        /// <summary>
        /// 外卖ID
        /// </summary>
        public long id;
        /// <summary>
        /// 联系人
        /// </summary>
        public string contact;
        /// <summary>
        /// 联系电话
        /// </summary>
        public string phone;
        /// <summary>
        /// 地址
        /// </summary>
        public string address;
        /// <summary>
        /// 预计时间
        /// </summary>
        public DateTime time;
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime created;
        /// <summary>
        /// 备注
        /// </summary>
        public string remark;
        /// <summary>
        /// 外卖确认人
        /// </summary>
        public string checker;
        /// <summary>
        /// 外卖确认人ID
        /// </summary>
        public long checkerId;
        /// <summary>
        /// 点菜
        /// </summary>
        public List<Define.dishing> dishes;
    }
}
