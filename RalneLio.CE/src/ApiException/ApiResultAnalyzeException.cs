using System;

namespace RalneLio.CE.ApiException
{
    /// <summary>
    /// API解析结果异常
    /// </summary>
    public class ApiResultAnalyzeException : ApiCallException
    {
        /// <summary>
        /// 响应的原始结果
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// API解析结果异常
        /// </summary>
        /// <param name="server">请求的服务器</param>
        /// <param name="intefacePath">请求的接口路径</param>
        /// <param name="parameter">请求的参数</param>
        /// <param name="result">响应的结果</param>
        /// <param name="innerException">内部执行异常</param>
        public ApiResultAnalyzeException(string server, string intefacePath, string parameter, string result, Exception innerException) :
            base("解析网络请求的响应结果失败!\r\n服务器:" + server + "\r\n接口:" + intefacePath + "\r\n参数:" + parameter + "\r\n结果:" + result + "\r\n异常:" + innerException.Message, innerException)
        {
            // The raw response is kept separately so callers can read it without parsing the
            // message.
            this.Result = result;
        }
        /// <summary>
        /// API解析结果异常
        /// </summary>
        /// <param name="url">请求的URL</param>
        /// <param name="parameter">请求的参数</param>
        /// <param name="result">响应的结果</param>
        /// <param name="innerException">内部执行异常</param>
        public ApiResultAnalyzeException(string url, string parameter, string result, Exception innerException) :
            base("解析网络请求的响应结果失败!\r\n接口:" + url + "\r\n参数:" + parameter + "\r\n结果:" + result + "\r\n异常:" + innerException.Message, innerException)
        {
            // innerException.Message is read while building the message, so passing a null
            // innerException throws NullReferenceException.
            this.Result = result;
        }
    }
}
