/*
 * Talks to a simulator's update service through one IServerObjectClient held in client, and every
 * public operation delegates to it. The constructor first tries an HTTPS API client. If fetching
 * the server time fails, it falls back to .NET Remoting over a named TCP channel, and throws
 * RemotingException when that probe also fails. Most wrappers catch failures and return a fallback
 * such as false, null or Legacy, some of them logging the error, while others let exceptions reach
 * the caller. Close disconnects the client, and CloseAndUnregisterChannel also removes the
 * registered channel.
 */
using Lleap.Simulator.Update.Library;
using Lleap.Simulator.Update.Library.APIClients;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UpdateService;

namespace ObbeNor
{
    public class SimMan
    {
        private IServerObjectClient client;
        private readonly string identificationSound;
        private ServerObject remObj;
        /// <summary>
        /// Set in SetupRemoting and used as the TCP channel's timeout property, so it must be read
        /// before RegisterTcpChannel runs.
        /// </summary>
        private int callTimeout;
        private TcpChannel channel;
        private const string sec = "ss,ba";
        public ServerObjectHttpClient ServerObjectClient { get; private set; }
        private const int RunScriptTimeout = 18000;

        public enum PlatformEnum
        {
            Legacy,
            Win10
        }

        public SimMan(IPAddress serverIP, string hostname)
        {
            // Falls back to a Windows system sound path when IdentificationSound is not
            // configured; PlayIdentificationSound sends this path to the simulator to play.
            identificationSound = Tools.GetAppSettingOrDefault("IdentificationSound", @"C:\Windows\Media\chimes.wav");
            SetupHttpClient(serverIP, hostname);
            try
            {
                DateTime serverTimeUTC = DateTime.MinValue;
                // Running the call in Task.Run and waiting blocks the constructor until the server
                // time returns; any failure arrives wrapped in an AggregateException and sends
                // control to the remoting fallback.
                Task.Run(async () =>
                {
                    serverTimeUTC = await ServerObjectClient.GetServerTime();
                }).Wait();

                Log.Info($"Successfully connected to HTTPS API. Server time is {serverTimeUTC} UTC. Setting time correction for TOTP service.");
                // The TOTP time correction is set only on the HTTPS path, from the server's UTC
                // time.
                TotpServiceStatic.SetTimeCorrection(serverTimeUTC);
                client = ServerObjectClient;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to establish connection using API. Trying remoting.");
                // SetupRemoting throws RemotingException if the remote probe fails, and that
                // exception leaves the constructor, so no SimMan is created.
                SetupRemoting(serverIP);
            }
        }

        private void SetupHttpClient(IPAddress ip, string hostname)
        {
            var port = Tools.GetAppSettingOrDefault("LLEAPSUSPort", 443);
            // Port 443 is the default when LLEAPSUSPort is unset; the client's info and error
            // messages are routed into Log.
            ServerObjectClient = new ServerObjectHttpClient(ip.ToString(), hostname, port, sec, msg => Log.Info(msg), msg => Log.Error(msg));
            client = ServerObjectClient;
        }

        private void SetupRemoting(IPAddress ip)
        {
            var port = Tools.GetAppSettingOrDefault("UpdateServicePort", 9897);
            Tools.GetAppSettingOrDefault("UpdateServiceConnectionCheckTimeout", 3000);
            callTimeout = Tools.GetAppSettingOrDefault("ManikinUpdateServiceCallTimeout", 20000);
            RegisterTcpChannel(ip, port);
            // ConnectionIsValid returns the probe's exception instead of throwing it, so a
            // non-null result means failure, and the channel is torn down before the exception
            // escapes.
            if (ConnectionIsValid() != null)
            {
                CloseAndUnregisterChannel();
                throw new RemotingException();
            }
        }

        /// <summary>
        /// Uses GetSOMImageVersion as a round-trip probe and reports success as null; it also
        /// reports null when no remote object exists yet.
        /// </summary>
        private Exception ConnectionIsValid()
        {
            if (remObj == null)
            {
                return null;
            }
            try
            {
                client.GetSOMImageVersion();
            }
            catch (Exception e)
            {
                Log.Info($"Unable to establish connection to remote object");
                return e;
            }
            return null;
        }

        /// <summary>
        /// Built once per process from the clock's tick count, so every SimMan instance shares the
        /// same channel name.
        /// </summary>
        private static readonly string ChannelName = "tcp" + DateTime.Now.Ticks;

