/*
 * Checks that ASPNETScheduler runs a method repeatedly, pings a URL, and stops on Dispose. A local
 * HttpListener answers and counts requests on a background thread. The test waits for two runs,
 * disposes the scheduler, waits again, and requires the run count to stay the same.
 */
using System.Net;
using System.Threading;
using Xunit;

namespace Resources.Tests
{
    public class SchedulerTests
    {
        [Fact]
        public void RunsTheMethodEachIntervalAndPingsUntilStopped()
        {
            HttpListener site = new HttpListener();
            // The port is 20000 plus the tick count modulo 10000, so it varies from run to run.
            string address = "http://127.0.0.1:" + (20000 + System.Environment.TickCount % 10000) + "/";
            site.Prefixes.Add(address);
            site.Start();
            int pings = 0;
            new Thread(() =>
            {
                while (site.IsListening)
                    try { site.GetContext().Response.Close(); Interlocked.Increment(ref pings); }
                    catch (HttpListenerException) { }
            }).Start();

            int runs = 0;
            ASPNETScheduler scheduler = new ASPNETScheduler();
            scheduler.Start(() => Interlocked.Increment(ref runs), 0, 1, address + "ping.aspx");
            // Waits in steps of 100 ms, up to 50 steps, until the method has run twice.
            for (int i = 0; i < 50 && runs < 2; i++)
                Thread.Sleep(100);
            scheduler.Dispose();
            int stoppedAt = runs;
            Thread.Sleep(1500);
            site.Close();

            Assert.True(stoppedAt >= 2);
            Assert.Equal(stoppedAt, runs);
            Assert.True(pings >= 1);
            // Pinging port 1, where nothing listens, is expected to return a non-empty result.
            Assert.NotEqual("", ASPNETScheduler.PingServer("http://127.0.0.1:1/"));
        }
    }
}
