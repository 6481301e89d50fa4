/*
 * Edits the network printer address: the window starts with Setting.Printer, accepts only a
 * host:port value, and closes only after Setting.Manager.Update stores it; a failed save reports
 * the error and keeps the window open.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace RalneLio.CE.Server.UI.WPF
{
    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
            PrinterTextBox.Text = Setting.Printer;
            PrinterTextBox.Focus();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var printer = PrinterTextBox.Text.Trim();
            var s = printer.Split(':');
            ushort port;
            if (s.Length != 2 || s[0].Length == 0 || !ushort.TryParse(s[1], out port))
            {
                MessageBox.Show(this, "网络打印机的格式为 主机:端口，如 192.168.1.100:9100");
                PrinterTextBox.Focus();
                return;
            }
            try
            {
                Setting.Manager.Update(new Dictionary<string, Dictionary<string, string>>
                {
                    { string.Empty, new Dictionary<string, string> { { "Printer", printer } } }
                });
                this.Close();
            }
            catch (Exception exce)
            {
                exce.Show("保存设置失败!", this);
            }
        }
    }
}
