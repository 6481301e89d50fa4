/*
 * Wraps caller-supplied text as a print job with id 0. Its settable Printed callback is queued by
 * PrinterHandler, with the handler as state, once printing succeeds.
 */
namespace RalneLio.CE.Server.Print
{
	public class PrintTaskTest : IPrintTask
	{
		public PrintTaskTest(string content)
		{
			this.Content = content;
		}
		public long Id
		{
			get
			{
				return 0L;
			}
		}
		public string Content
		{
			get;
			set;
		}
		public System.Threading.WaitCallback Printed
		{
			get;
			set;
		}
	}
}
