/*
 * Tests three separate rules. The first is how AnalyzeThisRecoveryInfo splits RecoveryInformation
 * into RecoveryInfoList. The second is what InputChecker accepts as numbers, names, mail addresses
 * and IP addresses. The third is how Log, configured from a log.conf written into a temp folder,
 * filters by level, rotates files and releases its named mutex when a write fails.
 */
using System.IO;
using System.Threading;
using ElneBex;
using Xunit;
using ZennoTo.MonitoringManager.Actions;
using ZennoTo.MonitoringManager.Works;

namespace ZennoTo.MonitoringManager.Tests
{
    /// <summary>
    /// The recovery argument parse, the input rules of the setting screens, and the log.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// A backslash keeps the following pipe as text. Empty fields between two pipes are kept,
        /// but a trailing pipe adds no empty entry.
        /// </summary>
        [Theory]
        [InlineData(@"a|b|c", new[] { "a", "b", "c" })]
        [InlineData(@"a\|b|c", new[] { "a|b", "c" })]
        [InlineData(@"a||b", new[] { "a", "", "b" })]
        [InlineData(@"a|", new[] { "a" })]
        [InlineData(@"a\|", new[] { "a|" })]
        public void RecoveryInformation_SplitsOnUnescapedPipes(string information, string[] expected)
        {
            MMActionPing action = new MMActionPing { RecoveryInformation = information };
            action.AnalyzeThisRecoveryInfo();
            Assert.Equal(expected, action.RecoveryInfoList.ToArray());
        }

        [Fact]
        public void RecoveryInformation_EmptyKeepsTheEarlierList()
        {
            MMActionPing action = new MMActionPing { RecoveryInformation = "x|y" };
            action.AnalyzeThisRecoveryInfo();
            action.RecoveryInformation = string.Empty;
            // An empty RecoveryInformation leaves the earlier list unchanged instead of clearing
            // it.
            action.AnalyzeThisRecoveryInfo();
            Assert.Equal(new object[] { "x", "y" }, action.RecoveryInfoList.ToArray());
        }

        [Fact]
        public void InputChecker_Rules()
        {
            InputChecker checker = new InputChecker();
            // With the second argument true an empty string passes, and with false it fails.
            Assert.True(checker.CheckNumeric("", true));
            Assert.False(checker.CheckNumeric("", false));
            // Surrounding spaces and a minus sign are accepted. 2147483648, one above
            // Int32.MaxValue, is rejected.
            Assert.True(checker.CheckNumeric(" -12 ", false));
            Assert.False(checker.CheckNumeric("2147483648", false));

            Assert.True(checker.CheckServerName("web01", false));
            // An underscore is rejected in server names but accepted in file names, and a slash is
            // rejected in both.
            Assert.False(checker.CheckServerName("web_01", false));
            Assert.False(checker.CheckServerName("web/01", false));
            Assert.True(checker.CheckFileName("my_tool.exe", false));
            Assert.False(checker.CheckFileName("bin/my_tool.exe", false));

            Assert.True(checker.CheckMailAddress("a@b", false));
            Assert.False(checker.CheckMailAddress("a@", false));
            Assert.False(checker.CheckMailAddress("@b", false));

            // Both IPv4 and IPv6 literals pass, but a host name does not.
            Assert.True(checker.CheckIPAddress("127.0.0.1", false));
            Assert.True(checker.CheckIPAddress("::1", false));
            Assert.False(checker.CheckIPAddress("localhost", false));
        }

        /// <summary>
        /// The log writes files named from the base name "test" into the temp folder, starting with
        /// test_0001.log. The log's name includes the folder name, and the mutex test uses that
        /// same name as the mutex name.
        /// </summary>
        private static Log NewLog(TempFolder folder, string settings)
        {
            string config = folder.Write("log.conf", string.Format(
                "<configuration><log><directory>{0}</directory><fileBasedName>test</fileBasedName>{1}</log></configuration>", folder.Path, settings));
            Log log = new Log("mmtest_log_" + Path.GetFileName(folder.Path));
            Assert.True(log.ReadConfig(config));
            return log;
        }

        [Fact]
        public void Log_WritesOnlyLevelsUpToTheConfiguredOne()
        {
            using (TempFolder folder = new TempFolder())
            {
                // Level 2 keeps ALWAYS and ERROR entries and drops INFO. A third argument is
                // appended to the message in parentheses.
                Log log = NewLog(folder, "<level>2</level>");
                log.Write(LogLevel.ALWAYS, "always", "RulesTests::Log");
                log.Write(LogLevel.ERROR, "error");
                log.Write(LogLevel.INFO, "info", "RulesTests::Log");

                string text = File.ReadAllText(Path.Combine(folder.Path, "test_0001.log"));
                Assert.Contains("always (RulesTests::Log)", text);
                Assert.Contains("error", text);
                Assert.DoesNotContain("info", text);
            }
        }

        [Fact]
        public void Log_ReleasesItsMutex_WhenTheFileCannotBeWritten()
        {
            using (TempFolder folder = new TempFolder())
            {
                Log log = NewLog(folder, string.Empty);
                // A folder holds the log file's name, so opening the file throws.
                Directory.CreateDirectory(Path.Combine(folder.Path, "test_0001.log"));
                // The mutex name matches the name given to this log in NewLog.
                string mutexName = "mmtest_log_" + Path.GetFileName(folder.Path);

                log.Write(LogLevel.ALWAYS, "lost");
                Assert.True(IsFreeForAnotherThread(mutexName));
                log.Write(LogLevel.ALWAYS, "lost", "RulesTests::Log");
                Assert.True(IsFreeForAnotherThread(mutexName));
            }
        }

        /// <summary>
        /// The check runs on another thread because a mutex belongs to a thread. On the writing
        /// thread WaitOne would succeed even while the mutex is held, since the owner can acquire
        /// it again.
        /// </summary>
        private static bool IsFreeForAnotherThread(string mutexName)
        {
            bool free = false;
            Thread other = new Thread(() =>
            {
                using (Mutex mutex = new Mutex(false, mutexName))
                {
                    // WaitOne(0) tries without waiting, so a mutex still held makes free false.
                    // The mutex is released at once when acquired.
                    free = mutex.WaitOne(0);
                    if (free) mutex.ReleaseMutex();
                }
            });
            other.Start();
            other.Join();
            return free;
        }

        [Fact]
        public void Log_RotatesAtMaxFileSize_AndDropsTheOldest()
        {
            using (TempFolder folder = new TempFolder())
            {
                // A maximum size of 10 is small enough that each write rotates. The newest entry
                // lands in test_0001.log and the one before it moves to test_0002.log. With at
                // most two files the oldest is dropped, so no test_0003.log exists.
                Log log = NewLog(folder, "<maxFileSize>10</maxFileSize><maxNumberOfFiles>2</maxNumberOfFiles>");
                log.Write(LogLevel.ALWAYS, "first");
                log.Write(LogLevel.ALWAYS, "second");
                log.Write(LogLevel.ALWAYS, "third");

                Assert.Contains("third", File.ReadAllText(Path.Combine(folder.Path, "test_0001.log")));
                Assert.Contains("second", File.ReadAllText(Path.Combine(folder.Path, "test_0002.log")));
                Assert.False(File.Exists(Path.Combine(folder.Path, "test_0003.log")));
                Assert.DoesNotContain("first", File.ReadAllText(Path.Combine(folder.Path, "test_0002.log")));
            }
        }
    }
}
