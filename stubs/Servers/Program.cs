// Stand-in servers for the program's outside services: pay and sign-in, document conversion, feedback.
// Usage: dotnet run --project stubs/Servers [address] [pay-key]   (default http://127.0.0.1:5080/, key of App.config)
using System;

namespace Servers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            var key = args.Length > 1 ? args[1] : PayService.DefaultKey;
            using var server = new StandInServer(address, key);
            server.Start();
            Console.WriteLine("Stand-in servers listening on " + address + " (Ctrl+C to stop)");
            var stop = new System.Threading.ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
    }
}