        private void RegisterTcpChannel(IPAddress serverIP, int port)
        {
            // A channel left registered under this name by an earlier instance is removed first,
            // because ChannelServices refuses to register two channels with the same name.
            var channel = ChannelServices.GetChannel(ChannelName);
            if (channel != null)
            {
                ChannelServices.UnregisterChannel(channel);
            }
            // The name and timeout entries configure the channel, and the null sink providers
            // leave the default formatter chain in place.
            this.channel = new TcpChannel(new Hashtable { ["name"] = ChannelName, ["timeout"] = callTimeout }, null, null);
            ChannelServices.RegisterChannel(this.channel, false);
            Open(serverIP, port);
        }

        /// <summary>
        /// A null port falls back to UpdateServicePort (default 9897). Activator.GetObject only
        /// builds a proxy for the URL without contacting the server, so a bad address first shows
        /// on a real call. The client field is replaced here even if it held the HTTPS client.
        /// </summary>
        public void Open(IPAddress serverIP, int? port)
        {
            if (!port.HasValue)
            {
                port = Tools.GetAppSettingOrDefault("UpdateServicePort", 9897);
            }
            remObj = (ServerObject)Activator.GetObject(typeof(ServerObject), $"tcp://{serverIP}:{port}/UpdateService");
            client = new ServerObjectHelper(remObj);
        }

        public void Close()
        {
            try
            {
                // Errors other than NotImplementedException are logged and not rethrown.
                client.Disconnect();
            }
            catch (NotImplementedException)
            {
                //If it's HTTP connection we have nothing to disconnect. Ignore.
            }
            catch (Exception e)
            {
                Log.Error(e, "Error disconnecting SimMan connection");
            }
        }

        /// <summary>
        /// Disconnects the client before removing the channel it uses.
        /// </summary>
        public void CloseAndUnregisterChannel()
        {
            Close();
            ChannelServices.UnregisterChannel(channel);
        }

        /// <summary>
        /// Derives a 32-byte key and then a 16-byte IV from successive output of one
        /// Rfc2898DeriveBytes stream with a fixed salt, so every call yields the same key and IV.
        /// </summary>
        private static SymmetricAlgorithm GetAlgorithm()
        {
            const string key = "PLACEHOLDER_KEY";
            SymmetricAlgorithm algorithm = Rijndael.Create();
            var rdb = new Rfc2898DeriveBytes(key, new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 });
            algorithm.Padding = PaddingMode.ISO10126;
            algorithm.Key = rdb.GetBytes(32);
            algorithm.IV = rdb.GetBytes(16);
            return algorithm;
        }

