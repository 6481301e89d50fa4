/*
 * Keeps one long-lived socket connection to the push host and turns each pushed message into a
 * print task. Manager owns a single SocketReceiver under a lock. Each receiver runs a background
 * thread that retries the connection every 4 seconds, performs the _pos_connect handshake, then
 * reads messages until it is closed. Each message is acknowledged and dispatched by title to a
 * handler on the thread pool, which deserializes it and adds a task to PrinterManager. A closed
 * receiver is never reused: Open replaces it. Printer state, a failed handshake or a pushed
 * disconnect decide when receiving stops or resumes.
 */
using RalneLio.CE.Network;
using RalneLio.CE.Server.Print;
using RalneLio.CE.Server.Internet.Node.Define;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System;
using RalneLio.CE.Server.Print.Task;
namespace RalneLio.CE.Server.Internet.Node
{
    public class NodeReceiver
    {
        /// <summary>
        /// Static owner of the current receiver; MyLock serialises Open and Close so two callers
        /// cannot both create a receiver.
        /// </summary>
        public static class Manager
        {
            static object MyLock = new object();
            static SocketReceiver Receiver;
            static EndPoint TargetHost;
            /// <summary>
            /// Loads the push host on first use and reloads it whenever a settings update has an
            /// entry under string.Empty whose map contains PushHost. A new host only affects the
            /// next connection attempt, because Connecting reads TargetHost on each try.
            /// </summary>
            static Manager()
            {
                Host = Setting.PushHost;
                Setting.UpdatedEvent += x =>
                {
                    if (x.ContainsKey(string.Empty) && x[string.Empty].ContainsKey("PushHost"))
                    {
                        Host = Setting.PushHost;
                    }
                };
            }
            /// <summary>
            /// Does nothing while a receiver is enabled; otherwise it builds a fresh
            /// SocketReceiver, whose constructor starts connecting at once. A disabled receiver is
            /// dropped here rather than restarted.
            /// </summary>
            public static void Open()
            {
                lock (MyLock)
                {
                    if (Receiver != null && Receiver.Enabled)
                        return;
                    Receiver = new SocketReceiver();
                }
            }

            /// <summary>
            /// Disables the receiver but keeps the reference, so the next Open sees Enabled false
            /// and replaces it.
            /// </summary>
            public static void Close()
            {
                if (Receiver == null)
                    return;
                lock (MyLock)
                {
                    Receiver.Close();
                }
            }
            /// <summary>
            /// Only a Normal printer state reopens receiving; any other state leaves the connection
            /// as it is.
            /// </summary>
            public static void ByPrintState(PrinterState state)
            {
                if (state == PrinterState.Normal)
                {
                    Open();
                }
            }
            public static void ByPrintErrorTimeout()
            {
                Close();
            }
            /// <summary>
            /// Runs after a failed session has closed its own receiver, so Open creates a new one.
            /// </summary>
            static void Disconnected(Exception e)
            {
                Open();
            }
            #region 属性
            public static string Host
            {
                get
                {
                    return TargetHost == null ? null : TargetHost.ToString();
                }
                set
                {
                    if (string.IsNullOrEmpty(value))
                        return;
                    if (TargetHost == null ||TargetHost.ToString()!=value)
                    {
                        var args = value.Split(':');
                        if (args.Length != 2)
                            throw new CeException(RCode.Setting, "节点信息推送服务主机的格式错误");
                        TargetHost = SocketClient.GetEndPoint(args[0], int.Parse(args[1]));
                    }
                }
            }
            #endregion

            #region 事件
            /// <summary>
            /// Raised with true when a connection is kept and with false when a receiver is closed.
            /// </summary>
            public static event System.Action<bool> StateChange;
            #endregion
            /// <summary>
            /// One connection lifetime: Enabled starts true and, once false, is never set back, so
            /// reconnecting always means a new instance.
            /// </summary>
            public class SocketReceiver
            {
                SocketClient Client;
                public SocketReceiver()
                {
                    // Set before the thread starts so the connect loop does not exit on its first
                    // check.
                    Enabled = true;
                    new Thread(Connecting) { IsBackground = true }.Start();
                }
                public bool Enabled { get; private set; }
                /// <summary>
                /// True only while a connected client is held; it is set under the lock in
                /// Connecting and cleared in Close.
                /// </summary>
                public bool State { get { return Client != null; } }
                public void Close()
                {
                    // Checked again under the lock so that, with concurrent callers, only the
                    // first one closes the client and raises StateChange(false).
                    if (Enabled)
                    {
                        lock (this)
                        {
                            if (Enabled)
                            {
                                Enabled = false;
                                if (Client != null)
                                {
                                    Client.Close();
                                    Client = null;
                                }
                                MethodManager.Action(StateChange, false);
                            }
                        }
                    }
                }

