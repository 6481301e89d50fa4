/*
 * An empty class; ScheduleManager keeps its entries as time–delegate pairs instead.
 */
namespace RalneLio.CE.Server.Schedule
{
	public class ScheduleTask
	{
	}
}
