/*
 * Builds the ticket for a pick-up or delivery order as one string of printer control codes and
 * text, ready for PrinterHandler to send unchanged. Control codes come from the shared
 * PrinterManager.Standard, and the shop details come from Setting. The layout is a header, a dish
 * table, a total, the contact block and a footer. Nothing runs after printing, because Printed is
 * null.
 */
using RalneLio.CE.Server.Internet.Node.Define;
using System.Text;

namespace RalneLio.CE.Server.Print
{
	public class PrintTaskTakeout : IPrintTask
	{
		public PrintTaskTakeout(takeout_valid takeout)
		{
			this.Id = takeout.id;
			// An order with no address is a pick-up order. It gets the packing-bill title and a
			// pick-up time label, and the address line is left out further down.
			bool isBring = takeout.address == null;
			string bill;
			string time;
			if (isBring)
			{
				bill = " 打包单";
				time = "取餐时间：";
			}
			else
			{
				bill = " 外卖单";
				time = "送餐时间：";
			}
			EscposPrinter p = PrinterManager.Standard;
			StringBuilder content = new StringBuilder();
			// The pickup or delivery time prints takeout.time, the order time takeout.created.
			content.Append(p.SetAlign()).Append(p.SetFontSize(1, 0)).AppendLine("#" + takeout.id + bill).Append(p.SetFontSize(1, 1)).AppendLine(Setting.Name).Append(p.SetAlign(true)).Append(p.SetFontSize(0, 0)).AppendLine(time + takeout.time.ToString("MM/dd HH:mm")).AppendLine("下单时间：" + takeout.created.ToString("MM/dd HH:mm")).AppendLine("服务员：" + takeout.checker).AppendLine("----------------------------------------").AppendLine("菜品名称                  数量      金额").AppendLine("----------------------------------------");
			decimal sum = 0m;
			// Each row is 23 + 7 + 10 = 40 columns, which matches the 40-dash rules. Example: qty
			// 1.5 at price 12 gives money 18, printed as "1.5" plus the spec and "18.00". A whole
			// qty 2 prints as "2" because of the "0.#" format.
			foreach (dishing dish in takeout.dishes)
			{
				decimal money = dish.price * dish.qty;
				sum += money;
				content.Append(TextManager.PadLeft(dish.name, 23)).Append(TextManager.PadRight(dish.qty.ToString("0.#") + dish.spec, 7)).Append(TextManager.PadRight(money.ToString("0.00"), 10)).AppendLine();
			}
			content.AppendLine("----------------------------------------").AppendLine("消费合计：" + TextManager.PadRight(sum.ToString("0.00"), 30)).AppendLine("----------------------------------------").Append(p.SetFontBold(true)).AppendLine(takeout.contact + "  " + takeout.phone);
			// The address line appears only on delivery orders, and the remark line only when the
			// remark is non-empty.
			if (!isBring)
			{
				content.AppendLine("地址：" + takeout.address);
			}
			if (!string.IsNullOrEmpty(takeout.remark))
			{
				content.AppendLine("备注：" + takeout.remark);
			}
			// Bold is switched off before the centred footer so it does not carry over into the
			// next job on the printer.
			content.AppendLine().Append(p.SetFontBold(false)).Append(p.SetAlign()).Append(EscposPrinter.SET_ALIGN_MIDDLE).AppendLine("欢迎您再次光临！").AppendLine("电话：" + Setting.Phone).AppendLine("餐厅地址：" + Setting.Address).AppendLine();
			this.Content = content.ToString();
		}
		public long Id
		{
			get;
			private set;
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
				// Returns null, so PrinterHandler queues no callback after this ticket prints.
				return null;
			}
		}
	}
}
