/*
 * Finds simulators on the local networks from two sources at once: a GetManikinIPs listener on
 * each local IPv4 address and a Bonjour browse for the _lleapsimupdate._tcp service. FindManikins
 * starts both, sleeps for a configured time while results arrive, stops them and merges the
 * results keyed by host name. SimMan3GDetection then reports each simulator through the SetMessage
 * callback and appends one ManikinInfo per simulator to the caller's list.
 */
using MDNSServices;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace ObbeNor
{
    static class SimMan3G
    {
        /// <summary>
        /// Returns true when at least one simulator was found, and allManikins is assigned before
        /// returning.
        /// </summary>
        static bool FindManikins(out SortedList<string, Tuple<IPAddress, MDNSServiceItem>> allManikins)
        {
            SortedList<string, IPAddress> updateServiceManikins = new SortedList<string, IPAddress>();

            BonjourResolver _Bonjour = new BonjourResolver(new List<string> { "_lleapsimupdate._tcp" });
            // Bonjour is connected before the listeners start, so its browse runs through the
            // whole wait below.
            _Bonjour.Connect();

            List<IPAddress> ipList = new List<IPAddress>();

            Log.Info("Iterating through network interfaces");
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            // Every interface returned is scanned regardless of its operational state, and only
            // IPv4 unicast addresses are kept.
            foreach (NetworkInterface n in adapters)
            {
                IPInterfaceProperties ip_properties = n.GetIPProperties();

                Log.Info("Interface name: {0}", n.Name);
                Log.Info("Interface description: {0}", n.Description);
                Log.Info("Interface type: {0}", n.NetworkInterfaceType);

                foreach (UnicastIPAddressInformation unicastIPAddressInformation in ip_properties.UnicastAddresses)
                {
                    if (unicastIPAddressInformation.Address.AddressFamily != AddressFamily.InterNetwork)
                    {
                        Log.Info("Skipping because address family is not InterNetwork: {0}", unicastIPAddressInformation.Address.AddressFamily);
                        continue;
                    }

                    ipList.Add(unicastIPAddressInformation.Address);
                    Log.Info("Unicast address: {0}", unicastIPAddressInformation.Address);
                }
            }

            List<GetManikinIPs> listeners = new List<GetManikinIPs>();

            // first ipaddress in ipList executes a broadcast
            bool isFirstIpAddressUsedForBroadCast = true;

            foreach (IPAddress ipAddress in ipList)
            {
                Log.Info("Looking for simulator at ip address: {0}", ipAddress);

                try
                {
                    // The flag is cleared only after the constructor succeeds, so if the first
                    // address fails, the next one becomes the broadcaster.
                    GetManikinIPs listener = new GetManikinIPs(ipAddress, isFirstIpAddressUsedForBroadCast);
                    isFirstIpAddressUsedForBroadCast = false;

                    listener.PropertyChanged += (s, e) =>
                    {
                        Log.Info("Got response from simulator");
                        if (e.PropertyName != "ManikinListUpdated") return;
                        GetManikinIPs listener2 = s as GetManikinIPs;
                        if (listener2 == null) return;

                        // The lock guards the shared list because the handlers and the final merge
                        // both touch it; when several listeners report the same name, the first IP
                        // recorded wins.
                        lock (updateServiceManikins)
                        {
                            foreach (KeyValuePair<string, IPAddress> theSim in listener2.GetList)
                            {
                                Log.Info("Found simulator: '{0}' {1}", theSim.Key, theSim.Value);

                                // Only allow unique items. Don't allow duplicates:

                                if (!updateServiceManikins.ContainsKey(theSim.Key))
                                {
                                    Log.Info("Adding simulator to the list");
                                    updateServiceManikins.Add(theSim.Key, theSim.Value);
                                }
                            }
                        }
                    };

                    listeners.Add(listener);
                }
                catch (Exception ex)
                {
                    Log.Info(ex, "FindManikins failed");
                }
            }

            // Blocks the calling thread for ManikinResponseTimeout milliseconds (default 3000),
            // and only responses received before EndListener are kept.
            System.Threading.Thread.Sleep(Tools.GetAppSettingOrDefault("ManikinResponseTimeout", 3000));

            foreach (GetManikinIPs listener in listeners)
            {
                try
                {
                    listener.EndListener();
                }
                catch (Exception ex)
                {
                    Log.Info(ex, "FindManikins failed");
                }
            }

            _Bonjour.Disconnect();

            lock (updateServiceManikins)
            {
                allManikins = new SortedList<string, Tuple<IPAddress, MDNSServiceItem>>();
                Dictionary<string, Tuple<IPAddress, MDNSServiceItem>> tmp = new Dictionary<string, Tuple<IPAddress, MDNSServiceItem>>();
                foreach (KeyValuePair<string, IPAddress> kvp in updateServiceManikins)
                    tmp[kvp.Key] = new Tuple<IPAddress, MDNSServiceItem>(kvp.Value, null);

                foreach (MDNSServiceItem item in _Bonjour.GetServiceList().Values)
                {
                    // Items with null or empty Addresses are skipped, because the null-conditional
                    // count compares as false, and only the first address of an item is used.
                    if (item.Addresses?.Count > 0)
                        tmp[item.HostNameWithoutDomain] = new Tuple<IPAddress, MDNSServiceItem>(item.Addresses[0].IPAddress, item);
                }

                foreach (KeyValuePair<string, Tuple<IPAddress, MDNSServiceItem>> kvp in tmp)
                {
                    allManikins.Add(kvp.Key, kvp.Value);
                }
            }

            return allManikins.Count > 0;
        }

        /// <summary>
        /// Appends to the caller's list rather than replacing it; nothing is added when no
        /// simulator is found.
        /// </summary>
        public static void SimMan3GDetection(ref List<ManikinInfo> manikinInfoList, SetMessageDelegate SetMessage)
        {
            SortedList<string, Tuple<IPAddress, MDNSServiceItem>> allManikins = new SortedList<string, Tuple<IPAddress, MDNSServiceItem>>();
            if (FindManikins(out allManikins))
            {
                foreach (KeyValuePair<string, Tuple<IPAddress, MDNSServiceItem>> address in allManikins)
                {
                    // The third argument is the whole tuple, shown by its ToString as address and
                    // service item.
                    SetMessage(MessageEnum.DetailOnly, Localization.Translate("Found {0} device: {1} {2}",
                        Tools.GetDescription(ManikinFamilyType.SimMan3GFamily),
                        address.Key,
                        address.Value));

                    // With an mDNS item, the connection text is all its addresses joined by
                    // commas, then a colon and its port; without one, it is the plain IP.
                    manikinInfoList.Add(new ManikinInfo(address.Key, ManikinFamilyType.SimMan3GFamily, address.Value,
                        address.Value.Item2 != null ? string.Join(",", address.Value.Item2.Addresses) + ":" + address.Value.Item2.Port : address.Value.Item1.ToString(), true));
                }
            }
        }
    }
}
