/*
 * Gathers extension methods that work independently of each other and keep no state beyond two
 * text constants. Result codes are tested against RCode.Success. They are turned into error JSON
 * through JsonManager.GetFail, and exceptions become either that JSON or an R value. The other
 * methods read one entity from a data reader and escape text into a StringBuilder as JSON string
 * content. They also convert strings to typed values with enum and nullable handling, read XML
 * attributes and text, and render bool values as fixed text.
 */
using System;
using System.Data.Common;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using RalneLio.CE.DataType;

namespace RalneLio.CE
{
    /// <summary>
    /// 扩展方法类。
    /// </summary>
    public static class ExtensionMethod
    {
        /// <summary>
        /// 表示为“true”的字符串。
        /// </summary>
        public const string trueString = "true";
        /// <summary>
        /// 表示为“false”的字符串。
        /// </summary>
        public const string falseString = "false";
        #region 拓展RCode

        /// <summary>
        /// 扩展方法：确定此拓展RCode 是否 表示为 成功操作（拓展方法是 与静态方法等价的一种方法。）
        /// </summary>
        public static bool IsSucceed(this RCode source)
        {
            return source == RCode.Success;
        }
        /// <summary>
        /// 扩展方法：确定此拓展RCode 是否 表示为 失败操作（拓展方法是 与静态方法等价的一种方法。）
        /// </summary>
        public static bool IsFailed(this RCode source)
        {
            // The exact inverse of IsSucceed: any code other than RCode.Success counts as failure,
            // whatever its numeric value.
            return source != RCode.Success;
        }

        #endregion

        /// <summary>
        /// 通过 RCode 创建表示为“错误描述”的JSON字符串（拓展方法是 与静态方法等价的一种方法。）
        /// </summary>
        public static string ToJSON(this RCode source,string error)
        {
            // JsonManager.GetFail escapes the error text with KeywordReplace and returns text of
            // the form {"result":<code as integer>,"error":"<escaped text>"}.
            return JsonManager.GetFail(source, error);
        }

        /// <summary>
        /// 通过 <see cref="Exception"/> 转换为表示为”错误描述“JSON字符串（拓展方法是 与静态方法等价的一种方法。）
        /// </summary>
        /// <returns>表示为“失败”的JSON字符串，RCode 是 Exception 的. 默认为 1 [- 失败]</returns>
        /// <remarks>
        /// 此方法的作用是：在WEB API接口开发中，统一服务器发送的数据格式。<br/>
        /// 注意：Exception 必须是 <see cref="CeException"/>, 否则将不能获得准确的错误码；<see cref="CeException"/> 也是 本类库 包含的 Exception 定义.
        /// </remarks>
        public static string ToJSON(this Exception source)
        {
            // A CeException supplies its own result field as the code; any other exception type is
            // reported as RCode.Exception. In both cases the exception message becomes the escaped
            // error text.
            return JsonManager.GetFail(source is CeException ? ((CeException)source).result : RCode.Exception, source.Message);
        }
        /// <summary>
        /// 转换 <see cref="Exception"/> 为 <see cref="R"/>
        /// </summary>
        /// <param name="source">对哪个 <see cref="Exception"/> 进行操作</param>
        /// <returns>返回新创建的 <see cref="R"/> 结构</returns>
        public static R ToR(this Exception source)
        {
            return new R(source);
        }
        /// <summary>
        /// 转换 <see cref="RCode"/> 为 <see cref="R"/>
        /// </summary>
        /// <param name="message">错误的描述信息</param>
        /// <returns>返回新创建的 <see cref="R"/> 结构</returns>
        public static R ToR(this RCode source,string message)
        {
            return new R(source, message);
        }

