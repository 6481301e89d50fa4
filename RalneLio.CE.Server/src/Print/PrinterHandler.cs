/*
 * Runs one TCP printer. Jobs go into a concurrent queue through Add, and a single background
 * thread started by Start takes them out. Run first waits until the printer reports Normal. It
 * then drains the queue, reusing one socket for consecutive jobs under PrinterLock and
 * reconnecting and retrying whenever a job fails. While idle, the thread sleeps on WorkEvent for
 * CheckInterval ms and probes the printer when its state is not Normal or has grown stale. When
 * reconnecting takes longer than ErrorTimeout, ErrorTimeoutAfter is raised and retries continue.
 * Dispose clears Enabled and wakes the thread, which then closes its socket and disposes both
 * events.
 */
using RalneLio.CE.Server.Internet.City.Request;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace RalneLio.CE.Server.Print
{
	public class PrinterHandler : IDisposable
	{
		/// <summary>
		/// Timeouts below 20000 ms are raised to 20000; for example, 5000 becomes 20000. Enabled
		/// starts true, so Add accepts jobs before Start, and they wait in the queue.
		/// </summary>
		public PrinterHandler(PrinterType printType, string hostName, int hostPort = 9100, int errorTimeout = 180000)
		{
			this.Type = printType;
			this.Printer = PrinterManager.Create(printType);
			this.TargetEndPoint = RalneLio.CE.Network.SocketClient.GetEndPoint(hostName, hostPort);
			this.HostName = hostName;
			this.HostPort = hostPort;
			this.ErrorTimeout = ((errorTimeout < 20000) ? 20000 : errorTimeout);
			this.Contents = new ConcurrentQueue<IPrintTask>();
			this.Enabled = true;
		}
		public string Name
		{
			get;
			set;
		}
		/// <summary>
		/// Starts as None, the default enum value, until the first probe or connect assigns a
		/// state.
		/// </summary>
		private PrinterState _State;
		/// <summary>
		/// A non-Normal state is returned as cached; the worker keeps probing in that case. A
		/// Normal state younger than 2 s is also returned as cached, and so is any state when the
		/// worker holds PrinterLock for over 2 s. Otherwise the getter pings, connects and queries,
		/// waiting up to 3 s. Example: if Timed is 10:00:00 and the read comes at 10:00:01, no
		/// probe runs.
		/// </summary>
		public PrinterState State
		{
			get
			{
				if (this._State != PrinterState.Normal)
				{
					return this._State;
				}
				DateTime freshSince = DateTime.Now.AddSeconds(-2.0);
				if (this.Timed > freshSince)
				{
					return this._State;
				}
				if (!Monitor.TryEnter(this.PrinterLock, 2000))
				{
					return this._State;
				}
				try
				{
					if (this.Timed > freshSince)
					{
						return this._State;
					}
					// When the ping fails, Exist has already set None and no socket is opened.
					if (this.Exist)
					{
						Socket printerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
						try
						{
							bool connected = false;
							// The callback sets connected once the connection is made, so a later
							// timeout can tell a printer that accepted the connection (Fail) from
							// one that never answered (None), and a refused one is Unconnected. A
							// signal left by an earlier probe that timed out is cleared first.
							this.StateEvent.Reset();
							printerSocket.BeginConnect(this.TargetEndPoint, new AsyncCallback((IAsyncResult ar) =>
							{
								try
								{
									printerSocket.EndConnect(ar);
									connected = true;
									this.State = this.Printer.GetState(printerSocket);
								}
								catch
								{
									this.State = connected ? PrinterState.Fail : PrinterState.Unconnected;
								}
								finally
								{
									try
									{
										this.StateEvent.Set();
									}
									catch
									{
									}
								}
							}), null);
							if (!this.StateEvent.WaitOne(3000))
							{
								this.State = connected ? PrinterState.Fail : PrinterState.None;
							}
						}
						finally
						{
							printerSocket.Close();
						}
					}
					// A probe that finds a problem wakes the worker so it starts reconnecting at
					// once instead of waiting out CheckInterval.
					if (this._State != PrinterState.Normal)
					{
						this.WorkEvent.Set();
					}
				}
				catch
				{
				}
				finally
				{
					Monitor.Exit(this.PrinterLock);
				}
				return this._State;
			}
			// StateChange fires only when the value changes, on a pool thread. It reads _State at
			// run time, so a quicker later change can be what it reports. Timed is updated on
			// every assignment, even an unchanged one, and that is what keeps the getter's 2 s
			// freshness check current.
			set
			{
				if (this._State != value)
				{
					this._State = value;
					if (this.StateChange != null)
					{
						ThreadPool.QueueUserWorkItem(delegate(object o)
						{
							try
							{
								this.StateChange.Invoke(this._State);
							}
							catch
							{
							}
						});
					}
				}
				this.Timed = DateTime.Now;
			}
		}
		/// <summary>
		/// The last time a state was assigned through the State setter. The direct _State writes in
		/// TryConnecting() leave it untouched.
		/// </summary>
		public DateTime Timed
		{
			get;
			private set;
		}
		public PrinterType Type
		{
			get;
			private set;
		}
		private string HostName;
		private int HostPort;
		private EndPoint TargetEndPoint;
		/// <summary>
		/// The setter takes "host:port", for example "printer:9100". The fields change only after
		/// the endpoint resolves, so bad input leaves the old endpoint in use. Any failure,
		/// including a missing ":", is rethrown as CeException. The worker's next connection uses
		/// the new endpoint.
		/// </summary>
		public string Host
		{
			get
			{
				return this.HostName + ":" + this.HostPort;
			}
			set
			{
				try
				{
					string[] s = value.Split(':');
					int i = int.Parse(s[1]);
					this.TargetEndPoint = RalneLio.CE.Network.SocketClient.GetEndPoint(s[0], i);
					this.HostName = s[0];
					this.HostPort = i;
				}
				catch (Exception e)
				{
					throw new CeException("不是有效的网口打印机终结点(主机与端口之间用“:”号分隔)\r\n" + e.Message);
				}
			}
		}
		private ConcurrentQueue<IPrintTask> Contents;
		/// <summary>
		/// Returns false once the handler is disposed. Otherwise it enqueues the job and wakes the
		/// worker, which prints it only after Start has run.
		/// </summary>
		public bool Add(IPrintTask task)
		{
			if (!this.Enabled)
			{
				return false;
			}
			this.Contents.Enqueue(task);
			this.WorkEvent.Set();
			return true;
		}
		private AutoResetEvent WorkEvent = new AutoResetEvent(false);
		private object MyLock = new object();
		private object PrinterLock = new object();
		private IPrinter Printer;
		private Thread MyThread;
		/// <summary>
		/// The double check lets only one worker thread ever exist. MyThread is never cleared, so
		/// Start after the worker has ended starts nothing.
		/// </summary>
		public void Start()
		{
			if (this.MyThread != null)
			{
				return;
			}
			lock (this.MyLock)
			{
				if (this.MyThread != null)
				{
					return;
				}
				this.MyThread = new Thread(new ThreadStart(this.Run))
				{
					IsBackground = true
				};
				this.MyThread.Start();
			}
		}
		/// <summary>
		/// The opening block waits, under PrinterLock, until the printer first reports Normal. A
		/// false result means the handler was disabled, so the worker ends.
		/// </summary>
		private void Run()
		{
			Socket socket = null;
			try
			{
				lock (this.PrinterLock)
				{
					if (!this.TryConnecting(ref socket))
					{
						return;
					}
					socket.Close();
				}
				while (true)
				{
					IPrintTask task;
					if (this.Contents.TryDequeue(out task))
					{
						lock (this.PrinterLock)
						{
							// A plain connect is tried first. Only when it fails does the
							// status-checking retry loop run, and that loop can block until the
							// handler is disabled.
							socket = this.Connecting();
							if (socket == null && !this.TryConnecting(ref socket))
							{
								break;
							}
							try
							{
								// The same job is retried after each reconnect until it prints or
								// Enabled turns false. After a success, later jobs reuse this
								// socket until the queue is empty.
								while (true)
								{
									bool printed = false;
									try
									{
										this.State = this.Printer.Print(task.Content, socket);
										if (this._State == PrinterState.Normal)
										{
											if (task.Printed != null)
											{
												// The handler is passed as the callback state.
												ThreadPool.QueueUserWorkItem(task.Printed, this);
											}
											printed = true;
										}
									}
									catch
									{
									}
									if (!printed)
									{
										if (!this.TryConnecting(ref socket))
										{
											return;
										}
										if (this.Enabled)
										{
											continue;
										}
									}
									if (!this.Contents.TryDequeue(out task))
									{
										break;
									}
								}
							}
							finally
							{
								if (socket != null)
								{
									socket.Close();
								}
							}
						}
					}
					else if (this._State != PrinterState.Normal || (this.CheckInterval > -1 && this.Timed.AddMilliseconds(this.CheckInterval) < DateTime.Now))
					{
						lock (this.PrinterLock)
						{
							if (!this.TryConnecting(ref socket))
							{
								break;
							}
							socket.Close();
						}
						// Jobs that arrived during the probe are handled right away without
						// sleeping.
						if (!this.Contents.IsEmpty)
						{
							if (!this.Enabled)
							{
								break;
							}
							continue;
						}
					}
					if (!this.Enabled)
					{
						break;
					}
					// CheckInterval -1 waits with no timeout. Add, Dispose, a CheckInterval
					// change, or a failed State probe wakes the thread early.
					this.WorkEvent.WaitOne(this.CheckInterval);
					if (!this.Enabled)
					{
						break;
					}
				}
			}
			catch
			{
				// Any unexpected exception disables the handler, so later Add calls return false.
				this.Dispose();
			}
			finally
			{
				if (socket != null)
				{
					socket.Close();
				}
				// The events are disposed only here. After this, CheckInterval's Set is caught,
				// and the State getter's catch absorbs failures on them.
				this.WorkEvent.Dispose();
				this.StateEvent.Dispose();
			}
		}
		/// <summary>
		/// Defaults to 180000 ms, that is 3 minutes. The setter wakes the worker so a new interval
		/// takes effect at once.
		/// </summary>
		private int _CheckInterval = 180000;
		public int CheckInterval
		{
			get
			{
				return this._CheckInterval;
			}
			set
			{
				if (this._CheckInterval != value)
				{
					this._CheckInterval = value;
					// The worker that waits on the event may have ended and released it.
					try
					{
						this.WorkEvent.Set();
					}
					catch (ObjectDisposedException)
					{
					}
				}
			}
		}
		public int ErrorTimeout
		{
			get;
			private set;
		}
		public event Action ErrorTimeoutAfter;
		/// <summary>
		/// Closes any socket passed in, then retries every 1.5 s, or sooner when WorkEvent is set,
		/// until ErrorTimeout has passed. It then raises ErrorTimeoutAfter once for this call and
		/// retries every 3 s with no limit while Enabled. It returns Enabled, so true means socket
		/// holds a printer that reported Normal. A socket found just as the handler is disabled is
		/// still returned, and Run's finally closes it.
		/// </summary>
		private bool TryConnecting(ref Socket socket)
		{
			if (socket != null)
			{
				socket.Close();
				socket = null;
			}
			DateTime errorTimeoutTime = DateTime.Now.AddMilliseconds(this.ErrorTimeout);
			do
			{
				socket = this.TryConnecting();
				if (socket != null)
				{
					return this.Enabled;
				}
				this.WorkEvent.WaitOne(1500);
				if (!this.Enabled)
				{
					return this.Enabled;
				}
			}
			while (errorTimeoutTime > DateTime.Now);
			if (this.ErrorTimeoutAfter != null)
			{
				try
				{
					this.ErrorTimeoutAfter.Invoke();
				}
				catch
				{
				}
			}
			do
			{
				socket = this.TryConnecting();
				if (socket != null)
				{
					return this.Enabled;
				}
				this.WorkEvent.WaitOne(3000);
			}
			while (this.Enabled);
			return this.Enabled;
		}
		/// <summary>
		/// Only a printer that answers the status query with Normal keeps its socket; every other
		/// outcome closes it and returns null. Exceptions are written straight to _State, so
		/// StateChange is not raised and Timed is not updated.
		/// </summary>
		private Socket TryConnecting()
		{
			if (!this.Exist)
			{
				return null;
			}
			Socket socket = this.Connecting();
			if (socket == null)
			{
				return null;
			}
			try
			{
				this.State = this.Printer.GetState(socket);
				if (this._State == PrinterState.Normal)
				{
					return socket;
				}
			}
			catch (SocketException ex)
			{
				this._State = ((ex.ErrorCode == (int)SocketError.TimedOut) ? PrinterState.Timeout : PrinterState.Fail);
			}
			catch
			{
				this._State = PrinterState.Fail;
			}
			socket.Close();
			return null;
		}
		private AutoResetEvent StateEvent = new AutoResetEvent(false);
		/// <summary>
		/// Uses a blocking connect. A timeout maps to Timeout, and any other failure maps to
		/// Unconnected, both through the State setter.
		/// </summary>
		private Socket Connecting()
		{
			Socket printerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				printerSocket.Connect(this.TargetEndPoint);
				return printerSocket;
			}
			catch (SocketException ex)
			{
				this.State = ((ex.ErrorCode == (int)SocketError.TimedOut) ? PrinterState.Timeout : PrinterState.Unconnected);
			}
			catch
			{
				this.State = PrinterState.Unconnected;
			}
			printerSocket.Close();
			return null;
		}
		private Ping PingSender = new Ping();
		/// <summary>
		/// Because no TCP attempt follows a failed ping, a host that does not answer ping is
		/// reported as None even if its print port is reachable.
		/// </summary>
		private bool Exist
		{
			get
			{
				// Ping is tried first so an unreachable host gives None without waiting for a TCP
				// timeout; a host name that cannot be resolved for now is None as well.
				try
				{
					if (this.PingSender.Send(this.HostName).Status == IPStatus.Success)
					{
						return true;
					}
				}
				catch (PingException)
				{
				}
				this.State = PrinterState.None;
				return false;
			}
		}
		/// <summary>
		/// Only the first call acts. It does not wait for the worker to finish; the worker closes
		/// its socket and disposes the events itself.
		/// </summary>
		public void Dispose()
		{
			if (this.Enabled)
			{
				lock (this.MyLock)
				{
					this.Enabled = false;
					this.WorkEvent.Set();
				}
			}
		}
		public bool Enabled
		{
			get;
			private set;
		}
		/// <summary>
		/// Raised on a pool thread, and any exception from a subscriber is swallowed.
		/// </summary>
		public event Action<PrinterState> StateChange;
	}
}
