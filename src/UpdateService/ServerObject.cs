/*
 * Provides a remotable object that derives from MarshalByRefObject, so remoting clients call it
 * through a proxy. Every member except GetSOMImageVersion either does nothing or returns a
 * constant: null for most queries, false for most operations, true for the disk-filter check and
 * "Legacy" for the platform. GetSOMImageVersion is the only member that reads real data, taking a
 * version line from a file on the C: drive. ServerObjectHelper wraps these members for
 * asynchronous callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Text.RegularExpressions;

namespace UpdateService
{
    public class ServerObject : MarshalByRefObject
    {
        // -----------------------------------------------------------------
        // Not implemented:

        internal void abortOperations()
        {
        }

        internal void rebootBaseBoard()
        {
        }

        internal void killServerApp()
        {
        }

        internal int? GetAvailableDiskSpaceSystemDrivePercentage() { return null; }
        internal int? GetAvailableDiskSpaceConfigDrivePercentage() { return null; }
        internal int? GetAvailableDiskSpaceDataDrivePercentage() { return null; }

        public void rebootSOM()
        {
        }

        internal string GetWin10SOMStatus()
        {
            return null;
        }

        internal bool IsDiskFilterOn()
        {
            return true;
        }

        internal string GetPlatform()
        {
            return "Legacy";
        }

        internal bool CheckPhysicalVerification()
        {
            return false;
        }

        internal bool SetRemoteAccess(string pass)
        {
            return false;
        }

        internal void setRebootCommitFlag()
        {
        }

        //Used by simMan communication controller to abort any operation/connections _locally_ in dll
        //No need to implement for the legacys
        internal void Disconnect() { }

        // -----------------------------------------------------------------
        // Only in new (implementation for legacy here)

        internal string getLastError { get { return null; } }

        internal bool isEWFActive() { return false; }
        internal void EWFCommit() { }

        //WIFI !
        internal void SetNetworkConfiguration(string profile) { }
        internal void SetNetworkEAPUserData(string profile, string xml) { }
        internal void ConnectToWifiProfile(string profile) { }
        internal string GetNetworkConfiguration() { return null; }
        internal List<Dictionary<string, string>> GetAvailableWifiNetworks() { return null; }
        internal void CommitAndReboot() { }
        internal void PlayDings(int count) { }
        internal bool PlaySound(string path) { return false; }
        /// <summary>
        /// Both out values are set to null before false is returned, because C# requires every out
        /// parameter to be assigned.
        /// </summary>
        internal bool RunScript(string script, int timeout, out string result, out string error) { result = null; error = null; return false; }
        internal Dictionary<string, string> GetSimulatorCustomSettings() { return null; }
        internal bool SetSimulatorCustomSettings(Dictionary<string, string> map) { return false; }
        internal string GetSOMImageVersion()
        {
            try
            {
                var sr = new StreamReader("c:\\SimMan3GImageVer.txt");
                var line = sr.ReadLine();
                sr.Close();
                // Only the first line is examined. A line such as "Ver 3.2" matches
                // case-insensitively and yields "3.2", and a line without the prefix is returned
                // whole.
                var match = Regex.Match(line, "^ver (.*)$", RegexOptions.IgnoreCase);
                if (match.Success)
                    return match.Groups[1].ToString();
                return line;
            }
            catch (Exception)
            {
                // Any failure returns this fixed fallback string, for example a missing file, or
                // an empty file whose null first line makes Regex.Match throw.
                return "1.0.0/1.0.1";
            }
        }

        internal string GetSimSWInstallationVersion() { return null; }
    }
}
