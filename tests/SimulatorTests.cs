using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using JaltaVik.USBWifi;
using Lleap.Simulator.Update.Library.APIClients;
using Xunit;
using static _3g_tool.Tests.Programs;

namespace _3g_tool.Tests
{
    /// <summary>
    /// get-wifi and set-wifi against the stand-in simulator, which starts with
    /// stubs/network-config.xml: ClassroomNet (auto, so connected) and DebriefNet (manual).
    /// </summary>
    public class SimulatorTests
    {
        /// <summary>
        /// The port here must stay equal to the one HeldConfiguration connects to, or the read-back
        /// reaches no simulator.
        /// </summary>
        private static StandIn StartSimulator() => new StandIn("simulator", "network-config.xml", "18443");

        /// <summary>
        /// The report expected for the unchanged starting configuration, with every value as a
        /// string. The tests compare the whole dictionary, so JsonReport and XmlReport must yield
        /// exactly these five keys.
        /// </summary>
        private static readonly Dictionary<string, string> ConnectedToClassroomNet = new Dictionary<string, string>
        {
            ["wifi-connected"] = "True",
            ["wifi-connecting"] = "False",
            ["wifi-signal"] = "90",
            ["wifi-ssid"] = "ClassroomNet",
            ["wifi-available"] = "True"
        };

        /// <summary>
        /// The profiles of the configuration that the stand-in holds now, and its caption name.
        /// </summary>
        private static (List<WLANProfile> profiles, string caption) HeldConfiguration()
        {
            // Blocks on Result so the test reads the configuration only after the tool's run has
            // finished writing it.
            var client = new ServerObjectHttpClient("127.0.0.1", "localhost", 18443, "", _ => { }, _ => { });
            var xml = client.GetNetworkConfiguration().Result;
            var config = (ComputerConfiguration)new XmlSerializer(typeof(ComputerConfiguration)).Deserialize(new StringReader(xml));
            // Single throws unless the configuration holds exactly one NetworkConfig. That makes
            // every read-back also assert that set-wifi left one network section, not zero or two.
            return (config.NetworkConfig.Single().WLANProfile, config.NetworkConfig.Single().PartOfCaptionName);
        }

        [Fact]
        public void GetWifiPrintsTheConnectedNetworkAsJson()
        {
            using (StartSimulator())
            {
                var (exitCode, output) = Run3gTool("127.0.0.1", "get-wifi", "/hostname:localhost");

                Assert.Equal(0, exitCode);
                Assert.StartsWith("{", output);
                // The ip is checked on its own because ConnectedToClassroomNet has no ip key.
                Assert.Equal("127.0.0.1", (string)Newtonsoft.Json.Linq.JObject.Parse(output)["ip"]);
                Assert.Equal(ConnectedToClassroomNet, JsonReport(output));
            }
        }

        [Fact]
        public void GetWifiPrintsTheConnectedNetworkAsXml()
        {
            using (StartSimulator())
            {
                var (exitCode, output) = Run3gTool("127.0.0.1", "/xml", "get-wifi", "/hostname:localhost");

                Assert.Equal(0, exitCode);
                Assert.StartsWith("<?xml", output);
                Assert.Contains("<ip>127.0.0.1</ip>", output);
                Assert.Equal(ConnectedToClassroomNet, XmlReport(output));
            }
        }

        [Fact]
        public void SetWifiAddsAPskProfileAndConnectsToIt()
        {
            using (StartSimulator())
            {
                var (exitCode, output) = Run3gTool("127.0.0.1", "set-wifi", "/hostname:localhost", "/ssid:SkillsLab", "/pass:lab-secret");

                Assert.Equal(0, exitCode);
                var report = JsonReport(output);
                Assert.Equal("True", report["wifi-connected"]);
                Assert.Equal("SkillsLab", report["wifi-ssid"]);
                var (profiles, caption) = HeldConfiguration();
                // After a write the caption name reads back as empty, even when the starting
                // configuration was used.
                Assert.Equal("", caption);
                // The known profiles keep their order and are all set to manual, ClassroomNet
                // included. The new profile is appended last and is the only one in auto mode,
                // which is also why Last picks it out below.
                Assert.Equal(new[] { "ClassroomNet manual", "DebriefNet manual", "SkillsLab auto" }, profiles.Select(p => p.name + " " + p.connectionMode));
                var added = profiles.Last().MSM.security;
                Assert.Equal("WPA2PSK", added.authEncryption.authentication);
                Assert.Equal("lab-secret", added.sharedKey.keyMaterial);
            }
        }

