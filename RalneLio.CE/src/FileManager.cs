using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace RalneLio.CE
{
    /// <summary>
    /// 文件管理
    /// </summary>
    public class FileManager
    {

        #region XML IO

        /// <summary>
        /// 序列化操作：将实体类序列化为 XML 并写入文件.
        /// </summary>
        /// <typeparam name="T">实体类的类型</typeparam>
        /// <param name="filePath">xml序列化后的存储路径</param>
        /// <param name="dataEntity">数据实体参数</param>
        public static void XmlSerializerTo<T>(string filePath, T dataEntity)
        {
            // XmlSerializer for typeof(T) is created on every call; T must have a public
            // parameterless constructor.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            // StreamWriter creates or overwrites the file, and the using block flushes and closes
            // it even if Serialize throws.
            using (TextWriter tw = new StreamWriter(filePath))
            {
                XmlSerializerNamespaces xsn = new XmlSerializerNamespaces();
                // Registering the empty prefix for the empty namespace stops the xmlns:xsi and
                // xmlns:xsd declarations from being written on the root element.
                xsn.Add(string.Empty, string.Empty);

                //序列化
                xmlSerializer.Serialize(tw, dataEntity, xsn);
            }
        }

        /// <summary>
        /// 反序列化：把XML字符 转为 T 所指定的实体类型.
        /// </summary>
        /// <typeparam name="T">转换返回的T所指定的实体类型</typeparam>
        /// <param name="filePath">xml的存储路径</param>
        /// <returns>返回T类型 （如果文件不存在则返回 null ）</returns>
        public static T XmlSerializerBy<T>(string filePath) where T : class
        {
            // A missing file returns null instead of throwing. A file that exists but is malformed
            // still throws from Deserialize.
            if (File.Exists(filePath))
            {
                var serializer = new XmlSerializer(typeof(T));
                // The file is opened for reading only. The stream is closed before the result
                // reaches the caller.
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    return (T)serializer.Deserialize(fileStream);
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// 获取程序的启动路径（注意：不要用绝对路径，不同电脑的盘符可能不同 ， 该属性结果值以“/”结尾。）
        /// </summary>
        public static string BaseDirectory
        {
            get { return _BaseDirectory; }
        }
        /// <summary>
        /// Read once when the type is first used. AppDomain.BaseDirectory normally ends with a
        /// directory separator, which is why callers append relative paths directly.
        /// </summary>
        private static readonly string _BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// 获取 应用程序 核心文件的位置（特指：启动该应用程序的文件）
        /// </summary>
        public static string Location
        {
            get
            {
                // GetEntryAssembly() can return null when called from unmanaged or hosted entry
                // points, and reading Location then throws.
                return Assembly.GetEntryAssembly().Location;
            }
        }
        /// <summary>
        /// 返回一个根目录的完整路径组合 （操作限制：只能获取 程序下面的文件。）
        /// </summary>
        /// <param name="relativePath">目录路径，不能以“/”开头</param>
        public static string Path(string relativePath)
        {
            // Plain concatenation with no Path.Combine. A leading separator in relativePath would
            // produce a doubled separator.
            return _BaseDirectory + relativePath;
        }
        /// <summary>
        /// 获取一个相对于 应用程序启动目录 下的 文件是否存在 .
        /// </summary>
        /// <param name="pathByRoot">应用程序启动目录的 文件路径，不能以“/”开头</param>
        public static bool BaseExist(string pathByRoot)
        {
            return File.Exists(BaseDirectory + pathByRoot);
        }
        /// <summary>
        /// 相对于应用程序启动目录而读取一个文本文件.
        /// </summary>
        /// <param name="pathByRoot">应用程序启动目录的文件路径，不能以“/”开头</param>
        /// <returns>按行的文件内的文本 或 null</returns>
        public static List<string> BaseReadText(string pathByRoot)
        {
            string filePath = BaseDirectory + pathByRoot;
            // Returns null for a missing file, but an empty list for an existing empty file.
            if (!File.Exists(filePath)) return null;

            List<string> list = new List<string>();
            using (var sr = File.OpenText(filePath))
            {
                string content = sr.ReadLine();
                // ReadLine strips line terminators. A trailing newline does not add an empty last
                // element.
                while (content != null)
                {
                    list.Add(content);
                    content = sr.ReadLine();
                }
            }
            return list;
        }
    }
}
