/*
 * A print job: an id, its text content, and an optional after-print callback.
 */
using System.Threading;

namespace RalneLio.CE.Server.Print
{
	public interface IPrintTask
	{
		long Id
		{
			get;
		}
		string Content
		{
			get;
		}
		WaitCallback Printed
		{
			get;
		}
	}
}
