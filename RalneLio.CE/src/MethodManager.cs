using System;

namespace RalneLio.CE
{
    /// <summary>
    /// 方法处理
    /// </summary>
    public class MethodManager
    {
        #region Action
        /// <summary>
        /// 执行委托，并捕捉可能的异常
        /// <para>用于简化编码，不支持返回值</para>
        /// </summary>
        /// <param name="action">委托</param>
        public static void Action(Action action)
        {
            // Every overload swallows every exception and skips a null delegate, so callers never
            // see whether the call failed.
            if (action != null)
            {
                try
                {
                    action.Invoke();
                }
                catch { }
            }
        }
        /// <summary>
        /// 执行委托，并捕捉可能的异常
        /// <para>用于简化编码，不支持返回值</para>
        /// </summary>
        /// <param name="action">委托</param>
        /// <param name="t1">第一个参数</param>
        public static void Action<T>(Action<T> action, T t1)
        {
            if (action != null)
            {
                try
                {
                    action.Invoke(t1);
                }
                catch { }
            }
        }
        /// <summary>
        /// 执行委托，并捕捉可能的异常
        /// <para>用于简化编码，不支持返回值</para>
        /// </summary>
        /// <param name="action">委托</param>
        /// <param name="t1">第一个参数</param>
        /// <param name="t2">第二个参数</param>
        public static void Action<T1, T2>(Action<T1, T2> action, T1 t1, T2 t2)
        {
            if (action != null)
            {
                try
                {
                    action.Invoke(t1, t2);
                }
                catch { }
            }
        }
        /// <summary>
        /// 执行委托，并捕捉可能的异常
        /// <para>用于简化编码，不支持返回值</para>
        /// </summary>
        /// <param name="action">委托</param>
        /// <param name="t1">第一个参数</param>
        /// <param name="t2">第二个参数</param>
        /// <param name="t3">第三个参数</param>
        public static void Action<T1, T2, T3>(Action<T1, T2, T3> action, T1 t1, T2 t2, T3 t3)
        {
            if (action != null)
            {
                try
                {
                    action.Invoke(t1, t2, t3);
                }
                catch { }
            }
        }
        /// <summary>
        /// 执行委托，并捕捉可能的异常
        /// <para>用于简化编码，不支持返回值</para>
        /// </summary>
        /// <param name="action">委托</param>
        /// <param name="t1">第一个参数</param>
        /// <param name="t2">第二个参数</param>
        /// <param name="t3">第三个参数</param>
        /// <param name="t4">第四个参数</param>
        public static void Action<T1, T2, T3, T4>(Action<T1, T2, T3, T4> action, T1 t1, T2 t2, T3 t3, T4 t4)
        {
            if (action != null)
            {
                try
                {
                    action.Invoke(t1, t2, t3, t4);
                }
                catch { }
            }
        }
        #endregion

