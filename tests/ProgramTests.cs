/*
 * Checks 3g-tool's command line from outside. Too few arguments print the usage and exit with 0,
 * while a missing hostname, an address that can't be parsed and an unreachable simulator each
 * print an exception and exit with 1.
 */
using Xunit;
using static _3g_tool.Tests.Programs;

namespace _3g_tool.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void FewerThanTwoArgumentsPrintTheUsage()
        {
            // Only an address is given, with no command, which is too few arguments to run
            // anything.
            var (exitCode, output) = Run3gTool("127.0.0.1");

            Assert.Equal(0, exitCode);
            Assert.StartsWith("3g-tool", output);
            Assert.Contains("get-wifi /hostname:HOSTNAME", output);
        }

        [Fact]
        public void ErrorsPrintTheExceptionAndExitWithOne()
        {
            var (exitCode, output) = Run3gTool("127.0.0.1", "get-wifi");
            Assert.Equal(1, exitCode);
            Assert.Contains("System.ArgumentException: /hostname:<hostname> must be specified", output);

            (exitCode, output) = Run3gTool("127.0.0.300", "get-wifi", "/hostname:localhost");
            Assert.Equal(1, exitCode);
            Assert.Contains("System.FormatException", output);

            // No simulator: the HTTP API is tried, then remoting, and both show in the log.
            var logged = LogLength();
            (exitCode, output) = Run3gTool("127.0.8.1", "get-wifi", "/hostname:localhost");
            Assert.Equal(1, exitCode);
            Assert.Contains("System.Runtime.Remoting.RemotingException", output);
            var newLines = LoggedSince(logged);
            Assert.Contains("Unable to establish connection using API. Trying remoting.", newLines);
            Assert.Contains("Unable to establish connection to remote object", newLines);
        }
    }
}
