using System;
using System.Data.Common;
using System.Data;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace RalneLio.CE
{
    ///<summary>
    ///JSON管理器
    ///</summary>
    public class JsonManager
    {
        /// <summary>
        /// JSON数据类型：表示操作成功
        /// </summary>
        public const string Success = "{\"result\":0}";
        /// <summary>
        /// JSON数据类型：表示操作失败
        /// </summary>
        public const string Failure = "{\"result\":1}";

        /// <summary>
        /// 将Json字符串 转换成 T 所指定的对象.
        /// </summary>
        public static T Deserialize<T>(string objstr)
        {
            // Uses Json.NET's default settings. Invalid JSON throws, and a null or empty string
            // throws ArgumentNullException.
            return JsonConvert.DeserializeObject<T>(objstr);
        }

        ///<summary>
        ///将JSON的字符串转换为entity的对象
        ///</summary>
        public static Exception Deserialize<T>(string json, out T entity)
        {
            // Never throws for bad input. It returns the exception instead and sets entity to
            // default(T), so the caller tests the result for null.
            try
            {
                entity = JsonConvert.DeserializeObject<T>(json);
                return null;
            }
            catch (Exception ex)
            {
                entity = default(T);
                return ex;
            }
        }

        /// <summary>
        /// 传入可变参数（成对传入的）做为JSON的基础数据集合.
        /// </summary>
        /// <remarks>传入参数可以是集合 ， 也可以是值类型参数.</remarks>
        public static string Get(params object[] keys_values)
        {
            // Builds a plain object with no result field. The arguments follow the same key, value
            // pairing rule as Add(params object[]).
            return JsonManager.New.Add(keys_values).End();
        }

        /// <summary>
        /// 预先 构造Json格式 成功 状态信息.
        /// </summary>
        /// <returns>返回 JSON成功的处理接口</returns>
        public static IJObjectMain GetSuccess() { return new JsonHandle(); }
        /// <summary>
        /// 构造表示操作状态为成功的JSON.
        /// </summary>
        /// <returns>
        /// 格式：{"result":0, keys_values }
        /// </returns>
        /// <remarks>传入键值对参数.</remarks>
        public static string GetSuccess(params object[] keys_values) { return GetSuccess().Add(keys_values).End(); }
        /// <summary>
        /// 构造表示操作状态为成功的JSON.
        /// </summary>
        /// <param name="dt">数据表将以Json数组进行填充</param>
        public static string GetSuccess(DataTable dt)
        {
            // The table is written under the key "list". A null table gives "list":[] instead of
            // null.
            return GetSuccess().Add("list", dt).End();
        }
        /// <summary>
        /// 构造表示操作状态为成功的JSON.
        /// </summary>
        /// <param name="dr">数据集将以Json数组进行填充</param>
        public static string GetSuccess(DbDataReader dr)
        {
            // Consumes the whole reader. A null reader gives "list":[].
            return GetSuccess().Add("list", dr).End();
        }

        /// <summary>
        /// 构造JSON的提示失败格式.
        /// </summary>
        /// <param name="code">错误类型.</param>
        /// <param name="error">描述类型.</param>
        public static string GetFail(RCode code, string error)
        {
            // The error is escaped before it is quoted. A null error gives "error":"".
            return "{\"result\":" + (int)code + ",\"error\":\"" + KeywordReplace(error) + "\"}";
        }

        /// <summary>
        /// 创建以“[”开始的 JSON 数组构造.
        /// </summary>
        public static IJArrayMain NewArray
        {
            // A new builder on every read, so each access starts an independent JSON array.
            get { return new JsonHandle(false); }
        }

        /// <summary>
        /// 创建以“{”开始的 JSON 对象构造.
        /// </summary>
        public static IJObjectMain New
        {
            // A new builder on every read, without the result field that GetSuccess() adds.
            get { return new JsonHandle(true); }
        }

        #region 特殊转换处理方法

        /// <summary>
        /// 关键字转义.
        /// </summary>
        public static string KeywordReplace(string jsonValue)
        {
            if (!string.IsNullOrEmpty(jsonValue))
            {
                char item;
                int i = jsonValue.Length - 1;
                // The loop walks backwards so that each Remove or Insert at i shifts only
                // characters that have already been visited.
                for (; i > -1; i--)
                {
                    item = jsonValue[i];
                    if (item < '#')
                    {
                        if (item < ' ')
                        {
                            // The control character is removed first, and its escape is inserted
                            // at the same index. Codes without a short escape become \u00XX.
                            jsonValue = jsonValue.Remove(i, 1);
                            if (item == '\n')
                            {
                                jsonValue = jsonValue.Insert(i, "\\n");
                            }
                            else if (item == '\t')
                            {
                                jsonValue = jsonValue.Insert(i, "\\t");
                            }
                            else if (item == '\r')
                            {
                                jsonValue = jsonValue.Insert(i, "\\r");
                            }
                            else if (item == '\f')
                            {
                                jsonValue = jsonValue.Insert(i, "\\f");
                            }
                            else if (item == '\b')
                            {
                                jsonValue = jsonValue.Insert(i, "\\b");
                            }
                            else
                            {
                                jsonValue = jsonValue.Insert(i, "\\u" + ((int)item).ToString("x4"));
                            }
                        }
                        else if (item == '\"')
                        {
                            // A backslash is inserted before the quote at index i, so " becomes
                            // \".
                            jsonValue = jsonValue.Insert(i, "\\");
                        }
                    }
                    else if (item == '\\')
                    {
                        // The backslash is doubled: a\b becomes a\\b.
                        jsonValue = jsonValue.Insert(i, "\\");
                    }
                }
            }
            return jsonValue;
        }

        #endregion
    }
    #region 第一层 的 三个接口

    /// <summary>
    /// 第一层：Json
    /// </summary>
    public interface IJObjectMain
    {
        /// <summary>
        /// 添加 K-V 节点
        /// </summary>
        /// <param name="value">值</param>
        IJObjectMain Add(string key, StringBuilder value);
        /// <summary>
        /// 添加 K-V 节点
        /// </summary>
        IJObjectMain Add(string key, string value);
        /// <summary>
        /// 添加 K-V 节点
        /// </summary>
        IJObjectMain Add(string key, DateTime value);
        /// <summary>
        /// 添加 K-V 节点
        /// </summary>
        IJObjectMain Add(string key, Guid value);
        /// <summary>
        /// 添加 K-V 节点
        /// </summary>
        IJObjectMain Add(string key, bool value);
        /// <summary>
        /// 添加 K-V 节点
        /// </summary>
        IJObjectMain Add(string key, int value);
        /// <summary>
        /// 添加 K-V 节点
        /// </summary>
        IJObjectMain Add(string key, decimal value);
        /// <summary>
        /// 添加 K-V 节点
        /// </summary>
        IJObjectMain Add<T>(string key, T value);
        /// <summary>
        /// 添加 成对的K和V键值对.
        /// </summary>
        /// <param name="keys_values">key-value的键对值键对</param>
        IJObjectMain Add(params object[] keys_values);
        /// <summary>
        /// 添加 某行DataRow的列，并以列名为KEY
        /// </summary>
        /// <param name="dr">数据库查询结果</param>
        IJObjectMain Add(DbDataReader dr);
        /// <summary>
        /// 添加 某行DataRow的列，并以列名为KEY
        /// </summary>
        /// <param name="dr">数据行</param>
        IJObjectMain Add(DataRow dr);
        /// <summary>
        /// 添加 以某列名为KEY，并添加一行的K-V节点.
        /// </summary>
        /// <param name="dr">数据行</param>
        IJObjectMain Add(string key, DataRow dr);
        /// <summary>
        /// 添加 以某列名为KEY，并添加一行的K-V节点.
        /// </summary>
        /// <param name="dr">数据行</param>
        IJObjectMain Add(string key, DbDataReader dr);
        /// <summary>
        /// 添加 以某列名为KEY，并添加一行的K-V节点.
        /// </summary>
        /// <param name="dt">数据表</param>
        IJObjectMain Add(string key, DataTable dt);
        /// <summary>
        /// 用已知的Json块，向JOSN的原型上，构建出新的对象.
        /// </summary>
        /// <param name="jsonPiece">已知的Json块</param>
        IJObjectMain Append(string jsonPiece);
        /// <summary>
        /// 将构造的字符串 做为 Json的某个节点的值 ， 要求第二个参数必须是一个合法的Json格式字符串值 ， 如数值类型或字符串.
        /// </summary>
        /// <param name="key">左节点</param>
        /// <param name="jsonCompleted">右节点 ， 要求已经是一个合法的Json格式值格式。（拼接Json）</param>
        IJObjectMain Append(string key, string jsonCompleted);
        /// <summary>
        /// 将构造的字符串 做为 Json的某个节点的值 ， 要求第二个参数必须是一个合法的Json格式字符串值 ， 如数值类型或字符串.
        /// </summary>
        /// <param name="key">左节点</param>
        /// <param name="jsonCompleted">右节点 ， 要求已经是一个合法的Json格式值格式。（拼接Json）</param>
        IJObjectMain Append(string key, StringBuilder jsonCompleted);
        /// <summary>
        /// 将 DataReader 转化成 Json格式数据，并添加至总Json的某个节点上.
        /// </summary>
        /// <param name="key">生成新Json的节点名称</param>
        /// <param name="dr">数据集</param>
        IJObjectMain Append(string key, DbDataReader dr);
        /// <summary>
        /// 以 创建"["的方式 构建 JSON的 节点 
        /// </summary>
        /// <param name="key">生成Json的节名称</param>
        IJArrayChild NewArray(string key);
        /// <summary>
        /// 终结当前JSON构建，返回最终字符串
        /// </summary>
        string End();
        /// <summary>
        /// 在JSON末尾添加 对象 类型的 节点
        /// </summary>
        IJObjectChild NewObject(string key);
    }
    /// <summary>
    /// 第二层：JsonObject
    /// </summary>
    public interface IJObjectChild
    {
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Add(string key, StringBuilder value);
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Add(string key, string value);
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Add(string key, DateTime value);
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Add(string key, Guid value);
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Add(string key, bool value);
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Add(string key, int value);
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Add(string key, decimal value);
        /// <summary>
        /// 添加新的对象到JSON,数值以去除末尾零的格式输出（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild AddFormat(string key, decimal value);
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Add<T>(string key, T value);
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Add(params object[] keys_values);
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Add(DbDataReader dr);
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Add(DataRow dr);
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Add(string key, DataRow dr);
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Add(string key, DbDataReader dr);
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Add(string key, DataTable dt);
        /// <summary>
        /// 用已知的Json块，向JOSN的原型上，构建出新的对象.
        /// </summary>
        IJObjectChild Append(string jsonPiece);
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Append(string key, string jsonCompleted);
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Append(string key, StringBuilder jsonCompleted);
        /// <summary>
        /// 添加新的对象到JSON（JSON将是残次不完整的 ， 这个子对象需要调用：”End()“ 才会完全的填充到 JSON 上）
        /// </summary>
        IJObjectChild Append(string key, DbDataReader dr);
        /// <summary>
        /// 终结当前内部对Json的操作
        /// </summary>
        void End();
        /// <summary>
        /// 新增下一级数组节点，并获取操作权
        /// </summary>
        /// <param name="key">数组节点名称</param>
        IJArrayChild NewArray(string key);
        /// <summary>
        /// 新增下一级对象节点，并获取操作权
        /// </summary>
        /// <param name="key">对象节点名称</param>
        IJObjectChild NewObject(string key);
    }
    /// <summary>
    /// 第三层：JsonArray
    /// </summary>
    public interface IJArrayMain
    {
        /// <summary>
        /// 添加Json数组的一个元素（可以）
        /// </summary>
        IJArrayMain Add(StringBuilder value);
        /// <summary>
        /// 添加Json数组的一个元素（可以）
        /// </summary>
        IJArrayMain Add(string value);
        /// <summary>
        /// 添加Json数组的一个元素（可以）
        /// </summary>
        IJArrayMain Add(DateTime value);
        /// <summary>
        /// 添加Json数组的一个元素（可以）
        /// </summary>
        IJArrayMain Add(Guid value);
        /// <summary>
        /// 添加Json数组的一个元素（可以）
        /// </summary>
        IJArrayMain Add(bool value);
        /// <summary>
        /// 添加Json数组的一个元素（可以）
        /// </summary>
        IJArrayMain Add(int value);
        /// <summary>
        /// 添加Json数组的一个元素（可以）
        /// </summary>
        IJArrayMain Add(decimal value);
        /// <summary>
        /// 添加Json数组的一个元素（可以）
        /// </summary>
        IJArrayMain Add<T>(T value);
        /// <summary>
        /// 添加Json数组的多个元素（可以）
        /// </summary>
        IJArrayMain Add<T>(params T[] values);
        /// <summary>
        /// 添加DataReader的各行，并自动构造子Json数组
        /// </summary>
        IJArrayMain Add(DbDataReader dr);
        /// <summary>
        /// 添加数据表的各行，并自动构造子Json数组
        /// </summary>
        IJArrayMain Add(DataTable dt);
        /// <summary>
        /// 终结当前JSON构建，返回最终字符串
        /// </summary>
        string End();
        /// <summary>
        /// 新增下一级数组节点，并获取操作权
        /// </summary>
        IJArrayChild NewArray();
        /// <summary>
        /// 新增下一级对象节点，并获取操作权
        /// </summary>
        IJObjectChild NewObject();
    }
    /// <summary>
    /// 第四层：JsonArray
    /// </summary>
    public interface IJArrayChild
    {
        /// <summary>
        /// 添加Json数组的一个元素（可以）
        /// </summary>
        IJArrayChild Add(StringBuilder value);
        /// <summary>
        /// 添加Json数组的一个元素（可以）
        /// </summary>

        IJArrayChild Add(string value);
        /// <summary>
        /// 添加Json数组的一个元素（可以）
        /// </summary>
        IJArrayChild Add(DateTime value);
        /// <summary>
        /// 添加Json数组的一个元素（可以）
        /// </summary>
        IJArrayChild Add(Guid value);
        /// <summary>
        /// 添加Json数组的一个元素（可以）
        /// </summary>
        IJArrayChild Add(bool value);
        /// <summary>
        /// 添加Json数组的一个元素（可以）
        /// </summary>
        IJArrayChild Add(int value);
        /// <summary>
        /// 添加Json数组的一个元素（可以）
        /// </summary>
        IJArrayChild Add(decimal value);
        /// <summary>
        /// 添加Json数组的一个元素，数值以去除末尾零的格式输出
        /// </summary>
        IJArrayChild AddFormat(decimal value);
        /// <summary>
        /// 添加Json数组的一个元素（可以）
        /// </summary>
        IJArrayChild Add<T>(T value);
        /// <summary>
        /// 添加Json数组的多个元素（可以）
        /// </summary>
        IJArrayChild Add<T>(params T[] values);
        /// <summary>
        /// 添加DataReader的各行，并自动构造子Json数组
        /// </summary>
        IJArrayChild Add(DbDataReader dr);
        /// <summary>
        /// 添加数据表的各行，并自动构造子Json数组
        /// </summary>
        IJArrayChild Add(DataTable dt);
        /// <summary>
        /// 终结当前内部对Json数组的操作
        /// </summary>
        void End();
        /// <summary>
        /// 新增下一级数组节点，并获取操作权
        /// </summary>
        IJArrayChild NewArray();
        /// <summary>
        /// 新增下一级对象节点，并获取操作权
        /// </summary>
        IJObjectChild NewObject();
    }

    #endregion
}
