/*
 * Tests the library's tools against real resources: an SQL Server connection check on a loopback
 * port where nothing listens, log files under the program's log folder, and symmetric and RSA
 * encryption with MD5. It also covers column padding of mixed Chinese and Latin text, a cellphone
 * check, XML files in the temp folder, and MethodManager's guarded calls. The logging test reads
 * back the day files the log writes, so it depends on the system date and on the folder
 * FileManager.Path resolves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalneLio.CE.OS;
using Xunit;

namespace RalneLio.CE.Tests.Library
{
    /// <summary>
    /// Logging and its log database check, encryption, text padding, files and safe calls.
    /// </summary>
    public class ToolTests
    {
        [Fact]
        public void TestConnectReportsAFailureForASqlServerWhereNothingListens()
        {
            Assert.False(string.IsNullOrEmpty(SqlDbHelper.TestConnect("Data Source=127.0.0.1,1;Initial Catalog=log;User ID=sa;Password=secret", 2)));
            // A malformed string is reported with its own reason, not as a timeout.
            var malformed = SqlDbHelper.TestConnect("Data Source", 2);
            Assert.False(string.IsNullOrEmpty(malformed));
            Assert.DoesNotContain("连接超时", malformed);
        }

        [Fact]
        public void LogHelperWritesEachLevelToTheLogFolderFileForThatLevelAndDay()
        {
            // A fresh 32-digit marker picks out this run's entries in day files shared with
            // earlier runs and other tests.
            var marker = Guid.NewGuid().ToString("N");
            LogHelper.Info("测试-信息", marker);
            LogHelper.Exception("测试-异常", new InvalidOperationException("出错了"), marker);
            LogHelper.Debug("测试-调试", marker);
            LogHelper.Warn("测试-警告", marker);
            LogHelper.Fatal("测试-致命", marker);

            foreach (var level in new[] { "Info", "Exception", "Debug", "Warn", "Fatal" })
            {
                // Each level writes its own file under log\, named by the level followed by
                // today's date as yyyyMMdd.
                var text = File.ReadAllText(FileManager.Path("log\\" + level + DateTime.Today.ToString("yyyyMMdd") + ".txt"));
                Assert.Contains(marker, text);
            }
            var exception = File.ReadAllText(FileManager.Path("log\\Exception" + DateTime.Today.ToString("yyyyMMdd") + ".txt"));
            // An exception entry puts the given text first and the exception's message in
            // parentheses.
            Assert.Contains("Message:" + marker + "(出错了)", exception);
            // Without a log database the start-up warning goes to the log folder too.
            Assert.Contains("未设置日志数据库", File.ReadAllText(FileManager.Path("log\\Warn" + DateTime.Today.ToString("yyyyMMdd") + ".txt")));
        }

        [Fact]
        public void EncryptionRoundTripsAndMd5()
        {
            const string text = "餐饮精灵 Server 2026";
            // Encrypting and then decrypting must return the text with the default key, with a
            // given key, and with each SymmetricAlgorithmType.
            Assert.Equal(text, EncryptManager.SymmetricDecrypt(EncryptManager.SymmetricEncrypt(text)));
            Assert.Equal(text, EncryptManager.SymmetricDecrypt(EncryptManager.SymmetricEncrypt(text, "key"), "key"));
            foreach (SymmetricAlgorithmType type in Enum.GetValues(typeof(SymmetricAlgorithmType)))
            {
                var cipher = EncryptManager.SymmetricEncrypt(text, "secret", type);
                // NotEqual makes sure the text was really transformed and not passed through
                // unchanged.
                Assert.NotEqual(text, cipher);
                // Decryption here takes the algorithm object built from the same type and key.
                Assert.Equal(text, EncryptManager.SymmetricDecrypt(cipher, EncryptManager.GetSymmetricAlgorithm(type, "secret")));
            }

            string publicKey, privateKey;
            // A new key pair is made on each run. The signature must verify for the signed text
            // and fail for a changed one.
            EncryptManager.RSAGetKey(out publicKey, out privateKey);
            Assert.Equal(text, EncryptManager.RSADecrypt(EncryptManager.RSAEncrypt(text, publicKey), privateKey));
            var sign = EncryptManager.RSACreateSign(text, privateKey);
            Assert.True(EncryptManager.RSAVerifySign(text, sign, publicKey));
            Assert.False(EncryptManager.RSAVerifySign(text + "!", sign, publicKey));

            // The expected value is the standard MD5 of "abc", written as 32 lowercase hex digits.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", EncryptManager.EncryptMD5("abc"));
        }

        [Fact]
        public void TextIsPaddedToColumnsCountingChineseAsTwo()
        {
            // PadLeft left-aligns, and each Chinese character counts as two columns. So "宫保鸡丁Ab"
            // is 4 × 2 + 2 = 10 columns and gets 2 spaces to reach 12.
            Assert.Equal("宫保鸡丁Ab  ", TextManager.PadLeft("宫保鸡丁Ab", 12));
            // Text that is too wide is cut to whole characters that fit. 宫保 is 4 columns, and a
            // third character would make 6 > 5, so one space fills the fifth column. At width 4
            // nothing is added, and null gives all spaces.
            Assert.Equal("宫保 ", TextManager.PadLeft("宫保鸡丁", 5));
            Assert.Equal("宫保", TextManager.PadLeft("宫保鸡丁", 4));
            Assert.Equal("     ", TextManager.PadLeft(null, 5));
            // PadRight right-aligns: "2份" is 1 + 2 = 3 columns, so 2 spaces go in front. Text that
            // is cut keeps its start.
            Assert.Equal("  2份", TextManager.PadRight("2份", 5));
            Assert.Equal(" 宫保", TextManager.PadRight("宫保鸡丁", 5));
            // Pad centres the text: "可乐" is 4 columns, and of the 3 left over, one goes before and
            // two after.
            Assert.Equal(" 可乐  ", TextManager.Pad("可乐", 7));

            // Eleven digits starting with 13 or 17 pass; a 12 prefix or only ten digits fail.
            Assert.True(TextManager.CheckCellphone("13800000000"));
            Assert.True(TextManager.CheckCellphone("17712345678"));
            Assert.False(TextManager.CheckCellphone("12800000000"));
            Assert.False(TextManager.CheckCellphone("1380000000"));
        }

        /// <summary>
        /// XmlSerializer needs a public type with a public parameterless constructor, so this
        /// nested class is public.
        /// </summary>
        public class Printer
        {
            public string Host { get; set; }
            public List<string> Slips { get; set; }
        }

        [Fact]
        public void XmlFilesRoundTripAndMissingFilesGiveNull()
        {
            // A unique temp name keeps runs from sharing a file, and finally deletes it.
            var path = Path.Combine(Path.GetTempPath(), "ce-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                FileManager.XmlSerializerTo(path, new Printer { Host = "127.0.0.1:9100", Slips = new List<string> { "外卖单" } });
                Printer read;
                // Another reader may hold the file open for reading.
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    read = FileManager.XmlSerializerBy<Printer>(path);
                Assert.Equal("127.0.0.1:9100", read.Host);
                Assert.Equal(new[] { "外卖单" }, read.Slips);
            }
            finally { File.Delete(path); }

            // Once the file is deleted, reading it gives null rather than an exception. The plain
            // text read and the existence check behave the same way for a missing file.
            Assert.Null(FileManager.XmlSerializerBy<Printer>(path));
            Assert.Null(FileManager.BaseReadText("no-such-file.txt"));
            Assert.False(FileManager.BaseExist("no-such-file.txt"));
        }

        [Fact]
        public void MethodManagerSwallowsThrowingHandlersAndReturnsTheDefaultGiven()
        {
            Func<int, int> fails = x => { throw new InvalidOperationException(); };
            // A throwing delegate gives the default that was passed, or default(int), 0, when none
            // is passed. A working delegate gives its result, 1 + 1 = 2.
            Assert.Equal(-1, MethodManager.Func(fails, 1, -1));
            Assert.Equal(0, MethodManager.Func(fails, 1));
            Assert.Equal(2, MethodManager.Func(x => x + 1, 1, -1));
            // A null delegate gives the default, 7.
            Assert.Equal(7, MethodManager.Func<int>(null, 7));
            // Action must swallow the exception; the test would fail if it escaped.
            MethodManager.Action<int>(x => { throw new InvalidOperationException(); }, 1);
            var called = false;
            MethodManager.Action(() => called = true);
            Assert.True(called);
        }
    }
}
