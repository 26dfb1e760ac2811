using System.IO;
using System.Net;
using System.Threading;

namespace JaltaVik
{
    /// <summary>
    /// The WRN500 Pocket WiFi router, reached over HTTP on port 80.
    /// </summary>
    public class RouterWRN500 : IRouter
    {
        private const int DefaultTimeout = 3000;
        private readonly IPAddress address;

        public RouterWRN500(IPAddress address)
        {
            this.address = address;
        }

        /// <summary>
        /// One login try, with the same default timeout as the port probe.
        /// </summary>
        public bool TryLogin(CancellationToken cancellationToken, out bool hasPassword)
        {
            return TryLoginWithTimeout(cancellationToken, out hasPassword, 1, DefaultTimeout);
        }

        /// <summary>
        /// A login reads the status page: a page that parses means no password, a 401 means the
        /// router asks for one. Any other answer, or none within the timeout, is a failed try.
        /// </summary>
        public bool TryLoginWithTimeout(CancellationToken cancellationToken, out bool hasPassword, int tries, int timeout)
        {
            hasPassword = false;
            for (int i = 0; i < tries && !cancellationToken.IsCancellationRequested; i++)
            {
                var status = new StatusWRN500();
                var request = (HttpWebRequest)WebRequest.Create("http://" + address + ":80" + status.SourceUrl);
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                try
                {
                    using (var response = request.GetResponse())
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        if (status.Parse(reader.ReadToEnd(), out var errors))
                        {
                            Log.Info("Logged in to the router at {0}: {1}", address, status.Description);
                            return true;
                        }
                        Log.Info("Not a router status page at {0}: {1}", address, string.Join(", ", errors));
                    }
                }
                catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Log.Info("The router at {0} asks for a password", address);
                    hasPassword = true;
                    return true;
                }
                catch (WebException e)
                {
                    Log.Info("Login try {0} at {1} failed: {2}", i + 1, address, e.Message);
                }
            }
            return false;
        }
    }

    public static class RouterWRN500Factory
    {
        public static IRouter CreateRouter(IPAddress address)
        {
            return new RouterWRN500(address);
        }

        public static IRouterData CreateRouterData()
        {
            return new RouterDataWRN500();
        }

        private class RouterDataWRN500 : IRouterData
        {
        }
    }
}
