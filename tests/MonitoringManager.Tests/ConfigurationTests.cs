/*
 * Tests that server and notifier settings survive a trip through files in a throwaway folder. Each
 * test points an MMServerConfiguration or MMNotifierConfiguration at a TempFolder, writes settings
 * or plants a file, then calls ReadSettings on a fresh or the same object and compares the values.
 * The server tests also fix how the in-memory server list relates to the saved file. WriteSettings
 * saves the list, ReadSettings replaces it with what the file holds, and a malformed file makes
 * ReadSettings throw. The notifier tests check that the password stays encrypted on disk and that
 * out-of-range numbers fall back to fixed values.
 */
using System.IO;
using System.Linq;
using ElneBex;
using Xunit;
using ZennoTo.BaseComponents;
using ZennoTo.Interop;
using ZennoTo.MonitoringManager.Actions;
using ZennoTo.MonitoringManager.Configuration;

namespace ZennoTo.MonitoringManager.Tests
{
    /// <summary>
    /// The server settings file that Apply writes and Cancel reads back, and notifier.config.
    /// </summary>
    public class ConfigurationTests
    {
        /// <summary>
        /// One log is shared by every test. It is a non-readonly static field because both
        /// configuration constructors take it by ref, and C# does not let a readonly field be
        /// passed by ref outside a static constructor.
        /// </summary>
        private static Log s_log = new Log("mmtest_configuration");

        /// <summary>
        /// FolderPath is set before any read or write, so each test touches only files inside its
        /// own folder.
        /// </summary>
        private static MMServerConfiguration NewServerConfiguration(string folder)
        {
            MMServerConfiguration configuration = new MMServerConfiguration(ref s_log);
            configuration.FolderPath = folder;
            return configuration;
        }

