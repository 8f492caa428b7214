/*
 * Tests the XML result files that ActionResult and WatchdogResult read and write, and how
 * GetAlertStatus condenses a list of action results into one display status. ActionResult takes
 * ServerName and ActionName from a file name of the form server_action.result, and writes a
 * ResultGeneral back under that same name. WatchdogResult reads watchdog.result. GetAlertStatus
 * picks a single result from a list, or from a server's ActionResultList, by response type and
 * then by LastUpdate, and formats its fields as display strings.
 */
using System;
using System.Collections;
using System.IO;
using Xunit;
using ZennoTo.BaseComponents;
using ZennoTo.Interop;
using ZennoTo.MonitoringManager.Configuration;
using ZennoTo.MonitoringManager.Global;

namespace ZennoTo.MonitoringManager.Tests
{
    /// <summary>
    /// The files the watchdog service writes, and the status the manager draws from them.
    /// </summary>
    public class ResultTests
    {
        /// <summary>
        /// The enum is written by name. The "s" format writes the sortable yyyy-MM-ddTHH:mm:ss
        /// form, which the reader parses back to the same DateTime.
        /// </summary>
        private static string ResultXml(ActionResultType response, string information, DateTime lastUpdate)
        {
            return string.Format("<?xml version=\"1.0\"?><result><notifier>1</notifier><response>{0}</response><responseTime>12</responseTime><information>{1}</information><lastUpdate>{2:s}</lastUpdate></result>",
                                 response, information, lastUpdate);
        }

        /// <summary>
        /// Every result belongs to server db01 on one fixed day, and only the minute varies. Tests
        /// therefore set each result's recency through the minute argument.
        /// </summary>
        private static ResultGeneral Result(string action, ActionResultType response, string information, int minute)
        {
            return new ResultGeneral { ServerName = "db01", ActionName = action, Response = response, Information = information, LastUpdate = new DateTime(2026, 1, 1, 0, minute, 0) };
        }

        [Fact]
        public void ActionResult_ReadsServerAndActionFromTheFileName()
        {
            using (TempFolder folder = new TempFolder())
            {
                // The file name splits at its single underscore, giving server web01 and action
                // ping.
                string path = folder.Write("web01_ping.result", ResultXml(ActionResultType.CompleteFailure, "timeout", new DateTime(2026, 1, 2, 3, 4, 5)));
                ResultGeneral result = new ActionResult { FolderPath = folder.Path }.ReadResult(path);

                Assert.Equal("web01", result.ServerName);
                Assert.Equal("ping", result.ActionName);
                Assert.Equal(ActionResultType.CompleteFailure, result.Response);
                Assert.Equal(12, result.ResponseTime);
                Assert.Equal("timeout", result.Information);
                Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), result.LastUpdate);

