using System;
using System.Collections.Generic;

namespace RalneLio.CE.Server.Internet.Node.Define
{
    /// <summary>
    /// 预订
    /// </summary>
    public class booking
    {
        /// <summary>
        /// 预订ID
        /// </summary>
        public long id;
        /// <summary>
        /// 负责人
        /// </summary>
        public string contact;
        /// <summary>
        /// 联系电话
        /// </summary>
        public string phone;
        /// <summary>
        /// 预计用餐人数
        /// </summary>
        public short peoples;
        /// <summary>
        /// 桌台类型ID
        /// <para>具体参见：tableType</para>
        /// </summary>
        public long tableTypeId;
        /// <summary>
        /// 预订来店时间
        /// </summary>
        public DateTime time;
        /// <summary>
        /// 确认人
        /// </summary>
        public string checker;
        /// <summary>
        /// 确认人ID
        /// </summary>
        public long checkerId;
        /// <summary>
        /// 预订备注
        /// </summary>
        public string remark;
        /// <summary>
        /// 预订创建时间
        /// </summary>
        public DateTime created;
        /// <summary>
        /// 预订点菜清单
        /// </summary>
        public List<Define.dishing> dishes;

        /// <summary>
        /// Details for tableTypeId, filled in separately.
        /// </summary>
        public tableType tableType;
    }
}
