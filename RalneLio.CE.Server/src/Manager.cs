/*
 * Prepares the server's core and POS databases and reports progress to the caller. Init.Authorize
 * creates the core database from a template, authorises with the center server and saves the
 * settings, deleting the new database if this fails. Init.Start runs startup on a thread-pool
 * thread and reports each State to a messager callback. The stages are: locate the core database,
 * run its update scripts, load settings, retry the POS connection until it succeeds, and run the
 * POS update scripts. The Sign Guid marks the start in progress. Exit, Reset and Stop clear it,
 * and the worker checks it to abandon work.
 */
using RalneLio.CE.Server.Business;
using RalneLio.CE.Server.Business.Pos;
using static RalneLio.CE.Server.Internet.CenterCaller;
using static RalneLio.CE.Server.Internet.NodeCaller.restaurant;
using RalneLio.CE.Server.Schedule;
using System;
using System.Linq;
using System.Data.Common;
using System.IO;
using System.Threading;
using RalneLio.CE.Server.Business.Core;

namespace RalneLio.CE.Server
{
    public class Manager
    {
        /// <summary>
        /// 客户端奔溃的通知
        /// </summary>
        public static Action<Exception> Crashed;

        /// <summary>
        /// 客户端发来的消息，由子类进行处理，该属性进行触发
        /// </summary>
        public static Action<string> Messager;

        /// <summary>
        /// 主进程场景：客户端向web端发送消息。客户端提供调用执行方法，这里提供web中调用的方法
        /// </summary>
        public static void Message()
        {
        }

        /// <summary>
        /// 服务器端初始化
        /// </summary>
        public class Init
        {
            #region 过程定义

            /// <summary>
            /// 初始化的状态
            /// </summary>
            public enum State
            {
                /// <summary>
                /// 初始化开始,没参数
                /// </summary>
                Start,
                /// <summary>
                /// 未配置,需要调用Authorize方法配置,没参数
                /// </summary>
                NotConfig,
                /// <summary>
                /// 核心数据库更新环节开始,没参数
                /// </summary>
                CoreUpdateStart,
                /// <summary>
                /// POS环节开启,参数为pos数据库连接字符串
                /// </summary>
                ConnectStart,
                /// <summary>
                /// pos数据库连接失败,有异常参数
                /// </summary>
                ConnectFail,
                /// <summary>
                /// 数据库升级环节,参数为当前SystemInfo的Version
                /// </summary>
                UpdateStart,
                /// <summary>
                /// 设置
                /// </summary>
                SettingStart,
                /// <summary>
                /// 成功条件，可以正常工作了,参数为CommonData
                /// </summary>
                Succeed,
                /// <summary>
                /// 失败条件，没参数，失败原因见异常参数
                /// <para>异常类型为Manager.Init</para>
                /// </summary>
                Fail
            }

            /// <summary>
            /// Serialises Start and Stop. Exit and the worker's own writes to Sign do not take it.
            /// </summary>
            static object Lock = new object();

            /// <summary>
            /// Non-null while a start is claimed, and it stays set after Succeed. The worker keeps
            /// its own copy and treats any change as cancellation.
            /// </summary>
            static Guid? Sign;

            /// <summary>
            /// True only while the worker is retrying a failed POS connection. Stop acts only in
            /// that window.
            /// </summary>
            static bool ConnectFailed;//连接POS数据库时失败了

            #endregion

            #region 授权

