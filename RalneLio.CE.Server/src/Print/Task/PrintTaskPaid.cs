/*
 * Builds a payment receipt listing number, amount, method, time, source business and the people
 * involved, as one control-code string. Id stays 0 unless set, and Printed is null.
 */
using RalneLio.CE.Server.Internet.Node.Define;
using System.Text;

namespace RalneLio.CE.Server.Print.Task
{
	public class PrintTaskPaid : IPrintTask
	{
		public PrintTaskPaid(pay_success pay)
		{
			EscposPrinter p = PrinterManager.Standard;
			StringBuilder content = new StringBuilder();
			// The business order number is sourceId when it has a value and sourceNo otherwise.
			// sum is printed with its default ToString, so its decimal places are not fixed.
			content.Append(p.SetAlign()).Append(p.SetFontSize(1, 0)).AppendLine("收款单").Append(p.SetFontSize(1, 1)).AppendLine(Setting.Name).Append(p.SetFontSize(0, 0)).Append(p.SetAlign(true)).AppendLine("单号：" + pay.no).AppendLine("金额：" + pay.sum).AppendLine("方式：" + pay.TypeName).AppendLine("时间：" + pay.time).AppendLine("业务：" + pay.SourceName).AppendLine("业务单号：" + (pay.sourceId.HasValue ? pay.sourceId.ToString() : pay.sourceNo)).AppendLine("支付者：" + pay.creator).AppendLine("收款员：" + pay.clerk).AppendLine();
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
