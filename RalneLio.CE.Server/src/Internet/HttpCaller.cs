/*
 * Sends HTTP requests through WebManager to paths under a normalised base host. RequestSubmit also
 * reads the server's {result, error} reply and turns it into exceptions. ResultAnalyze parses that
 * reply. Any text that is not JSON is wrapped with the request details, and a non-success code
 * becomes a CeException.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalneLio.CE.ApiException;

namespace RalneLio.CE.Server.Internet
{
    /// <summary>
    /// Http的请求方法
    /// </summary>
    public class HttpCaller
    {
        /// <summary>
        /// 基础服务器主机地址
        /// </summary>
        private string host;
        /// <summary>
        /// 基础服务器主机地址
        /// </summary>
        public string Host
        {
            get { return host; }
            set
            {
                if (value == null) throw new ArgumentNullException("网络请求的主机不能为空");
                if (!value.StartsWith("http", StringComparison.OrdinalIgnoreCase) ||
                    value.Length < 7 || value[6] != '/') value = "http://" + value;
                // Trailing slashes are trimmed so that paths given as "/api/..." join with exactly
                // one slash.
                host = value.TrimEnd('/');
            }
        }

        public HttpCaller(string httpHost) { Host = httpHost; }

        #region 底层请求

        /// <summary>
        /// 创造网络请求，返回请求数据
        /// </summary>
        /// <param name="intefacePath">接口地址，如 /api/login</param>
        /// <param name="parameter">请求参数</param>
        /// <returns>请求返回的数据</returns>
        public string Request(string intefacePath, string parameter)
        {
            // Plain concatenation with no separator added. The path must begin with '/'.
            return WebManager.HttpRequest(Host + intefacePath, parameter);
        }

        /// <summary>
        /// 创造网络请求，返回请求数据
        /// </summary>
        /// <typeparam name="T">返回匿名对象的Model，使用该类型可以更为方便的访问返回数据</typeparam>
        /// <param name="intefacePath">接口地址，如 /api/login</param>
        /// <param name="parameter">请求参数</param>
        /// <returns>如果返回的数据非json格式，则返回 default(T) </returns>
        public T Request<T>(string intefacePath, string parameter)
        {
            return WebManager.HttpRequest<T>(Host + intefacePath, parameter);
        }

        #endregion

        #region 请求处理

        /// <summary>
        /// 创造网络请求，用于提交数据的，不返回处理数据，有异常信息可以抛出异常
        /// <para>使用于没有返回值的这种类型的请求</para>
        /// </summary>
        /// <param name="intefacePath">接口地址，如 /api/login</param>
        /// <param name="parameter">请求参数</param>
        /// <exception cref="ApiResultAnalyzeException">表示从服务器获得的反馈有问题</exception>
        public void RequestSubmit(string intefacePath, string parameter)
        {
            // Exceptions from the request itself pass through unwrapped. Only reply analysis is
            // wrapped below.
            var result = Request(intefacePath, parameter);
            RCode r;
            string error;
            try
            { r = ResultAnalyze(result, out error); }
            catch (Exception e)
            {
                // Covers a reply that is not JSON or cannot be read, and carries the host, path,
                // parameter and raw reply for diagnosis.
                throw new ApiResultAnalyzeException(Host, intefacePath, parameter, result, e);
            }
            // Thrown outside the try so that a server-reported failure keeps its own code and is
            // not wrapped.
            if (r != RCode.Success) throw new CeException(r, error);
        }

        /// <summary>
        /// 将返回的数据字符串进行分析，得到返回数据是否正确
        /// </summary>
        /// <param name="result">请求中心结果</param>
        /// <param name="error">如果失败会返回错误结果</param>
        /// <returns></returns>
        public static RCode ResultAnalyze(string result, out string error)
        {
            var jr = JObject.Parse(result);
            var r = (RCode)jr.Value<int>("result");
            // The error text is read only for a failure code and is null on success.
            error = r == RCode.Success ? null : jr.Value<string>("error");
            return r;
        }

        #endregion
    }
}
