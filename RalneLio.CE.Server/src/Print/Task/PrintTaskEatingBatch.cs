/*
 * Builds the kitchen ticket for one dine-in batch: a header with the table's type and name, a
 * 40-column dish table with a total, an optional remark, and a footer. Control codes come from
 * PrinterManager.Standard. Id stays 0 unless set, and nothing runs after printing.
 */
using RalneLio.CE.Server.Internet.Node.Define;
using System.Text;

namespace RalneLio.CE.Server.Print.Task
{
	internal class PrintTaskEatingBatch : IPrintTask
	{
		public PrintTaskEatingBatch(eating_batch_valid arg)
		{
			EscposPrinter p = PrinterManager.Standard;
			StringBuilder content = new StringBuilder();
			// Reads arg.eating.table.type.name, so the batch must carry its eating record with the
			// table and table type loaded. Type name and table name are each padded to 10 columns.
			content.Append(p.SetAlign()).Append(p.SetFontSize(1, 0)).AppendLine("#" + arg.id + " 堂食单").Append(p.SetFontSize(1, 1)).AppendLine(Setting.Name).Append(p.SetFontSize(1, 0)).Append(p.SetAlign(true)).AppendLine().AppendLine(TextManager.PadLeft(arg.eating.table.type.name, 10) + TextManager.PadRight(arg.eating.table.name, 10)).Append(p.SetFontSize(0, 0)).AppendLine("下单时间：" + arg.checkTime).AppendLine("服务员：" + arg.checker);
			content.AppendLine("----------------------------------------").AppendLine("菜品名称                  数量      金额").AppendLine("----------------------------------------");
			decimal sum = 0m;
			// Columns and numbers work as on the takeout ticket: 23 + 7 + 10 columns, with qty in
			// "0.#" and money in "0.00". Example: qty 2 at price 8.5 gives 17.00, and the sum adds
			// up each row's money.
			foreach (dishing dish in arg.dishes)
			{
				decimal money = dish.price * dish.qty;
				sum += money;
				content.Append(TextManager.PadLeft(dish.name, 23)).Append(TextManager.PadRight(dish.qty.ToString("0.#") + dish.spec, 7)).Append(TextManager.PadRight(money.ToString("0.00"), 10)).AppendLine();
			}
			// The total is padded to 34, a different width from the takeout ticket's 30. Bold is
			// switched on here for the remark and off again before the footer.
			content.AppendLine("----------------------------------------").AppendLine("合计：" + TextManager.PadRight(sum.ToString("0.00"), 34)).Append(p.SetFontBold(true)).AppendLine();
			if (!string.IsNullOrEmpty(arg.eating.remark))
			{
				content.AppendLine("备注：" + arg.eating.remark).AppendLine();
			}
			content.Append(p.SetFontBold(false)).Append(p.SetAlign()).AppendLine("欢迎您再次光临！").AppendLine("电话：" + Setting.Phone).AppendLine("餐厅地址：" + Setting.Address).AppendLine();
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
