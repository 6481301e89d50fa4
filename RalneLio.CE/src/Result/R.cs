/*
 * Result envelope exchanged with the servers; the constructors pick the code: no arguments give
 * Success, a bare message Failure, a CeException its own result, any other exception Exception.
 */
using System;
using Newtonsoft.Json;

namespace RalneLio.CE
{
    /// <summary>
    /// 业务处理结果，服务器反馈格式：{"result":N,"error":"..."}
    /// </summary>
    public class R
    {
        /// <summary>
        /// 结果代码
        /// </summary>
        [JsonProperty("result")]
        public RCode Code { get; set; }
        /// <summary>
        /// 错误描述
        /// </summary>
        [JsonProperty("error")]
        public string Message { get; set; }
        /// <summary>
        /// 是否为失败的结果
        /// </summary>
        [JsonIgnore]
        public bool IsFail { get { return Code.IsFailed(); } }

        public R() { Code = RCode.Success; }
        public R(string message) : this(RCode.Failure, message) { }
        public R(CeException e) : this(e.result, e.Message) { }
        /// <summary>
        /// The runtime type test keeps a CeException's code even when it is passed as Exception.
        /// </summary>
        public R(Exception e) : this(e is CeException ? ((CeException)e).result : RCode.Exception, e.Message) { }
        /// <summary>
        /// No range check: an undefined number such as 7 is kept as an unnamed RCode.
        /// </summary>
        public R(int code, string message) : this((RCode)code, message) { }
        public R(RCode code, string message)
        {
            Code = code;
            Message = message;
        }
    }
}
