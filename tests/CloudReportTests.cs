/*
 * Tests the cloud report service's start and the schedule manager, both driven through static
 * classes. The first two tests call TestHosts.AuthorizeAndStart first. The failures the service
 * reports through the StartFail event are collected in a BlockingCollection and awaited with
 * TestHosts.Wait. Each handler is detached in a finally block so it cannot answer a later test's
 * start.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using RalneLio.CE.Server;
using RalneLio.CE.Server.Internet.City;
using RalneLio.CE.Server.Schedule;
using Xunit;

namespace RalneLio.CE.Tests
{
    /// <summary>
    /// The cloud report service's start, as the main window's handlers answer it.
    /// </summary>
    public class CloudReportTests
    {
        [Fact]
        public void WithoutPosTheReportModuleIsDisabled()
        {
            TestHosts.AuthorizeAndStart();
            // No handler is attached yet.
            Assert.False(CloudReportService.Start());
            var fails = new BlockingCollection<Exception>();
            // The handler answers true, which asks for another try, so all this test can observe
            // is whether Start raised the event at all.
            Func<Exception, bool> handler = e => { fails.Add(e); return true; };
            CloudReportService.StartFail += handler;
            try
            {
                Assert.False(CloudReportService.Start());
                // Start returned false without reporting any failure: with no POS the module is
                // off, and that is not treated as a failed start.
                Assert.Null(TestHosts.Wait(fails, e => true));
            }
            finally { CloudReportService.StartFail -= handler; }
        }

        [Fact]
        public void AFailedStartIsTriedAgainWhileTheHandlerAnswersTrue()
        {
            TestHosts.AuthorizeAndStart();
            TestHosts.ConfigureUnreachablePos();
            var fails = new BlockingCollection<KeyValuePair<DateTime, Exception>>();
            // fails.Count is read after the Add, so the first failure gives 1 < 2, true, and asks
            // for another try. The second gives 2 < 2, false, so exactly two attempts are
            // expected.
            Func<Exception, bool> handler = e => { fails.Add(new KeyValuePair<DateTime, Exception>(DateTime.Now, e)); return fails.Count < 2; };
            CloudReportService.StartFail += handler;
            try
            {
                Assert.True(CloudReportService.Start());
                var first = TestHosts.Wait(fails, f => true);
                var second = TestHosts.Wait(fails, f => true);
                Assert.NotNull(first.Value);
                Assert.NotNull(second.Value);
                // The retry is expected no sooner than 4 seconds after the first failure.
                Assert.True(second.Key - first.Key >= TimeSpan.FromSeconds(4));
                // Answered false, the service may be started again.
                TestHosts.Until(() => CloudReportService.State == null);
            }
            finally { CloudReportService.StartFail -= handler; }
        }

        [Fact]
        public void ARunDueInMoreThan25DaysIsScheduledAndTheEarlierOnesStillRun()
        {
            var ran = new BlockingCollection<string>();
            WaitCallback later = o => ran.Add("later");
            // 30 days is 2,592,000,000 ms, more than int.MaxValue (2,147,483,647 ms, about 24.8
            // days). Add runs on its own thread and gets 5 seconds, so an Add that blocks fails
            // the test instead of hanging it.
            var adding = new Thread(() => ScheduleManager.Add(DateTime.Now.AddDays(30), later));
            adding.Start();
            Assert.True(adding.Join(5000));
            ScheduleManager.Add(DateTime.Now.AddMilliseconds(200), o => ran.Add("soon"));
            Assert.Equal("soon", TestHosts.Wait(ran, r => true));
            // Remove returning true shows the 30-day run was still queued after the earlier one
            // ran. Removing it also takes it out of the schedule for later tests.
            Assert.True(ScheduleManager.Remove(later));
        }
    }
}
