using System;

namespace RalneLio.CE
{
    /// <summary>
    /// CE业务异常
    /// </summary>
    public class CeException : ApplicationException
    {
        /// <summary>
        /// The result code carried to callers; constructors that take no code set it to Failure.
        /// </summary>
        public RCode result;

        /// <summary>
        /// 初始化结果=业务异常
        /// </summary>
        public CeException() { this.result = RCode.Failure; }
        /// <summary>
        /// 初始化结果=业务异常
        /// </summary>
        /// <param name="message">异常提示信息</param>
        public CeException(string message) : base(message) { this.result = RCode.Failure; }

        /// <summary>
        /// 初始化结果=业务异常
        /// </summary>
        /// <param name="message">异常提示信息</param>
        /// <param name="innerException">引发异常的嵌套异常</param>
        public CeException(string message, Exception innerException) : base(message, innerException) { this.result = RCode.Failure; }

        /// <summary>
        /// 初始化结果=业务异常
        /// </summary>
        /// <param name="resultCode">业务异常所使用的值</param>
        /// <param name="message">异常提示信息</param>
        public CeException(RCode resultCode, string message) : base(message) { this.result = resultCode; }

        /// <summary>
        /// 初始化结果=业务异常
        /// </summary>
        /// <param name="resultCode">业务异常所使用的值</param>
        /// <param name="message">异常提示信息</param>
        /// <param name="innerException">引发异常的嵌套异常</param>
        public CeException(RCode resultCode, string message, Exception innerException) : base(message, innerException) { this.result = resultCode; }

        /// <summary>
        /// 初始化结果=业务异常
        /// </summary>
        /// <param name="r">业务返回对象</param>
        public CeException(R r) : this(r.Code, r.Message) { }

        /// <summary>
        /// 业务异常提示信息
        /// </summary>
        public virtual string LogDescribe { get { return this.Message; } }
    }
}
