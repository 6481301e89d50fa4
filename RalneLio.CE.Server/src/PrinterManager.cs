/*
 * Owns the one process-wide PrinterHandler, built from Setting.Printer written as "host:port", and
 * forwards its StateChange and ErrorTimeoutAfter events to static events. The static constructor
 * watches Setting.UpdatedEvent so that a changed printer setting closes, starts or repoints the
 * handler. Start and Close swap the handler under MyLock. Print tasks take their control codes
 * from the shared Standard instance, while each handler gets its own printer from Create.
 */
using RalneLio.CE.Server.Internet.Node.Define;
using RalneLio.CE.Server.Print;
using RalneLio.CE.Server.Print.Task;
using System;
using System.Collections.Generic;

namespace RalneLio.CE.Server
{
	public class PrinterManager
	{
		private static PrinterHandler MyPrinter;
		private static object MyLock = new object();
		public static event Action<PrinterState> StateChange;
		public static event Action ErrorTimeout;
		static PrinterManager()
		{
			Setting.UpdatedEvent += delegate(Dictionary<string, Dictionary<string, string>> arg)
			{
				try
				{
					// Reacts only when the update carries the Printer key in the string.Empty
					// section. An emptied setting closes the handler, a first value starts one,
					// and a new value only repoints Host.
					if (arg.ContainsKey(string.Empty) && arg[string.Empty].ContainsKey("Printer"))
					{
						try
						{
							if (string.IsNullOrEmpty(Setting.Printer))
							{
								PrinterManager.Close();
							}
							else if (PrinterManager.MyPrinter == null)
							{
								PrinterManager.Start();
							}
							else
							{
								// An invalid value throws CeException from the Host setter, which
								// is logged; the handler keeps its old endpoint.
								PrinterManager.MyPrinter.Host = Setting.Printer;
							}
						}
						catch (Exception e)
						{
							LogHelper.Exception("打印服务-打印机设置无效", e, Setting.Printer, null);
						}
					}
				}
				catch (Exception e)
				{
					LogHelper.Exception("打印服务-打印机更新后", e, null, null);
				}
			};
		}
		/// <summary>
		/// Does nothing when the setting is empty or a handler already exists.
		/// </summary>
		public static void Start()
		{
			if (string.IsNullOrEmpty(Setting.Printer))
			{
				return;
			}
			PrinterHandler printer;
			lock (PrinterManager.MyLock)
			{
				if (PrinterManager.MyPrinter != null)
				{
					return;
				}
				// A value without ":" or with a non-numeric port throws to the caller before
				// MyPrinter is assigned, so it stays null.
				string[] p = Setting.Printer.Split(':');
				printer = PrinterManager.MyPrinter = new PrinterHandler(PrinterType.ESC_POS, p[0], int.Parse(p[1]), 180000);
			}
			// Handlers are attached outside the lock to the handler made here; a Close in between
			// disposes it, and its worker then stops after its first connect attempt.
			printer.StateChange += delegate(PrinterState state)
			{
				if (PrinterManager.StateChange != null)
				{
					try
					{
						PrinterManager.StateChange.Invoke(state);
					}
					catch
					{
					}
				}
			};
			printer.ErrorTimeoutAfter += delegate
			{
				if (PrinterManager.ErrorTimeout != null)
				{
					try
					{
						PrinterManager.ErrorTimeout.Invoke();
					}
					catch
					{
					}
				}
			};
			printer.Start();
		}
		public static void Close()
		{
			lock (PrinterManager.MyLock)
			{
				if (PrinterManager.MyPrinter == null)
				{
					return;
				}
				PrinterManager.MyPrinter.Dispose();
				PrinterManager.MyPrinter = null;
			}
		}
		/// <summary>
		/// Start must have created the handler first, since MyPrinter is used without a check. The
		/// bool from the handler is discarded, so a job added after it is disposed is dropped
		/// silently.
		/// </summary>
		public static void Add(IPrintTask task)
		{
			PrinterManager.MyPrinter.Add(task);
		}
		/// <summary>
		/// Shared instance that print task constructors use only to produce control codes.
		/// </summary>
		public static EscposPrinter Standard = new EscposPrinter();
		public static IPrinter Create(PrinterType type)
		{
			if (type != PrinterType.ESC_POS)
			{
				throw new Exception("未知的打印机类型");
			}
			return new EscposPrinter();
		}
		/// <summary>
		/// The handler returned here is not stored in MyPrinter, and PrinterManager never starts or
		/// disposes it; the caller must do both.
		/// </summary>
		public static PrinterHandler Create(PrinterType type, string hostName, int hostPort)
		{
			return new PrinterHandler(type, hostName, hostPort, 180000);
		}
	}
}
