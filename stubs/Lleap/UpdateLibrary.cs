// Stand-in for the outside Lleap.Simulator.Update.Library: the client of the simulator's update
// service. ServerObjectHttpClient makes each call as JSON over plain HTTP; the sign-in that the
// real service asks for (TOTP) is not rebuilt, and TotpServiceStatic only keeps the clock offset.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Lleap.Simulator.Update.Library
{
    public class RunScriptResponseDto
    {
        public string Result { get; set; }
        public string Error { get; set; }
    }

    public static class TotpServiceStatic
    {
        /// <summary>
        /// How far the server's clock is ahead of this machine's.
        /// </summary>
        public static TimeSpan TimeCorrection { get; private set; }

        public static void SetTimeCorrection(DateTime serverTimeUtc)
        {
            TimeCorrection = serverTimeUtc - DateTime.UtcNow;
        }
    }
}

namespace Lleap.Simulator.Update.Library.APIClients
{
    public interface IServerObjectClient
    {
        Task<string> GetPlatform();
        Task<bool> SetNetworkConfiguration(string profile);
        Task<bool> SetNetworkEAPUserData(string profile, string xml);
        Task<List<Dictionary<string, string>>> GetAvailableWifiNetworks();
        Task<string> GetNetworkConfiguration();
        Task<string> GetWin10SOMStatus();
        Task<string> GetSOMImageVersion();
        Task<string> GetSimSWInstallationVersion();
        Task<bool> CheckPhysicalVerification();
        Task<bool> SetRemoteAccess(string pass);
        Task<bool> PlaySound(string path);
        Task<RunScriptResponseDto> RunScript(string script, int timeout);
        Task<Dictionary<string, string>> GetSimulatorCustomSettings();
        Task<bool> IsDiskFilterOn();
        Task<bool> SetSimulatorCustomSettings(Dictionary<string, string> map);
        Task CommitAndReboot();
        Task<int?> GetAvailableDiskSpaceSystemDrivePercentage();
        Task<int?> GetAvailableDiskSpaceConfigDrivePercentage();
        Task<int?> GetAvailableDiskSpaceDataDrivePercentage();
        void Disconnect();
        void ConnectToWifiProfile(string profile);
    }

    /// <summary>
    /// Each call is POST http://ip:port/api/&lt;member name&gt; with the arguments as a JSON array;
    /// the answer's JSON is the result.
    /// </summary>
    public class ServerObjectHttpClient : IServerObjectClient
    {
        private readonly HttpClient http;
        private readonly string hostname;
        private readonly Action<string> logInfo;
        private readonly Action<string> logError;

        public ServerObjectHttpClient(string ip, string hostname, int port, string security, Action<string> logInfo, Action<string> logError)
        {
            http = new HttpClient { BaseAddress = new Uri($"http://{ip}:{port}/api/") };
            this.hostname = hostname;
            this.logInfo = logInfo;
            this.logError = logError;
        }

        public Task<DateTime> GetServerTime() => Call<DateTime>(nameof(GetServerTime));
        public Task<string> GetPlatform() => Call<string>(nameof(GetPlatform));
        public Task<bool> SetNetworkConfiguration(string profile) => Call<bool>(nameof(SetNetworkConfiguration), profile);
        public Task<bool> SetNetworkEAPUserData(string profile, string xml) => Call<bool>(nameof(SetNetworkEAPUserData), profile, xml);
        public Task<List<Dictionary<string, string>>> GetAvailableWifiNetworks() => Call<List<Dictionary<string, string>>>(nameof(GetAvailableWifiNetworks));
        public Task<string> GetNetworkConfiguration() => Call<string>(nameof(GetNetworkConfiguration));
        public Task<string> GetWin10SOMStatus() => Call<string>(nameof(GetWin10SOMStatus));
        public Task<string> GetSOMImageVersion() => Call<string>(nameof(GetSOMImageVersion));
        public Task<string> GetSimSWInstallationVersion() => Call<string>(nameof(GetSimSWInstallationVersion));
        public Task<bool> CheckPhysicalVerification() => Call<bool>(nameof(CheckPhysicalVerification));
        public Task<bool> SetRemoteAccess(string pass) => Call<bool>(nameof(SetRemoteAccess), pass);
        public Task<bool> PlaySound(string path) => Call<bool>(nameof(PlaySound), path);
        public Task<RunScriptResponseDto> RunScript(string script, int timeout) => Call<RunScriptResponseDto>(nameof(RunScript), script, timeout);
        public Task<Dictionary<string, string>> GetSimulatorCustomSettings() => Call<Dictionary<string, string>>(nameof(GetSimulatorCustomSettings));
        public Task<bool> IsDiskFilterOn() => Call<bool>(nameof(IsDiskFilterOn));
        public Task<bool> SetSimulatorCustomSettings(Dictionary<string, string> map) => Call<bool>(nameof(SetSimulatorCustomSettings), map);
        public Task CommitAndReboot() => Call<object>(nameof(CommitAndReboot));
        public Task<int?> GetAvailableDiskSpaceSystemDrivePercentage() => Call<int?>(nameof(GetAvailableDiskSpaceSystemDrivePercentage));
        public Task<int?> GetAvailableDiskSpaceConfigDrivePercentage() => Call<int?>(nameof(GetAvailableDiskSpaceConfigDrivePercentage));
        public Task<int?> GetAvailableDiskSpaceDataDrivePercentage() => Call<int?>(nameof(GetAvailableDiskSpaceDataDrivePercentage));

        /// <summary>
        /// An HTTP connection has nothing to disconnect.
        /// </summary>
        public void Disconnect() => throw new NotImplementedException();

        public void ConnectToWifiProfile(string profile) => Call<object>(nameof(ConnectToWifiProfile), profile).GetAwaiter().GetResult();

        private async Task<T> Call<T>(string member, params object[] args)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, member)
            {
                Content = new StringContent(JsonConvert.SerializeObject(args), Encoding.UTF8, "application/json")
            };
            request.Headers.Host = hostname;
            logInfo($"Calling {member} on {http.BaseAddress}");
            using (var response = await http.SendAsync(request).ConfigureAwait(false))
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    logError($"{member} failed: {(int)response.StatusCode} {response.ReasonPhrase} {body}");
                    throw new HttpRequestException($"{member} failed: {(int)response.StatusCode} {response.ReasonPhrase}");
                }
                return JsonConvert.DeserializeObject<T>(body);
            }
        }
    }
}
