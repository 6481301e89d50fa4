/*
 * HTTP helpers for the server API calls. Every failure, whether network, HTTP status or file
 * access, is rethrown as ApiCallException holding the URL and the form or local path.
 * HttpRequest<T> calls the string version and turns a JSON parse error into default(T), so callers
 * must expect null for reference types; Download moves the file to localPath only after the whole
 * transfer has finished.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using RalneLio.CE.ApiException;

namespace RalneLio.CE
{
    /// <summary>
    /// HTTP 网络请求
    /// </summary>
    public static class WebManager
    {
        /// <summary>
        /// 以 POST 方式提交表单参数，返回响应的内容
        /// </summary>
        /// <param name="url">请求的地址</param>
        /// <param name="parameter">表单参数，如 a=1&amp;b=2</param>
        /// <exception cref="ApiCallException">请求失败</exception>
        public static string HttpRequest(string url, string parameter)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // A null parameter posts an empty body; ContentLength counts UTF-8 bytes, so "a=中"
                // is 5, not 3.
                byte[] data = Encoding.UTF8.GetBytes(parameter ?? string.Empty);
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
                // GetResponse throws WebException for error statuses such as 404 or 500.
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            catch (Exception e)
            {
                throw new ApiCallException(url, parameter, e);
            }
        }

        /// <summary>
        /// 以 POST 方式提交表单参数，将响应的 JSON 转换为 T
        /// </summary>
        /// <returns>如果响应的内容不是 JSON 格式，则返回 default(T)</returns>
        /// <exception cref="ApiCallException">请求失败</exception>
        public static T HttpRequest<T>(string url, string parameter)
        {
            string result = HttpRequest(url, parameter);
            try
            {
                // Only JsonException maps to default(T); any other exception from Deserialize
                // propagates.
                return JsonManager.Deserialize<T>(result);
            }
            catch (JsonException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// 下载文件：先保存为 localPath + ".downtemp"，下载完成后再移动到 localPath
        /// </summary>
        /// <param name="url">文件地址</param>
        /// <param name="localPath">保存的路径</param>
        /// <param name="overwrite">是否覆盖已存在的文件</param>
        /// <exception cref="ApiCallException">下载失败</exception>
        public static void Download(string url, string localPath, bool overwrite)
        {
            string tempPath = localPath + ".downtemp";
            try
            {
                using (var client = new WebClient())
                    client.DownloadFile(url, tempPath);
                // Without overwrite, an existing localPath makes File.Move throw and the .downtemp
                // file stays on disk.
                if (overwrite && File.Exists(localPath))
                    File.Delete(localPath);
                File.Move(tempPath, localPath);
            }
            catch (Exception e)
            {
                throw new ApiCallException(url, localPath, e);
            }
        }
    }
}
