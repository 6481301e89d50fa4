/*
 * Defines an exception for failed API calls; its constructors build a multi-line message from the
 * server, endpoint path, parameters and, when given, the inner exception's text.
 */
namespace RalneLio.CE.ApiException
{
    public class ApiCallException : System.ApplicationException
    {
        public ApiCallException(string message)
            : base(message)
        {
        }

        public ApiCallException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Joins fixed Chinese labels with CRLF line breaks; a null innerException throws
        /// NullReferenceException while the message is built.
        /// </summary>
        public ApiCallException(string url, string parameter, System.Exception innerException)
            : base("网络请求提交失败!\r\n接口:" + url + "\r\n参数:" + parameter + "\r\n异常:" + innerException.Message, innerException)
        {

        }

        /// <summary>
        /// Builds the same message but with no exception line and no inner exception.
        /// </summary>
        public ApiCallException(string server, string intefacePath, string parameter)
            : base("网络请求提交失败!\r\n服务器:" + server + "\r\n接口:" + intefacePath + "\r\n参数:" + parameter)
        {
        }

        public ApiCallException(string server, string intefacePath, string parameter, System.Exception innerException)
            : base("网络请求提交失败!\r\n服务器:" + server + "\r\n接口:" + intefacePath + "\r\n参数:" + parameter + "\r\n异常:" + innerException.Message, innerException)
        {

        }
    }
}
