/*
 * Tests Manager.Init start-up, authorization, POS connection retry, Stop, Exit and Reset against
 * the configured hosts. Each instance resets before and after its test, so every test starts
 * without a local database. States and their exceptions reach a queue through Messager. StartUntil
 * starts once and returns the first state in the set it is given, dropping any states before it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RalneLio.CE.Server;
using RalneLio.CE.Server.Business.Pos;
using RalneLio.CE.Server.Internet;
using Xunit;
using Init = RalneLio.CE.Server.Manager.Init;
using PosType = RalneLio.CE.Server.Setting.Pos.PosType;
using ProviderType = RalneLio.CE.Server.Setting.Pos.DbProviderType;

namespace RalneLio.CE.Tests
{
    /// <summary>
    /// Start-up, authorization, POS connection retry, settings and log out, through Manager.Init as
    /// the loading and authorize windows call it, against the stand-ins.
    /// </summary>
    public class StartupTests : IDisposable
    {
        const string NoServer = TestHosts.NoSqlServer;
        /// <summary>
        /// Authorization creates this local database and Reset removes it; the tests check for it
        /// on disk.
        /// </summary>
        static readonly string LocalDb = FileManager.Path("Data\\ce.db3");

        readonly BlockingCollection<KeyValuePair<Init.State, Exception>> states = new BlockingCollection<KeyValuePair<Init.State, Exception>>();

        public StartupTests()
        {
            TestHosts.Ensure();
            // Reset removes the local database, as the log-out test shows.
            Init.Reset();
        }

        public void Dispose()
        {
            // Exit comes first so that a start still running ends before Reset removes its
            // database.
            Init.Exit();
            Init.Reset();
        }

        void Messager(Init.State state, object arg, Exception e)
        {
            states.Add(new KeyValuePair<Init.State, Exception>(state, e));
            // Each ConnectFail report blocks the reporting thread for 200 ms, which spaces out the
            // repeated reports.
            if (state == Init.State.ConnectFail) Thread.Sleep(200);
        }

        Init.State StartUntil(params Init.State[] ends)
        {
            Init.Start(Messager);
            // Times out after the default 20 s if no state in ends arrives.
            return TestHosts.Wait(states, s => ends.Contains(s.Key)).Key;
        }

        [Fact]
        public void FirstRunAuthorizationCreatesTheLocalDatabaseAndTheNextStartSucceeds()
        {
            // With no local database, the start ends in NotConfig.
            Assert.Equal(Init.State.NotConfig, StartUntil(Init.State.NotConfig, Init.State.Succeed, Init.State.Fail));

            // A null result means authorization succeeded.
            Assert.Null(TestHosts.Authorize(PosType.None, default(ProviderType), null));
            Assert.True(File.Exists(LocalDb));

            Assert.Equal(Init.State.Succeed, StartUntil(Init.State.NotConfig, Init.State.Succeed, Init.State.Fail));
            // These values come from the account data served at login.
            Assert.Equal(1001, Setting.Id);
            Assert.Equal("示例餐厅", Setting.Name);
            Assert.Equal("示例路1号", Setting.Address);
            Assert.Equal("0571-88880000", Setting.Phone);
            Assert.Equal(TestHosts.StandIns.Node.Host, Setting.NodeHost);
            Assert.Equal(TestHosts.StandIns.Push.Host, Setting.PushHost);
            // The stored token must be one that the node issued.
            Assert.True(TestHosts.StandIns.Node.OnlineTokens.ContainsKey(Setting.OnlineToken));
        }

        [Fact]
        public void LoginFailuresGiveTheirErrorText()
        {
            TestHosts.Ensure();
            var wrong = CenterCaller.account.login("demo", "wrong");
            Assert.True(wrong.IsFail);
            Assert.Equal("账号或密码错误", wrong.Message);
            // A password is sent as typed, '&' included.
            Assert.True(CenterCaller.account.login("demo", "demo123&").IsFail);

            // An account without any admin restaurant: the authorize window offers none.
            var clerk = CenterCaller.account.login("clerk", "clerk123");
            Assert.False(clerk.IsFail);
            // The login succeeds, but none of its restaurants has role 0, the role that Authorize
            // picks.
            Assert.DoesNotContain(clerk.restaurants, r => r.role == 0);
        }

        [Fact]
        public void AuthorizationWithAnUnreachableSqlServerPosFailsAndLeavesNoLocalDatabase()
        {
            var connection = PosManager.Database.ConnectionCreate(ProviderType.System_Data_SqlClient, NoServer, "pos", "sa", "secret");
            Assert.Contains("User ID=sa", connection.ConnectionString);
            // A user name gives "User ID=" in the connection string, while an empty one gives
            // integrated security.
            Assert.Contains("Integrated Security=True", PosManager.Database.ConnectionCreate(ProviderType.System_Data_SqlClient, NoServer, "pos", "", null).ConnectionString);

            var e = TestHosts.Authorize(PosType.Hotspot, ProviderType.System_Data_SqlClient, connection);

            Assert.IsType<InvalidOperationException>(e);
            Assert.False(File.Exists(LocalDb));
        }

        [Fact]
        public void AuthorizationTheNodeRefusesGivesItsErrorAndLeavesNoLocalDatabase()
        {
            // Replacing al_token makes the node refuse, and its message comes back in a
            // CeException.
            var e = TestHosts.Authorize(PosType.None, default(ProviderType), null, "unknown");

            Assert.IsType<CeException>(e);
            Assert.Equal("登录凭证无效", e.Message);
            Assert.False(File.Exists(LocalDb));
            Assert.Equal(Init.State.NotConfig, StartUntil(Init.State.NotConfig, Init.State.Succeed, Init.State.Fail));
        }

        [Fact]
        public void PosConnectionFailuresAreReportedUntilStopAndNoSucceedFollows()
        {
            TestHosts.AuthorizeAndStart();
            Init.Exit();
            // Stop returns false once Exit has ended the start.
            Assert.False(Init.Stop());
            // Stores a Hotspot POS with a 2 s connect timeout on an address where nothing listens.
            TestHosts.ConfigureUnreachablePos();

            Assert.Equal(Init.State.ConnectFail, StartUntil(Init.State.ConnectFail, Init.State.Succeed, Init.State.Fail));
            // Every ConnectFail carries the exception that caused it.
            Assert.NotNull(TestHosts.Wait(states, s => s.Key == Init.State.ConnectFail).Value);
            // Stop returns true while the connection is being retried.
            Assert.True(Init.Stop());

            // After 3 s, no state left in the queue may be Succeed.
            Thread.Sleep(3000);
            while (states.Count > 0) Assert.NotEqual(Init.State.Succeed, states.Take().Key);
            // The start has ended, so the authorize window may start again.
            Assert.Equal(Init.State.ConnectFail, StartUntil(Init.State.ConnectFail, Init.State.Succeed, Init.State.Fail));
            // Stops the second start too, so its retries do not run into Dispose.
            Assert.True(Init.Stop());
        }

        [Fact]
        public void PrinterSettingIsStoredAndThePrinterServiceFollowsIt()
        {
            TestHosts.AuthorizeAndStart();
            var printer = TestHosts.StandIns.Printer;
            // The main window attaches to the printer service before any setting changes. A
            // printer an earlier test left is closed and its setting emptied, so this value starts it.
            Action<Server.Print.PrinterState> shown = state => { };
            PrinterManager.StateChange += shown;
            PrinterManager.Close();
            // Writes empty and then the host, because an update stores only what differs, so the
            // second write always changes the value.
            foreach (var host in new[] { string.Empty, printer.Host })
                Setting.Manager.Update(new Dictionary<string, Dictionary<string, string>>
                {
                    { string.Empty, new Dictionary<string, string> { { "Printer", host } } }
                });

            Setting.Manager.Load();
            Assert.Equal(printer.Host, Setting.Printer);
            // The printer service starts on the setting and prints on that printer.
            var marker = "设置测试 " + Guid.NewGuid();
            // Add throws NullReferenceException until the printer service has started on the new
            // setting, so it is retried.
            TestHosts.Until(() => { try { PrinterManager.Add(new Server.Print.PrintTaskTest(marker)); return true; } catch (NullReferenceException) { return false; } });
            TestHosts.Wait(printer.Slips, slip => slip == marker);
            PrinterManager.StateChange -= shown;
        }

        [Fact]
        public void AStartEndedByExitBeforeItRunsDoesNothing()
        {
            TestHosts.AuthorizeAndStart();
            Init.Exit();

            Init.Start(Messager);
            // Exit comes right after Start, before the queued start runs.
            Init.Exit();
            // The start's work item must end quietly: an exception there would end the process.
            Thread.Sleep(1000);
            while (states.Count > 0) states.Take();
            // The database is still there, so a new start reaches Succeed.
            Assert.Equal(Init.State.Succeed, StartUntil(Init.State.NotConfig, Init.State.Succeed, Init.State.Fail));
        }

        [Fact]
        public void LogOutRemovesTheLocalDatabaseAndTheNextStartNeedsAuthorization()
        {
            TestHosts.AuthorizeAndStart();

            // Reset is the log-out step: it removes the local database.
            Init.Reset();

            Assert.False(File.Exists(LocalDb));
            Assert.Equal(Init.State.NotConfig, StartUntil(Init.State.NotConfig, Init.State.Succeed, Init.State.Fail));
        }
    }
}