        [Fact]
        public void ServerSettings_WrittenAndReadBack_KeepWatchdogServersAndEveryActionType()
        {
            using (TempFolder folder = new TempFolder())
            {
                MMServerConfiguration written = NewServerConfiguration(folder.Path);
                written.WatchdogService.Name = "watchdog";
                written.WatchdogService.IPAddress = "::1";
                written.WatchdogService.IPAddressType = 1;
                written.WatchdogService.PollingInterval = 5000;
                written.WatchdogService.Port = 50100;
                // Off is chosen because an empty folder reads back as On (see the second test). A
                // round trip that yields Off therefore proves the value came from the file and not
                // from a default.
                written.WatchdogService.Control = (int)MMWatchdogService.WatchdogControl.Off;

                // Between them the two servers carry one action of each tested type. No ActionID
                // is set here, yet the read-back web list has IDs 1, 2, 3 in list order.
                MMTargetServer web = new MMTargetServer { ServerID = 3, Name = "web01", IPAddress = "127.0.0.1", Port = 50002, Type = TargetServerType.Web, RebootWaitingTime = 60000 };
                web.ActionList.Add(new MMActionPing { Name = "ping1", RecoveryType = RecoveryType.Reboot, Recovery = "Reboot" });
                // RecoveryInformation is pipe-separated, and a backslash before a pipe keeps that
                // pipe as text. The value therefore reads back as two entries: the service name
                // and "a|b".
                web.ActionList.Add(new MMActionWeb { Name = "web1", URL = "http://localhost/", RecoveryType = RecoveryType.ServiceRestart, Recovery = "ServiceRestart", RecoveryInformation = @"W3SVC|a\|b" });
                web.ActionList.Add(new MMActionPort { Name = "port1", PortNumber = 8080 });
                MMTargetServer db = new MMTargetServer { ServerID = 7, Name = "db01", Type = TargetServerType.Database, OSType = TargetServerOSType.Other };
                db.ActionList.Add(new MMActionDatabase { Name = "db1", DSN = "main", ConnectionOnly = 1 });
                db.ActionList.Add(new MMActionProcess { Name = "proc1", Process = "sqlservr.exe", Number = 2, Validity = ActionValidity.Invalid });
                db.ActionList.Add(new MMActionHardware { Name = "hw1", CPUThreshold = 90 });
                db.ActionList.Add(new MMActionEventLog { Name = "ev1", LogSystem = 1 });
                db.ActionList.Add(new MMActionCustom { Name = "custom1", DLL = "check.dll", ClassName = "Check" });
                written.AddServerInfo(web);
                written.AddServerInfo(db);
                // The file goes to FileName inside FolderPath. The second configuration object
                // below sees the values only through that file.
                written.WriteSettings();

                MMServerConfiguration read = NewServerConfiguration(folder.Path);
                read.ReadSettings();

                Assert.Equal("watchdog", read.WatchdogService.Name);
                Assert.Equal(1, read.WatchdogService.IPAddressType);
                Assert.Equal(5000, read.WatchdogService.PollingInterval);
                Assert.Equal(50100, read.WatchdogService.Port);
                Assert.Equal((int)MMWatchdogService.WatchdogControl.Off, read.WatchdogService.Control);
                // Servers were added as web01 and then db01, but the keys come back as db01,
                // web01. ServerInfo keys therefore do not keep insertion order; here they are
                // alphabetical.
                Assert.Equal(new[] { "db01", "web01" }, read.ServerInfo.Keys.ToArray());

                MMTargetServer readWeb = read.ServerInfo["web01"];
                Assert.Equal(3, readWeb.ServerID);
                Assert.Equal("127.0.0.1", readWeb.IPAddress);
                Assert.Equal(50002, readWeb.Port);
                Assert.Equal(TargetServerType.Web, readWeb.Type);
                Assert.Equal(60000, readWeb.RebootWaitingTime);
                Assert.Equal(new[] { ActionType.Ping, ActionType.Web, ActionType.Port }, readWeb.ActionList.Cast<MMAction>().Select(a => a.Type).ToArray());
                Assert.Equal(new[] { 1, 2, 3 }, readWeb.ActionList.Cast<MMAction>().Select(a => a.ActionID).ToArray());
                MMActionWeb readWebAction = (MMActionWeb)readWeb.ActionList[1];
                Assert.Equal("http://localhost/", readWebAction.URL);
                Assert.Equal(RecoveryType.ServiceRestart, readWebAction.RecoveryType);
                // RecoveryInfoList holds objects, so the expected value is an object[] rather than
                // a string[].
                Assert.Equal(new object[] { "W3SVC", "a|b" }, readWebAction.RecoveryInfoList.ToArray());
                Assert.Equal(RecoveryType.Reboot, ((MMAction)readWeb.ActionList[0]).RecoveryType);
                Assert.Equal(8080, ((MMActionPort)readWeb.ActionList[2]).PortNumber);

                MMTargetServer readDb = read.ServerInfo["db01"];
                Assert.Equal(7, readDb.ServerID);
                Assert.Equal(TargetServerOSType.Other, readDb.OSType);
                Assert.Equal(new[] { ActionType.Database, ActionType.Process, ActionType.Hardware, ActionType.EventLog, ActionType.Custom },
                             readDb.ActionList.Cast<MMAction>().Select(a => a.Type).ToArray());
                Assert.Equal("main", ((MMActionDatabase)readDb.ActionList[0]).DSN);
                MMActionProcess readProcess = (MMActionProcess)readDb.ActionList[1];
                Assert.Equal("sqlservr.exe", readProcess.Process);
                Assert.Equal(2, readProcess.Number);
                Assert.Equal(ActionValidity.Invalid, readProcess.Validity);
                Assert.Equal(90, ((MMActionHardware)readDb.ActionList[2]).CPUThreshold);
                Assert.Equal(1, ((MMActionEventLog)readDb.ActionList[3]).LogSystem);
                Assert.Equal("check.dll", ((MMActionCustom)readDb.ActionList[4]).DLL);
            }
        }

        [Fact]
        public void ServerSettings_CancelAfterRemove_ReadsTheSavedServersBack()
        {
            using (TempFolder folder = new TempFolder())
            {
                MMServerConfiguration configuration = NewServerConfiguration(folder.Path);
                // With no settings file in the folder, ReadSettings yields an empty server list
                // and a watchdog Control of On.
                configuration.ReadSettings();
                Assert.Empty(configuration.ServerInfo);
                Assert.Equal((int)MMWatchdogService.WatchdogControl.On, configuration.WatchdogService.Control);

                configuration.AddServerInfo(new MMTargetServer { Name = "a" });
                configuration.AddServerInfo(new MMTargetServer { Name = "b" });
                configuration.WriteSettings();
                // RemoveServerInfo changes only the in-memory list; the file written above still
                // holds both servers.
                configuration.RemoveServerInfo("a");
                Assert.Equal(new[] { "b" }, configuration.ServerInfo.Keys.ToArray());

                // A second ReadSettings acts as Cancel. It discards the in-memory list and
                // restores "a" from the file, again in alphabetical key order.
                configuration.ReadSettings();
                Assert.Equal(new[] { "a", "b" }, configuration.ServerInfo.Keys.ToArray());
                // ClearServerInfo empties the in-memory list without reading or writing the file.
                configuration.ClearServerInfo();
                Assert.Empty(configuration.ServerInfo);
            }
        }

