// Stand-ins for the devices that 3g-tool talks to; each mode is a plain stand-in, not the device.
//   StandIn.exe simulator <network-config.xml> [port]   the simulator's HTTP API (port 443)
//   StandIn.exe legacy [port]                           the legacy simulator's remoting service (port 9897)
//   StandIn.exe router <address>                        the WRN500 router's status page (port 80)
using System;
using System.Net;

namespace StandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "simulator" when args.Length > 1:
                    Simulator.Run(args[1], args.Length > 2 ? int.Parse(args[2]) : 443);
                    return 0;
                case "legacy":
                    Legacy.Run(args.Length > 1 ? int.Parse(args[1]) : 9897);
                    return 0;
                case "router" when args.Length > 1:
                    Router.Run(IPAddress.Parse(args[1]));
                    return 0;
                default:
                    Console.WriteLine("Usage: StandIn.exe simulator <network-config.xml> [port] | legacy [port] | router <address>");
                    return 1;
            }
        }

        /// <summary>
        /// Answers each request at the prefix until the process is stopped.
        /// </summary>
        public static void Serve(string prefix, string banner, Action<HttpListenerContext> answer)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine(banner);
            while (true)
            {
                var context = listener.GetContext();
                // One connection per request: Mono's listener now and then answers a kept-alive
                // connection's next request with bytes that the client can't read.
                context.Response.KeepAlive = false;
                using (context.Response)
                    answer(context);
            }
        }
    }
}
