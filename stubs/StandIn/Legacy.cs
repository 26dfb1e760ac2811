// Stand-in for the legacy simulator's remoting service: serves the project's own
// UpdateService.ServerObject at "UpdateService" over a TcpChannel.
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using UpdateService;

namespace StandIn
{
    static class Legacy
    {
        public static void Run(int port)
        {
            ChannelServices.RegisterChannel(new TcpChannel(port), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(ServerObject), "UpdateService", WellKnownObjectMode.SingleCall);
            Console.WriteLine($"Legacy simulator stand-in listening on port {port}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
