namespace RalneLio.CE.Database
{
    /// <summary>
    /// 数据库指定列更新时使用的字段值包装类
    /// </summary>
    /// <typeparam name="T">字段值的类型</typeparam>
    public class UpdateField<T>
    {
        /// <summary>
        /// 赋值给更新列的信息
        /// </summary>
        public T Value { get; set; }
    }
}