        /// <summary>
        /// 通过 当前 <see cref="DbDataReader"/> 构造为T 实体
        /// </summary>
        /// <remarks>执行此方法前，不需要执行 DbReader 的 Read() 方法</remarks>
        /// <typeparam name="T">实体类型</typeparam>
        /// <param name="dr">核心对象</param>
        /// <returns>返回 已经完成数据初始化的 实体</returns>
        public static T ToEntity<T>(this DbDataReader dr) where T : class, IEntityInitialize, new()
        {
            // Read() is called here, so each call advances the reader by one row: calling it in a
            // loop yields successive entities and then null once no rows remain. DataInitialize
            // receives the reader already positioned on that row.
            if (dr.Read())
            {
                T item = new T();
                item.DataInitialize(dr);
                return item;
            }
            else
                return null;
        }

        #region 扩展字符串

        /// <summary>
        /// 以追加方法 构建JSON格式 字符串 （拓展方法是 与静态方法等价的一种方法。）
        /// </summary>
        /// <param name="content">需要JSON格式化的字符串</param>
        public static StringBuilder AppendJson(this StringBuilder source, string content)
        {
            // A null content appends nothing and no surrounding quotes are ever written, so the
            // caller supplies them. Unchanged characters are copied in runs starting at
            // lastPosition, flushed when a character needs escaping and once more at the end.
            if (content != null)
            {
                char c;
                int lastPosition = 0;
                for (int i = 0; i < content.Length; i++)
                {
                    c = content[i];
                    if (c == '\\')
                    {
                        // The copied substring includes the backslash itself and a second one is
                        // appended, which doubles it: for a\b this writes a\ then \ and finally
                        // the tail b, giving a\\b.
                        source.Append(content.Substring(lastPosition, i - lastPosition + 1)).Append(c);
                        lastPosition = i + 1;
                    }
                    else if (c < '#')
                    {
                        // Only characters below '#' (0x23) reach here: the quote (0x22), space,
                        // '!' and control characters. Space and '!' match no branch and simply
                        // stay in the pending run.
                        if (c == '\"')
                        {
                            source.Append(content.Substring(lastPosition, i - lastPosition)).Append("\\\"");
                            lastPosition = i + 1;
                        }
                        else if (c < ' ')
                        {
                            // The pending run before the control character is flushed first, then
                            // its escape is written in place of the character.
                            source.Append(content.Substring(lastPosition, i - lastPosition));
                            if (c == '\n')
                            {
                                source.Append("\\n");
                            }
                            else if (c == '\t')
                            {
                                source.Append("\\t");
                            }
                            else if (c == '\r')
                            {
                                source.Append("\\r");
                            }
                            else if (c == '\f')
                            {
                                source.Append("\\f");
                            }
                            else if (c == '\b')
                            {
                                source.Append("\\b");
                            }
                            else
                            {
                                // Control codes without a short escape are written as \u00XX.
                                source.Append("\\u").Append(((int)c).ToString("x4"));
                            }

                            // Moving past the control character keeps it out of the next copied
                            // run.
                            lastPosition = i + 1;
                        }
                    }
                }
                // Copies the rest after the last escape, or the whole string when nothing needed
                // escaping.
                if (lastPosition < content.Length)
                {
                    source.Append(content.Substring(lastPosition));
                }
            }
            return source;
        }

