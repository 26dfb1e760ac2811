/*
 * Shared static helpers: typed reads of app settings, single-group regex extraction used by the
 * page parsers, enum parsing and listing, whole-file reading, process lookup and termination, and
 * flattening line breaks for logging. IsAlreadyRunning collects the ids of other processes that
 * share this process's name, and KillProcesses takes that list. AppSettings is captured from the
 * configuration manager in a static field.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace JaltaVik
{
    public static class Tools
    {
        public static NameValueCollection AppSettings = ConfigurationManager.AppSettings;

        public static bool IsError
        {
            get;
            set;
        }

        /// <summary>
        /// The raw string goes through Convert.ChangeType, so a missing key yields defaultValue,
        /// but a present value that does not convert to T throws instead of falling back.
        /// </summary>
        public static T GetAppSettingOrDefault<T>(string settingName, T defaultValue)
        {
            var obj = AppSettings[settingName];
            if (obj == null)
                return defaultValue;
            return (T)Convert.ChangeType(obj, typeof(T));
        }

        /// <summary>
        /// A missing key gives default(T), such as 0 for int and null for string.
        /// </summary>
        public static T GetAppSetting<T>(string settingName)
        {
            var obj = AppSettings[settingName];
            if (obj == null)
                return default(T);
            return (T)Convert.ChangeType(obj, typeof(T));
        }

        /// <summary>
        /// Marker that ReplaceNewLines puts in place of every line break.
        /// </summary>
        private const string NewLine = "£";

        public static string GetRegex(string page, string pattern)
        {
            // e.g. var wlan_idx= ([0-9]) ;
            var match = Regex.Match(page, pattern);
            // Group 1 is returned only when the match reports exactly two groups, the whole match
            // plus one capture, so patterns need exactly one capturing group; otherwise the result
            // is null, which callers treat as not found.
            if (match.Groups.Count == 2)
                return match.Groups[1].Value;
            return null;
        }

        /// <summary>
        /// Enum.TryParse also accepts numeric text, so IsDefined rejects numbers with no named
        /// member, such as "7" when no member has value 7; null fails, and result is written only
        /// on success.
        /// </summary>
        public static bool Enum_TryParse<T>(string s, ref T result) where T : struct, IConvertible
        {
            T r;
            if (!Enum.TryParse<T>(s, out r))
                return false;
            if (!Enum.IsDefined(typeof(T), r))
                return false;
            result = r;
            return true;
        }

        /// <summary>
        /// An enum's public static fields are its members, so each field name is parsed back into
        /// its value.
        /// </summary>
        public static List<Enum> GetNames(Type enumType)
        {
            List<Enum> list = new List<Enum>();
            var values = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
            foreach (var value in values)
                list.Add((Enum)(Enum.Parse(enumType, value.Name, true)));
            return list;
        }

        public static List<T> GetNames<T>()
        {
            Type enumType = typeof(T);
            List<T> list = new List<T>();
            var values = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
            foreach (var value in values)
                list.Add((T)(Enum.Parse(enumType, value.Name, true)));
            return list;
        }

        /// <summary>
        /// The file is copied into memory in 4096-byte chunks; a missing file or any exception
        /// returns false with data left null.
        /// </summary>
        public static bool ReadFile(string path, out byte[] data)
        {
            data = null;
            try
            {
                MemoryStream ms = new MemoryStream();
                if (!File.Exists(path))
                {
                    return false;
                }
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    byte[] buffer = new byte[4096];
                    int length = fs.Read(buffer, 0, buffer.Length);
                    while (length > 0)
                    {
                        ms.Write(buffer, 0, length);
                        length = fs.Read(buffer, 0, buffer.Length);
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

        public static bool IsRunning(string processName)
        {
            var processes = Process.GetProcessesByName(processName);
            if (processes != null && processes.Length > 0)
                return true;
            return false;
        }

        public static bool IsAlreadyRunning(out List<int> pids)
        {
            pids = new List<int>();
            var currentProcess = Process.GetCurrentProcess();
            if (currentProcess == null)
            {
                Log.Info("Unable to get current process");
                return false;
            }
            Log.Info("Current process id: {0}", currentProcess.Id);
            Log.Info("Current process name: {0}", currentProcess.ProcessName);
            // Matching is by name only; the current process's own id is excluded, so true means at
            // least one other instance exists.
            var processes = Process.GetProcessesByName(currentProcess.ProcessName);
            foreach (var process in processes)
            {
                Log.Info("Checking process id: {0}", process.Id);
                if (currentProcess.Id != process.Id)
                {
                    Log.Info("Old process is still running: {0}", process.Id);
                    pids.Add(process.Id);
                }
            }
            return (pids.Count > 0);
        }

        /// <summary>
        /// Returns true when every process exited within 10 seconds; GetProcessById throws for a
        /// gone pid rather than returning null, and such a pid is passed over.
        /// </summary>
        public static bool KillProcesses(List<int> pids)
        {
            bool killFailed = false;
            foreach (var pid in pids)
            {
                Log.Info("KillProcesses: {0}", pid);
                Process process;
                try
                {
                    process = Process.GetProcessById(pid);
                }
                catch (ArgumentException)
                {
                    Log.Info("Process {0} has already exited", pid);
                    continue;
                }
                if (process == null)
                {
                    Log.Info("Unable to get the process to kill");
                    return true;
                }
                try
                {
                    // Kill throws InvalidOperationException when the process has already exited;
                    // that pid is skipped and not counted as a failure.
                    process.Kill();
                }
                catch (InvalidOperationException)
                {
                    Log.Info("Process {0} has already exited", pid);
                    continue;
                }
                // A process still alive after 10 seconds marks the whole call as failed, but the
                // loop still tries the remaining pids.
                if (!process.WaitForExit(10000))
                {
                    Log.Info("Failed to kill process {0}", process.Id);
                    killFailed = true;
                    continue;
                }
                Log.Info("Killed process: {0}", process.Id);
            }
            return !killFailed;
        }

        public static string ReplaceNewLines(string result)
        {
            // "\r\n" is replaced first so that a Windows line break becomes one marker, turning
            // "a\r\nb" into "a£b" rather than "a££b"; null gives an empty string.
            return result?.Replace("\r\n", NewLine).Replace("\n", NewLine).Replace("\r", NewLine) ?? "";
        }
    }
}
