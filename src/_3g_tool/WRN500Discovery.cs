/*
 * Looks for a router that answers on port 80 and accepts a login. It tries the addresses listed in
 * the WRN500BridgeModeAddresses app setting first, then host .254 of the simulator's own subnet.
 * TryConnectRouterOfSimulator builds this address list and calls TryConnect on each address in
 * order, stopping at the first success. TryConnect probes the port, creates a router through
 * RouterWRN500Factory and attempts a login.
 */
using System.Linq;
using System.Net;
using System.Threading;
using JaltaVik;

namespace _3g_tool
{
    internal class WRN500Discovery
    {
        /// <summary>
        /// Tries the bridge-mode addresses (the WRN500BridgeModeAddresses setting, by default two
        /// fixed ones) first, then the simulator's subnet with host .254;
        /// returns on the first router that accepts a login.
        /// </summary>
        public static bool TryConnectRouterOfSimulator(IPAddress ipOfSimulator, out IRouter foundRouter, out IRouterData foundRouterData, out bool hasPassword,
                                                       int timeout = 0)
        {
            // A dotted IPv4 address is assumed: a.b.c.d becomes a.b.c.254, which is appended after
            // the configured list.
            var ipBytes = ipOfSimulator.ToString().Split('.');
            var endIpStr = ipBytes[0] + "." + ipBytes[1] + "." + ipBytes[2] + ".254";
            CancellationToken cancellationToken = new CancellationToken();

            //if there is no dhcp, try these in case the wrn500 is in bridge mode
            var bridgeModeIps = Tools.GetAppSettingOrDefault("WRN500BridgeModeAddresses", "192.168.1.254,192.168.169.254");
            // IPAddress.Parse throws on any malformed entry in the setting, so the search ends
            // with an exception rather than false.
            foreach (var ip in (bridgeModeIps + "," + endIpStr).Split(',').Select(IPAddress.Parse))
            {
                Log.Info("Checking specific address: {0}", ip);
                if (TryConnect(cancellationToken, ip, out foundRouter, out foundRouterData, out hasPassword, timeout))
                {
                    return true;
                }

                Log.Info("Did not find a router at: {0}", ip);
            }

            foundRouter = null;
            foundRouterData = null;
            hasPassword = false;
            return false;
        }

        public static bool TryConnect(CancellationToken cancellationToken, IPAddress gateway, out IRouter foundRouter, out IRouterData foundRouterData, out bool hasPassword, int timeout = 0)
        {
            hasPassword = false;
            foundRouter = null;
            foundRouterData = null;

            // A zero timeout means 3000 ms for the port probe and the plain TryLogin; a nonzero
            // timeout is used for both the probe and the timed login.
            var isGatewayOpen = NetworkTools.IsPortOpen(gateway, 80, timeout == 0 ? 3000 : timeout);
            Log.Info("Is port 80 open on ip address {0}: {1}", gateway, isGatewayOpen ? "Yes" : "No");
            if (!isGatewayOpen)
                return false;

            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            var router = RouterWRN500Factory.CreateRouter(gateway);
            // If the timed login on a RouterWRN500 fails, false is returned without trying
            // TryLogin. Other router types fall through to TryLogin even when a timeout is given.
            if (timeout != 0 && router is RouterWRN500)
            {
                if ((router as RouterWRN500).TryLoginWithTimeout(cancellationToken, out hasPassword, 2, timeout))
                {
                    foundRouter = router;
                    foundRouterData = RouterWRN500Factory.CreateRouterData();
                    return true;
                }
            }else if (router.TryLogin(cancellationToken, out hasPassword))
            {
                foundRouter = router;
                foundRouterData = RouterWRN500Factory.CreateRouterData();
                return true;
            }

            return false;
        }

    }
}
