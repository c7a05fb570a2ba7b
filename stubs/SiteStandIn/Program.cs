// Stand-in for the real-estate websites: starts the server that answers for all of them.
using System;
using System.Threading;

namespace SiteStandIn
{
    class Program
    {
        static int Main(string[] args)
        {
            int port;
            if (args.Length != 3 || !int.TryParse(args[0], out port))
            {
                Console.WriteLine("usage: SiteStandIn <port> <user> <password>");
                return 1;
            }
            StandInServer server = new StandInServer(args[1], args[2]);
            server.Start(port);
            Console.WriteLine("stand-in sites on http://*:" + port + "/ for " + string.Join(", ", server.Hosts));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
