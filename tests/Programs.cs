using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// The stand-ins listen on fixed test ports, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace _3g_tool.Tests
{
    /// <summary>
    /// Starts 3g-tool and the stand-ins of stubs/ from the test folder under Mono, as a user does;
    /// 3g-tool reads its settings from the 3g-tool.exe.config there.
    /// </summary>
    static class Programs
    {
        public static string Folder => AppDomain.CurrentDomain.BaseDirectory;

        public static Process StartMono(string exe, params string[] args)
        {
            return Process.Start(new ProcessStartInfo("mono", exe + " " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Folder
            });
        }

        /// <summary>
        /// The exit code and the output exactly as printed, a byte-order mark included.
        /// </summary>
        public static (int exitCode, string output) Run3gTool(params string[] args)
        {
            using (var process = StartMono("3g-tool.exe", args))
            {
                var output = new MemoryStream();
                process.StandardOutput.BaseStream.CopyTo(output);
                process.WaitForExit();
                return (process.ExitCode, Encoding.UTF8.GetString(output.ToArray()));
            }
        }

        public static string LogFile => Path.Combine(Folder, "logs", "3g-tool.log");

        public static long LogLength() => File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;

        /// <summary>
        /// What 3g-tool has logged since the log had the given length.
        /// </summary>
        public static string LoggedSince(long length)
        {
            using (var reader = new StreamReader(new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                reader.BaseStream.Seek(length, SeekOrigin.Begin);
                return reader.ReadToEnd();
            }
        }

        public static Dictionary<string, string> JsonReport(string output)
        {
            return JObject.Parse(output)["values"].ToDictionary(v => (string)v["Key"], v => (string)v["Value"]);
        }

        public static Dictionary<string, string> XmlReport(string output)
        {
            return XDocument.Parse(output).Descendants("Data").ToDictionary(d => d.Element("Key").Value, d => d.Element("Value").Value);
        }
    }

    /// <summary>
    /// A stand-in of stubs/ running in its own process until disposed.
    /// </summary>
    sealed class StandIn : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public StandIn(params string[] args)
        {
            process = Programs.StartMono("StandIn.exe", args);
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            Assert.NotNull(Line("", 20000));
        }

        /// <summary>
        /// The first line printed that starts with the given text, waiting for it a while.
        /// </summary>
        public string Line(string start, int timeout = 5000)
        {
            for (var waited = 0; waited < timeout; waited += 50)
            {
                lock (lines)
                {
                    var line = lines.FirstOrDefault(l => l.StartsWith(start));
                    if (line != null)
                        return line;
                }
                Thread.Sleep(50);
            }
            return null;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            process.Dispose();
        }
    }
}