                // A name with two underscores has no clean split, so both names read as "Unknown".
                string odd = folder.Write("web_01_ping.result", ResultXml(ActionResultType.Success, "", DateTime.Now));
                ResultGeneral unknown = new ActionResult().ReadResult(odd);
                Assert.Equal("Unknown", unknown.ServerName);
                Assert.Equal("Unknown", unknown.ActionName);
                // A file that does not exist yields null instead of an exception.
                Assert.Null(new ActionResult().ReadResult(Path.Combine(folder.Path, "none_none.result")));
            }
        }

        [Fact]
        public void ActionResult_WrittenFile_IsReadBackUnderItsName()
        {
            using (TempFolder folder = new TempFolder())
            {
                // The result subfolder does not exist yet. WriteResult creates it, or the file
                // listing below would throw.
                ActionResult actionResult = new ActionResult { FolderPath = Path.Combine(folder.Path, "result") };
                actionResult.WriteResult(Result("port1", ActionResultType.Recovery, "restart|W3SVC", 1));
                actionResult.WriteResult(Result("ping1", ActionResultType.Success, "ok", 2));

                string[] files = Directory.GetFiles(actionResult.FolderPath, "*.result");
                Assert.Equal(2, files.Length);
                // The written file is named from the result's ServerName and ActionName joined by
                // an underscore.
                ResultGeneral read = actionResult.ReadResult(Path.Combine(actionResult.FolderPath, "db01_port1.result"));
                Assert.Equal(ActionResultType.Recovery, read.Response);
                Assert.Equal("restart|W3SVC", read.Information);
            }
        }

        [Fact]
        public void WatchdogResult_ReadsStatus_AndIsNullWithoutTheFile()
        {
            using (TempFolder folder = new TempFolder())
            {
                WatchdogResult watchdogResult = new WatchdogResult { FolderPath = folder.Path };
                // With no watchdog.result in the folder, ReadResult returns null.
                Assert.Null(watchdogResult.ReadResult());

                folder.Write("watchdog.result", "<?xml version=\"1.0\"?><result><status>1</status><lastUpdate>2026-01-02T03:04:05</lastUpdate></result>");
                WatchdogResultGeneral result = watchdogResult.ReadResult();
                // A status of 1 in the file maps to WatchdogControl.On.
                Assert.Equal((int)MMWatchdogService.WatchdogControl.On, result.Status);
                Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), result.LastUpdate);
            }
        }

        [Fact]
        public void AlertStatus_CompleteFailureWinsOverNewerResults()
        {
            MMTargetServer server = new MMTargetServer { Name = "web01" };
            server.ActionResultList.Add(Result("ping1", ActionResultType.Success, "ok", 5));
            // The information holds a literal backslash-r backslash-n, which DetailStatus turns
            // into a real line break. This CompleteFailure at minute 1 outranks the Success at
            // minute 5 and switches on AlertMode.
            server.ActionResultList.Add(Result("web1", ActionResultType.CompleteFailure, "down\\r\\nnow", 1));

            ManagerGlobal.AlertStatus status = ManagerGlobal.GetAlertStatus(server);
            Assert.True(status.AlertMode);
            Assert.False(status.RecoveryMode);
            Assert.Equal(ManagerGlobal.ACTION_STATUS_COMPLETE_FAILURE, status.Status);
            Assert.Equal("web1", status.ActionName);
            Assert.Equal("down\r\nnow", status.DetailStatus);
            // GetActionResult returns the very object held in ActionResultList for that action
            // name, or null when no action has that name.
            Assert.Same(server.ActionResultList[1], server.GetActionResult("web1"));
            Assert.Null(server.GetActionResult("none"));
        }

        [Fact]
        public void AlertStatus_RecoveryAndLatestResults()
        {
            // The Recovery result at minute 1 is chosen over the newer Failure at minute 9. Its
            // DetailStatus is the second pipe-separated field of its information, the service
            // name.
            ArrayList recovery = new ArrayList { Result("ping1", ActionResultType.Failure, "lost", 9), Result("svc1", ActionResultType.Recovery, "restart|W3SVC", 1) };
            ManagerGlobal.AlertStatus recovering = ManagerGlobal.GetAlertStatus(recovery);
            Assert.False(recovering.AlertMode);
            Assert.True(recovering.RecoveryMode);
            Assert.Equal(ManagerGlobal.ACTION_STATUS_RECOVERY_DOING, recovering.Status);
            Assert.Equal("W3SVC", recovering.DetailStatus);

            ArrayList failure = new ArrayList { Result("ping1", ActionResultType.Success, "ok", 1), Result("web1", ActionResultType.Failure, "slow", 2) };
            // Failure outranks Success regardless of order here.
            Assert.Equal(ManagerGlobal.ACTION_STATUS_FAILURE, ManagerGlobal.GetAlertStatus(failure).Status);

            ArrayList success = new ArrayList { Result("ping1", ActionResultType.Success, "ok", 3) };
            ManagerGlobal.AlertStatus normal = ManagerGlobal.GetAlertStatus(success);
            Assert.Equal(ManagerGlobal.ACTION_STATUS_SUCCESS, normal.Status);
            // LastUpdate is formatted as yyyy/MM/dd HH:mm:ss.
            Assert.Equal("2026/01/01 00:03:00", normal.LastUpdate);

            // NotificationOnly outranks the Failure at minute 9. mail2, both listed first and
            // newer than mail1, is the one chosen.
            ArrayList notices = new ArrayList { Result("mail2", ActionResultType.NotificationOnly, "newer", 5), Result("mail1", ActionResultType.NotificationOnly, "older", 2), Result("web1", ActionResultType.Failure, "slow", 9) };
            ManagerGlobal.AlertStatus notice = ManagerGlobal.GetAlertStatus(notices);
            Assert.Equal(ManagerGlobal.ACTION_STATUS_NOTIFICATION_ONLY, notice.Status);
            Assert.Equal("mail2", notice.ActionName);
            Assert.Equal("newer", notice.DetailStatus);

            ArrayList twoSuccesses = new ArrayList { Result("ping1", ActionResultType.Success, "ok", 5), Result("web1", ActionResultType.Success, "fine", 1) };
            // ping1 is both first in the list and newer, so either rule would pick it.
            Assert.Equal("ping1", ManagerGlobal.GetAlertStatus(twoSuccesses).ActionName);

            // An empty list gives an empty Status and a dashed placeholder for LastUpdate.
            ManagerGlobal.AlertStatus empty = ManagerGlobal.GetAlertStatus(new ArrayList());
            Assert.Equal(string.Empty, empty.Status);
            Assert.Equal("----/--/-- --:--:--", empty.LastUpdate);
        }
    }
}
