// Stand-in for the XRemoting trading and market-data server: a small console server on 127.0.0.1
// speaking the protocol the XRemoting library reads (HTTP pages and the push TCP feed), with its
// users, markets and instruments from the .txt files beside it. Prices move on a timer.
using System;
using System.Threading;

namespace XRemotingServer
{
    public static class Program
    {
        /// <summary>
        /// XRemotingServer.exe [http port]: the push feed listens on the next port.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 18080;
            Server server = new Server(port, AppDomain.CurrentDomain.BaseDirectory);
            server.Start();
            server.StartPriceMoves(1000);
            Console.WriteLine("XRemoting stand-in on http://127.0.0.1:{0}/XRemoting, push on port {1}", port, port + 1);
            Console.WriteLine("Press Ctrl+C to stop.");
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += delegate (object sender, ConsoleCancelEventArgs e) { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
