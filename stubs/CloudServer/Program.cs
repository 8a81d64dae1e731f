// Stand-in for the servers of the analytics client (001) and the cloud agents (012): runs CloudServer on a port.
using System;
using System.Threading;

namespace Stubs.Cloud
{
    /// <summary>Runs the stand-in server: dotnet run --project stubs/CloudServer -- PORT</summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var server = new CloudServer(args.Length > 0 ? int.Parse(args[0]) : 0))
            {
                Console.WriteLine($"Cloud and analytics stand-in listening on {server.BaseUrl} (Ctrl+C ends it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
