/*
 * Static network helpers: byte-wise comparison and subnet checks on IPAddress values, lenient
 * parsers, a TCP reachability probe, host name validation, and wrappers that run the system route
 * and arp commands and a batch script as child processes and log their output. The route and arp
 * wrappers wait up to five seconds before reading output, and none of the wrappers checks an exit
 * code. IsManikinPortOpen reads its port and timeout from app settings through Tools and then
 * calls IsPortOpen.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace JaltaVik
{
    public static class NetworkTools
    {
        public static bool IsFirstLargest(IPAddress first, IPAddress second)
        {
            byte[] firstBytes = first.GetAddressBytes();
            byte[] secondBytes = second.GetAddressBytes();
            int length = firstBytes.Length;

            if (length > secondBytes.Length )
                return true;
            for (int i = 0; i < length; i++)
            {
                int diff = firstBytes[i] - secondBytes[i];
                if (diff != 0)
                    return diff > 0;
            }
            return false;
        }

        /// <summary>
        /// Unlike IPAddress_TryParse, this always overwrites address, setting IPAddress.Any on
        /// null, empty or unparsable input.
        /// </summary>
        public static bool ParseIPAddress(string s, out IPAddress address)
        {
            address = IPAddress.Any;
            if (String.IsNullOrEmpty(s))
                return false;

            IPAddress ip;
            if (!IPAddress.TryParse(s, out ip))
                return false;
            address = ip;
            return true;
        }

        /// <summary>
        /// Rejects text that is not a byte or that lies outside start..end inclusive; "0" with
        /// start 1 fails, and "300" fails byte.TryParse before the range check is reached. ip is 0
        /// on failure.
        /// </summary>
        public static bool ParseIPByte(string str, out byte ip, byte start = 0, byte end = 255)
        {
            ip = 0;
            byte result;
            if (!byte.TryParse(str, out result))
                return false;
            if (result < start || result > end)
                return false;
            ip = result;
            return true;
        }

        public static bool IsInSameSubnet(IPAddress ip1, IPAddress ip2, IPAddress mask)
        {
            byte[] ip1Byte = ip1.GetAddressBytes();
            byte[] ip2Byte = ip2.GetAddressBytes();
            byte[] maskByte = mask.GetAddressBytes();

            int length = ip1Byte.Length;
            // Both addresses and the mask must have the same byte count, so mixing IPv4 and IPv6
            // returns false.
            if (length != maskByte.Length || length != ip2Byte.Length)
            {
                // Not same IP type
                return false;
            }

            for (int i = (length - 1); i >= 0; --i)
            {
                int network1 = ip1Byte[i] & maskByte[i];
                int network2 = ip2Byte[i] & maskByte[i];
                if (network1 != network2)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsPortOpen(IPAddress address, int port, int timeout)
        {
            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                // We currently only support IPv4
                return false;
            }

            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // In non-blocking mode, Connect either succeeds at once or throws WouldBlock while
                // the handshake is pending; any other socket error means the port is not
                // reachable.
                socket.Blocking = false;
                socket.Connect(address, port);
                socket.Close();
                return true;
            }
            catch (SocketException e)
            {
                if (e.ErrorCode != (int)SocketError.WouldBlock)
                {
                    socket.Close();
                    return false;
                }
                // Poll takes microseconds, so the millisecond timeout is multiplied by 1000, and
                // 3000 ms becomes 3,000,000; the socket becoming writable within that time counts
                // as connected.
                if (!socket.Poll(timeout * 1000, SelectMode.SelectWrite))
                {
                    socket.Close();
                    return false;
                }
                socket.Close();
                return true;
            }
        }

        public static bool IsManikinPortOpen(IPAddress address)
        {
            // IPAddress.Any is treated as "no address" and is never probed.
            if (address.Equals(IPAddress.Any))
                return false;

            // Port and timeout come from app settings and fall back to 9897 and 3000 milliseconds
            // when the keys are absent.
            int port = Tools.GetAppSettingOrDefault<int>("ManikinUpdateServicePort", 9897);
            int timeout = Tools.GetAppSettingOrDefault<int>("ManikinUpdateServiceConnectionCheckTimeout", 3000);
            Log.Info("Checking for manikins on {0}:{1}", address, port);
            return IsPortOpen(address, port, timeout);
        }

        /// <summary>
        /// A hyphen is allowed anywhere, including first or last, and a 33-character name fails on
        /// length alone.
        /// </summary>
        public static bool IsWellFormedName(string name)
        {
            // Well formed hosts names a-z, A-Z, 0-9 or '-'
            if (name == null || name.Length < 1 || name.Length > 32)
                return false;
            foreach(char c in name)
            {
                if (c >= 'a' && c <= 'z')
                    continue;
                if (c >= 'A' && c <= 'Z')
                    continue;
                if (Char.IsDigit(c))
                    continue;
                if (c == '-')
                    continue;
                return false;
            }
            return true;
        }

        /// <summary>
        /// On null or unparsable input, result is left untouched, so LanWRN500.Parse keeps a
        /// field's earlier value when its input is not found.
        /// </summary>
        public static bool IPAddress_TryParse(string s, ref IPAddress result)
        {
            if (s == null)
                return false;
            IPAddress ip;
            if (!IPAddress.TryParse(s, out ip))
                return false;
            result = ip;
            return true;
        }

        public static string GetSystemInformation()
        {
            using Process p = new Process() { StartInfo = new ProcessStartInfo() { CreateNoWindow = true, UseShellExecute = false } };
            // The script is expected beside the executing assembly; its whole standard output is
            // returned and logged with line breaks flattened by Tools.ReplaceNewLines.
            p.StartInfo.FileName = Constants.ExecutingAssemblyPath + Path.DirectorySeparatorChar + "SystemInfo.bat";
            p.StartInfo.RedirectStandardOutput = true;
            p.Start();
            string result = p.StandardOutput.ReadToEnd();
            Log.Info("GetIPConfiguration: {0}", Tools.ReplaceNewLines(result));
            return result;
        }

        public static void RouteDelete_24BitNetwork(IPAddress address)
        {
            using Process process = new Process();

            process.StartInfo.Verb = "runas";
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;

            process.StartInfo.FileName = "route";
            byte[] bytes = address.GetAddressBytes();
            process.StartInfo.Arguments = string.Format("delete {0}.{1}.{2}.0",
                bytes[0], bytes[1], bytes[2]);
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.StandardOutputEncoding = Encoding.ASCII;
            process.Start();
            // Output is read only after a wait of up to 5 seconds; if the command is still running
            // then, ReadToEnd blocks until its streams close.
            process.WaitForExit(5000);
            string error = process.StandardError.ReadToEnd();
            string output = process.StandardOutput.ReadToEnd();
            Log.Info("Deleting IP route: {0} {1} --> {2}", process.StartInfo.FileName,
                process.StartInfo.Arguments, output + error);
        }

        public static void RouteAdd_24BitNetwork(IPAddress destination, IPAddress adapter)
        {
            using Process process = new Process();

            process.StartInfo.Verb = "runas";
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;

            process.StartInfo.FileName = "route";
            byte[] bytes = destination.GetAddressBytes();
            process.StartInfo.Arguments = string.Format("add {0}.{1}.{2}.0 mask 255.255.255.0 {3}", bytes[0], bytes[1], bytes[2], adapter);
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.StandardOutputEncoding = Encoding.ASCII;
            process.Start();
            process.WaitForExit(5000);
            string error = process.StandardError.ReadToEnd();
            string output = process.StandardOutput.ReadToEnd();
            Log.Info("Adding IP route: {0} {1} --> {2}", process.StartInfo.FileName, process.StartInfo.Arguments, output + error);
        }

        public static string GetMACAddress(IPAddress ip)
        {
            using Process process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.FileName = "arp";
            process.StartInfo.Arguments = "-a " + ip;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.StandardOutputEncoding = Encoding.ASCII;
            process.Start();
            process.WaitForExit(5000);
            // Error text and output are joined, so the lines scanned below come from both streams.
            string result = process.StandardError.ReadToEnd() + Environment.NewLine + process.StandardOutput.ReadToEnd();
            if (String.IsNullOrEmpty(result))
                return null;
            string[] lines = result.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                if (line.Contains(ip.ToString()))
                {
                    string[] parts = line.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 3 && parts[0] == ip.ToString())
                    {
                        // The dashes are stripped, so "aa-bb-cc-dd-ee-ff" becomes "aabbccddeeff".
                        string macAddress = parts[1].Replace("-", "");
                        Log.Info("Found mac address for {0} in arp table: {1}", macAddress, ip);
                        return macAddress;
                    }
                }
            }
            Log.Info("Did not find mac address for {0} in arp table.", ip);
            return null;
        }
    }
}
