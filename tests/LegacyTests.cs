using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using JaltaVik;
using Xunit;
using static _3g_tool.Tests.Programs;

namespace _3g_tool.Tests
{
    /// <summary>
    /// get-wifi on a simulator without Wi-Fi: the legacy stand-in at 127.0.6.1, whose router would
    /// be at 127.0.6.254.
    /// </summary>
    public class LegacyTests
    {
        [Fact]
        public void GetWifiReportsTheRouterOfASimulatorWithoutWifi()
        {
            using (new StandIn("legacy", "19897"))
            using (new StandIn("router", "127.0.6.254"))
            {
                var (exitCode, output) = Run3gTool("127.0.6.1", "get-wifi", "/hostname:localhost");

                Assert.Equal(0, exitCode);
                Assert.Equal(new Dictionary<string, string> { ["wifi-wrn500"] = "True" }, JsonReport(output));
            }
        }

        [Fact]
        public void GetWifiWithoutWifiOrRouterReportsAllFalse()
        {
            using (new StandIn("legacy", "19897"))
            {
                // The log file is shared by every run, so its length is taken first and only the
                // lines written after that point are searched.
                var logged = LogLength();
                var (exitCode, output) = Run3gTool("127.0.6.1", "get-wifi", "/hostname:localhost");

                Assert.Equal(0, exitCode);
                Assert.Equal(new Dictionary<string, string>
                {
                    ["wifi-connected"] = "False",
                    ["wifi-connecting"] = "False",
                    ["wifi-signal"] = "0",
                    ["wifi-ssid"] = "",
                    ["wifi-available"] = "False"
                }, JsonReport(output));
                // The router check logs each address that it tried.
                Assert.Contains("Did not find a router at: 127.0.6.254", LoggedSince(logged));
            }
        }

        /// <summary>
        /// The listener thread answers every request with whatever status and page the captured
        /// variables hold at that moment, so each assignment below sets the answer that the next
        /// TryLogin gets.
        /// </summary>
        [Fact]
        public void RouterLoginReadsTheStatusPageOrAPasswordRequest()
        {
            var status = HttpStatusCode.OK;
            var page = "";
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.7.254:80/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    // Closing the listener in finally makes the blocked GetContext throw, and the
                    // filter swallows only that case, so the background thread leaves its loop
                    // quietly.
                    try
                    {
                        using (var response = listener.GetContext().Response)
                        {
                            response.StatusCode = (int)status;
                            var bytes = Encoding.UTF8.GetBytes(page);
                            response.OutputStream.Write(bytes, 0, bytes.Length);
                        }
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            try
            {
                var router = RouterWRN500Factory.CreateRouter(IPAddress.Parse("127.0.7.254"));

                // The test expects a page with the firmware cell and a state_drv entry to parse,
                // so the login succeeds without a password.
                page = "<tr><td id=\"Firmware Version\"></td>\n<td >2.1.4</td>\n</tr><script>state_drv[0] ='Connected';</script>";
                Assert.True(router.TryLogin(CancellationToken.None, out var hasPassword));
                Assert.False(hasPassword);

                // A 401 arrives as a WebException, yet TryLogin still returns true and sets
                // hasPassword.
                status = HttpStatusCode.Unauthorized;
                Assert.True(router.TryLogin(CancellationToken.None, out hasPassword));
                Assert.True(hasPassword);

                status = HttpStatusCode.OK;
                // A 200 page without the status fields fails to parse, and with its single try
                // TryLogin returns false while hasPassword stays false.
                page = "<html><body>Some other device</body></html>";
                Assert.False(router.TryLogin(CancellationToken.None, out hasPassword));
                Assert.False(hasPassword);
            }
            finally
            {
                // Closing the listener frees the address and port for later tests, which run one
                // at a time.
                listener.Close();
            }
        }
    }
}
