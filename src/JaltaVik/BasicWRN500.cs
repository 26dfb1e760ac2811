/*
 * Holds the basic wireless settings read from the router's basic WLAN page and builds the form
 * string that changes them. Parse scrapes each setting with Tools.GetRegex and records a message
 * for each field it cannot read, but carries on, so most unmatched fields keep the values from
 * SetDefault or an earlier parse. The band support value it reads decides which SSID variable is
 * searched and is handed to BandManager to read the band index, so it has to be parsed before
 * those two. CreateSubmitString is static and works from its arguments, not from parsed state.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace JaltaVik
{
    class BasicWRN500 : IRouterPage
    {
        // instance state
        private int channel;
        private BandSupportEnum bandSupport;
        private string ssid;
        private bool hiddenSsid;
        private Band band;
        private int wlanNum;
        private bool disabled;

        public BandSupportEnum BandSupport { get { return bandSupport; } }
        public int Channel { get { return channel; } }
        public string SSID { get { return ssid; } }
        public bool HiddenSSID { get { return hiddenSsid; } }
        public int WlanNum { get { return wlanNum; } } // Should be zero
        public Band Band { get { return band; } }

        public void SetDefault()
        {
            channel = 0;
            bandSupport = BandSupportEnum.Band5G;
            ssid = "SimMan3G";
            hiddenSsid = false;
            band = Band.Band_5G_AN;
            wlanNum = 0;
        }

        public bool RequirePreparationPage
        {
            get { return true; }
        }
        public string SourceUrl
        {
            get { return "/wlbasic.asp"; }
        }
        public string Description
        {
            get
            {
                return
                    "WlanNum:" + wlanNum.ToString() + System.Environment.NewLine +
                    "Channel:" + channel.ToString() + System.Environment.NewLine +
                    "BandSupport:" + bandSupport.ToString() + System.Environment.NewLine +
                    "Ssid:'" + ssid + "'" + System.Environment.NewLine +
                    "HiddenSsid:" + hiddenSsid.ToString() + System.Environment.NewLine +
                    "Band:" + band.ToString();
            }
        }
        /// <summary>
        /// Performs no checks: the list is always empty and the result is always true.
        /// </summary>
        public bool Validate(out List<string> errors)
        {
            errors = new List<string>();
            return errors.Count == 0;
        }
        public bool Parse(string page, out List<string> errors)
        {
            errors = new List<string>();

            // Parse wlanNum (should be zero)
            // e.g. var wlan_idx= 0;
            var tmp = Tools.GetRegex(page, "var wlan_idx= ([0-9]) ;");
            // A missing match leaves wlanNum at its earlier value; a nonzero value is only logged
            // below and is not counted as an error.
            if (tmp == null)
            {
                errors.Add("Failed to parse encryption in security page");
            }
            else
                wlanNum = int.Parse(tmp);
            if (wlanNum != 0)
            {
                Log.Error("wlanNum is {0} but should have been zero in the basic page.", wlanNum);
            }

            // Parse out channel
            // e.g. var defaultChan[wlan_idx]=0 ;
            tmp = Tools.GetRegex(page, @"defaultChan\[wlan_idx\]=([0-9]+);");
            // The regex admits only digits, so TryParse fails only when the number overflows int,
            // for example an eleven-digit value; channel then falls back to 0.
            if (tmp == null)
            {
                errors.Add("Failed to parse channel in basic page");
            }
            else if (!int.TryParse(tmp, out channel))
                channel = 0;

            // Parse out Is it 2g or 5G radioBand2G5GInput; is 0 for 2G, 1 for 5G
            // e.g. <INPUT type=hidden name=Band2G5GSupport value=0>
            // e.g. <INPUT type=hidden name=Band2G5GSupport value=1>
            if (!Tools.Enum_TryParse<BandSupportEnum>(Tools.GetRegex(page,"<INPUT type=hidden name=Band2G5GSupport value=([0-9]+)>"), ref bandSupport))
            {
                errors.Add("Failed to parse band support in basic page");
            }

            // Band5G selects the pattern var ssid_5g="...", and any other value selects var
            // ssid_2g="..."; if band support failed to parse, its earlier value decides.
            string prefixd = bandSupport == BandSupportEnum.Band5G ? "5" : "2";
            // Parse SSID
            // e.g.  var ssid_5g="SimMan3G";
            tmp = Tools.GetRegex(page, "var ssid_" + prefixd + "g=\"(.*)\";");
            // The captured text is HTML-decoded, so an entity such as &amp; in the page becomes &.
            if (tmp == null)
            {
                errors.Add("Failed to parse SSID in basic page");
            }
            else
                ssid = WebUtility.HtmlDecode(tmp);

            // Parse out if ssid is (hidden or not) 0= false; 1= true.
            // Find it in this string, e.g.:  var hiddenSSID_value = 0;
            tmp = Tools.GetRegex(page, "var hiddenSSID_value = ([0-9]+);");
            // Only the exact text "1" counts as hidden; 0 or any other digits give false.
            if (tmp == null)
            {
                errors.Add("Failed to parse HiddenSsid in basic page");
            }
            else
                hiddenSsid = tmp == "1";

            // Parse Band (NOT Chanel!)
            // bandIdx[wlan_idx]=8;
            tmp = Tools.GetRegex(page, @"bandIdx\[wlan_idx\]=([0-9]+);");
            // tmp may be null here when the pattern is absent; it is passed straight to
            // BandManager.TryParseBand together with the band support parsed above.
            if (!BandManager.TryParseBand(tmp, bandSupport, ref band))
            {
                errors.Add("Failed to parse band support in basic page");
            }

            // Disabled is detected only by this literal checked attribute on the wlanDisabled0
            // input; other markup, such as different quoting or attribute order, reads as enabled.
            disabled = page.Contains(@"name=""wlanDisabled0"" value=""ON"" checked");

            return errors.Count == 0;
        }

        /// <summary>
        /// The setter only stores the flag and submits nothing; CreateSubmitString takes the
        /// disable choice as its own argument.
        /// </summary>
        public bool Disable
        {
            get { return disabled; } 
            set
            {
                if (disabled == value)
                    return;
                disabled = value;
            }
        }

        public static string CreateSubmitString(BandSupportEnum bandSupport, bool disableWlan, string ssid, bool hiddenSsid, int channel, bool clientMode)
        {
            // The band comes from BandManager's default for the band support and client mode, not
            // from the parsed Band property.
            Band targetBand = BandManager.GetDefaultBand(bandSupport, clientMode);
            List<string> list = new List<string>();
            list.Add("wps_clear_configure_by_reg0=" + (0).ToString()); // 0 or 1, Dont't care
            list.Add("Band2G5GSupport=" + ((int)bandSupport).ToString()); // 0 or 1, is 2g or 5G
            list.Add("dsf_enable=1"); // Dynamic frequency selection, dfs
            list.Add("wlBandMode=3"); // "3" means Selective Mode

            // When disabling, the radio fields band0 through txRate0 are left out, so only the
            // shared fields and wlanDisabled0=ON are sent.
            if (disableWlan)
            {
                list.Add("wlanDisabled0=ON");
            }
            else
            {
                list.Add("band0=" + BandManager.GetBandNumber(targetBand));
                list.Add("mode0=" + (clientMode ? 1 : 0).ToString());
                // The SSID is percent-escaped for the form body, so "Lab Net" becomes "Lab%20Net".
                list.Add("ssid0=" + Uri.EscapeDataString(ssid));
                list.Add("channelbound0=0");
                list.Add("chan0=" + channel.ToString());
                list.Add("hiddenSSID0=" + (hiddenSsid ? "1" : "0")); 
                list.Add("txRate0=" + (0).ToString()); // Dont't care
            }

            list.Add("wlan-url=" + @"%2Fwlbasic.asp");
            list.Add("save=" + "Apply+Changes");
            
            // Don't care
            list.Add("basicrates0=" + (0).ToString()); //  0 or 1;  Dont't care
            list.Add("operrates0="); // Don't care
            list.Add("Action="); // Don't care
            // Send submit form
            
            return string.Join("&", list.ToArray());
        }
    }
}