        /// <summary>
        /// 扩展字符串的一个方法：将一个字符串可靠的转换成指定的类型值。
        /// </summary>
        /// <typeparam name="T">字符串将要转换成的值类型</typeparam>
        /// <param name="source">要转换的字符串</param>
        /// <returns>返回已经转换成指定类型</returns>
        /// <remarks>如果字符串 为空 或 NULL ,则将返回空值（类型默认值）</remarks>
        /// <exception cref="CeException"></exception>
        public static T To<T>(this string source)
        {
            // Null and empty input both give default(T): 0 for int, null for int? or string.
            if (string.IsNullOrEmpty(source))
            {
                return default(T);
            }
            else
            {
                Type type = typeof(T);
                bool isEnum = false;
                bool isNullValue = false;
                // For a nullable generic, type is replaced by its underlying type so the later
                // enum test and Convert.ChangeType work on it, while isNullValue remembers the
                // wrapping for the final cast.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == TypeManager.InNullableGeneric)
                {
                    isNullValue = true;
                    type = Nullable.GetUnderlyingType(type);
                    isEnum = type.IsEnum;
                }
                else if (type.IsEnum)
                {
                    isEnum = true;
                }
                if (isEnum)
                {
                    // Input whose first character is above '9' is parsed as a member name; input
                    // starting with a digit or a lower character such as '-' or a space takes the
                    // numeric branch. For example "Red" goes to Enum.Parse, while "2" or "-1" go
                    // to Convert.ChangeType.
                    if (source[0] > '9')
                    {
                        try
                        {
                            // Any Parse failure, such as an unknown name, is replaced by an
                            // AnalyzeFail CeException naming the input and the enum type.
                            return (T)Enum.Parse(type, source);
                        }
                        catch
                        {
                            throw new CeException(RCode.AnalyzeFail, "“" + source + "”不是 " + type.Name + " 定义的有效值范围");
                        }
                    }
                    else
                    {
                        // The text is converted to the enum's underlying type; non-numeric text or
                        // a number too large for that type throws from Convert.ChangeType without
                        // being wrapped, while a number that parses but names no member throws
                        // AnalyzeFail.
                        object value = Convert.ChangeType(source, Enum.GetUnderlyingType(type));
                        if (!Enum.IsDefined(type, value))
                            throw new CeException(RCode.AnalyzeFail, "值 " + source + " 超出了 " + type.Name + " 的有效范围");
                        // For a nullable target the boxed number is first turned into a boxed enum
                        // with Enum.ToObject before the cast to T; for a plain enum the boxed
                        // number is cast to T directly.
                        return isNullValue ? (T)Enum.ToObject(type, value) : (T)value;
                    }
                }
                else
                {
                    // Non-enum targets, including the underlying type of a nullable, go to
                    // Convert.ChangeType with the current culture, and its exceptions pass through
                    // unchanged; the boxed underlying value also casts to a nullable T.
                    return (T)Convert.ChangeType(source, type);
                }
            }
        }
        /// <summary>
        /// 扩展字符串的一个方法：将一个字符串可靠的转换成指定的类型值。
        /// </summary>
        /// <param name="source">要转换的字符串</param>
        /// <param name="type">字符串将要转换成的值类型</param>
        /// <returns>返回已经转换成指定类型</returns>
        /// <remarks>如果字符串 为空 或 NULL ,则将返回空值（类型默认值）</remarks>
        /// <exception cref="CeException"></exception>
        public static object To(this string source, Type type)
        {
            if (string.IsNullOrEmpty(source))
            {
                // Value types get their zero value from Activator.CreateInstance, e.g. 0 for int.
                // A nullable such as int? also counts as a value type, but its default instance
                // boxes to null, so it returns null like a reference type.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            else
            {
                object value;
                // Unlike To<T>, both enum branches here send names and numbers alike to
                // Enum.Parse, so "Red" and "2" are both accepted and then checked with
                // Enum.IsDefined.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == TypeManager.InNullableGeneric)
                {
                    type = Nullable.GetUnderlyingType(type);
                    if (type.IsEnum)
                    {
                        try
                        {
                            value = Enum.Parse(type, source);
                            // The range CeException thrown here is caught by the catch below, so
                            // every enum failure reaches the caller as the AnalyzeFail carrying
                            // the "not a valid value" message.
                            if (!Enum.IsDefined(type, value))
                                throw new CeException(RCode.AnalyzeFail, "值 " + source + " 超出了 " + type.Name + " 的有效范围");
                            return value;
                        }
                        catch
                        {
                            throw new CeException(RCode.AnalyzeFail, "“" + source + "”不是 " + type.Name + " 定义的有效值范围");
                        }
                    }
                }
                else if (type.IsEnum)
                {
                    try
                    {
                        value = Enum.Parse(type, source);
                        // Same checks and the same catch behavior as the nullable enum branch
                        // above.
                        if (!Enum.IsDefined(type, value))
                            throw new CeException(RCode.AnalyzeFail, "值 " + source + " 超出了 " + type.Name + " 的有效范围");
                        return value;
                    }
                    catch
                    {
                        throw new CeException(RCode.AnalyzeFail, "“" + source + "”不是 " + type.Name + " 定义的有效值范围");
                    }
                }
                // Reached for non-enum types, with any nullable already unwrapped; the result is
                // the boxed underlying value, which is also how a nullable with a value boxes.
                return Convert.ChangeType(source, type);
            }
        }

