/*
 * Describes one wireless network as display fields plus the name/value pairs to submit when
 * choosing it. CreateDefaultNetwork builds a WPA2/AES entry for a given SSID without any scan
 * data, and DisplayName and FullDescription format the stored fields.
 */
using System;
using System.Collections.Generic;

namespace JaltaVik
{
    public class Site
    {
        public string SSID { get; set; }
        public string BSSID { get; set; }
        public string Channel { get; set; }
        public string Type { get; set; }
        public string Encrypt { get; set; }
        public string Signal { get; set; }
        public List<KeyValuePair<string, string>> Submit { get; set; }

        public Site()
        {
            Submit = new List<KeyValuePair<string, string>>();
        }

        public static Site CreateDefaultNetwork(string ssid)
        {
            // The SSID is stored already percent-escaped, so DisplayName shows "Lab%20Net" for
            // "Lab Net", and the same escaped text goes into selSSID_0.
            var encodedSSID = Uri.EscapeDataString(ssid);
            Site result = new Site();
            result.SSID = encodedSSID;
            result.BSSID = "";
            result.Channel = "0";
            result.Type = "WPA2";
            result.Encrypt = "AES";
            result.Signal = "-";
            result.Submit = new List<KeyValuePair<string, string>>();
            result.Submit.Add(new KeyValuePair<string, string>("selSSID_0", encodedSSID));
            result.Submit.Add(new KeyValuePair<string, string>("selChannel_0", "0"));
            result.Submit.Add(new KeyValuePair<string, string>("selEncrypt_0", "WPA2-PSK"));
            result.Submit.Add(new KeyValuePair<string, string>("wpa_tkip_aes_0", ""));
            result.Submit.Add(new KeyValuePair<string, string>("wpa2_tkip_aes_0", "aes"));
            result.Submit.Add(new KeyValuePair<string, string>("", "sel0"));
            return result;
        }

        public string DisplayName
        {
            get
            {
                return this.SSID;
            }
        }
        public string FullDescription
        {
            get
            {
                // Signal is followed by a percent sign, so the default "-" shows as "-%".
                return string.Format("'{0}' {1} {2} {3} {4} {5}%", SSID, BSSID, Channel, Type, Encrypt, Signal);
            }
        }
    }
}
