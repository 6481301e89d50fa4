namespace RalneLio.CE.Server.Internet.Node.Define
{
    /// <summary>
    /// 表台
    /// </summary>
    public class table
    {
        /// <summary>
        /// 台码ID
        /// </summary>
        public long id;
        /// <summary>
        /// 台码
        /// </summary>
        public string name;
        /// <summary>
        /// 台码类型ID
        /// </summary>
        public long typeId;

        /// <summary>
        /// 台码类型的详细数据
        /// </summary>
        public tableType type;
    }

    /// <summary>
    /// 台码类型
    /// </summary>
    public class tableType
    {
        /// <summary>
        /// 台码类型ID
        /// </summary>
        public long id;
        /// <summary>
        /// 台码类型
        /// </summary>
        public string name;
    }
}
