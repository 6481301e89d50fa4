/*
 * Checks that Updater.Update runs only the steps of versions after the one stored in a Version
 * table, in order, and skips a step when its paired query returns a value. Each test gets a fresh
 * SQLite file at version 1, and Log() reads back which steps ran.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalneLio.CE.Database;
using RalneLio.CE.DataType;
using RalneLio.CE.Server.Business;
using RalneLio.CE.Server.Business.Core;
using Xunit;

namespace RalneLio.CE.Tests
{
    /// <summary>
    /// Updater.Update's rules on SQLite.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance gives each test its own database file.
        /// </summary>
        readonly string dbPath = Path.Combine(Path.GetTempPath(), "ce-updater-" + Guid.NewGuid().ToString("N") + ".db3");
        readonly CoreDB db;

        public UpdaterTests()
        {
            db = new CoreDB("Data Source=" + dbPath + ";");
            // Version starts at 1, so the test expects nothing from V1 in Log.
            db.Start().ExecuteNonQuery("CREATE TABLE Version(V INTEGER); INSERT INTO Version VALUES(1); CREATE TABLE Log(Step TEXT);");
        }

        public void Dispose()
        {
            db.Dispose();
            File.Delete(dbPath);
        }

        class Script : IUpdateScript
        {
            public int LatestVersion { get { return 3; } }
            /// <summary>
            /// The version is read from the table, so V3's UPDATE changes what a later Update call
            /// sees.
            /// </summary>
            public int GetCurrentVersion(BaseDb db) { return Convert.ToInt32(db.Start().ExecuteScalar("SELECT V FROM Version")); }

            public KeyValuePair<string, string>[] V1 { get { return new[] { TypeManager.KeyValue<string>(null, "INSERT INTO Log VALUES('v1');") }; } }
            public KeyValuePair<string, string>[] V2
            {
                get
                {
                    // The test expects steps with a null key or a query returning NULL to run, and
                    // the "SELECT 1" step to be skipped.
                    return new[]
                    {
                        TypeManager.KeyValue<string>(null, "INSERT INTO Log VALUES('v2-always');"),
                        TypeManager.KeyValue("SELECT 1", "INSERT INTO Log VALUES('v2-skipped');"),
                        TypeManager.KeyValue("SELECT NULL", "INSERT INTO Log VALUES('v2-checked');"),
                    };
                }
            }
            /// <summary>
            /// Setting Version to 3 here is what leaves a second Update with nothing to run.
            /// </summary>
            public KeyValuePair<string, string>[] V3 { get { return new[] { TypeManager.KeyValue<string>(null, "INSERT INTO Log VALUES('v3'); UPDATE Version SET V=3;") }; } }
        }

        List<string> Log()
        {
            var steps = new List<string>();
            // Ordering by rowid returns the steps in the order they were inserted.
            using (var reader = db.Start().ExecuteReader("SELECT Step FROM Log ORDER BY rowid"))
                while (reader.Read()) steps.Add(reader.GetString(0));
            return steps;
        }

        [Fact]
        public void RunsOnlyTheVersionsAfterTheCurrentOneInOrderAndHonoursCheckQueries()
        {
            Updater.Update(new Script(), db);

            Assert.Equal(new[] { "v2-always", "v2-checked", "v3" }, Log());

            // Starting from version 3, this run should add no rows.
            Updater.Update(new Script(), db);
            Assert.Equal(3, Log().Count);
        }
    }
}
