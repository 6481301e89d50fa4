/*
 * Runs a two-step authorization dialog. In the account step, a thread-pool thread logs in, keeps
 * only restaurants whose role is 0, fills RestaurantComboBox and swaps GridAccount for
 * GridDatabase. In the database step, the window builds an optional SQL Server connection and
 * hands it, the login result and the chosen restaurant to Manager.Init.Authorize. account_login is
 * the state the two steps share, so SubmitButton_Click relies on AuthorizeButton_Click having
 * succeeded first. Work done off the UI thread reaches controls through Invoke, and LoadingControl
 * covers the window while it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Data.SqlClient;
using System.Windows.Input;

using RalneLio.CE.Server.Business.Pos;
using SqlManager = RalneLio.CE.Server.Business.Pos.PosManager.Database;

using CenterCaller = RalneLio.CE.Server.Internet.CenterCaller;
using CePos = RalneLio.CE.Server.Setting.Pos;
using System.Data.Common;
using RalneLio.CE.Server.Internet;
using System.Windows.Controls.Primitives;

namespace RalneLio.CE.Server.UI.WPF
{
    /// <summary>
    /// AuthorizeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AuthorizeWindow : Window
    {
        #region Fields

        /// <summary>
        /// 登录成功返回的数据(2012-04-05 使用反射的方式目前还没想到好的办法)
        /// </summary>
        public Internet.CenterCaller.account.login_result account_login;

        /// <summary>
        /// 授权成功后返回的数据
        /// </summary>
        public Result.Api.Center.r_wx_authorize wx_authorize;

        /// <summary>
        /// 微信端配置界面中需要的信息
        /// </summary>
        public Result.Api.City.r_restaurant_info restaurant_info;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizeWindow"/> class.
        /// </summary>
        public AuthorizeWindow()
        {
            InitializeComponent();

            this.Height = 340;
            this.Width = 500;

            // Both steps share the same spot in the window: their margins are zeroed so they
            // overlap, and only the account grid is visible at first.
            GridAccount.Margin = GridDatabase.Margin = new Thickness();
            GridDatabase.Visibility = System.Windows.Visibility.Hidden;

            VerifyModeComboBox.SelectionChanged += (sender, y) =>
            {
                // Index 1 is the SQL Server login mode; only then can a user name and password be
                // typed, and SubmitButton_Click requires the user name in that mode.
                UserTextBox.IsEnabled = UserPasswordBox.IsEnabled = (sender as System.Windows.Controls.ComboBox).SelectedIndex == 1;
            };

            AccountTextBox.Focus();
        }


        #endregion

        #region Functions

        void DatabaseInitialise(object o)
        {
            try
            {
                // Dispatcher.Invoke lets this run from a worker thread; setting DialogResult to
                // true ends a window shown with ShowDialog.
                this.Dispatcher.Invoke(new Action(() => { this.DialogResult = true; this.Close(); }));
            }
            catch (Exception exce)
            {
                // On failure the submit button is enabled again so the user can retry.
                this.Dispatcher.Invoke(new Action(() => { this.SubmitButton.IsEnabled = true; }));
                exce.Show();
            }
        }

        void TestConnect()
        {
            var instances = SqlDbHelper.LocalSqlServerInstances;

            // Written by the connecting thread and read only after resetEvent has been signalled,
            // so the value seen here is the one set in the catch.
            Exception connectE = null;//当连接异常时取到异常信息
            var resetEvent = new AutoResetEvent(false);

            // Connects to the default local instance with Windows authentication and a 2-second
            // connection timeout; the wait below allows 2300 ms, a margin over the driver's own
            // timeout.
            var connect = new System.Data.SqlClient.SqlConnection("Data Source=localhost;Integrated Security=True;Connection Timeout=2;");
            var threadConnect = new Thread((o) =>
            {
                try { connect.Open(); }
                catch (Exception ex)
                {
                    connect.Dispose();
                    connectE = ex;
                }
                finally { resetEvent.Set(); }
            });
            threadConnect.IsBackground = true;
            threadConnect.Start();

            // If the thread has not signalled within 2300 ms the open counts as timed out; the
            // thread is aborted from the thread pool with any error ignored, so this method
            // returns at once.
            if (!resetEvent.WaitOne(2300))
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(x => { try { (x as Thread).Abort(); } catch { } }), threadConnect);

                MessageBox.Show("对不起，连接失败\r\n原因：连接超时，请确认服务器地址和端口(如果服务器修改了默认端口)是否正确。");
                return;
            }
            if (connectE != null)
            {
                MessageBox.Show("对不起，连接失败\r\n原因：" + connectE.Message);
                return;
            }

            Dictionary<string, string> dic = new Dictionary<string, string>();//key:name,value:filename

            // Only reached with an open connection; the using blocks dispose it once the names are
            // read.
            using (connect)
            using (var command = connect.CreateCommand())
            {
                // Lists user databases as name and file path, leaving out the four system
                // databases.
                command.CommandText = "SELECT [name],[filename] FROM sysdatabases WHERE [name] NOT IN ('master','tempdb','model','msdb')";
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        dic.Add(reader[0].ToString(), reader[1].ToString());
                    }
            }
            foreach (var item in dic)
            {

            }
        }

        #endregion

        #region Event Handlers

        //2012-07-02 优化流程
        private void AuthorizeButton_Click(object sender, RoutedEventArgs e)
        {
            LoadingControl.Begin("正在获得授权信息...");
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    // A failing reset is ignored so the login still runs.
                    RalneLio.CE.Server.Internet.InternetManager.Config.Reset();//2012-07-14 清空当前配置信息，防止授权失败后再次初始化时使用上一次缓存数据！
                }
                catch { }

                try
                {
                    // The credentials were read from the controls on the UI thread when the work
                    // was queued, because this pool thread must not touch the boxes; both are
                    // trimmed.
                    var args = o as string[];

                    account_login = CenterCaller.account.login(args[0], args[1]);
                    // A failed login, an empty restaurant list and no restaurant with role 0 each
                    // throw a CeException, so the catch shows the reason and the window stays on
                    // the account step.
                    if (account_login.IsFail) throw new CeException(account_login);

                    if (account_login.restaurants.Count == 0)
                        throw new CeException(RCode.R200, "对不起，您尚无任何餐厅的管理权限！");

                    var rests = new List<KeyValuePair<long, string>>();

                    foreach (var item in account_login.restaurants)
                        if (item.role == 0)
                            rests.Add(new KeyValuePair<long, string>(item.id, item.name));//2012-08-14 只有指定了餐厅才可以选择授权 

                    if (rests.Count == 0)
                        throw new CeException(RCode.R008, "您没有拥有管理员权限的餐厅,只有管理员才能对餐厅授权!");//2012-11-06 管理员才可以授权

                    // Begin may be called from this pool thread because LoadingControl runs it
                    // through InvokeCheck.
                    LoadingControl.Begin("正在检查运行环境...");//2012-04-18 之前这里没有环境检查就有操作会出错

                    // Switching to the database step happens on the UI thread; this.Invoke waits
                    // for it to finish, so the finally below ends the overlay afterwards.
                    this.Invoke(() =>
                    {
                        RestaurantComboBox.Items.Clear();
                        RestaurantComboBox.DisplayMemberPath = "Value";
                        // SelectedValue therefore yields the restaurant id as a long, which
                        // SubmitButton_Click casts back.
                        RestaurantComboBox.SelectedValuePath = "Key";
                        RestaurantComboBox.ItemsSource = rests;

                        // With exactly one manageable restaurant it is preselected; with several,
                        // SelectedValue stays null until the user picks one.
                        if (rests.Count == 1)
                            RestaurantComboBox.SelectedItem = RestaurantComboBox.Items[0]; //2012-08-06 直接选择唯一可授权的餐厅 

                        this.GridAccount.Visibility = System.Windows.Visibility.Hidden;
                        this.GridDatabase.Visibility = System.Windows.Visibility.Visible;

                        RestaurantComboBox.Focus();
                    });
                }
                catch (Exception exce)
                {
                    exce.Show("对不起,授权失败!", this);
                }
                finally
                {
                    // Runs on success and failure alike.
                    LoadingControl.End();
                }
            }, new string[] { AccountTextBox.Text.Trim(), AccountPasswordBox.Password.Trim() });
        }

        //2012-12-26 点击重新登陆的时候可能未经过授权
        private void SubmitButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var rest_id = RestaurantComboBox.SelectedValue;
                if (rest_id == null)
                {
                    System.Windows.MessageBox.Show("您拥有多家餐厅的管理权,所以请选择将要授权的餐厅!");
                    RestaurantComboBox.Focus();
                    return;
                }

                // The id comes from a list built from account_login.restaurants, so a match is
                // expected; otherwise First throws and the outer catch shows it.
                var restaurant = account_login.restaurants.First(a => a.id == (long)rest_id);

                //所有功能都需要连接到拥有账号的班长中心!
                NodeCaller.HttpHost = restaurant.host;

                // The Tag of the chosen item is the POS type's number: 0 means no POS connection,
                // every other item is a POS on SQL Server.
                var dbType = (CePos.PosType)int.Parse((PosComboBox.SelectedItem as ComboBoxItem).Tag.ToString());
                // For dbType 0 the provider keeps its default and dbConnection stays null, so no
                // POS database is passed to Authorize.
                var dbSqlProvider = default(CePos.DbProviderType);
                DbConnection dbConnection = null;

                if (dbType != 0)
                {
                    // Windows authentication needs no user name; only the SQL Server mode checks
                    // for one before a connection is built.
                    if (VerifyModeComboBox.SelectedIndex == 1 && UserTextBox.Text.Trim() == string.Empty)
                    {
                        MessageBox.Show("使用SqlServer身份验证时必需提供用户名");
                        return;
                    }

                    dbSqlProvider = CePos.DbProviderType.System_Data_SqlClient;
                    // The password is passed untrimmed, unlike the server, database and user
                    // texts.
                    dbConnection = SqlManager.ConnectionCreate(dbSqlProvider,
                            ServerComboBox.Text.Trim(), DatabaseTextBox.Text.Trim(), UserTextBox.Text.Trim(), UserPasswordBox.Password);
                }

                // The button stays disabled until Authorize reports a failure, so a second submit
                // cannot start while one is running.
                SubmitButton.IsEnabled = false;
                LoadingControl.Begin("正在收集授权数据...");

                // LoadingControl.Begin is handed over as a callback, and the last lambda receives
                // null on success or the exception on failure.
                RalneLio.CE.Server.Manager.Init.Authorize(dbType, dbSqlProvider, dbConnection, account_login, restaurant,
                    LoadingControl.Begin, exce =>
                    {
                        // The completion is marshalled to the window's thread before it closes the
                        // dialog or re-enables the button.
                        this.Invoke(() =>
                        {
                            if (exce == null)
                            {
                                this.DialogResult = true;
                                this.Close();
                            }
                            else
                            {
                                exce.Show("对不起,配置环境失败!", this);

                                SubmitButton.IsEnabled = true;
                                LoadingControl.End();
                            }
                        });
                    });
            }
            catch (Exception exce)
            {
                // Covers only errors raised before or during the call to Authorize, such as no
                // item chosen in PosComboBox; later errors arrive through the callback above.
                exce.Show("对不起,授权失败!");
            }
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //用t-sql取得数据库连接字符串
        public string GetConnectionBySqlServer(string server, string database, bool useAdmini, string user, string password)
        {
            // An empty server or the literal 本机 maps to Data Source=. , the local default
            // instance.
            server = server == "本机" || server == string.Empty ? "Data Source=.;" : "Data Source=" + server + ";";//这里在配置环境方法中判断若未取到连接便出错!

            if (database == string.Empty)
                throw new ApplicationException("请输入餐饮软件的数据库名称");

            database = "Initial Catalog=" + database + ";";

            // Example: ("db1", "Pos", false, "u", "p") gives Data Source=db1;Initial
            // Catalog=Pos;User ID=u;Password=p; with useAdmini true, the result is Data
            // Source=db1;Initial Catalog=Pos;Integrated Security=True; and user and password are
            // ignored.
            if (useAdmini)
                return server + database + "Integrated Security=True;";

            // Only the user name is required for SQL Server login; an empty password is accepted.
            if (string.IsNullOrEmpty(user))
                throw new ApplicationException("请输入数据库服务器的用户名");

            return server + database + "User ID=" + user + ";Password=" + password + ";";
        }

        #endregion

        private void AccountPasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the account password box starts the login as if the button were clicked.
            if (e.Key == Key.Return) AuthorizeButton_Click(sender, e);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter elsewhere moves focus to the next control, like Tab, and is marked
                // handled.
                if (e.Key == Key.Return)
                {
                    var fe = Keyboard.FocusedElement as UIElement;
                    if (fe != null) fe.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    e.Handled = true;
                }
            }
            catch { }
        }

    }
}
