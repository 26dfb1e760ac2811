// Stand-in for the simulator's HTTP API (its update service): a plain device stand-in that answers
// the calls 3g-tool's Wi-Fi jobs make, holding the network configuration in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using JaltaVik.USBWifi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    class Simulator
    {
        private string configuration;
        private string connectedProfile;
        private readonly Dictionary<string, string> eapUserData = new Dictionary<string, string>();

        public static void Run(string configurationFile, int port)
        {
            var simulator = new Simulator { configuration = File.ReadAllText(configurationFile) };
            Program.Serve($"http://+:{port}/", $"Simulator stand-in listening on port {port}", context =>
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = reader.ReadToEnd();
                var call = context.Request.Url.AbsolutePath.Replace("/api/", "");
                if (!simulator.TryAnswer(call, JArray.Parse(body), out var result))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            });
        }

        private bool TryAnswer(string call, JArray args, out object result)
        {
            result = null;
            switch (call)
            {
                case "GetServerTime":
                    result = DateTime.UtcNow;
                    break;
                case "GetNetworkConfiguration":
                    result = configuration;
                    break;
                case "SetNetworkConfiguration":
                    configuration = (string)args[0];
                    Console.WriteLine($"{call}: " + string.Join(", ", Profiles().Select(p => p.name + " " + p.connectionMode)));
                    result = true;
                    return true;
                case "GetAvailableWifiNetworks":
                    result = Networks();
                    break;
                case "ConnectToWifiProfile":
                    connectedProfile = (string)args[0];
                    break;
                case "SetNetworkEAPUserData":
                    eapUserData[(string)args[0]] = (string)args[1];
                    result = true;
                    break;
                default:
                    Console.WriteLine($"{call}: not answered (404)");
                    return false;
            }
            Console.WriteLine($"{call} {args.ToString(Formatting.None)}");
            return true;
        }

        private List<WLANProfile> Profiles()
        {
            var serializer = new XmlSerializer(typeof(ComputerConfiguration));
            var computer = (ComputerConfiguration)serializer.Deserialize(new StringReader(configuration));
            return (computer.NetworkConfig ?? new List<NetworkConfigStruct>())
                .SelectMany(n => n.WLANProfile ?? new List<WLANProfile>()).ToList();
        }

        /// <summary>
        /// One entry per profile; until a profile is connected to, the first auto profile is.
        /// </summary>
        private List<Dictionary<string, string>> Networks()
        {
            var profiles = Profiles();
            var connected = connectedProfile ?? profiles.FirstOrDefault(p => p.connectionMode == "auto")?.name;
            return profiles.Select((p, i) => new Dictionary<string, string>
            {
                ["name"] = p.name,
                ["connected"] = (p.name == connected).ToString(),
                ["strength"] = (90 - 10 * i).ToString()
            }).ToList();
        }
    }
}