                /// <summary>
                /// Runs on the background thread. A failed connect waits 4 seconds and retries
                /// while Enabled. A successful one is kept only if the receiver was not closed in
                /// the meantime; otherwise the new client is closed and the thread ends.
                /// </summary>
                private void Connecting()
                {
                    do
                    {
                        try
                        {
                            var client = new SocketClient(TargetHost);
                            lock (this)
                            {
                                if (Enabled)
                                {
                                    Client = client;
                                    MethodManager.Action(StateChange, true);
                                    break;
                                }
                            }
                            client.Close();
                            return;
                        }
                        catch { }
                        Thread.Sleep(4000);
                    }
                    while (Enabled);
                    // A concurrent Close can clear Client after the loop exits, so it is checked
                    // before the session starts.
                    if (Client != null)
                        Connected();
                }
                /// <summary>
                /// The first reply decides the path: pos_connected starts the read loop, disconnect
                /// carries an R result, and any other title is treated as an error.
                /// </summary>
                private void Connected()
                {
                    try
                    {
                        // The payload is the text _pos_connect: followed by a JSON object holding
                        // r_id and onlineToken from Setting.
                        string content = "_pos_connect:" + JsonManager.New.Add("r_id", Setting.Id).Add("onlineToken", Setting.OnlineToken).End();
                        Client.Send(content);
                        string title;
                        content = Client.Receive(out title);
                        if (title == "pos_connected")
                        {
                            Client.SetKeepAlive();
                            do
                            {
                                // Receive blocks, so the Enabled check runs only between messages.
                                // Close ends a blocked read by closing the client, and the
                                // resulting exception lands in the catch.
                                content = Client.Receive(out title);
                                // The ack goes out before handling, and Received only queues the
                                // work, so a slow or failing handler does not delay the next read.
                                Client.SendAck();
                                Received(title, content);
                            } while (Enabled);
                        }
                        else if (title == "disconnect")
                        {
                            var result = JsonManager.Deserialize<R>(content);
                            // An authorization failure closes the receiver and returns normally,
                            // so no reconnect follows until Open is called again.
                            if (result.Code == RCode.Onlie_Authorize)
                            {
                                Close();
                                //鉴权失败
                            }
                            else
                                throw new CeException(result.Code, "连接失败！\r\n" + result.Message);
                        }
                        else
                            throw new Exception("连接成功后的反馈无法识别(title:" + title + ")");
                    }
                    catch (Exception e)
                    {
                        // A receiver closed on purpose (disconnect, printer error timeout) stays closed.
                        if (!Enabled) return;
                        // Close disables this receiver and raises StateChange(false). After a 5
                        // second pause, Disconnected calls Open, which finds the receiver disabled
                        // and starts a new one.
                        Close();
                        Thread.Sleep(5000);
                        Disconnected(e);
                    }
                }
            }
        }
        /// <summary>
        /// Maps a message title to its handler and queues it on the thread pool, so handlers can
        /// run concurrently and finish out of arrival order. Unknown titles are logged with their
        /// content and dropped.
        /// </summary>
        static void Received(string title, string content)
        {
            WaitCallback callback;
            switch (title)
            {
                case "takeout_valid": callback = takeout_valid; break;
                case "booking_valid": callback = booking_valid; break;
                case "eating_batch_valid": callback = eating_batch_valid; break;
                case "pay_success": callback = pay_success; break;
                case "test": callback = test; break;
                case "disconnect": callback = disconnect; break;
                default:
                    LogHelper.Info("节点信息接收-信息类型-未知", title + ":" + content);
                    //未知类型
                    return;
            }
            ThreadPool.QueueUserWorkItem(callback, content);
        }
        /// <summary>
        /// A pushed disconnect closes the receiver; with Enabled false, the session ends without
        /// reconnecting until Open runs again.
        /// </summary>
        public static void disconnect(object content)
        {
            Manager.Close();
        }
        /// <summary>
        /// Deserializes the content and queues a takeout print task. Parse or queue errors are
        /// logged with the raw content and swallowed, so a bad message leaves the connection
        /// untouched.
        /// </summary>
        public static void takeout_valid(object content)
        {
            try
            {
                var takeout = JsonManager.Deserialize<takeout_valid>(content.ToString());
                PrinterManager.Add(new PrintTaskTakeout(takeout));
            }
            catch (Exception e)
            {
                LogHelper.Exception("节点信息接收-外卖单", e, content.ToString());
            }
        }
        /// <summary>
        /// Same pattern as takeout_valid, producing a booking print task.
        /// </summary>
        public static void booking_valid(object content)
        {
            try
            {
                booking_valid booking = JsonManager.Deserialize<booking_valid>(content.ToString());
                PrinterManager.Add(new PrintTaskBooking(booking));
            }
            catch (Exception e)
            {
                LogHelper.Exception("节点信息接收-预订单", e, content.ToString());
            }
        }
        /// <summary>
        /// Same pattern, producing an eating batch print task.
        /// </summary>
        public static void eating_batch_valid(object content)
        {
            try
            {
                eating_batch_valid eating = JsonManager.Deserialize<eating_batch_valid>(content.ToString());
                PrinterManager.Add(new PrintTaskEatingBatch(eating));
            }
            catch (Exception e)
            {
                LogHelper.Exception("节点信息接收-堂食单", e, content.ToString());
            }
        }
        /// <summary>
        /// Same pattern, producing a paid print task.
        /// </summary>
        public static void pay_success(object content)
        {
            try
            {
                pay_success ps = JsonManager.Deserialize<pay_success>(content.ToString());
                PrinterManager.Add(new PrintTaskPaid(ps));
            }
            catch (Exception e)
            {
                LogHelper.Exception("节点信息接收-收款单", e, content.ToString());
            }
        }
        /// <summary>
        /// Hands the raw content text to a test print task without parsing it, and without the
        /// try/catch the other handlers use.
        /// </summary>
        public static void test(object content)
        {
            PrinterManager.Add(new PrintTaskTest(content.ToString()));
        }
    }
}
