/*
 * Tests Setting.Manager save, load and update against a new copy of the template database. The
 * constructor makes the copy and points CoreDB at it, and Dispose deletes it. xunit creates a new
 * instance for each fact, so each test has its own file. Setting holds the values the tests read,
 * so they call Load before reading or after writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using RalneLio.CE.Server;
using RalneLio.CE.Server.Business.Core;
using Xunit;

namespace RalneLio.CE.Tests
{
    /// <summary>
    /// Settings on a copy of the template database, through Setting.Manager as the program uses it.
    /// </summary>
    public class SettingTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps each test instance's copy separate.
        /// </summary>
        readonly string dbPath = Path.Combine(Path.GetTempPath(), "ce-setting-" + Guid.NewGuid().ToString("N") + ".db3");

        public SettingTests()
        {
            File.Copy(FileManager.Path("Store\\ce.sourcedb3"), dbPath);
            CoreDB.ConnectionSet(dbPath);
        }

        public void Dispose()
        {
            File.Delete(dbPath);
        }

        /// <summary>
        /// Builds one group from alternating key and value pairs: Group("", "A", "1", "B", "2")
        /// gives {"": {A: "1", B: "2"}}. An odd count throws on the missing value, and a repeated
        /// key throws from Dictionary.Add.
        /// </summary>
        static Dictionary<string, Dictionary<string, string>> Group(string group, params string[] keysValues)
        {
            var values = new Dictionary<string, string>();
            for (int i = 0; i < keysValues.Length; i += 2) values.Add(keysValues[i], keysValues[i + 1]);
            return new Dictionary<string, Dictionary<string, string>> { { group, values } };
        }

        [Fact]
        public void SaveThenLoadGivesTheSavedValues()
        {
            // Id, name and both hosts come from the restaurant; the token, phone, address and
            // summary come from the authorize result.
            var restaurant = new Server.Internet.CenterCaller.account.login_result.Restaurant { id = 42, name = "老街饭馆", host = "127.0.0.1:18081", push = "127.0.0.1:18085" };
            var authorize = new Server.Internet.NodeCaller.restaurant.pos.authorizeResult { onlineToken = "token-1", phone = "13800000000", address = "一号街", summary = "小店" };

            Setting.Manager.Save(Setting.Pos.PosType.ShiChuan, Setting.Pos.DbProviderType.System_Data_SqlClient, "Data Source=.;", null, restaurant, authorize);
            Setting.Manager.Load();

            Assert.Equal(42, Setting.Id);
            Assert.Equal("老街饭馆", Setting.Name);
            Assert.Equal("一号街", Setting.Address);
            Assert.Equal("13800000000", Setting.Phone);
            Assert.Equal("token-1", Setting.OnlineToken);
            Assert.Equal("127.0.0.1:18081", Setting.NodeHost);
            Assert.Equal("127.0.0.1:18085", Setting.PushHost);
            Assert.Equal(Setting.Pos.PosType.ShiChuan, Setting.Pos.Type);
            Assert.Equal(Setting.Pos.DbProviderType.System_Data_SqlClient, Setting.Pos.Provider);
            Assert.Equal("Data Source=.;", Setting.Pos.Connection);
        }

        [Fact]
        public void UpdateStoresOnlyWhatDiffersAndRaisesUpdatedEvent()
        {
            // Loads first, so Setting.Id holds the stored value and the "Id" pair below matches
            // it.
            Setting.Manager.Load();
            var summary = "简介 " + Guid.NewGuid();
            Dictionary<string, Dictionary<string, string>> raised = null;
            var done = new ManualResetEventSlim();
            // The event may be raised on another thread, so the test waits on a
            // ManualResetEventSlim for up to 5 s.
            Action<Dictionary<string, Dictionary<string, string>>> handler = x => { raised = x; done.Set(); };
            Setting.UpdatedEvent += handler;
            try
            {
                // Summary differs, Id equals the current value and NoSuchKey is unknown, so only
                // Summary is expected in the raised keys.
                Setting.Manager.Update(Group(string.Empty, "Summary", summary, "Id", Setting.Id.ToString(), "NoSuchKey", "x"));
                Assert.True(done.Wait(5000));
            }
            finally { Setting.UpdatedEvent -= handler; }

            Assert.Equal(new[] { "Summary" }, raised[string.Empty].Keys);
            Assert.Equal(summary, Setting.Summary);
            // Reloading shows the value was stored, not only changed in memory.
            Setting.Manager.Load();
            Assert.Equal(summary, Setting.Summary);
        }

        [Fact]
        public void UpdateRefusesAValueOfTheWrongType()
        {
            Setting.Manager.Load();
            var before = Setting.Pos.Type;

            // A name that is not a PosType and a null Id both throw InvalidCastException. The
            // reload below shows that Pos.Type kept its value.
            Assert.Throws<InvalidCastException>(() => Setting.Manager.Update(Group("Pos", "Type", "not-a-pos")));
            Assert.Throws<InvalidCastException>(() => Setting.Manager.Update(Group(string.Empty, "Id", null)));

            Setting.Manager.Load();
            Assert.Equal(before, Setting.Pos.Type);
        }

        [Fact]
        public void AReaderLeftOpenIsClosedByTheNextQuery()
        {
            using (var db = new CoreDB())
            {
                // The first reader is left open on purpose. The second query on the same CoreDB
                // closes it.
                var first = db.ExecuteReader("SELECT Setting_Key FROM Setting");
                Assert.True(first.Read());
                var second = db.ExecuteReader("SELECT COUNT(*) FROM Setting");
                Assert.True(first.IsClosed);
                Assert.True(second.Read());
            }
        }
    }
}
