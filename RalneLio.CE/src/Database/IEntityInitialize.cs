using System.Data;

namespace RalneLio.CE
{
    /// <summary>
    /// 可由数据行初始化的实体
    /// </summary>
    public interface IEntityInitialize
    {
        /// <summary>
        /// 由当前数据行填充实体
        /// </summary>
        void DataInitialize(IDataReader dr);
    }
}
