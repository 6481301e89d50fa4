/*
 * Builds JSON text by appending directly to one StringBuilder, with no object tree behind it. One
 * instance implements all four builder interfaces and every chaining call returns that same
 * instance. The interface type only limits which calls come next, and the nesting exists only in
 * the buffer text. Each member or element is written followed by a comma, and closing steps work
 * on that comma: the top-level End methods turn it into a bracket, while the child End methods put
 * the bracket before it so the parent can keep adding. Values are routed by runtime type, with
 * strings escaped and numbers written unquoted, and callers must close each nested object or array
 * before adding to its parent again.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;

namespace RalneLio.CE
{
    #region Json构成的处理类

    /// <summary>
    /// 通过静态方法使用Json构造
    /// </summary>
    class JsonHandle : IJObjectMain,IJObjectChild,IJArrayMain,IJArrayChild
    {
        /// <summary>
        /// 操作 JSON 的核心 内存 存储。
        /// </summary>
        private System.Text.StringBuilder ThisBuffer;

        #region 构造方法

        /// <summary>
        /// Starts an object that already holds a result member of 0, the shape
        /// JsonManager.GetSuccess returns. The trailing comma lets the next member follow directly,
        /// and End on an otherwise empty builder turns the text into {"result":0}.
        /// </summary>
        internal JsonHandle()
        {
            ThisBuffer = new StringBuilder("{\"result\":0,",100);
        }

        /// <summary>
        /// Same as the parameterless constructor but with the given number as the result value,
        /// e.g. 3 starts the text as {"result":3,.
        /// </summary>
        internal JsonHandle(int i)
        {
            ThisBuffer = new StringBuilder("{\"result\":" + i + ',', 100);
        }
        /// <summary>
        /// 构建一个 JSON处理对象
        /// </summary>
        /// <param name="isObject">以何种值开始Json,true:“{”,false:“[”.</param>
        internal JsonHandle(bool isObject)
        {
            // Opens a bare object or array with no trailing comma; End then appends the closer, so
            // an untouched builder ends as {} or [].
            ThisBuffer = new StringBuilder(isObject ? "{" : "[",100);
        }

        #endregion

        #region 内部操作方法

        /// <summary>
        /// 添加至Json数据，以考虑对关键字的添加支持 或（值的字符内存 在句尾带转义）。
        /// </summary>
        private void AddKeywordReplace(string value)
        {
            // Writes escaped string content without quotes, which the callers add around it. Null
            // and empty write nothing, leaving an empty string value "".
            if (!string.IsNullOrEmpty(value))
            {
                char c;
                int lastPosition = 0;
                for (int i = 0; i < value.Length; i++)
                {
                    c = value[i];
                    // Below '#' only the quote and control characters need escaping; space and '!'
                    // stay in the pending run.
                    if (c < '#')
                    {
                        // Control codes without a short escape are written as \u00XX.
                        if (c < ' ')
                        {
                            if (c == '\n')
                            {
                                // Each escape first flushes the run from lastPosition up to the
                                // character, then writes the two-character escape in its place.
                                ThisBuffer.Append(value, lastPosition, i - lastPosition).Append("\\n");
                            }
                            else if (c == '\t')
                            {
                                ThisBuffer.Append(value, lastPosition, i - lastPosition).Append("\\t");
                            }
                            else if (c == '\r')
                            {
                                ThisBuffer.Append(value, lastPosition, i - lastPosition).Append("\\r");
                            }
                            else if (c == '\f')
                            {
                                ThisBuffer.Append(value, lastPosition, i - lastPosition).Append("\\f");
                            }
                            else if (c == '\b')
                            {
                                ThisBuffer.Append(value, lastPosition, i - lastPosition).Append("\\b");
                            }
                            else
                            {
                                ThisBuffer.Append(value, lastPosition, i - lastPosition).Append("\\u").Append(((int)c).ToString("x4"));
                            }

                            // Skips the control character so it is not copied again with the next
                            // run.
                            lastPosition = i + 1;
                        }
                        else if (c == '\"')
                        {
                            ThisBuffer.Append(value, lastPosition, i - lastPosition).Append("\\\"");
                            lastPosition = i + 1;
                        }
                    }
                    else if (c == '\\')
                    {
                        // Only the run before the backslash plus one extra backslash is written,
                        // and lastPosition stays on i so the original backslash starts the next
                        // run. That doubles it: for a\b this writes a, an extra \, then the tail
                        // \b, giving a\\b.
                        ThisBuffer.Append(value, lastPosition, i - lastPosition).Append('\\');
                        lastPosition = i;
                    }
                }
                // lastPosition is 0 only when nothing was escaped or the sole escape was a
                // backslash at index 0; in both cases writing the whole value gives the correct
                // text.
                if (lastPosition == 0)
                    ThisBuffer.Append(value);
                else if (lastPosition < value.Length)
                    ThisBuffer.Append(value, lastPosition, value.Length - lastPosition);
            }
        }

        /// <summary>
        /// Keys are written as given, without escaping. The opened object has no trailing comma,
        /// which is how Next recognises an empty object.
        /// </summary>
        private JsonHandle NewObject(string key)
        {
            ThisBuffer.Append('\"').Append(key).Append("\":{");
            return this;
        }

        /// <summary>
        /// Same pattern for a keyed array; ArrayNext or IJArrayChild.End must close it.
        /// </summary>
        private JsonHandle NewArray(string key)
        {
            ThisBuffer.Append('\"').Append(key).Append("\":[");
            return this;
        }

        /// <summary>
        /// Closes the innermost object while keeping a trailing comma: {"a":1, becomes {"a":1}, by
        /// inserting before the comma, and an empty "k":{ becomes "k":{}, by appending.
        /// </summary>
        private void Next()
        {
            if (ThisBuffer[ThisBuffer.Length - 1] == ',')
            {
                ThisBuffer.Insert(ThisBuffer.Length - 1, '}');
            }
            else
            {
                ThisBuffer.Append("},");
            }
        }

        private JsonHandle AddValue<T>(string key, T value)
        {
            // The value is written with its invariant-culture text, with no quotes and no
            // escaping. Only numeric or pre-built JSON values belong here.
            ThisBuffer.Append('\"').Append(key).Append("\":").Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append(',');
            return this;
        }

        /// <summary>
        /// Wraps the value's text in quotes without escaping; it serves Guid, formatted DateTime
        /// and Base64 text, none of which contain quotes, backslashes or control characters.
        /// </summary>
        private JsonHandle AddString<T>(string key, T value)
        {
            ThisBuffer.Append('\"').Append(key).Append("\":\"").Append(value).Append("\",");
            return this;
        }

        /// <summary>
        /// Used for free text: the value is escaped between the quotes by AddKeywordReplace.
        /// </summary>
        private JsonHandle AddStringSafe(string key, string value)
        {
            ThisBuffer.Append('\"').Append(key).Append("\":\"");
            AddKeywordReplace(value);
            ThisBuffer.Append("\",");
            return this;
        }

        private JsonHandle AddNull(string key)
        {
            ThisBuffer.Append('\"').Append(key).Append("\":null,");
            return this;
        }
        private JsonHandle AddFormat(string key, decimal value)
        {
            // The format drops trailing zeros and the decimal point: 12.500m gives 12.5 and 3.00m
            // gives 3. It keeps up to 18 fractional digits, always with a '.' separator.
            ThisBuffer.Append('\"').Append(key).Append("\":").Append(value.ToString("0.##################", CultureInfo.InvariantCulture)).Append(',');
            return this;
        }

        private JsonHandle Add(params object[] keys_values)
        {
            try
            {
                IJObjectMain Json = this;
                // Even indexes are keys and each following index is that key's value.
                for (int i = 0; i < keys_values.Length; i += 2)
                {
                    // With a value typed object, this call resolves to the generic Add and so
                    // dispatches on the runtime type of each value.
                    Json.Add(keys_values[i].ToString(), keys_values[i + 1]);
                }
                return this;
            }
            catch (Exception e)
            {

                // An odd count fails on the missing value and a null key fails on ToString; only
                // the message is carried over, not the original exception, and pairs written
                // before the failure stay in the buffer.
                throw new Exception("不是成对的参数 或 为奇数的参数为null(JSON参数的名称不能为null)[信息:" + e.Message + ']');
            }
        }

        /// <summary>
        /// Writes every column as a member of the object currently open, without braces; the caller
        /// opens and closes that object. The catch only rethrows.
        /// </summary>
        private JsonHandle Add(DataRow dr)
        {
            try
            {
                DataColumnCollection columns = dr.Table.Columns;
                for (int i = 0; i < columns.Count; i++)
                {
                    Add(columns[i].ColumnName, dr[i]);
                }
                return this;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the reader's current row; Read must already have been called, since this method
        /// reads no row. DBNull columns become null through the generic Add.
        /// </summary>
        private JsonHandle Add(DbDataReader dr)
        {
            try
            {
                for (int i = 0; i < dr.FieldCount; i++)
                {
                    Add(dr.GetName(i), dr[i]);
                }
                return this;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// A null row writes "key":null; otherwise the row becomes a nested object closed by Next.
        /// </summary>
        private JsonHandle Add(string key, DataRow dr)
        {
            if (dr == null)
            {
                AddNull(key);
            }
            else
            {
                DataColumnCollection columns = dr.Table.Columns;
                NewObject(key);
                for (int i = 0; i < columns.Count; i++)
                {
                    Add(columns[i].ColumnName, dr[i]);
                }
                Next();
            }
            return this;
        }

        /// <summary>
        /// A null reader writes an empty array. Otherwise every remaining row is read and written
        /// as an object, leaving the reader at its end; with no rows the text is still "key":[],.
        /// </summary>
        private JsonHandle Add(string key, DbDataReader dr)
        {
            if (dr == null)
            {
                ArrayAddEmpty(key);
            }
            else
            {
                NewArray(key);
                ArrayAdd(dr);
                ArrayNext();
            }
            return this;
        }

        /// <summary>
        /// Same as the reader overload: a null table and one with no rows both give "key":[],.
        /// </summary>
        private JsonHandle Add(string key, DataTable dt)
        {
            if (dt == null)
            {
                ArrayAddEmpty(key);
            }
            else
            {
                NewArray(key);
                ArrayAdd(dt);
                ArrayNext();
            }
            return this;
        }

        private JsonHandle Add<T>(string key, T value)
        {
            if (value == null) //mark 值为 NULL 是程序员需要预先处理的（ ，添加的原则为当然是尽量少的空值进入JSON中 ， 自定义数据类型都不允许值为NULL, 除基本类型外。）
            {
                AddNull(key);
            }
            else
            {
                // Boxing a nullable gives its underlying type or null, so an int? or DateTime?
                // with a value is handled like int or DateTime, and one without a value takes the
                // null branch above.
                Type type = value.GetType();
                if (type == _typeString)
                {
                    AddStringSafe(key, value as string);
                }
                else if (type == _typeGuid)
                {
                    AddString(key, value);
                }
                else if (type == _typeDateTime)
                {
                    (this as IJObjectMain).Add(key, Convert.ToDateTime(value));
                }
                else if (type == _typeBool)
                {
                    (this as IJObjectMain).Add(key, Convert.ToBoolean(value));
                }
                else if (type == _typeDBNull)
                {
                    AddNull(key);
                }
                else if (type == _typeStringBuilder || value is Enum || value is char)
                {
                    // An enum is written as its member name, quoted like a char.
                    AddStringSafe(key, value.ToString());
                }
                else if (value is byte[])
                {
                    // Byte arrays become a quoted Base64 string, which needs no escaping.
                    AddString(key, Convert.ToBase64String(value as byte[]));
                }
                else
                {
                    // Numbers and any other type are written unquoted with their invariant-culture
                    // text.
                    AddValue(key, value);
                }
            }
            return this;
        }

        /// <summary>
        /// 追加已经构造的带Json格式字符串
        /// </summary>
        /// <param name="jsonPiece">已经构造的Json片段</param>
        private JsonHandle Append(string jsonPiece)
        {
            // The piece is copied as it is, so it must already be valid member text such as "a":1,
            // and it must be non-empty since its last character is read. A missing trailing comma
            // is added: "a":1 becomes "a":1, while "a":1, stays unchanged.
            ThisBuffer.Append(jsonPiece);
            if (jsonPiece[jsonPiece.Length - 1] != ',')
            {
                ThisBuffer.Append(',');
            }
            return this;
        }

        private JsonHandle Append(string key, DbDataReader dr)
        {
            // Only the first row is read and written as a nested object, unlike Add(key,
            // DbDataReader), which writes every row into an array. A null reader or one with no
            // rows gives "key":null, and the reader advances by one row.
            if (dr == null || !dr.Read())
            {
                AddNull(key);
            }
            else
            {
                NewObject(key).Add(dr).Next();
            }
            return this;
        }

        /// <summary>
        /// 统一的转换：将一个 DateTime 值转换为 String.
        /// </summary>
        /// <param name="value">要转换的时间值</param>
        private string DateTimeToString(DateTime value)
        {
            // A value at exactly midnight is written as a date only. Otherwise the F specifiers
            // drop trailing fractional zeros and the dot itself, so 08:30:00 has no fraction and
            // 08:30:00.5 keeps .5. No culture is passed, so the current culture supplies the time
            // separator and calendar.
            if (value.Hour == 0 && value.Minute == 0 && value.Second == 0 &&
                value.Millisecond == 0)
            {
                return value.ToString("yyyy-MM-dd");
            }
            else
            {
                return value.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF");
            }
        }

        #endregion

        #region IJObjectMain interface 总接口实现 + IJObjectChild 总接口实现

        /// <summary>
        /// On both object interfaces, null strings and builders become JSON null while the typed
        /// overloads route to the helpers above. The decimal overloads write invariant text with
        /// trailing zeros kept, so 12.500m stays 12.500, whereas AddFormat trims it.
        /// </summary>
        IJObjectMain IJObjectMain.Add(string key, StringBuilder value) { if (value != null) return AddStringSafe(key, value.ToString()); else return AddNull(key); }
        IJObjectMain IJObjectMain.Add(string key, string value) { if (value != null) return AddStringSafe(key, value); else return AddNull(key); }
        IJObjectMain IJObjectMain.Add(string key, DateTime value) { return AddString(key, DateTimeToString(value)); }
        IJObjectMain IJObjectMain.Add(string key, Guid value) { return AddString(key, value); }
        /// <summary>
        /// The bool is passed as the text true or false so AddValue writes it unquoted.
        /// </summary>
        IJObjectMain IJObjectMain.Add(string key, bool value) { return AddValue(key, value ? "true" : "false"); }
        IJObjectMain IJObjectMain.Add(string key, int value) { return AddValue(key, value); }
        IJObjectMain IJObjectMain.Add(string key, decimal value) { return AddValue(key, value); }
        IJObjectMain IJObjectMain.Add<T>(string key, T value) { return Add(key, value); }
        IJObjectMain IJObjectMain.Add(params object[] keys_values) { return Add(keys_values); }
        IJObjectMain IJObjectMain.Add(DbDataReader dr) { return Add(dr); }
        IJObjectMain IJObjectMain.Add(DataRow dr) { return Add(dr); }
        IJObjectMain IJObjectMain.Add(string key, DataRow dr) { return Add(key, dr); }
        IJObjectMain IJObjectMain.Add(string key, DbDataReader dr) { return Add(key, dr); }
        IJObjectMain IJObjectMain.Add(string key, DataTable dt) { return Add(key, dt); }
        IJObjectMain IJObjectMain.Append(string jsonPiece) { return Append(jsonPiece); }
        /// <summary>
        /// The completed JSON text is written unquoted and unescaped as the member's value, so it
        /// must already be a valid JSON value such as 5 or "x".
        /// </summary>
        IJObjectMain IJObjectMain.Append(string key, string jsonCompleted) { return AddValue(key, jsonCompleted); }
        IJObjectMain IJObjectMain.Append(string key, StringBuilder jsonCompleted) { return AddValue(key, jsonCompleted); }
        IJObjectMain IJObjectMain.Append(string key, DbDataReader dr) { return Append(key, dr); }
        /// <summary>
        /// Closes the outermost object and returns the whole buffer text; any nested child still
        /// open keeps its bracket unclosed in the result.
        /// </summary>
        string IJObjectMain.End()
        {
            // Replaces the trailing comma with '}'. For example, {"result":0,"a":1, becomes
            // {"result":0,"a":1}, and an empty builder's { becomes {}
            if (ThisBuffer[ThisBuffer.Length - 1] == ',')
            {
                ThisBuffer[ThisBuffer.Length - 1] = '}';
            }
            else
            {
                ThisBuffer.Append('}');
            }
            return ThisBuffer.ToString();
        }
        /// <summary>
        /// Both return this same instance; the new array or object must be closed with its own End
        /// before members are added at this level again.
        /// </summary>
        IJArrayChild IJObjectMain.NewArray(string key) { return NewArray(key); }
        IJObjectChild IJObjectMain.NewObject(string key) { return NewObject(key); }

        IJObjectChild IJObjectChild.Add(string key, StringBuilder value) { if (value != null) return AddStringSafe(key, value.ToString()); else return AddNull(key); }
        IJObjectChild IJObjectChild.Add(string key, string value) { if (value != null) return AddStringSafe(key, value); else return AddNull(key); }
        IJObjectChild IJObjectChild.Add(string key, DateTime value) { return AddString(key, DateTimeToString(value)); }
        IJObjectChild IJObjectChild.Add(string key, Guid value) { return AddString(key, value); }
        IJObjectChild IJObjectChild.Add(string key, bool value) { return AddValue(key, value ? "true" : "false"); }
        IJObjectChild IJObjectChild.Add(string key, int value) { return AddValue(key, value); }
        IJObjectChild IJObjectChild.Add(string key, decimal value) { return AddValue(key, value); }
        IJObjectChild IJObjectChild.AddFormat(string key, decimal value) { return AddFormat(key, value); }
        IJObjectChild IJObjectChild.Add(string key, DataRow dr) { return Add(key, dr); }
        IJObjectChild IJObjectChild.Add(string key, DbDataReader dr) { return Add(key, dr); }
        IJObjectChild IJObjectChild.Add(string key, DataTable dt) { return Add(key, dt); }
        IJObjectChild IJObjectChild.Add<T>(string key, T value) { return Add(key, value); }
        IJObjectChild IJObjectChild.Add(params object[] keys_values) { return Add(keys_values); }
        IJObjectChild IJObjectChild.Add(DbDataReader dr) { return Add(dr); }
        IJObjectChild IJObjectChild.Add(DataRow dr) { return Add(dr); }
        IJObjectChild IJObjectChild.Append(string jsonPiece) { return Append(jsonPiece); }
        IJObjectChild IJObjectChild.Append(string key, string jsonCompleted) { return AddValue(key, jsonCompleted); }
        IJObjectChild IJObjectChild.Append(string key, StringBuilder jsonCompleted) { return AddValue(key, jsonCompleted); }
        IJObjectChild IJObjectChild.Append(string key, DbDataReader dr) { return Append(key, dr); }
        /// <summary>
        /// Closing a child object keeps the trailing comma so the parent can continue:
        /// {"a":1,"o":{"b":2, becomes {"a":1,"o":{"b":2},.
        /// </summary>
        void IJObjectChild.End() { Next(); }
        IJArrayChild IJObjectChild.NewArray(string key) { return NewArray(key); }
        IJObjectChild IJObjectChild.NewObject(string key) { return NewObject(key); }

        #endregion

        #region IJArrayMain接口实现 + IJArrayChild接口实现

        /// <summary>
        /// The array counterpart of Next: [1,2, becomes [1,2], and an empty [ becomes [],.
        /// </summary>
        private void ArrayNext()
        {
            if (ThisBuffer[ThisBuffer.Length - 1] == ',')
            {
                ThisBuffer.Insert(ThisBuffer.Length - 1, ']');
            }
            else
            {
                ThisBuffer.Append("],");
            }
        }

        private JsonHandle ArrayAdd(DateTime value)
        {
            ThisBuffer.Append('\"').Append(DateTimeToString(value)).Append("\",");
            return this;
        }

        private JsonHandle ArrayAdd(bool value)
        {
            ThisBuffer.Append(value ? "true," : "false,");
            return this;
        }

        private JsonHandle ArrayAdd<T>(T value)
        {
            if (value == null) //mark 值为 NULL 是程序员需要预先处理的（ ，添加的原则为当然是尽量少的空值进入JSON中 ， 自定义数据类型都不允许值为NULL, 除基本类型外。）
            {
                ArrayAddNull();
            }
            else
            {
                // Types are compared exactly, and a nullable with a value boxes to its underlying
                // type, as in the member Add. An enum or char is quoted and escaped, a byte array
                // becomes quoted Base64, and DBNull becomes null.
                Type type = value.GetType();
                if (type == _typeString)
                {
                    ArrayAddStringSafe(value as string);
                }
                else if (type == _typeBool)
                {
                    ArrayAdd(Convert.ToBoolean(value));
                }
                else if (type == _typeDateTime)
                {
                    ArrayAdd(Convert.ToDateTime(value));
                }
                else if (type == _typeGuid)
                {
                    ArrayAddString(value);
                }
                else if (type == _typeStringBuilder || value is Enum || value is char)
                {
                    ArrayAddStringSafe(value.ToString());
                }
                else if (value is byte[])
                {
                    ArrayAddString(Convert.ToBase64String(value as byte[]));
                }
                else if (type == _typeDBNull)
                {
                    ArrayAddNull();
                }
                else
                {
                    // Other types are written unquoted and unescaped, using their invariant-culture
                    // text.
                    ThisBuffer.Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append(',');
                }
            }
            return this;
        }

        private JsonHandle ArrayAdd<T>(params T[] values)
        {
            // The branch is chosen from the first element's runtime type. An empty array writes
            // nothing, and with a null first element each value is written on its own.
            if (values.Length == 0 || values[0] == null)
            {
                foreach (var value in values) ArrayAdd(value);
                return this;
            }
            Type type = values[0].GetType();
            // For example, an object array holding "a" and 5 takes this branch, and 5 is written
            // as the quoted string "5".
            if (type == _typeString || type == _typeStringBuilder)
            {
                foreach (var value in values)
                {
                    // Later nulls still become JSON null in this branch.
                    if (value == null)
                    {
                        ArrayAddNull();
                    }
                    else
                    {
                        ArrayAddStringSafe(value.ToString());
                    }
                }
            }
            else if (type == _typeBool)
            {
                // In this and the next two branches every element goes through the conversion
                // chosen for the first element's type.
                foreach (var value in values)
                {
                    ArrayAdd(Convert.ToBoolean(value));
                }
            }
            else if (type == _typeDateTime)
            {
                foreach (var value in values)
                {
                    ArrayAdd(Convert.ToDateTime(value));
                }
            }
            else if (type == _typeGuid)
            {
                foreach (var value in values)
                {
                    ArrayAddString(value);
                }
            }
            else if (type == _typeDBNull)
            {
                // Every element is written as null here, whatever its own value.
                foreach (var value in values)
                {
                    ArrayAddNull();
                }
            }
            else
            {
                foreach (var value in values)
                {
                    // Other first-element types fall back to the per-value dispatch, so each
                    // element is handled by its own type.
                    ArrayAdd(value);
                }
            }
            return this;
        }

        /// <summary>
        /// Reads all remaining rows, writing each as an object followed by a comma via Next. A null
        /// or empty reader adds nothing, and the caller closes the surrounding array.
        /// </summary>
        private void ArrayAdd(DbDataReader dr)
        {
            if (dr != null)
            {
                while (dr.Read())
                {
                    ThisBuffer.Append('{');
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        Add(dr.GetName(i), dr[i]);
                    }
                    Next();
                }
            }
        }

        /// <summary>
        /// Same shape for a table: one object per row, with columns read by index and named by
        /// ColumnName.
        /// </summary>
        private void ArrayAdd(DataTable dt)
        {
            if (dt != null)
            {
                DataColumnCollection columns = dt.Columns;
                int colIndex;
                foreach (DataRow row in dt.Rows)
                {
                    ThisBuffer.Append('{');
                    for (colIndex = 0; colIndex < columns.Count; colIndex++)
                    {
                        Add(columns[colIndex].ColumnName, row[colIndex]);
                    }
                    Next();
                }
            }
        }

        /// <summary>
        /// Quotes without escaping, used only for Guid and Base64 text.
        /// </summary>
        private JsonHandle ArrayAddString<T>(T value)
        {
            ThisBuffer.Append('\"').Append(value).Append("\",");
            return this;
        }

        private JsonHandle ArrayAddStringSafe(string value)
        {
            ThisBuffer.Append('\"');
            AddKeywordReplace(value);
            ThisBuffer.Append("\",");
            return this;
        }

        private JsonHandle ArrayAddNull()
        {
            ThisBuffer.Append("null,");
            return this;
        }

        /// <summary>
        /// Writes a complete empty array member, used when the reader or table is null.
        /// </summary>
        private JsonHandle ArrayAddEmpty(string key)
        {
            ThisBuffer.Append('\"').Append(key).Append("\":[],");
            return this;
        }

        IJArrayMain IJArrayMain.Add(StringBuilder value) { if (value != null) return ArrayAddStringSafe(value.ToString()); else return ArrayAddNull(); }
        IJArrayMain IJArrayMain.Add(string value) { if (value != null) return ArrayAddStringSafe(value); else return ArrayAddNull(); }
        IJArrayMain IJArrayMain.Add(DateTime value) { return ArrayAdd(value); }
        IJArrayMain IJArrayMain.Add(Guid value) { return ArrayAddString(value); }
        IJArrayMain IJArrayMain.Add(bool value) { return ArrayAdd(value); }
        /// <summary>
        /// The int is appended unquoted by StringBuilder. The decimal overload uses the invariant
        /// culture, so its separator is always '.' and trailing zeros are kept.
        /// </summary>
        IJArrayMain IJArrayMain.Add(int value) { ThisBuffer.Append(value).Append(','); return this; }
        IJArrayMain IJArrayMain.Add(decimal value) { ThisBuffer.Append(value.ToString(CultureInfo.InvariantCulture)).Append(','); return this; }
        IJArrayMain IJArrayMain.Add<T>(T value) { return ArrayAdd(value); }
        IJArrayMain IJArrayMain.Add<T>(params T[] values) { return ArrayAdd(values); }
        IJArrayMain IJArrayMain.Add(DbDataReader dr) { ArrayAdd(dr); return this; }
        IJArrayMain IJArrayMain.Add(DataTable dt) { ArrayAdd(dt); return this; }
        /// <summary>
        /// Top-level array close: the trailing comma becomes ']', and an untouched [ becomes [].
        /// </summary>
        string IJArrayMain.End()
        {
            if (ThisBuffer[ThisBuffer.Length - 1] == ',')
            {
                ThisBuffer[ThisBuffer.Length - 1] = ']';
            }
            else
            {
                ThisBuffer.Append(']');
            }
            return ThisBuffer.ToString();
        }
        /// <summary>
        /// Opens a nested array or object as an element with no key; the child's End closes it and
        /// leaves the comma for the next element.
        /// </summary>
        IJArrayChild IJArrayMain.NewArray()
        {
            ThisBuffer.Append('[');
            return this;
        }
        IJObjectChild IJArrayMain.NewObject()
        {
            ThisBuffer.Append('{');
            return this;
        }

        IJArrayChild IJArrayChild.Add(StringBuilder value) { if (value != null) return ArrayAddStringSafe(value.ToString()); else return ArrayAddNull(); }
        IJArrayChild IJArrayChild.Add(string value) { if (value != null) return ArrayAddStringSafe(value); else return ArrayAddNull(); }
        IJArrayChild IJArrayChild.Add(DateTime value) { return ArrayAdd(value); }
        IJArrayChild IJArrayChild.Add(Guid value) { return ArrayAddString(value); }
        IJArrayChild IJArrayChild.Add(bool value) { return ArrayAdd(value); }
        IJArrayChild IJArrayChild.Add(int value) { ThisBuffer.Append(value).Append(','); return this; }
        IJArrayChild IJArrayChild.Add(decimal value) { ThisBuffer.Append(value.ToString(CultureInfo.InvariantCulture)).Append(','); return this; }
        IJArrayChild IJArrayChild.AddFormat(decimal value) { ThisBuffer.Append(value.ToString("0.##################", CultureInfo.InvariantCulture)).Append(','); return this; }
        IJArrayChild IJArrayChild.Add<T>(T value) { return ArrayAdd(value); }
        IJArrayChild IJArrayChild.Add<T>(params T[] values) { return ArrayAdd(values); }
        IJArrayChild IJArrayChild.Add(DbDataReader dr) { ArrayAdd(dr); return this; }
        IJArrayChild IJArrayChild.Add(DataTable dt) { ArrayAdd(dt); return this; }
        /// <summary>
        /// Same result as ArrayNext, reached by replacing the comma and appending it again: [1,2,
        /// becomes [1,2],.
        /// </summary>
        void IJArrayChild.End()
        {
            if (ThisBuffer[ThisBuffer.Length - 1] == ',')
            {
                ThisBuffer[ThisBuffer.Length - 1] = ']';
                ThisBuffer.Append(',');
            }
            else
            {
                ThisBuffer.Append("],");
            }
        }
        IJArrayChild IJArrayChild.NewArray()
        {
            ThisBuffer.Append('[');
            return this;
        }
        IJObjectChild IJArrayChild.NewObject()
        {
            ThisBuffer.Append('{');
            return this;
        }

        #endregion

        #region 静态字段

        /// <summary>
        /// Not used by the builder.
        /// </summary>
        const string elementLinkValue = "\":";
        const string elementLinkObject = "\":\"";
        const string elementEndObject = "\",";
        const char elementStart = '\"';
        const char elementEndValue = ',';

        /// <summary>
        /// Cached Type values for the exact-type comparisons in the generic Add and ArrayAdd
        /// dispatch.
        /// </summary>
        private static readonly Type _typeString = typeof(string);
        private static readonly Type _typeStringBuilder = typeof(StringBuilder);
        private static readonly Type _typeGuid = typeof(Guid);
        private static readonly Type _typeBool = typeof(bool);
        private static readonly Type _typeDBNull = typeof(DBNull);
        private static readonly Type _typeDateTime = typeof(DateTime);

        #endregion
    }

    #endregion
}