        #region Func<TResult>
        /// <summary>
        /// 执行委托，并捕捉可能的异常
        /// </summary>
        /// <typeparam name="TResult">返回值类型</typeparam>
        /// <param name="func">委托对象</param>
        public static TResult Func<TResult>(Func<TResult> func)
        {
            // A null delegate or a thrown exception both return default(TResult), so the caller
            // cannot tell them apart from a real default result.
            if (func != null)
            {
                try
                {
                    return func.Invoke();
                }
                catch { }
            }
            return default(TResult);
        }
        /// <summary>
        /// 执行委托，并捕捉可能的异常
        /// </summary>
        /// <typeparam name="T1">第一个参数类型</typeparam>
        /// <typeparam name="TResult">返回值类型</typeparam>
        /// <param name="func">委托对象</param>
        /// <param name="t1">第一个参数</param>
        public static TResult Func<T1, TResult>(Func<T1, TResult> func, T1 t1)
        {
            if (func != null)
            {
                try
                {
                    return func.Invoke(t1);
                }
                catch { }
            }
            return default(TResult);
        }
        /// <summary>
        /// 执行委托，并捕捉可能的异常
        /// </summary>
        /// <typeparam name="T1">第一个参数类型</typeparam>
        /// <typeparam name="T2">第二个参数类型</typeparam>
        /// <typeparam name="TResult">返回值类型</typeparam>
        /// <param name="func">委托对象</param>
        /// <param name="t1">第一个参数</param>
        /// <param name="t2">第二个参数</param>
        public static TResult Func<T1, T2, TResult>(Func<T1, T2, TResult> func, T1 t1, T2 t2)
        {
            if (func != null)
            {
                try
                {
                    return func.Invoke(t1, t2);
                }
                catch { }
            }
            return default(TResult);
        }
        /// <summary>
        /// 执行委托，并捕捉可能的异常
        /// </summary>
        /// <typeparam name="T1">第一个参数类型</typeparam>
        /// <typeparam name="T2">第二个参数类型</typeparam>
        /// <typeparam name="T3">第三个参数类型</typeparam>
        /// <typeparam name="TResult">返回值类型</typeparam>
        /// <param name="func">委托对象</param>
        /// <param name="t1">第一个参数</param>
        /// <param name="t2">第二个参数</param>
        /// <param name="t3">第三个参数</param>
        public static TResult Func<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> func, T1 t1, T2 t2, T3 t3)
        {
            if (func != null)
            {
                try
                {
                    return func.Invoke(t1, t2, t3);
                }
                catch { }
            }
            return default(TResult);
        }
        /// <summary>
        /// 执行委托，并捕捉可能的异常
        /// </summary>
        /// <typeparam name="T1">第一个参数类型</typeparam>
        /// <typeparam name="T2">第二个参数类型</typeparam>
        /// <typeparam name="T3">第三个参数类型</typeparam>
        /// <typeparam name="T4">第四个参数类型</typeparam>
        /// <typeparam name="TResult">返回值类型</typeparam>
        /// <param name="func">委托对象</param>
        /// <param name="t1">第一个参数</param>
        /// <param name="t2">第二个参数</param>
        /// <param name="t3">第三个参数</param>
        /// <param name="t4">第四个参数</param>
        public static TResult Func<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, TResult> func, T1 t1, T2 t2, T3 t3, T4 t4)
        {
            if (func != null)
            {
                try
                {
                    return func.Invoke(t1, t2, t3, t4);
                }
                catch { }
            }
            return default(TResult);
        }
        /// <summary>
        /// 执行委托，并捕捉可能的异常
        /// </summary>
        /// <typeparam name="TResult">返回值类型</typeparam>
        /// <param name="func">委托对象</param>
        /// <param name="defaultValue">执行出错是返回的值</param>
        public static TResult Func<TResult>(Func<TResult> func, TResult defaultValue)
        {
            // defaultValue is returned both when func is null and when it throws.
            if (func != null)
            {
                try
                {
                    return func.Invoke();
                }
                catch { }
            }
            return defaultValue;
        }
        /// <summary>
        /// 执行委托，并捕捉可能的异常
        /// </summary>
        /// <typeparam name="T1">第一个参数类型</typeparam>
        /// <typeparam name="TResult">返回值类型</typeparam>
        /// <param name="func">委托对象</param>
        /// <param name="t1">第一个参数</param>
        /// <param name="defaultValue">执行出错是返回的值</param>
        public static TResult Func<T1, TResult>(Func<T1, TResult> func, T1 t1, TResult defaultValue)
        {
            if (func != null)
            {
                try
                {
                    return func.Invoke(t1);
                }
                catch { }
            }
            return defaultValue;
        }
        /// <summary>
        /// 执行委托，并捕捉可能的异常
        /// </summary>
        /// <typeparam name="T1">第一个参数类型</typeparam>
        /// <typeparam name="T2">第二个参数类型</typeparam>
        /// <typeparam name="TResult">返回值类型</typeparam>
        /// <param name="func">委托对象</param>
        /// <param name="t1">第一个参数</param>
        /// <param name="t2">第二个参数</param>
        /// <param name="defaultValue">执行出错是返回的值</param>
        public static TResult Func<T1, T2, TResult>(Func<T1, T2, TResult> func, T1 t1, T2 t2, TResult defaultValue)
        {
            if (func != null)
            {
                try
                {
                    return func.Invoke(t1, t2);
                }
                catch { }
            }
            return defaultValue;
        }
        /// <summary>
        /// 执行委托，并捕捉可能的异常
        /// </summary>
        /// <typeparam name="T1">第一个参数类型</typeparam>
        /// <typeparam name="T2">第二个参数类型</typeparam>
        /// <typeparam name="T3">第三个参数类型</typeparam>
        /// <typeparam name="TResult">返回值类型</typeparam>
        /// <param name="func">委托对象</param>
        /// <param name="t1">第一个参数</param>
        /// <param name="t2">第二个参数</param>
        /// <param name="t3">第三个参数</param>
        /// <param name="defaultValue">执行出错是返回的值</param>
        public static TResult Func<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> func, T1 t1, T2 t2, T3 t3, TResult defaultValue)
        {
            if (func != null)
            {
                try
                {
                    return func.Invoke(t1, t2, t3);
                }
                catch { }
            }
            return defaultValue;
        }
        /// <summary>
        /// 执行委托，并捕捉可能的异常
        /// </summary>
        /// <typeparam name="T1">第一个参数类型</typeparam>
        /// <typeparam name="T2">第二个参数类型</typeparam>
        /// <typeparam name="T3">第三个参数类型</typeparam>
        /// <typeparam name="T4">第四个参数类型</typeparam>
        /// <typeparam name="TResult">返回值类型</typeparam>
        /// <param name="func">委托对象</param>
        /// <param name="t1">第一个参数</param>
        /// <param name="t2">第二个参数</param>
        /// <param name="t3">第三个参数</param>
        /// <param name="t4">第四个参数</param>
        /// <param name="defaultValue">执行出错是返回的值</param>
        public static TResult Func<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, TResult> func, T1 t1, T2 t2, T3 t3, T4 t4, TResult defaultValue)
        {
            if (func != null)
            {
                try
                {
                    return func.Invoke(t1, t2, t3, t4);
                }
                catch { }
            }
            return defaultValue;
        }
        #endregion
    }
}
