/*
 * Discovers peers by broadcasting a fixed ASCII query from addressToSearch every 500 ms on one
 * background thread. When hasListener is set, a second thread collects the replies on the
 * "BroadCastResponsePort" setting, which is 6798 by default. Each reply's text becomes a
 * dictionary key mapped to the sender's address, and a reply containing ":REMOVE" deletes the key
 * that precedes that marker. Every change raises PropertyChanged with "ManikinListUpdated" on the
 * listener thread, and GetList returns a sorted copy taken under the same lock. Both threads start
 * in the constructor and run until EndListener sets the stop flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ObbeNor
{
    class GetManikinIPs : INotifyPropertyChanged
    {
        private Dictionary<string, IPAddress> ComputerList;
        /// <summary>
        /// Volatile so that both worker loops see the value EndListener writes from another thread.
        /// </summary>
        private volatile bool _ShouldStop;

        private Thread m_BroadCastListenerThread;
        private Thread m_BroadcastThread;
        /// <summary>
        /// Guards ComputerList between the listener thread, which writes it, and GetList callers,
        /// which copy it.
        /// </summary>
        private object listLock;
        private UdpClient udpClient;
        private IPAddress addressToSearch;
        private bool hasListener;

        public GetManikinIPs(IPAddress addressToSearch, bool hasListener)
        {
            this.hasListener = hasListener;
            Log.Info("GetManikinIps: {0}", addressToSearch);
            this.addressToSearch = addressToSearch;
            Initialize();
        }

        private void Initialize()
        {
            ComputerList = new Dictionary<string, IPAddress>();
            listLock = new object();

            // Without a listener, queries are still sent but replies are never read, so GetList
            // stays empty.
            if (hasListener)
            {
                m_BroadCastListenerThread = new Thread(BroadCastResponseListener);
                m_BroadCastListenerThread.Start();
            }

            m_BroadcastThread = new Thread(BroadCastSender);
            m_BroadcastThread.Start();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When called from BroadCastResponseListener, handlers run on that background thread and
        /// not on the caller's thread.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance, and each sender thread takes the next number:
        /// the first gets 16000 and the second 16001. This keeps their local binds from clashing.
        /// </summary>
        static int port = 16000;
        private void BroadCastSender()
        {
            BroadCaster b = null;
            int setPort = port++;

            try
            {
                b = new BroadCaster(addressToSearch, setPort);

                while (!_ShouldStop)
                {
                    Log.Info("Asking whether {0} has an UpdateService", addressToSearch);
                    b.Send(Encoding.ASCII.GetBytes("ANY_SAPS_UPDATESERVICE?"));
                    // The stop flag is checked only between sleeps, so the sender can take up to
                    // 500 ms to notice EndListener.
                    Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the sender thread with no retry, including a failed bind in the
                // BroadCaster constructor.
                Log.Info(ex, $"BroadCastSender failed to broadcast to {addressToSearch}:{setPort}");
            }
            finally
            {
                if (b != null)
                {
                    b.Close();
                }
            }
        }

        private void BroadCastResponseListener()
        {
            try
            {
                // Kept in a field so that EndListener can close it and interrupt a Receive that is
                // blocking.
                udpClient = new UdpClient(Tools.GetAppSettingOrDefault("BroadCastResponsePort", 6798));
                string s = null;

                while (!_ShouldStop)
                {
                    // Receive overwrites this with the sender's address, which becomes the
                    // dictionary value.
                    IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        byte[] data = udpClient.Receive(ref endPoint);
                        s = Encoding.ASCII.GetString(data);
                        Log.Info("Got response from '{0}'", s);

                        lock (listLock)
                        {
                            // Example: a reply "PC1" adds key "PC1", and a later "PC1:REMOVE"
                            // removes it. A repeated "PC1" is ignored, so the first sender's
                            // address is kept.
                            if (!s.Contains(":REMOVE"))
                            {
                                if (!ComputerList.ContainsKey(s))
                                {
                                    ComputerList.Add(s, endPoint.Address);
                                    NotifyPropertyChanged("ManikinListUpdated");
                                }
                            }
                            else
                            {
                                // The key is the text before the first ":REMOVE"; anything after
                                // the marker is ignored.
                                int pos = s.IndexOf(":REMOVE", 0);
                                if (ComputerList.ContainsKey(s.Substring(0, pos)))
                                {
                                    ComputerList.Remove(s.Substring(0, pos));
                                    NotifyPropertyChanged("ManikinListUpdated");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Closing the client in EndListener makes Receive throw, and this check
                        // keeps that expected exception out of the log. The loop then exits
                        // because the flag is set.
                        if (!_ShouldStop)
                        {
                            Log.Info(ex, "BroadCastResponseListener failed");
                        }
                    }

                    Thread.Sleep(50);
                }
                udpClient.Close();
            }
            catch (Exception ex)
            {
                // Reached when the response port cannot be bound, for example when it is already
                // in use. The thread ends and the list stays empty.
                Log.Error(ex, "Error while listening for responses");
            }
        }

        public SortedList<string, IPAddress> GetList
        {
            get
            {
                lock (listLock)
                {
                    // A copy sorted by reply text, so callers can iterate while the listener keeps
                    // changing the dictionary.
                    return new SortedList<string, IPAddress>(ComputerList);
                }
            }
        }

        public void EndListener()
        {
            // The sleep gives both loops time to see the flag. Neither thread is joined, and
            // closing the client unblocks a listener still waiting in Receive.
            _ShouldStop = true;
            Thread.Sleep(100);
            if (udpClient != null)
            {
                udpClient.Close();
            }
        }


    }
}
