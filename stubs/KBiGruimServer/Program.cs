// Stand-in for the remote application server that KBiGruim calls: hosts KBiGruimService at
// net.tcp://localhost:{port}/{service} and runs until it is stopped (Ctrl+C).
using System;
using System.Threading;

namespace KBiGruimServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            string service = args.Length > 1 ? args[1] : "KBiGruim";
            KBiGruimService.Open(port, service);
            Console.WriteLine("Listening at net.tcp://localhost:" + port + "/" + service);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
