/*
 * Printer statuses; only Normal lets PrinterHandler print, and None is the starting value.
 */
namespace RalneLio.CE.Server.Print
{
	public enum PrinterState
	{
		None,
		Normal,
		Timeout,
		Unconnected,
		Fail,
		LackPaper,
		Uncovered
	}
}
