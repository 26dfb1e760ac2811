/*
 * Wraps a UdpClient bound to a given local address and port. Each Send goes to the broadcast
 * address on the port from the "BroadCastToPort" app setting, which is 6797 when that setting is
 * absent. Close releases the bound local port.
 */
using System.Net;
using System.Net.Sockets;

namespace ObbeNor
{
    class BroadCaster
    {
        private UdpClient m_UdpClient;
        private IPEndPoint m_IPEndPoint;
        private IPAddress m_LocalIP;
        private int m_LocalPort;

        public IPAddress getIP
        {
            get { return m_LocalIP; }
        }

        public int getPort
        {
            get { return m_LocalPort; }
        }

        public BroadCaster(IPAddress localAddress, int port)
        {
            Log.Info("Broadcaster: {0}:{1}", localAddress, port);

            m_LocalIP = localAddress;
            m_LocalPort = port;
            IPEndPoint MyLocalIP = new IPEndPoint(m_LocalIP, m_LocalPort);
            // Binding takes this exact address and port, so two instances given the same port
            // would collide here.
            m_UdpClient = new UdpClient(MyLocalIP);
            m_IPEndPoint = new IPEndPoint(IPAddress.Broadcast, Tools.GetAppSettingOrDefault("BroadCastToPort", 6797));
            m_UdpClient.EnableBroadcast = true;
        }

        public void Send(byte[] BroadcastMessage)
        {
            m_UdpClient.Send(BroadcastMessage, BroadcastMessage.Length, m_IPEndPoint);
        }

        public void Close()
        {
            m_UdpClient.Close();
        }
    }
}
