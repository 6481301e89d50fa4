/*
 * Base for POS data-access classes. The owning BaseBLL assigns DB, and each Start overload begins
 * a chained command on it, so DB must be set before a DAL is used.
 */
using RalneLio.CE.Database;
using RalneLio.CE.Server.Business.Core;
using System.Data;

namespace RalneLio.CE.Server.Business.Pos
{
    /// <summary>数据开放层基类,用于简化操作方便调用</summary>
    public class BaseDAL : IDataAccess
    {
        public BaseDb DB { get; set; }

        /// <summary>通过数据引擎开启一个新的访问流程,在接下来的流程中可以逐步操作数据</summary>
        protected BaseDb Start() { return DB.Start(); }

        /// <summary>通过数据引擎开启一个新的访问流程,在接下来的流程中可以逐步操作数据</summary>
        /// <param name="commandText">要执行的命令文本</param>
        protected BaseDb Start(string commandText) { return DB.Start(commandText); }

        /// <summary>通过数据引擎开启一个新的访问流程,在接下来的流程中可以逐步操作数据</summary>
        /// <param name="commandType">表示如何解释命令的值.</param>
        protected BaseDb Start(CommandType commandType) { return DB.Start(commandType); }
    }
}
