using System;
using System.Collections.Generic;

namespace RalneLio.CE.DataType
{
    /// <summary>
    /// 常用类型
    /// </summary>
    public static class TypeManager
    {
        /// <summary>
        /// 可空类型的泛型定义 Nullable&lt;&gt;
        /// </summary>
        public static readonly Type InNullableGeneric = typeof(Nullable<>);
        /// <summary>
        /// 字符串类型
        /// </summary>
        public static readonly Type InString = typeof(string);

        /// <summary>
        /// 创建键值对
        /// </summary>
        public static KeyValuePair<T, T> KeyValue<T>(T key, T value)
        {
            return new KeyValuePair<T, T>(key, value);
        }
    }
}