        #endregion

        #region 扩展XML

        /// <summary>
        /// 扩展XML转换的一个方法：获取 XmlNode 中某个属性的值。
        /// </summary>
        /// <param name="source">XML 节点对象</param>
        /// <param name="key">属性名称</param>
        /// <returns>属性值</returns>
        public static string GetValue(this XmlNode source,string key)
        {
            // Unlike GetAttributeValue, this needs the attribute to exist: the Attributes indexer
            // returns null for a missing name, and reading Value then throws
            // NullReferenceException.
            return source.Attributes[key].Value;
        }

        /// <summary>
        /// 防止为空生成的exception
        /// </summary>
        /// <param name="source">XML 节点对象</param>
        /// <returns>节点内的文本</returns>
        public static string GetInnerText(this XmlNode source)
        {
            // Only a null node is tolerated; a present node returns its InnerText, which joins the
            // text of all its descendants.
            return source == null ? null : source.InnerText;
        }

        /// <summary>
        /// 获取 XElement 中某个属性的值
        /// </summary>
        /// <param name="source">XML 属性所在的 XElement</param>
        /// <param name="attributeValue">需获取值的属性名称</param>
        /// <returns>属性的值，如果属性不存在则为 null</returns>
        public static string GetAttributeValue(this XElement source, string attributeValue)
        {
            // Returns null when the attribute is absent, so callers can tell a missing attribute
            // from an empty value.
            XAttribute xAtt = source.Attribute(attributeValue);
            if (xAtt != null)
                return xAtt.Value;
            else
                return null;
        }

        #endregion

        #region 扩展Bool

        /// <summary>
        /// 实现一个 bool 转 string,不会出错的问题
        /// </summary>
        public static string toString(this bool b)
        {
            // Gives lowercase "true" and "false", unlike bool.ToString(), which gives "True" and
            // "False".
            return b == false ? falseString : trueString;
        }

        /// <summary>
        /// 扩展方法。将来源对象的值转换为 性别的汉字表示。
        /// </summary>
        /// <param name="source">来源对象</param>
        /// <returns>转换后的值</returns>
        /// <remarks>注意：如果来源值为 null,则返回的值也为 null</remarks>
        public static string ToSex(this bool? source)
        {
            if (source == null)
                return null;
            // A null input maps to null; otherwise the mapping is the same as the non-nullable
            // overload, true to 男 and false to 女.
            return source.Value ? "男" : "女";
        }

        /// <summary>
        /// 扩展方法。将来源对象的值转换为 性别的汉字表示。
        /// </summary>
        /// <param name="source">来源对象</param>
        /// <returns>转换后的值</returns>
        public static string ToSex(this bool source)
        {
            return source ? "男" : "女";
        }

        /// <summary>
        /// 扩展方法。将来源对象的值转换为 '1' 或 '0' 的字符。
        /// </summary>
        /// <param name="source">来源对象</param>
        /// <returns>转换后的值。true:为字符 '1',false:为字符 '0'</returns>
        public static char ToChar(this bool source)
        {
            return source ? '1' : '0';
        }

        #endregion
    }
}
