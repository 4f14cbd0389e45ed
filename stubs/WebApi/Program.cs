// Stand-in for the vendor's JSON-RPC 2.0 web service: see WebApiServer.
using System;
using System.Threading;

namespace WebApi
{
    /// <summary>
    /// Console start: WebApi.exe PORT DATAFILE serves the data file at http://127.0.0.1:PORT/ until
    /// the process is ended.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: WebApi.exe PORT DATAFILE");
                return 1;
            }
            var server = new WebApiServer(args[1]);
            server.Start(int.Parse(args[0]));
            Console.WriteLine("JSON-RPC 2.0 web service at {0} serving {1}", server.Url, args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
