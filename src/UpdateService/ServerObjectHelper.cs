/*
 * Adapts ServerObject to the asynchronous IServerObjectClient interface. Each call is forwarded to
 * the wrapped instance and its result is wrapped in an already-completed Task via Task.FromResult,
 * so nothing runs in the background and the work finishes before the Task is returned.
 * SetNetworkConfiguration, SetNetworkEAPUserData and CommitAndReboot catch exceptions, log them
 * and report failure through their result. In every other method, an exception from the wrapped
 * object is thrown directly from the call rather than stored in the returned Task. The void and
 * bool members forward synchronously with no wrapping.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lleap.Simulator.Update.Library.APIClients;
using Lleap.Simulator.Update.Library;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ObbeNor;

namespace UpdateService
{
    public class ServerObjectHelper : IServerObjectClient
    {
        /// <summary>
        /// The single wrapped instance, set once in the constructor. If null is passed there, each
        /// forwarded call fails with NullReferenceException, which only the three catching methods
        /// log and turn into a failure result.
        /// </summary>
        private readonly ServerObject remObj;

        public ServerObjectHelper(ServerObject remObj)
        {
            this.remObj = remObj;
        }

        public Task<string> GetPlatform()
        {
            return Task.FromResult(remObj.GetPlatform());
        }

        public Task<bool> SetNetworkConfiguration(string profile)
        {
            try
            {
                // True is returned once the wrapped call returns without throwing, so it reports
                // only that no exception occurred.
                remObj.SetNetworkConfiguration(profile);
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error setting network configuration");
                return Task.FromResult(false);
            }
        }

        public Task<bool> SetNetworkEAPUserData(string profile, string xml)
        {
            try
            {
                remObj.SetNetworkEAPUserData(profile, xml);
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error setting network configuration");
                return Task.FromResult(false);
            }
        }

        public Task<List<Dictionary<string, string>>> GetAvailableWifiNetworks()
        {
            return Task.FromResult(remObj.GetAvailableWifiNetworks());
        }

        public Task<string> GetNetworkConfiguration()
        {
            return Task.FromResult(remObj.GetNetworkConfiguration());
        }

        public Task<string> GetWin10SOMStatus()
        {
            return Task.FromResult(remObj.GetWin10SOMStatus());
        }

        public Task<string> GetSOMImageVersion()
        {
            return Task.FromResult(remObj.GetSOMImageVersion());
        }

        public Task<string> GetSimSWInstallationVersion()
        {
            return Task.FromResult(remObj.GetSimSWInstallationVersion());
        }

        public Task<bool> CheckPhysicalVerification()
        {
            return Task.FromResult(remObj.CheckPhysicalVerification());
        }

        public Task<bool> SetRemoteAccess(string pass)
        {
            return Task.FromResult(remObj.SetRemoteAccess(pass));
        }

        public Task<bool> PlaySound(string path)
        {
            return Task.FromResult(remObj.PlaySound(path));
        }

        public Task<RunScriptResponseDto> RunScript(string script, int timeout)
        {
            // The wrapped bool result is discarded; callers see only the two out strings, which
            // ServerObject sets to null.
            remObj.RunScript(script, timeout, out var result, out var error);

            var response = new RunScriptResponseDto
            {
                Result = result,
                Error = error
            };

            return Task.FromResult(response);
        }

        public Task<Dictionary<string, string>> GetSimulatorCustomSettings()
        {
            return Task.FromResult(remObj.GetSimulatorCustomSettings());
        }

        public Task<bool> IsDiskFilterOn()
        {
            return Task.FromResult(remObj.IsDiskFilterOn());
        }

        public Task<bool> SetSimulatorCustomSettings(Dictionary<string, string> map)
        {
            return Task.FromResult(remObj.SetSimulatorCustomSettings(map));
        }

        public Task CommitAndReboot()
        {
            try
            {
                remObj.CommitAndReboot();
                // Both paths return a completed Task, so a caller awaiting it never observes a
                // failure; the exception reaches only the log.
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error setting network configuration");
                return Task.CompletedTask;
            }
        }

        public Task<int?> GetAvailableDiskSpaceSystemDrivePercentage()
        {
            return Task.FromResult(remObj.GetAvailableDiskSpaceSystemDrivePercentage());
        }

        public Task<int?> GetAvailableDiskSpaceConfigDrivePercentage()
        {
            return Task.FromResult(remObj.GetAvailableDiskSpaceConfigDrivePercentage());
        }

        public Task<int?> GetAvailableDiskSpaceDataDrivePercentage()
        {
            return Task.FromResult(remObj.GetAvailableDiskSpaceDataDrivePercentage());
        }

        /// <summary>
        /// These void members forward without a try/catch, so exceptions from the wrapped object
        /// reach the caller directly.
        /// </summary>
        public void AbortOperations()
        {
            remObj.abortOperations();
        }

        public void RebootBaseBoard()
        {
            remObj.rebootBaseBoard();
        }

        public void KillServerApp()
        {
            remObj.killServerApp();
        }

        public void RebootSOM()
        {
            remObj.rebootSOM();
        }

        public void SetRebootCommitFlag()
        {
            remObj.setRebootCommitFlag();
        }

        public void Disconnect()
        {
            remObj.Disconnect();
        }

        /// <summary>
        /// Unlike the Task-returning members, this answers synchronously with the wrapped bool.
        /// </summary>
        public bool IsEWFActive()
        {
            return remObj.isEWFActive();
        }

        public void EWFCommit()
        {
            remObj.EWFCommit();
        }

        public void ConnectToWifiProfile(string profile)
        {
            remObj.ConnectToWifiProfile(profile);
        }

        public void PlayDings(int count)
        {
            remObj.PlayDings(count);
        }
    }
}