            /// <summary>
            /// <para> 授权</para>
            /// <para>失败会抛出数据异常，应当用try catch进行捕获异常</para> 
            /// </summary>
            public static void Authorize(Setting.Pos.PosType posType, Setting.Pos.DbProviderType providerType, DbConnection connection, account.login_result accountLogin, account.login_result.Restaurant restaurant, Action<string> messager, Action<Exception> ended)
            {
                // Runs entirely on the thread pool. messager receives progress text, and ended
                // receives null on success or the exception on failure.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    string dbPath = null;
                    try
                    {
                        string connectionString = null;
                        // Without a POS, the connection is not touched and a null connection
                        // string is saved.
                        if (posType != Setting.Pos.PosType.None)
                        {
                            messager("正在检测POS的数据库设置...");
                            connectionString = connection.ConnectionString;
                            PosManager.Database.CheckConfig(posType, connection);
                        }

                        messager("正在创建基础数据库...");
                        // DbCreate overwrites any existing ce.db3 in that directory with the
                        // template.
                        dbPath = DbCreate(FileManager.Path("\\Data\\"));

                        messager("正在授权...");
                        //连接到中心服务器进行模拟POS授权
                        var authorize = pos.authorize(accountLogin.al_token, restaurant.id, null);
                        // A refusal takes the exception path, so the new database file is deleted.
                        if (authorize.IsFail)
                        {
                            throw new CeException(authorize);
                        }

                        messager("正在保存配置...");
                        // Settings are saved only after the center accepts the authorisation.
                        Setting.Manager.Save(posType, providerType, connectionString, accountLogin, restaurant, authorize);
                        ended(null);
                    }
                    catch (Exception e)
                    {
                        // dbPath is set only once DbCreate has returned, so a failed POS check
                        // deletes nothing. A failed save deletes the new database.
                        if (dbPath != null) File.Delete(dbPath);
                        ended(e);
                    }
                });
            }

            #endregion

            #region 初始化

            /// <summary>
            /// 数据库的初始化
            /// <para>先数据库初始化,再进行数据库更新等操作</para>
            /// <para>如果第一次不存在数据库,则会创造本地数据库进行创建.</para>
            /// <para>多线程中,执行该方法如果正在初始化,则会抛出异常</para>
            /// </summary>
            public static void Start(Action<State, object, Exception> messager)
            {
                lock (Lock)//不能同时执行多个
                {
                    // Because Sign stays set after a successful start, any later Start throws
                    // until Exit or Reset clears it.
                    if (Sign != null) throw new Exception("已在初始化");
                    Sign = Guid.NewGuid();
                    ThreadPool.QueueUserWorkItem(Start, messager);
                }
            }

            private static void Start(object oMessager)
            {
                // Exit or Reset before this work item ran has ended the start.
                var sign = Sign;
                // Sign is read once here. Every later cancellation check compares against this
                // copy.
                if (sign == null) return;
                var messager = (Action<State, object, Exception>)oMessager;
                try
                {
                    messager(State.Start, null, null);	//开始

                    // False means no core database file exists, that is, the server is not yet
                    // authorised. Sign is cleared so that Start can run again after Authorize.
                    if (DbInit()) messager(State.CoreUpdateStart, null, null);//执行核心表更新脚本
                    else
                    {
                        Sign = null;
                        messager(State.NotConfig, null, null); return;//未配置授权
                    }

                    DbUpdate();//执行核心表更新脚本
                    
                    messager(State.SettingStart, null, null);//设置

                    //加载配置
                    Setting.Manager.Load();

                    // Only a configured POS gets the connect and update stages. Otherwise setup
                    // goes straight to Succeed.
                    if (Setting.Pos.Type != Setting.Pos.PosType.None)
                    {
                        messager(State.ConnectStart, Setting.Pos.Connection, null);//连接POS数据库
                        // Each failure is reported and tried again until connected, or until Stop or
                        // Exit ends this start; then no Succeed follows.
                        for (DbConnection connection = null; connection == null; )
                        {
                            // The connection only proves the POS database is reachable and is
                            // closed at once.
                            try { connection = PosDB.NewConnected; }
                            catch (Exception ce)
                            {
                                // Checked before and after reporting the failure, so a Stop or
                                // Exit made from inside the ConnectFail callback ends the loop
                                // without retrying.
                                if (Sign != sign) return;
                                ConnectFailed = true;
                                messager(State.ConnectFail, null, ce);
                                if (Sign != sign) return;
                                continue;
                            }
                            connection.Dispose();
                        }
                        // Cleared once connected, so Stop can no longer cancel during the update
                        // stage.
                        ConnectFailed = false;

                        messager(State.UpdateStart, null, null);//执行POS数据库更新脚本
                        // Runs the same POS update scripts that CloudReportService runs when it
                        // starts.
                        using (var db = new PosDB()) Updater.Update(PosManager.Database.Current.NewUpdateScript, db);
                    }
                    //能到这一步，表示核心数据正常了
                    try { messager(State.Succeed, null, null); }//成功启动,开始正常服务
                    catch { }
                }
                catch (Exception e)
                {
                    // Clearing Sign lets Start be called again. An exception thrown by the Fail
                    // callback itself is swallowed.
                    Sign = null;
                    //启动异常了
                    try { messager(State.Fail, null, e); }
                    catch { }
                }
            }