        [Fact]
        public void SetWifiOnAConfigurationWithNoNetworkConfigAddsOneForTheProfile()
        {
            var empty = Path.Combine(Folder, "empty-config.xml");
            // A configuration with no NetworkConfig element at all, which set-wifi must create
            // before it can add the profile.
            File.WriteAllText(empty, "<?xml version=\"1.0\" encoding=\"utf-8\"?><ComputerConfiguration />");
            using (new StandIn("simulator", empty, "18443"))
            {
                var (exitCode, output) = Run3gTool("127.0.0.1", "set-wifi", "/hostname:localhost", "/ssid:SkillsLab", "/pass:lab-secret");

                Assert.Equal(0, exitCode);
                Assert.Equal("SkillsLab", JsonReport(output)["wifi-ssid"]);
                // Single here proves the new profile is the only one, since the starting file had
                // none.
                Assert.Equal("SkillsLab auto", HeldConfiguration().profiles.Select(p => p.name + " " + p.connectionMode).Single());
            }
        }

        [Fact]
        public void SetWifiWithAUserAddsAPeapProfileAndItsCredentials()
        {
            using (var simulator = StartSimulator())
            {
                var (exitCode, output) = Run3gTool("127.0.0.1", "set-wifi", "/hostname:localhost", "/ssid:CampusSecure", "/user:trainer", "/pass:trainer-secret");

                Assert.Equal(0, exitCode);
                Assert.Equal("CampusSecure", JsonReport(output)["wifi-ssid"]);
                // With a user given, the profile uses 802.1X instead of a shared key.
                var added = HeldConfiguration().profiles.Single(p => p.name == "CampusSecure").MSM.security;
                Assert.Equal("WPA2", added.authEncryption.authentication);
                Assert.True(added.authEncryption.useOneX);
                Assert.Equal(25, added.OneX.EAPConfig.EapHostConfig.EapMethod.Type);
                // The user name and password are checked in what the simulator recorded for its
                // SetNetworkEAPUserData call on CampusSecure. The held profile is not checked for
                // them.
                var userData = simulator.Line("SetNetworkEAPUserData [\"CampusSecure\"");
                Assert.Contains("<MsChapV2:Username>trainer</MsChapV2:Username>", userData);
                Assert.Contains("<MsChapV2:Password>trainer-secret</MsChapV2:Password>", userData);
            }
        }

        [Fact]
        public void SetWifiOnAKnownSsidKeepsItsSecurityAndTakesTheNewKey()
        {
            using (StartSimulator())
            {
                // The second run reads back the configuration that the first one wrote.
                Assert.Equal(0, Run3gTool("127.0.0.1", "set-wifi", "/hostname:localhost", "/ssid:SkillsLab", "/pass:lab-secret").exitCode);
                // Even with a user given, an SSID that is already known keeps its PSK security
                // with no OneX block; only the key material is replaced.
                var (exitCode, _) = Run3gTool("127.0.0.1", "set-wifi", "/hostname:localhost", "/ssid:SkillsLab", "/user:trainer", "/pass:new-secret");

                Assert.Equal(0, exitCode);
                var known = HeldConfiguration().profiles.Single(p => p.name == "SkillsLab").MSM.security;
                Assert.Equal("WPA2PSK", known.authEncryption.authentication);
                Assert.Null(known.OneX);
                Assert.Equal("new-secret", known.sharedKey.keyMaterial);
            }
        }
    }
}
