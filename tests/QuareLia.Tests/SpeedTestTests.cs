/*
 * Runs the download speed test two ways. One goes through the app's HTTP endpoints against a local
 * speed server stub and polls the tester's status until it completes. The other runs a
 * ConnectionTester aimed at a port with nothing listening. WaitUntilCompleted is the polling loop
 * both share.
 */
namespace QuareLia.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Newtonsoft.Json.Linq;
    using QuareLia.Common;
    using QuareLia.SpeedCheck;
    using QuareLia.SpeedCheck.Models;
    using Xunit;

    /// <summary>
    /// The download speed test of ConnectionTester.
    /// </summary>
    public class SpeedTestTests
    {
        const int SpeedServerPort = 44380;

        /// <summary>
        /// Polls every 500 ms for up to about 40 seconds and returns the last status even when it
        /// never completed, so callers must still assert on it.
        /// </summary>
        static T WaitUntilCompleted<T>(Func<T> poll, Func<T, bool> completed)
        {
            var watch = Stopwatch.StartNew();
            var status = poll();
            while (!completed(status) && watch.Elapsed.TotalSeconds < 40)
            {
                Thread.Sleep(500);
                status = poll();
            }
            return status;
        }

        [Fact]
        public void DownloadTestThroughTheAppRunsToASuccessfulEnd()
        {
            // The speed test stand-in of servers.json (region Local), started here unless it runs.
            var speedServer = Stubs.Listening(SpeedServerPort) ? null : Stubs.Start(SpeedServerPort, "speed_server.py", SpeedServerPort.ToString());
            AppCore.Startup();
            try
            {
                using (var client = new WebClient { BaseAddress = AppCore.Server.RootUri.AbsoluteUri })
                {
                    var id = (string)JObject.Parse(client.DownloadString("server/download?server=Local"))["Id"];
                    Assert.False(string.IsNullOrEmpty(id));

                    var status = WaitUntilCompleted(() => JObject.Parse(client.DownloadString("tester/status?id=" + id)), s => (bool)s["Completed"]);

                    // The tester's ErrorMessage is shown as the failure message if the run did not
                    // succeed.
                    Assert.True((bool)status["Succeed"], (string)status["ErrorMessage"]);
                    Assert.Equal("TestStatus_Completed", (string)status["Status"]);
                    Assert.Equal(100, (long)status["Percentage"]);
                    // Average must be positive and no greater than Peak.
                    Assert.InRange((double)status["Average"], double.Epsilon, (double)status["Peak"]);
                }
            }
            finally
            {
                AppCore.Shutdown();
                File.Delete(FileAppSettings.SettingsFilePath);
                // The null-conditional call kills the stub only when this test started it.
                speedServer?.Kill();
            }
        }

        [Fact]
        public void DownloadTestAgainstADeadServerFailsWithItsMessage()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Port 0 lets the system pick a free port; stopping the probe leaves nothing listening
            // there, so the tester's connection is expected to fail.
            var deadPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var tester = new ConnectionTester("localhost", deadPort);
            tester.Start(ConnectionTesterOperation.Download);
            WaitUntilCompleted(() => tester, t => t.Completed);

            // Asserting Completed catches a tester that was still running when the polling gave
            // up.
            Assert.True(tester.Completed);
            Assert.False(tester.Succeed);
            Assert.False(string.IsNullOrEmpty(tester.ErrorMessage));
        }
    }
}
