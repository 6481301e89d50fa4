/*
 * Routes every log call through one delegate that the static constructor binds once. It points at
 * WriteDB when a "log" connection string exists and its connection test passes, and at WriteFile
 * otherwise. The public Save, Info, Debug, Warn, Exception and Fatal overloads set a level and
 * turn an exception into message and stack text. Each then calls that delegate inside a try with
 * an empty catch, so logging never throws into the caller. WriteDB hands any entry it cannot
 * insert to WriteFile, which appends to one text file per level and day under the log directory.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;

namespace RalneLio.CE
{
    /// <summary>
    /// 日志记录工具类
    /// </summary>
    public class LogHelper
    {
        /// <summary>
        /// Shared signature of WriteDB and WriteFile, so the static constructor can bind Write to
        /// either one.
        /// </summary>
        private delegate void LogWrite(LogLevel Log_Level, String Log_Title, String Log_Message, String Log_StackTrace, Decimal? R_ID);
        /// <summary>
        /// Ends with a backslash because WriteFile appends the file name straight onto it.
        /// </summary>
        private static String LogDirectoryPath;
        /// <summary>
        /// 用于日志保存文件名锁定
        /// </summary>
        private static Object LogFileLock = new object();
        /// <summary>
        /// Assigned only in the static constructor and never reassigned. A database that fails
        /// later is handled per entry by WriteDB's own fallback, not by switching targets.
        /// </summary>
        private static LogWrite Write;

        /// <summary>
        /// Set only when the "log" connection string exists; WriteDB opens a new SqlDbHelper on it
        /// for every entry.
        /// </summary>
        public static string ConnectString;
        /// <summary>
        /// Runs once, before any member of LogHelper is first used, so the directory exists and
        /// Write is bound before any Save or level method calls it.
        /// </summary>
        static LogHelper()
        {
            LogDirectoryPath = FileManager.BaseDirectory + "log\\"; //程序运行目录\log\
            if (!Directory.Exists(LogDirectoryPath)) Directory.CreateDirectory(LogDirectoryPath);
            ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["log"];
            if (cs == null)
            {
                //未找到连接字符串
                Write = WriteFile;
                // Called directly rather than through Write; this warning goes to that day's Warn
                // file.
                WriteFile(LogLevel.Warn, LogTitle.Error_Setting, "未设置日志数据库，日志将保存于文件中(根目录下的log文件夹)。", null, null);
            }
            else
            {
                ConnectString = cs.ConnectionString;
                // A non-null return counts as a failed test. The database is probed only here,
                // once per process.
                String exMessage = SqlDbHelper.TestConnect(ConnectString, 3);
                if (exMessage != null)
                {
                    Write = WriteFile;
                    WriteFile(LogLevel.Exception, LogTitle.Error_Setting, "日志数据库不能正常连接，日志将保存于文件中(根目录下的log文件夹)。", null, null);
                }
                else
                {
                    Write = WriteDB;
                }
            }
        }

        /// <summary>
        /// 记录日志到数据库或文件中
        /// </summary>
        public static void Save(LogLevel Log_Level, String Log_Title, Exception e)
        {
            //出现任何异常，不报错不抛出
            try { Write(Log_Level, Log_Title, e.Message, GetStackTrace(e), null); }
            catch { }
        }

        /// <summary>
        /// 记录日志到数据库或文件中
        /// </summary>
        public static void Save(LogLevel Log_Level, String Log_Title, String Log_Message = null, String Log_StackTrace = null, Decimal? R_ID = null)
        {
            //出现任何异常，不报错不抛出
            try { Write(Log_Level, Log_Title, Log_Message, Log_StackTrace, R_ID); }
            catch { }
        }

        /// <summary>
        /// 按Info级别记录日志
        /// </summary>
        public static void Info(String Log_Title, String Log_Message = null, String Log_StackTrace = null, Decimal? R_ID = null)
        {
            //出现任何异常，不报错不抛出
            try { Write(LogLevel.Info, Log_Title, Log_Message, Log_StackTrace, R_ID); }
            catch { }
        }

        /// <summary>
        /// 按Exception级别记录日志
        /// </summary>
        public static void Exception(String Log_Title, String Log_Message = null, String Log_StackTrace = null, Decimal? R_ID = null)
        {
            //出现任何异常，不报错不抛出
            try { Write(LogLevel.Exception, Log_Title, Log_Message, Log_StackTrace, R_ID); }
            catch { }
        }
        /// <summary>
        /// 按Exception级别记录日志
        /// </summary>
        public static void Exception(String Log_Title, Exception e, String Log_Message = null, Decimal? R_ID = null)
        {
            //出现任何异常，不报错不抛出
            try
            {
                // With Log_Message "Load failed" and e.Message "Timeout", the stored message
                // becomes "Load failed(Timeout)"; with no Log_Message it is just "Timeout". A null
                // e throws inside the try, and the entry is silently dropped.
                Write(LogLevel.Exception, Log_Title, Log_Message == null ? e.Message : (Log_Message + '(' + e.Message + ')'), GetStackTrace(e), R_ID);
            }
            catch { }
        }

        /// <summary>
        /// 按Debug级别记录日志
        /// </summary>
        public static void Debug(String Log_Title, String Log_Message = null, String Log_StackTrace = null, Decimal? R_ID = null)
        {
            //出现任何异常，不报错不抛出
            try { Write(LogLevel.Debug, Log_Title, Log_Message, Log_StackTrace, R_ID); }
            catch { }
        }
        /// <summary>
        /// 按Debug级别记录日志
        /// </summary>
        public static void Debug(String Log_Title, Exception e, String Log_Message = null, Decimal? R_ID = null)
        {
            //出现任何异常，不报错不抛出
            try { Write(LogLevel.Debug, Log_Title, Log_Message == null ? e.Message : (Log_Message + '(' + e.Message + ')'), GetStackTrace(e), R_ID); }
            catch { }
        }

        /// <summary>
        /// 按Warn级别记录日志
        /// </summary>
        public static void Warn(String Log_Title, String Log_Message = null, String Log_StackTrace = null, Decimal? R_ID = null)
        {
            //出现任何异常，不报错不抛出
            try { Write(LogLevel.Warn, Log_Title, Log_Message, Log_StackTrace, R_ID); }
            catch { }
        }

        /// <summary>
        /// 按Fatal级别记录日志
        /// </summary>
        public static void Fatal(String Log_Title, String Log_Message = null, String Log_StackTrace = null, Decimal? R_ID = null)
        {
            //出现任何异常，不报错不抛出
            try { Write(LogLevel.Fatal, Log_Title, Log_Message, Log_StackTrace, R_ID); }
            catch { }
        }

        /// <summary>
        /// 按Fatal级别记录日志
        /// </summary>
        public static void Fatal(String Log_Title, Exception e)
        {
            //出现任何异常，不报错不抛出
            try { Write(LogLevel.Fatal, Log_Title, e.Message, GetStackTrace(e), null); }
            catch { }
        }

        /// <summary>
        /// 写数据库
        /// </summary>
        private static void WriteDB(LogLevel Log_Level, String Log_Title, String Log_Message, String Log_StackTrace, Decimal? R_ID)
        {
            // Any failure in here, whether in connecting or in the INSERT, sends only this entry
            // to WriteFile, and later entries still try the database first.
            try
            {
                // Each entry gets its own helper on ConnectString. The level, texts and R_ID are
                // passed as named parameters and are not spliced into the SQL text.
                SqlDbHelper db = new SqlDbHelper(ConnectString);
                db.ParameterAdd("Log_Level", Log_Level);
                db.ParameterAdd("Log_Title", Log_Title);
                db.ParameterAdd("Log_Message", Log_Message);
                db.ParameterAdd("Log_StackTrace", Log_StackTrace);
                db.ParameterAdd("R_ID", R_ID);
                db.ExecuteNonQuery("INSERT INTO [SystemLog]([Log_Level],[Log_Title],[Log_Message],[Log_StackTrace],[R_ID]) VALUES(@Log_Level, @Log_Title, @Log_Message, @Log_StackTrace, @R_ID)");
            }
            catch
            {
                //数据库出问题，改记录到文件中
                WriteFile(Log_Level, Log_Title, Log_Message, Log_StackTrace, R_ID);
            }
        }

        /// <summary>
        /// 写文件
        /// </summary>
        private static void WriteFile(LogLevel Log_Level, String Log_Title, String Log_Message, String Log_StackTrace, Decimal? R_ID)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                // The header line is the local time, followed by R_ID in brackets when it has a
                // value, so an entry with R_ID 42 starts with "[time][42]".
                builder.Append('[').Append(DateTime.Now).Append(']');
                if (R_ID.HasValue)
                {
                    builder.Append('[').Append(R_ID).Append(']');
                }
                builder.AppendLine();
                builder.Append("Title:").AppendLine(Log_Title);
                // The message line is skipped only for null, while the stack line below is also
                // skipped for an empty string.
                if (Log_Message != null)
                {
                    builder.Append("Message:").AppendLine(Log_Message);
                }
                if (!String.IsNullOrEmpty(Log_StackTrace))
                {
                    builder.Append("Stack:").AppendLine(Log_StackTrace);
                }
                // The trailing blank line separates entries that share a file.
                builder.AppendLine();

                // One file per level per day: a Warn entry goes to the log directory as the
                // level's string form followed by the day as yyyyMMdd and ".txt", so a new file
                // starts at local midnight.
                String filePath = LogDirectoryPath + Log_Level + DateTime.Today.ToString("yyyyMMdd") + ".txt";
                try
                {
                    // The static lock stops threads in this process from interleaving their
                    // appends to the same file.
                    lock (LogFileLock)
                    {
                        System.IO.File.AppendAllText(filePath, builder.ToString());
                    }
                }
                catch
                {
                }
            }
            catch { }
        }

        /// <summary>
        /// 获得异常调用堆栈
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private static String GetStackTrace(Exception e)
        {
            // A stack trace is null when the exception was created but never thrown, for example a
            // wrapper built around a caught exception. In that case, the first inner exception in
            // the chain that has a trace supplies it.
            if (e.StackTrace == null)
            {
                for (; e.InnerException != null; e = e.InnerException)
                {
                    if (e.InnerException.StackTrace != null)
                        return e.InnerException.StackTrace;
                }
            }
            // Also reached when no inner exception had a trace. It then returns null, and
            // WriteFile omits the Stack line.
            return e.StackTrace;
        }
    }

    /// <summary>
    /// 日志实体
    /// </summary>
    public class LogEntity
    {
        /// <summary>
        /// LogHelper never fills this type. WriteDB writes the same level, title, message, stack
        /// and R_ID fields but supplies no Log_ID or Log_InputTime.
        /// </summary>
        public Decimal Log_ID
        {
            get;
            set;
        }
        public LogLevel Log_Level
        {
            get;
            set;
        }
        public String Log_Title
        {
            get;
            set;
        }
        public String Log_Message
        {
            get;
            set;
        }
        public String Log_StackTrace
        {
            get;
            set;
        }
        public DateTime Log_InputTime
        {
            get;
            set;
        }
        public Decimal? R_ID
        {
            get;
            set;
        }
    }

    /// <summary>
    /// 日志标题常量定义
    /// </summary>
    public class LogTitle
    {
        /// <summary>
        /// 异常-遗漏的
        /// </summary>
        public const String Error_Leak = "异常-遗漏的";
        /// <summary>
        /// 异常-JSON系列API的
        /// </summary>
        public const String Error_ApiJson = "异常-JSON系列API的";
        /// <summary>
        /// 异常-未知业务
        /// </summary>
        public const String Error_Unknown = "异常-未知业务";
        /// <summary>
        /// 异常-系统参数
        /// </summary>
        public const String Error_Setting = "异常-系统参数";
        /// <summary>
        /// 系统-启动
        /// </summary>
        public const String System_Start = "系统-启动";
        /// <summary>
        /// 系统-终止
        /// </summary>
        public const String System_End = "系统-终止";
        /// <summary>
        /// 系统-调试
        /// </summary>
        public const String System_Debug = "系统-调试";
        /// <summary>
        /// 系统-异常
        /// </summary>
        public const String System_Error = "系统-异常";
        /// <summary>
        /// 系统-计划任务
        /// </summary>
        public const String System_Task = "系统-计划任务";
        /// <summary>
        /// 系统-数据库升级
        /// </summary>
        public const String System_DbUpdate = "系统-数据库升级";
        /// <summary>
        /// WX-生成接口数据
        /// </summary>
        public const String WX_GetContent = "WX-生成接口数据";
        /// <summary>
        /// WX-监听
        /// </summary>
        public const String WX_Listen = "WX-监听";
        /// <summary>
        /// 菜品-异常
        /// </summary>
        public const String Carte_Error = "菜品-异常";
        /// <summary>
        /// 会员-登录凭证
        /// </summary>
        public const String Member_Token = "会员-登录凭证";
        /// <summary>
        /// 预定-核销
        /// </summary>
        public const String Booking_VerifyCancel = "预定-核销";
        /// <summary>
        /// 微信-异常
        /// </summary>
        public const String Wechat_Error = "微信-异常";
    }
}