        [Fact]
        public void ServerSettings_CancelBeforeFirstApply_DropsTheAddedServer()
        {
            using (TempFolder folder = new TempFolder())
            {
                MMServerConfiguration configuration = NewServerConfiguration(folder.Path);
                // The server is added without a WriteSettings call first, so no file exists yet.
                configuration.AddServerInfo(new MMTargetServer { Name = "a" });

                // Reading with no file present replaces the list with the empty default, dropping
                // the unsaved server instead of keeping it.
                configuration.ReadSettings();
                Assert.Empty(configuration.ServerInfo);
            }
        }

        [Fact]
        public void ServerSettings_BrokenFile_IsRethrown()
        {
            using (TempFolder folder = new TempFolder())
            {
                MMServerConfiguration configuration = NewServerConfiguration(folder.Path);
                // An unclosed XML fragment is planted under the configuration's own file name.
                // ReadSettings must let the parse error escape rather than fall back to defaults.
                folder.Write(configuration.FileName, "<configuration><servers><server>");
                Assert.ThrowsAny<System.Exception>(() => configuration.ReadSettings());
            }
        }

        [Fact]
        public void NotifierConfig_RoundTrip_KeepsEncryptedPasswordAndRecipients()
        {
            using (TempFolder folder = new TempFolder())
            {
                // The same Cryptography instance encrypts the password before the write and
                // decrypts it after the read. The configuration itself stores whatever string it
                // is given.
                Cryptography cryptography = new Cryptography(ref s_log);
                MMNotifierConfiguration written = new MMNotifierConfiguration(ref s_log);
                written.FolderPath = folder.Path;
                written.NotifierSetting.MailEnabled = 1;
                written.NotifierSetting.Level = 2;
                written.NotifierMail.MailToAddress = "a@example.com,b@example.com";
                written.NotifierMail.SMTPPort = 587;
                // An auth value of 3 lies inside the accepted range, since it reads back
                // unchanged; the value 6 in the last test falls back to 0.
                written.NotifierMail.SMTPAuth = 3;
                written.NotifierMail.SMTPAuthPassword = cryptography.EncryptString("secret");
                written.WriteSettings();

                // The file sits at FolderPath plus FileName. The plain password text must not
                // appear anywhere in it.
                Assert.DoesNotContain("secret", File.ReadAllText(Path.Combine(folder.Path, written.FileName)));

                MMNotifierConfiguration read = new MMNotifierConfiguration(ref s_log);
                read.FolderPath = folder.Path;
                read.ReadSettings();
                Assert.Equal(1, read.NotifierSetting.MailEnabled);
                Assert.Equal(2, read.NotifierSetting.Level);
                Assert.Equal("a@example.com,b@example.com", read.NotifierMail.MailToAddress);
                Assert.Equal(587, read.NotifierMail.SMTPPort);
                Assert.Equal(3, read.NotifierMail.SMTPAuth);
                Assert.Equal("secret", cryptography.DecryptString(read.NotifierMail.SMTPAuthPassword));
            }
        }

        [Fact]
        public void NotifierConfig_OutOfRangeValues_FallBack()
        {
            using (TempFolder folder = new TempFolder())
            {
                // Every number here except balloonEnabled is rejected on read. mailEnabled 5,
                // popupEnabled -1 and level 3 become 0, while level 2 survived above. smtpPort
                // 70000, above the largest TCP port number, becomes 25; smtpAuth 6 becomes 0; and
                // popPort -1 becomes 110.
                folder.Write("notifier.config",
                    "<configuration><notifierSetting><mailEnabled>5</mailEnabled><balloonEnabled>1</balloonEnabled><popupEnabled>-1</popupEnabled><level>3</level></notifierSetting>" +
                    "<mail><smtpPort>70000</smtpPort><smtpAuth>6</smtpAuth><popPort>-1</popPort></mail></configuration>");
                MMNotifierConfiguration read = new MMNotifierConfiguration(ref s_log);
                read.FolderPath = folder.Path;
                read.ReadSettings();
                Assert.Equal(0, read.NotifierSetting.MailEnabled);
                Assert.Equal(1, read.NotifierSetting.BalloonEnabled);
                Assert.Equal(0, read.NotifierSetting.PopupEnabled);
                Assert.Equal(0, read.NotifierSetting.Level);
                Assert.Equal(25, read.NotifierMail.SMTPPort);
                Assert.Equal(0, read.NotifierMail.SMTPAuth);
                Assert.Equal(110, read.NotifierMail.POPPort);
            }
        }
    }
}
