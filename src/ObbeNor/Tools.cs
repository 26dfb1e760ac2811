/*
 * Assorted static helpers: typed reads of app settings, enum descriptions and member lists, a
 * single regex capture, whole-file reads, finding and killing processes, flattening line breaks,
 * and an equality comparer built from delegates. IsError is a process-wide flag that Log's Error
 * methods set. AppSettings is the source that both setting readers use, so assigning it changes
 * every later read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.IO;
using System.Net.NetworkInformation;

namespace ObbeNor
{
    public static class Tools
    {
        public static bool IsError { get; set; }

        /// <summary>
        /// Single character that ReplaceNewLines puts in place of each line break.
        /// </summary>
        private const string NewLine = "£";
        /// <summary>
        /// Looks up the enum member field by the value's name. A value with no single named member,
        /// such as an undefined number or a combined flags value, has no field and gives e.g.
        /// "Color_5". Otherwise the Description attribute text, or the member name when the
        /// attribute is absent, is passed through Localization.Translate.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            FieldInfo info = value.GetType().GetField(value.ToString());
            if (info == null)
            {
                var v = Convert.ChangeType(value, typeof(int));
                return value.GetType().Name + "_" + v;
            }
            var attribute = Attribute.GetCustomAttribute(info, typeof(DescriptionAttribute)) as DescriptionAttribute;
            return Localization.Translate(attribute == null ? value.ToString() : attribute.Description);
        }

        public static T GetAppSettingOrDefault<T>(string settingName, T defaultValue)
        {
            // A missing key yields null and the default. A present value goes through
            // Convert.ChangeType, so "6797" becomes 6797, and text that does not parse as T throws
            // instead of falling back.
            var v = AppSettings[settingName];
            if (v != null)
            {
                return (T)Convert.ChangeType(v, typeof(T));
            }
            return defaultValue;
        }

        public static T GetAppSetting<T>(string settingName)
        {
            var v = AppSettings[settingName];
            if (v != null)
            {
                return (T)Convert.ChangeType(v, typeof(T));
            }
            // A missing setting gives default(T): 0, false or null.
            return default;
        }

        public static string GetRegex(string page, string pattern)
        {
            var m = Regex.Match(page, pattern);
            // Group 1 is returned only when the pattern has exactly one capture group; for example
            // "id=(\d+)" on "id=42" gives "42". Patterns with several groups give null even if
            // they match.
            if (m.Groups.Count == 2)
            {
                return m.Groups[1].Value;
            }
            return null;
        }
        /// <summary>
        /// Returns List of enum items
        /// </summary>
        public static List<Enum> GetNames(Type enumType)
        {
            List<Enum> enumList = new List<Enum>();
            // The public static fields of an enum are its members. Members that share a value
            // parse to the same value, so an enum with A = 1 and B = 1 yields two entries that are
            // both A.
            FieldInfo[] fieldInfos = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
            foreach (FieldInfo fi in fieldInfos)
            {
                enumList.Add(((Enum)Enum.Parse(enumType, fi.Name, true)));
            }
            return enumList;
        }

        public static List<T> GetNames<T>()
        {
            Type enumType = typeof(T);
            List<T> enumList = new List<T>();
            FieldInfo[] fieldInfos = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
            foreach (FieldInfo fi in fieldInfos)
            {
                enumList.Add((T)(Enum.Parse(enumType, fi.Name, true)));
            }
            return enumList;
        }

        public static NameValueCollection AppSettings = ConfigurationManager.AppSettings;

        /// <summary>
        /// Returns false with data null when the file is missing or any read throws. Otherwise it
        /// returns true with every byte, and an empty file gives an empty array.
        /// </summary>
        public static bool ReadFile(string path, out byte[] data)
        {
            data = null;

            try
            {
                var ms = new MemoryStream();
                if (!File.Exists(path))
                {
                    return false;
                }
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    byte[] buffer = new byte[4096];
                    // Reads 4096-byte chunks until Read returns 0 at the end of the file, because
                    // one Read may return fewer bytes than requested.
                    int read = fileStream.Read(buffer, 0, buffer.Length);
                    while (read > 0)
                    {
                        ms.Write(buffer, 0, read);
                        read = fileStream.Read(buffer, 0, buffer.Length);
                    }
                }
                data = ms.ToArray();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Names must equal ProcessName exactly, with no ".exe" suffix and case-sensitive. The
        /// result is true if at least one process matched.
        /// </summary>
        public static bool IsRunning(List<string> checkProcessNames, out List<Process> runningProcesses)
        {
            var processlist = Process.GetProcesses();
            runningProcesses = new List<Process>();
            foreach (Process process in processlist)
            {

                if (checkProcessNames.Contains(process.ProcessName))
                {
                    runningProcesses.Add(process);
                }
            }
            return runningProcesses.Count > 0;
        }

        public static bool IsAlreadyRunning(out List<int> pids)
        {
            pids = new List<int>();
            Process currentProcess = Process.GetCurrentProcess();
            // illegal?
            if (currentProcess == null)
            {
                Log.Info("Unable to get current process");
                return false;
            }

            Log.Info("Current process id: {0}", currentProcess.Id);
            Log.Info("Current process name: {0}", currentProcess.ProcessName);

            // Every process with this executable's name, including this one, which the id check
            // below leaves out. With one other instance running, pids holds just that instance's
            // id.
            Process[] processesByName = Process.GetProcessesByName(currentProcess.ProcessName);

            foreach (var process in processesByName)
            {
                Log.Info("Checking process id: {0}", process.Id);

                if (currentProcess.Id != process.Id)
                {
                    Log.Info("Old process is still running: {0}", process.Id);

                    pids.Add(process.Id);
                }
            }

            return pids.Count > 0;
        }

        /// <summary>
        /// Kills each process and waits up to 10 s for it. Returns false if any did not exit in
        /// that time; one that has already exited on its own is passed over.
        /// </summary>
        public static bool KillProcesses(List<int> pids)
        {
            bool killFailed = false;
            foreach (var item in pids)
            {
                Log.Info("KillProcesses: {0}", item);
                // GetProcessById throws for an id that is no longer running, and Kill for a
                // process that exited after it was found.
                Process process;
                try
                {
                    process = Process.GetProcessById(item);
                }
                catch (ArgumentException)
                {
                    Log.Info("Process {0} has already exited", item);
                    continue;
                }
                // illegal?
                if (process == null)
                {
                    Log.Info("Unable to get the process to kill");
                    return true;
                }

                // Kill
                try
                {
                    process.Kill();
                }
                catch (InvalidOperationException)
                {
                    Log.Info("Process {0} has already exited", item);
                    continue;
                }

                // A timeout does not stop the loop: the remaining ids are still killed, and only
                // the return value records the failure.
                if (!process.WaitForExit(10000))
                {
                    Log.Info("Failed to kill process {0}", process.Id);
                    killFailed = true;
                }
                else
                {
                    Log.Info("Killed process: {0}", process.Id);
                }
            }
            return !killFailed;
        }

        /// <summary>
        /// Replace the newline with £.
        /// </summary>
        public static string ReplaceNewLines(string result)
        {
            // Null gives an empty string, so callers never get null back.
            if (result == null)
            {
                return "";
            }
            // "\r\n" must be replaced first so that a Windows line break becomes one "£" and not
            // two. For example, "a\r\nb\nc\rd" becomes "a£b£c£d".
            return result.Replace("\r\n", NewLine).Replace("\n", NewLine).Replace("\r", NewLine);
        }

        //a comparer class that uses lambdas as constructor argument
        //to implement the IEqualityComparer<T> interface
        //for regular types.
        public class LambdaComparer<T> : IEqualityComparer<T>
        {
            private readonly Func<T, T, bool> lambdaComparer;
            private readonly Func<T, int> lambdaHash;

            /// <summary>
            /// With every hash equal to 0, hash-based collections such as HashSet or Distinct put
            /// all items in one bucket and call the comparer for each pair. Results stay correct,
            /// but the work grows with the square of the item count.
            /// </summary>
            public LambdaComparer(Func<T, T, bool> lambdaComparer) :
                this(lambdaComparer, o => 0)
            {
            }

            /// <summary>
            /// The hash must agree with the comparer: items the lambda calls equal need equal
            /// hashes, or hash-based lookups will miss them.
            /// </summary>
            public LambdaComparer(Func<T, T, bool> lambdaComparer, Func<T, int> lambdaHash)
            {
                if (lambdaComparer == null)
                    throw new ArgumentNullException("lambdaComparer");
                if (lambdaHash == null)
                    throw new ArgumentNullException("lambdaHash");

                this.lambdaComparer = lambdaComparer;
                this.lambdaHash = lambdaHash;
            }

            public bool Equals(T x, T y)
            {
                return lambdaComparer(x, y);
            }

            public int GetHashCode(T obj)
            {
                return lambdaHash(obj);
            }
        }
    }
}
