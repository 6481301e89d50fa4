/*
 * Sends content over an open socket or queries status, each returning a PrinterState.
 */
using System.Net.Sockets;

namespace RalneLio.CE.Server.Print
{
	public interface IPrinter
	{
		PrinterState Print(string escposContent, Socket printerSocket);
		PrinterState GetState(Socket printerSocket);
	}
}
