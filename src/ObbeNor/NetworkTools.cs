/*
 * Static network checks. They recognize IPv4 link-local addresses (169.254.x.x), report whether
 * any interface that is up has one, find an interface by its IPv4 interface index, and test
 * whether a TCP port accepts a connection within a timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ObbeNor
{
    public static class NetworkTools
    {
        public static bool IsIPv4LinkLocal(IPAddress address)
        {
            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }

            byte[] octets = address.GetAddressBytes();

            return ((octets[0] == 169) && (octets[1] == 254));
        }

        public static NetworkInterface FindNetworkInterface(NetworkInterface[] networkInterfaces, int networkInterfaceIndex)
        {
            if ((networkInterfaceIndex < 0) && (networkInterfaceIndex >= networkInterfaces.Length))
            {
                throw new ApplicationException(string.Format("Network interface index was out of range: {0}", networkInterfaceIndex));
            }

            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                // Matching uses the operating system's interface index, not the position in the
                // array. Asking for 12 returns the interface whose IPv4 index is 12, wherever it
                // sits in the array.
                int index = networkInterface.GetIPProperties().GetIPv4Properties().Index;
                if (networkInterfaceIndex == index)
                {
                    return networkInterface;
                }
            }
            // Null when no interface has that index; callers must handle it.
            return null;
        }

        /// <summary>
        /// timeout is in milliseconds and is multiplied by 1000 because Poll takes microseconds.
        /// For example, 200 becomes 200000.
        /// </summary>
        public static bool IsPortOpen(IPAddress address, int port, int timeout)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // In non-blocking mode Connect returns at once, usually by throwing WouldBlock
                // while the connection proceeds. The wait is then bounded by Poll instead of the
                // system connect timeout.
                socket.Blocking = false;
                socket.Connect(address, port);
                socket.Close();
                return true;
            }
            catch (SocketException ex)
            {
                // "Would block" means the connect is still in progress. Any other socket error
                // counts as closed.
                if (ex.ErrorCode != (int)SocketError.WouldBlock)
                {
                    socket.Close();
                    return false;
                }
                // Writable within the timeout is treated as connected; false means no completion
                // in time, which counts as closed.
                if (!socket.Poll(timeout * 1000, SelectMode.SelectWrite))
                {
                    socket.Close();
                    return false;
                }
                socket.Close();
                return true;
            }
        }
        /// <summary>
        /// The break adds each interface at most once. Only whether the list is non-empty matters.
        /// </summary>
        public static bool HasLinkLocalAdapters()
        {
            List<NetworkInterface> validInterfaces = new List<NetworkInterface>();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation unicastIPAddressInformation in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (IsIPv4LinkLocal(unicastIPAddressInformation.Address))
                        {
                            validInterfaces.Add(networkInterface);
                            break;
                        }
                    }
                }
            }

            return validInterfaces.Count() > 0;
        }
    }
}
