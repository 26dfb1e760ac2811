/*
 * Implements a command-line tool that reads or changes the Wi-Fi settings of a simulator at a
 * given IP address. It prints the collected results as indented JSON, or as XML with /xml. Main
 * parses the arguments into flags and values, builds a SimMan connection, and then runs SetWifi
 * and GetWifi, which both append key/value pairs to one shared ReturnValue; SetWifi ends by
 * calling GetWifi itself. SetWifi downloads the network configuration XML, merges a new or updated
 * WLAN profile into it, uploads it, optionally uploads EAP user credentials, and asks the device
 * to connect. Any exception ends the program with the exception text and exit code 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using ObbeNor;
using Newtonsoft.Json;
using UpdateService;
using Formatting = Newtonsoft.Json.Formatting;

namespace _3g_tool
{
	static class Program
	{
		/// <summary>
		/// Upper bound in milliseconds on each Wait for an upload in SetWifi. Wait's bool result is
		/// ignored, so after 20 s execution simply continues.
		/// </summary>
		private const int wifiLongTimeoutMs = 20000;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
            Console.OutputEncoding = new UTF8Encoding(false); // no byte-order mark before the output
			// The IP plus at least one more argument are needed; otherwise usage text is printed
			// and the process exits normally with code 0.
			if (args.Length < 2)
			{
				Help();
				return;
			}
            SimMan com = null;
			try
			{
				string ip = args[0];
				bool useXML = false;
				bool setWifi = false;
				bool getWifi = false;
				string ssid = "";
				string pass = "";
				string user = "";
                string hostname = "";
                var returnValue = new ReturnValue();
                returnValue.ip = ip;

                // Arguments after the IP are matched by prefix, so "/xmlfoo" also selects XML
                // output. Unrecognised arguments are ignored, a repeated option keeps its last
                // value, and "set-wifi" is matched case-sensitively.
                for (int i = 1; i < args.Length; i++)
				{
					if (args[i].StartsWith("/xml", StringComparison.InvariantCultureIgnoreCase))
						useXML = true;
					else if (args[i].StartsWith("get-wifi", StringComparison.InvariantCultureIgnoreCase))
						getWifi = true;
					else if (args[i].StartsWith("set-wifi"))
						setWifi = true;
					else if (args[i].StartsWith("/ssid:", StringComparison.InvariantCultureIgnoreCase))
						ssid = args[i].Substring("/ssid:".Length);
					else if (args[i].StartsWith("/pass:", StringComparison.InvariantCultureIgnoreCase))
						pass = args[i].Substring("/pass:".Length);
					else if (args[i].StartsWith("/user:", StringComparison.InvariantCultureIgnoreCase))
						user = args[i].Substring("/user:".Length);
                    else if (args[i].StartsWith("/hostname:", StringComparison.InvariantCultureIgnoreCase))
                        hostname = args[i].Substring("/hostname:".Length);
                }

                // The hostname check runs before connecting. Its ArgumentException lands in the
                // catch below, so a missing /hostname: gives exit code 1.
                if ((getWifi || setWifi) && String.IsNullOrEmpty(hostname))
                    throw new ArgumentException("/hostname:<hostname> must be specified");

                // IPAddress.Parse throws FormatException on a malformed first argument, which also
                // ends in the catch block.
                com = new SimMan(System.Net.IPAddress.Parse(ip), hostname);

                // Set runs before get. With both commands the wifi-* keys are appended twice,
                // because SetWifi calls GetWifi and AddValue never replaces an existing key.
                if (setWifi)
					SetWifi(com, ref returnValue, ssid, user, pass, ip);

                if (getWifi)
					GetWifi(com, ref returnValue, ip);

                com = null;

                if (useXML)
                    Console.WriteLine(returnValue.ToXMLString());
                else
                    Console.WriteLine(JsonConvert.SerializeObject(returnValue, Formatting.Indented));
            }
            catch (Exception ex)
			{
				// Errors go to standard output, not standard error, so a caller must check the
				// exit code to tell them apart from results.
				Console.WriteLine(ex);
				Environment.Exit(1);
			}
		}

		private static void SetWifi(SimMan com, ref ReturnValue result, string ssid, string user, string pass, string ip)
		{
			// Without a Wi-Fi adapter the configuration is left untouched and only GetWifi runs.
			// An empty configuration returns early and skips GetWifi, leaving no wifi-* keys.
			if (com.IsWifiAvailable().Result)
			{
				var configurationXml = com.GetNetworkConfiguration().Result;
				if (String.IsNullOrEmpty(configurationXml))
					return;

				var xsm = new XmlSerializer(typeof(JaltaVik.USBWifi.ComputerConfiguration)); //NOTE: has to be this namespace
				var configuration = (JaltaVik.USBWifi.ComputerConfiguration)xsm.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(configurationXml)));

				// Enterprise mode (WPA2 with useOneX and nested EAP settings) is chosen when a
				// /user: value is given or the raw command line contains
				// /simulateEnterpriseNetwork. Otherwise a WPA2PSK profile carrying the pass phrase
				// is built.
				var isEnterprise = !String.IsNullOrEmpty(user) || Environment.CommandLine.Contains("/simulateEnterpriseNetwork");
				//*** NOTE: Keep this in sync with CommunicationController.ApplyWifi() ***
				var profile = new JaltaVik.USBWifi.WLANProfile
				{
					MSM = new JaltaVik.USBWifi.MSM
					{
						security = isEnterprise ? new JaltaVik.USBWifi.security
						{
							authEncryption = new JaltaVik.USBWifi.authEncryption() { authentication = "WPA2", encryption = "AES", useOneX = true },
							sharedKey = new JaltaVik.USBWifi.sharedKey() { keyType = "passPhrase", Protected = false, keyMaterial = pass }, //Also has to be this namespace (dupes of WLANProfile namecard).
							PMKCacheMode = "enabled",
							PMKCacheSize = 128,
							PMKCacheTTL = 720,
							preAuthMode = "disabled",
							OneX = new JaltaVik.USBWifi.OneX
							{
								authMode = "user",
								cacheUserData = true,
								EAPConfig = new JaltaVik.USBWifi.EAPConfig
								{
									EapHostConfig = new JaltaVik.USBWifi.EapHostConfig
									{
										Config = new JaltaVik.USBWifi.Config
										{
											Eap = new JaltaVik.USBWifi.Eap
											{
												EapType = new JaltaVik.USBWifi.EapType
												{
													Eap = new JaltaVik.USBWifi.Eap
													{
														EapTypeMsChap = new JaltaVik.USBWifi.EapType { UseWinLogonCredentials = false },
														Type = 26
													},
													EnableQuarantineChecks = false,
													FastReconnect = true,
													InnerEapOptional = false,
													PeapExtensions = new JaltaVik.USBWifi.PeapExtensions
													{
														AcceptServerName = true,
														PeapExtensionsV2 = new JaltaVik.USBWifi.PeapExtensionsV2
														{
															AllowPromptingWhenServerCANotFound = false
														},
														PerformServerValidation = false
													},
													RequireCryptoBinding = false,
													ServerValidation = new JaltaVik.USBWifi.ServerValidation
													{
														DisableUserPromptForServerValidation = false,
														ServerNames = new List<string>()
													}
												},
												Type = 25
											}
										},
										EapMethod = new JaltaVik.USBWifi.EapMethod
										{
											AuthorId = 0,
											Type = 25,
											VendorId = 0,
											VendorType = 0
										}
									}
								}
							}
						} : new JaltaVik.USBWifi.security
						{
							authEncryption = new JaltaVik.USBWifi.authEncryption() { authentication = "WPA2PSK", encryption = "AES", useOneX = false },
							sharedKey = new JaltaVik.USBWifi.sharedKey() { keyType = "passPhrase", Protected = false, keyMaterial = pass }
						}
					},
					name = ssid,
					connectionMode = "auto",
					connectionType = "ESS",
					SSIDConfig = new JaltaVik.USBWifi.SSIDConfig
					{
						SSID = new JaltaVik.USBWifi.SSID
						{
							name = ssid
						}
					}
				};

				//Find the network config object that has the WLANProfile list
				//If none has, create that list (need it for future compatibility)
				if (configuration.NetworkConfig == null)
					configuration.NetworkConfig = new List<JaltaVik.USBWifi.NetworkConfigStruct>();
				// An empty list gets one blank entry, so curProfiles below cannot be null when the
				// new profile is added or PartOfCaptionName is cleared.
				if (configuration.NetworkConfig.Count == 0)
					configuration.NetworkConfig.Add(new JaltaVik.USBWifi.NetworkConfigStruct());
				JaltaVik.USBWifi.NetworkConfigStruct curProfiles = null;
				bool found = false;
				foreach (var proconfig in configuration.NetworkConfig)
				{
					// curProfiles ends as the last entry with a non-empty WLANProfile list, or the
					// first entry if none has one. For example, entries [empty, A with 2 profiles,
					// B with 1] select B.
					if (curProfiles == null || (proconfig.WLANProfile != null && proconfig.WLANProfile.Count > 0))
						curProfiles = proconfig;

					if (proconfig.WLANProfile == null)
						continue;

					foreach (var prof in proconfig.WLANProfile)
					{
						// A profile whose name equals the SSID (case-sensitive) keeps its own
						// security settings, except that its shared key and SSID block are taken
						// from the new profile, and it is set to connect automatically. Every
						// other profile is set to manual.
						if (prof.name == ssid)
						{
							prof.connectionMode = "auto";
							prof.SSIDConfig = profile.SSIDConfig;
							prof.MSM.security.sharedKey = profile.MSM.security.sharedKey;
							profile = prof;
							found = true;
						}
						else {
							prof.connectionMode = "manual";
						}
					}
				}
				// An empty SSID with no match adds no profile, but every existing profile has
				// still been set to manual above.
				if (!found && !string.IsNullOrEmpty(ssid))
				{
					if (curProfiles.WLANProfile == null)
						curProfiles.WLANProfile = new List<JaltaVik.USBWifi.WLANProfile>();
					curProfiles.WLANProfile.Add(profile);
				}

				//Remove partOfCaption, the Simulator doesn't instantly update the status of that COM device when we destory it here)
				//This will spam new addressing table entries
				curProfiles.PartOfCaptionName = "";

				//Write back the updated xml and upload
				var sw = new Utf8StringWriter(); // declares utf-8, as the UTF-8 bytes above are read back
				xsm.Serialize(sw, configuration); //xml => string (then into bytebuffer below)
				configurationXml = sw.ToString();
				// The merged configuration is uploaded first; EAP credentials are stored against
				// the SSID only afterwards.
				com.SetNetworkConfiguration(configurationXml).Wait(wifiLongTimeoutMs);

				//If we are using PEAP, we need to store the username/pass. (login is sent each time).
				if (isEnterprise)
				{
					using (var ms = new MemoryStream()) //SetNetworkEAPUserData expects the string parsed into binary (utf8), we can't pass in a normal utf16 0x0000 terminated string
					{
						var settings = new System.Xml.XmlWriterSettings();
						settings.Indent = true;
						settings.Encoding = new System.Text.UTF8Encoding(false);
						// The writer is disposed at the end of this using block, which flushes all
						// the XML into ms before ms.ToArray() reads it below.
						using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(ms, settings))
						{
							// Begin writing.
							writer.WriteStartDocument();
							writer.WriteStartElement("EapHostUserCredentials", "http://www.microsoft.com/provisioning/EapHostUserCredentials");
							writer.WriteAttributeString("xmlns", "eapCommon", null, "http://www.microsoft.com/provisioning/EapCommon");
							writer.WriteAttributeString("xmlns", "baseEap", null, "http://www.microsoft.com/provisioning/BaseEapMethodUserCredentials");
							writer.WriteStartElement("EapMethod");
							writer.WriteElementString("eapCommon", "Type", null, "25");
							writer.WriteElementString("eapCommon", "AuthorId", null, "0");
							writer.WriteEndElement();
							writer.WriteStartElement("Credentials");
							writer.WriteAttributeString("xmlns", "eapUser", null, "http://www.microsoft.com/provisioning/EapUserPropertiesV1");
							writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
							writer.WriteAttributeString("xmlns", "baseEap", null, "http://www.microsoft.com/provisioning/BaseEapUserPropertiesV1");
							writer.WriteAttributeString("xmlns", "MsPeap", null, "http://www.microsoft.com/provisioning/MsPeapUserPropertiesV1");
							writer.WriteAttributeString("xmlns", "MsChapV2", null, "http://www.microsoft.com/provisioning/MsChapV2UserPropertiesV1");
							// The credentials nest an inner Eap of Type 26, holding the MsChapV2
							// user name and password, inside an outer Eap of Type 25 under the
							// MsPeap routing identity. These match the EAP types set in the
							// profile above.
							writer.WriteStartElement("baseEap", "Eap", null);
							writer.WriteElementString("baseEap", "Type", null, "25");
							writer.WriteStartElement("MsPeap", "EapType", null);
							writer.WriteElementString("MsPeap", "RoutingIdentity", null, user);
							writer.WriteStartElement("baseEap", "Eap", null);
							writer.WriteElementString("baseEap", "Type", null, "26");
							writer.WriteStartElement("MsChapV2", "EapType", null);
							writer.WriteElementString("MsChapV2", "Username", null, user);
							writer.WriteElementString("MsChapV2", "Password", null, pass);
							writer.WriteElementString("MsChapV2", "LogonDomain", null, "");
							writer.WriteEndElement();
							writer.WriteEndElement();
							writer.WriteEndElement();
							writer.WriteEndElement();
							writer.WriteEndElement();
							writer.WriteEndDocument();
						}
						com.SetNetworkEAPUserData(ssid, Encoding.UTF8.GetString(ms.ToArray())).Wait(wifiLongTimeoutMs);
					}
				}

				//Should also connect to the network when we set it.
				com.ConnectToWifiProfile(ssid);
			}

			//Do a getWifi also (helps validate the result given below)
			GetWifi(com, ref result, ip);
		}

		private static void GetWifi(SimMan com, ref ReturnValue result, string ip)
		{
            // When the adapter exists, all five wifi-* keys are added. If no network reports
            // connected they keep their defaults: False, False, -1 and an empty name.
            if (com.IsWifiAvailable().Result)
            {
                var connected = false;
                var connecting = false;
                var name = "";
                var strength = -1;
                var list = com.GetAvailableWifiNetworks().Result; //Takes ~4 seconds
                if (list != null)
                {
                    //Finds the first connected or connecting network 
                    foreach (var network in list)
                    {
                        // A network counts as connected only when its "connected" value equals
                        // bool's string form "True" exactly. int.Parse on a non-numeric strength
                        // throws and ends the program through Main's catch.
                        if (network.ContainsKey("connected") && network["connected"] == true.ToString())
                        {
                            connected = true;
                            if (network.ContainsKey("name"))
                                name = network["name"];
                            if (network.ContainsKey("strength"))
                                strength = int.Parse(network["strength"]);
                            break;
                        }
                    }
                }
                result.AddValue("wifi-connected", connected.ToString());
                result.AddValue("wifi-connecting", connecting.ToString());
                result.AddValue("wifi-signal", strength.ToString().Replace(",", ".")); //Hack! Get rid of comma (mixes with '/n/r')
                result.AddValue("wifi-ssid", name);
                result.AddValue("wifi-available", true.ToString());
                return;
            }
            else
            {
                //this is a quick and dirty hack to check if a WRN500 is connected to simulator at 192.168.1.254

                if (WRN500Discovery.TryConnectRouterOfSimulator(System.Net.IPAddress.Parse(ip), out var _, out _, out _, 500))
                {
                    // When the router answers, only wifi-wrn500 is added and the five wifi-*
                    // status keys are left out.
                    result.AddValue("wifi-wrn500", true.ToString());
                    return;
                }

                // With neither adapter nor router, the device is reported unavailable with signal
                // 0, not the -1 used on the adapter path.
                result.AddValue("wifi-connected", false.ToString());
                result.AddValue("wifi-connecting", false.ToString());
                result.AddValue("wifi-signal", 0.ToString()); 
                result.AddValue("wifi-ssid", "");
                result.AddValue("wifi-available", false.ToString());
            }
        }

		private static void Help()
		{
			Console.WriteLine("3g-tool");
			Console.WriteLine("Tool to viewing 3g parameters and performing simple changes");
			Console.WriteLine("Usage: ");
			Console.WriteLine("3g-tool <IP> (/xml) <CMD_1> (<CMD_2> <CMD_3> .. <CMD_N>)");
            Console.WriteLine("CMD:");
            Console.WriteLine("   get-wifi /hostname:HOSTNAME");
            Console.WriteLine("   set-wifi /hostname:HOSTNAME /ssid:SSID /user:USER /pass:PASS");
        }
	}

    /// <summary>
    /// StringWriter reports UTF-16 by default, and XmlSerializer writes that into the XML
    /// declaration. Overriding Encoding makes the declaration say utf-8 instead.
    /// </summary>
    public sealed class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }

    /// <summary>
    /// Collects the tool's output: the target IP plus an ordered list of key/value pairs, in which
    /// keys may repeat. It is serialised by XmlSerializer or Json.NET.
    /// </summary>
    public class ReturnValue
    {
        /// <summary>
        /// XmlSerializer skips read-only properties, so the framework KeyValuePair would serialise
        /// empty. This struct has settable Key and Value and is written as Data elements.
        /// </summary>
        [Serializable, XmlType(TypeName = "Data")]
        public struct KeyValuePair<K, V>
        {
            public K Key { get; set; }
            public V Value { get; set; }
            public KeyValuePair(K k, V v) { Key = k; Value = v; }
        }

        public string ip { get; set; }
        public List<KeyValuePair<string, string>> values { get; set; }

        /// <summary>
        /// XmlSerializer requires this parameterless constructor, and it starts values as an empty
        /// list so AddValue works on a fresh instance.
        /// </summary>
        public ReturnValue()
        {
            values = new List<KeyValuePair<string, string>>();
        }
        public void AddValue(string k, string v)
        {
            values.Add(new KeyValuePair<string, string>(k, v));
        }
        public string ToXMLString()
        {
            XmlSerializer xml = new XmlSerializer(typeof(ReturnValue));
            Utf8StringWriter sw = new Utf8StringWriter();
            xml.Serialize(sw, this);
            return sw.ToString();
        }

    }
}
