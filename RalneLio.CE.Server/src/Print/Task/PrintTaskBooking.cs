/*
 * Builds a booking slip: a centred title and shop name, then left-aligned booking fields, ready to
 * send as is. Id stays 0 unless a caller sets it, and Printed is null.
 */
using RalneLio.CE.Server.Internet.Node.Define;
using System.Text;

namespace RalneLio.CE.Server.Print.Task
{
	public class PrintTaskBooking : IPrintTask
	{
		public PrintTaskBooking(booking_valid arg)
		{
			EscposPrinter p = PrinterManager.Standard;
			StringBuilder content = new StringBuilder();
			// The table type prints its name when tableType is loaded and falls back to
			// tableTypeId otherwise. The remark line prints even when empty. Times use default
			// DateTime formatting, unlike the fixed "MM/dd HH:mm" on takeout tickets.
			content.Append(p.SetAlign()).Append(p.SetFontSize(1, 0)).AppendLine("预订单").Append(p.SetFontSize(1, 1)).AppendLine(Setting.Name).Append(p.SetFontSize(0, 0)).Append(p.SetAlign(true)).AppendLine("单号：" + arg.id).AppendLine("桌类：" + ((arg.tableType != null) ? arg.tableType.name : arg.tableTypeId.ToString())).AppendLine("人数：" + arg.peoples).AppendLine("就餐时间：" + arg.time).AppendLine("联系人：" + arg.contact).AppendLine("联系电话：" + arg.phone).AppendLine("备注：" + arg.remark).AppendLine("下单时间：" + arg.created).AppendLine().AppendLine("确认人：" + arg.checker).AppendLine();
			this.Content = content.ToString();
		}
		public long Id
		{
			get;
			set;
		}
		public string Content
		{
			get;
			set;
		}
		public System.Threading.WaitCallback Printed
		{
			get
			{
				return null;
			}
		}
	}
}
