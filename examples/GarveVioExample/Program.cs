using System;

namespace GarveVioExample
{
    /// <summary>
    /// Prints what GarveVio.Proxy reads: from a live supervisor at a serial port or host:port, from
    /// a flash dump (--dump), or from the vendor's web service (--api).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: GarveVioExample <port or host:port>");
                Console.WriteLine("       GarveVioExample --dump <path/to/{serial}_ram.bin>");
                Console.WriteLine("       GarveVioExample --api <url> <token> <serial>");
                return 1;
            }
            if (args[0] == "--dump")
                return DumpRun.Run(args[1]);
            if (args[0] == "--api")
                return ApiRun.Run(args[1], args[2], args[3]);
            return LiveRun.Run(args[0]);
        }
    }
}