            public static bool Stop()
            {
                lock (Lock)
                {
                    // Returns true and cancels only while a POS connection failure is being
                    // retried. At any other stage nothing changes and false is returned.
                    if (ConnectFailed)
                    {
                        ConnectFailed = false;
                        Sign = null;
                        return true;
                    }
                    else
                        return false;
                }
            }

            /// <summary>
            /// 中断当前过程
            /// <para>不会影响当前正在等待数据库连接的情况下，会中断当前</para>
            /// </summary>
            public static void Exit()
            {
                // The worker notices this only before it begins and inside the POS retry loop. A
                // stage already running goes on to its end.
                if (Sign != null) Sign = null;
            }

            #endregion

            #region 数据库操作

            static bool DbInit()
            {
                // The Data\dbpath file, when present, holds the path of the core database.
                // Otherwise Data\ce.db3 is used. DbCreate always writes ce.db3 and never this
                // redirect file.
                var dbPath = FileManager.Path("Data\\dbpath");
                var dbFile = File.Exists(dbPath) ?
                    File.ReadAllText(dbPath) :
                    FileManager.Path("Data\\ce.db3");
                if (!File.Exists(dbFile)) return false;
                CoreDB.ConnectionSet(dbFile);
                return true;
            }

            static string DbCreate(string dbDirectory)
            {
                // Adds a backslash only when the directory lacks one, so "X\Data\" and "X\Data"
                // both give "X\Data\ce.db3".
                string path = dbDirectory +
                    (dbDirectory.Last() == '\\' ? "ce.db3" : "\\ce.db3");
                if (!Directory.Exists(dbDirectory)) Directory.CreateDirectory(dbDirectory);
                // The template Store\ce.sourcedb3 is copied over any existing file, and the core
                // connection then points at the copy.
                File.Copy(FileManager.Path("Store\\ce.sourcedb3"), path, true);
                CoreDB.ConnectionSet(path);
                return path;
            }

            static void DbUpdate()
            {
                try
                {
                    var script = new UpdateScript();
                    using (var db = new CoreDB()) Updater.Update(script, db);
                }
                catch (Exception e)
                {
                    // Keeps the original exception as inner. Start catches this and reports Fail.
                    throw new Exception("对不起，升级系统数据库失败！\r\n" + e.Message, e);
                }
            }

            #endregion

            #region 重置

            /// <summary>
            /// 重置当前授权
            /// </summary>
            public static void Reset()
            {
                // Exit first, so a running start abandons at its next check. The same file DbInit
                // would locate is then deleted, and the next Start reports NotConfig. The dbpath
                // redirect file is left in place.
                Exit();
                var dbPath = FileManager.Path("Data\\dbpath");
                var dbFile = File.Exists(dbPath) ?
                    File.ReadAllText(dbPath) :
                    FileManager.Path("Data\\ce.db3");
                if (File.Exists(dbFile))
                    File.Delete(dbFile);
            }

            #endregion
        }

        /// <summary>
        /// 服务管理器
        /// </summary>
        public static class Service
        {
            /// <summary>
            /// 启动所有服务
            /// </summary>
            public static void Start()
            {
            }

            /// <summary>
            /// 退出所有服务
            /// </summary>
            public static void Exit()
            {
            }
        }
    }
}
