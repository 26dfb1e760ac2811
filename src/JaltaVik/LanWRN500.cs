/*
 * Reads LAN addressing and DHCP settings from the router's TCP/IP LAN page and builds the form
 * string that writes them back. Parse takes each address from the value attribute of a named input
 * and takes the DHCP mode from whichever option is marked selected. A field that cannot be read
 * keeps its earlier value, and the address fields start as null until SetDefault or a successful
 * parse fills them. CreateSubmitString works only from its arguments.
 */
using System.Collections.Generic;
using System.Net;

namespace JaltaVik
{
    class LanWRN500 : IRouterPage
    {
        /// <summary>
        /// State for LAN Ethernet settings.
        /// </summary>
        private IPAddress ip = null;
        private IPAddress mask = null;
        private IPAddress gateway = null;
        // State for DHCP settings
        private DhcpModeEnum dhcpMode;
        private IPAddress dhcpRangeStart = null;
        private IPAddress dhcpRangeEnd = null;

        public bool RequirePreparationPage
        {
            get { return false; }
        }
        public IPAddress IP
        {
            get { return ip; }
        }
        public IPAddress SubnetMask
        {
            get { return mask; }
        }
        public IPAddress DefaultGateway
        {
            get { return gateway; }
        }
        public IPAddress DhcpRangeStart { get { return dhcpRangeStart; } }
        public IPAddress DhcpRangeEnd { get { return dhcpRangeEnd; } }
        public DhcpModeEnum DhcpMode { get { return dhcpMode; } }

        public string Description
        {
            get
            {
                // Null addresses print as empty text through the ?. operator, so Description works
                // even before SetDefault or Parse has run.
                return
                    $"IPAddress:{ip?.ToString()}{System.Environment.NewLine}" +
                    $"SubnetMask:{mask?.ToString()}{System.Environment.NewLine}" +
                    $"DefaultGateway:{gateway?.ToString()}{System.Environment.NewLine}" +
                    $"DHCPMode:{dhcpMode.ToString()}{System.Environment.NewLine}" +
                    $"DHCPRangeStart:{dhcpRangeStart?.ToString()}{System.Environment.NewLine}" +
                    $"DHCPRangeEnd:{dhcpRangeEnd?.ToString()}";
            }
        }

        public string SourceUrl
        {
            get { return "/tcpiplan.asp"; }
        }

        public void SetDefault()
        {
            ip = IPAddress.Parse("192.168.170.254");
            mask = IPAddress.Parse("255.255.255.0");
            gateway = IPAddress.Any;
            dhcpMode = DhcpModeEnum.Server;
            dhcpRangeStart = IPAddress.Parse("192.168.170.201");
            dhcpRangeEnd = IPAddress.Parse("192.168.170.230");
        }

        /// <summary>
        /// Each pattern captures digits and dots from the value attribute; the greedy .* cannot
        /// cross a line break, so when one line holds several inputs the last value="..."&gt; on it
        /// wins, and an empty capture fails to parse and adds an error.
        /// </summary>
        public bool Parse(string page, out List<string> errors)
        {
            errors = new List<string>();

            // e.g. <input type=text name="lan_ip" maxlength="15" size="15" value="192.168.170.252">
            if (!NetworkTools.IPAddress_TryParse(Tools.GetRegex(page, @"name=""lan_ip"" .* value=""([0-9\.]*)"">"), ref ip))
                errors.Add("Failed to get IP address");

            // <input type=text name="lan_mask" maxlength="15" size="15" value="255.255.255.0">
            if (!NetworkTools.IPAddress_TryParse(Tools.GetRegex(page, @"name=""lan_mask"" .* value=""([0-9\.]*)"">"), ref mask))
                errors.Add("Failed to get subnet mask");

            // <input type=text name="lan_gateway" maxlength="15" size="15" value="0.0.0.0">
            if (!NetworkTools.IPAddress_TryParse(Tools.GetRegex(page, @"name=""lan_gateway"" .* value=""([0-9\.]*)"">"), ref gateway))
                errors.Add("Failed to get default gateway");

            // <input type=text name="dhcpRangeStart" maxlength="15" size="15" value="192.168.170.201">
            if (!NetworkTools.IPAddress_TryParse(Tools.GetRegex(page, @"name=""dhcpRangeStart"" .* value=""([0-9\.]*)"">"), ref dhcpRangeStart))
                errors.Add("Failed to get dhcp range start");

            // <input type=text name="dhcpRangeEnd" maxlength="15" size="15" value="192.168.170.230">
            if (!NetworkTools.IPAddress_TryParse(Tools.GetRegex(page, @"name=""dhcpRangeEnd"" .* value=""([0-9\.]*)"">"), ref dhcpRangeEnd))
                errors.Add("Failed to get dhcp range stop");

            // The options are tested in the order Server, Client, Disabled, and the first match
            // wins; if none is marked selected, dhcpMode stays unchanged and no error is recorded.
            if (page.Contains(@"selected value=""2"" id=""Server"""))
                dhcpMode = DhcpModeEnum.Server;
            else if (page.Contains(@"selected value=""1"" id=""Client"""))
                dhcpMode = DhcpModeEnum.Client;
            else if (page.Contains(@"selected value=""0"" id=""Disabled"""))
                dhcpMode = DhcpModeEnum.Disable;

            return errors.Count == 0;
        }

        /// <summary>
        /// Addresses are appended in their ToString form, so a null argument yields an empty value
        /// such as "lan_gateway="; dhcp carries the enum's numeric value.
        /// </summary>
        public static string CreateSubmitString(IPAddress ip, IPAddress mask, IPAddress gateway, IPAddress dhcpRangeStart, IPAddress dhcpRangeEnd, DhcpModeEnum dhcpMode)
        {
            List<string> list = new List<string>();
            list.Add("lan_ip=" + ip);
            list.Add("lan_mask=" + mask);
            list.Add("lan_gateway=" + gateway);
            list.Add("dhcp=" + ((int)dhcpMode).ToString());
            list.Add("dhcpRangeStart=" + dhcpRangeStart);
            list.Add("dhcpRangeEnd=" + dhcpRangeEnd);
            // domainName, stp, lan_macAddr and the save and submit-url fields are fixed values
            // sent on every call.
            list.Add("domainName=SimMan");
            list.Add("stp=0");
            list.Add("lan_macAddr=000000000000");
            list.Add("save=Apply+Changes");
            list.Add("submit-url=%2Ftcpiplan.asp");
            return string.Join("&", list.ToArray());
        }
    }
}
