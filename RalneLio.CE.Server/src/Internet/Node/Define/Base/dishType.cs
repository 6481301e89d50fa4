namespace RalneLio.CE.Server.Internet.Node.Define.Base
{
    /// <summary>
    /// 菜品分类
    /// </summary>
    public class dishType
    {
        /// <summary>
        /// 菜品分类ID
        /// </summary>
        public long id;
        /// <summary>
        /// 菜品分类
        /// </summary>
        public string name;
    }
}
