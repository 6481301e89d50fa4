/*
 * Provides TCP plumbing and a local IPv4 lookup. SocketListener binds on a pool thread, retrying
 * while the port is busy, then re-arms BeginAccept on each completion and hands every accepted
 * Socket to a callback until it is disposed. Disposal reports the cause to a listen-ended
 * callback. SocketClient exchanges frames, each a start byte, a four-byte BitConverter length, the
 * payload and an end byte. Send writes a frame and ReceiveByte reads one back, checking both
 * markers. Acks are single bare bytes outside that framing, and receive or send timeouts surface
 * as SocketTimeoutException.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace RalneLio.CE.Network
{
    /// <summary>
    /// 主机IP地址管理，获取IP地址等
    /// </summary>
    public class IpManager
    {
        /// <summary>
        /// 获取当前主机的本机IPv4地址
        /// </summary>
        public static IPAddress LocalIP
        {
            get
            {
                // Returns the first IPv4 entry that DNS reports for this machine's name, or null
                // when it lists none.
                foreach (IPAddress add in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (add.AddressFamily == AddressFamily.InterNetwork)
                        return add;
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Socket 监听机器，用于异步侦听客户端并建立Socket通道
    /// </summary>
    public class SocketListener : IDisposable
    {
        /// <summary>
        /// Required: the constructor rejects null, and AcceptCallback calls it for every accepted
        /// connection on the thread that completes the accept.
        /// </summary>
        private Action<Socket> AcceptedCallback;
        /// <summary>
        /// Optional. Dispose(Exception) calls it once, with the error that stopped listening or
        /// with null for an explicit Dispose.
        /// </summary>
        private Action<Exception> ListenEndedCallback;
        private Int32 Backlog;
        private IPEndPoint localEndPoint;
        /// <summary>
        /// Dispose(Exception) sets this to null, and Enabled reads it. After that, OpenAsync
        /// returns at once, so a disposed listener cannot be reopened.
        /// </summary>
        private Socket CurrentSocket;
        /// <summary>
        /// Guards IsOpening and the disposal of CurrentSocket.
        /// </summary>
        private Object MyLock = new object();
        /// <summary>
        /// True from the moment an opener is queued until its finally block runs, so a second
        /// OpenAsync call in that window does nothing.
        /// </summary>
        private Boolean IsOpening;

        /// <summary>
        /// 创建一个异步监听对象
        /// </summary>
        /// <param name="port">监听的端口</param>
        /// <param name="backlog">等待客户端连接的最大长度</param>
        /// <param name="acceptedCallback">接收到新连接以后的回调方法</param>
        /// <param name="listenEndedCallback">监听停止后的回调方法</param>
        public SocketListener(Int32 port, Int32 backlog, Action<Socket> acceptedCallback, Action<Exception> listenEndedCallback = null)
        {
            if (acceptedCallback == null) throw new ArgumentNullException("接收到新连接以后的回调方法不能为 null");

            this.Backlog = backlog;
            // IPAddress.Any binds every local IPv4 interface. The socket is created here, but only
            // the opener queued by OpenAsync binds it.
            localEndPoint = new IPEndPoint(IPAddress.Any, port);
            CurrentSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            AcceptedCallback = acceptedCallback;
            ListenEndedCallback = listenEndedCallback;

        }

        /// <summary>
        /// 判断SocketListener是否可用
        /// </summary>
        public Boolean Enabled
        {
            get
            {
                return CurrentSocket != null;
            }
        }

        /// <summary>
        /// 判断是否正在监听连接
        /// </summary>
        public Boolean Runing
        {
            get;
            private set;
        }

        /// <summary>
        /// 开始异步监听指定的主机、端口的连接。
        /// </summary>
        public void OpenAsync()
        {
            // Quick check without the lock. It is repeated under MyLock below, so two concurrent
            // callers cannot both queue an opener.
            if (!(Enabled && !Runing && !IsOpening)) return;
            Boolean lockTaken = false;
            try
            {
                // The finally releases the monitor only if Enter actually took it, including on
                // the early return.
                System.Threading.Monitor.Enter(MyLock, ref lockTaken);
                if (!(Enabled && !Runing && !IsOpening)) return;
                IsOpening = true;
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(MyLock);
            }

            // Binding, listening and the first BeginAccept run on a pool thread, so the caller
            // never waits on a busy port.
            System.Threading.ThreadPool.QueueUserWorkItem(delegate(Object o)
            {
                try
                {
                    Boolean isTry = false;
                    do
                    {
                        try
                        {
                            // break leaves the loop on success. The return below runs only after a
                            // non-retryable error has disposed the listener.
                            CurrentSocket.Bind(localEndPoint);
                            break;
                        }
                        catch (SocketException se)
                        {
                            // Only a busy port is retried. The first failure is logged, then
                            // binding is tried again every 3000 ms; continue jumps to the while
                            // (Enabled) test, so disposing the listener from another thread ends
                            // the retries.
                            if (se.ErrorCode == (int)SocketError.AddressAlreadyInUse)
                            {
                                if (!isTry)
                                {
                                    LogHelper.Exception("侦听服务-启动-异常", "侦听端口 " + localEndPoint.Port + " 被占用,系统将持续尝试绑定直到成功...");
                                    isTry = true;
                                }
                                System.Threading.Thread.Sleep(3000);
                                continue;
                            }
                            else Dispose(se);
                        }
                        catch (Exception ex) { Dispose(ex); }
                        return;
                    }
                    while (Enabled);
                    // Reached both after a successful bind and after retries stopped because the
                    // listener was disposed; only the first case goes on.
                    if (!Enabled) return;
                    try
                    {
                        CurrentSocket.Listen(Backlog);
                        // Runing becomes true only after the first accept is pending, so true
                        // means connections are being taken.
                        CurrentSocket.BeginAccept(AcceptCallback, null);
                        Runing = true;
                        LogHelper.Debug("侦听服务-启动-完成", localEndPoint.ToString());
                    }
                    catch (Exception ex)
                    {
                        // Checked under the lock because another thread may already have disposed
                        // the listener, and the ended callback would otherwise be skipped or
                        // raced.
                        lock (MyLock)
                        {
                            if (!Enabled) return;
                            Dispose(ex);
                        }
                    }
                }
                finally { IsOpening = false; }
            });
        }

        /// <summary>
        /// The next accept is queued before this one is completed, so new clients are accepted even
        /// while AcceptedCallback is still running. An exception from that handler is only logged
        /// as a warning, and listening goes on. A failure of the accept itself, including one that
        /// follows disposal of the socket, is logged as fatal and passed to Dispose(e), which does
        /// nothing if the listener is already disposed.
        /// </summary>
        private void AcceptCallback(IAsyncResult ar)
        {
            try
            {
                CurrentSocket.BeginAccept(AcceptCallback, null);
                Socket remote = CurrentSocket.EndAccept(ar);
                try
                {
                    AcceptedCallback(remote);
                }
                catch (Exception e)
                {
                    LogHelper.Warn(LogTitle.System_Error, "接收并建立新的Socket连接后，调用委托发生异常(" + e.Message + ")", e.StackTrace);
                }

            }
            catch (Exception e)
            {
                LogHelper.Fatal(LogTitle.System_Error, "监听Socket连接发生了异常(" + e.Message + ")", e.StackTrace);
                Dispose(e);
            }
        }
        /// <summary>
        /// Only the first call does anything. Under MyLock it detaches and closes the socket, which
        /// makes Enabled false, then reports the cause to ListenEndedCallback while still holding
        /// the lock; any callback exception is swallowed.
        /// </summary>
        private void Dispose(Exception e)
        {
            Socket cs;
            lock (MyLock)
            {
                if (!Enabled) return;
                cs = CurrentSocket;
                CurrentSocket = null;
                cs.Close();
                try { if (ListenEndedCallback != null) ListenEndedCallback(e); }
                catch { }
            }
        }
        /// <summary>
        /// Stops listening with a null cause, which lets ListenEndedCallback tell an explicit stop
        /// from an error.
        /// </summary>
        public void Dispose()
        {
            Dispose(null);
        }
    }

    /// <summary>
    /// 通信类
    /// </summary>
    public class SocketClient : IDisposable
    {
        /// <summary>
        /// Ready-made start and end segments shared by every Send, so each call builds only the
        /// length and payload segments.
        /// </summary>
        private static readonly ArraySegment<Byte> SignStartSegment = new ArraySegment<byte>(new Byte[] { SignStart });
        private static readonly ArraySegment<Byte> SignEndSegment = new ArraySegment<byte>(new Byte[] { SignEnd });
        /// <summary>
        /// The whole ack message: one byte, sent bare without frame markers or a length.
        /// </summary>
        private static readonly Byte[] SignAckPre = new Byte[] { SignAcknowledge };

        /// <summary>
        /// Frame start byte; ReceiveByte rejects any frame whose first byte differs.
        /// </summary>
        private const byte SignStart = 0x01;
        private const byte SignEnd = 0x04;
        /// <summary>
        /// The byte value of ':' in UTF-8, which Receive(out title) splits on.
        /// </summary>
        private const byte SignSeparator = 0x3A;
        /// <summary>
        /// Bytes with this value may arrive before an ack; ReceiveAck skips them.
        /// </summary>
        private const byte SignEnquiry = 0x05;
        private const byte SignAcknowledge = 0x06;
        /// <summary>
        /// Passed unchanged to IOControl by SetKeepAlive(). It has the same three 4-byte fields
        /// that SetKeepAlive(UInt32, UInt32) builds.
        /// </summary>
        private static Byte[] KeepAliveValues = new Byte[] { 1, 0, 0, 0, 20, 0, 0, 0, 2, 0, 0, 0 };

        private Socket CurrentSocket;

        /// <summary>
        /// Wraps a socket that is already connected, such as one handed over by SocketListener, and
        /// uses it as it is.
        /// </summary>
        public SocketClient(Socket socket)
        {
            if (socket == null) throw new ArgumentNullException("参数 socket 不能为空。");
            CurrentSocket = socket;
        }
        public SocketClient(EndPoint endPoint)
        {
            // A host name gives a DnsEndPoint of no address family: a dual-mode socket connects to
            // the host's addresses.
            var dnsEndPoint = endPoint as DnsEndPoint;
            CurrentSocket = dnsEndPoint != null ? new Socket(SocketType.Stream, ProtocolType.Tcp) : new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                if (dnsEndPoint != null)
                    CurrentSocket.Connect(dnsEndPoint.Host, dnsEndPoint.Port);
                else
                    CurrentSocket.Connect(endPoint);
            }
            catch
            {
                // A failed connect closes the new socket before rethrowing, so no half-built
                // client is left holding one.
                CurrentSocket.Close();
                throw;
            }
        }
        /// <summary>
        /// GetEndPoint drops any ":port" suffix from HostOrAddress, so the port argument is the one
        /// always used.
        /// </summary>
        public SocketClient(String HostOrAddress, Int32 port)
            : this(GetEndPoint(HostOrAddress, port))
        { }

        /// <summary>
        /// 判断SocketClient是否可用
        /// </summary>
        public Boolean Enabled
        {
            get
            {
                return CurrentSocket != null;
            }
        }

        /// <summary>
        /// 50 * 1024 * 1024 = 52,428,800 bytes. A frame that announces more is refused before its
        /// payload buffer is allocated.
        /// </summary>
        private Int32 _MaxLength = 50 * 1024 * 1024;
        /// <summary>
        /// 获取或设置当前对象每次接收允许的最大数据长度（默认为50MB）
        /// </summary>
        public Int32 MaxLength
        {
            get { return _MaxLength; }
            set { _MaxLength = value; }
        }

        /// <summary>
        /// 获取或设置接收超时时间
        /// </summary>
        public Int32 ReceiveTimeout
        {
            get
            {
                return CurrentSocket.ReceiveTimeout;
            }
            set
            {
                CurrentSocket.ReceiveTimeout = value;
            }
        }

        /// <summary>
        /// 获取或设置接收和发送超时时间
        /// </summary>
        public Int32 Timeout
        {
            set
            {
                // Sets both timeouts to the same value in milliseconds. There is no getter;
                // ReceiveTimeout reads one of the two.
                CurrentSocket.ReceiveTimeout = CurrentSocket.SendTimeout = value;
            }
        }

        /// <summary>
        /// 通同步方式接收数据，在指定的超时时间内，未接收到数据将会引发异常。如果对方关闭了连接，则此方法将会返回 null。
        /// </summary>
        /// <exception cref="SocketDataUnpackException">
        /// </exception>
        /// <exception cref="System.ObjectDisposedException">
        /// </exception>
        /// <exception cref="SocketDataException">
        /// </exception>
        /// <exception cref="SocketTimeoutException">
        /// </exception>
        public String Receive()
        {
            // Decodes the whole payload of one frame as UTF-8.
            return Encoding.UTF8.GetString(ReceiveByte());
        }

        /// <summary>
        /// 同步方式接收数据
        /// </summary>
        /// <param name="title"></param>
        /// <exception cref="SocketDataException">
        /// </exception>
        /// <exception cref="System.ObjectDisposedException">
        /// </exception>
        /// <exception cref="SocketDataUnpackException">
        /// </exception>
        /// <exception cref="SocketTimeoutException">
        /// </exception>
        public String Receive(out String title)
        {
            Byte[] data = ReceiveByte();
            // Splits at the first ':' byte: "cmd:hello" gives title "cmd" and returns "hello", and
            // "cmd:" gives title "cmd" and returns null. A payload without ':' throws, even an
            // empty one. Scanning raw bytes is exact here because a UTF-8 multibyte character
            // never contains 0x3A.
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == SignSeparator)
                {
                    title = Encoding.UTF8.GetString(data, 0, i);
                    i++;
                    if (i != data.Length)
                        return Encoding.UTF8.GetString(data, i, data.Length - i);
                    else return null;
                }
            }
            throw new SocketDataUnpackException("未找到分隔标题与内容的分隔符");
        }

        /// <summary>
        /// 同步方式等待接收一个回执
        /// </summary>
        /// <exception cref="SocketDataException">
        /// </exception>
        /// <exception cref="SocketTimeoutException">
        /// </exception>
        /// <exception cref="System.ObjectDisposedException">
        /// </exception>
        /// <exception cref="SocketDataUnpackException">
        /// </exception>
        public void ReceiveAck()
        {
            Byte[] cach;
            do
            {
                // Reads one bare byte at a time and skips any number of enquiry bytes before the
                // ack.
                cach = ReceiveByte(1);
            } while (cach[0] == SignEnquiry);
            if (cach[0] != SignAcknowledge)
                throw new SocketDataException("代码 " + cach[0] + " 不是有效的回执标记");
        }

        /// <summary>
        /// 同步方式接收数据。
        /// </summary>
        /// <exception cref="SocketDataException">
        /// 数据异常。
        /// </exception>
        /// <exception cref="SocketDataUnpackException">
        /// 数据无法正常解析，可能设置的 MaxLength 小于实际发送的数据长度。
        /// </exception>
        /// <exception cref="System.ObjectDisposedException">
        /// 对方主动断开了连接。
        /// </exception>
        /// <exception cref="SocketTimeoutException">
        /// 接收数据超时。
        /// </exception>
        public Byte[] ReceiveByte()
        {
            // Five header bytes: the start marker, then the four-byte length read with
            // BitConverter in this machine's byte order, matching what Send writes.
            Byte[] buf = ReceiveByte(5);
            if (buf[0] != SignStart) throw new SocketDataUnpackException("接收到的数据开始标识不正确");
            Int32 DataLenght;
            try
            {
                DataLenght = BitConverter.ToInt32(buf, 1);
            }
            catch
            {
                throw new SocketDataUnpackException("获得数据长度时发生异常,不是有效的数值。");
            }
            // Checked before allocating. With the default MaxLength, a header announcing 60 MB
            // (62,914,560 bytes) throws here.
            if (DataLenght > MaxLength)
                throw new SocketDataException("获得的数据长度表示超过当前设置的每次接收数据长度");

            Byte[] data = ReceiveByte(DataLenght);
            // The byte right after the payload must be the end marker, which catches a length that
            // does not match the data actually sent.
            buf = ReceiveByte(1);
            if (buf[0] != SignEnd) throw new SocketDataUnpackException("根据数据长度信息得出的结束位置上不是结束标识");
            return data;
        }
        /// <summary>
        /// Loops until exactly receiveSize bytes have arrived, since one Receive may return fewer.
        /// A later read that returns 0 means the peer closed, and ObjectDisposedException is
        /// thrown.
        /// </summary>
        private Byte[] ReceiveByte(Int32 receiveSize)
        {
            Byte[] buf = new Byte[receiveSize];
            Int32 s = ReceiveByte(buf, 0, receiveSize);
            while (s != receiveSize)
            {
                Int32 rs = ReceiveByte(buf, s, receiveSize - s);
                if (rs == 0) throw new ObjectDisposedException("对方已关闭了连接！");
                s += rs;
            }
            return buf;
        }
        private Int32 ReceiveByte(Byte[] buffer, Int32 offset, Int32 size)
        {
            try
            {
                return CurrentSocket.Receive(buffer, offset, size, SocketFlags.None);
            }
            catch (SocketException e)
            {
                // A receive timeout is rethrown as SocketTimeoutException, with the configured
                // ReceiveTimeout in its message. Other socket errors propagate unchanged.
                if (e.ErrorCode == (int)SocketError.TimedOut)
                {
                    CurrentSocket.Blocking = true;
                    throw new SocketTimeoutException("接收数据超时了(超时时间:" + CurrentSocket.ReceiveTimeout + "毫秒,信息:" + e.Message + ")", e);
                }
                else throw;
            }
        }

        /// <summary>
        /// 继续接收同一消息的数据
        /// </summary>
        public String ReceiveContinue()
        {
            // Reads a frame with no start marker: four length bytes, the payload and the end
            // marker, under the same MaxLength limit as ReceiveByte().
            Byte[] buf = ReceiveByte(4);
            Int32 DataLenght;
            try
            {
                DataLenght = BitConverter.ToInt32(buf, 0);
            }
            catch
            {
                throw new SocketDataUnpackException("获得数据长度时发生异常,不是有效的数值。");
            }
            if (DataLenght > MaxLength)
                throw new SocketDataException("获得的数据长度表示超过当前设置的每次接收数据长度");

            Byte[] data = ReceiveByte(DataLenght);
            buf = ReceiveByte(1);
            if (buf[0] != SignEnd) throw new SocketDataUnpackException("根据数据长度信息得出的结束位置上不是结束标识");
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// 发送数据，此方法会将数据包分为包头部分和包体部分。发送超时将引发异常。
        /// </summary>
        public Int32 Send(IMessage message)
        {
            // Builds the text from the message's Type, a ':' and its Data, and sends it as one
            // UTF-8 frame through Send(String).
            return Send(message.Type + ':' + message.Data);
        }
        /// <summary>
        /// 发送数据，此方法会将数据包分为包头部分和包体部分。
        /// </summary>
        public Int32 Send(String data)
        {
            return Send(Encoding.UTF8.GetBytes(data));
        }
        /// <summary>
        /// 发送数据，此方法会将数据包分为包头部分和包体部分。
        /// </summary>
        /// <exception cref="System.ArgumentNullException">
        /// 发送的buffer不能包含空值。
        /// </exception>
        /// <exception cref="SocketTimeoutException">
        /// 发送数据超时。
        /// </exception>
        public Int32 Send(Byte[] data)
        {
            try
            {
                // For example, sending "hi" writes 8 bytes: the start byte, 2 as four bytes in
                // this machine's order, the two UTF-8 bytes and the end byte. The returned count
                // includes those six framing bytes.
                var buffers = new System.Collections.Generic.List<ArraySegment<byte>>();
                buffers.Add(SignStartSegment);
                buffers.Add(new ArraySegment<Byte>(BitConverter.GetBytes(data.Length)));
                buffers.Add(new ArraySegment<Byte>(data));
                buffers.Add(SignEndSegment);
                return CurrentSocket.Send(buffers);
            }
            catch (SocketException e)
            {
                if (e.ErrorCode == (int)SocketError.TimedOut)
                {
                    CurrentSocket.Blocking = true;
                    throw new SocketTimeoutException("发送数据超时了(超时时间:" + CurrentSocket.SendTimeout + "毫秒,信息:" + e.Message + ")", e);
                }
                else throw;
            }
        }

        /// <summary>
        /// 发送回执
        /// </summary>
        public Int32 SendAck()
        {
            // Sends the single ack byte without framing; the peer reads it with ReceiveAck.
            return CurrentSocket.Send(SignAckPre);
        }

        /// <summary>
        /// 发送请求并等待返回，此方法采用阻塞方式运行。
        /// </summary>
        public String SendRequest(String data)
        {
            // Locking on the client makes one caller's send-then-receive pair finish before
            // another caller's starts.
            lock (this)
            {
                Send(data);
                return Receive();
            }
        }

        /// <summary>
        /// 请求并接收反馈信息
        /// </summary>
        /// <param name="endPoint">要连接的终节点</param>
        /// <param name="data">要发送的数据</param>
        /// <param name="timeout">请求超时时间（单位：毫秒）</param>
        /// <returns>从服务端返回的数据</returns>
        public static String Request(EndPoint endPoint, String data, Int32 timeout)
        {
            // One-shot request: it connects, sets both timeouts, does one exchange and always
            // closes, even when the exchange throws. A failed connect throws from the constructor,
            // which has already closed its own socket.
            SocketClient client = new SocketClient(endPoint);
            try
            {
                client.Timeout = timeout;
                return client.SendRequest(data);
            }
            finally { client.Close(); }
        }

        public static EndPoint GetEndPoint(String HostOrAddress, Int32 port)
        {
            // Cuts the text at the first colon unless the colon is at the start, so "db:8080"
            // becomes "db".
            int colonIndex = HostOrAddress.IndexOf(':');
            if (colonIndex > 0)
                HostOrAddress = HostOrAddress.Substring(0, colonIndex);

            IPAddress ipAddress;
            // Only names whose last character sorts below ':', such as a digit or '.', are tried
            // as an address. "db" ends in 'b' and becomes a DnsEndPoint without parsing.
            if (HostOrAddress[HostOrAddress.Length - 1] < ':' && IPAddress.TryParse(HostOrAddress, out ipAddress))
            {
                return new IPEndPoint(ipAddress, port);
            }
            else
            {
                return new DnsEndPoint(HostOrAddress, port);
            }
        }
        /// <summary>
        /// 制作Keep-Alive包
        /// </summary>
        public void SetKeepAlive()
        {
            // Applies the fixed KeepAliveValues table through IOControl.
            CurrentSocket.IOControl(IOControlCode.KeepAliveValues, KeepAliveValues, null);
        }
        /// <summary>
        /// 制作Keep-Alive包
        /// </summary>
        /// <param name="keepAliveTime">空闲时间</param>
        /// <param name="keepAliveInterval">收到不成功数据包后,再次探测的时间间隔</param>
        public void SetKeepAlive(UInt32 keepAliveTime, UInt32 keepAliveInterval)
        {
            // Three 4-byte fields: byte 1 is set to 1, keepAliveTime fills bytes 4 to 7 and
            // keepAliveInterval fills bytes 8 to 11, each in BitConverter's byte order.
            Byte[] inOptionValues = new Byte[3 * 4];
            inOptionValues[1] = 1;//on_off
            BitConverter.GetBytes(keepAliveTime).CopyTo(inOptionValues, 4);
            BitConverter.GetBytes(keepAliveInterval).CopyTo(inOptionValues, 8);
            CurrentSocket.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);
        }

        /// <summary>
        /// 关闭与对方的连接。如果对方关闭了连接，将会关闭掉自己的连接。
        /// </summary>
        public void Close()
        {
            // Shutdown errors are ignored so the socket still gets closed. Setting CurrentSocket
            // to null makes Enabled false, and later Close calls do nothing.
            if (CurrentSocket != null)
            {
                try
                {
                    CurrentSocket.Shutdown(SocketShutdown.Both);
                }
                catch { }
                try
                {
                    CurrentSocket.Close();
                }
                catch { }
                CurrentSocket = null;
            }
        }

        /// <summary>
        /// 发送关闭的标志，并关闭与对方的连接。
        /// </summary>
        public void Close(String message)
        {
            if (CurrentSocket != null)
            {
                try
                {
                    // Sends message as an ordinary frame before closing. A failed send is ignored,
                    // and the connection is closed anyway.
                    this.Send(message);
                }
                catch { }
                this.Close();
            }
        }

        /// <summary>
        /// 释放当前类的实例所使用的资源。如果对方关闭了连接，将会关闭掉自己的连接。
        /// </summary>
        public void Dispose()
        {
            // Unlike Close, this disposes the socket without calling Shutdown first; after either
            // one, Enabled is false.
            if (Enabled)
            {
                CurrentSocket.Dispose();
                CurrentSocket = null;
            }
        }
    }


    /// <summary>
    /// 表示 SocketClient 对象无法正常解析接收到的 Byte[] 时引发的异常
    /// </summary>
    public class SocketDataUnpackException : SocketDataException
    {
        public SocketDataUnpackException(String message)
            : base(message)
        { }
    }
}