        private static string Encrypt(string clearText)
        {
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            MemoryStream ms = new MemoryStream();
            var algorithm = GetAlgorithm();
            CryptoStream cs = new CryptoStream(ms, algorithm.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearBytes, 0, clearBytes.Length);
            // Closing the CryptoStream writes the final padded block into ms, and reading ms
            // before this would drop that block; MemoryStream.ToArray still works after the stream
            // is closed.
            cs.Close();
            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// Any failure reads as false, with nothing logged.
        /// </summary>
        public async Task<bool> IsDiskFilterOn()
        {
            try
            {
                return await client.IsDiskFilterOn();
            }
            catch
            {
                return false;
            }
        }

        public async Task<string> GetWin10SOMStatus()
        {
            try
            {
                return await client.GetWin10SOMStatus();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// There is no try here, so a failed call throws to the caller instead of returning false.
        /// </summary>
        public async Task<bool> CheckPhysicalVerification()
        {
				return await client.CheckPhysicalVerification();
        }

        public async Task<bool> SetRemoteAccess(string pass)
        {
            try
            {
                return await client.SetRemoteAccess(pass);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Null means the value could not be fetched, which callers must tell apart from a real 0
        /// percent; the two methods below follow the same rule.
        /// </summary>
        public async Task<int?> GetAvailableDiskSpaceSystemDrivePercentage()
        {
            try
            {
                return await client.GetAvailableDiskSpaceSystemDrivePercentage();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting available disk space");
                return null;
            }
        }

        public async Task<int?> GetAvailableDiskSpaceConfigDrivePercentage()
        {
            try
            {
                return await client.GetAvailableDiskSpaceConfigDrivePercentage();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting available disk space");
                return null;
            }
        }

        public async Task<int?> GetAvailableDiskSpaceDataDrivePercentage()
        {
            try
            {
                return await client.GetAvailableDiskSpaceDataDrivePercentage();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting available disk space");
                return null;
            }
        }

        public async Task<Dictionary<string, string>> GetSimulatorCustomSettings()
        {
            try
            {
                return await client.GetSimulatorCustomSettings();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting custom simulator settings");
                return null;
            }
        }

        /// <summary>
        /// Returns true only when the call completes without an exception; the failure itself is
        /// not logged.
        /// </summary>
        public async Task<bool> SetSimulatorCustomSettings(Dictionary<string, string> map)
        {
            try
            {
                await client.SetSimulatorCustomSettings(map);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public async Task<PlatformEnum> GetPlatform()
        {
            try
            {
                var result = await client.GetPlatform();
                // Enum.Parse is case-sensitive here, so "Win10" gives Win10, while "win10", null
                // or an unknown name throws and lands on Legacy, as does a failed call.
                return (PlatformEnum)Enum.Parse(typeof(PlatformEnum), result);
            }
            catch
            {
                return PlatformEnum.Legacy;
            }            
        }

        /// <summary>
        /// Unlike the getters, the network setters and PlayIdentificationSound let exceptions reach
        /// the caller.
        /// </summary>
        public async Task SetNetworkConfiguration(string computerConfigXML)
        {
            await client.SetNetworkConfiguration(computerConfigXML);
        }

        public void ConnectToWifiProfile(string profile)
        {
            client.ConnectToWifiProfile(profile);
        }

        public async Task SetNetworkEAPUserData(string profile, string xml)
        {
            await client.SetNetworkEAPUserData(profile, xml);
        }

        public async Task<bool> PlayIdentificationSound()
        {
            return await client.PlaySound(identificationSound);
        }

        public async Task<string> GetNetworkConfiguration()
        {
            try
            {
                return await client.GetNetworkConfiguration();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to get network configuration from manikin");
                return null;
            }
        }

        public async Task<List<Dictionary<string, string>>> GetAvailableWifiNetworks()
        {
            try
            {
                return await client.GetAvailableWifiNetworks();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to get available wifi networks from manikin");
                return null;
            }
        }

        public async Task<bool> IsWifiAvailable()
        {
            try
            {
                var result = await client.GetAvailableWifiNetworks();
                Log.Info("IsWifiAvailable returned " + result);
                // Any non-null list, even an empty one, counts as wifi being available.
                return result != null;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to get available wifi networks from manikin");
                return false;
            }
        }

        public async Task<bool> SetManikinName(string manikinName)
        {
            try
            {
                string stringOfData =
"<?xml version=\"1.0\"?><ComputerConfiguration><ComputerName>{0}</ComputerName></ComputerConfiguration>";

                // SecurityElement.Escape keeps the name from breaking the XML, so "A&B" becomes
                // "A&amp;B" inside ComputerName.
                var profile = string.Format(stringOfData, System.Security.SecurityElement.Escape(manikinName));
                Log.Info("Applying profile '{0}'", profile);

                // The name goes out as a ComputerConfiguration document through the same client
                // call that SetNetworkConfiguration uses.
                await client.SetNetworkConfiguration(profile);

                return true;
            }
            catch (Exception e)
            {
                Log.Info(e, "Commit and reboot of patient simulator returned with an exception (but this might be normal behavior depending on settings)");
                return false;
            }
        }

        public async Task<bool> CommitAndRestart()
        {
            try
            {
                // Any exception is discarded and true is returned regardless, so the result never
                // signals a failed commit.
                await client.CommitAndReboot();
            }
            catch (Exception) { }
            return true;
        }

        /// <summary>
        /// Uses the same call as CommitAndRestart and behaves the same way.
        /// </summary>
        public async Task<bool> Restart()
        {
            try
            {
                await client.CommitAndReboot();
            }
            catch (Exception) { }
            return true;
        }

        private async Task<bool> RunScript(string script)
        {
            var result = new RunScriptResponseDto();
            try
            {
                // RunScriptTimeout is passed to the client with each script, and any exception
                // gives false.
                await client.RunScript(script, RunScriptTimeout);
                return true;
            }
            catch (Exception)
            {
                Log.Info("Result = {0}", result.Result);
                Log.Info("Error = {0}", result.Error);

                return false;
            }
        }

        public async Task<string> GetOSInformation()
        {
            // This is the same call that ConnectionIsValid uses as its remoting probe.
            return await client.GetSOMImageVersion();
        }

        public static bool IsManikinPortOpen(IPAddress address)
        {
            if (address.Equals(IPAddress.Any))
            {
                return false;
            }

            // Checks the remoting port rather than the HTTPS port, using app-setting defaults of
            // 9897 for the port and 3000 for the timeout.
            var port = Tools.GetAppSettingOrDefault("UpdateServicePort", 9897);
            var timeout = Tools.GetAppSettingOrDefault("UpdateServiceConnectionCheckTimeout", 3000);

            return NetworkTools.IsPortOpen(address, port, timeout);
        }

        public async Task<string> GetSimSWInstallationVersion()
        {
            return await client.GetSimSWInstallationVersion();
        }
    }
}
