/*
 * Runs the cabinet's logging and bill-acceptor paths against the fixture's stub server, whose
 * canned replies are set through CabinetFixture.Replies and whose received request lines are read
 * from CabinetFixture.Requests. Work done on other threads is awaited with RunUntil or with fixed
 * sleeps before the results are checked, and Dispose settles the fixture after each test.
 */
using System;
using System.Linq;
using com.telbeno.cabinet;
using com.telbeno.cabinet.log;
using com.telbeno.common.model;
using Xunit;
using Cab = com.telbeno.cabinet.Cabinet;

namespace Program.Tests.Cabinet
{
    public class CabinetLogTests : IDisposable
    {
        public void Dispose() => CabinetFixture.Settle();

        [Fact]
        public void AnAuditEventIsKeptInStorageAndSentToTheServerOnTheSendersThread()
        {
            CabinetFixture.StartOnline();
            CabinetFixture.Replies["/send_logs/"] = "{\"status\":\"ok\"}";
            // The network counts as available once a request has gone through.
            CabinetFixture.Replies["/get_site_status/"] = "{\"status\":\"ok\",\"answer\":[{}]}";
            // A site-status request goes first, so that the audit log send below finds the network
            // available.
            Cab.network.getSiteStatus();
            Assert.True(CabinetFixture.RunUntil(() => Cab.network.networkManager.isNetworkAvailable));
            // A new Guid makes the message unique, so Single finds only this test's entry even
            // when storage holds older ones.
            string message = "LOGIN " + Guid.NewGuid();

            LogHelper.saveAuditLogEvent(EventLog.LogType.SECURITY, EventLog.LogCode.LOGIN, message);

            var stored = Cab.ramManager.listEventLogs(EventLog.LogType.SECURITY).Single(l => l.message == message);
            Assert.Equal(EventLog.LogCode.LOGIN, stored.code);
            // RunUntil polls because the send happens on another thread; the request line carries
            // the "tok" path segment and the message in its body.
            Assert.True(CabinetFixture.RunUntil(() => CabinetFixture.Requests.Any(r => r.StartsWith("POST /pt/send_logs/tok") && r.Contains(message))));
        }

        [Fact]
        public void TheHistoricalLogIsWrittenLineByLineAndReadBack()
        {
            CabinetFixture.Start();
            string message = "DOOR " + Guid.NewGuid();

            LogHelper.saveHistoricalLog(message, new DateTime(2024, 3, 5, 14, 7, 9, 250));

            // The expected line shows the format: month/day/year, then 24-hour time with
            // three-digit milliseconds, then the message, joined by " - ".
            Assert.Contains("03/05/2024 - 14:07:09.250 - " + message, LogHelper.readHistoricalLog());
        }

        [Fact]
        public void AScreenshotStillBeingWrittenIsListedOnEveryQueryTillItsJobEnds()
        {
            var saver = com.telbeno.cabinet.thread.ScreenSaveToFileThread.Instance;
            string path = "/recall/" + Guid.NewGuid() + "/shot.jpg";
            // As a job lists the path it took, before it writes the file.
            lock (saver.pathsBeingProcessedByJobs) saver.pathsBeingProcessedByJobs.Add(path);
            try
            {
                Assert.Contains(path, saver.screenshotsInQueueAndBeingProcessedByJobs());
                // The second query shows that the first one did not consume the path.
                Assert.Contains(path, saver.screenshotsInQueueAndBeingProcessedByJobs());
            }
            finally
            {
                lock (saver.pathsBeingProcessedByJobs) saver.pathsBeingProcessedByJobs.Remove(path);
            }
        }

        [Fact]
        public void BillAcceptorFlowConfirmsAnEscrowedBillOnItsThreadAndStopsOnRequest()
        {
            CabinetFixture.StartOnline();
            CabinetFixture.Replies["/bill_inserted/"] = "{\"status\":\"ok\"}";
            var bill = new BillState { status = BillState.BillStateStatus.ESCROW, type = BillState.BillStateType.BILL, amount = 5 };
            try
            {
                Cab.model.currentBillState.Value = bill;
                // The request path carries the amount, 5, and then the bill's guid.
                Assert.True(CabinetFixture.RunUntil(() => CabinetFixture.Requests.Any(r => r.Contains("/pt/bill_inserted/tok/5/" + bill.guid))));
                Assert.Equal(BillState.BillStateStatus.INSERT_CONFIRMATION_SENT, Cab.model.currentBillState.Value.status);

                BillAcceptorFlow.instance.stop();
                // The sleep gives the flow's thread time to stop before the next bill arrives.
                System.Threading.Thread.Sleep(300);
                var next = new BillState { status = BillState.BillStateStatus.ESCROW, type = BillState.BillStateType.BILL, amount = 10 };
                Cab.model.currentBillState.Value = next;
                System.Threading.Thread.Sleep(500);
                // With the flow stopped, the 10-unit bill stays in ESCROW and no request carries
                // its guid.
                Assert.Equal(BillState.BillStateStatus.ESCROW, Cab.model.currentBillState.Value.status);
                Assert.DoesNotContain(CabinetFixture.Requests, r => r.Contains(next.guid.ToString()));
            }
            finally
            {
                Cab.model.currentBillState.Value = null;
                // The flow is restarted and the bill state cleared, because both are shared by
                // every later test.
                BillAcceptorFlow.instance.start();
            }
        }
    }
}
